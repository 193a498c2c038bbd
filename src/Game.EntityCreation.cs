/*
 * Checks where entities may be placed and creates and destroys them on the tile floor: structures,
 * units, tracks, trains with their engine and hoppers, items, flora, natural resources, ice and
 * projectiles, plus whether a tile side may be sculpted. The validators stop at the first failing
 * check and report the reason, either through a ValidityResult passed by ref and reset on entry or
 * through a returned EntityDeployResult. Most Create methods follow one pattern: CreateEntity<T>
 * with the type id cast to byte, then the entity's OnCreation, then adding it to a per-type
 * collection; the matching Destroy methods remove it from that collection and then call
 * OnEntityDestroyed. Several checks reuse shared scratch collections (tempRequirements,
 * tempOccupierUIdCountDict, sculptingCorners, ReusableData lists and tempValidityResult), so their
 * contents are only meaningful until the next call.
 */
using System.Collections.Generic;
using System.Linq;
using ChartAndGraph;
using UnityEngine;

public partial class Game
{
    #region Structure
    /// <summary>
    /// Walks every base offset of the structure, rotated by structureRotation, and returns false at
    /// the first offset that fails, setting validityResult.type to the reason. neighbourCount is
    /// accumulated across all offsets and rises by at most one per offset. Only structures of the
    /// same type with the same parentBuilding count as neighbours. isFirst skips the neighbour rule
    /// so the first piece of a building can be placed with no neighbours.
    /// </summary>
    public bool IsValidStructurePosition(Player player, StructureID structureTypeId, Building parentBuilding, FloorTileLayer mainFloorTileLayer, FloorIntVector2 structureRotation, bool isFirst, 
        ref ValidityResult validityResult, HashSet<FloorIntVector2> bannedCoordsHash = null)
    {
        // Reset on entry so a reason, coord or uid left by an earlier call is not reported for
        // this one.
        validityResult.Reset();
        // Ownership of the main tile is checked once before any offset. The per-offset territory
        // check further down only runs once the player owns a building.
        if (mainFloorTileLayer.parentTile.owner != player)
        {
            validityResult.type = ValidityResultType.Outside_Territory;
            return false;
        }

        StructureInfo info = structureTypeId.ToInfo();
        int baseCount = info.baseOffsets.Count;
        int neighbourCount = 0;
        for (int i = 0; i < baseCount; i++)
        {
            BuildingBaseOffset offsetBaseLayer = info.baseOffsets[i];
            FloorIntVector2 coord = FloorIntVector2.Rotate(offsetBaseLayer.coord, structureRotation.ToRotationInt());
            FloorTileLayer offsetTileLayer = null;

            // tempRequirements is a shared list that is cleared for every offset. It must not be
            // held onto after this method returns.
            List<Requirement> reqs = tempRequirements;
            reqs.Clear();
            // Terrain_Type requirements are split from the rest so the offset can choose between
            // the land-layer path and the below-sea-level path.
            List<Requirement> terrainReqs = offsetBaseLayer.requirements.FindAll(_req => _req.type == Requirement.Type.Terrain_Type);
            reqs.AddRange(offsetBaseLayer.requirements.FindAll(_req => _req.type != Requirement.Type.Terrain_Type));
            // With no explicit terrain requirement, the land layer at the offset is used. A
            // Terrain_Type requirement is then synthesised with targetId 0, and its amount is
            // taken from an IsTerrainCategory requirement if one exists, otherwise 0.
            if (terrainReqs.Count == 0)
            {
                offsetTileLayer = floorData.GetLandLayer(mainFloorTileLayer.coord + coord);
                // A player with no buildings yet may have offset tiles outside their territory. A
                // null layer falls through to the Off_Map check further down.
                if (player.buildings.Count > 0 && offsetTileLayer != null && offsetTileLayer.parentTile.owner != player)
                {
                    validityResult.type = ValidityResultType.Outside_Territory;
                    return false;
                }
                Requirement catReq = offsetBaseLayer.requirements.Find(_req => _req.type == Requirement.Type.IsTerrainCategory);
                reqs.Add(new Requirement()
                {
                    type = Requirement.Type.Terrain_Type,
                    targetId = 0,
                    amount = catReq != null ? catReq.amount : 0
                });
            }
            else
            {
                // With a terrain requirement, the layer is looked up below FloorData.seaLevel + 1
                // instead of as a land layer, and the offset's full requirement list is appended.
                offsetTileLayer = floorData.GetFloorTileLayerBelow(mainFloorTileLayer.coord + coord, FloorData.seaLevel + 1);
                reqs.AddRange(offsetBaseLayer.requirements);
            }

            // For each offset, the first neighbour layer holding a same-type structure of the same
            // building counts once. That structure may be placed or only prepared. Example: with
            // minimumNeighbours 2, a two-tile structure whose two offsets each touch the
            // building's existing structure reaches a count of 2.
            if (info.minimumNeighbours > 0 && offsetTileLayer != null)
            {
                List<FloorTileLayer> neighbours = offsetTileLayer.GetNeighbours();
                int nCount = neighbours.Count;
                for (int j = 0; j < nCount; j++)
                {
                    FloorTileLayer n = neighbours[j];
                    if (n.occupier != null && n.occupier.Is(info.typeId))
                    {
                        // A same-type structure belonging to another building does not count, and
                        // the search goes on to the next neighbour.
                        if ((n.occupier as Structure).parentBuilding != parentBuilding)
                            continue;
                        neighbourCount++;
                        break;
                    }
                    else if (n.preparedOccupier != null && n.preparedOccupier.Is(info.typeId) && (n.preparedOccupier as Structure).parentBuilding == parentBuilding)
                    {
                        neighbourCount++;
                        break;
                    }
                }
            }

            // Piers need a PIER layer on a tile next to the main tile. This looks at the main
            // tile's neighbours, not the offset's, so the result is the same for every offset.
            if (structureTypeId == StructureID.Pier)
            {
                bool hasAdjacentPier = false;
                List<FloorTile> neighouringFloorTiles = floorData.GetNeighbouringFloorTiles(mainFloorTileLayer.parentTile);
                int tCount = neighouringFloorTiles.Count;
                while (tCount-- > 0)
                {
                    if (neighouringFloorTiles[tCount].HasLayer(FloorTileLayer.Type.PIER))
                    {
                        hasAdjacentPier = true;
                        break;
                    }
                }
                if (!hasAdjacentPier)
                {
                    validityResult.type = ValidityResultType.No_Adjacent_Pier;
                    return false;
                }
            }

            // Occupancy is tested in this order. A real occupier reports its uid. Prepared
            // occupancy reports -1 because no entity exists yet. Land routes report only the
            // coord.
            if (offsetTileLayer == null)
            {
                validityResult.type = ValidityResultType.Off_Map;
                return false;
            }
            else if (offsetTileLayer.IsOccupied())
            {
                validityResult.type = ValidityResultType.Tile_Occupied;
                validityResult.coord = offsetTileLayer.coord;
                validityResult.entityUId = offsetTileLayer.occupier.uid;
                return false;
            }
            else if (offsetTileLayer.IsPreparedOccupied())
            {
                validityResult.type = ValidityResultType.Tile_Occupied;
                validityResult.coord = offsetTileLayer.coord;
                validityResult.entityUId = -1;
                return false;
            }
            else if (offsetTileLayer.HasAnyLandRoutes())
            {
                validityResult.type = ValidityResultType.Tile_Occupied;
                validityResult.coord = offsetTileLayer.coord;
                return false;
            }
            // With a minimum of one, this runs after each offset, so it fails as soon as an offset
            // is reached while no neighbour has been counted yet. For example, if offset 0 has no
            // neighbour, the placement is refused even if offset 1 would have one.
            if (!isFirst && neighbourCount < info.minimumNeighbours && info.minimumNeighbours == 1)
            {
                validityResult.type = ValidityResultType.No_Adjacent_Structure;
                return false;
            }
            else if (!Requirement.CheckRequirements(player, offsetTileLayer, reqs, ref validityResult))
            {
                return false;
            }
            else if (bannedCoordsHash != null && bannedCoordsHash.Contains(offsetTileLayer.coord))
            {
                return false;
            }
        }
        // Final count check for minimums above one. Example: minimumNeighbours 2 with only one
        // offset touching reports Not_Enough_Adjacent_Structures.
        if (!isFirst && neighbourCount < info.minimumNeighbours)
        {
            if (info.minimumNeighbours == 1)
                validityResult.type = ValidityResultType.No_Adjacent_Structure;
            else
                validityResult.type = ValidityResultType.Not_Enough_Adjacent_Structures;
            return false;
        }
        return true;
    }
    #endregion // Structure

