/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes for a height difference of 15 or 16.
/// </summary>
public class Cliff16Render : AssetPoolItem { }
