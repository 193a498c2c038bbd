/*
 * Tracks whether this unit is carrying raw material. ToggleCarryRawMaterial sets the flag and
 * records an event. Serialise writes the flag ahead of the base Unit fields, and Deserialise reads
 * it back in that same order.
 */
using UnityEngine;
#region Using Statements
using System;
#endregion

public class BakerUnit : Unit
{
    private bool isCarryingRawMaterial; // NOTE: Negligible saving space by combining this into status byte

    public bool IsCarryingRawMaterial()
    {
        return this.isCarryingRawMaterial;
    }

    public void ToggleCarryRawMaterial(bool isOn)
    {
        this.isCarryingRawMaterial = isOn;
        // The event is recorded on every call, even when isOn equals the current value.
        AddEvent(EntityEvent.Type.UnitToggleRawMaterial, 0);
    }

    /// <summary>
    /// The flag must stay first in both Serialise and Deserialise, or every base Unit field after
    /// it is read from the wrong offset.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.isCarryingRawMaterial, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.isCarryingRawMaterial, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
