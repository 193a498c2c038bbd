/// <summary>
/// Debug command that creates an item of a given type in a building, trying the temporary storage
/// first and the incoming storage second. A storage is used only if it exists and reports room, and
/// the item is created only once one is chosen. When neither storage can take it, no item is made
/// and Process returns false.
/// </summary>
public class DebugAddItemUserCommand : UserCommand {
    private int buildingUId;
    private ItemID itemTypeId;

    public override byte byteTypeId { get { return 201; } set { } }

    public DebugAddItemUserCommand() { }
	public DebugAddItemUserCommand(Building building, ItemID itemTypeId) {
        this.buildingUId = building.uid;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if(building == null) {
			return false;
        }

        // Temporary storage wins when both storages have room.
        if(building.temporaryStorageData != null && building.temporaryStorageData.HasRoom()) {
            var item = Game.instance.CreateItem(itemTypeId, GetPlayer(), building, null);
            building.temporaryStorageData.AutoAddItem(item);
            return true;
        }
        else if(building.incomingStorageData != null && building.incomingStorageData.HasRoom()) {
            var item = Game.instance.CreateItem(itemTypeId, GetPlayer(), building, null);
            building.incomingStorageData.AutoAddItem(item);
            // Only the incoming-storage path forces an idle check on the building after adding the
            // item.
            building.ForceIdleCheck();
            return true;
        }
		return false;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}, itemTypeId: {2}", base.ToString(), buildingUId, itemTypeId);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}

}
