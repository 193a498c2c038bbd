/*
 * Removes one temporary-storage rule from a building, addressed either by item type or by rule
 * uid. Prepare registers the command with the building's temporaryStorageData and Unprepare
 * withdraws it, so calls must come in matching pairs. Process then removes the rule. Serialise
 * writes the building uid, rule uid and item type in that order, and Deserialise reads them back
 * in the same order.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveBuildingStorageRuleUserCommand : UserCommand
{
    /// <summary>
    /// Fixed tag for this command type; the setter ignores any value assigned to it.
    /// </summary>
    public override byte byteTypeId { get { return 15; } set { } }

    private int buildingUId;

    /// <summary>
    /// Process reads ItemID._NONE as "remove by zzz_ruleUId instead of by item type".
    /// </summary>
    public ItemID itemTypeId = ItemID._NONE;
    private int zzz_ruleUId;

    public RemoveBuildingStorageRuleUserCommand() { }

    public RemoveBuildingStorageRuleUserCommand(Building building, ItemID itemTypeId)
    {
        this.buildingUId = building.uid;
        this.itemTypeId = itemTypeId;
    }

    public override void Prepare()
    {
        base.Prepare();

        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // If the building is gone or has no temporary storage, there is nothing to register with,
        // so Prepare stops after the base call.
        if (building?.temporaryStorageData == null)
        {
            return;
        }

        building.temporaryStorageData.AddRemovalPreparedStorageRule(this);
    }

    public override void Unprepare()
    {
        base.Unprepare();

        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (building?.temporaryStorageData == null)
        {
            return;
        }

        // Undoes the registration made in Prepare on the same temporaryStorageData.
        building.temporaryStorageData.RemoveRemovalPreparedStorageRule(this);
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (building == null || building.temporaryStorageData == null)
        {
            return false;
        }

        // Chooses how the rule is found: a set item type wins, otherwise the rule uid is used, and
        // RemoveRule's result becomes Process's result.
        if (this.itemTypeId != ItemID._NONE)
        {
            return building.temporaryStorageData.RemoveRule(this.itemTypeId);
        }

        return building.temporaryStorageData.RemoveRule(this.zzz_ruleUId);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        return building?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - buildingUId: {1}, ruleUId: {2}",
            base.ToString(),
            this.buildingUId,
            this.zzz_ruleUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.zzz_ruleUId, buffer, offset);
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.zzz_ruleUId, buffer, offset);
        // Buffers from bundle versions below 1383 carry no item type, so itemTypeId is left as it
        // was and the rule-uid path applies if it is ItemID._NONE.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 1383)
        {
            offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