    #region Unit
    /// <summary>
    /// Units face the rotation of the building that creates them, or NORTH when there is none.
    /// Unlike most Create methods here, this one adds the unit to no Game collection.
    /// </summary>
    public Unit CreateUnit(UnitID typeId, FloorTileLayer layer, Player owner, Building creationBuilding, int buildingUnitId)
    {
        Unit unit = CreateEntity<Unit>((byte)typeId);
        FloorIntVector2 rotation = FloorIntVector2.NORTH;
        if (creationBuilding != null)
            rotation = creationBuilding.occupierData.rotation;
        unit.OnCreation(owner, layer, rotation, buildingUnitId);
        return unit;
    }
    /// <summary>
    /// The owning player is notified before the generic destroy, while the unit still has its owner
    /// data.
    /// </summary>
    public void DestroyUnit(Unit unit)
        {
            unit.ownerData.owner.OnDestroyUnit(unit);
            OnEntityDestroyed(unit);
        }
        #endregion // Unit

    #region Track
    /// <summary>
    /// Checks each rotated base offset of the track for water, fog of war, road crossings, height
    /// and occupancy, then, unless bypassed, whether the terrain can be adjusted to proposedHeight.
    /// Offsets that fall off the map are skipped rather than rejected.
    /// </summary>
    public bool IsValidTrackPosition(Player player, TrackID trackTypeId, FloorIntVector2 rotation, Track sourceTrack, int proposedHeight, 
        FloorTileLayer mainBaseLayer, bool isBypassLayerAdjustments, ref ValidityResult validityResult)
    {
        validityResult.Reset();

        TrackInfo info = trackTypeId.ToInfo();
        int baseCount = info.baseOffsets.Count;
        int roadPathCount = 0;
        // The end of the source track counts toward the road limit. At most one road or path tile
        // may be involved across that end and the whole footprint. Example: source end on a road
        // plus one footprint tile on a road gives a count of 2 and fails.
        if (sourceTrack != null && sourceTrack.GetEndLayer().HasAnyLandRoutes())
        {
            roadPathCount = 1;
        }
        for (int i = 0; i < baseCount; i++)
        {
            FloorIntVector2 coord = info.baseOffsets[i].coord;
            coord.Rotate(rotation.ToRotationInt());
            FloorTile baseTile = floorData.GetFloorTile(mainBaseLayer.coord + coord);
            if (baseTile != null)
            {
                FloorTileLayer baseLayer = baseTile.GetLandLayer();
                // Checks run in this order for each offset: fully under water, hidden by fog of
                // war, then the road count.
                if (baseLayer.IsFullyBelowSeaLevel())
                {
                    validityResult.type = ValidityResultType.Below_Water;
                    return false;
                }
                else if (baseLayer.parentTile.GetFogOfWar(player) == FloorTile.FogOfWar.HIDDEN)
                {
                    validityResult.type = ValidityResultType.Outside_Fog_Of_War;
                    return false;
                }
                else if (baseLayer.HasAnyLandRoutes())
                {
                    roadPathCount++;
                    if (roadPathCount > 1)
                    {
                        validityResult.type = ValidityResultType.Track_Cannot_Cross_Multiple_Road_Path_Tiles;
                        return false;
                    }
                }
                // A proposed height below the tile's average lower height cannot be reached by
                // adjustment.
                if (proposedHeight < baseLayer.avgLowerHeight)
                {
                    validityResult.type = ValidityResultType.Cannot_Adjust_Tiles;
					return false;
				}
                else if (!baseLayer.CanPlaceTrack())
                {
                    validityResult.type = ValidityResultType.Tile_Occupied;
                    // The uid is -1 when the track is blocked by something other than an occupier
                    // entity.
                    validityResult.entityUId = baseLayer.occupier != null ? baseLayer.occupier.uid : -1;
                    return false;
                }
                else if (baseLayer.layerAbove != null && baseLayer.layerAbove.HasBridge(out Bridge bridge))
                {
                    if (bridge.isSupported)
                    {
                        validityResult.type = ValidityResultType.Tile_Occupied;
                        return false;
                    }
                    else if (baseLayer.layerAbove.avgUpperHeight - proposedHeight < codex.globalInfo.trackHeightLeewayNeeded)
                    {
                        validityResult.type = ValidityResultType.Tile_Not_Enough_Height_Leeway;
                        return false;
                    }
                }
            }
        }
        // CanAdjustHeightForTrack fills validityResult, including the layer adjustments, when it
        // fails.
        if (!isBypassLayerAdjustments && !floorData.CanAdjustHeightForTrack(player, info, proposedHeight, mainBaseLayer, rotation, ref validityResult))
            return false;
        return true;
    }
    /// <summary>
    /// In LAND mode the base layers are the land layers at the rotated offsets, and the terrain is
    /// reshaped to the track height before the entity is created. In any other mode the
    /// caller-supplied bridge layers are the base layers, and the terrain is left untouched.
    /// </summary>
    public Track CreateTrack(TrackID trackTypeId, Player player, FloorTileLayer floorTileLayer, FloorIntVector2 rotation, int height,
        TrackLandMode trackLandMode, Track sourceTrack, List<FloorTileLayer> bridgeAdditionalLayers = null)
    {
        TrackInfo info = trackTypeId.ToInfo();
        List<FloorTileLayer> baseLayers = new List<FloorTileLayer>();

        if (trackLandMode == TrackLandMode.LAND)
        {
            int count = info.baseOffsets.Count;
            for (int i = 0; i < count; i++)
            {
                FloorIntVector2 coord = info.baseOffsets[i].coord;
                coord.Rotate(rotation.ToRotationInt());
                FloorTile baseTile = floorData.GetFloorTile(floorTileLayer.coord + coord);
                if (baseTile != null)
                {
                    FloorTileLayer baseLayer = baseTile.GetLandLayer();
                    baseLayers.Add(baseLayer);
                }
            }
            // The shared tempValidityResult is reset and refilled here. Its layerAdjustments come
            // from this call, and the bool result is not checked.
            ReusableData.tempValidityResult.Reset();
            floorData.CanAdjustHeightForTrack(player, info, height, floorTileLayer, rotation, ref ReusableData.tempValidityResult);
            // Each adjustment is flagged isBypassVerify before being applied, so it is applied
            // without being verified again. The list is walked from the end.
            for (int i = ReusableData.tempValidityResult.layerAdjustments.Count; i-- > 0;)
            {
                ReusableData.tempValidityResult.layerAdjustments[i].isBypassVerify = true;
                ReusableData.tempValidityResult.layerAdjustments[i].ApplyAdjustment();
            }
        }
        else
        {
            if (bridgeAdditionalLayers != null)
            {
                foreach (FloorTileLayer bridgeLayer in bridgeAdditionalLayers)
                {
                    baseLayers.Add(bridgeLayer);
                }
            }
        }

        Track track = CreateEntity<Track>((byte)trackTypeId);
        track.OnCreation(player, floorTileLayer, height, rotation, sourceTrack, baseLayers);

        // A track on a bridge layer raises BridgeNeighbourUpdated on the bridges of its north and
        // south track neighbours, so they can react to the new connection.
        if (floorTileLayer.type == FloorTileLayer.Type.BRIDGE)
        {
            Track northNeighbour = track.GetTrackNeighbourByLocalConnection(FloorIntVector2.NORTH);
            if (northNeighbour != null && northNeighbour.occupierData.mainBaseLayer.HasBridge(out Bridge bridge))
                bridge.AddEvent(EntityEvent.Type.BridgeNeighbourUpdated);
            Track southNeighbour = track.GetTrackNeighbourByLocalConnection(FloorIntVector2.SOUTH);
            if (southNeighbour != null && southNeighbour.occupierData.mainBaseLayer.HasBridge(out bridge))
                bridge.AddEvent(EntityEvent.Type.BridgeNeighbourUpdated);
        }

        // The track is registered and the player informed only after OnCreation and the bridge
        // notifications.
        tracks.Add(track);
        player.OnAddTrack();
        return track;
    }
    public void DestroyTrack(Track track)
    {
        tracks.Remove(track);
        OnEntityDestroyed(track);
    }
    /// <summary>
    /// A train can be created only when no train is docked and none of the station's tracks report
    /// IsBlocked(null). The pooled track list is released on both return paths.
    /// </summary>
    public bool CanCreateTrain(Building trainStation, ref ValidityResult validityResult)
    {
        if (trainStation.trainStationData.dockedTrains.Count > 0)
        {
            validityResult.type = ValidityResultType.Create_Train_Invalid_Blocked;
            return false;
        }
        List<Track> trackList = ReusableData.GetTrackList();
        trainStation.trainStationData.GetTracks(trackList);
        foreach (Track track in trackList)
        {
            if (track.IsBlocked(null))
            {
                validityResult.type = ValidityResultType.Create_Train_Invalid_Blocked;
                ReusableData.Release(trackList);
                return false;
            }
        }
        ReusableData.Release(trackList);
        return true;
    }
    /// <summary>
    /// Builds a hopper list of info.amountOfHoppers copies of info.hopperId, creates the train with
    /// info.engineId on the chosen platform's tracks, and docks it at the station. Example:
    /// amountOfHoppers 3 gives three identical hoppers.
    /// </summary>
    public Train CreateTrain(Player player, Building initStation, int platformIndex, TrainID trainTypeId)
    {
        List<Track> startingTracks = new List<Track>();
        initStation.trainStationData.GetPlatform(platformIndex).GetTracks(startingTracks);
        Debug.LogFormat("CreateTrain() - tracks: {0}", startingTracks.PrintList());

        TrainInfo info = trainTypeId.ToInfo();
        List<TrainHopperID> hopperTypes = new List<TrainHopperID>();
        for (int i = 0; i < info.amountOfHoppers; i++)
        {
            hopperTypes.Add(info.hopperId);
        }
        Train train = CreateTrain(trainTypeId, info.engineId, hopperTypes, player, initStation, startingTracks);
        train.DockAtStation(initStation);
        return train;
    }
    #endregion // Track

