/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes for a height difference of 11 or 12.
/// </summary>
public class Cliff12Render : AssetPoolItem { }
