/*
 * Unit subclass that records which natural resource the collector carries, with _NONE meaning
 * empty-handed. Toggling raises a raw-material event. Saving writes a bool and then the resource
 * id, both ahead of the base Unit data.
 */
using System;

public class ResourceCollectorUnit : Unit
{

	bool zzz_isCarryingRawMaterial;

	NaturalResourceID carryingNaturalResourceTypeId = NaturalResourceID._NONE;

	public NaturalResourceID GetCarryingNaturalResourceTypeId()
	{
		return this.carryingNaturalResourceTypeId;
	}

	public bool IsCarryingRawMaterial()
	{
		// Carrying is derived from the resource id alone, not from the bool field.
		return this.carryingNaturalResourceTypeId != NaturalResourceID._NONE;
	}

	public void ToggleCarryRawMaterial(NaturalResourceID naturalResourceTypeId, bool isOn)
	{
		// Turning off ignores the id passed in: a call of (anyId, false) always stores _NONE.
		this.carryingNaturalResourceTypeId = isOn ? naturalResourceTypeId : NaturalResourceID._NONE;
		AddEvent(EntityEvent.Type.UnitToggleRawMaterial);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(zzz_isCarryingRawMaterial, buffer, offset);
		offset = DataEncoder.Encode(this.carryingNaturalResourceTypeId, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		if (Game.instance.currentBundleVersion >= 251)
			offset = DataEncoder.Decode(out zzz_isCarryingRawMaterial, buffer, offset);

		// Saves from version 251 to 333 hold the bool but no id, so the id keeps its current
		// value, which is _NONE for a newly built unit.
		if(Game.instance.currentBundleVersion >= 334)
			offset = DataEncoder.Decode(out this.carryingNaturalResourceTypeId, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

}