    #region Train
    /// <summary>
    /// Places the engine on startingTracks[0] and hopper i on startingTracks[i + 2], so index 1 is
    /// never used. The list must hold at least hopper count + 2 tracks. Example: 3 hoppers use
    /// tracks 2, 3 and 4, so 5 tracks are needed.
    /// </summary>
    private Train CreateTrain(TrainID typeId, TrainEngineID trainEngineTypeId, List<TrainHopperID> trainHopperTypeIds, Player owner,
        Building parentBuilding, List<Track> startingTracks)
    {
        Train train = CreateEntity<Train>((byte)typeId);
        train.OnCreation(owner);

        // Reverse changes the caller's list in place, which makes index 0 the opposite end of the
        // platform for unflipped stations.
        if (!parentBuilding.isFlipped)
            startingTracks.Reverse();
        int trackIndex = 0;

        // Engine and hoppers all face opposite to the station building's rotation.
        FloorIntVector2 rotation = FloorIntVector2.Reverse(parentBuilding.occupierData.rotation);

        TrainEngine trainEngine = CreateTrainEngine(train, trainEngineTypeId, startingTracks[trackIndex], rotation);
        train.SetEngine(trainEngine);
        for (int i = 0; i < trainHopperTypeIds.Count; i++)
        {
            train.AddHopper(CreateTrainHopper(train, trainHopperTypeIds[i], startingTracks[trackIndex + i + 2], rotation));
        }

        trains.Add(train);
        return train;
    }

