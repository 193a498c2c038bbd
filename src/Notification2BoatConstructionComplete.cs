/*
 * Notification for a finished boat that also links the boat itself, separate from the base entity
 * uid used for <building>. The boat uid is written ahead of the base fields, as -1 when there is
 * no boat, and read back into ppBoatUId. OnPostDeserialise then turns it into the boat reference.
 */
using System;

using UnityEngine;

public class Notification2BoatConstructionComplete : Notification2
{
    /// <summary>
    /// Set only by Deserialise. A value of -1 leaves boat null after post-deserialisation, so the
    /// icon and message fall back.
    /// </summary>
    private int ppBoatUId = -1;
    
    public Boat boat;

    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.BOAT_CONSTRUCTION_COMPLETE; }
        set {}
    }

    public override void OnPostDeserialise()
    {
        base.OnPostDeserialise();

        //Restore links between objects.
        if (this.ppBoatUId > -1)
        {
            this.boat = Game.instance.GetEntityByUId<Boat>(ppBoatUId);
        }
    }

    public override Sprite GetIcon()
    {
        if (this.boat == null)
        {
            return base.GetIcon();
        }

        return IconManager.instance.GetSpriteIcon(this.boat.typeId);
    }

    public override string GetMessage()
    {
        // Without a boat, <boat> becomes the plain word boat.
        return base.GetMessage().Replace("<boat>", this.boat != null ? this.boat.GetName() : "boat")
                                .Replace("<building>", this.GetEntityName());
    }

    public override string ToString()
    {
        return "[Notification2BoatConstructionComplete]";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.boat != null ? this.boat.uid : -1, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.ppBoatUId, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
