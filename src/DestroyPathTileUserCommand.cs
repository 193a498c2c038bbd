/// <summary>
/// Clears the path on one tile layer, with the links its neighbours had to it. While a networked
/// command waits for its tick, the tile shows the pending removal.
/// </summary>
public class DestroyPathTileUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Path_Tile; } set { } }

    public FloorTileLayerRef floorTileLayerRef;

    public DestroyPathTileUserCommand() { }

    public DestroyPathTileUserCommand(FloorTileLayer layer)
    {
        this.floorTileLayerRef = layer.GetRef();
    }

    public override void Prepare()
    {
        base.Prepare();
        floorTileLayerRef.GetLayer().AddRemovalPreparedPath(FloorIntVector2.ZERO, preparedCommandUId, true);
    }

    public override void Unprepare()
    {
        base.Unprepare();
        floorTileLayerRef.GetLayer().RemoveRemovalPreparedPath(preparedCommandUId, true);
    }

    /// <summary>
    /// Fails when the tile has no path or another player owns it.
    /// </summary>
    public override bool Process()
    {
        FloorTileLayer layer = floorTileLayerRef.GetLayer();
        if (layer == null || layer.landRouteTypeId == LandRouteID._None)
        {
            return false;
        }

        Player player = GetPlayer();
        if (player != null && layer.parentTile.owner != player)
        {
            return false;
        }

        layer.ClearAllLandRoutes();

        if (player != null)
        {
            player.CheckPriorityLayerClearance(layer);
            player.RecheckBuildingTransportConnectionsFromLayer(layer);
            player.RecheckAllItemDemands();
        }
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return floorTileLayerRef.GetLayer();
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - floorTileLayerRef: {1}", base.ToString(), floorTileLayerRef);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeObj(floorTileLayerRef, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeObj(out floorTileLayerRef, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
