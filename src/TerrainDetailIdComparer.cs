using System.Collections.Generic;

public class TerrainDetailIdComparer : IEqualityComparer<TerrainDetailId>
{
	public static TerrainDetailIdComparer instance = new TerrainDetailIdComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(TerrainDetailId x, TerrainDetailId y)
	{
		return x == y;
	}

	public int GetHashCode(TerrainDetailId x)
	{
		return (int)x;
	}
}
