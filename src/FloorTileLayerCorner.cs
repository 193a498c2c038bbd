/// <summary>
/// One corner (0 north-west, 1 north-east, 2 south-west, 3 south-east) of a layer.
/// </summary>
public class FloorTileLayerCorner
{
	public FloorTileLayer layer;

	public int cornerIndex;

	public FloorTileLayerCorner()
	{
	}

	public FloorTileLayerCorner(FloorTileLayer layer, int cornerIndex)
	{
		this.layer = layer;
		this.cornerIndex = cornerIndex;
	}
}
