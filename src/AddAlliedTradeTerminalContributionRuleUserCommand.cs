/// <summary>
/// A user command that asks an allied trade terminal building to add a contribution rule. The
/// constructor keeps the building's uid with the rule type, item and amount. Serialise and
/// Deserialise move those four values through a byte buffer in one fixed order, then hand on to the
/// base class. Process resolves the uid back to a building and passes the values to its allied
/// trade terminal data. Whatever that call returns becomes the command's result.
/// </summary>
public class AddAlliedTradeTerminalContributionRuleUserCommand : UserCommand
{
    private BuildingAlliedTradeTerminalContributionRule.Type type;
    private ItemID itemTypeId;
    private int buildingUId;
    private int amount;

    public override byte byteTypeId
    {
        // Fixed command type tag. The setter ignores assignments, so the tag can't be changed.
        get => 137;
        set { }
    }

    public AddAlliedTradeTerminalContributionRuleUserCommand()
    {
    }

    public AddAlliedTradeTerminalContributionRuleUserCommand(Building alliedTradeTerminal, BuildingAlliedTradeTerminalContributionRule.Type type, ItemID itemTypeId, int amount)
    {
        this.type = type;
        buildingUId = alliedTradeTerminal.uid;
        this.itemTypeId = itemTypeId;
        this.amount = amount;
    }

    public override bool Process()
    {
        var alliedTradeTerminal = Game.instance.GetEntityByUId<Building>(buildingUId);
        // Returns false with no change when the uid no longer resolves to a building, or when that
        // building has no allied trade terminal data.
        if (alliedTradeTerminal?.alliedTradeTerminalData == null)
        {
            return false;
        }

        return alliedTradeTerminal.alliedTradeTerminalData.AddContributionRule(type, itemTypeId, amount);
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
        // Fields are read in exactly the order Serialise wrote them. Reordering either side would
        // shift every later offset.
        offset = DataEncoder.Decode(out type, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out amount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
