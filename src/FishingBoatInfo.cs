/*
 * Boat definition adding fishCatch and fishTime, which are written and read ahead of the BoatInfo
 * fields. Its load-time OnInit is empty, so it registers no boat.
 */
using UnityEngine;

public class FishingBoatInfo : BoatInfo
{
	public float fishCatch;

	public float fishTime;

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(fishCatch, buffer, offset);
		offset = DataEncoder.Encode(fishTime, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Must read in the same order Serialise writes, or every later field would be misread.
		offset = DataEncoder.Decode(out fishCatch, buffer, offset);
		offset = DataEncoder.Decode(out fishTime, buffer, offset);
		return base.Deserialise(buffer, offset);
	}

	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
	}
}
