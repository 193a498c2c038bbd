/// <summary>
/// Adds a per-item rule with a maximum amount to a building's temporary storage. Prepare and
/// Unprepare register and remove this command as a pending rule on that storage, and Process adds
/// the actual rule. Every step resolves the building uid again. If the building or its temporary
/// storage is gone, the step does nothing, or returns false in Process.
/// </summary>
public class AddBuildingStorageRuleUserCommand : UserCommand
{
	private int buildingUId;
	public ItemID itemTypeId;
	public int maxAmount;
	public override byte byteTypeId
	{
		get => 13;
		set { }
	}

	// External constructor

	public AddBuildingStorageRuleUserCommand(){}

	public AddBuildingStorageRuleUserCommand(Building building, ItemID itemTypeId, int maxAmount)
	{
		buildingUId = building.uid;
		this.itemTypeId = itemTypeId;
		this.maxAmount = maxAmount;
	}

    // Create

	public override void Prepare()
	{
		base.Prepare();
        var building = Game.instance.GetEntityByUId<Building>(buildingUId);
        if (building?.temporaryStorageData == null)
        {
            return;
        }

        building.temporaryStorageData.AddAdditionPreparedStorageRule(this);
    }

    public override void Unprepare()
    {
        base.Unprepare();
        var building = Game.instance.GetEntityByUId<Building>(buildingUId);
        if (building?.temporaryStorageData == null)
        {
            return;
        }

        building.temporaryStorageData.RemoveAdditionPreparedStorageRule(this);
    }

    // Update

    public override bool Process()
	{
		var building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building?.temporaryStorageData == null)
		{
			return false;
		}

		// Success means AddRule produced a rule object. A null result makes the command report
		// failure.
		return building.temporaryStorageData.AddRule(itemTypeId, maxAmount) != null;
	}

	// Logic

	// Get

	public override FloorTileLayer GetFocusLayer()
	{
		// The focus layer is the building's main base layer, or null once the building no longer
		// exists.
		var building = Game.instance.GetEntityByUId<Building>(buildingUId);
		return building?.occupierData.mainBaseLayer;
	}

	// Interface

	// State

	// Utility

	public override string ToString()
	{
		return "{0} - buildingUId: {1}, itemTypeId: {2}, maxAmount: {3}".FormatString(base.ToString(), buildingUId, itemTypeId, maxAmount);
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(maxAmount, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Decodes uid, item and maxAmount in the order they were encoded.
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out maxAmount, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
