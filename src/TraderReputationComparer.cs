/*
 * Compares TraderReputation values by equality and hashes each one as its integer value, exposed
 * through one shared static instance.
 */
using System.Collections.Generic;

public class TraderReputationComparer : IEqualityComparer<TraderReputation>
{
	public static TraderReputationComparer instance = new TraderReputationComparer();

	public bool Equals(TraderReputation x, TraderReputation y)
	{
		return x == y;
	}

	public int GetHashCode(TraderReputation x)
	{
		return (int)x;
	}
}
