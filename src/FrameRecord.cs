/*
 * Holds timing and counts for one slow game frame and writes them as a single Debug.Log entry
 * prefixed with #FRAME#.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FrameRecord
{
	public int gameTime;

	public float startTime;

	public float totalTime;

	public int dirtyFloorTileLayerCount;

	public Dictionary<EntityInfo.Type, int> dirtyEntityCountDict;

	public StringBuilder customLog;

	public List<FrameRecordData> datas = new List<FrameRecordData>();

	/// <summary>
	/// Lists the frame time, each recorded step with its index, then every entity type whose dirty
	/// count is above zero, then the custom log; dirtyEntityCountDict must be set before calling,
	/// or the loop throws.
	/// </summary>
	public void Output()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("FRAME WARNING[{0}] took {1}:", gameTime, totalTime.ToString("0.0000"));
		int count = datas.Count;
		for (int i = 0; i < count; i++)
		{
			stringBuilder.AppendLine();
			stringBuilder.AppendFormat("[{0}]{1}", i, datas[i].ToString());
		}
		stringBuilder.AppendLine();
		stringBuilder.Append("----------------------");
		foreach (KeyValuePair<EntityInfo.Type, int> dirtyEntityCount in dirtyEntityCountDict)
		{
			if (dirtyEntityCount.Value > 0)
			{
				stringBuilder.AppendLine();
				stringBuilder.AppendFormat("{0}:{1}", dirtyEntityCount.Key, dirtyEntityCount.Value);
			}
		}
		stringBuilder.AppendLine();
		stringBuilder.Append(customLog);
		Debug.Log("#FRAME#" + stringBuilder);
	}
}
