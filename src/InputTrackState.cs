/*
 * Drives the track-building input mode: a click picks a source track, a TrackProposal positions a
 * temporary track (and a temporary bridge in bridge land modes) against one of its ends, and
 * placing or removing records user commands with the game. SetProposedTrack feeds
 * UpdateProposedTrack. That method validates through Game.instance, stores the verdict in
 * validityResult and isValidTrackPlacement, and previews terrain changes and occupancy, which
 * ClearTempLayerAdjustments and ClearTempOccupier undo. When a placement command is processed, the
 * new track becomes the source, so building continues from its end. Enter must run first because
 * most methods use mainOverlayGroup, and Exit releases that group after CancelTrack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class InputTrackState : InputBaseState {
	/// <summary>
	/// Candidate proposals, looked up first by source track type and then by which end of the
	/// source (NORTH or SOUTH) is being extended. Each type picks from the list builders below;
	/// SLOPE_UP_IN, for example, takes the slope list at NORTH and a flat list at SOUTH, while
	/// SLOPE_UP_OUT takes the reverse. The lists and their proposal objects are built once and
	/// shared by every lookup.
	/// </summary>
	public static Dictionary<TrackID, Dictionary<FloorIntVector2, List<TrackProposal>>> availableTrackProposals = new Dictionary<TrackID, Dictionary<FloorIntVector2, List<TrackProposal>>> {
		{ TrackID.STANDARD, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateFlatSouthProposals(false)) },
		{ TrackID.SLOPE_UP_IN, CreateProposalsByDirection(CreateSlopeNorthProposals(), CreateFlatSouthProposals(true)) },
		{ TrackID.SLOPE_UP_OUT, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateSlopeSouthProposals()) },
		{ TrackID.SLOPE, CreateProposalsByDirection(CreateSlopeNorthProposals(), CreateSlopeSouthProposals()) },
		{ TrackID.SLOPE_UP_IN_AND_OUT, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateFlatSouthProposals(true)) },
		{ TrackID.SLOPE_UP_IN_AND_OUT_SMALL, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateFlatSouthProposals(true)) },
		{ TrackID.CURVE_LEFT, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateFlatSouthProposals(false)) },
		{ TrackID.CURVE_RIGHT, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateFlatSouthProposals(false)) },
		{ TrackID.SLOPE_UP_CURVE_LEFT, CreateProposalsByDirection(CreateSlopeNorthProposals(), CreateSlopeSouthProposals()) },
		{ TrackID.SLOPE_UP_CURVE_RIGHT, CreateProposalsByDirection(CreateSlopeNorthProposals(), CreateSlopeSouthProposals()) },
		{ TrackID.SBEND_LEFT, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateFlatSouthProposals(false)) },
		{ TrackID.SBEND_RIGHT, CreateProposalsByDirection(CreateFlatNorthProposals(), CreateFlatSouthProposals(false)) }
	};

    /// <summary>
    /// Set from the last proposal and reset to _NONE by Enter, UnInitGame and ClearProposedTrack.
    /// SetProposedTrack compares against it to decide whether the temporary track must be rebuilt.
    /// </summary>
    public TrackID proposedTrackTypeId { get; private set; }
	public FloorIntVector2 currentDirection { get; private set; }
    /// <summary>
    /// proposedRotation and proposedDirection are both copied from the proposal's worldRotation,
    /// but they reach CreateTrackUserCommand as separate rotation ints.
    /// </summary>
    public FloorIntVector2 proposedRotation = FloorIntVector2.DEFAULT_ROTATION;
    public FloorIntVector2 proposedDirection = FloorIntVector2.DEFAULT_ROTATION;

    private Track tempTrack;
	private TrackInfo currentTrackTypeInfo;
	/// <summary>
	/// Top solid layer at the proposal's target coordinate. While it is null, UpdateProposedTrack
	/// only clears the overlay and leaves the preview alone.
	/// </summary>
	private FloorTileLayer proposedLayer;
	public int proposedHeight;
	public TrackLandMode proposedTrackLandMode;
    public BridgeID proposedBridgeTypeId;
    private Bridge tempBridge;
    /// <summary>
    /// When true, SetTempOccupier mirrors each base offset with Flip before rotating it.
    /// </summary>
    private bool isFlipped;

    /// <summary>
    /// The track being extended. Most preview and placement steps dereference it, so they need a
    /// selection first.
    /// </summary>
    private Track sourceTrack;
	/// <summary>
	/// Layers that received the temporary track as occupier, kept so ClearTempOccupier can undo
	/// exactly those.
	/// </summary>
	private List<FloorTileLayer> tempBuildingOccupierLayers = new List<FloorTileLayer>();
	/// <summary>
	/// Shared by every validity check here. Its layerAdjustments list drives both applying and
	/// undoing the terrain preview, so it is reset only after the adjusted layers are restored.
	/// </summary>
	public ValidityResult validityResult = new ValidityResult();
	public bool isValidTrackPlacement;
	public string currentProposedMessage = "";

    public static event Action<TrackLandMode> onLandModeChanged;
    public static event Action<TrackID> onTrackTypeChanged;
    public static event Action<Track> onSourceTrackChanged;
    public static event Action onProposedMessageChanged;

    public static event Action<float> onUnsupportedBridgeLengthChanged;
    /// <summary>
    /// Summed track length of the unsupported bridge run behind the source, as measured by
    /// UpdateUnsupportedLength.
    /// </summary>
    public float currentUnsupportedBridgeLength;
	public static event Action<int> onBridgeSupportHeightChanged;
	/// <summary>
	/// Output of the last IsValidTrackBridge call; it is announced only in BRIDGE_SUPPORT mode.
	/// </summary>
	public int currentBridgeSupportHeight;
	List<BridgeSupport> tempBridgeSupports = new List<BridgeSupport>();

	/// <summary>
	/// Scratch list for the neighbours of a track being removed.
	/// </summary>
	private List<Track> tempNeighbours = new List<Track>();
    /// <summary>
    /// Physics layer mask for the Bridge layer, set in Enter and used as the second hit test when
    /// picking a source.
    /// </summary>
    private int customLayer;

    /// <summary>
    /// Handle of a running FlashCo, stopped by CancelTrack; isFlashOn is the phase that FlashCo
    /// last switched to.
    /// </summary>
    private Coroutine flashCo;
    private bool isFlashOn;

    private Track currentHighlightTrack;
    /// <summary>
    /// Neighbour chosen before a removal; it becomes the source once the removal command is
    /// processed.
    /// </summary>
    private Track tempSourceTrack;
    /// <summary>
    /// Acquired in Enter and released in Exit. In between it shows the hover highlight, the
    /// selected track or the proposal footprint.
    /// </summary>
    private HighlightOverlayGroup mainOverlayGroup;

    public InputTrackState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug) {

	}

	/// <summary>
	/// Only drops references to the temporary objects and does not destroy their renders, unlike
	/// CancelTrack.
	/// </summary>
	public override void UnInitGame() {
		base.UnInitGame();

		tempTrack = null;
		currentTrackTypeInfo = null;
		proposedLayer = null;
        tempBridge = null;
		tempBridgeSupports.Clear();
		tempBuildingOccupierLayers.Clear();
		sourceTrack = null;
        currentHighlightTrack = null;
		proposedTrackTypeId = TrackID._NONE;
        validityResult.Reset();
	}

	public override void Enter() {
        proposedTrackTypeId = TrackID._NONE;
        customLayer = 1 << LayerMask.NameToLayer("Bridge");

		GameUI.instance.ShowAllTrackHeightOverlays(Player.me);
		GameRender.instance.SetTrackUnconnectionMarkersVisibility(true);
		// Fetched before any selection can happen, because SetSourceTrack, UpdateHighlightTrack
		// and UpdateProposedTrack all write into this group.
		mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
	}

	/// <summary>
	/// With a source selected, a cancel only clears the selection and returns false. With nothing
	/// selected, it returns true.
	/// </summary>
	public override bool Cancel() {
		if(sourceTrack != null) {
			CancelTrack();
			return false;
		}

		return true;
	}

	public override void Exit() {
		base.Exit();

        currentHighlightTrack = null;
		tempBridgeSupports.Clear();
        GameUI.instance.HideAllTrackHeightOverlays();
		// CancelTrack clears mainOverlayGroup, so it has to run before the group is released
		// below.
		CancelTrack();

        tempNeighbours.Clear();
        tempSourceTrack = null;
		GameRender.instance.SetTrackUnconnectionMarkersVisibility(false);
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
    }

	public override void OnLeftMouseDown() {
		TrySelectSourceTrack();
    }

    /// <summary>
    /// Hover highlighting runs only while no source is selected.
    /// </summary>
    public override void Update() {
        if(sourceTrack == null) {
		    UpdateHighlightTrack();
        }
    }

	private void ClearTempBridge() {
		if(tempBridge != null) {
			tempBridge.DestroyRender();
			tempBridge = null;
		}
	}

	private void CreateTempBridge() {
		ClearTempBridge();

		// The bridge type is passed as a byte id. Its supported state, footprint layer and
		// rotation come from the current proposal fields.
		tempBridge = Entity.GenerateObject<Bridge>((byte)proposedBridgeTypeId);
		tempBridge.SetState(Bridge.State.TEMPORARY);
        tempBridge.OnTempCreation(proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT, new List<FloorTileLayer> { proposedLayer }, proposedRotation);
		tempBridge.CreateRender();
    }

	private void ClearTempTrack() {
        if(tempTrack != null) {
			tempTrack.DestroyRender();
			tempTrack = null;
        }
    }

	private void CreateTempTrack() {
		// An existing temporary track of the same type is kept and is only moved later by
		// UpdateProposedTrack.
		if(tempTrack != null && tempTrack.typeId == proposedTrackTypeId) { return; }

		ClearTempTrack();

		tempTrack = Entity.GenerateObject<Track>((byte)proposedTrackTypeId);
		tempTrack.OnTempCreation();
        // A starting value only; UpdateProposedTrack overwrites it with proposedLayer.
        tempTrack.tempOccupierData.mainBaseLayer = currentFloorTileLayer;
		tempTrack.CreateRender();
	}

	private void TrySelectSourceTrack() {
		EntityRender entityRender;
        // The default hit test runs first, and the Bridge-layer mask is tried only when the
        // default test finds nothing.
        if(GetEntityRenderAtInputPosition(out entityRender) || GetEntityRenderAtInputPosition(out entityRender, customLayer)) {
            Debug.LogFormat("[1] ____ entityRender.entity: {0}", entityRender.entity);
			if(entityRender.entity.type == EntityInfo.Type.TRACK) {
				SetSourceTrack(entityRender.entity as Track);
				return;
            }
            else if(entityRender.entity.type == EntityInfo.Type.BRIDGE) {
                Bridge bridge = entityRender.entity as Bridge;
				Track sourceTrack;
                if(bridge?.occupierData != null && bridge.occupierData.mainBaseLayer.HasOccupier(out sourceTrack)) {
					SetSourceTrack(sourceTrack);
					return;
                }
            }
		}

		// Reached when no hit entity yielded a track. It falls back to the tile under the cursor,
		// prefers that tile's tunnel layer, and accepts only a track with fewer than two neighbour
		// connections. Tracks hit directly above are not held to that limit.
		if(currentFloorTileLayer != null) {
			FloorTileLayer tunnelLayer;
			if(currentFloorTileLayer.parentTile.TryGetLayer(FloorTileLayer.Type.TUNNEL, out tunnelLayer)) {
				Track sourceTrack;
				if(tunnelLayer.HasOccupier(out sourceTrack) && sourceTrack.neighbourTrackLocalConnections.Count < 2) {
					SetSourceTrack(sourceTrack);
                }
			}
			else {
				Track sourceTrack;
				if(currentFloorTileLayer.HasOccupier(out sourceTrack) && sourceTrack.neighbourTrackLocalConnections.Count < 2) {
					SetSourceTrack(sourceTrack);
                }
			}
		}
	}

	public void SetSourceTrack(Track track) {
		sourceTrack = track;
        // Set replaces whatever the group showed, such as the hover highlight, with the selected
        // track's layers.
        mainOverlayGroup.Set(sourceTrack.occupierData.additionalBaseLayers, TerrainOverlayTypeId.TrackSelected, default(Color));
        if(onSourceTrackChanged != null) { onSourceTrackChanged(sourceTrack); }
    }

    /// <summary>
    /// Leaves the overlay as it is; CancelTrack clears it.
    /// </summary>
    private void UnsetSourceTrack() {
		sourceTrack = null;
        if(onSourceTrackChanged != null) { onSourceTrackChanged(sourceTrack); }
    }

	public Track GetSourceTrack() {
		return sourceTrack;
    }

    /// <summary>
    /// The reason returned by CanRemove is dropped, and only the yes-or-no answer is kept.
    /// </summary>
    public bool CanRemoveTrack() {
		if(sourceTrack == null) { return false; }

		ValidityResultType validityResultType;
		if(!sourceTrack.CanRemove(out validityResultType)) { return false; }

		return true;
    }

    public void TryRemoveTrack() {
        if(!CanRemoveTrack()) { return; }

        // The preview is undone first, so removal starts from the real terrain.
        ClearTempOccupier();
        ClearTempLayerAdjustments();
        tempNeighbours.Clear();
		// Neighbours are collected before the command is recorded, while the track is still linked
		// to them. The first one becomes the next source once the removal is processed, so the
		// player can keep removing along the line.
		sourceTrack.GetTrackNeighbours(tempNeighbours);
        GameUI.instance.RemoveTrackHeightOverlay(sourceTrack);
        if(tempNeighbours.Count > 0) {
            tempSourceTrack = tempNeighbours[0];
        }

		RemoveTrackUserCommand command = new RemoveTrackUserCommand(sourceTrack);
        command.onProcessed += Cmd_onProcessed1;
        Game.instance.RecordUserCommand(command, Player.me);

        MasterAudio.PlaySoundAndForget(AudioManager.instance.removeTrackSFX);

        // With no neighbour there is nothing to move the selection to, so the selection and
        // preview are cleared at once.
        if(tempNeighbours.Count == 0) {
            CancelTrack();
        }
    }

    /// <summary>
    /// Hands the selection to the neighbour saved by TryRemoveTrack and then forgets it, so the
    /// hand-over happens once.
    /// </summary>
    private void Cmd_onProcessed1(UserCommand cmd) {
        if(tempSourceTrack != null) {
            SetSourceTrack(tempSourceTrack);
            tempSourceTrack = null;
        }
    }

    /// <summary>
    /// Applies a proposal, such as one filled by ProposeFromSourceTrack, rebuilds only the
    /// temporary objects whose inputs changed, and then revalidates. The previous values are read
    /// from the fields, so calling SetLandType first with the same mode leaves no land-mode change
    /// for this method to react to.
    /// </summary>
    public void SetProposedTrack(TrackProposal trackProposal) {
		TrackID prevTrackID = proposedTrackTypeId;
        TrackLandMode prevTrackLandMode = proposedTrackLandMode;
        BridgeID prevBridgeTypeId = proposedBridgeTypeId;

		proposedTrackTypeId = trackProposal.trackTypeId;
        currentTrackTypeInfo = proposedTrackTypeId.ToInfo();
		proposedLayer = trackProposal.layer;
		proposedRotation = trackProposal.worldRotation;
		proposedDirection = trackProposal.worldRotation;
		proposedHeight = trackProposal.height;
		proposedTrackLandMode = trackProposal.landMode;
        proposedBridgeTypeId = trackProposal.bridgeTypeId;

        // Earlier previews are undone before the new validation fills validityResult again.
        ClearTempLayerAdjustments();
        ClearTempOccupier();

        if(prevTrackID != proposedTrackTypeId) {
			CreateTempTrack();
        }

        // Land-mode transitions: entering a bridge mode creates the temporary bridge, leaving one
        // destroys it, and switching between BRIDGE and BRIDGE_SUPPORT only flips the existing
        // bridge's supported flag.
        if(prevTrackLandMode != proposedTrackLandMode) {
            if(!IsBridge(prevTrackLandMode) && IsBridge(proposedTrackLandMode)) {
                CreateTempBridge();
            }
            else if(IsBridge(prevTrackLandMode) && !IsBridge(proposedTrackLandMode)) {
                ClearTempBridge();
            }
            else if(IsBridge(prevTrackLandMode) && IsBridge(proposedTrackLandMode)) {
                tempBridge.isSupported = proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT;
                tempBridge.AddEvent(EntityEvent.Type.BridgeSupportUpdated, tempBridge.isSupported ? 1 : 0);
            }
        }
        else {
            // The same land mode with a new bridge type needs a fresh bridge object.
            if(IsBridge(proposedTrackLandMode) && proposedBridgeTypeId != prevBridgeTypeId) {
                CreateTempBridge();
            }
        }

        UpdateProposedTrack();
        if(onTrackTypeChanged != null) { onTrackTypeChanged(proposedTrackTypeId); }
    }

    private bool IsBridge(TrackLandMode trackLandMode) {
        return trackLandMode == TrackLandMode.BRIDGE || trackLandMode == TrackLandMode.BRIDGE_SUPPORT;
    }

    /// <summary>
    /// Resetting the type ids to _NONE makes the next SetProposedTrack see a change. The temporary
    /// track is then recreated, and in a bridge mode so is the bridge. proposedTrackLandMode is
    /// kept.
    /// </summary>
    public void ClearProposedTrack() {
		proposedTrackTypeId = TrackID._NONE;
		proposedLayer = null;
        proposedBridgeTypeId = BridgeID._NONE;
    }

	/// <summary>
	/// Only records the mode and raises onLandModeChanged, and repeated values are ignored. No
	/// preview is rebuilt here.
	/// </summary>
	public void SetLandType(TrackLandMode proposedTrackLandMode) {
		if(this.proposedTrackLandMode == proposedTrackLandMode) { return; }

		this.proposedTrackLandMode = proposedTrackLandMode;
        if(onLandModeChanged != null) { onLandModeChanged(proposedTrackLandMode); }
    }

	/// <summary>
	/// Revalidates the current proposal and refreshes its preview. It needs sourceTrack and
	/// tempTrack set, and tempBridge as well in a bridge mode.
	/// </summary>
	private void UpdateProposedTrack() {
		mainOverlayGroup.Clear();
        
        if(proposedLayer != null) {
			isValidTrackPlacement = false;
			ClearTempLayerAdjustments();
            // The source track's highlight is redrawn because the group was cleared above.
            mainOverlayGroup.Add(sourceTrack.occupierData.additionalBaseLayers, TerrainOverlayTypeId.TrackSelected);

            // Ground placement: a valid result applies the previewed terrain changes and marks the
            // footprint layers as temporarily occupied, while an invalid one only publishes the
            // reason.
            if(proposedTrackLandMode == TrackLandMode.LAND) {
				if(Game.instance.IsValidTrackPosition(Player.me, proposedTrackTypeId, proposedRotation, sourceTrack, proposedHeight, proposedLayer, false, ref validityResult)) {
					isValidTrackPlacement = true;
				}

				if(isValidTrackPlacement) {
					currentProposedMessage = "";
					if(onProposedMessageChanged != null) { onProposedMessageChanged(); }

					DoTempLayerAdjustments();
					SetTempOccupier(proposedLayer, currentTrackTypeInfo.baseOffsets);
				}
				else {
					currentProposedMessage = validityResult.GetDescription();
					if(onProposedMessageChanged != null) { onProposedMessageChanged(); }
				}

                // Footprint: each base offset is rotated by the proposal's rotation and added to
                // proposedLayer.coord. Tiles off the floor grid are skipped, and the rest get
                // their land layer tinted valid or invalid.
                foreach(TrackBaseOffset trackBaseOffset in currentTrackTypeInfo.baseOffsets) {
					FloorIntVector2 coord = trackBaseOffset.coord;
					coord.Rotate(proposedRotation.ToRotationInt());
					FloorTile floorTile = Game.instance.floorData.GetFloorTile(proposedLayer.coord + coord);
					if(floorTile != null) {
						FloorTileLayer floorTileLayer = floorTile.GetLandLayer();
						mainOverlayGroup.Add(floorTileLayer, (isValidTrackPlacement ? TerrainOverlayTypeId.BuildValidTrack : TerrainOverlayTypeId.BuildInvalid), default(Color), -1);
					}
				}
            }
            else if(proposedTrackLandMode == TrackLandMode.BRIDGE || proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT) {
                // IsValidTrackBridge also writes the support height it computed into
                // currentBridgeSupportHeight.
                if(Game.instance.IsValidTrackBridge(Player.me, proposedBridgeTypeId, proposedLayer, proposedRotation, proposedHeight, proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT, ref validityResult, ref currentBridgeSupportHeight)) {
                    isValidTrackPlacement = true;
                }

				// A plain BRIDGE must also stay within the unsupported length limit, counted back
				// from the source.
				if(isValidTrackPlacement && proposedTrackLandMode == TrackLandMode.BRIDGE) {
					if(!UpdateUnsupportedLength()) {
						isValidTrackPlacement = false;
						validityResult.type = ValidityResultType.Bridge_Unsupported;
                    }
				}

				if(proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT && onBridgeSupportHeightChanged != null) {
					onBridgeSupportHeightChanged(currentBridgeSupportHeight);
                }

                if(isValidTrackPlacement) {
					currentProposedMessage = "";
					if(onProposedMessageChanged != null) { onProposedMessageChanged(); }
                }
                else {
					currentProposedMessage = validityResult.GetDescription();
					if(onProposedMessageChanged != null) { onProposedMessageChanged(); }
                }

				// The support list is rebuilt on each update from the bridge type's base offsets.
				// Every support takes proposedLayer, that tile's top solid layer as the layer
				// below, and the proposed height.
				tempBridgeSupports.Clear();
                foreach(BridgeBaseOffset bridgeBaseOffset in proposedBridgeTypeId.ToInfo().baseOffsets) {
                    foreach(BridgeBaseOffsetSupportInfo supportInfo in bridgeBaseOffset.supports) {
						tempBridgeSupports.Add(new BridgeSupport {
							id = supportInfo.id,
							cornerIndex = supportInfo.cornerIndex,
							offsetPos = supportInfo.offset,
							layer = proposedLayer,
							belowLayer = proposedLayer.parentTile.GetTopSolidLayer(),
							overrideHeight = proposedHeight
						});
					}
				}

				// The temporary bridge is moved and is told its validity and supported state
				// through entity events.
				tempBridge.tempOccupierData.mainBaseLayer = proposedLayer;
				tempBridge.tempOccupierData.overrideHeight = proposedHeight;
				tempBridge.tempOccupierData.rotation = proposedRotation;
				tempBridge.SetBridgeSupports(tempBridgeSupports);
				tempBridge.AddEvent(EntityEvent.Type.TempPositionUpdated);
				tempBridge.AddEvent(EntityEvent.Type.BridgeValidityUpdated, isValidTrackPlacement ? 1 : 0);
				tempBridge.AddEvent(EntityEvent.Type.BridgeSupportUpdated, proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT ? 1 : 0);

				// A valid bridge leaves the footprint untinted, so inside this branch the tint
				// always comes out as BuildInvalid.
				if(!isValidTrackPlacement) {
					foreach(TrackBaseOffset trackBaseOffset in currentTrackTypeInfo.baseOffsets) {
						FloorIntVector2 coord = trackBaseOffset.coord;
						coord.Rotate(proposedRotation.ToRotationInt());
						FloorTile floorTile = Game.instance.floorData.GetFloorTile(proposedLayer.coord + coord);
						if(floorTile != null) {
							FloorTileLayer floorTileLayer = floorTile.GetLandLayer();
							mainOverlayGroup.Add(floorTileLayer, (isValidTrackPlacement ? TerrainOverlayTypeId.BuildValidTrack : TerrainOverlayTypeId.BuildInvalid), default(Color), -1);
						}
					}
				}
            }
            
            // The temporary track follows the proposal in every land mode.
            tempTrack.tempOccupierData.mainBaseLayer = proposedLayer;
			tempTrack.proposedHeight = proposedHeight;
			tempTrack.tempOccupierData.rotation = proposedRotation;
			tempTrack.AddEvent(EntityEvent.Type.TempPositionUpdated);
        }
    }

	/// <summary>
	/// Walks from the source along connected tracks whose main base layer is a BRIDGE layer, adding
	/// each track's trackLength. It stops at a supported bridge, off bridge layers, after 30
	/// tracks, or on reaching the limit, and returns whether the total stays below the limit.
	/// Example with limit 4 and tracks of length 1: three unsupported tracks and then a supported
	/// one give 3, so the result is true; five unsupported tracks stop at 4, and 4 &lt; 4 is false.
	/// </summary>
	private bool UpdateUnsupportedLength() {
		Track t = sourceTrack;
		Track t2 = null;

		int totalNumTracks = 0;

		currentUnsupportedBridgeLength = 0;
		int maxLength = Game.instance.codex.globalInfo.maxUnsupportedBridgeLength;
		// Unrestricted elevated rail lifts the length limit, leaving the 30-track cap and supports
		// as the only stops.
		if(Game.instance.isElevatedRailUnrestricted) {
			maxLength = int.MaxValue;
        }
		// ReusableData.tempTracks is a shared scratch list, cleared before each use.
		List<Track> tempTracks = ReusableData.tempTracks;
		tempTracks.Clear();
		while(t != null && t.occupierData.mainBaseLayer.type == FloorTileLayer.Type.BRIDGE && totalNumTracks++ < 30 && currentUnsupportedBridgeLength < maxLength) {
            Bridge supportBridge;
			// A track standing on a supported bridge ends the run without adding its own length.
			if(t.occupierData.mainBaseLayer.HasBridge(out supportBridge)) {
				if(supportBridge.isSupported) {
					break;
                }
            }
			currentUnsupportedBridgeLength += t.GetInfo().trackLength;

			tempTracks.Clear();
			t.GetTrackNeighbours(tempTracks);
			// Steps to the first neighbour that is not the track just left, so the walk keeps
			// moving away from where it came. On the first step any neighbour can be taken.
			foreach(Track nt in tempTracks) {
				if(nt != t2) {
					t2 = t;
					t = nt;
					break;
				}
			}
		}

        if(onUnsupportedBridgeLengthChanged != null) { onUnsupportedBridgeLengthChanged(currentUnsupportedBridgeLength); }
        return currentUnsupportedBridgeLength < maxLength;
		
	}

	/// <summary>
	/// Blinks the preview: after switching on it waits 0.6 s, after switching off it waits 0.3 s,
	/// and it repeats until stopped through flashCo.
	/// </summary>
	private IEnumerator FlashCo() {
        while(true) {
            isFlashOn = !isFlashOn;
            UpdateFlash();
            yield return new WaitForSeconds(isFlashOn ? 0.6f : 0.3f);
        }
    }

    /// <summary>
    /// The on phase rebuilds the whole preview, including terrain adjustments and occupancy. The
    /// off phase undoes them and hides the temporary track.
    /// </summary>
    private void UpdateFlash() {
        if(isFlashOn) {
            UpdateProposedTrack();
			if(tempTrack != null) {
                tempTrack.AddEvent(EntityEvent.Type.EntityToggleVisibility, 1);
            }
		}
        else {
            ClearTempLayerAdjustments();
            ClearTempOccupier();
			if(tempTrack != null) {
				tempTrack.AddEvent(EntityEvent.Type.EntityToggleVisibility, 0);
            }
		}
    }

    /// <summary>
    /// Validity is checked again from scratch after the preview is undone, so the check sees the
    /// real terrain rather than the temporary adjustments and occupancy.
    /// </summary>
    public void TryPlaceTrack() {
        ClearTempOccupier();
        ClearTempLayerAdjustments();
        validityResult.Reset();

		bool isValid = false;
		if(proposedTrackLandMode == TrackLandMode.BRIDGE || proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT) {
			isValid = Game.instance.IsValidTrackBridge(Player.me, proposedBridgeTypeId, proposedLayer, proposedRotation, proposedHeight, proposedTrackLandMode == TrackLandMode.BRIDGE_SUPPORT, ref validityResult, ref currentBridgeSupportHeight);
		}
		else {
			isValid = Game.instance.IsValidTrackPosition(Player.me, proposedTrackTypeId, proposedRotation, sourceTrack, proposedHeight, proposedLayer, false, ref validityResult);
        }

		if(isValid) {
            // The selection moves to the new track only when the command reports itself processed.
            CreateTrackUserCommand command = new CreateTrackUserCommand(proposedTrackTypeId, proposedLayer, proposedRotation.ToRotationInt(), proposedDirection.ToRotationInt(), proposedHeight, proposedTrackLandMode, sourceTrack, proposedBridgeTypeId);
            command.onProcessed += Cmd_onProcessed;
            Game.instance.RecordUserCommand(command, Player.me);

            MasterAudio.PlaySoundAndForget(AudioManager.instance.placeTrackSFX);
        }
    }

	/// <summary>
	/// Unsubscribes first, so each command fires this once. A null group means the state was exited
	/// in the meantime, and the selection is left alone. Otherwise the created track becomes the
	/// source for the next piece and gets a height overlay.
	/// </summary>
	private void Cmd_onProcessed(UserCommand cmd) {
		cmd.onProcessed -= Cmd_onProcessed;

        if(mainOverlayGroup == null) { return; }

        mainOverlayGroup.Clear();
		SetSourceTrack((cmd as CreateTrackUserCommand).createdTrack);
		GameUI.instance.CreateInWorldTrackHeightOverlay((cmd as CreateTrackUserCommand).createdTrack);
	}

	/// <summary>
	/// Applies each adjustment from the last validity check in temporary mode and hides environment
	/// occupiers on its layer; ClearTempLayerAdjustments undoes both.
	/// </summary>
	private void DoTempLayerAdjustments() {
		int i = validityResult.layerAdjustments.Count;
		while(i-- > 0) {
            FloorTileLayer layer = validityResult.layerAdjustments[i].layer;
			validityResult.layerAdjustments[i].ApplyAdjustment(true);
            layer.SetEnvironmentOccupierVisibility(false);
        }
	}

	/// <summary>
	/// Undoes the terrain preview. It gathers the main and additional layers of every adjustment,
	/// keyed by coordinate so that each tile coordinate is restored once, then resets them from
	/// their stored heights and shows their environment occupiers again.
	/// </summary>
	private void ClearTempLayerAdjustments() {
		int i = validityResult.layerAdjustments.Count;
		ReusableData.tempCoordHash.Clear();
		// The hash and the list are shared ReusableData scratch collections, and both are cleared
		// before use.
		HashSet<FloorIntVector2> coordHash = ReusableData.tempCoordHash;
		ReusableData.tempLayers.Clear();
		List<FloorTileLayer> layers = ReusableData.tempLayers;
		while (i-- > 0) {
			FloorTileLayerAdjustment adjustment = validityResult.layerAdjustments[i];
			FloorTileLayer adjustmentLayer = adjustment.layer;
			if(coordHash.Contains(adjustmentLayer.coord) == false) {
				coordHash.Add(adjustmentLayer.coord);
                layers.Add(adjustmentLayer);
            }

			int b = adjustment.additionalLayers.Count;
			while(b-- > 0) {
				if(coordHash.Contains(adjustment.additionalLayers[b].coord) == false) {
                    coordHash.Add(adjustment.additionalLayers[b].coord);
					layers.Add(adjustment.additionalLayers[b]);
                }
            }
		}

        i = layers.Count;
        while(i-- > 0) {
            layers[i].ResetFromStoredHeight();
            layers[i].SetEnvironmentOccupierVisibility(true);
        }

        // validityResult is reset only after the restore, since the loop above reads its
        // adjustments.
        validityResult.Reset();
	}

	/// <summary>
	/// Reverses SetTempOccupier on every recorded layer: it removes the temporary occupier, clears
	/// the terrain offsets and refreshes the floor render.
	/// </summary>
	public virtual void ClearTempOccupier() {
		for(int i = 0; i < tempBuildingOccupierLayers.Count; i++) {
			tempBuildingOccupierLayers[i].SetTempOccupier(null);
            tempBuildingOccupierLayers[i].ClearTerrainOffsets(true);
            tempBuildingOccupierLayers[i].OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, true);
		}

		tempBuildingOccupierLayers.Clear();
	}

	/// <summary>
	/// Marks the top solid layer under each footprint tile as temporarily occupied by tempTrack.
	/// The list is cleared without undoing earlier entries, and the callers here run
	/// ClearTempOccupier beforehand.
	/// </summary>
	public virtual void SetTempOccupier(FloorTileLayer mainBaseLayer, List<TrackBaseOffset> baseOffsets) {
        tempBuildingOccupierLayers.Clear();
		for(int i = 0; i < baseOffsets.Count; i++) {
            FloorIntVector2 coord = baseOffsets[i].coord;
            if(isFlipped) {
                coord.Flip();
            }
			// Each offset is flipped if needed and then rotated into world orientation to find its
			// tile.
			coord.Rotate(proposedRotation.ToRotationInt());
			FloorTile tile = Game.instance.floorData.GetFloorTile(mainBaseLayer.coord + coord);
			if(tile != null) {
				FloorTileLayer tileLayer = tile.GetTopSolidLayer();
				// The offset is taken back from the layer actually found and then turned back by
				// the proposed rotation. A half turn undoes itself, so rotation 2 is rotated by 2
				// again. SetTerrainOffsets then receives an offset in the track's own frame
				// together with the rotation.
				coord = tileLayer.coord - mainBaseLayer.coord;

				int rotationInt = proposedRotation.ToRotationInt();
				if(rotationInt == 2) {
					coord.Rotate(rotationInt);
				}
				else if(rotationInt != 0) {
					coord.Rotate(FloorIntVector2.GetOppositeRotationInt(rotationInt));
                }

				tileLayer.SetTempOccupier(tempTrack);
                tileLayer.SetTerrainOffsets(coord, proposedRotation.ToRotationInt(), isFlipped, true, tempTrack);
                tempBuildingOccupierLayers.Add(tileLayer);
			}
		}
    }

	/// <summary>
	/// Full reset of the selection and preview. It uses mainOverlayGroup, so it must run while the
	/// state still holds one.
	/// </summary>
	private void CancelTrack() {
        if(flashCo != null) { CoreManager.instance.StopCoroutine(flashCo); }
        flashCo = null;

        mainOverlayGroup.Clear();
        ClearProposedTrack();
		UnsetSourceTrack();
		ClearTempTrack();
		ClearTempBridge();
		ClearTempOccupier();
		ClearTempLayerAdjustments();
	}

	/// <summary>
	/// Hover highlight while nothing is selected. The overlay is rebuilt only when the hovered
	/// track changes and is cleared when no track is hit, and only the default hit test is used
	/// here, not the Bridge mask.
	/// </summary>
	private void UpdateHighlightTrack() {
		bool hasFoundHover = false;
		EntityRender entityRender;
		if(GetEntityRenderAtInputPosition(out entityRender) && entityRender.entity.type == EntityInfo.Type.TRACK) {
			if(currentHighlightTrack != entityRender.entity) {
                currentHighlightTrack = entityRender.entity as Track;
                if(currentHighlightTrack != null) {
                    SetNewHighlightTrack();
                }
			}
			hasFoundHover = true;
        }

		if(!hasFoundHover) {
            mainOverlayGroup.Clear();
            currentHighlightTrack = null;
		}
	}

    private void SetNewHighlightTrack() {
        mainOverlayGroup.Set(currentHighlightTrack.occupierData.additionalBaseLayers, TerrainOverlayTypeId.SelectTrack, default(Color));
    }

	/// <summary>
	/// Fills a proposal's world rotation, layer and height for joining it to the given free end
	/// (NORTH or SOUTH) of a source track. The local offsets on the way are handed back for the
	/// track debug panel.
	/// </summary>
	public static void ProposeFromSourceTrack(TrackProposal trackProposal, Track track, FloorIntVector2 nextLocalDir, out FloorIntVector2 sourceCoordOffset, out FloorIntVector2 endOffset, out FloorIntVector2 worldCoordOffset) {
		TrackInfo sourceInfo = track.GetInfo ();
		TrackInfo trackPropInfo = trackProposal.trackTypeId.ToInfo ();

		// If nextLocalDir is neither NORTH nor SOUTH, the rotation is left as it was and every
		// offset stays zero, so the layer is looked up at the source's own coordinate.
		FloorIntVector2 localCoordOffset = FloorIntVector2.ZERO;
		// NORTH end: the proposal takes the source rotation turned by the source's endRotation. A
		// proposal joined by its own NORTH end is then turned back by the reverse of its
		// endRotation.
		if (nextLocalDir == FloorIntVector2.NORTH) {
			trackProposal.worldRotation = FloorIntVector2.Rotate (track.occupierData.rotation, sourceInfo.endRotation);
			if (trackProposal.localConnectionPoint == FloorIntVector2.NORTH) {
				trackProposal.worldRotation.Rotate (FloorIntVector2.ReverseRotationInt (trackPropInfo.endRotation));
			}
			// The anchor is the source's endOffset in the source's local frame.
			localCoordOffset = sourceInfo.endOffset;
		} else if (nextLocalDir == FloorIntVector2.SOUTH) {
			trackProposal.worldRotation = track.occupierData.rotation;
			if (trackProposal.localConnectionPoint == FloorIntVector2.SOUTH) {
				trackProposal.worldRotation.Rotate (FloorIntVector2.ReverseRotationInt (trackPropInfo.endRotation));
			} else if (trackPropInfo.endRotation == 1 || trackPropInfo.endRotation == 3) {
				trackProposal.worldRotation.Rotate (FloorIntVector2.ReverseRotationInt (trackPropInfo.endRotation));
			} else {
				trackProposal.worldRotation.Rotate (trackPropInfo.endRotation);
			}
			// The anchor is one step south of the source's base in its local frame.
			localCoordOffset = FloorIntVector2.SOUTH;
		}

		// The offset is saved before the proposal's own end offset is added, so both
		// values can be handed back.
		sourceCoordOffset = localCoordOffset;
		// Only a proposal joined by its NORTH end shifts the anchor, by its sizeOffset turned by
		// its endRotation or the reverse; the choice depends on the source end and on whether
		// endRotation is 1 or 3.
		endOffset = FloorIntVector2.ZERO;
		if (trackProposal.localConnectionPoint == FloorIntVector2.NORTH) {
			if (nextLocalDir == FloorIntVector2.NORTH) {
				if (trackPropInfo.endRotation == 1 || trackPropInfo.endRotation == 3) {
					endOffset = FloorIntVector2.Rotate (trackPropInfo.sizeOffset, FloorIntVector2.ReverseRotationInt (trackPropInfo.endRotation));
				} else {
					endOffset = FloorIntVector2.Rotate (trackPropInfo.sizeOffset, trackPropInfo.endRotation);
				}
			} else if (nextLocalDir == FloorIntVector2.SOUTH) {
				if (trackPropInfo.endRotation == 1 || trackPropInfo.endRotation == 3) {
					endOffset = FloorIntVector2.Rotate (trackPropInfo.sizeOffset, trackPropInfo.endRotation);
				} else {
					endOffset = FloorIntVector2.Rotate (trackPropInfo.sizeOffset, FloorIntVector2.ReverseRotationInt (trackPropInfo.endRotation));
				}
			}
			localCoordOffset += endOffset;
		}

		// get world coordinate offset relative to this track
		worldCoordOffset = FloorIntVector2.Rotate(localCoordOffset, track.occupierData.rotation);

		// get world coordinate with that world coord offset
		FloorIntVector2 worldCoord = track.occupierData.mainBaseLayer.coord + worldCoordOffset;

		// get floor layer from world coordinate of that track placement
		trackProposal.layer = Game.instance.floorData.GetTopSolidLayer(worldCoord);

		// get world height from source track
		int heightChangeFromSourceTrack = track.startHeight;
		// Height is taken relative to the source's start: leaving from NORTH adds the source's
		// endHeightChange, and a proposal joined by its NORTH end subtracts its own. Example:
		// startHeight 2, source endHeightChange 1, proposal endHeightChange 1 joined at NORTH
		// gives 2 + 1 - 1 = 2.
		if (nextLocalDir == FloorIntVector2.NORTH) {
			heightChangeFromSourceTrack += sourceInfo.endHeightChange;
		}
		if (trackProposal.localConnectionPoint == FloorIntVector2.NORTH) {
			heightChangeFromSourceTrack -= trackPropInfo.endHeightChange;
		}

		trackProposal.height = heightChangeFromSourceTrack;
	}

	/// <summary>
	/// Keys use FloorIntVector2IDComparer rather than the default equality.
	/// </summary>
	private static Dictionary<FloorIntVector2, List<TrackProposal>> CreateProposalsByDirection(List<TrackProposal> northProposals, List<TrackProposal> southProposals) {
		return new Dictionary<FloorIntVector2, List<TrackProposal>>(FloorIntVector2IDComparer.instance) {
			{ FloorIntVector2.NORTH, northProposals },
			{ FloorIntVector2.SOUTH, southProposals }
		};
	}

	/// <summary>
	/// Both step track types appear twice: once stepping up and joined at SOUTH, and once stepping
	/// down and joined at NORTH.
	/// </summary>
	private static List<TrackProposal> CreateFlatNorthProposals() {
		return new List<TrackProposal> {
			CreateProposal(TrackID.STANDARD, TrackDirectionMode.STANDARD, TrackElevationMode.FLAT, FloorIntVector2.SOUTH),
			CreateProposal(TrackID.SLOPE_UP_IN, TrackDirectionMode.STANDARD, TrackElevationMode.UP, FloorIntVector2.SOUTH),
			CreateProposal(TrackID.SLOPE_UP_OUT, TrackDirectionMode.STANDARD, TrackElevationMode.DOWN, FloorIntVector2.NORTH),
			CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT, TrackStepMode.SLOPE_STEP_UP, FloorIntVector2.SOUTH),
			CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT_SMALL, TrackStepMode.SLOPE_STEP_UP_SMALL, FloorIntVector2.SOUTH),
			CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT, TrackStepMode.SLOPE_STEP_DOWN, FloorIntVector2.NORTH),
			CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT_SMALL, TrackStepMode.SLOPE_STEP_DOWN_SMALL, FloorIntVector2.NORTH),
			CreateProposal(TrackID.CURVE_LEFT, TrackDirectionMode.SMALL_LEFT, TrackElevationMode.FLAT, FloorIntVector2.SOUTH),
			CreateProposal(TrackID.CURVE_RIGHT, TrackDirectionMode.SMALL_RIGHT, TrackElevationMode.FLAT, FloorIntVector2.SOUTH),
			CreateSpecialProposal(TrackID.SBEND_LEFT, TrackSpecialMode.SBEND_LEFT, FloorIntVector2.SOUTH),
			CreateSpecialProposal(TrackID.SBEND_RIGHT, TrackSpecialMode.SBEND_RIGHT, FloorIntVector2.SOUTH)
		};
	}

	/// <summary>
	/// isSlopeOutFirst only swaps the order of the SLOPE_UP_OUT and SLOPE_UP_IN entries; every
	/// other entry keeps its position.
	/// </summary>
	private static List<TrackProposal> CreateFlatSouthProposals(bool isSlopeOutFirst) {
		List<TrackProposal> proposals = new List<TrackProposal>();
		proposals.Add(CreateProposal(TrackID.STANDARD, TrackDirectionMode.STANDARD, TrackElevationMode.FLAT, FloorIntVector2.NORTH));
		if(isSlopeOutFirst) {
			proposals.Add(CreateProposal(TrackID.SLOPE_UP_OUT, TrackDirectionMode.STANDARD, TrackElevationMode.DOWN, FloorIntVector2.NORTH));
			proposals.Add(CreateProposal(TrackID.SLOPE_UP_IN, TrackDirectionMode.STANDARD, TrackElevationMode.UP, FloorIntVector2.SOUTH));
		}
		else {
			proposals.Add(CreateProposal(TrackID.SLOPE_UP_IN, TrackDirectionMode.STANDARD, TrackElevationMode.UP, FloorIntVector2.SOUTH));
			proposals.Add(CreateProposal(TrackID.SLOPE_UP_OUT, TrackDirectionMode.STANDARD, TrackElevationMode.DOWN, FloorIntVector2.NORTH));
		}
		proposals.Add(CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT, TrackStepMode.SLOPE_STEP_DOWN, FloorIntVector2.NORTH));
		proposals.Add(CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT_SMALL, TrackStepMode.SLOPE_STEP_DOWN_SMALL, FloorIntVector2.NORTH));
		proposals.Add(CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT, TrackStepMode.SLOPE_STEP_UP, FloorIntVector2.SOUTH));
		proposals.Add(CreateStepProposal(TrackID.SLOPE_UP_IN_AND_OUT_SMALL, TrackStepMode.SLOPE_STEP_UP_SMALL, FloorIntVector2.SOUTH));
		// Curves here join at their NORTH end and carry the opposite direction mode to the ones in
		// the north list.
		proposals.Add(CreateProposal(TrackID.CURVE_LEFT, TrackDirectionMode.SMALL_RIGHT, TrackElevationMode.FLAT, FloorIntVector2.NORTH));
		proposals.Add(CreateProposal(TrackID.CURVE_RIGHT, TrackDirectionMode.SMALL_LEFT, TrackElevationMode.FLAT, FloorIntVector2.NORTH));
		proposals.Add(CreateSpecialProposal(TrackID.SBEND_LEFT, TrackSpecialMode.SBEND_LEFT, FloorIntVector2.NORTH));
		proposals.Add(CreateSpecialProposal(TrackID.SBEND_RIGHT, TrackSpecialMode.SBEND_RIGHT, FloorIntVector2.NORTH));
		return proposals;
	}

	/// <summary>
	/// Every entry here joins by its SOUTH end. The south slope list mirrors it with NORTH joins,
	/// DOWN for UP, SLOPE_UP_IN in place of SLOPE_UP_OUT, and swapped curve direction modes.
	/// </summary>
	private static List<TrackProposal> CreateSlopeNorthProposals() {
		return new List<TrackProposal> {
			CreateProposal(TrackID.SLOPE, TrackDirectionMode.STANDARD, TrackElevationMode.UP, FloorIntVector2.SOUTH),
			CreateProposal(TrackID.SLOPE_UP_OUT, TrackDirectionMode.STANDARD, TrackElevationMode.FLAT, FloorIntVector2.SOUTH),
			CreateProposal(TrackID.SLOPE_UP_CURVE_LEFT, TrackDirectionMode.SMALL_LEFT, TrackElevationMode.UP, FloorIntVector2.SOUTH),
			CreateProposal(TrackID.SLOPE_UP_CURVE_RIGHT, TrackDirectionMode.SMALL_RIGHT, TrackElevationMode.UP, FloorIntVector2.SOUTH)
		};
	}

	private static List<TrackProposal> CreateSlopeSouthProposals() {
		return new List<TrackProposal> {
			CreateProposal(TrackID.SLOPE, TrackDirectionMode.STANDARD, TrackElevationMode.DOWN, FloorIntVector2.NORTH),
			CreateProposal(TrackID.SLOPE_UP_IN, TrackDirectionMode.STANDARD, TrackElevationMode.FLAT, FloorIntVector2.NORTH),
			CreateProposal(TrackID.SLOPE_UP_CURVE_LEFT, TrackDirectionMode.SMALL_RIGHT, TrackElevationMode.DOWN, FloorIntVector2.NORTH),
			CreateProposal(TrackID.SLOPE_UP_CURVE_RIGHT, TrackDirectionMode.SMALL_LEFT, TrackElevationMode.DOWN, FloorIntVector2.NORTH)
		};
	}

	/// <summary>
	/// Sets only the track type, direction mode, elevation mode and connection point; the step and
	/// special modes keep their defaults.
	/// </summary>
	private static TrackProposal CreateProposal(TrackID trackTypeId, TrackDirectionMode directionMode, TrackElevationMode elevationMode, FloorIntVector2 localConnectionPoint) {
		return new TrackProposal {
			trackTypeId = trackTypeId,
			directionMode = directionMode,
			elevationMode = elevationMode,
			localConnectionPoint = localConnectionPoint
		};
	}

	/// <summary>
	/// Step proposals carry only a track type, a step mode and a connection point.
	/// </summary>
	private static TrackProposal CreateStepProposal(TrackID trackTypeId, TrackStepMode stepMode, FloorIntVector2 localConnectionPoint) {
		return new TrackProposal {
			trackTypeId = trackTypeId,
			stepMode = stepMode,
			localConnectionPoint = localConnectionPoint
		};
	}

	/// <summary>
	/// Special proposals carry only a track type, a special mode and a connection point.
	/// </summary>
	private static TrackProposal CreateSpecialProposal(TrackID trackTypeId, TrackSpecialMode specialMode, FloorIntVector2 localConnectionPoint) {
		return new TrackProposal {
			trackTypeId = trackTypeId,
			specialMode = specialMode,
			localConnectionPoint = localConnectionPoint
		};
	}
}
