/*
 * Compares UtilityID values by equality and hashes each one as its underlying integer.
 */
using System.Collections.Generic;

public class UtilityIDComparer : IEqualityComparer<UtilityID>
{
	public static UtilityIDComparer instance = new UtilityIDComparer();

	public bool Equals(UtilityID x, UtilityID y)
	{
		return x == y;
	}

	public int GetHashCode(UtilityID x)
	{
		return (int)x;
	}
}
