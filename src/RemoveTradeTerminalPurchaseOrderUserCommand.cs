/*
 * Removes a trade terminal's purchase order for one item type. Process finds the building by uid
 * and fails if it is missing or isn't a trade terminal, meaning its tradeTerminalData is null.
 * Otherwise it returns RemovePurchaseOrder's result. The building uid and item type are the only
 * fields serialised, in the same order on write and read.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveTradeTerminalPurchaseOrderUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 73; } set { } }

    private int buildingUId;
    private ItemID itemTypeId;

    public RemoveTradeTerminalPurchaseOrderUserCommand() { }

    public RemoveTradeTerminalPurchaseOrderUserCommand(Building building, ItemID itemTypeId)
    {
        this.buildingUId = building.uid;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Both checks are needed: a building that exists but has no trade terminal data can't hold
        // purchase orders.
        if (building == null || building.tradeTerminalData == null)
        {
            return false;
        }

        return building.tradeTerminalData.RemovePurchaseOrder(this.itemTypeId);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Null when the building uid no longer resolves.
        return building?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - buildingUId: {1}, itemTypeId: {2}",
            base.ToString(),
            this.buildingUId,
            this.itemTypeId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
