using System.Collections.Generic;

public class TrainsOverrideInfo
{
	public List<TrainInfo> trains = new List<TrainInfo>();

	/// <summary>
	/// Stored as plain integers rather than TrainID.
	/// </summary>
	public List<int> disabledTrainIds = new List<int>();
}
