/*
 * Per-tile placement data for a bridge base. It holds the tile coordinate, four height changes,
 * road validity, support placements and neighbour directions that cannot be entered. Serialise
 * writes every field, while Deserialise reads later fields only when the bundle version includes
 * them. Missing fields keep their initial values.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeBaseOffset : ISerialisable
{
	public FloorIntVector2 coord;
	/// <summary>
	/// Starts with four entries, but Deserialise replaces the array with whatever length was saved.
	/// </summary>
	public int[] heightChanges = new int[4];
	public bool     zzz_isSupportRoadValid = true;
	public List<FloorIntVector2>                 zzz_invalidRoadDirections      = new List<FloorIntVector2>();
	public List<BridgeBaseOffsetSupportInfo>     supports                       = new List<BridgeBaseOffsetSupportInfo>();
	public List<FloorIntVector2>                 inaccessibleNeighbourDirections = new List<FloorIntVector2>();

	public override string ToString()
	{
		return "[TrackBaseOffset, coord:" + coord;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = coord.Serialise(buffer, offset);
		offset = DataEncoder.Encode(heightChanges, buffer, offset);
		offset = DataEncoder.Encode(zzz_isSupportRoadValid, buffer, offset);
		offset = DataEncoder.EncodeList<FloorIntVector2>(zzz_invalidRoadDirections, buffer, offset);
		offset = DataEncoder.EncodeList<BridgeBaseOffsetSupportInfo>(supports, buffer, offset);
		offset = DataEncoder.EncodeList<FloorIntVector2>(inaccessibleNeighbourDirections, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		coord = default(FloorIntVector2);
		offset = coord.Deserialise(buffer, offset);
		offset = DataEncoder.Decode(out heightChanges, buffer, offset);
		// Fields from 521 on are nested. The invalid road directions sit between the road flag and
		// the supports only from 576 on.
		if (Game.instance.currentBundleVersion >= 521)
		{
			offset = DataEncoder.Decode(out zzz_isSupportRoadValid, buffer, offset);
			if (Game.instance.currentBundleVersion >= 576)
			{
				offset = DataEncoder.DecodeList<FloorIntVector2>(out zzz_invalidRoadDirections, buffer, offset);
			}
			offset = DataEncoder.DecodeList<BridgeBaseOffsetSupportInfo>(out supports, buffer, offset);
		}
		// Before 530 the neighbour list stays empty.
		if (Game.instance.currentBundleVersion >= 530)
		{
			offset = DataEncoder.DecodeList<FloorIntVector2>(out inaccessibleNeighbourDirections, buffer, offset);
		}
		return offset;
	}
}
