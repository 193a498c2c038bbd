/*
 * Unit subclass that tracks whether the miner carries raw material. Each toggle call raises a
 * raw-material event, and saving writes the flag ahead of the base Unit data.
 */
using UnityEngine;

public class MountainMinerUnit : Unit
{
	bool isCarryingRawMaterial;

	public bool IsCarryingRawMaterial()
	{
		return this.isCarryingRawMaterial;
	}

	public void ToggleCarryRawMaterial(bool isOn)
	{
		this.isCarryingRawMaterial = isOn;
		AddEvent(EntityEvent.Type.UnitToggleRawMaterial);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.isCarryingRawMaterial, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Decodes without a version check, so every loaded save must contain this flag.
		offset = DataEncoder.Decode(out this.isCarryingRawMaterial, buffer, offset);
		return base.Deserialise(buffer, offset);
	}

}
