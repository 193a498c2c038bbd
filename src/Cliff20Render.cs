/// <summary>
/// Cliff piece that CliffRender.ChooseItem takes when the height difference is above 18.
/// </summary>
public class Cliff20Render : AssetPoolItem { }
