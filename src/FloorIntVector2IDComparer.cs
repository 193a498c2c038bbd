using System.Collections.Generic;

public class FloorIntVector2IDComparer : IEqualityComparer<FloorIntVector2>
{
	public static FloorIntVector2IDComparer instance = new FloorIntVector2IDComparer();

	/// <summary>
	/// Compares the two components directly, so lookups avoid the boxing a default comparer can
	/// cause.
	/// </summary>
	public bool Equals(FloorIntVector2 a, FloorIntVector2 b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public int GetHashCode(FloorIntVector2 v)
	{
		return v.uid;
	}
}
