using System.Collections.Generic;

public class FloorTileLayerTerrainTypeComparer : IEqualityComparer<TerrainId>
{
	public static FloorTileLayerTerrainTypeComparer instance = new FloorTileLayerTerrainTypeComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(TerrainId x, TerrainId y)
	{
		return x == y;
	}

	public int GetHashCode(TerrainId x)
	{
		return (int)x;
	}
}
