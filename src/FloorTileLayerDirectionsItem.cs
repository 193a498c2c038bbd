using System.Collections.Generic;

/// <summary>
/// A layer on a route with the directions the route enters and leaves it by. Pooled through
/// ReusableData.
/// </summary>
public class FloorTileLayerDirectionsItem : ObjectCacheItem
{
	public FloorTileLayer layer;

	public List<FloorIntVector2> entryDirs = new List<FloorIntVector2>();

	public List<FloorIntVector2> exitDirs = new List<FloorIntVector2>();

	public override void Release()
	{
		layer = null;
		entryDirs.Clear();
		exitDirs.Clear();
		SafeRelease();
	}
}
