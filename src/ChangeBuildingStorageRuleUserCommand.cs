/*
 * Changes the maximum amount of one item type in a building's temporary storage rules. Prepare
 * adds this command to that storage's prepared rule changes and Unprepare removes it again; both
 * do nothing when the building or its temporary storage is missing. Process resolves the building
 * from its uid if no reference is cached, caches it, and returns the result of UpdateRule.
 * Serialise and Deserialise handle the uid, rule uid, item type and amount in one shared order,
 * then the base fields.
 */
using UnityEngine;

public class ChangeBuildingStorageRuleUserCommand : UserCommand
{
    /// <summary>
    /// Set directly by the building constructor. Otherwise it is filled from buildingUId on the
    /// first Process or GetFocusLayer call, since Deserialise restores only the uid.
    /// </summary>
    public Building building = null;

    public int buildingUId;
    /// <summary>
    /// Sent and logged with the other fields. The shown constructor leaves it at 0.
    /// </summary>
    public int zzz_ruleUId;
    public ItemID itemTypeId = ItemID._NONE;
    public int maxAmount = 0;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeBuildingStorageRuleUserCommand()
    {
    }

    /// <summary>
    /// The building must be non-null, since its uid is read at once.
    /// </summary>
    public ChangeBuildingStorageRuleUserCommand(Building building, ItemID itemTypeId, int maxAmount)
    {
        this.building = building;
        this.buildingUId = building.uid;
        this.itemTypeId = itemTypeId;
        this.maxAmount = maxAmount;
    }

    public override void Prepare()
    {
        base.Prepare();

        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Covers both a missing building and one without temporary storage.
        if (building?.temporaryStorageData == null)
            return;

        building.temporaryStorageData.AddChangePreparedStorageRule(this);
    }

    public override void Unprepare()
    {
        base.Unprepare();

        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (building?.temporaryStorageData == null)
            return;

        building.temporaryStorageData.RemoveChangePreparedStorageRule(this);
    }

    public override bool Process()
    {
		if (this.building == null)
		{
			this.building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		}

		if (this.building?.temporaryStorageData == null)
			return false;

		// A false from UpdateRule is passed on as the command's own result.
		return building.temporaryStorageData.UpdateRule(itemTypeId, maxAmount);
    }

    public override FloorTileLayer GetFocusLayer()
    {
		// The building is resolved from buildingUId here as well when it is not cached yet.
		if (this.building == null)
		{
			this.building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		}

		return this.building.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return string.Format("{0} - buildingUId: {1}, ruleUId: {2}, itemTypeId: {3}, maxAmount: {4}", base.ToString(), buildingUId, zzz_ruleUId, itemTypeId, maxAmount);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Order must match Deserialise field for field, base fields last.
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(zzz_ruleUId, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(maxAmount, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out zzz_ruleUId, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out maxAmount, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 14;
}
