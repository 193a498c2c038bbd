/*
 * Defines a terrain cliff entity that is given a random quarter-turn rotation when created and
 * marks its base tile as hard-occupied. The rotation is saved and loaded ahead of the base entity
 * data.
 */
using UnityEngine;

public class Cliff : Entity
{
	public CliffID typeId;

	public FloorIntVector2 rotation;

	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (CliffID)value;
		}
	}

	public virtual void OnCreation(FloorTileLayer mainBaseLayer)
	{
		// Random.Range with int bounds excludes the maximum, so this picks one of four rotations,
		// 0 to 3. The occupier itself is always placed with the default rotation.
		rotation = FloorIntVector2.CreateFromRotationInt(Random.Range(0, 4));
		SetOccupier(FloorTileLayer.OccupierType.HARD, mainBaseLayer, mainBaseLayer.coord, FloorIntVector2.DEFAULT_ROTATION);
		base.OnCreation();
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeRotation(rotation, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads the rotation in the same position Serialise writes it, before the base entity
		// data.
		offset = DataEncoder.DecodeRotation(out rotation, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
