/*
 * Destroys a track, identified by uid, through Game.instance.DestroyTrack. Process returns false
 * when the track can't be found and true after the destroy call. GetFocusLayer returns the track's
 * main base layer, or null if no track has that uid. Only the track uid is serialised, ahead of
 * the base class data.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveTrackUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 54; } set { } }

    public int trackUId;

    public RemoveTrackUserCommand() { }

    /// <summary>
    /// The track must be non-null, since its uid is read here.
    /// </summary>
    public RemoveTrackUserCommand(Track track)
    {
        this.trackUId = track.uid;
    }

    public override bool Process()
    {
        Track track = Game.instance.GetEntityByUId<Track>(this.trackUId);
        if (track == null)
        {
            return false;
        }

        Game.instance.DestroyTrack(track);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Track track = Game.instance.GetEntityByUId<Track>(this.trackUId);
        return track?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - trackUId: {1}",
            base.ToString(),
            this.trackUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.trackUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trackUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
