/*
 * Notification that a colony boat's provisions are loaded, where the base entity uid names the
 * boat. The icon comes from that TransportBoat's type, and its name replaces <boat>. No extra data
 * is stored, so encoding uses the base layout.
 */
using System;

using UnityEngine;

public class Notification2ColonyBoatProvisionsLoaded : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.COLONY_BOAT_PROVISIONS_LOADED; }
        set {}
    }

    public override UnityEngine.Sprite GetIcon()
    {
        // An entity that is not a TransportBoat, or a uid that no longer resolves, gives the base
        // null icon.
        TransportBoat transportBoat = this.GetEntity() as TransportBoat;
        if (transportBoat != null)
        {
            return IconManager.instance.GetSpriteIcon(transportBoat.typeId);
        }
        
        return base.GetIcon();
    }

    public override string GetMessage()
    {
        return base.GetMessage().Replace("<boat>", this.GetEntityName());
    }

    public override string ToString()
    {
        return "[Notification2ColonyBoatProvisionsLoaded]";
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
