/*
 * Manages a train station building's docked trains, its track connections and its platforms, and
 * gives idle worker units one loading or unloading job per call. New stations build platforms,
 * tracks and signal blocks in OnPostCreation from the platform group specs in the building info.
 * Stations in the older layout are rebuilt by PopulateFromOld. Saving writes docked train uids and
 * platforms; loading keeps the uids in ppDockedTrainUIds until OnPostDeserialise turns them back
 * into trains. trackConnections is not saved and is refilled from the building's outgoing
 * connections.
 */
using System.Collections.Generic;

public class BuildingTrainStationData : EntityDataComponent
{
	public List<Train> dockedTrains = new List<Train>();

	/// <summary>
	/// Holds only TRACK connections. It is filled by AddOutgoingTransportConnection,
	/// PopulateTrackConnections or PopulateFromOld, and emptied in OnDestroy.
	/// </summary>
	private List<TrackConnection> trackConnections = new List<TrackConnection>();
	/// <summary>
	/// Scratch set reused by IsAtMaximumConnections to count distinct trains; it is cleared after
	/// each use.
	/// </summary>
	private HashSet<Train> trainCheckHash = new HashSet<Train>();
	/// <summary>
	/// Holds docked train uids read by Deserialise. OnPostDeserialise reads its Length, so
	/// Deserialise must run first.
	/// </summary>
	private int[] ppDockedTrainUIds;

    public List<BuildingTrainStationPlatform> platforms = new List<BuildingTrainStationPlatform>();

    private Building building;

    public event System.Action<Train> onTrainDocked;
    public event System.Action<Train> onTrainDeparted;
    public event System.Action<TrackConnection> onTrackConnectionAdded;
    public event System.Action<TrackConnection> onTrackConnectionRemoved;

    /// <summary>
    /// Scratch list for OnIdleUtilityUnit, cleared at the start of each use.
    /// </summary>
    List<TrainStationWorkerAction> tempPossibleWorkerActions = new List<TrainStationWorkerAction>();

	private bool isOldTrainStation;

	public BuildingTrainStationData ()
	{
		typeId = EntityDataComponent.TypeID.Building_Train_Station;
	}


