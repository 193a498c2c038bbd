/// <summary>
/// Matches one side of a tile layer to its neighbour's edge. Side index 0 is north, 1 east, 2 west
/// and 3 south.
/// </summary>
public class DoSculptSideResetUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Do_Sculpt_Side_Reset; } set { } }

    public FloorTileLayerRef floorTileLayerRef;
    public int sideIndex;

    public DoSculptSideResetUserCommand() { }

    public DoSculptSideResetUserCommand(FloorTileLayer layer, int sideIndex)
    {
        this.floorTileLayerRef = layer.GetRef();
        this.sideIndex = sideIndex;
    }

    /// <summary>
    /// Fails when the layer is occupied or the neighbour belongs to another owner.
    /// </summary>
    public override bool Process()
    {
        FloorTileLayer layer = floorTileLayerRef.GetLayer();
        if (layer == null)
        {
            return false;
        }
        if (!layer.TryResetSideAndConfirm(sideIndex))
        {
            return false;
        }
        layer.RecheckForSecondaryBuildingEntrances();
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return floorTileLayerRef.GetLayer();
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - floorTileLayerRef: {1}, sideIndex: {2}", base.ToString(), floorTileLayerRef, sideIndex);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeObj(floorTileLayerRef, buffer, offset);
        offset = DataEncoder.Encode((byte)sideIndex, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeObj(out floorTileLayerRef, buffer, offset);
        byte _sideIndex;
        offset = DataEncoder.Decode(out _sideIndex, buffer, offset);
        sideIndex = _sideIndex;
        return base.Deserialise(buffer, offset);
    }
}
