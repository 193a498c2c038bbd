/*
 * Notification for a discovered land mass, using the general territory icon and the unchanged base
 * Lexicon text. It stores nothing beyond the base fields, so any target comes from the base entity
 * uid or a coordinate set through SetCoord.
 */
using System;

using UnityEngine;

public class Notification2LandMassDiscovered : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.LAND_MASS_DISCOVERED; }
        set {}
    }

    public override UnityEngine.Sprite GetIcon()
    {
        return IconManager.instance.generalTerritorySpr;
    }

    public override string ToString()
    {
        return "[Notification2LandMassDiscovered]";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
