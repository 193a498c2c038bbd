/// <summary>
/// Removes the contribution rule for one item type from a building's allied trade terminal, with
/// the building stored by uid. Process fails when the building is gone or has no
/// alliedTradeTerminalData. Otherwise it passes on RemoveContributionRule's result. Serialise and
/// Deserialise handle the uid and then the item id.
/// </summary>
public class RemoveAlliedTradeTerminalContributionRuleUserCommand : UserCommand
{
    private int buildingUId;

    private ItemID itemTypeId;

    public override byte byteTypeId { get => 138; set { } }

    public RemoveAlliedTradeTerminalContributionRuleUserCommand() { }

    public RemoveAlliedTradeTerminalContributionRuleUserCommand(Building building, ItemID itemTypeId)
    {
        this.buildingUId = building.uid;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
        var building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Checking alliedTradeTerminalData as well means a building without terminal data makes
        // the command fail instead of being dereferenced.
        if (building == null || building.alliedTradeTerminalData == null)
        {
            return false;
        }

        return building.alliedTradeTerminalData.RemoveContributionRule(this.itemTypeId);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Focus falls on the building's main base layer, or null when the building can't be
        // resolved.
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
