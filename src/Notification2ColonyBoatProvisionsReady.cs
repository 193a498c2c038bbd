/*
 * Notification that colony boat provisions are ready. The icon is always the general boat sprite,
 * and the base entity's name replaces <building> in the message. Encoding uses the base layout.
 */
using System;

using UnityEngine;

public class Notification2ColonyBoatProvisionsReady : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.COLONY_BOAT_PROVISIONS_READY; }
        set {}
    }

    public override UnityEngine.Sprite GetIcon()
    {
        return IconManager.instance.generalBoatSpr;
    }

    public override string GetMessage()
    {
        // Here the linked entity fills the building placeholder, whereas the loaded variant uses
        // it for the boat.
        return base.GetMessage().Replace("<building>", this.GetEntityName());
    }

    public override string ToString()
    {
        return "[Notification2ColonyBoatProvisionsReady]";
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
