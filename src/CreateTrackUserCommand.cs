/*
 * Builds one track piece from an existing source track at a given floor layer, height and
 * rotation, optionally on a new bridge. Process resolves the layer and source track first. It then
 * either creates the bridge and uses the layers the bridge occupies as the track's base, or runs
 * the normal track position check. In both cases the track is created with the same rotation,
 * height and land mode and exposed through createdTrack. The land mode and bridge type are read
 * only from bundles new enough to hold them.
 */
using System.Collections.Generic;

public class CreateTrackUserCommand : UserCommand
{
	TrackID trackTypeId;
	int rotation;
	int direction;
    private int height;
    private TrackLandMode trackLandMode;
    /// <summary>
    /// Kept as a reference: Process resolves it through floorData, and GetFocusLayer resolves it
    /// through GetLayer.
    /// </summary>
    private FloorTileLayerRef floorTileLayerRef;
    /// <summary>
    /// BridgeID._NONE means no bridge; any other value makes Process build a bridge before the
    /// track.
    /// </summary>
    private BridgeID bridgeTypeId;
    private int sourceTrackUId;

    // properties
    public Track createdTrack { get; protected set; }

    public override byte byteTypeId { get { return 3; } set { } }

    public CreateTrackUserCommand() { }
    /// <summary>
    /// floorTileLayer and sourceTrack must be non-null, since both are dereferenced right away.
    /// </summary>
    public CreateTrackUserCommand(TrackID trackTypeId, FloorTileLayer floorTileLayer, int rotation, int direction, int height, TrackLandMode trackLandMode, Track sourceTrack, BridgeID bridgeTypeId) {
    	this.trackTypeId = trackTypeId;
        this.floorTileLayerRef = floorTileLayer.GetRef();
    	this.rotation = rotation;
    	this.direction = direction;
        this.height = height;
        this.trackLandMode = trackLandMode;
        this.bridgeTypeId = bridgeTypeId;
        this.sourceTrackUId = sourceTrack.uid;
    }
	public override void Prepare()
	{
		base.Prepare();
	}
    public override bool Process() {
        var floorTileLayer = Game.instance.floorData.GetFloorTileLayerByRef(this.floorTileLayerRef);
        var sourceTrack = Game.instance.GetEntityByUId<Track>(sourceTrackUId);

        if (floorTileLayer == null) {
            return false;
        }
        if(sourceTrack == null) {
            return false;
        }

        var player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);

        // The shared validity result is reset before IsValidTrackPosition fills it by reference.
        ReusableData.tempValidityResult.Reset();

        List<FloorTileLayer> additionalBaseLayers = null;
        FloorTileLayer mainBaseLayerOverride = floorTileLayer;
        // With a bridge no position check runs. The track's main base layer becomes the bridge's
        // main base layer, and the bridge's additional layers are copied into a new list, so the
        // track does not share the bridge's list. The land mode being BRIDGE_SUPPORT is passed to
        // CreateBridge as a flag.
        if(bridgeTypeId != BridgeID._NONE) {
            var bridge = Game.instance.CreateBridge(player, bridgeTypeId, floorTileLayer, this.height, FloorIntVector2.CreateFromRotationInt(this.rotation), this.trackLandMode == TrackLandMode.BRIDGE_SUPPORT);
            mainBaseLayerOverride = bridge.occupierData.mainBaseLayer;
            additionalBaseLayers = new List<FloorTileLayer>();
            foreach(var layer in bridge.occupierData.additionalBaseLayers) {
                additionalBaseLayers.Add(layer);
            }
        }
        else if(!Game.instance.IsValidTrackPosition(player, this.trackTypeId, FloorIntVector2.CreateFromRotationInt(this.rotation), sourceTrack, this.height, floorTileLayer, false, ref ReusableData.tempValidityResult)) {
            return false;
        }

        // The result is kept on the command for callers; null means creation failed, and Process
        // returns false.
        this.createdTrack = Game.instance.CreateTrack(this.trackTypeId, player, mainBaseLayerOverride, FloorIntVector2.CreateFromRotationInt(this.rotation), this.height, this.trackLandMode, sourceTrack, additionalBaseLayers);
        return this.createdTrack != null;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return this.floorTileLayerRef.GetLayer();
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - sourceTrackUId: {1}, floorTileLayerRef: {2}, trackTypeId: {3}, bridgeTypeId: {4}, rotation: {5}, direction: {6}, height: {7}, trackLandMode: {8}", base.ToString(), sourceTrackUId, floorTileLayerRef, trackTypeId, bridgeTypeId, rotation, direction, height, trackLandMode);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.trackTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.rotation, buffer, offset);
        offset = DataEncoder.Encode(this.direction, buffer, offset);
        offset = DataEncoder.Encode(this.height, buffer, offset);
        offset = DataEncoder.Encode(this.trackLandMode, buffer, offset);
        offset = DataEncoder.Encode(this.sourceTrackUId, buffer, offset);
        offset = DataEncoder.EncodeObj(this.floorTileLayerRef, buffer, offset);
        offset = DataEncoder.Encode(bridgeTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Bundles below version 512 carry no land mode and bundles below 518 no bridge type, so this
	/// method leaves those fields unset for them. All other fields are read in Serialise's order.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.trackTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.rotation, buffer, offset);
        offset = DataEncoder.Decode(out this.direction, buffer, offset);
        offset = DataEncoder.Decode(out this.height, buffer, offset);
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 512) {
            offset = DataEncoder.Decode(out this.trackLandMode, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.sourceTrackUId, buffer, offset);
        offset = DataEncoder.DecodeObj(out this.floorTileLayerRef, buffer, offset);
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 518) {
            offset = DataEncoder.Decode(out this.bridgeTypeId, buffer, offset);
        }
	    return base.Deserialise(buffer, offset);
	}

}
