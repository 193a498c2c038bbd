/// <summary>
/// Asks a boat, found by uid, to navigate to a floor tile layer held as a FloorTileLayerRef. The
/// constructor reduces both objects to these serialisable keys. Process resolves them against
/// Game.instance, fails if either is missing, and otherwise returns the boat's own TryNavigateTo
/// result.
/// </summary>
public class NavigateBoatUserCommand  : UserCommand
{
    private int boatUId;

    private FloorTileLayerRef targetFloorTileLayerRef;

    public override byte byteTypeId { get => 65; set { } }
    
    public NavigateBoatUserCommand() {}

    public NavigateBoatUserCommand(Boat boat, FloorTileLayer targetFloorTileLayer)
    {
        this.boatUId = boat.uid;
        this.targetFloorTileLayerRef = targetFloorTileLayer.GetRef();
    }

    public override bool Process()
    {
        var boat = Game.instance.GetEntityByUId<Boat>(this.boatUId);

        var floorTileLayer = Game.instance.floorData.GetFloorTileLayerByRef(this.targetFloorTileLayerRef);
        if (boat == null)
        {
            return false;
        }

        if (floorTileLayer == null)
        {
            return false;
        }

        return boat.TryNavigateTo(floorTileLayer);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Focuses on the layer the boat currently occupies, not the target; the result is null
        // when the boat can't be found.
        return Game.instance.GetEntityByUId<Boat>(this.boatUId)?.boatLocomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - boatUId: {1}, targetFloorTileLayerRef: {2}", base.ToString(),
            this.boatUId, this.targetFloorTileLayerRef);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(boatUId, buffer, offset);
        offset = targetFloorTileLayerRef.Serialise(buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        // The ref reads itself through an instance method, so an instance has to exist before
        // Deserialise is called on it.
        this.targetFloorTileLayerRef = new FloorTileLayerRef();
        offset = targetFloorTileLayerRef.Deserialise(buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
