/// <summary>
/// Removes a road found by uid, with its carrier.
/// </summary>
public class DestroyLandRouteUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Land_Route; } set { } }

    public int landRouteUId;

    public DestroyLandRouteUserCommand() { }

    public DestroyLandRouteUserCommand(LandRoute landRoute)
    {
        this.landRouteUId = landRoute.uid;
    }

    public override bool Process()
    {
        LandRoute landRoute = Game.instance.GetEntityByUId<LandRoute>(this.landRouteUId);
        if (landRoute == null)
        {
            return false;
        }

        // The carrier is recycled and the buildings on both flags reassign their transport
        // connections, as when the player removes a road directly.
        return Game.instance.DestroyLandRoute(landRoute, true, true);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<LandRoute>(this.landRouteUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - landRouteUId: {1}", base.ToString(), this.landRouteUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.landRouteUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.landRouteUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
