/// <summary>
/// A user command that asks an allied trade terminal building to add a withdrawal order for an item
/// and amount. Only the building's uid is stored, so the building is looked up again at Process
/// time. The terminal data's result is returned as the command's success. The fields travel through
/// the byte buffer type, item, uid, amount and then base data, and both sides must keep that order.
/// </summary>
public class AddAlliedTradeTerminalWithdrawalOrderUserCommand : UserCommand
{
    public BuildingAlliedTradeTerminalWithdrawalOrder.Type type;
    public ItemID itemTypeId;
    public int buildingUId;
    public int amount;

    public override byte byteTypeId
    {
        // Constant type tag for this command. Assigning to it has no effect.
        get => 139;
        set { }
    }

    public AddAlliedTradeTerminalWithdrawalOrderUserCommand()
    {
    }

    public AddAlliedTradeTerminalWithdrawalOrderUserCommand(Building building, BuildingAlliedTradeTerminalWithdrawalOrder.Type type, ItemID itemTypeId, int amount)
    {
        buildingUId = building.uid;
        this.type = type;
        this.itemTypeId = itemTypeId;
        this.amount = amount;
    }

    public override bool Process()
    {
        var alliedTradeTerminal = Game.instance.GetEntityByUId<Building>(buildingUId);
        // Both a building that no longer exists and a building without terminal data end the
        // command with false.
        if (alliedTradeTerminal?.alliedTradeTerminalData == null)
        {
            return false;
        }

        return alliedTradeTerminal.alliedTradeTerminalData.AddWithdrawalOrder(type, itemTypeId, amount);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return "{0} - buildingUId: {1}, type: {2}, itemTypeId: {3}, amount: {4}".FormatString(base.ToString(), buildingUId, type, itemTypeId, amount);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(type, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Decoding mirrors the encoding order field by field, so the offset handed to the base
        // class lands right after amount.
        offset = DataEncoder.Decode(out type, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out amount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
