using System.Collections.Generic;

public class TunnelIDComparer : IEqualityComparer<TunnelID>
{
	public static TunnelIDComparer instance = new TunnelIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(TunnelID x, TunnelID y)
	{
		return x == y;
	}

	public int GetHashCode(TunnelID x)
	{
		return (int)x;
	}
}