    public void DestroyTrain(Train train)
    {
        trains.Remove(train);
        OnEntityDestroyed(train);
    }
    #endregion

    #region TrainEngine
    /// <summary>
    /// Registers the engine in trainEngines. Attaching it to the train is left to the caller, for
    /// example SetEngine.
    /// </summary>
    public TrainEngine CreateTrainEngine(Train parentTrain, TrainEngineID typeId, Track initTrack, FloorIntVector2 initRotation)
    {
        TrainEngine trainEngine = CreateEntity<TrainEngine>((byte)typeId);
        trainEngine.OnCreation(parentTrain, initTrack, initRotation);
        trainEngines.Add(trainEngine);
        return trainEngine;
    }

    public void DestroyTrainEngine(TrainEngine trainEngine)
    {
        trainEngines.Remove(trainEngine);
        OnEntityDestroyed(trainEngine);
    }
    #endregion

    #region TrainHopper
    /// <summary>
    /// Registers the hopper in trainHoppers. Adding it to the train is left to the caller, for
    /// example AddHopper.
    /// </summary>
    public TrainHopper CreateTrainHopper(Train parentTrain, TrainHopperID typeId, Track initTrack, FloorIntVector2 initRotation)
    {
        TrainHopper trainHopper = CreateEntity<TrainHopper>((byte)typeId);
        trainHopper.OnCreation(parentTrain, initTrack, initRotation);
        trainHoppers.Add(trainHopper);
        return trainHopper;
    }

    public void DestroyTrainHopper(TrainHopper trainHopper)
    {
        trainHoppers.Remove(trainHopper);
        OnEntityDestroyed(trainHopper);
    }
    #endregion

    #region Item
    /// <summary>
    /// Items are created without being added to any Game collection here.
    /// </summary>
    public Item CreateItem(ItemID typeId, Player owner, Building sourceBuilding = null, Unit creatorUnit = null)
    {
        Item item = CreateEntity<Item>((byte)typeId);
        item.OnCreation(owner, sourceBuilding, creatorUnit);
        return item;
    }

