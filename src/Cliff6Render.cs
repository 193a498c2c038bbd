/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes for a height difference of 5 or 6.
/// </summary>
public class Cliff6Render : AssetPoolItem { }
