/*
 * Pooled result holding a flag, a building, a cost and the tile route between them; Release clears
 * the route and drops both references before handing the object back to the cache, leaving cost as
 * it was.
 */
using System.Collections.Generic;

public class BuildingTransportConnectionResult : ObjectCacheItem
{
	public Flag flag;

	public Building building;

	public int cost;

	public List<FloorTileLayer> route = new List<FloorTileLayer>();

	public override void Release()
	{
		route.Clear();
		flag = null;
		building = null;
		base.Release();
	}

	public override string ToString()
	{
		return ReusableData.FormatString("BuildingTransportConnectionResult Flag:{0}, Building:{1}, Cost:{2}, solution:{3}", (flag != null) ? flag.ToString() : "-", (building != null) ? building.ToString() : "-", cost, ArrayExtensions.PrintCoordList(route));
	}
}
