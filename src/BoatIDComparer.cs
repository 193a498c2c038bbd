/*
 * Equality comparer for BoatID that compares values directly and hashes by their integer value,
 * shared through one static instance.
 */
using System.Collections.Generic;

public class BoatIDComparer : IEqualityComparer<BoatID>
{
	public static BoatIDComparer instance = new BoatIDComparer();

	public bool Equals(BoatID x, BoatID y)
	{
		return x == y;
	}

	public int GetHashCode(BoatID x)
	{
		return (int)x;
	}
}
