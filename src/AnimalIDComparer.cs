/*
 * Equality comparer for AnimalID that compares values directly and hashes by their integer value,
 * shared through one static instance.
 */
using System.Collections.Generic;

public class AnimalIDComparer : IEqualityComparer<AnimalID>
{
	public static AnimalIDComparer instance = new AnimalIDComparer();

	public bool Equals(AnimalID x, AnimalID y)
	{
		return x == y;
	}

	public int GetHashCode(AnimalID x)
	{
		return (int)x;
	}
}