    /// <summary>
    /// Consumption destroys the item with shouldRedemand false.
    /// </summary>
    public void ConsumeItem(Player player, Item item)
    {
        DestroyItem(player, item, false);
    }
    /// <summary>
    /// Forwards to DestroyItem with the caller's shouldRedemand.
    /// </summary>
    public void DestroyUnroutableItem(Player player, Item item, Building targetBuilding, Entity currentEntity, bool shouldRedemand = true)
    {
        DestroyItem(player, item, shouldRedemand);
    }
    /// <summary>
    /// Order matters: the item's pre-destroy hook runs first, then the player is notified, then the
    /// generic destroy.
    /// </summary>
    public void DestroyItem(Player player, Item item, bool shouldRedemand = true)
    {
        item.OnPreDestroy(shouldRedemand);
        player.OnDestroyItem(item);
        OnEntityDestroyed(item);
    }
    #endregion

    #region Flora
    /// <summary>
    /// Each flora is kept both in floras and in floraDict's list for its type. That per-type list
    /// is created on first use.
    /// </summary>
    public Flora CreateFlora(FloraID typeId, FloorTileLayer floorTileLayer, FloorIntVector2 rotation,
            Vector3 presetSubPosition = default(Vector3), float presetRotation = 0.0f, float presetScale = 1.0f, Color presetColour1 = default(Color),
                float presetColour2Factor = 1f, Color presetColour2 = default(Color))
    {
        Flora flora = CreateEntity<Flora>((byte)typeId);
        flora.OnCreation(floorTileLayer, rotation, presetSubPosition, presetRotation, presetScale, presetColour1, presetColour2Factor, presetColour2);
        floras.Add(flora);
        List<Flora> floraById;
        if (!floraDict.TryGetValue(flora.typeId, out floraById))
            floraById = floraDict[flora.typeId] = new List<Flora>();
        floraById.Add(flora);
        return flora;
    }
    /// <summary>
    /// Checks each rotated base offset and jumps to Active at the first failure. SEMI_HARD flora
    /// may share tiles with other semi-hard occupiers, but the code rejects the placement when one
    /// occupier covers every offset and no offset is free. Any other flora needs every offset free
    /// of occupiers and paths.
    /// </summary>
    public EntityDeployResult IsValidFloraPosition(Player player, FloraID floraTypeId, FloorTileLayer mainFloorTileLayer, FloorIntVector2 floraRotation)
    {
        EntityDeployResult entityDeployResult = null;

        FloraInfo info = floraTypeId.ToInfo();
        int baseCount = floraTypeId.ToInfo().baseOffsets.Count;
        // Despite its name, isAllOccupied becomes true as soon as any offset is unoccupied.
        bool isAllOccupied = false;

        // tempOccupierUIdCountDict is shared and cleared on every call. It counts, per occupier
        // uid, how many offsets that occupier covers.
        tempOccupierUIdCountDict.Clear();

        for (int i = 0; i < baseCount; i++)
        {
            FloorIntVector2 coord = FloorIntVector2.Rotate(info.baseOffsets[i].coord, floraRotation.ToRotationInt());
            FloorTileLayer offsetTileLayer = floorData.GetLandLayer(mainFloorTileLayer.coord + coord);
            if (offsetTileLayer == null)
            {
				entityDeployResult = new EntityDeployResult() { isSuccess = false, error = "null offsetTileLayer:" + mainFloorTileLayer.coord + ", offset" + coord };
                goto Active;
            }
            // Only Tree and MountainMine categories are refused below water.
            if (info.category == Flora.Category.Tree || info.category == Flora.Category.MountainMine)
            {
                if (offsetTileLayer.IsBelowWater())
                {
                    entityDeployResult = new EntityDeployResult() { entity = offsetTileLayer.occupier, isSuccess = false, error = "Tile underwater" };
                    goto Active;
                }
            }
            // An occupier entity is counted by its uid. Otherwise every semi-hard occupier on the
            // layer is counted.
            if (offsetTileLayer.IsUnoccupied())
            {
                isAllOccupied = true;
            }
            else if (offsetTileLayer.occupier != null)
            {
                int overallOccCount = 0;
                tempOccupierUIdCountDict.TryGetValue(offsetTileLayer.occupier.uid, out overallOccCount);
                tempOccupierUIdCountDict[offsetTileLayer.occupier.uid] = overallOccCount + 1;
            }
            else
            {
                foreach (Entity sho in offsetTileLayer.semiHardOccupiers)
                {
                    int overallOccCount = 0;
                    tempOccupierUIdCountDict.TryGetValue(sho.uid, out overallOccCount);
                    tempOccupierUIdCountDict[sho.uid] = overallOccCount + 1;
                }
            }
            // Semi-hard flora fails on an occupier that is not semi-hard. Otherwise it continues
            // to the next offset, skipping the occupier and path checks below.
            if (info.occupierType == FloorTileLayer.OccupierType.SEMI_HARD)
            {
                if (offsetTileLayer.occupier != null && offsetTileLayer.occupier.occupierData.occupierType != FloorTileLayer.OccupierType.SEMI_HARD)
                {
                    // With DevTools on, the error shows the occupier's ToString. Otherwise it
                    // shows the player-facing name.
                    if (ResourceSingleton<DevTools>.Instance.isOn)
                        entityDeployResult = new EntityDeployResult() { entity = offsetTileLayer.occupier, isSuccess = false, error = "occ:" + offsetTileLayer.occupier?.ToString() };
                    else
                        entityDeployResult = new EntityDeployResult() { entity = offsetTileLayer.occupier, isSuccess = false, error = "Tile occupied by " + offsetTileLayer.occupier.GetName() };
                    goto Active;
                }
                else
                {
                    if (offsetTileLayer.occupier != null && offsetTileLayer.occupier.occupierData.occupierType != FloorTileLayer.OccupierType.SEMI_HARD)
                    {
                        if (ResourceSingleton<DevTools>.Instance.isOn)
                            entityDeployResult = new EntityDeployResult() { entity = offsetTileLayer.occupier, isSuccess = false, error = "occ:" + offsetTileLayer.occupier?.ToString() };
                        else
                            entityDeployResult = new EntityDeployResult() { entity = offsetTileLayer.occupier, isSuccess = false, error = "Tile occupied by " + offsetTileLayer.occupier.GetName() };
                        goto Active;
                    }
                }
                continue;
            }
            // Non-semi-hard flora needs offsets with no occupier entity and no roads.
            if (offsetTileLayer.occupier != null)
            {
                if (ResourceSingleton<DevTools>.Instance.isOn)
                    entityDeployResult = new EntityDeployResult() { entity = offsetTileLayer.occupier, isSuccess = false, error = "occ:" + offsetTileLayer.occupier?.ToString() };
                else
                    entityDeployResult = new EntityDeployResult() { entity = offsetTileLayer.occupier, isSuccess = false, error = "Tile occupied by " + offsetTileLayer.occupier.GetName() };
                goto Active;
            }
            if (offsetTileLayer.GetRoadCount() > 0)
            {
                if (ResourceSingleton<DevTools>.Instance.isOn)
                    entityDeployResult = new EntityDeployResult() { isSuccess = false, error = "Has " + offsetTileLayer.GetRoadCount() + " paths" };
                else
                    entityDeployResult = new EntityDeployResult() { isSuccess = false, error = "Tile is occupied by a path" };
                goto Active;
            }
        }
        // Example with four offsets: if uid 7 covers all four, its count of 4 reaches baseCount
        // and the placement fails. If uid 7 and uid 8 cover two each, it passes.
        if (info.occupierType == FloorTileLayer.OccupierType.SEMI_HARD && !isAllOccupied)
        {
            foreach (KeyValuePair<int, int> kvp in tempOccupierUIdCountDict)
            {
                if (kvp.Value >= baseCount)
                {
                    entityDeployResult = new EntityDeployResult() { isSuccess = false, error = "All tiles otherwise occupied" };
                    break;
                }
            }
        }
    // Every failure path lands here with entityDeployResult set. Falling through with null means
    // success.
    Active:
        if (entityDeployResult != null)
            return entityDeployResult;
        return new EntityDeployResult() { isSuccess = true, error = "" };
    }

