/*
 * Compares Game.MiscellaneousCategory values directly and hashes each by its integer value; one
 * shared static instance.
 */
using System.Collections.Generic;

public class MiscellaneousCategoryComparer : IEqualityComparer<Game.MiscellaneousCategory>
{
	public static MiscellaneousCategoryComparer instance = new MiscellaneousCategoryComparer();

	public bool Equals(Game.MiscellaneousCategory x, Game.MiscellaneousCategory y)
	{
		return x == y;
	}

	public int GetHashCode(Game.MiscellaneousCategory x)
	{
		return (int)x;
	}
}
