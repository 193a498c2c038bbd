/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes for a height difference of 13 or 14.
/// </summary>
public class Cliff14Render : AssetPoolItem { }