	public BuildingTrainStationDataInfo GetInfo()
	{
		return building.GetInfo ().GetCompInfo<BuildingTrainStationDataInfo> (EntityDataComponent.TypeID.Building_Train_Station);
	}


	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);

		// building is set here and again in OnPostDeserialise; nearly every other method
		// dereferences it.
		building = entity as Building;
	}


	/// <summary>
	/// Rebuilds a station from the older layout. Resolved uids become docked trains, skipping any
	/// uid with no live train. Every Train_Platform structure goes into one single platform. Track
	/// connections are appended, and a transport buffer storage component is added if missing.
	/// </summary>
	public void PopulateFromOld(int[] dockedTrainUIds)
	{
		UnityEngine.Debug.LogFormat ("{0}.PopulateFromOld()", building);

		isOldTrainStation = true;

		if (dockedTrainUIds != null)
		{
			foreach (int u in dockedTrainUIds)
			{
				Train t = Game.instance.GetEntityByUId<Train> (u);
				if (t != null)
					dockedTrains.Add (t);
			}
		}

		if (building.structuresData != null)
		{
			BuildingTrainStationPlatform platform = new BuildingTrainStationPlatform ();
			platforms.Add (platform);
			foreach (Structure s in building.structuresData.structures)
			{
				if (s.typeId == StructureID.Train_Platform)
				{
					platform.platformStructures.Add (s as TrainPlatformLayer);
				}
			}
		}

		// Populate track connections
		foreach (TransportConnection tc in building.outgoingTransportConnections)
		{
			if (tc.type == TransportConnection.Type.TRACK)
				trackConnections.Add (tc as TrackConnection);
		}

		if (building.transportBufferStorageData == null)
		{
			BuildingStorageTransportBufferData bstbd = new BuildingStorageTransportBufferData ();
			bstbd.typeId = EntityDataComponent.TypeID.Building_Storage_Transport_Buffer;
			building.CreateDataComponent (bstbd);
        }
    }


	public override void OnPostCreation ()
	{
		base.OnPostCreation ();

		// Platforms are built here rather than in OnCreation; CreateDefaultPlatforms reads the
		// building's info, occupier data and owner.
		CreateDefaultPlatforms ();
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        building = entity as Building;

        foreach (BuildingTrainStationPlatform platform in platforms)
        {
            platform.OnPostDeserialise();
        }

		// Cleared first so the list holds only trains resolved from the saved uids; uids whose
		// train no longer exists are dropped.
		dockedTrains.Clear();
		for (int i = 0; i < ppDockedTrainUIds.Length; i++)
		{
			Train t = Game.instance.GetEntityByUId<Train>(ppDockedTrainUIds[i]);
			if (t != null)
				dockedTrains.Add(t);
		}

		// Like PopulateFromOld, this ensures every loaded station has a transport buffer storage
		// component, which OnIdleUtilityUnit reads directly.
		if (building.transportBufferStorageData == null)
		{
			building.CreateDataComponent (new BuildingStorageTransportBufferData () 
			{
				typeId = EntityDataComponent.TypeID.Building_Storage_Transport_Buffer
			});
		}
    }


	/// <summary>
	/// Appends without clearing, so it expects trackConnections to be empty, as it is after
	/// loading.
	/// </summary>
	public void PopulateTrackConnections ()
	{
		foreach (TransportConnection tc in building.outgoingTransportConnections)
		{
			if (tc.type == TransportConnection.Type.TRACK)
				trackConnections.Add (tc as TrackConnection);
		}
	}


	public override void OnDestroy ()
	{
		// The tracks are kept if any neighbour of a track next to a station structure has no
		// platform neighbour data or an empty platform list. That sets the flag, and the three
		// breaks end the scan. Only when no such neighbour exists are all platform-adjacent tracks
		// destroyed.
		bool hasAdjacentTracks = false;

		List<Track> tempList = ReusableData.GetTrackList ();
		List<Track> tempList2 = ReusableData.GetTrackList ();
		foreach (Structure s in building.structuresData.structures)
		{
			tempList.Clear();
			(s as TrainPlatformLayer).GetAdjacentTracks (tempList);
			foreach (Track t in tempList)
			{
				tempList2.Clear ();
				t.GetTrackNeighbours (tempList2);
				foreach (Track track in tempList2)
				{
					if (track.platformNeighbourData == null || track.platformNeighbourData.platforms.Count == 0)
					{
						hasAdjacentTracks = true;
						break;
					}
				}

				if (hasAdjacentTracks)
					break;
			}

			if (hasAdjacentTracks)
				break;
		}

		if (!hasAdjacentTracks)
		{
			foreach (BuildingTrainStationPlatform platform in platforms)
			{
				foreach (TrainPlatformLayer platformLayer in platform.platformStructures)
				{
					tempList.Clear ();
					platformLayer.GetAdjacentTracks (tempList);
					int i = tempList.Count;
					while (i-- > 0)
						Game.instance.DestroyTrack (tempList [i]);
				}
			}
		}

		ReusableData.Release (tempList);
		ReusableData.Release (tempList2);

		base.OnDestroy ();
		trackConnections.Clear ();
    }


	/// <summary>
	/// Counts distinct trains rather than connections. For example, three connections from two
	/// trains give 2, which meets a maxTrackConnections of 2 and returns true.
	/// </summary>
	public bool IsAtMaximumConnections()
	{
        foreach (TrackConnection tc in trackConnections)
        {
            trainCheckHash.Add(tc.train);
        }

        int connections = trainCheckHash.Count;
		trainCheckHash.Clear ();

		return connections >= GetInfo ().maxTrackConnections;
	}


    public List<TrackConnection> GetTrackConnections()
    {
        // Returns the live list, so callers see later additions and removals.
        return trackConnections;
    }


    public void AddOutgoingTransportConnection (TransportConnection transportConnection)
	{
		// Non-track connections are ignored. A track connection also triggers
		// RecheckStoredItemRoutes before listeners are told.
		if (transportConnection.type == TransportConnection.Type.TRACK)
		{
			trackConnections.Add (transportConnection as TrackConnection);
			building.RecheckStoredItemRoutes (transportConnection.type);

            if (this.onTrackConnectionAdded != null)
                this.onTrackConnectionAdded(transportConnection as TrackConnection);
        }
	}


	public void RemoveOutgoingTransportConnection (TransportConnection doomedTransportConnection)
	{
		// Removes the first matching entry; onTrackConnectionRemoved fires for any TRACK
		// connection, whether or not it was in the list.
		if (doomedTransportConnection.type == TransportConnection.Type.TRACK)
		{
			trackConnections.Remove (doomedTransportConnection as TrackConnection);

            if (this.onTrackConnectionRemoved != null)
                this.onTrackConnectionRemoved(doomedTransportConnection as TrackConnection);
        }
	}


    private void CreateDefaultPlatforms()
    {
        // Each platform group spec gets one signal block and one platform. For each offset, the
        // offset is flipped for a flipped building and rotated by the building rotation. The track
        // tile is one platformDir step past the platform tile. With no flip or rotation, base
        // (10,10), offset (1,0) and platformDir (0,1) put the platform at (11,10) and the track at
        // (11,11).
        List<TrainStationPlatformGroupSpec> platformGroupSpecs = this.GetInfo().platformGroupSpecs;

        for (int i = 0; i < platformGroupSpecs.Count; i++) 
        {
            TrainStationPlatformGroupSpec platformSpec = platformGroupSpecs[i];

            // Track to be added to signalManager after populated with platform neighbours.
            List<Track> tracks = new List<Track>();

            TrainSignalBlock signalBlock = building.ownerData.owner.CreateTrainSignalBlock();

            BuildingTrainStationPlatform platform = new BuildingTrainStationPlatform();
            platforms.Add(platform);

            for (int j = 0, n = platformSpec.offsets.Count; j < n; j++) 
            {
                FloorIntVector2 platformOffset = platformSpec.offsets[j];

                if (building.isFlipped)
                {
                    platformOffset.Flip();
                }

                FloorIntVector2 platformPointer = FloorIntVector2.Rotate(platformOffset, building.occupierData.rotation);
                FloorIntVector2 platformDir = FloorIntVector2.Rotate(platformSpec.platformDir, building.occupierData.rotation);

                FloorIntVector2 platformCoord = building.occupierData.mainBaseLayer.coord + platformPointer + platformDir;

                FloorTileLayer platformFloorLayer = Game.instance.floorData.GetFloorTile(platformCoord).GetLandLayer();

                Track layerTrack;

                // An existing track on the tile is reused; otherwise a standard track is created,
                // rotated one step from the building.
                if (!platformFloorLayer.HasOccupier<Track>(out layerTrack))
                {
                    layerTrack = Game.instance.CreateTrack(TrackID.STANDARD, building.ownerData.owner, platformFloorLayer, FloorIntVector2.Rotate(building.occupierData.rotation, 1), platformFloorLayer.topHeight, TrackLandMode.LAND, null);
                }

                layerTrack.SetTrainSignalBlock(signalBlock);

                tracks.Add(layerTrack);

                // Joins the track to any existing track one tile to either side along the
                // building's rotated x axis, so neighbouring platform tracks form a line.
                List<FloorIntVector2> origNeighbourOffsets = new List<FloorIntVector2>() { new FloorIntVector2(-1, 0), new FloorIntVector2(1, 0) };

                for (int k = 0; k < origNeighbourOffsets.Count; k++) 
                {
                    FloorIntVector2 neighbourOffset = FloorIntVector2.Rotate(origNeighbourOffsets[k], building.occupierData.rotation);
                    FloorTileLayer neighbourLayer = Game.instance.floorData.GetLandLayer(platformCoord + neighbourOffset);
                    Track neighBourTrack;

                    if (neighbourLayer != null && neighbourLayer.HasOccupier<Track>(out neighBourTrack))
                    {
                        layerTrack.AddTrackNeighbour(neighBourTrack, true);
                    }
                }

                
                FloorTileLayer platformLayer = Game.instance.floorData.GetFloorTile(building.occupierData.mainBaseLayer.coord + platformPointer).GetLandLayer();
                UnityEngine.Debug.LogFormat("coord: {0}, platformLayer: {1}", building.occupierData.mainBaseLayer.coord + platformPointer, platformLayer);

                TrainPlatformLayer layer = Game.instance.CreateStructure(StructureID.Train_Platform, platformLayer, building.occupierData.rotation, building.ownerData.owner, building) as TrainPlatformLayer;

                platform.platformStructures.Add(layer);
            }

            // Runs only after every track in the group exists and is linked, so each
            // CheckForOtherTrackNeighbour call sees the whole group.
            for (int j = 0; j < tracks.Count; j++)
            {
                tracks[j].CheckForOtherTrackNeighbour();
            }
        }
    }


    public BuildingTrainStationPlatform GetPlatform(int index)
    {
        // Returns null past the end; a negative index is not checked and throws from the list
        // indexer.
        if (index >= platforms.Count)
            return null;

        return platforms[index];
    }
     

    public void GetPlatforms(List<TrainPlatformLayer> platforms)
    {
        // Appends to the caller's list, whose parameter hides the platforms field, each building
        // structure cast to TrainPlatformLayer, without clearing the list first.
        int structureCount = building.structuresData.structures.Count;
        for (int i = 0; i < structureCount; i++)
        {
            platforms.Add(building.structuresData.structures[i] as TrainPlatformLayer);
        }
    }


    public void GetTracks(List<Track> trackList)
    {
        // Adds at most one track per structure, the first adjacent one. A structure with none adds
        // nothing, so positions in trackList need not match structure positions.
        int structureCount = building.structuresData.structures.Count;

        List<Track> tempList = ReusableData.GetTrackList();

        for (int i = 0; i < structureCount; i++)
        {
            tempList.Clear();
            (building.structuresData.structures[i] as TrainPlatformLayer).GetAdjacentTracks(tempList, true);

            if (tempList.Count > 0)
                trackList.Add(tempList[0]);
        }

        ReusableData.Release(tempList);
    }


    public TrainPlatformLayer GetAdjacentPlatform(TrainHopper hopper)
	{
        // Looks only at platforms beside the hopper's current track, and returns the first one
        // owned by this building, or null.
        if (hopper.trainLocomotorData.currentTrackSubLoc.track.platformNeighbourData != null)
        {
            foreach (TrainPlatformLayer layer in hopper.trainLocomotorData.currentTrackSubLoc.track.platformNeighbourData.platforms)
            {
                if (layer.parentBuilding == building)
                    return layer;
            }
        }

        return null;
	}


	public Track GetPlatformDockingLayerTrack()
	{
		// Platform track index is a magic number for now
		List<Track> tracks = ReusableData.GetTrackList ();
		GetTracks (tracks);
		// Needs GetTracks to yield at least three tracks. The element is taken before Release
		// because the list returns to the shared pool.
		Track t = tracks [2];
		ReusableData.Release (tracks);
		return t;
	}


	public FloorTileLayer GetVisualPlatformLoadingLayer (int platformIndex)
	{
        // Platform visual layer index is a magic number for now
        int layerIndex = 2;
        // Needs a platform at platformIndex with at least three structures.
        return GetPlatform (platformIndex).platformStructures [layerIndex].occupierData.mainBaseLayer;
	}


	public void DockTrain(Train train)
	{
        // Nothing stops duplicates. UndockTrain removes every copy of a train, but
        // OnDockedTrainDestroyed removes only one.
        dockedTrains.Add(train);

        if (onTrainDocked != null)
            onTrainDocked(train);

        building.ForceUtilityIdleCheck ();
	}


	public void UndockTrain(Train train)
	{
		// Walks backward so RemoveAt skips nothing and every copy is removed; onTrainDeparted
		// fires even if the train was not docked.
		int i = dockedTrains.Count;
		while (i-- > 0) 
		{
			if (dockedTrains[i] == train) 
				dockedTrains.RemoveAt(i);
		}

		if (onTrainDeparted != null)
			onTrainDeparted (train);
	}


	public void OnDockedTrainDestroyed (Train train)
	{
		dockedTrains.Remove (train);

		if (onTrainDeparted != null)
			onTrainDeparted (train);
	}

	// Check if any trains have stuff to offload, and if so, go unload it.
	// Check if we need a train for any orders, and go get it.
	public bool OnIdleUtilityUnit(Unit unit)
	{
		// Returns true once unit has a job. Buffer unloading is tried first, then the building's
		// base checks, then train actions, and each stage returns as soon as it assigns a job.
		bool hasItem = false;

		// We need to unload any in the buffer, even if there is no room in the outgoing or incoming buffers.
		if (building.transportBufferStorageData.GetStoredItemCount() > 0 || building.transportBufferStorageData.GetDestinedItemCount() > 0)
		{
			hasItem = true;

			List<Item> items = ReusableData.GetItemList ();
			building.transportBufferStorageData.GetUnassignedItems (items);
			// Only the first unassigned item is tried. It goes to outgoing storage if its next hop
			// is a track and there is room, else to incoming storage if that has room; otherwise
			// control falls through with hasItem still true.
			if (items.Count > 0)
			{
				Item item = items [0];

				// If it has to go to a track connection 
				if (item.nextAfterTransportConnection != null && item.nextAfterTransportConnection.type == TransportConnection.Type.TRACK && building.transportOutgoingStorageData.HasRoom())
				{
					building.transportOutgoingStorageData.AllocateItem (item, false, null, false);
					unit.FetchItem (item, null);
					ReusableData.Release (items);
					return true;
				}
				else if (building.transportIncomingStorageData.HasRoom ())
				{
					building.transportIncomingStorageData.AllocateItem (item, false, null, false);
					unit.FetchItem (item, null);
					ReusableData.Release (items);
					return true;
				}
			}
			ReusableData.Release (items);
		}

		bool hasPerformedBaseChecks = false;
		bool hasPerformedBaseChecksUnsuccessfully = false;
		// Check if we have stuff to collect in the incoming or if we have stuff to store in the outgoing (e.g. produced in small numbers)
		if (hasItem || !building.transportIncomingStorageData.HasRoom())
		{
			hasPerformedBaseChecks = building.DoBaseUtilityUnitChecks (unit);
			// Set whenever the base checks ran, whatever they returned, so the final return can
			// give back their result.
			hasPerformedBaseChecksUnsuccessfully = true;
		}

		// Try and load as much cargo onto trains as we can.
		if (!hasPerformedBaseChecks && dockedTrains.Count > 0)
		{
			// Each docked train offers at most one action for this unit; the order trains are
			// asked in does not matter because of the sort below.
			tempPossibleWorkerActions.Clear ();

			int i = dockedTrains.Count;
			while (i-- > 0)
			{
				TrainStationWorkerAction workerAction = dockedTrains [i].OnIdleStationUnit (unit);

				if (workerAction != null)
					tempPossibleWorkerActions.Add (workerAction);

			}

			// For example, with neither destination prioritised, an item with transport priority 2
			// sorts before one with 5; equal priorities fall back to the lower item uid.
			if (tempPossibleWorkerActions.Count > 0)
			{
				// Order by whether a target is prioritised, otherwise by item transport priorities.
                tempPossibleWorkerActions.Sort(delegate (TrainStationWorkerAction order1, TrainStationWorkerAction order2)
                {
                    // Is Prioritised Sorting
                    bool order1Prioritised = order1.item.destinationBuilding != null && order1.item.destinationBuilding.isPrioritised;
                    bool order2Prioritised = order2.item.destinationBuilding != null && order2.item.destinationBuilding.isPrioritised;
                    if (order1Prioritised != order2Prioritised)
                    {
                        if (order1Prioritised)
                            return -1;

                        if (order2Prioritised)
                            return 1;
                    }

                    // Item Type Priority Sorting
                    int order1Priority = building.ownerData.owner.itemTransportPriorities[order1.item.typeId];
                    int order2Priority = building.ownerData.owner.itemTransportPriorities[order2.item.typeId];
                    if (order1Priority < order2Priority)
                        return -1;

                    if (order1Priority > order2Priority)
                        return 1;

                    // Item UID Sorting
                    return order1.item.uid.CompareTo(order2.item.uid);
                });

				// Every case of the switch returns, so only the first sorted action is carried out
				// and the rest wait for a later call.
				i = 0;
				for (int n = tempPossibleWorkerActions.Count; i < n; i++)
				{
					TrainStationWorkerAction workerAction = tempPossibleWorkerActions [i];

					switch (workerAction.type)
					{
					case TrainStationWorkerAction.Type.UNLOAD:
						ProjectRomeUser.me.RegisterAchievement (AchievementID.FIRST_TRAIN_ROUTE);

						// An unloaded item goes straight into this building when it is the item's
						// destination. Otherwise it goes to outgoing storage for a next track hop,
						// else to incoming storage, else to temporary storage.
						if (workerAction.item.destinationStorageLocation != null && workerAction.item.destinationStorageLocation.storageBlock.entityStorage.entity == building)
						{
							// Unloaded directly into tile
							workerAction.item.FinaliseDestinationDelivery ();
						}
						else if (workerAction.item.nextAfterTransportConnection != null && workerAction.item.nextAfterTransportConnection.type == TransportConnection.Type.TRACK)
						{
							building.transportOutgoingStorageData.AllocateItem (workerAction.item, false, null, false);
						}
						else if (building.transportIncomingStorageData != null)
						{
							building.transportIncomingStorageData.AllocateItem (workerAction.item, false, null, false);
						}
						else if (building.temporaryStorageData != null)
						{
							building.temporaryStorageData.AllocateItem (workerAction.item, false, null, false);
						}

						unit.FetchItem (workerAction.item, null);
						return true;
					case TrainStationWorkerAction.Type.LOAD:
						workerAction.storageBlock.entityStorage.AllocateItem (workerAction.item, false, null, false);
						unit.FetchItem (workerAction.item, null);
						return true;
					case TrainStationWorkerAction.Type.UNLOAD_BUFFER:
						building.transportBufferStorageData.AllocateItem(workerAction.item, false, null, false);
						unit.FetchItem(workerAction.item, null);
						return true;
					}
				}
			}
		}

		// Reaching here with base checks run means either they assigned a job and the train stage
		// was skipped (true), or they did not and no train action was found (false).
		if (hasPerformedBaseChecksUnsuccessfully)
			return hasPerformedBaseChecks;

		return false;
	}


	public override int Serialise (byte[] buffer, int offset)
	{
		int[] dockedTrainUIds = new int[dockedTrains.Count];
		// Uids are written in list order so OnPostDeserialise rebuilds dockedTrains in the same
		// order.
		for (int i = dockedTrains.Count - 1; i >= 0; i--)
			dockedTrainUIds [i] = dockedTrains [i].uid;
		offset = DataEncoder.Encode (dockedTrainUIds, buffer, offset);

        offset = DataEncoder.EncodeList<BuildingTrainStationPlatform>(platforms, buffer, offset);

        return base.Serialise (buffer, offset);
	}


	public override int Deserialise (byte[] buffer, int offset)
	{
		// The order must match Serialise: docked train uids, then platforms, then base data.
		offset = DataEncoder.Decode (out ppDockedTrainUIds, buffer, offset);

        offset = DataEncoder.DecodeList<BuildingTrainStationPlatform>(out platforms, buffer, offset);

        return base.Deserialise (buffer, offset);
	}
}
