using System.Collections.Generic;

public class NaturalResourceIDComparer : IEqualityComparer<NaturalResourceID>
{
	public static NaturalResourceIDComparer instance = new NaturalResourceIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(NaturalResourceID x, NaturalResourceID y)
	{
		return x == y;
	}

	public int GetHashCode(NaturalResourceID x)
	{
		return (int)x;
	}
}
