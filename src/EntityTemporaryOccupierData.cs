/*
 * Holds the base layers, flip, rotation and height override of an entity that occupies tiles only
 * for a while. Serialise and Deserialise pass straight to the base, so these fields are not
 * written here.
 */
using System.Collections.Generic;
using UnityEngine;
public class EntityTemporaryOccupierData : EntityDataComponent {
	public FloorTileLayer mainBaseLayer;
	public List<FloorTileLayer> additionalBaseLayers = new List<FloorTileLayer>();
	public bool isFlipped;
	public FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
	public int overrideHeight = -1;

	public EntityTemporaryOccupierData() {
		typeId = TypeID.Temp_Occupier;
	}

	public override int Serialise(byte[] buffer, int offset) {
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
		return base.Deserialise(buffer, offset);
	}
}
