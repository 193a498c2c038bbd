/// <summary>
/// Removes a piece of track found by uid.
/// </summary>
public class DestroyTrackUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Track; } set { } }

    /// <summary>
    /// Kept as a uid so the track is resolved when the command runs, not when it is built.
    /// </summary>
    public int trackUId;

    /// <summary>
    /// trackUId stays at its default until Deserialise sets it.
    /// </summary>
    public DestroyTrackUserCommand() { }

    public DestroyTrackUserCommand(Track track)
    {
        this.trackUId = track.uid;
    }

    public override bool Process()
    {
        Track track = Game.instance.GetEntityByUId<Track>(this.trackUId);
        if (track == null)
        {
            // Fails with no effect if no track has this uid.
            return false;
        }

        Game.instance.DestroyTrack(track);
        // True is returned after DestroyTrack is called; no result of that call is checked.
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<Track>(this.trackUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - trackUId: {1}", base.ToString(), this.trackUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Encodes trackUId first and then the base fields; Deserialise must read in this order.
        offset = DataEncoder.Encode(this.trackUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trackUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
