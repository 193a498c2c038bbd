/// <summary>
/// Removes the withdrawal order for one item type from a building's allied trade terminal, with the
/// building kept as a uid. Process returns false when the building is missing or lacks
/// alliedTradeTerminalData, and otherwise returns what RemoveWithdrawalOrder reports. The uid is
/// encoded before the item id, and decoding reads them in that order.
/// </summary>
public class RemoveAlliedTradeTerminalWithdrawalOrderUserCommand : UserCommand
{
    private int buildingUId;

    private ItemID itemTypeId;

    public override byte byteTypeId { get => 140; set { } }

    public RemoveAlliedTradeTerminalWithdrawalOrderUserCommand() { }

    public RemoveAlliedTradeTerminalWithdrawalOrderUserCommand(Building building, ItemID itemTypeId)
    {
        this.buildingUId = building.uid;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
        var building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Both the building and its terminal data must exist before the order can be removed;
        // either missing fails the command.
        if (building == null || building.alliedTradeTerminalData == null)
        {
            return false;
        }

        return building.alliedTradeTerminalData.RemoveWithdrawalOrder(this.itemTypeId);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Focus is the building's main base layer; null if the uid no longer resolves.
        return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}, itemTypeId: {2}", base.ToString(), 
            buildingUId, itemTypeId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
