/*
 * Compares AdviceType values by plain equality and hashes each one by its integer value.
 */
using System.Collections.Generic;

public class AdviceTypeComparer : IEqualityComparer<AdviceType>
{
	public static AdviceTypeComparer instance = new AdviceTypeComparer();

	public bool Equals(AdviceType x, AdviceType y)
	{
		return x == y;
	}

	public int GetHashCode(AdviceType x)
	{
		return (int)x;
	}
}
