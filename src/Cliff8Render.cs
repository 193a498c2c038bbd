/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes for a height difference of 7 or 8.
/// </summary>
public class Cliff8Render : AssetPoolItem { }
