/// <summary>
/// Removes all stops from a train, given its uid. The uid is the only field in the byte stream.
/// Process returns false when the train no longer exists, and otherwise calls ClearAllVehicleStops.
/// </summary>
public class ClearTrainStopsUserCommand : UserCommand
{
    private int trainUId;

    public override byte byteTypeId
    {
        get
        {
            return 30;
        }
        set
        {
        }
    }

    public ClearTrainStopsUserCommand()
    {
    }

    public ClearTrainStopsUserCommand(Train train)
    {
        this.trainUId = train.uid;
    }

    public override bool Process()
    {
        Train entityByUId = Game.instance.GetEntityByUId<Train>(this.trainUId);
        if (entityByUId == null)
        {
            return false;
        }
        entityByUId.ClearAllVehicleStops();
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Works through the engine's locomotor to the track section the train is on, and returns
        // that track's main base layer. ?. returns null only when the train itself is gone.
        return Game.instance.GetEntityByUId<Train>(this.trainUId)?.engine.trainLocomotorData.currentTrackSubLoc.track.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int>("{0} - trainUId: {1}", base.ToString(), this.trainUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid comes before the base fields, matching the read order in Deserialise.
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
