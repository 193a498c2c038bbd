/*
 * Compares PlayerColourId values with == and hashes each one as its integer value, through one
 * shared static instance.
 */
using System.Collections.Generic;

public class PlayerColourComparer : IEqualityComparer<PlayerColourId>
{
	public static PlayerColourComparer instance = new PlayerColourComparer();

	public bool Equals(PlayerColourId x, PlayerColourId y)
	{
		return x == y;
	}

	public int GetHashCode(PlayerColourId x)
	{
		return (int)x;
	}
}
