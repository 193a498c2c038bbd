/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes for a height difference of 17 or 18.
/// </summary>
public class Cliff18Render : AssetPoolItem { }
