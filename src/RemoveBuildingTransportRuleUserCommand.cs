/*
 * Removes a building's transport rule for one item type and rule type, in either the outgoing or
 * the incoming direction. The constructor stores only the building's uid (-1 when no building is
 * passed), and Process looks the building up again by that uid. The rule itself is described
 * entirely by the item type and the two enum values. Serialise and Deserialise handle the four
 * fields in the same fixed order before delegating to the base class.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveBuildingTransportRuleUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 110; } set { } }

    /// <summary>
    /// Stays -1 when the constructor is given no building.
    /// </summary>
    private int buildingUId = -1;
    private ItemID itemTypeId;
    private TransportRuleType transportRuleType;
    private TransportRuleDirection transportRuleDirection;

    public RemoveBuildingTransportRuleUserCommand() { }

    public RemoveBuildingTransportRuleUserCommand(Building building, ItemID itemTypeId, TransportRuleType transportRuleType, TransportRuleDirection transportRuleDirection)
    {
        this.buildingUId = building != null ? building.uid : -1;
        this.itemTypeId = itemTypeId;
        this.transportRuleType = transportRuleType;
        this.transportRuleDirection = transportRuleDirection;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // An unknown building uid makes the command fail with no side effects.
        if (building == null)
        {
            return false;
        }

        // Only Outgoing and Incoming lead to a removal; any other direction value removes nothing,
        // but the method still returns true.
        if (this.transportRuleDirection == TransportRuleDirection.Outgoing) building.RemoveOutgoingTransportRule(this.itemTypeId, this.transportRuleType);
        else if (this.transportRuleDirection == TransportRuleDirection.Incoming) building.RemoveIncomingTransportRule(this.itemTypeId, this.transportRuleType);

        // True means only that the building was found, not that a matching rule existed.
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - buildingUId: {1}, itemTypeId: {2}, transportRuleType: {3}, transportRuleDirection: {4}",
            base.ToString(),
            this.buildingUId,
            this.itemTypeId,
            this.transportRuleType,
            this.transportRuleDirection);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Field order here must match Deserialise exactly, since each call advances offset past
        // the value it wrote.
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.transportRuleType, buffer, offset);
        offset = DataEncoder.Encode(this.transportRuleDirection, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.transportRuleType, buffer, offset);
        offset = DataEncoder.Decode(out this.transportRuleDirection, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
