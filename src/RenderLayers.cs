/// <summary>
/// Depths of the highlight overlay groups.
/// </summary>
public static class RenderLayers
{
	public const int Main = 0;
}
