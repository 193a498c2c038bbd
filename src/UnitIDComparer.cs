using System.Collections.Generic;

public class UnitIDComparer : IEqualityComparer<UnitID>
{
	public static UnitIDComparer instance = new UnitIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(UnitID x, UnitID y)
	{
		return x == y;
	}

	public int GetHashCode(UnitID x)
	{
		return (int)x;
	}
}