    /// <summary>
    /// An emptied per-type list is removed from floraDict, so TryGetFlorasById returns false once
    /// no flora of that type remains.
    /// </summary>
    public void DestroyFlora(Flora flora)
    {
        floras.Remove(flora);
        List<Flora> floraById;
        if (floraDict.TryGetValue(flora.typeId, out floraById))
        {
            floraById.Remove(flora);
            if (floraById.Count == 0)
            {
                floraDict.Remove(flora.typeId);
            }
        }
        OnEntityDestroyed(flora);
    }

    /// <summary>
    /// Returns the same list that Create and Destroy modify, not a copy.
    /// </summary>
    public List<Flora> GetFlora()
    {
        return floras;
    }

    public bool TryGetFlorasById(FloraID floraTypeId, out List<Flora> res)
    {
        return floraDict.TryGetValue(floraTypeId, out res);
    }

    public int GetFloraCount()
    {
        return floras.Count;
    }
    #endregion // Flora

    #region NaturalResource
    /// <summary>
    /// If a disconnected top land neighbour already holds this resource, the tile is first set to
    /// that neighbour's upper height, using the first match only. It is then flattened to its low
    /// height and made impassable before the entity is created.
    /// </summary>
    public NaturalResource CreateNaturalResource(NaturalResourceID naturalResourceID, FloorTileLayer layer)
    {
        List<FloorTileLayer> neighbours = ReusableData.GetLayerList();
        layer.GetNonConnectedTopLandNeighbours(neighbours);
        foreach (FloorTileLayer neighbour in neighbours)
        {
            if (neighbour.HasOccupier(naturalResourceID))
            {
                layer.SetTileHeight(neighbour.avgUpperHeight);
                break;
            }
        }
        // The pooled neighbour list is returned to ReusableData before the layer is changed.
        ReusableData.Release(neighbours);

        layer.Flatten(layer.lowHeight);
        layer.SetIsPassable(false);

        NaturalResource naturalResource = CreateEntity<NaturalResource>((byte)naturalResourceID);
        naturalResource.OnCreation(layer);
        naturalResources.Add(naturalResource);
        return naturalResource;
    }

    public void DestroyNaturalResource(NaturalResource naturalResource)
    {
        naturalResources.Remove(naturalResource);
        OnEntityDestroyed(naturalResource);
    }
    #endregion // NaturalResource

