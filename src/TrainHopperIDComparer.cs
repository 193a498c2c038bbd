using System.Collections.Generic;

public class TrainHopperIDComparer : IEqualityComparer<TrainHopperID>
{
	public static TrainHopperIDComparer instance = new TrainHopperIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(TrainHopperID x, TrainHopperID y)
	{
		return x == y;
	}

	public int GetHashCode(TrainHopperID x)
	{
		return (int)x;
	}
}
