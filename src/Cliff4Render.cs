/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes for a height difference of 3 or 4.
/// </summary>
public class Cliff4Render : AssetPoolItem { }
