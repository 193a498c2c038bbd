/*
 * Targets a floor tile layer, held both as an object and as a FloorTileLayerRef. Only the ref is
 * serialised, through its own Serialise method, ahead of the base class data. Deserialise builds a
 * fresh ref and fills it from the buffer but doesn't set the layer object. Process resolves the
 * layer from the ref through floorData, and GetFocusLayer returns that layer.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class ScoutUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 88; } set { } }

    private FloorTileLayer targetFloorTileLayer;
    private FloorTileLayerRef targetFloorTileLayerRef;

    public ScoutUserCommand() { }

    public ScoutUserCommand(FloorTileLayer targetFloorTileLayer)
    {
        this.targetFloorTileLayer = targetFloorTileLayer;
        // targetFloorTileLayer must be non-null, because the ref is taken from it here.
        this.targetFloorTileLayerRef = targetFloorTileLayer.GetRef();
    }

    public override bool Process()
    {
        // After deserialisation only the ref is known, so the layer object is looked up here on
        // first use.
        if (this.targetFloorTileLayer == null)
        {
            this.targetFloorTileLayer = Game.instance.floorData.GetFloorTileLayerByRef(this.targetFloorTileLayerRef);
        }

        return false;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return this.targetFloorTileLayer;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = this.targetFloorTileLayerRef.Serialise(buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // A new ref is created before decoding into it, so nothing from an earlier ref carries
        // over.
        this.targetFloorTileLayerRef = new FloorTileLayerRef();
        offset = this.targetFloorTileLayerRef.Deserialise(buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
