/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes when the height difference is 2 or less.
/// </summary>
public class Cliff2Render : AssetPoolItem { }
