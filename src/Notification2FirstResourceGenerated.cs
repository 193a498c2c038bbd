/*
 * Notification for the first item of a type being produced, carrying an item id and a bot name of
 * its own. The item fills <item> in both title and message and picks the icon, while botName fills
 * <unit>. Both are written before the base fields, item first, and read back in that order.
 */
using System;

using UnityEngine;

public class Notification2FirstResourceGenerated : Notification2
{
    public string botName;
    public ItemID itemTypeId;

    public override byte byteTypeId
    {
        get { return (byte)Notification2.Type.FIRST_RESOURCE_GENERATED; }
        set {}
    }

    public override UnityEngine.Sprite GetIcon()
    {
        return IconManager.instance.GetSpriteIcon(this.itemTypeId);
    }

    public override string GetTitle()
    {
        return base.GetTitle().Replace("<item>", this.itemTypeId.ToName());
    }

    public override string GetMessage()
    {
        // A null botName removes the <unit> placeholder, since string.Replace treats a null
        // replacement as empty.
        return base.GetMessage().Replace("<unit>", this.botName)
                                .Replace("<item>", itemTypeId.ToName());
    }

    public override string ToString()
    {
        return "[Notification2FirstResourceGenerated]";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.botName, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.botName, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
