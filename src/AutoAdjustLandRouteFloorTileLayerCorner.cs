/// <summary>
/// Pooled record of one corner of a floor tile layer: its coordinate, corner index, height and lock
/// flag. Release clears the lock and the layer reference before the object is reused.
/// </summary>
public class AutoAdjustLandRouteFloorTileLayerCorner : ObjectCacheItem
{
	public FloorTileLayer layer;

	public FloorIntVector2 cornerCoord;

	public int cornerIndex;

	public int height;

	public bool isLocked;

	public override void Release()
	{
		base.Release();
		this.isLocked = false;
		this.layer = null;
	}

	public override string ToString()
	{
		// Reads layer.coord, so it needs a layer assigned and cannot be used after Release.
		return ReusableData.FormatString<FloorIntVector2, FloorIntVector2, int, bool>("AutoAdjustLandRouteFloorTileLayerCorner [{0}], cornerCoord: {1}, cornerIndex: {2}, isLocked: {3}", this.layer.coord, this.cornerCoord, this.cornerIndex, this.isLocked);
	}
}
