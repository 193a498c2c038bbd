/*
 * Describes a road bridge segment type keyed by RoadBridgeSegmentID and exposed to EntityInfo as
 * one byte. An equality comparer compares and hashes these IDs by value.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadBridgeSegmentIDComparer : IEqualityComparer<RoadBridgeSegmentID> {

	public static RoadBridgeSegmentIDComparer instance = new RoadBridgeSegmentIDComparer();

	public bool Equals(RoadBridgeSegmentID x, RoadBridgeSegmentID y){
		return x == y;
	}

	public int GetHashCode(RoadBridgeSegmentID x){
		// The hash is the ID's integer value.
		return (int) x;
	}

}

public class RoadBridgeSegmentInfo : EntityInfo {

	public RoadBridgeSegmentID typeId;
	public override byte byteTypeId {
		get {
			// Only ID values from 0 to 255 round-trip through this byte.
			return (byte)typeId;
		}
		set {
			typeId = (RoadBridgeSegmentID)value;
		}
	}

	public override int Serialise (byte[] buffer, int offset){
		return base.Serialise(buffer,offset);
	}

	public override int Deserialise (byte[] buffer, int offset){
		return base.Deserialise(buffer,offset);
	}
}
