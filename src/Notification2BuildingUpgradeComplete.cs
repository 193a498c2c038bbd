/*
 * Notification for a finished building upgrade that also carries an Age, shown through <age>
 * alongside the building name for <building>. The age is encoded before the base fields and
 * decoded in the same position, so both overrides must keep that order.
 */
using System;

using UnityEngine;

public class Notification2BuildingUpgradeComplete : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.BUILDING_UPGRADE_COMPLETE; }
        set {}
    }

    /// <summary>
    /// Fills the &lt;age&gt; placeholder only. The icon instead uses the building's own current
    /// age.
    /// </summary>
    public Age age;

    public override UnityEngine.Sprite GetIcon()
    {
        Building building = this.GetEntity() as Building;
        if (building != null)
        {
            return IconManager.instance.GetSpriteIcon(building.typeId, building.age);
        }

        return base.GetIcon();
    }

    public override string GetMessage()
    {
        return base.GetMessage().Replace("<building>", "<bd>"+this.GetEntityName()+"</bd>")
                                .Replace("<age>", this.age.ToName());
    }

    public override string ToString()
    {
        return "[Notification2BuildingUpgradeComplete]";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(age, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out age, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
