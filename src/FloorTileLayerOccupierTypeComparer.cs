using System.Collections.Generic;

public class FloorTileLayerOccupierTypeComparer : IEqualityComparer<FloorTileLayer.OccupierType>
{
	public static FloorTileLayerOccupierTypeComparer instance = new FloorTileLayerOccupierTypeComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(FloorTileLayer.OccupierType x, FloorTileLayer.OccupierType y)
	{
		return x == y;
	}

	public int GetHashCode(FloorTileLayer.OccupierType x)
	{
		return (int)x;
	}
}
