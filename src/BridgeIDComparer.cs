/*
 * Lets collections key on BridgeID using plain equality and its integer value as hash.
 */
using System.Collections.Generic;

public class BridgeIDComparer : IEqualityComparer<BridgeID>
{
	public bool Equals(BridgeID x, BridgeID y)
	{
		return x == y;
	}

	public int GetHashCode(BridgeID x)
	{
		return (int)x;
	}

	public static BridgeIDComparer instance = new BridgeIDComparer();
}
