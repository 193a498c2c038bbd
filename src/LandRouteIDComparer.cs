using System.Collections.Generic;

public class LandRouteIDComparer : IEqualityComparer<LandRouteID>
{
	public static LandRouteIDComparer instance = new LandRouteIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(LandRouteID x, LandRouteID y)
	{
		return x == y;
	}

	public int GetHashCode(LandRouteID x)
	{
		return (int)x;
	}
}
