/// <summary>
/// Sets how a transport boat navigates. The boat's uid and a navigation type are written to the
/// byte stream, after which the base fields follow. Process looks the boat up when it runs and
/// returns false if it is gone. Otherwise it calls SetNavigationType and reports success whatever
/// that call does, since its result is not used. GetFocusLayer points at the boat's current
/// locomotor layer.
/// </summary>
public class ChangeTransportBoatNavigationStateUserCommand : UserCommand
{
    public int boatUId;

    public Boat.NavigationType navigationType;

    public override byte byteTypeId
    {
        get
        {
            return 67;
        }
        set
        {
        }
    }

    public ChangeTransportBoatNavigationStateUserCommand()
    {
    }

    public ChangeTransportBoatNavigationStateUserCommand(TransportBoat boat, Boat.NavigationType navigationType)
    {
        this.boatUId = boat.uid;
        this.navigationType = navigationType;
    }

    public override bool Process()
    {
        TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        // A missing boat is the only failure this command reports.
        if (entityByUId == null)
        {
            return false;
        }
        entityByUId.SetNavigationType(this.navigationType);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<TransportBoat>(this.boatUId).boatLocomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int>("{0} - boatUId: {1}", base.ToString(), this.boatUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid is written before the navigation type. Deserialise reads them in that same
        // order, each offset following from the last.
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        offset = DataEncoder.Encode(this.navigationType, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        offset = DataEncoder.Decode(out this.navigationType, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
