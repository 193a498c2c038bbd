/*
 * Sets the one-way direction of a single track piece, identified by uid and a floor grid direction
 * vector. Serialise always writes the uid as a plain int followed by the direction. Deserialise
 * picks the uid decoding by the bundle version being read, so older stored data still decodes.
 */
using UnityEngine;

public class ChangeTrackOneWaySignalUserCommand : UserCommand
{
    private int trackUId;

    /// <summary>
    /// Passed to SetOneWayDirection as is; this class does not check which vectors are valid
    /// directions.
    /// </summary>
    private FloorIntVector2 dir;

    public override byte byteTypeId
    {
        get
        {
            return 112;
        }
        set
        {
        }
    }

    public ChangeTrackOneWaySignalUserCommand()
    {
    }

    public ChangeTrackOneWaySignalUserCommand(Track track, FloorIntVector2 dir)
    {
        this.trackUId = track.uid;
        this.dir = dir;
    }

    public override bool Process()
    {
        Track entityByUId = Game.instance.GetEntityByUId<Track>(this.trackUId);
        // If the uid no longer resolves to a track, the direction is not applied and false is
        // returned.
        if (entityByUId == null)
        {
            return false;
        }
        entityByUId.SetOneWayDirection(this.dir);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Track>(this.trackUId).occupierData.mainBaseLayer;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.trackUId, buffer, offset);
        offset = DataEncoder.Encode(this.dir, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Bundles whose version is below 966 are read with DecodeEntity, and later ones with the
        // plain Decode that Serialise now uses. Serialise has no matching branch, so new data is
        // always written in the newer form.
        if (CoreManager.instance.currentDeserialiseBundleVersion < 966)
        {
            offset = DataEncoder.DecodeEntity(out this.trackUId, buffer, offset);
        }
        else
        {
            offset = DataEncoder.Decode(out this.trackUId, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.dir, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
