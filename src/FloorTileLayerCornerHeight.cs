/// <summary>
/// A corner index of a layer with the height wanted there.
/// </summary>
public class FloorTileLayerCornerHeight
{
	public int cornerIndex;

	public int height;
}
