/*
 * Represents one placed piece of railway track and its links to the tracks at either end.
 * OnCreation or OnTempCreation set a track up, and AddTrackNeighbour and
 * CheckForOtherTrackNeighbour link it in the NORTH and SOUTH slots of
 * neighbourTrackLocalConnections. Trains use the track in two ways. The per-type curve functions
 * give a position, heading, pitch and height at each point of progress. The occupancy methods
 * decide whether a train may enter, and they hand that job to a TrainSignalBlock when one is
 * assigned. Loading has two steps: Deserialise stores entity uids in the pp fields, and
 * OnPostDeserialise later turns them into object references.
 * PostDeserialiseProcessTrainSignalBlock then passes the restored occupancy on to the block.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An Entity whose tile layers come from its occupier data and whose shape comes from TrackInfo,
/// which is chosen by typeId.
/// </summary>
public class Track : Entity
{
	// Temp is for track not yet confimred
	public enum State
	{
		ACTIVE,
		TEMPORARY,
		UNDER_CONSTRUCTION
	};

	/// <summary>
	/// Reads and writes typeId as a byte by casting it between TrackID and byte.
	/// </summary>
	public override byte byteTypeId
	{
		get { return (byte)typeId; }
		set { typeId = (TrackID)value; }
	}

    public TrackInfo GetInfo()
	{
		return GetInfo <TrackInfo>();
	}
	// Data components
	public TrackPlatformNeighbourData platformNeighbourData;
	public EntityTemporaryOccupierData tempOccupierData;
	
	/// <summary>
	/// Set to TEMPORARY by OnTempCreation through SetState, and restored from save data in
	/// Deserialise.
	/// </summary>
	public Track.State state;

	public int startHeight;
	public int proposedHeight;

	/// <summary>
	/// Holds every linked neighbour in the order it was added. It is what gets serialised and what
	/// pathfinding walks; the dictionary below stores the same links by local end.
	/// </summary>
	private List<Track> neighbourTracks = new List<Track>();
	/// <summary>
	/// Keyed by local direction. AddTrackNeighbour uses NORTH or SOUTH when the other track's main
	/// or end layer touches that end, and ZERO when neither touches. Each key holds at most one
	/// track, so a second track at the same end is ignored.
	/// </summary>
	public Dictionary<FloorIntVector2, Track> neighbourTrackLocalConnections = new Dictionary<FloorIntVector2, Track>(FloorIntVector2IDComparer.instance);

	// For deserialising so we can simply create an array without knowing the length of the list expected
	private int[] ppNeighbourTrackUIds;
	/// <summary>
	/// The pp fields hold uids only between Deserialise and OnPostDeserialise. After that the real
	/// collections are used.
	/// </summary>
	private Dictionary<FloorIntVector2, int> ppNeighbourTrackLocalConnections = new Dictionary<FloorIntVector2, int>(FloorIntVector2IDComparer.instance);
	public bool isHoverOneWayDirection;
	public bool isSettingOneWayDirection;
	public bool isValidOneWayDirectionNeighbour;
	
	/// <summary>
	/// ZERO means no one-way rule. Any other value is a local direction whose neighbour
	/// GetValidTrackNeighbours leaves out.
	/// </summary>
	public FloorIntVector2 oneWayDirection = FloorIntVector2.ZERO;
	
	public TrainSignalBlock trainSignalBlock;
	/// <summary>
	/// A value of -1 means no block was saved. HasTrainSignalBlock counts a stored uid as a block
	/// even before it is resolved.
	/// </summary>
	private int ppTrainSignalBlockUId = -1;

	private int ppOccupyingTrainUId = -1;
	private Train zzz_occupyingTrain;
	private HashSet<int> ppOccupyingTrainEntityUIds;
	/// <summary>
	/// Used only while trainSignalBlock is null. When a block is set, occupancy calls go to the
	/// block instead.
	/// </summary>
	private HashSet<TrainEntity> occupyingTrainEntities = new HashSet<TrainEntity>();
	
	private Queue<int> ppBlockedTrainQueueUIds;
	/// <summary>
	/// Trains that found this track blocked, in arrival order. RemoveOccupyingTrainEntity wakes
	/// them one at a time.
	/// </summary>
	private Queue<Train> blockedTrainQueue = new Queue<Train>();
	
	public TrackID typeId;
	/// <summary>
	/// Registers the track with its owner and occupies the main and extra layers with a HARD
	/// occupier. If sourceTrack is given it is linked as a neighbour, and that link runs while the
	/// occupier data already exists. Then each base offset reserves vertical room. base.OnCreation
	/// runs last, after all of this.
	/// </summary>
	public void OnCreation(Player owner, FloorTileLayer mainLayer, int startHeight, FloorIntVector2 rotation, Track sourceTrack, List<FloorTileLayer> additionalLayers = null)
	{
		SetOwner(owner);

		owner.AddTrack(this);

		FloorIntVector2 coord = mainLayer.coord;
		SetOccupier(FloorTileLayer.OccupierType.HARD, mainLayer, coord, rotation, additionalLayers);

		this.startHeight = startHeight;

		if (sourceTrack != null)
		{
			sourceTrack.AddTrackNeighbour(this);
		}

		CreateDataComponent(new TrackPlatformNeighbourData());

		// For each base offset, the largest rise of its four height changes is added to the global
		// leeway. For example, changes {0,1,2,1} reserve leeway+2. Because the maximum starts at
		// 0, offsets whose changes are all negative reserve just the leeway.
		foreach (TrackBaseOffset trackBaseOffset in GetInfo().baseOffsets)
		{
			int maxHeightChange = 0;

	        for (int i = 0; i < 4; i++)
	        {
	            int heightChange = trackBaseOffset.heightChanges[i];
	            
	            if (heightChange > maxHeightChange)
	            {
		            maxHeightChange = heightChange;
	            }
		    }
		   
		    occupierData.GetAdditionalLayerByOffset(trackBaseOffset.coord).SetHeightOccupation(Game.instance.codex.globalInfo.trackHeightLeewayNeeded + maxHeightChange);
		}
		
		base.OnCreation();
	}

	public void OnTempCreation()
	{
		// Subtracting the type byte gives each track type its own temporary uid, so previews of
		// different types don't share one.
		uid = UID_TEMP_TRACK - byteTypeId;

		SetState(State.TEMPORARY);

		CreateDataComponent(new EntityTemporaryOccupierData());
		
		SetOwner(Player.me);
	}

	/// <summary>
	/// Must run after every entity has been deserialised, because it looks each saved uid up
	/// through Game.instance. A uid that no longer resolves is skipped, so a missing neighbour,
	/// train or train entity is dropped rather than stored as null.
	/// </summary>
	public override void OnPostDeserialise ()
	{
		base.OnPostDeserialise ();
		
		ownerData.owner.AddTrack(this);

		// ppNeighbourTrackUIds is read without a null check, so Deserialise must have filled it.
		for (int i = 0; i < ppNeighbourTrackUIds.Length; i++)
		{
			Track track = Game.instance.GetEntityByUId<Track>(ppNeighbourTrackUIds[i]);
			
			if (track != null)
			{
				neighbourTracks.Add(track);
			}
		}

		// Track pre-pass data into real auto-generated dictionary data
		foreach (KeyValuePair<FloorIntVector2, int> trackPair in ppNeighbourTrackLocalConnections)
		{
			Track neighbourTrack = Game.instance.GetEntityByUId<Track>(trackPair.Value);
			if (neighbourTrack != null)
			{
				neighbourTrackLocalConnections[trackPair.Key] = neighbourTrack;
			}
		}

		// These two sets are absent in saves whose bundle version is below the thresholds checked
		// in Deserialise, so they are checked for null first.
		if (ppOccupyingTrainEntityUIds != null)
		{
			foreach (int uid in ppOccupyingTrainEntityUIds)
			{
				TrainEntity trainEntity = Game.instance.GetEntityByUId<TrainEntity>(uid);
				
				if (trainEntity != null)
				{
					occupyingTrainEntities.Add(trainEntity);
				}
			}
		}

		if (ppBlockedTrainQueueUIds != null)
		{
			foreach (int uid in ppBlockedTrainQueueUIds)
			{
				Train train = Game.instance.GetEntityByUId<Train>(uid);
				
				if (train != null)
				{
					blockedTrainQueue.Enqueue(train);
				}
			}
		}

		// The block is looked up through the owner, not by global entity id, so the owner's blocks
		// must already be loaded.
		if (ppTrainSignalBlockUId > -1)
		{
			trainSignalBlock = ownerData.owner.GetTrainSignalBlock(ppTrainSignalBlockUId);
		}
	}

	/// <summary>
	/// Call after OnPostDeserialise. Passes the restored occupying entities and blocked trains to
	/// the signal block, then empties the local copies, because from here on the block answers
	/// every occupancy query for this track. A track with no block keeps its local state.
	/// </summary>
	public void PostDeserialiseProcessTrainSignalBlock ()
	{
		if (trainSignalBlock == null)
		{
			return;
		}
		
		trainSignalBlock.PostDeserialiseProcessTrainSignalBlock(occupyingTrainEntities, blockedTrainQueue);
		
		occupyingTrainEntities.Clear();
		
		blockedTrainQueue.Clear();
	}
	
	/// <summary>
	/// Tells the owner first, then unlinks this track from both sides of each neighbour connection
	/// and notifies any bridge under a neighbour so it can react. If the track sits on a bridge
	/// layer, the bridges beyond its north and south ends are notified, its own bridge is
	/// destroyed, and that layer is removed from the tile. Extra bridge layers are removed as well.
	/// base.OnDestroy runs last, after these steps.
	/// </summary>
	protected override void OnDestroy()
	{
		ownerData.owner.OnDestroyTrack(this);

		int trackCount = neighbourTracks.Count;
		// Counts down through the neighbour list. Each neighbour removes this track from its own
		// lists, which sends that neighbour a TrackNeighboursChanged event.
		while (trackCount-- > 0)
		{
			Track neighbourTrack = neighbourTracks[trackCount];
			
			// Update any bridges next to destroyed track so they also get destroyed
			Bridge bridgeEntity;
			if (neighbourTrack.occupierData.mainBaseLayer.HasBridge(out bridgeEntity))
			{
				bridgeEntity.AddEvent(EntityEvent.Type.BridgeNeighbourUpdated);
			}

			neighbourTrack.RemoveTrackNeighbour(this);
		}
		
		if (occupierData.mainBaseLayer.type == FloorTileLayer.Type.BRIDGE)
		{
			Bridge bridgeEntity;
			
			Track trackNorth = GetTrackNeighbourByLocalConnection(FloorIntVector2.NORTH);
			if (trackNorth != null && trackNorth.occupierData.mainBaseLayer.HasBridge(out bridgeEntity))
			{
				bridgeEntity.AddEvent(EntityEvent.Type.BridgeNeighbourUpdated);
			}
			
			Track trackSouth = GetTrackNeighbourByLocalConnection(FloorIntVector2.SOUTH);
			if (trackSouth != null && trackSouth.occupierData.mainBaseLayer.HasBridge(out bridgeEntity))
			{
				bridgeEntity.AddEvent(EntityEvent.Type.BridgeNeighbourUpdated);
			}
			
			// The bridge is read from the layer's bridge data component, not through HasBridge.
			// The out variable reused for the north and south checks is overwritten here.
			bridgeEntity = occupierData.mainBaseLayer.GetDataComponent<FloorTileLayerBridgeData>(FloorTileLayerDataComponent.TypeID.BRIDGE).bridge;
			Game.instance.DestroyBridge(bridgeEntity);
			
			occupierData.mainBaseLayer.parentTile.RemoveLayer(occupierData.mainBaseLayer, occupierData.mainBaseLayer);
		}

		foreach (FloorTileLayer tileLayer in occupierData.additionalBaseLayers)
		{
			if (tileLayer.type == FloorTileLayer.Type.BRIDGE)
			{
				tileLayer.parentTile.RemoveLayer(tileLayer, tileLayer);
			}
		}
		
		// The owner is asked to remove the whole block this track belongs to.
		if (trainSignalBlock != null)
		{
			ownerData.owner.RemoveTrainSignalBlock(trainSignalBlock);
		}
		
	    base.OnDestroy();
	}
	
	/// <summary>
	/// With a signal block, entities are counted on the block only and the local set stays empty.
	/// </summary>
	public void AddOccupyingTrainEntity(TrainEntity trainEntity)
	{
		if (trainSignalBlock != null)
		{
			trainSignalBlock.AddOccupyingTrainEntity(trainEntity);
			return;
		}

		occupyingTrainEntities.Add(trainEntity);
	}
	
	public void RemoveOccupyingTrainEntity(TrainEntity trainEntity)
	{
		zzz_occupyingTrain = null;

		if (trainSignalBlock != null)
		{
			trainSignalBlock.RemoveOccupyingTrainEntity(trainEntity);
			return;
		}

		occupyingTrainEntities.Remove(trainEntity);
		
		// Now OPEN for trains
		if (blockedTrainQueue != null && blockedTrainQueue.Count > 0)
		{
			// Each removal wakes at most the one train at the front of the queue. If that train
			// was destroyed it is still dequeued, and no other train is woken on this call.
			Train frontBlockedTrain = blockedTrainQueue.Dequeue();
			
			if (!frontBlockedTrain.isDestroyed)
			{
				frontBlockedTrain.OnTrackOpened();
			}
		}
	}
	
	/// <summary>
	/// A track with no block counts as blocked when any entity on it belongs to a different train.
	/// A train is never blocked by its own carriages, and an empty track returns false.
	/// </summary>
	public bool IsBlocked(Train checkTrain)
	{
		if (trainSignalBlock != null)
		{
			return trainSignalBlock.IsBlocked(checkTrain);
		}

		foreach (TrainEntity trainEntity in occupyingTrainEntities)
		{
			if (trainEntity.parentTrain != checkTrain)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The queue is created here if it is null, so queuing works even if the field was cleared
	/// elsewhere.
	/// </summary>
	public void QueueBlockedTrain(Train train)
	{
		if (trainSignalBlock != null)
		{
			trainSignalBlock.QueueBlockedTrain(train);
			return;
		}

		if (blockedTrainQueue == null)
		{
			blockedTrainQueue = new Queue<Train>();
		}

		blockedTrainQueue.Enqueue(train);
	}

	/// <summary>
	/// Gives a localised reason only for the platform case. Otherwise it returns an empty string,
	/// including for tunnel tracks, which CanRemove also refuses.
	/// </summary>
	public string GetNoRemoveReason()
	{
		if (platformNeighbourData != null && platformNeighbourData.platforms.Count > 0)
		{
			return I2.Loc.LocalizationManager.GetTranslation("TrackCantRemoveReasonStation");
		}

		return "";
	}

	/// <summary>
	/// A track beside a platform reports CantDestroy_PlatformTrack. A tunnel track is refused with
	/// resultType left at None.
	/// </summary>
	public override bool CanRemove(out ValidityResultType resultType)
	{
		resultType = ValidityResultType.None;

		if (platformNeighbourData != null && platformNeighbourData.platforms.Count > 0)
		{
			resultType = ValidityResultType.CantDestroy_PlatformTrack;
			return false;
		}

		if (occupierData.mainBaseLayer.type == FloorTileLayer.Type.TUNNEL)
		{
			return false;
		}

		return true;
	}
	
	private void SetState(State newState)
	{
		state = newState;
	}

	/// <summary>
	/// If the platform component was removed earlier, it is recreated here. This relies on
	/// AssignDataComponent setting platformNeighbourData before the platform is added.
	/// </summary>
	public void AddPlatformNeighbour(TrainPlatformLayer trainPlatformLayer)
	{
		if (platformNeighbourData == null)
		{
			CreateDataComponent(new TrackPlatformNeighbourData());
		}

		platformNeighbourData.AddTrainPlatform(trainPlatformLayer);
	}

	/// <summary>
	/// Needs platformNeighbourData to be non-null. Once the last platform is removed, the component
	/// is dropped and the field is set back to null, so GetNoRemoveReason and CanRemove allow
	/// removal again.
	/// </summary>
	public void RemovePlatformNeighbour(TrainPlatformLayer trainPlatformLayer)
	{
		platformNeighbourData.RemoveTrainPlatform(trainPlatformLayer);

		if (platformNeighbourData.platforms.Count == 0)
		{
			RemoveDataComponent(platformNeighbourData);
			platformNeighbourData = null;
		}
	}

	/// <summary>
	/// The tile next to the start end, worked out from the main layer and the track's rotation.
	/// </summary>
	public FloorIntVector2 GetSouthConnectionCoord()
	{
		return occupierData.mainBaseLayer.coord - FloorIntVector2.Reverse(occupierData.rotation);
	}

	/// <summary>
	/// The tile next to the far end, worked out from the end layer and the rotation turned by the
	/// type's endRotation. For curves this is not the start rotation.
	/// </summary>
	public FloorIntVector2 GetNorthConnectionCoord()
	{
		return GetEndLayer().coord + FloorIntVector2.Reverse(FloorIntVector2.Rotate(occupierData.rotation, GetInfo().endRotation));
	}

	/// <summary>
	/// Chooses SOUTH if the other track's main or end layer is on this track's south connection
	/// tile, otherwise NORTH if it is on the north tile. If neither matches, the direction stays
	/// ZERO.
	/// </summary>
	public void AddTrackNeighbour(Track otherTrack, bool shouldReciprocate = true)
	{
		FloorIntVector2 direction = FloorIntVector2.ZERO;

		FloorIntVector2 southCoord = GetSouthConnectionCoord();
		FloorIntVector2 northCoord = GetNorthConnectionCoord();
		
		if (southCoord == otherTrack.occupierData.mainBaseLayer.coord || southCoord == otherTrack.GetEndLayer().coord)
		{
			direction = FloorIntVector2.SOUTH;
		}
		else if (northCoord == otherTrack.occupierData.mainBaseLayer.coord || northCoord == otherTrack.GetEndLayer().coord)
		{
			direction = FloorIntVector2.NORTH;
		}

		// The link is added only if this end is free. The reciprocal call passes false so the two
		// tracks don't call each other forever. The reciprocal side then looks for another track
		// at its own remaining free end.
		if (!neighbourTrackLocalConnections.ContainsKey(direction))
		{
			neighbourTracks.Add(otherTrack);
			neighbourTrackLocalConnections[direction] = otherTrack;

			if (shouldReciprocate)
			{
				otherTrack.AddTrackNeighbour(this, false);
			}
			else
			{
				CheckForOtherTrackNeighbour();
			}

			AddEvent(EntityEvent.Type.TrackNeighboursChanged);
		}
	}

	/// <summary>
	/// Looks for an unlinked track at this track's free end, checking the north end first and then
	/// the south end. It links to that track only if the track's own free end points back to this
	/// one at the same height. If both ends are already linked, expectedHeight stays -1 and nothing
	/// is checked.
	/// </summary>
	public void CheckForOtherTrackNeighbour()
	{
		FloorIntVector2 checkCoord = FloorIntVector2.ZERO;
		FloorIntVector2 expectedCoord = FloorIntVector2.ZERO;
		
		int expectedHeight = -1;

		if (!neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.NORTH))
		{
			checkCoord = occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(GetInfo().endOffset, occupierData.rotation);
			expectedCoord = occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(GetInfo().sizeOffset, occupierData.rotation);
			
			expectedHeight = startHeight + GetInfo().endHeightChange;
		}
		else if (!neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.SOUTH))
		{
			checkCoord = occupierData.mainBaseLayer.coord - FloorIntVector2.Reverse(occupierData.rotation);
			expectedCoord = occupierData.mainBaseLayer.coord;

			expectedHeight = startHeight;
		}

		if (expectedHeight == -1)
		{
			return;
		}
		
		// On the checked tile, a tunnel layer is tested before the top solid layer, so a track in
		// a tunnel below is found as well as one on the surface.
		List<FloorTileLayer> layerList = ReusableData.GetLayerList();

		FloorTile checkTile = Game.instance.floorData.GetFloorTile(checkCoord);
		FloorTileLayer tunnelLayer;
		if (checkTile.TryGetLayer(FloorTileLayer.Type.TUNNEL, out tunnelLayer))
		{
			layerList.Add(tunnelLayer);
		}
		layerList.Add(checkTile.GetTopSolidLayer());
		
		foreach (FloorTileLayer tileLayer in layerList)
		{
			Track track;

			if (tileLayer != null && tileLayer.HasOccupier(out track))
			{
				FloorIntVector2 neighbourExpectedCoord = FloorIntVector2.ZERO;
				int neighbourExpectedHeight = 0;

				// Works out the candidate's free-end connection tile in the same way as
				// GetNorthConnectionCoord and GetSouthConnectionCoord. A candidate with both ends
				// linked leaves the coordinate at ZERO.
				if (!track.neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.NORTH))
				{
					FloorIntVector2 backwardsCoordNorth = FloorIntVector2.Reverse(FloorIntVector2.Rotate(track.occupierData.rotation, track.GetInfo().endRotation));
					neighbourExpectedCoord = track.GetEndLayer().coord + backwardsCoordNorth;
					
					neighbourExpectedHeight = track.GetEndHeight();
				}
				else if (!track.neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.SOUTH))
				{
					neighbourExpectedCoord = track.occupierData.mainBaseLayer.coord - FloorIntVector2.Reverse(track.occupierData.rotation);
					
					neighbourExpectedHeight = track.startHeight;
				}

				// Track was already connected
				if (neighbourExpectedCoord == FloorIntVector2.ZERO)
				{
					return;
				}

				// Both the tile and the height must match. A slope ending one level higher does
				// not join a flat track beside it.
				if (neighbourExpectedCoord == expectedCoord && expectedHeight == neighbourExpectedHeight)
				{
					AddTrackNeighbour(track);
					break;
				}
			}
		}

		ReusableData.Release(layerList);
	}

	/// <summary>
	/// Removes the first dictionary entry that holds otherTrack. If none holds it, direction stays
	/// ZERO and the ZERO key, if present, is removed.
	/// </summary>
	public void RemoveTrackNeighbour(Track otherTrack)
	{
		neighbourTracks.Remove(otherTrack);

		FloorIntVector2 direction = FloorIntVector2.ZERO;
		foreach (KeyValuePair<FloorIntVector2, Track> pair in neighbourTrackLocalConnections)
		{
			if (pair.Value == otherTrack)
			{
				direction = pair.Key;
				break;
			}
		}
		
		neighbourTrackLocalConnections.Remove(direction);

		AddEvent(EntityEvent.Type.TrackNeighboursChanged);
	}

	// 2. Return all successors of u.
	public void GetValidTrackNeighbours(List<Track> ASuccessors)
	{
		// With oneWayDirection set, the neighbour linked in that local direction is never returned
		// as a successor.
		foreach (Track track in neighbourTracks)
		{
			if (oneWayDirection == FloorIntVector2.ZERO)
			{
				// Valid as no one-way direction given for this track
				ASuccessors.Add(track);
			}
			else
			{
				// Check that this neighbour is not in the given one-way direction we've just come from
				Track trackInDirection = GetTrackNeighbourByLocalConnection(oneWayDirection);
				if (track != trackInDirection)
				{
					ASuccessors.Add(track);
				}
			}
		}
	}

	public void GetTrackNeighbours(List<Track> ASuccessors)
	{
		foreach (Track track in neighbourTracks)
		{
			ASuccessors.Add(track);
		}
	}

	public Track GetTrackNeighbourByLocalConnection(FloorIntVector2 dir)
	{
		if (neighbourTrackLocalConnections.ContainsKey(dir))
		{
			return neighbourTrackLocalConnections[dir];
		}

		return null;
	}
	
	/// <summary>
	/// Compares the main-layer coordinates of neighbours, not their connection ends, and returns
	/// the first neighbour whose offset equals dir, or null.
	/// </summary>
	public Track GetNeighbourByWorldOffset(FloorIntVector2 dir)
	{
		int nCount = neighbourTracks.Count;
		for (int n = 0; n < nCount; n++)
		{
			Track neighbour = neighbourTracks[n];
			FloorIntVector2 wayPointCoord = neighbour.occupierData.mainBaseLayer.coord;

			if (wayPointCoord - occupierData.mainBaseLayer.coord == dir)
			{
				return neighbour;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns ZERO when otherTrack is not linked at either end.
	/// </summary>
	public FloorIntVector2 GetLocalDirectionOfNeighbour(Track otherTrack)
	{
		if (neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.NORTH) && neighbourTrackLocalConnections[FloorIntVector2.NORTH] == otherTrack)
		{
			return FloorIntVector2.NORTH;
		}
		else if (neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.SOUTH) && neighbourTrackLocalConnections[FloorIntVector2.SOUTH] == otherTrack)
		{
			return FloorIntVector2.SOUTH;
		}

		return FloorIntVector2.ZERO;
	}
	
	public int GetCostToNeighbour(Track track)
	{
		return 0;
	}

	public int GetEndHeight()
	{
		return startHeight + GetInfo().endHeightChange;
	}
	
	/// <summary>
	/// The end layer is the extra layer at the type's sizeOffset. For a one-tile track that may be
	/// the main tile itself.
	/// </summary>
	public FloorTileLayer GetEndLayer()
	{
		return occupierData.GetAdditionalLayerByOffset(GetInfo().sizeOffset);
	}

	/// <summary>
	/// Fills layers in the order a train coming from fromTrack passes over them, using local
	/// offsets. The order is reversed only when fromTrack is the north neighbour. Any other caller,
	/// including null, gets the south-first order.
	/// </summary>
	public void GetTrackDirectionLayers(Track fromTrack, List<FloorTileLayer> layers)
	{
		FloorIntVector2 startDir = FloorIntVector2.SOUTH;
		Track trackNorth;
		if (neighbourTrackLocalConnections.TryGetValue(FloorIntVector2.NORTH, out trackNorth))
		{
			if (trackNorth == fromTrack)
			{
				startDir = FloorIntVector2.NORTH;
			}
		}

		// STANDARD gives only the main layer. SLOPE and any type not listed add nothing.
		switch (typeId)
		{
			default:
				return;

			case TrackID.STANDARD:
				layers.Add(occupierData.mainBaseLayer);
				return;
		
			// A curve covers three tiles: start, one forward, then one to the side, for example
			// (0,0), (0,1), (-1,1) for a left curve.
			case TrackID.CURVE_LEFT:
			case TrackID.SLOPE_UP_CURVE_LEFT:
			{
				if (startDir == FloorIntVector2.SOUTH)
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-1, 1)));
				}
				else
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-1, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
				}
				return;
			}

			case TrackID.CURVE_RIGHT:
			case TrackID.SLOPE_UP_CURVE_RIGHT:
			{
				if (startDir == FloorIntVector2.SOUTH)
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(1, 1)));
				}
				else
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(1, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
				}
				return;
			}
			
			case TrackID.SLOPE_UP_IN:
			case TrackID.SLOPE_UP_OUT:
			case TrackID.SLOPE_UP_IN_AND_OUT_SMALL:
			{
				if (startDir == FloorIntVector2.SOUTH)
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
				}
				else
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
				}
				return;
			}

			case TrackID.SLOPE_UP_IN_AND_OUT:
			{
				if (startDir == FloorIntVector2.SOUTH)
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 2)));
				}
				else
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 2)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
				}
				return;
			}

			case TrackID.SBEND_LEFT:
			{
				if (startDir == FloorIntVector2.SOUTH)
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-1, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-1, 2)));
				}
				else
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-1, 2)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-1, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
				}
				return;
			}

			case TrackID.SBEND_RIGHT:
			{
				if (startDir == FloorIntVector2.SOUTH)
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(1, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(1, 2)));
				}
				else
				{
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(1, 2)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(1, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 1)));
					layers.Add(occupierData.GetAdditionalLayerByOffset(FloorIntVector2.ZERO));
				}
				return;
			}
			
			case TrackID.SLOPE:
				return;
		}
	}

	// Returns a floating point positition for trains to travel along this track
	// 0=0,0 1=1,0
	// progress (0-1)
	public FloorVector2 GetProgressPosition(FloorIntVector2 entryDir, float progress)
	{
		// Builds the point in the track's local frame from the per-type X and Z curves. It then
		// rotates that point by the track's rotation and moves it to the world start point.
		// Progress 0 is the start end and 1 is the far end.
		FloorVector2 inTrackPosition = FloorVector2.ZERO;
		inTrackPosition.x = GetTrackProgressX(typeId, progress);
		inTrackPosition.y = GetTrackProgressZ(typeId, progress);

		// Rotate point in relation to our track rotation
		inTrackPosition.Rotate(occupierData.rotation);
		inTrackPosition += GetWorldStartFloorVector2();

		return inTrackPosition;
	}

	// Returns floating point rotation for trains to face along this track
	public float GetProgressRotation(FloorIntVector2 entryDir, bool isMovingForwards, float progress)
	{
		// The base heading is the track's rotation when a train enters from SOUTH moving forwards
		// or from NORTH moving backwards, and the reversed rotation in every other case. The
		// type's local turn is added in both cases.
		if ((entryDir == FloorIntVector2.SOUTH && isMovingForwards) || (entryDir == FloorIntVector2.NORTH && !isMovingForwards))
		{
			return occupierData.rotation.ConvertToDegrees() + GetTrackProgressRotation(typeId, progress);
		}
		return FloorIntVector2.Reverse(occupierData.rotation).ConvertToDegrees() + GetTrackProgressRotation(typeId, progress);
	}
	
	/// <summary>
	/// Uses the same entry-and-direction test as GetProgressRotation, but reads both values from
	/// the train entity's locomotor data.
	/// </summary>
	public FloorIntVector2 GetRotation(TrainEntity trainEntity)
	{
		if ((trainEntity.trainLocomotorData.currentTrackSubLoc.entryDirection == FloorIntVector2.SOUTH && trainEntity.trainLocomotorData.isMovingForwards) || (trainEntity.trainLocomotorData.currentTrackSubLoc.entryDirection == FloorIntVector2.NORTH && !trainEntity.trainLocomotorData.isMovingForwards))
		{
			return occupierData.rotation;
		}
		return FloorIntVector2.Reverse(occupierData.rotation);
	}

	// Returns floating point pitch for trains to face along this track
	public float GetProgressPitch(FloorIntVector2 entryDir, bool isMovingForwards, float progress)
	{
		return GetTrackPitch(typeId, entryDir, isMovingForwards, progress);
	}
	
	/// <summary>
	/// The sign comes from the same entry test as the heading: -11 for the forward case and 11
	/// otherwise. For example, SLOPE_UP_IN at progress 0.5 gives SmoothStep(0,-11,0.5) = -5.5. The
	/// in-and-out types peak at full pitch halfway, because sin(0.5π) = 1. Flat and unlisted types
	/// return 0.
	/// </summary>
	public float GetTrackPitch(TrackID trackTypeId, FloorIntVector2 entryDir, bool isMovingForwards, float progress)
	{
		float maxPitch = -11;

		if ((entryDir == FloorIntVector2.SOUTH && isMovingForwards) || (entryDir == FloorIntVector2.NORTH && !isMovingForwards))
		{
			maxPitch = -11;
		}
		else
		{
			maxPitch = 11;
		}

		switch (trackTypeId)
		{
		case TrackID.SLOPE:
			return maxPitch;

		case TrackID.SLOPE_UP_IN:
			return Mathf.SmoothStep(0, maxPitch, progress);

		case TrackID.SLOPE_UP_OUT:
			return Mathf.SmoothStep(maxPitch, 0, progress);

		case TrackID.SLOPE_UP_IN_AND_OUT:
		case TrackID.SLOPE_UP_IN_AND_OUT_SMALL:
			
			float sinWave = Mathf.Sin(progress * Mathf.PI);
			return maxPitch * sinWave;
			
		case TrackID.SLOPE_UP_CURVE_LEFT:
			return maxPitch;
			
		case TrackID.SLOPE_UP_CURVE_RIGHT:
			return maxPitch;
		}
		
		return 0;
	}

	/// <summary>
	/// Sideways offset in tiles. Straight and slope types stay on 0, and S-bends shift smoothly by
	/// one tile.
	/// </summary>
	public float GetTrackProgressX(TrackID trackTypeId, float progress)
	{
		switch (trackTypeId)
		{
		case TrackID.STANDARD:
		case TrackID.SLOPE:
		case TrackID.SLOPE_UP_IN:
		case TrackID.SLOPE_UP_OUT:
		case TrackID.SLOPE_UP_IN_AND_OUT:
		case TrackID.SLOPE_UP_IN_AND_OUT_SMALL:
			return 0;
		case TrackID.CURVE_LEFT:
		case TrackID.SLOPE_UP_CURVE_LEFT:
			// A quarter circle of radius 1.5. At progress 0.5, x = -(1.5 - 1.5·cos45°) ≈ -0.44,
			// and at progress 1 it reaches -1.5.
			return -(1.5f - Mathf.Cos(Mathf.Deg2Rad * (progress * 90f)) * 1.5f);
		case TrackID.CURVE_RIGHT:
		case TrackID.SLOPE_UP_CURVE_RIGHT:
			return 1.5f - Mathf.Cos(Mathf.Deg2Rad * (progress * 90f)) * 1.5f;
		case TrackID.SBEND_LEFT:
			return Mathf.SmoothStep(0, -1, progress);
		case TrackID.SBEND_RIGHT:
			return Mathf.SmoothStep(0, 1, progress);
		}
		
		return 0;
	}

	/// <summary>
	/// Distance along the track's forward axis, scaled to the type's length. For example,
	/// SLOPE_UP_IN_AND_OUT covers 3 tiles and curves reach 1.5·sin(90°) = 1.5 at the end.
	/// </summary>
	public float GetTrackProgressZ(TrackID trackTypeId, float progress)
	{
		switch (trackTypeId)
		{
		case TrackID.STANDARD:
		case TrackID.SLOPE:
			return progress;
		case TrackID.SLOPE_UP_IN:
		case TrackID.SLOPE_UP_OUT:
			return progress * 2;
		case TrackID.SLOPE_UP_IN_AND_OUT:
			return progress * 3;
		case TrackID.SLOPE_UP_IN_AND_OUT_SMALL:
			return progress * 2;
		case TrackID.CURVE_LEFT:
		case TrackID.SLOPE_UP_CURVE_LEFT:
			return Mathf.Sin(Mathf.Deg2Rad * (progress * 90f)) * 1.5f;
		case TrackID.CURVE_RIGHT:
		case TrackID.SLOPE_UP_CURVE_RIGHT:
			return Mathf.Sin(Mathf.Deg2Rad * (progress * 90f)) * 1.5f;
		case TrackID.SBEND_LEFT:
		case TrackID.SBEND_RIGHT:
			return progress * 3;
		}
		
		return 0;
	}

	/// <summary>
	/// Local heading change added to the base heading. Curves turn linearly to ±90.
	/// </summary>
	public float GetTrackProgressRotation(TrackID trackTypeId, float progress)
	{
		switch (trackTypeId)
		{
		case TrackID.STANDARD:
		case TrackID.SLOPE:
		case TrackID.SLOPE_UP_IN:
		case TrackID.SLOPE_UP_OUT:
		case TrackID.SLOPE_UP_IN_AND_OUT:
		case TrackID.SLOPE_UP_IN_AND_OUT_SMALL:
			return 0;
			
		case TrackID.CURVE_LEFT:
		case TrackID.SLOPE_UP_CURVE_LEFT:
			return progress * -90f;
			
		case TrackID.CURVE_RIGHT:
		case TrackID.SLOPE_UP_CURVE_RIGHT:
			return progress * 90f;
			
		// The S-bend turns out to 35 at the midpoint and back to 0. For example, progress 0.25
		// gives Lerp(0,-35,0.5) = -17.5.
		case TrackID.SBEND_LEFT:
			if (progress < 0.5f)
			{
				return Mathf.Lerp(0, -35, progress*2);
			}
			else
			{
				return Mathf.Lerp(-35, 0, (progress-0.5f)*2);
			}
			
		case TrackID.SBEND_RIGHT:
			if (progress < 0.5f)
			{
				return Mathf.Lerp(0, 35, progress*2);
			}
			else
			{
				return Mathf.Lerp(35, 0, (progress-0.5f)*2);
			}
			
		}
		
		return 0;
	}

	/// <summary>
	/// entryDir does not affect the result: height always runs from startHeight at progress 0 to
	/// GetEndHeight at progress 1.
	/// </summary>
	public float GetProgressHeight(FloorIntVector2 entryDir, float progress)
	{
		switch (typeId)
		{
		case TrackID.STANDARD:
		case TrackID.CURVE_LEFT:
		case TrackID.CURVE_RIGHT:
		case TrackID.SBEND_LEFT:
		case TrackID.SBEND_RIGHT:
			return startHeight;
		case TrackID.SLOPE:
		case TrackID.SLOPE_UP_CURVE_LEFT:
		case TrackID.SLOPE_UP_CURVE_RIGHT:
			return Mathf.Lerp(startHeight, GetEndHeight(), progress);
		case TrackID.SLOPE_UP_IN:
			return Mathf.Lerp(startHeight, GetEndHeight(), progress);
		case TrackID.SLOPE_UP_OUT:
			return Mathf.Lerp(startHeight, GetEndHeight(), progress);
		case TrackID.SLOPE_UP_IN_AND_OUT:
		case TrackID.SLOPE_UP_IN_AND_OUT_SMALL:
			
			// Uses a quarter sine wave, so height rises quickly and then levels off. With start 2,
			// end 4 and progress 0.5, sin45° ≈ 0.707 gives ≈ 3.41.
			float sinWave = Mathf.Sin(progress * Mathf.Deg2Rad * 90f);
			return Mathf.Lerp(startHeight, GetEndHeight(), sinWave);
		}
		
		return startHeight;
	}

	public void SetTrainSignalBlock(TrainSignalBlock trainSignalBlock)
	{
		this.trainSignalBlock = trainSignalBlock;
	}

	/// <summary>
	/// Also true when a block uid was loaded but OnPostDeserialise has not resolved it yet.
	/// </summary>
	public bool HasTrainSignalBlock()
	{
		return trainSignalBlock != null || ppTrainSignalBlockUId > -1;
	}
	
	/// <summary>
	/// The owner is told before the event is raised, so anything that handles the event sees the
	/// owner already updated.
	/// </summary>
	public void SetOneWayDirection(FloorIntVector2 dir)
	{
		oneWayDirection = dir;

		ownerData.owner.OnChangeTrackSignal();
		
		AddEvent(EntityEvent.Type.TrackOneWaySignalChanged);
	}

	/// <summary>
	/// The centre of the main tile moved half a tile along the rotation. For example, coord (3,5)
	/// with rotation (0,1) gives (3.5, 6.0).
	/// </summary>
	public FloorVector2 GetWorldStartFloorVector2()
	{
		return new FloorVector2(occupierData.mainBaseLayer.coord.x + 0.5f + occupierData.rotation.x * 0.5f, occupierData.mainBaseLayer.coord.y + 0.5f+ occupierData.rotation.y * 0.5f);
	}
	
	/// <summary>
	/// The centre of the main tile moved half a tile against the given rotation. For example, (3,5)
	/// with (0,1) gives (3.5, 5.0).
	/// </summary>
	public FloorVector2 GetEndFloorVector2(FloorIntVector2 entityRotation)
	{
		return new FloorVector2(occupierData.mainBaseLayer.coord.x + 0.5f - entityRotation.x / 2f, occupierData.mainBaseLayer.coord.y + 0.5f - entityRotation.y / 2f);
	}
	
	/// <summary>
	/// Keeps typed references to the two components this class reads directly. Other component
	/// types are handled only by the base class.
	/// </summary>
	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		base.AssignDataComponent(dataComp);

		switch(dataComp.typeId)
		{
            case EntityDataComponent.TypeID.Temp_Occupier:
				tempOccupierData = (EntityTemporaryOccupierData)dataComp;
				break;
            case EntityDataComponent.TypeID.Track_Platform_Neighbours:
				platformNeighbourData = (TrackPlatformNeighbourData)dataComp;
				break;
		}
	}

	/// <summary>
	/// Shows "-" in place of a coordinate when there is no occupier data or main layer yet.
	/// </summary>
	public override string ToString()
	{
		return ReusableData.FormatString("Track[{0}] {1}", uid, occupierData != null && occupierData.mainBaseLayer != null ? occupierData.mainBaseLayer.coord.ToString() : "-");
	}
    /// <summary>
    /// The field order here must match Deserialise exactly. The single-train slot written here is
    /// the one Deserialise reads into ppOccupyingTrainUId. The signal block is written as a uid, or
    /// -1 for none. Base entity data follows all track fields.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(state, buffer, offset);

		offset = DataEncoder.Encode(startHeight, buffer, offset);

		offset = DataEncoder.EncodeEntities(neighbourTracks, buffer, offset);

		offset = DataEncoder.EncodeEntityDict(neighbourTrackLocalConnections, buffer, offset);

		offset = DataEncoder.EncodeEntity(zzz_occupyingTrain, buffer, offset);
		offset = DataEncoder.EncodeEntities(blockedTrainQueue, buffer, offset);
		offset = DataEncoder.EncodeEntities(occupyingTrainEntities, buffer, offset);
		
		offset = DataEncoder.Encode(trainSignalBlock != null ? trainSignalBlock.uid : -1, buffer, offset);

		offset = DataEncoder.Encode(oneWayDirection, buffer, offset);
		
        return base.Serialise(buffer, offset);
	}
	
    public override int Deserialise (byte[] buffer, int offset)
    {
		// Each field is read only when the save's bundle version is at least the shown threshold.
		// Fields that are not read keep their initial values, so oneWayDirection stays ZERO and
		// ppTrainSignalBlockUId stays -1.
		if (Game.instance.currentBundleVersion >= 265)
		{
			offset = DataEncoder.Decode(out state, buffer, offset);
		}

		offset = DataEncoder.Decode(out startHeight, buffer, offset);
		
		// Pre-pass these into nicely named variable we can then convert to data we can use in post-pass
		offset = DataEncoder.DecodeEntities(out ppNeighbourTrackUIds, buffer, offset);

		// Take a pre-pass of data - we deserialise into a different dictionary that later helps generate a nicely defined dictionary
		offset = DataEncoder.DecodeEntityDict(out ppNeighbourTrackLocalConnections, buffer, offset);
		
		if (Game.instance.currentBundleVersion >= 532)
		{
			offset = DataEncoder.DecodeEntity(out ppOccupyingTrainUId, buffer, offset);
			offset = DataEncoder.DecodeEntities(out ppBlockedTrainQueueUIds, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 591)
		{
			offset = DataEncoder.DecodeEntities(out ppOccupyingTrainEntityUIds, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 664)
		{
			offset = DataEncoder.Decode(out ppTrainSignalBlockUId, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 699)
		{
			offset = DataEncoder.Decode(out oneWayDirection, buffer, offset);
		}

		
        // The base data is read last, matching Serialise, so offset must point past every track
        // field before this call.
        return base.Deserialise(buffer, offset);
    }
}
