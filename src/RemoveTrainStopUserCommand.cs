/*
 * Holds a train uid and a track connection uid. These are the only state written by Serialise and
 * read back in the same order by Deserialise. GetFocusLayer looks the train up by uid and returns
 * the current layer of its engine's locomotor, or null if no train has that uid.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveTrainStopUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 24; } set { } }

    private int trainUId;
    private int trackConnectionUId;

    public RemoveTrainStopUserCommand() { }

    /// <summary>
    /// Both arguments are dereferenced for their uids, so neither may be null.
    /// </summary>
    public RemoveTrainStopUserCommand(Train train, TrackConnection trackConnection)
    {
        this.trainUId = train.uid;
        this.trackConnectionUId = trackConnection.uid;
    }

    public override bool Process()
    {
        Train train = Game.instance.GetEntityByUId<Train>(this.trainUId);

        return false;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Train train = Game.instance.GetEntityByUId<Train>(this.trainUId);
        // The null-conditional stops at a missing train; engine itself is dereferenced without a
        // check.
        return train?.engine.locomotorData.currentLayer;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        offset = DataEncoder.Encode(this.trackConnectionUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
        offset = DataEncoder.Decode(out this.trackConnectionUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
