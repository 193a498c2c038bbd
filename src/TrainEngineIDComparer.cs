using System.Collections.Generic;

public class TrainEngineIDComparer : IEqualityComparer<TrainEngineID>
{
	public static TrainEngineIDComparer instance = new TrainEngineIDComparer();

	/// <summary>
	/// Compares enum values directly, so lookups avoid the boxing a default comparer can cause.
	/// </summary>
	public bool Equals(TrainEngineID x, TrainEngineID y)
	{
		return x == y;
	}

	public int GetHashCode(TrainEngineID x)
	{
		return (int)x;
	}
}
