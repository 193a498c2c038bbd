using System.Collections.Generic;

public class TunnelSegmentIDComparer : IEqualityComparer<TunnelSegmentID>
{
	public static TunnelSegmentIDComparer instance = new TunnelSegmentIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(TunnelSegmentID x, TunnelSegmentID y)
	{
		return x == y;
	}

	public int GetHashCode(TunnelSegmentID x)
	{
		return (int)x;
	}
}
