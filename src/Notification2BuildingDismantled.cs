/*
 * Notification for a dismantled building. The message puts the entity name, wrapped in bd tags, in
 * place of <building>, and the icon comes from the building's type and age. It adds no fields, so
 * the base encoding is used unchanged.
 */
using System;

using UnityEngine;

public class Notification2BuildingDismantled : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.BUILDING_DISMANTLED; }
        set {}
    }

    public override string GetMessage()
    {
        return base.GetMessage().Replace("<building>", "<bd>"+this.GetEntityName()+"</bd>");
    }

    public override UnityEngine.Sprite GetIcon()
    {
        // If the uid no longer resolves to a Building, the base icon, which is null, is returned.
        Building building = this.GetEntity() as Building;
        if (building != null)
        {
            return IconManager.instance.GetSpriteIcon(building.typeId, building.age);
        }

        return base.GetIcon();
    }

    public override string ToString()
    {
        return "[Notification2BuildingDismantled]";
    }
}
