/*
 * Demand for one specific item type. Each sourced item lowers the remaining amount by one before
 * the base class decides whether to rerank urgency, completion goes through the player, and the
 * item id is stored ahead of the shared demand fields.
 */
using UnityEngine;

public class ItemDemand : ItemDemandBase
{
    public ItemID itemTypeId;

    public override byte byteTypeId
    {
        get { return 1; }
        set { }
    }

    public override void OnSourcedItem(Item item)
    {
        ChangeAmount(-1);
        base.OnSourcedItem(item);
    }

    public override void Complete()
    {
        player.CompleteItemDemand(this);
    }

    public string GetDescription()
    {
        // Unlike the category demand, a missing sourcing building prints as null instead of
        // failing.
        return string.Format("{0} wants {1} {2} [{3}]. C:{4}, Urg:{5}", sourcingBuilding != null ? sourcingBuilding.ToString() : "null",
            amount, itemTypeId.ToName(), sourceType, createdTick, urgency);
    }

    public override string ToString()
    {
        return string.Format("[ItemDemand:{0}]", GetDescription());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode((byte)itemTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
