/*
 * Notification that a mountain mine for a natural resource is available, carrying the resource id
 * and an amount. The resource id picks the icon and fills <nr> in the title and <natres> in the
 * message, while the amount fills <amount>. Both are written before the base fields, id first, and
 * Deserialise reads them in the same order.
 */
using System;

using UnityEngine;

public class Notification2MountainNaturalResourceMineAvailable : Notification2
{
    public NaturalResourceID naturalResourceTypeId;
    /// <summary>
    /// Shown as a plain integer through ToString, with no unit or formatting added.
    /// </summary>
    public int amount;

    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.MOUNTAIN_NATURAL_RESOURCE_MINE_AVAILABLE; }
        set {}
    }

    public override UnityEngine.Sprite GetIcon()
    {
        return IconManager.instance.GetSpriteIcon(this.naturalResourceTypeId);
    }

    public override string GetTitle()
    {
        return base.GetTitle().Replace("<nr>", this.naturalResourceTypeId.ToName());
    }

    public override string GetMessage()
    {
        return base.GetMessage().Replace("<natres>", this.naturalResourceTypeId.ToName())
                                .Replace("<amount>", this.amount.ToString());
    }

    public override string ToString()
    {
        return "[Notification2MountainNaturalResourceMineVisible]";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.naturalResourceTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.amount, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Reading these in any other order than Serialise wrote them would misalign every base field
    /// read after them.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.naturalResourceTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.amount, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
