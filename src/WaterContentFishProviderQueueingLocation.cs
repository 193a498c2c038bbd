/*
 * One waiting slot near a fishing spot. It holds its tile coordinate, the boat occupying it, and
 * the tick that boat arrived, which sets queue order. The boat is saved as a uid, and
 * OnPostDeserialise resolves it only when a uid above -1 was read; otherwise boat is left
 * unchanged.
 */
using UnityEngine;

public class WaterContentFishProviderQueueingLocation : ISerialisable
{
	public FloorIntVector2 coord;

	/// <summary>
	/// Set only when a boat arrives, and not reset when the boat leaves.
	/// </summary>
	public int startedQueueingTick;

	public FishingBoat boat;

	private int ppBoatUId = -1;

	public void OnPostDeserialise()
	{
		if (ppBoatUId > -1)
		{
			boat = Game.instance.GetEntityByUId<FishingBoat>(ppBoatUId);
		}
	}

	public override string ToString()
	{
		return ReusableData.FormatString("WaterContentFishProviderQueueingLocation[{0}] boat:{1}", coord, (boat != null) ? boat.ToString() : "-");
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// Deserialise must read these three values back in this same order.
		offset = DataEncoder.Encode(coord, buffer, offset);
		offset = DataEncoder.Encode(startedQueueingTick, buffer, offset);
		offset = DataEncoder.EncodeEntity(boat, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out coord, buffer, offset);
		offset = DataEncoder.Decode(out startedQueueingTick, buffer, offset);
		offset = DataEncoder.DecodeEntity(out ppBoatUId, buffer, offset);
		return offset;
	}
}
