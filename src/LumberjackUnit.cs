/*
 * Unit subclass that tracks whether the lumberjack carries a log. Each toggle call raises a
 * raw-material event, even when the value is unchanged. Saving writes the flag ahead of the base
 * Unit data.
 */
using UnityEngine;

public class LumberjackUnit : Unit
{
	bool isCarryingLog;

	public bool IsCarryingLog()
	{
		return this.isCarryingLog;
	}

	public void ToggleCarryLog(bool isOn)
	{
		this.isCarryingLog = isOn;
		AddEvent(EntityEvent.Type.UnitToggleRawMaterial);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.isCarryingLog, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Saves before version 241 hold no flag, so it is left unchanged.
		if (Game.instance.currentBundleVersion >= 241)
			offset = DataEncoder.Decode(out this.isCarryingLog, buffer, offset);
		return base.Deserialise(buffer, offset);
	}

}
