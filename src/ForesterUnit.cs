/*
 * Unit subclass that tracks whether the forester carries a sapling. Each toggle call raises a
 * raw-material event, even when the value is unchanged. Saving writes the flag ahead of the base
 * Unit data.
 */
using UnityEngine;

public class ForesterUnit : Unit
{
	bool isCarryingSapling;

	public bool IsCarryingSapling()
	{
		return this.isCarryingSapling;
	}

	public void ToggleCarrySapling(bool isOn)
	{
		this.isCarryingSapling = isOn;
		AddEvent(EntityEvent.Type.UnitToggleRawMaterial);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.isCarryingSapling, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Saves before version 267 hold no flag, so the field keeps its current value.
		if (Game.instance.currentBundleVersion >= 267)
			offset = DataEncoder.Decode(out this.isCarryingSapling, buffer, offset);
		return base.Deserialise(buffer, offset);
	}

}
