using System.Collections.Generic;

public class RoadBridgeIDComparer : IEqualityComparer<RoadBridgeID>
{
	public static RoadBridgeIDComparer instance = new RoadBridgeIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(RoadBridgeID x, RoadBridgeID y)
	{
		return x == y;
	}

	public int GetHashCode(RoadBridgeID x)
	{
		return (int)x;
	}
}
