/*
 * Builds and removes land routes (roads and paths) on floor tile layers, and keeps the game's
 * tick-keyed schedules for unit demands, item demands, item category demands, building active
 * needs and entity and player actions. CreateRoad and CreatePath both clear drawn previews and
 * adjust heights. They then record per-layer neighbour directions and refresh each touched layer
 * and its neighbours, before rechecking the player's transport connections and demands. A
 * multi-layer CreateRoad also files a carrier demand through DemandUnit, which schedules it one
 * tick ahead via MarkUnitDemand; DestroyLandRoute removes those demands again. The Mark/Remove
 * pairs share one pattern: a dictionary from tick to a list created on first use, with the tick
 * stored on the demand so removal can find its bucket. VerifyScenarioEditorMap gathers editor
 * errors into a list and reports the map as playable only when that list is empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;




public partial class Game {

    /// <summary>
    /// Lays a road over the given layers in order. It returns false without building if any layer
    /// is below water, height adjustment fails, a lone layer is a bridge, or, with several layers,
    /// any tile is not owned by player. One layer becomes a flag, plus a one-layer route only when
    /// it carries no road yet. Several layers get flags at both ends where missing, a route linking
    /// them, and a carrier demand. isDummy switches entity creation from CreateEntity to
    /// CreateDummyEntity.
    /// </summary>
    public bool CreateRoad(LandRouteID routeTypeId, List<FloorTileLayer> floorTileLayers, Player player, bool isDummy = false) {
        LandRoute landRoute = null;
        int floorTileLayersCount = floorTileLayers.Count;
        // Every layer must be above water, and drawn previews are removed as the loop goes, before
        // heights are adjusted.
        for (int i = 0; i < floorTileLayersCount; i++) {
            FloorTileLayer floorTileLayer = floorTileLayers[i];
            if (floorTileLayer.IsBelowWater()) {
                return false;
            }
            floorTileLayer.RemoveDrawingLandRoute();
        }
        if (AutoAdjustLayersForLandRoute(player, floorTileLayers) == false) {
            return false;
        }

        // Shared scratch list of the flags made by this call; after the branch, each one gets its
        // building transport connections rechecked, so it is cleared first to drop flags from an
        // earlier call.
        ReusableData.tempCreatedFlags.Clear();

        List<FloorTileLayer> affectedLayers = new List<FloorTileLayer>();

        if (floorTileLayersCount == 1) {
            FloorTileLayer singleLayer = floorTileLayers[0];
            if (singleLayer.type == FloorTileLayer.Type.BRIDGE) {
                return false;
            } else if (singleLayer.roads.Count > 0) {
                ReusableData.tempCreatedFlags.Add(CreateFlag(singleLayer, player, isDummy));
                hasSplitPath = true;
            } else {
                ReusableData.tempCreatedFlags.Add(CreateFlag(singleLayer, player, isDummy));
                if (isDummy) {
                    landRoute = CreateDummyEntity<LandRoute>((byte)routeTypeId);
                } else {
                    landRoute = CreateEntity<LandRoute>((byte)routeTypeId);
                }
                for (int i = 0; i < floorTileLayersCount; i++) {
                    FloorTileLayer floorTileLayer = floorTileLayers[i];
                    floorTileLayer.AddRoad(landRoute);
                    landRoute.layers.Add(floorTileLayer);
                    affectedLayers.Add(floorTileLayer);
                }
                // Ice layers copy their computed neighbour status onto the tile's land layer and
                // redraw its floor, so the land layer is drawn with the same road connections.
                foreach (FloorTileLayer af in affectedLayers) {
                    af.RefreshLandRoute(null, false);

                    if (af.type == FloorTileLayer.Type.ICE) {
                        FloorTileLayer landLayer = af.parentTile.landLayer;
                        Debug.Log("------ layer[" + af.coord.ToString() + "].landRouteNeighbourStatus:" + af.landRouteNeighbourStatus.ToString());
                        if (landLayer != null) {
                            landLayer.landRouteNeighbourStatus = af.landRouteNeighbourStatus;
                            Debug.Log("               landLayer.landRouteNeighbourStatus:" + landLayer.landRouteNeighbourStatus.ToString());
                            landLayer.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, false);
                        }

                    }
                }
                landRoute.OnCreation(player);
                landRoutes.Add(landRoute);
            }
        } else if (floorTileLayersCount > 1) {

            // This ownership check runs before any flag or route is created, so a refusal here
            // creates no entity.
            FloorTileLayer firstFloorTileLayer = floorTileLayers[0];
            foreach (FloorTileLayer floorTileLayer in floorTileLayers) {
                if (floorTileLayer.parentTile.owner != player) {
                    Debug.LogError("--- Could not place tiles at: " + floorTileLayer.coord.ToString() + ", owner was: " + floorTileLayer.parentTile.owner + " player is: " + (player == null ? null : player.ToString()));
                    return false;
                }
            }
            // Endpoints keep an existing flag; only missing ones are created and recorded in the
            // scratch list for the recheck after the branch.
            if (firstFloorTileLayer.flag == null) {
                ReusableData.tempCreatedFlags.Add(CreateFlag(firstFloorTileLayer, player, isDummy));
            }
            FloorTileLayer lastFloorTileLayer = floorTileLayers[floorTileLayers.Count - 1];
            if (lastFloorTileLayer.flag == null) {
                ReusableData.tempCreatedFlags.Add(CreateFlag(lastFloorTileLayer, player, isDummy));
            }

            if (isDummy) {
                landRoute = CreateDummyEntity<LandRoute>((byte)routeTypeId);
            } else {
                landRoute = CreateEntity<LandRoute>((byte)routeTypeId);
            }

            // Each layer records the offsets to its previous and next layer in pathDirectionHash,
            // created on first need with the ID comparer. Example: for layers at (0,0), (1,0),
            // (1,1), the middle layer stores (-1,0) and (0,1), and each end stores one offset. The
            // set is only added to, so a layer already in another route keeps its earlier
            // directions.
            for (int i = 0; i < floorTileLayersCount; i++) {
                FloorTileLayer floorTileLayer = floorTileLayers[i];
                floorTileLayer.AddRoad(landRoute);
                if (i > 0) {
                    var pathDirectionHash = floorTileLayer.pathDirectionHash;
                    if (pathDirectionHash == null) {
                        floorTileLayer.pathDirectionHash = pathDirectionHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
                    }
                    pathDirectionHash.Add(floorTileLayers[i - 1].coord - floorTileLayer.coord);
                }
                if (i < floorTileLayersCount - 1) {
                    var pathDirectionHash = floorTileLayer.pathDirectionHash;
                    if (pathDirectionHash == null) {
                        floorTileLayer.pathDirectionHash = pathDirectionHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
                    }
                    pathDirectionHash.Add(floorTileLayers[i + 1].coord - floorTileLayer.coord);
                }
                landRoute.AddLayer(floorTileLayer);
                affectedLayers.Add(floorTileLayer);
            }
                // Refreshing starts only after every layer has joined the route, so each layer
                // sees its neighbours' recorded directions. Each layer's neighbours are refreshed
                // too, using the shared tempLayers list, which is cleared before every fill.
                for (int i = 0, iLen = affectedLayers.Count; i < iLen; i++) {
                    FloorTileLayer tempLayer = affectedLayers[i];
                    tempLayer.RefreshLandRoute(null, false);
                    if (tempLayer.type == FloorTileLayer.Type.ICE) {
                        FloorTileLayer landLayer = tempLayer.parentTile.landLayer;
                        Debug.Log("------ tempLayer[" + tempLayer.coord.ToString() + "].landRouteNeighbourStatus:" + tempLayer.landRouteNeighbourStatus.ToString());
                        if (landLayer != null) {
                            // Multi-layer ice also copies the route type and rotation onto the
                            // land layer, not only the neighbour status.
                            landLayer.landRouteTypeId = tempLayer.landRouteTypeId;
                            landLayer.landRouteNeighbourStatus = tempLayer.landRouteNeighbourStatus;
                            landLayer.landRouteNeighbourRotation = tempLayer.landRouteNeighbourRotation;
                            Debug.Log("               landLayer.landRouteNeighbourStatus:" + landLayer.landRouteNeighbourStatus.ToString());
                            landLayer.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, false);
                        }
                    }
                    tempLayers.Clear();
                    tempLayer.GetNeighbours(tempLayers);
                    for (int j = tempLayers.Count; j-- > 0;) {
                        tempLayers[j].RefreshLandRoute(null, false);
                    }
                }
                landRoute.OnCreation(player);
                // Connections are rechecked from the last route layer here; the newly created
                // flags get their own recheck after the branch.
                if (affectedLayers.Count > 0) {
                    player.RecheckBuildingTransportConnectionsFromLayer(affectedLayers[affectedLayers.Count - 1]);
                }
                // Flags are bound after OnCreation; each end flag is either the one that already
                // existed or the one just created above.
                landRoute.SetFlags(firstFloorTileLayer.flag, lastFloorTileLayer.flag);
                landRoutes.Add(landRoute);

                // One carrier is demanded for the new route, with -1 as workerBuildingUnitId;
                // DestroyLandRoute later removes demands sourced by this route.
                DemandUnit(UnitID.CARRIER, landRoute, player, -1);
        }
        // Runs for both branches, including a lone flag that made no route.
        foreach (Flag flag in ReusableData.tempCreatedFlags) {
            player.RecheckBuildingTransportConnectionsFromLayer(flag.layer);
        }
        player.RecheckAllItemDemands();
        // Only when a route was made: both end flags refresh their item routes, and each route
        // layer reserves unit height leeway and is checked for priority clearance.
        if (landRoute != null) {
            if (landRoute.flag1 != null) {
                landRoute.flag1.RefreshAllItemRoutes();
            }
            if (landRoute.flag2 != null) {
                landRoute.flag2.RefreshAllItemRoutes();
            }
            foreach (FloorTileLayer tempLayer in landRoute.layers) {
                tempLayer.SetHeightOccupation(FloorData.unitHeightLeewayNeeded);
                player.CheckPriorityLayerClearance(tempLayer);
            }
        }

        return true;
    }

    /// <summary>
    /// Removes a route. It drops every unit demand the route sourced and unregisters it from
    /// landRoutes and the entity system. It optionally reassigns transport for buildings at its end
    /// flags, detaches its unit and rechecks priority clearance on its layers. It returns true in
    /// every case.
    /// </summary>
    public bool DestroyLandRoute(LandRoute landRoute, bool isDestroyUnit, bool isDestroyRoadDirectly = false) {
        Player player = landRoute.ownerData.owner;

        // Iterating from the end keeps indices valid if removals shrink the owner's list; passing
        // true also pulls each demand out of its tick bucket.
        for (int i = landRoute.ownerData.owner.unitDemands.Count; i-- > 0;) {
            UnitDemand unitDemand = landRoute.ownerData.owner.unitDemands[i];
            if (unitDemand.sourcingEntity == landRoute) {
                RemoveUnitDemand(unitDemand, true);
            }
        }

        // Buildings on both flags are gathered before the route is destroyed, into a shared
        // scratch set so a building attached to both flags appears once.
        HashSet<Building> affectedBuildings = ReusableData.tempBuildingHash0;
        affectedBuildings.Clear();
        if (landRoute.flag1 != null) {
            foreach (Building building in landRoute.flag1.ownerBuildings) {
                affectedBuildings.Add(building);
            }
        }
        if (landRoute.flag2 != null) {
            foreach (Building building in landRoute.flag2.ownerBuildings) {
                affectedBuildings.Add(building);
            }
        }
        landRoutes.Remove(landRoute);
        OnEntityDestroyed(landRoute);
        // Transport reassignment happens only when isDestroyRoadDirectly is set, and after the
        // route has left landRoutes.
        if (isDestroyRoadDirectly) {
            foreach (Building building in affectedBuildings) {
                building.ReassignTransportConnections();
            }
        }
        // The route's unit loses its source demand and route link; it is recycled only when
        // isDestroyUnit is true.
        if (landRoute.unit != null) {
            landRoute.unit.UnsetSourceDemand();
            landRoute.unit.UnsetLandRoute();
            if (isDestroyUnit) {
                landRoute.unit.RecycleToPrinter(true);
            }
        }
        foreach (FloorTileLayer affectedLayer in landRoute.layers) {
            player.CheckPriorityLayerClearance(affectedLayer);
        }
        return true;
    }
    /// <summary>
    /// Writes a path of pathTypeId into the layers. Unlike CreateRoad, it creates no entity, flag
    /// or carrier demand. Ownership is enforced only under PlayerOwned. It returns false if a layer
    /// fails that check or height adjustment fails; otherwise it returns true.
    /// </summary>
    public bool CreatePath(LandRouteID pathTypeId, List<FloorTileLayer> layers, Player player, TerritoryOwnershipRequirementType territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwned, bool shouldAutoAdjustHeights = true) {
        int layersCount = layers.Count;
        for (int i = 0; i < layersCount; i++) {
            FloorTileLayer floorTileLayer = layers[i];
            // A non-owned layer stops the loop, so previews on earlier layers are already removed
            // when false is returned.
            if (territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwned && floorTileLayer.parentTile.owner != player) {
                return false;
            }
            floorTileLayer.RemoveDrawingLandRoute();
        }
        // With shouldAutoAdjustHeights false, the adjustment and its failure case are skipped
        // altogether.
        if (shouldAutoAdjustHeights && AutoAdjustLayersForLandRoute(player, layers) == false) {
            return false;
        }
        for (int i = 0; i < layersCount; i++) {
            FloorTileLayer floorTileLayer = layers[i];
            // Only empty layers or layers already holding a path take the new path type; a layer
            // with any other route type keeps its id, but can still get directions below.
            if (floorTileLayer.landRouteTypeId == LandRouteID._None || floorTileLayer.landRouteTypeId.IsPath()) {
                floorTileLayer.SetLandRoute(pathTypeId, FloorTileLayer.LandRouteSetType.ADD_PATH);
            }
            // Directions are recorded only on free layers or ones occupied by a flag or a track; a
            // layer with another occupier gets no directions, while its neighbours still record an
            // offset toward it.
            if (floorTileLayer.IsOccupied() == false || floorTileLayer.occupier.type == EntityInfo.Type.FLAG || floorTileLayer.occupier.type == EntityInfo.Type.TRACK) {
                if (i > 0) {
                    var pathDirectionHash = floorTileLayer.pathDirectionHash;
                    if (pathDirectionHash == null) {
                        floorTileLayer.pathDirectionHash = pathDirectionHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
                    }
                    pathDirectionHash.Add(layers[i - 1].coord - floorTileLayer.coord);
                }
                if (i < layersCount - 1) {
                    var pathDirectionHash = floorTileLayer.pathDirectionHash;
                    if (pathDirectionHash == null) {
                        floorTileLayer.pathDirectionHash = pathDirectionHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
                    }
                    pathDirectionHash.Add(layers[i + 1].coord - floorTileLayer.coord);
                }
            }
        }
        // Refreshing runs after all writes, so layer and neighbour shapes are computed from the
        // finished path.
        for (int i = 0; i < layersCount; i++) {
            FloorTileLayer floorTileLayer = layers[i];
            floorTileLayer.RefreshLandRoute(null, false);
            tempLayers.Clear();
            floorTileLayer.GetNeighbours(tempLayers);
            for (int j = tempLayers.Count; j-- > 0;) {
                tempLayers[j].RefreshLandRoute(null, false);
            }
        }
        foreach (FloorTileLayer tempLayer in layers) {
            tempLayer.SetHeightOccupation(FloorData.unitHeightLeewayNeeded);
            player.CheckPriorityLayerClearance(tempLayer);
        }
        // layers must not be empty when this line is reached, since index -1 would throw;
        // connections are rechecked from the last layer only.
        player.RecheckBuildingTransportConnectionsFromLayer(layers[layers.Count - 1]);
        player.RecheckAllItemDemands();
        player.RecheckRoadImprovers();
        return true;
    }




    /// <summary>
    /// Files a demand for a unit of unitTypeId sourced by entity; a null entity does nothing. The
    /// demand is stored on the player and also on the building when entity is a building. It is
    /// then scheduled via MarkUnitDemand for gameTick + 1, so it is first checked on the next tick.
    /// </summary>
    public void DemandUnit(UnitID unitTypeId, Entity entity, Player player, int workerBuildingUnitId) {
        if (entity == null) {
            return;
        }
        UnitDemand unitDemand = new UnitDemand() {
            unitTypeId = unitTypeId,
            sourcingEntity = entity,
            player = player,
            buildingUnitId = workerBuildingUnitId,
        };
        player.AddUnitDemand(unitDemand);
        if (entity.type == EntityInfo.Type.BUILDING) {
            (entity as Building).AddUnitDemand(unitDemand);
        }
        MarkUnitDemand(unitDemand, gameTick + 1);

    }

    /// <summary>
    /// The tick is stored on the demand before filing, so RemoveUnitDemand can find the bucket from
    /// checkTick. The first demand for a tick creates a new list, and later ones append; unlike the
    /// item variants, this list is newly allocated rather than taken from ReusableData.
    /// </summary>
    public void MarkUnitDemand(UnitDemand unitDemand, int tick) {
        unitDemand.checkTick = tick;
        List<UnitDemand> demands;
        if (!unitDemandTimestamps.TryGetValue(unitDemand.checkTick, out demands)) {
            unitDemandTimestamps.Add(unitDemand.checkTick, new List<UnitDemand> { unitDemand });
            return;
        }
        demands.Add(unitDemand);
    }
    /// <summary>
    /// Unhooks a demand from its building and player. The tick bucket is touched only when
    /// isRemoveTimestamp is true; otherwise the demand stays filed under checkTick. An emptied
    /// bucket stays in the dictionary.
    /// </summary>
    public void RemoveUnitDemand(UnitDemand demand, bool isRemoveTimestamp = false) {
        if (demand.sourcingEntity.type == EntityInfo.Type.BUILDING) {
            (demand.sourcingEntity as Building).RemoveUnitDemand(demand);
        }
        if (isRemoveTimestamp && unitDemandTimestamps.TryGetValue(demand.checkTick, out var unitDemands)) {
            unitDemands.Remove(demand);
        }
        demand.player.RemoveUnitDemand(demand);
    }
    /// <summary>
    /// Same tick-bucket scheme for item demands, with pooled lists from ReusableData. Only
    /// checkTick is overwritten here, which is why UpdateItemDemand removes the demand from its old
    /// bucket first.
    /// </summary>
    public void MarkItemDemand(ItemDemand itemDemand, int tick) {
        itemDemand.checkTick = tick;
        if (!itemDemandTimestampDict.TryGetValue(itemDemand.checkTick, out var itemDemands)) {
            itemDemands = ReusableData.GetItemDemandList();
            itemDemandTimestampDict.Add(itemDemand.checkTick, itemDemands);
        }
        itemDemands.Add(itemDemand);
    }
    /// <summary>
    /// Reschedules a demand by removing it from the bucket named by its current checkTick, then
    /// filing it at tick. The default -1 means the next tick; for example, at gameTick 500 it is
    /// filed under 501.
    /// </summary>
    public void UpdateItemDemand(ItemDemand itemDemand, int tick = -1) {
        RemoveItemDemand(itemDemand);
        if (tick == -1) {
            tick = gameTick + 1;
        }
        MarkItemDemand(itemDemand, tick);
    }
    /// <summary>
    /// Looks only in the bucket at checkTick, so the demand must still carry the tick it was marked
    /// with; a missing bucket or demand is ignored.
    /// </summary>
    public void RemoveItemDemand(ItemDemand demand) {
        if (itemDemandTimestampDict.TryGetValue(demand.checkTick, out var itemDemands)) {
            itemDemands.Remove(demand);
        }
    }

    /// <summary>
    /// Category demands use the same scheme with their own dictionary and pooled lists; timeStamp
    /// is a tick value.
    /// </summary>
    public void MarkItemCategoryDemand(ItemCategoryDemand itemCategoryDemand, int timeStamp) {
        itemCategoryDemand.checkTick = timeStamp;
        if (!itemCategoryDemandTimestamps.TryGetValue(itemCategoryDemand.checkTick, out var itemCategoryDemands)) {
            itemCategoryDemands = ReusableData.GetItemCategoryDemandList();
            itemCategoryDemandTimestamps.Add(itemCategoryDemand.checkTick, itemCategoryDemands);
        }
        itemCategoryDemands.Add(itemCategoryDemand);
    }
    public void RemoveItemCategoryDemand(ItemCategoryDemand demand) {
        if (itemCategoryDemandTimestamps.TryGetValue(demand.checkTick, out var itemCategoryDemands)) {
            itemCategoryDemands.Remove(demand);
        }
    }

    /// <summary>
    /// Returns true only when sourcing covers the whole amount. Storage-sourced demands need a
    /// non-null import building set on the sourcing building, and every demand needs room at that
    /// building; otherwise no sourcing is tried. Success is judged by amount reaching 0 after
    /// SourceItems, so a partly met demand returns false.
    /// </summary>
    public bool TrySourceItem(ItemDemand itemDemand) {
        if (itemDemand.sourceType == ItemDemandBase.SourceType.Storage) {
            if (itemDemand.sourcingBuilding.temporaryStorageData.importBuildingHash == null) {
                return false;
            }
        }
        if (!itemDemand.HasRoomAtSourcingBuilding()) {
            return false;
        }
        RoutePathfinder.SourceItems(itemDemand);
        return itemDemand.amount == 0;
    }


    /// <summary>
    /// Requires room in the sourcing building's incoming storage; as with item demands, true means
    /// the amount reached 0.
    /// </summary>
    public bool TrySourceCategoryItem(ItemCategoryDemand itemCategoryDemand) {
        if (!itemCategoryDemand.sourcingBuilding.incomingStorageData.HasRoom()) {
            return false;
        }
        RoutePathfinder.SourceCategoryItems(itemCategoryDemand);
        return itemCategoryDemand.amount == 0;
    }
    /// <summary>
    /// Building active needs are filed per tick, with a newly allocated list on first use for that
    /// tick.
    /// </summary>
    public void MarkBuildingActiveNeedTimestamp(BuildingActiveNeedTimestamp buildingActiveNeedTimestamp, int tick) {
        if (buildingActiveNeedsTimestamps.TryGetValue(tick, out var needTimestamps)) {
            needTimestamps.Add(buildingActiveNeedTimestamp);
            return;
        }
        buildingActiveNeedsTimestamps.Add(tick, new List<BuildingActiveNeedTimestamp> { buildingActiveNeedTimestamp });
    }
    /// <summary>
    /// Removes every entry for building at that tick, then deletes the bucket once it is empty; the
    /// demand removers above leave empty lists in place instead.
    /// </summary>
    public void RemoveBuildingActiveNeedTimestamp(Building building, int tick) {
        if (buildingActiveNeedsTimestamps.TryGetValue(tick, out var needTimestamps)) {
            needTimestamps.RemoveAll(_timestamp => _timestamp.building == building);
            if (needTimestamps.Count == 0) {
                buildingActiveNeedsTimestamps.Remove(tick);
            }
        }
    }



    /// <summary>
    /// Heights are confirmed before the entrance recheck, so the recheck sees the layer's new
    /// corner heights.
    /// </summary>
    public void SculptFloorTileLayer(FloorTileLayerHeightRef floorTileLayerHeightRef) {
        FloorTileLayer floorTileLayer = floorTileLayerHeightRef.layerRef.GetLayer();
        floorTileLayer.ConfirmUpperHeights(floorTileLayerHeightRef.cornerHeights, true);
        floorTileLayer.RecheckForSecondaryBuildingEntrances();
    }


    /// <summary>
    /// Schedules action for entity at tick using pooled timestamp objects and lists. A tick equal
    /// to gameTick is logged as an error but still filed. Repeated marks for the same entity, tick
    /// and action are all kept.
    /// </summary>
    public void MarkNextTimestamp(Entity entity, int tick, int action) {
        if (tick == gameTick) {
            Debug.LogError("Noooooooooooooo, this shouldn't happen! [" + tick + "], entity:" + entity + ", action:" + action);
        }
        EntityActionTimestamp entityActionTimestamp = ReusableData.GetEntityActionTimestamp();
        entityActionTimestamp.entity = entity;
        entityActionTimestamp.action = action;
        if (!entityActionTimestampDict.TryGetValue(tick, out var entityActionTimestamps)) {
            entityActionTimestamps = ReusableData.GetEntityActionTimestampList();
            entityActionTimestampDict[tick] = entityActionTimestamps;
        }
        entityActionTimestamps.Add(entityActionTimestamp);
    }
    /// <summary>
    /// Removes every matching entity and action at that tick and returns each to the pool via
    /// Release; iterating backwards keeps indices valid while removing.
    /// </summary>
    public void RemoveNextTimestamp(Entity entity, int tick, int action) {
        if (entityActionTimestampDict.TryGetValue(tick, out var timestamps)) {
            for (int i = timestamps.Count; i-- > 0;) {
                EntityActionTimestamp entityActionTimestamp = timestamps[i];
                if (entityActionTimestamp.entity == entity && entityActionTimestamp.action == action) {
                    timestamps.RemoveAt(i);
                    entityActionTimestamp.Release();
                }
            }
        }

    }
    /// <summary>
    /// Player.noone is never scheduled; otherwise this is the same pooled scheme as entity
    /// timestamps.
    /// </summary>
    public void MarkNextPlayerTimestamp(Player player, int tick, int action) {
        if (player == Player.noone) {
            return;
        }
        PlayerActionTimestamp playerActionTimestamp = ReusableData.GetPlayerActionTimestamp();
        playerActionTimestamp.player = player;
        playerActionTimestamp.action = action;
        if (!playerActionTimestampDict.TryGetValue(tick, out var playerActionTimestamps)) {
            playerActionTimestamps = ReusableData.GetPlayerActionTimestampList();
            playerActionTimestampDict[tick] = playerActionTimestamps;
        }
        playerActionTimestamps.Add(playerActionTimestamp);
    }
    /// <summary>
    /// Scans every tick bucket, past ones included, and returns true on the first entry for this
    /// player and action.
    /// </summary>
    public bool HasNextPlayerTimestamp(Player player, int action) {
        foreach (KeyValuePair<int, List<PlayerActionTimestamp>> pair in playerActionTimestampDict) {
            foreach (PlayerActionTimestamp actionTimestamp in pair.Value) {
                if (actionTimestamp.player == player && actionTimestamp.action == action) {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Drops pending entries for this player and action in future ticks only, then schedules one at
    /// tick, so a single future entry remains when tick is ahead of gameTick.
    /// </summary>
    public void ReplaceNextPlayerTimestamp(Player player, int tick, int action) {
        RemoveNextPlayerTimestamp(player, action);
        MarkNextPlayerTimestamp(player, tick, action);
    }
    /// <summary>
    /// Exact-tick removal that releases each matching entry back to the pool.
    /// </summary>
    public void RemoveNextPlayerTimestamp(Player player, int tick, int action) {
        if (playerActionTimestampDict.TryGetValue(tick, out var timestamps)) {
            for (int i = timestamps.Count; i-- > 0;) {
                PlayerActionTimestamp playerActionTimestamp = timestamps[i];
                if (playerActionTimestamp.player == player && playerActionTimestamp.action == action) {
                    timestamps.RemoveAt(i);
                    playerActionTimestamp.Release();
                }
            }
        }
    }
    /// <summary>
    /// Only buckets keyed above gameTick are searched, so entries at the current or a past tick are
    /// left in place.
    /// </summary>
    public void RemoveNextPlayerTimestamp(Player player, int action) {
        foreach (KeyValuePair<int, List<PlayerActionTimestamp>> pair in playerActionTimestampDict) {
            if (pair.Key > gameTick) {
                for (int i = pair.Value.Count; i-- > 0;) {
                    if (pair.Value[i].player == player && pair.Value[i].action == action) {
                        pair.Value[i].Release();
                        pair.Value.RemoveAt(i);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Stores the verification result as the scenario's playable flag; the error list itself is
    /// saved on the scenario by VerifyScenarioEditorMap.
    /// </summary>
    public void RefreshScenarioEditorMapVerification() {
        bool success = VerifyScenarioEditorMap();
        editorCurrentScenarioGame.isVerifiedPlayable = success;
    }
    /// <summary>
    /// Collects every problem with the edited scenario rather than stopping at the first one. It
    /// stores the list on editorCurrentScenarioGame.tempVerificationErrors and returns true only
    /// when the list is empty. Checks cover start positions, player counts, title, thumbnail,
    /// victory conditions and their map prerequisites, and mountain mine reachability; each mine
    /// also gets its invalid marker set.
    /// </summary>
    public bool VerifyScenarioEditorMap() {
        List<ScenarioGameVerificationError> verificationErrors = new List<ScenarioGameVerificationError>();
        int numPlayersThatCanActuallyHumanPlay = 0;

        // Each player in a team needs a start layer or a start marker. A marker must pass both the
        // utility placement check and a level 1 Colony_Ship placement check with any territory.
        // Every team player counts as playable, whether or not isPlayer is set.
        foreach (ScenarioTeam team in editorCurrentScenarioGame.scenarioData.teams) {
            foreach (ScenarioPlayer scenarioPlayer in team.players) {
                ScenarioPlayerStartMarker startMarker = scenarioPlayer.GetStartMarker();
                if (scenarioPlayer.hqStartingLayerRef == null && startMarker == null) {
                    verificationErrors.Add(new ScenarioGameVerificationError {
                        type = ScenarioGameVerificationError.Type.Unset_Starting_Player_Position,
                        scenarioPlayer = scenarioPlayer
                    });
                } else if (startMarker != null && (IsValidUtilityPosition(UtilityID.Scenario_Player_Start_Marker, startMarker.occupierData.mainBaseLayer, startMarker.occupierData.rotation) == false || IsValidBuildingPosition(Player.mapEditor, startMarker.occupierData.mainBaseLayer, BuildingID.Colony_Ship, Age.LEVEL_1, startMarker.occupierData.rotation, false, 0, TerritoryOwnershipRequirementType.Any, false, ref ReusableData.tempValidityResult) == false)) {
                    verificationErrors.Add(new ScenarioGameVerificationError {
                        type = ScenarioGameVerificationError.Type.Invalid_Starting_Player_Position,
                        scenarioPlayer = scenarioPlayer
                    });
                }
                numPlayersThatCanActuallyHumanPlay++;

            }
        }
        // Players outside teams count as playable only when isPlayer is true, then get the same
        // start position checks.
        foreach (ScenarioPlayer scenarioPlayer in editorCurrentScenarioGame.scenarioData.players) {
            if (scenarioPlayer.isPlayer) {
                numPlayersThatCanActuallyHumanPlay++;
            }
            ScenarioPlayerStartMarker startMarker = scenarioPlayer.GetStartMarker();
            if (scenarioPlayer.hqStartingLayerRef == null && startMarker == null) {
                verificationErrors.Add(new ScenarioGameVerificationError {
                    type = ScenarioGameVerificationError.Type.Unset_Starting_Player_Position,
                    scenarioPlayer = scenarioPlayer
                });
            } else if (startMarker != null && (IsValidUtilityPosition(UtilityID.Scenario_Player_Start_Marker, startMarker.occupierData.mainBaseLayer, startMarker.occupierData.rotation) == false || IsValidBuildingPosition(Player.mapEditor, startMarker.occupierData.mainBaseLayer, BuildingID.Colony_Ship, Age.LEVEL_1, startMarker.occupierData.rotation, false, 0, TerritoryOwnershipRequirementType.Any, false, ref ReusableData.tempValidityResult) == false)) {
                verificationErrors.Add(new ScenarioGameVerificationError {
                    type = ScenarioGameVerificationError.Type.Invalid_Starting_Player_Position,
                    scenarioPlayer = scenarioPlayer
                });
            }
        }
        // Example: a multiplayer scenario with one counted player gets one No_Playable_Players
        // error; with zero players it gets two, one from each check.
        if (numPlayersThatCanActuallyHumanPlay == 0) {
            verificationErrors.Add(new ScenarioGameVerificationError {
                type = ScenarioGameVerificationError.Type.No_Playable_Players
            });
        }
        if (editorCurrentScenarioGame.scenarioData.isDesignedForMultiplayer && numPlayersThatCanActuallyHumanPlay < 2) {
            verificationErrors.Add(new ScenarioGameVerificationError {
                type = ScenarioGameVerificationError.Type.No_Playable_Players
            });
        }
        if (string.IsNullOrEmpty(editorCurrentScenarioGame.title)) {
            verificationErrors.Add(new ScenarioGameVerificationError {
                type = ScenarioGameVerificationError.Type.No_Title
            });
        }
        // A thumbnail with zero width counts as missing.
        if (editorCurrentScenarioGame.thumbnail == null || editorCurrentScenarioGame.thumbnail.width == 0) {
            verificationErrors.Add(new ScenarioGameVerificationError {
                type = ScenarioGameVerificationError.Type.No_Thumbnail
            });
        }

        // With a positive time limit, time-limit victory groups are required; with a limit of 0,
        // the regular groups are required. A negative limit passes both tests.
        if ((editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0 && editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups.Count == 0) || (editorCurrentScenarioGame.scenarioData.timeLimitInMonths == 0 && editorCurrentScenarioGame.scenarioData.victoryConditionGroups.Count == 0)) {
            verificationErrors.Add(new ScenarioGameVerificationError {
                type = ScenarioGameVerificationError.Type.No_Victory_Conditions
            });
        }
        // Domination needs an opponent: with teams, at least two teams; with no teams, at least
        // two loose players. This check and those below look only at NORMAL difficulty conditions.
        if (editorCurrentScenarioGame.scenarioData.HasVictoryConditionType(ScenarioDifficulty.NORMAL, ScenarioVictoryID.Domination)) {
            if (editorCurrentScenarioGame.scenarioData.teams.Count > 0) {
                if (editorCurrentScenarioGame.scenarioData.teams.Count == 1) {
                    verificationErrors.Add(new ScenarioGameVerificationError {
                        type = ScenarioGameVerificationError.Type.Domination_No_Enemies
                    });
                }
            } else {
                if (editorCurrentScenarioGame.scenarioData.players.Count < 2) {
                    verificationErrors.Add(new ScenarioGameVerificationError {
                        type = ScenarioGameVerificationError.Type.Domination_No_Enemies
                    });
                }
            }
        }


        // Either cash goal requires the market to be enabled.
        if (editorCurrentScenarioGame.scenarioData.HasVictoryConditionType(ScenarioDifficulty.NORMAL, ScenarioVictoryID.Cash_Money_Balance) || editorCurrentScenarioGame.scenarioData.HasVictoryConditionType(ScenarioDifficulty.NORMAL, ScenarioVictoryID.Most_Cash_Money)) {
            if (!editorCurrentScenarioGame.scenarioData.isMarketEnabled) {
                verificationErrors.Add(new ScenarioGameVerificationError {
                    type = ScenarioGameVerificationError.Type.Cash_Goal_No_Market
                });
            }
        }

        // Victory point goals need at least one small or large runestone on the map, counted from
        // the floraDict lists.
        if (editorCurrentScenarioGame.scenarioData.HasVictoryConditionType(ScenarioDifficulty.NORMAL, ScenarioVictoryID.Most_Victory_Points) || editorCurrentScenarioGame.scenarioData.HasVictoryConditionType(ScenarioDifficulty.NORMAL, ScenarioVictoryID.Victory_Points)) {
            int numVictoryPoints = 0;
            if (floraDict.TryGetValue(FloraID.Small_Runestone, out var smallRunestones)) {
                numVictoryPoints += smallRunestones.Count;
            }
            if (floraDict.TryGetValue(FloraID.Large_Runestone, out var largeRunestones)) {
                numVictoryPoints += largeRunestones.Count;
            }
            if (numVictoryPoints == 0) {
                verificationErrors.Add(new ScenarioGameVerificationError {
                    type = ScenarioGameVerificationError.Type.Victory_Point_Goal_No_Runestones
                });
            }

        }

        // Recovering a crashed colony ship needs at least one such flora on the map.
        if (editorCurrentScenarioGame.scenarioData.HasVictoryConditionType(ScenarioDifficulty.NORMAL, ScenarioVictoryID.Recover_Crashed_Colony_Ship)) {
            int numCrashedColonyShips = 0;
            if (floraDict.TryGetValue(FloraID.Crashed_Colony_Ship, out var crashedColonyShips)) {
                numCrashedColonyShips += crashedColonyShips.Count;
            }
            if (numCrashedColonyShips == 0) {
                verificationErrors.Add(new ScenarioGameVerificationError {
                    type = ScenarioGameVerificationError.Type.Recover_Crashed_Colony_Ship_Goal_No_Crashed_Colony_Ships
                });
            }
        }

        // Each mine flora of this type must allow a level 2 Shaft_Mine at its entrance, tried for
        // each value in ReusableData.flippedVals. The level 1 entrance offset is flipped if
        // needed, rotated by the reverse of the mine's rotation, and added to the mine's base
        // coordinate.
        foreach (Flora flora in floras) {
            if (flora.typeId == FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A) {
                MountainNaturalResourceMine mountainNaturalResourceMine = flora as MountainNaturalResourceMine;
                FloorIntVector2 tempRotation = mountainNaturalResourceMine.occupierData.rotation;
                FloorIntVector2 entranceTileOffset = BuildingID.Shaft_Mine.ToInfo().GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(Age.LEVEL_1).entranceTileOffset;
                bool isReachable = false;
                foreach (bool isFlipped in ReusableData.flippedVals) {
                    FloorIntVector2 tempOffset = entranceTileOffset;
                    if (isFlipped) {
                        tempOffset = FloorIntVector2.Flip(tempOffset);
                    }
                    tempOffset = FloorIntVector2.Rotate(tempOffset, FloorIntVector2.Reverse(tempRotation));
                    FloorIntVector2 tempCoord = mountainNaturalResourceMine.occupierData.mainBaseLayer.coord + tempOffset;
                    // The shared validity result is reset before each try because
                    // IsValidBuildingPosition writes into it by reference.
                    ReusableData.tempValidityResult.Reset();
                    if (IsValidBuildingPosition(Player.mapEditor, floorData.GetLandLayer(tempCoord), BuildingID.Shaft_Mine, Age.LEVEL_2, tempRotation, isFlipped, 0, TerritoryOwnershipRequirementType.Any, false, ref ReusableData.tempValidityResult)) {
                        isReachable = true;
                        break;
                    }
                }
                if (!isReachable) {
                    verificationErrors.Add(new ScenarioGameVerificationError {
                        type = ScenarioGameVerificationError.Type.Unreachable_Mountain_Mines,
                        entity = mountainNaturalResourceMine
                    });
                }
                // Every mine's invalid marker is set on each run, so a mine that has become
                // reachable is cleared.
                mountainNaturalResourceMine.SetInvalidity(!isReachable);

            }
        }

        // The list is replaced on each run, so errors from an earlier run do not linger.
        editorCurrentScenarioGame.tempVerificationErrors = verificationErrors;
        return verificationErrors.Count == 0;





    }
}
