/// <summary>
/// Removes all port calls from a transport boat. Only the boat's uid is written to and read from
/// the byte stream. Process looks the boat up and calls ClearAllVehicleStops on it, so port calls
/// here are the boat's vehicle stops. It returns false if the uid no longer resolves. GetFocusLayer
/// uses the boat's current locomotor layer.
/// </summary>
public class ClearPortCallsUserCommand : UserCommand
{
    public int boatUId;

    public override byte byteTypeId
    {
        get
        {
            return 29;
        }
        set
        {
        }
    }

    public ClearPortCallsUserCommand()
    {
    }

    public ClearPortCallsUserCommand(TransportBoat boat)
    {
        this.boatUId = boat.uid;
    }

    public override bool Process()
    {
        TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        if (entityByUId == null)
        {
            return false;
        }
        // Success is reported whenever the boat exists; nothing is returned from the clear call.
        entityByUId.ClearAllVehicleStops();
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // ?. makes this null rather than throwing when the boat is gone.
        return Game.instance.GetEntityByUId<TransportBoat>(this.boatUId)?.boatLocomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int>("{0} - boatUId: {1}", base.ToString(), this.boatUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Only the uid is written, ahead of the base fields.
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
