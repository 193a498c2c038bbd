/*
 * Notification that a military building has been occupied, linked through the base entity uid. The
 * icon uses the building's type and age, and its name in bd tags replaces <building>. It has no
 * fields of its own, so encoding matches the base.
 */
using System;

using UnityEngine;

public class Notification2MilitaryBuildingOccupied : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.MILITARY_BUILDING_OCCUPIED; }
        set {}
    }

    public override UnityEngine.Sprite GetIcon()
    {
        // Returns the base null icon when the entity is missing or is not a Building.
        Building building = this.GetEntity() as Building;
        if (building != null)
        {
            return IconManager.instance.GetSpriteIcon(building.typeId, building.age);
        }

        return base.GetIcon();
    }

    public override string GetMessage()
    {
        return base.GetMessage().Replace("<building>", "<bd>"+this.GetEntityName()+"</bd>");
    }

    public override string ToString()
    {
        return "[Notification2ConstructionComplete]";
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
