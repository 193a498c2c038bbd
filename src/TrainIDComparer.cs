using System.Collections.Generic;

public class TrainIDComparer : IEqualityComparer<TrainID>
{
	public static TrainIDComparer instance = new TrainIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(TrainID x, TrainID y)
	{
		return x == y;
	}

	public int GetHashCode(TrainID x)
	{
		return (int)x;
	}
}