    #region SideSculpt
    /// <summary>
    /// Returns false immediately when the layer cannot be sculpted or is not the player's. Other
    /// failures only clear isValid, and later checks run only while it is still true. Buildings,
    /// flags, natural resources, tracks and non-Custom_Field structures block sculpting. The road
    /// and path test is reached only when the tile has an occupier that passes the earlier type
    /// tests.
    /// </summary>
    public bool IsValidSideSculpt(Player player, FloorTileLayer currentFloorTileLayer, int sculptSideIndex)
    {
        bool isValid = true;
        if (!currentFloorTileLayer.CanSculpt())
            return false;
        if (currentFloorTileLayer.parentTile.owner != player)
            return false;
        if (currentFloorTileLayer.occupier != null)
        {
            if (currentFloorTileLayer.occupier.type == EntityInfo.Type.BUILDING)
                isValid = false;
            else if (currentFloorTileLayer.occupier.type == EntityInfo.Type.FLAG)
                isValid = false;
            else if (currentFloorTileLayer.occupier.type == EntityInfo.Type.NATURAL_RESOURCE)
                isValid = false;
            else if (currentFloorTileLayer.occupier.type == EntityInfo.Type.STRUCTURE && (currentFloorTileLayer.occupier as Structure).typeId.ToInfo().category != Structure.Category.Custom_Field)
                isValid = false;
            else if (currentFloorTileLayer.landRouteTypeId.IsRoad() || currentFloorTileLayer.landRouteTypeId.IsPath())
                isValid = false;
            else if (currentFloorTileLayer.occupier.type == EntityInfo.Type.TRACK)
                isValid = false;
        }

        // Check if adjacent tile is same height
        sculptingCorners.Clear();
        // Side indices 0 to 3 map to north, east, west and south. From the pairings, corners 0 and
        // 1 lie on the north edge, 2 and 3 on the south, 0 and 2 on the west, and 1 and 3 on the
        // east. Any other index leaves sideCoord at ZERO and sculptingCorners empty.
        FloorIntVector2 sideCoord = FloorIntVector2.ZERO;
        if (sculptSideIndex == 0)
        {
            sideCoord = FloorIntVector2.NORTH;
            sculptingCorners.Add(0);
            sculptingCorners.Add(1);
        }
        else if (sculptSideIndex == 1)
        {
            sideCoord = FloorIntVector2.EAST;
            sculptingCorners.Add(1);
            sculptingCorners.Add(3);
        }
        else if (sculptSideIndex == 2)
        {
            sideCoord = FloorIntVector2.WEST;
            sculptingCorners.Add(0);
            sculptingCorners.Add(2);
        }
        else if (sculptSideIndex == 3)
        {
            sideCoord = FloorIntVector2.SOUTH;
            sculptingCorners.Add(2);
            sculptingCorners.Add(3);
        }

#pragma warning disable // Incorrect NRE warnings in part of the code

        FloorTile sideTile = floorData.GetFloorTile(currentFloorTileLayer.coord + sideCoord);
        // When the side tile is missing, isValid is false, and the bridge-layer checks below are
        // skipped because they test isValid first.
        if (sideTile == null)
            isValid = false;
        if (isValid)
        {
            FloorTileLayer sideTileLayer = sideTile.GetLandLayer();
            if (sideTileLayer == null)
                isValid = false;
            else
            {
                // The side is rejected when it is already level with the neighbour: both corners
                // of the shared edge match. Example for north: current corners 0 and 1 both 4, and
                // side-tile corners 2 and 3 both 4, gives invalid.
                if (sculptSideIndex == 0)
                {
                    if (currentFloorTileLayer.upperHeightData[0] == sideTileLayer.upperHeightData[2] &&
                        currentFloorTileLayer.upperHeightData[1] == sideTileLayer.upperHeightData[3])
                        isValid = false;
                }
                else if (sculptSideIndex == 1)
                {
                    if (currentFloorTileLayer.upperHeightData[1] == sideTileLayer.upperHeightData[0] &&
                        currentFloorTileLayer.upperHeightData[3] == sideTileLayer.upperHeightData[2])
                        isValid = false;
                }
                else if (sculptSideIndex == 2)
                {
                    if (currentFloorTileLayer.upperHeightData[0] == sideTileLayer.upperHeightData[1] &&
                        currentFloorTileLayer.upperHeightData[2] == sideTileLayer.upperHeightData[3])
                        isValid = false;
                }
                else if (sculptSideIndex == 3)
                {
                    if (currentFloorTileLayer.upperHeightData[2] == sideTileLayer.upperHeightData[0] &&
                        currentFloorTileLayer.upperHeightData[3] == sideTileLayer.upperHeightData[1])
                        isValid = false;
                }

                // Road bridge layers beside the sculpted edge are also checked. If an end corner
                // of the edge equals the touching corner of such a bridge, sculpting is refused.
                // Example: sculpting north with a ROAD_BRIDGE to the east whose corner 0 equals
                // current corner 1 is invalid.
                if (isValid)
                {
                    List<FloorTileLayer> neighbours = ReusableData.GetLayerList();
                    currentFloorTileLayer.GetNeighbours(neighbours);
                    foreach (FloorTileLayer nl in neighbours)
                    {
                        FloorIntVector2 nlCoordDiff = nl.coord - currentFloorTileLayer.coord;
                        if (nl.type == FloorTileLayer.Type.ROAD_BRIDGE || nl.type == FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION)
                        {
                            if (sculptSideIndex == 0)
                            {
                                if (nlCoordDiff == FloorIntVector2.EAST)
                                {
                                    if (currentFloorTileLayer.upperHeightData[1] == nl.upperHeightData[0])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                                else if (nlCoordDiff == FloorIntVector2.WEST)
                                {
                                    if (currentFloorTileLayer.upperHeightData[0] == nl.upperHeightData[1])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                            else if (sculptSideIndex == 1)
                            {
                                if (nlCoordDiff == FloorIntVector2.NORTH)
                                {
                                    if (currentFloorTileLayer.upperHeightData[1] == nl.upperHeightData[3])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                                else if (nlCoordDiff == FloorIntVector2.SOUTH)
                                {
                                    if (currentFloorTileLayer.upperHeightData[3] == nl.upperHeightData[1])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                            else if (sculptSideIndex == 2)
                            {
                                if (nlCoordDiff == FloorIntVector2.NORTH)
                                {
                                    if (currentFloorTileLayer.upperHeightData[0] == nl.upperHeightData[2])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                                else if (nlCoordDiff == FloorIntVector2.SOUTH)
                                {
                                    if (currentFloorTileLayer.upperHeightData[2] == nl.upperHeightData[0])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                            else if (sculptSideIndex == 3)
                            {
                                if (nlCoordDiff == FloorIntVector2.EAST)
                                {
                                    if (currentFloorTileLayer.upperHeightData[3] == nl.upperHeightData[2])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                                else if (nlCoordDiff == FloorIntVector2.WEST)
                                {
                                    if (currentFloorTileLayer.upperHeightData[2] == nl.upperHeightData[3])
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // The pooled list is released only on this path, the only one that takes it.
                    ReusableData.Release(neighbours);
                }
            }
        }
        // The same level-edge rule is applied to a road bridge layer on the side tile itself, not
        // only to its land layer.
        if (isValid && sideTile.TryGetLayer(FloorTileLayer.Type.ROAD_BRIDGE, out FloorTileLayer bridgeLayer))
        {
            if (sculptSideIndex == 0)
            {
                if (currentFloorTileLayer.upperHeightData[0] == bridgeLayer.upperHeightData[2] &&
                    currentFloorTileLayer.upperHeightData[1] == bridgeLayer.upperHeightData[3])
                    isValid = false;
            }
            else if (sculptSideIndex == 1)
            {
                if (currentFloorTileLayer.upperHeightData[1] == bridgeLayer.upperHeightData[0] &&
                    currentFloorTileLayer.upperHeightData[3] == bridgeLayer.upperHeightData[2])
                    isValid = false;
            }
            else if (sculptSideIndex == 2)
            {
                if (currentFloorTileLayer.upperHeightData[0] == bridgeLayer.upperHeightData[1] &&
                    currentFloorTileLayer.upperHeightData[2] == bridgeLayer.upperHeightData[3])
                    isValid = false;
            }
            else if (sculptSideIndex == 3)
            {
                if (currentFloorTileLayer.upperHeightData[2] == bridgeLayer.upperHeightData[0] &&
                    currentFloorTileLayer.upperHeightData[3] == bridgeLayer.upperHeightData[1])
                    isValid = false;
            }
        }
        // Repeats the level-edge rule for a road bridge under construction on the side tile.
        if (isValid && sideTile.TryGetLayer(FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION, out FloorTileLayer bridgeConLayer))
        {
            if (sculptSideIndex == 0)
            {
                if (currentFloorTileLayer.upperHeightData[0] == bridgeConLayer.upperHeightData[2] &&
                    currentFloorTileLayer.upperHeightData[1] == bridgeConLayer.upperHeightData[3])
                    isValid = false;
            }
            else if (sculptSideIndex == 1)
            {
                if (currentFloorTileLayer.upperHeightData[1] == bridgeConLayer.upperHeightData[0] &&
                    currentFloorTileLayer.upperHeightData[3] == bridgeConLayer.upperHeightData[2])
                    isValid = false;
            }
            else if (sculptSideIndex == 2)
            {
                if (currentFloorTileLayer.upperHeightData[0] == bridgeConLayer.upperHeightData[1] &&
                    currentFloorTileLayer.upperHeightData[2] == bridgeConLayer.upperHeightData[3])
                    isValid = false;
            }
            else if (sculptSideIndex == 3)
            {
                if (currentFloorTileLayer.upperHeightData[2] == bridgeConLayer.upperHeightData[0] &&
                    currentFloorTileLayer.upperHeightData[3] == bridgeConLayer.upperHeightData[1])
                    isValid = false;
            }
        }

#pragma warning restore // Incorrect NRE warnings in part of the code

        return isValid;
    }
    #endregion // SideSculpt

    #region Ice
    /// <summary>
    /// Registers the ice in ices after OnCreation.
    /// </summary>
    public Ice CreateIce(IceID iceTypeId, FloorTileLayer layer)
    {
        Ice ice = CreateEntity<Ice>((byte)iceTypeId);
        ice.OnCreation(layer);
        ices.Add(ice);
        return ice;
    }

    public void DestroyIce(Ice ice)
    {
        ices.Remove(ice);
        OnEntityDestroyed(ice);
    }
    #endregion

    #region Projectile
    /// <summary>
    /// The projectile records its owning building, the isFirst flag and its damage before being
    /// registered in projectiles.
    /// </summary>
    public Projectile CreateProjectile(ProjectileID projectileId, Building ownerBuilding, bool isFirst, int damage)
    {
        Projectile projectile = CreateEntity<Projectile>((byte)projectileId);
        projectile.OnCreation(ownerBuilding, isFirst, damage);

        projectiles.Add(projectile);
        return projectile;
    }

    public void DestroyProjectile(Projectile projectile)
    {
        projectiles.Remove(projectile);
        OnEntityDestroyed(projectile);
    }
    #endregion // Projectile

    #region UtilityPosition
    /// <summary>
    /// Passes the shared ReusableData.tempValidityResult to the overload that takes a
    /// ValidityResult, so the caller only gets the bool. That shared result is overwritten by other
    /// users.
    /// </summary>
    public bool IsValidUtilityPosition(UtilityID utilityTypeId, FloorTileLayer mainFloorTileLayer, FloorIntVector2 rotation)
    {
        return IsValidUtilityPosition(utilityTypeId, mainFloorTileLayer, rotation, ref ReusableData.tempValidityResult);
    }
    #endregion
}
