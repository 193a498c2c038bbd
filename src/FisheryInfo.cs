/*
 * Adds a fishing radius, 100 by default, and serialises it ahead of the base BuildingInfo fields;
 * Deserialise reads it back in that same order.
 */
using UnityEngine;


/// <summary>
/// Definition for Fishery.
/// </summary>
public class FisheryInfo : BuildingInfo {
	public int fishingRadius = 100;

	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode(fishingRadius, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
		offset = DataEncoder.Decode(out fishingRadius, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

	[RuntimeInitializeOnLoadMethod]
	private static void OnInit () {
	}
}
