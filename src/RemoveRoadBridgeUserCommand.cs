/*
 * Destroys a road bridge, identified by uid, through Game.instance.DestroyRoadBridge. Process
 * returns false when the uid no longer resolves and true once the destroy call has been made.
 * GetFocusLayer focuses on the main base layer of the bridge's first segment.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveRoadBridgeUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 133; } set { } }

    public int roadBridgeUId;

    public RemoveRoadBridgeUserCommand() { }

    public RemoveRoadBridgeUserCommand(RoadBridge roadBridge)
    {
        this.roadBridgeUId = roadBridge.uid;
    }

    public override bool Process()
    {
        RoadBridge roadBridge = Game.instance.GetEntityByUId<RoadBridge>(this.roadBridgeUId);
        if (roadBridge == null)
        {
            return false;
        }

        Game.instance.DestroyRoadBridge(roadBridge);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        RoadBridge roadBridge = Game.instance.GetEntityByUId<RoadBridge>(this.roadBridgeUId);
        // A bridge with no segments has no layer to show, and the Count test keeps the [0] index
        // below from going out of range.
        if (roadBridge == null || roadBridge.segments.Count == 0)
        {
            return null;
        }

        return roadBridge.segments[0].occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - roadBridgeUId: {1}",
            base.ToString(),
            this.roadBridgeUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The bridge uid is the only field this command adds ahead of the base data.
        offset = DataEncoder.Encode(this.roadBridgeUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.roadBridgeUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
