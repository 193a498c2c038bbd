/*
 * Notification for a finished building that treats the base entity uid as the building. Its icon
 * uses that building's type and age, and the message puts the entity name, wrapped in bd tags, in
 * place of <building>. It adds no data, so Serialise and Deserialise pass straight through to the
 * base.
 */
using System;

using UnityEngine;

public class Notification2BuildingConstructionComplete : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.BUILDING_CONSTRUCTION_COMPLETE; }
        set {}
    }

    public override UnityEngine.Sprite GetIcon()
    {
        // Falls back to the base null icon when the uid no longer resolves or the entity is not a
        // Building.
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
