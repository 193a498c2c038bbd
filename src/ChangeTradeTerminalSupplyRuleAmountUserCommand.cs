/// <summary>
/// Adjusts a trade terminal's supply rule for one item type. The building uid, item type and change
/// amount are written to the byte buffer and read back in that order, before the base fields.
/// Process resolves the uid at run time. It returns false when the building or its trade terminal
/// data is missing, and otherwise returns the result of UpdateSupplyRule, so a rejected change also
/// fails. GetFocusLayer returns the building's main base layer, or null if it no longer exists.
/// </summary>
public class ChangeTradeTerminalSupplyRuleAmountUserCommand : UserCommand
{
    private int buildingUId;

    private ItemID itemTypeId;

    /// <summary>
    /// Passed straight to UpdateSupplyRule; this class does no range or sign checks.
    /// </summary>
    private int changeAmount;

    public override byte byteTypeId
    {
        get
        {
            return 80;
        }
        set
        {
        }
    }

    public ChangeTradeTerminalSupplyRuleAmountUserCommand()
    {
    }

    public ChangeTradeTerminalSupplyRuleAmountUserCommand(Building tradeTerminal, ItemID itemTypeId, int change)
    {
        this.buildingUId = tradeTerminal.uid;
        this.itemTypeId = itemTypeId;
        this.changeAmount = change;
    }

    public override bool Process()
    {
        Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // The left-to-right && stops at a missing building or missing trade terminal data, so
        // UpdateSupplyRule is never called on null.
        return entityByUId != null && entityByUId.tradeTerminalData != null && entityByUId.tradeTerminalData.UpdateSupplyRule(this.itemTypeId, this.changeAmount);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int, ItemID, int>("{0} - buildingUId: {1}, itemTypeId: {2}, changeAmount: {3}", base.ToString(), this.buildingUId, this.itemTypeId, this.changeAmount);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Written as uid, item, amount, then base fields. Deserialise reads the same order, each
        // step starting where the previous one ended.
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.changeAmount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.changeAmount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
