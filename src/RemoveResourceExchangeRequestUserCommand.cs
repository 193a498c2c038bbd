/*
 * Removes a building's resource exchange request for one item type. The command carries only the
 * building uid and item type. Process looks the building up by uid, returns false if the building
 * or its resourceExchangeData is missing, and otherwise returns RemoveRequest's result.
 * GetFocusLayer gives the building's main base layer, or null when the uid no longer resolves.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveResourceExchangeRequestUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 148; } set { } }

    private int buildingUId;
    private ItemID itemTypeId;

    public RemoveResourceExchangeRequestUserCommand() { }

    public RemoveResourceExchangeRequestUserCommand(Building building, ItemID itemTypeId)
    {
        this.buildingUId = building.uid;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // The null-conditional covers both a missing building and a building with no exchange
        // data.
        if (building?.resourceExchangeData == null)
        {
            return false;
        }

        return building.resourceExchangeData.RemoveRequest(this.itemTypeId);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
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
        // Written in the same order that Deserialise reads them.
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
