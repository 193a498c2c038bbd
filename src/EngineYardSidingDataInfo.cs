/*
 * Holds siding layout data, two offset lists and a rotation, and writes or reads them through
 * DataEncoder in one fixed order, each call returning the advanced buffer offset.
 */
using static Game;
using UnityEngine;

using System.Collections.Generic;

public class EngineYardSidingDataInfo : ISerialisable {
	public List<FloorIntVector2> accessOffsets;
	public List<FloorIntVector2> baseOffsets;
	public int rotation;

	public int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.EncodeList(accessOffsets, buffer, offset);
		offset = DataEncoder.EncodeList(baseOffsets, buffer, offset);
		offset = DataEncoder.Encode(rotation, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset) {
		// Reads must follow Serialise's order exactly.
		offset = DataEncoder.DecodeList(out accessOffsets, buffer, offset);
		offset = DataEncoder.DecodeList(out baseOffsets, buffer, offset);
		offset = DataEncoder.Decode(out rotation, buffer, offset);
		return offset;
	}
}
