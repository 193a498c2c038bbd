/*
 * Keeps a building's links to the world in step with its state: the land it owns, the fog of war
 * it lifts, its transport connections to flags and other buildings, the storage blocks it holds,
 * and the steps of construction and upgrade. Ownership and fog both scan a square of tiles around
 * the military core layer, sized from the ownership range scaled by the growth factor.
 * ReassignTransportConnections pathfinds from the entrances and compares the result with the flags
 * and connections already held. It adds new links, drops missing ones and reroutes items whose
 * export target is gone. Construction and upgrade methods drive constructionData, recycle
 * construction units and notify the owning player and listeners. Unit home and work spots are
 * cached per unit id, and callers get a pooled copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Building {
	/// <summary>
	/// The hash set is the guard, so a coordinate joins ownedTileCoords and newlyOwnedCoords only
	/// once, however often it is passed.
	/// </summary>
	public void ForceAddOwnership(FloorIntVector2 coord) {
        if (ownedTilesCoordHash.Add(coord)) {
            ownedTileCoords.Add(coord);
            newlyOwnedCoords.Add(coord);
        }
    }

    /// <summary>
    /// Returns at once when nothing is owned, so in that case no tile is touched and the AI is not
    /// told.
    /// </summary>
    private void ClearLandOwnership() {
        if (ownedTileCoords.Count == 0) {
            return;
        }
        // Mathf.RoundToInt rounds halves to the nearest even number. For example, a range of 6
        // with a growth factor of 0.5 gives 3, so a 7 by 7 square of 49 tiles around the core is
        // scanned, with edge tiles that have no floor tile skipped.
        int ownershipRange = Mathf.RoundToInt((militaryData.GetInfo().ownershipRange * militaryData.ownershipGrowthFactor));
        for (int xCounter = -ownershipRange; xCounter <= ownershipRange; xCounter++) {
            for (int zCounter = -ownershipRange; zCounter <= ownershipRange; zCounter++) {
                FloorIntVector2 coord = militaryData.coreLayer.coord + new FloorIntVector2(xCounter, zCounter);
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(coord);
                if (floorTile != null) {
                    // Removal is keyed by this building rather than by a player, so it works
                    // whichever owner the tile recorded.
                    floorTile.RemoveOwner(this);
                }
            }
        }
        // Both collections are cleared together so that the list and the duplicate-guarding hash
        // set stay matched.
        ownedTileCoords.Clear();
        ownedTilesCoordHash.Clear();
        if (ownerData.owner.ai2 != null) {
            ownerData.owner.ai2.OnUpdateBuildingLandOwnership(this);
        }
    }
    public void ChangeOwner(Player newOwner) {
        Debug.Log("#OWNER# ChangeOwner(" + newOwner.gameId + ") - " + this);

        // The owner is switched before ownership is cleared and rebuilt, so the AI notified inside
        // ClearLandOwnership, and the claim made by ProcessLandOwnership, both belong to the new
        // owner.
        ownerData.ChangeOwner(newOwner);
        AddEvent(EntityEvent.Type.BuildingChangedOwner);

        // update tile ownership
        ClearLandOwnership();
        ProcessLandOwnership(true);
    }

    /// <summary>
    /// Does nothing unless the building has military data, is ACTIVE or in HEADQUARTERS_INTRO, and
    /// the renderer is active.
    /// </summary>
    public void UpdateFogOfWar() {
        if (militaryData == null) {
            return;
        }
        if (state != State.ACTIVE && state != State.HEADQUARTERS_INTRO) {
            return;
        }
        if (GameRender.instance.state != GameRender.State.ACTIVE) {
            return;
        }

        // The visible radius is the ownership radius plus the scaled fog distance. For example, an
        // ownership radius of 3 plus round(4 × 1.5) = 6 gives 9, so a 19 by 19 square is scanned.
        int ownershipRange = Mathf.RoundToInt(militaryData.GetInfo().ownershipRange * militaryData.ownershipGrowthFactor) + Mathf.RoundToInt(Game.instance.codex.terrainInfo.defaultFogOfWarDistance * ownerData.owner.GetFogOfWarMultiplier());
        for (int xCounter = -ownershipRange; xCounter <= ownershipRange; xCounter++) {
            for (int zCounter = -ownershipRange; zCounter <= ownershipRange; zCounter++) {
                FloorIntVector2 coord = militaryData.coreLayer.coord + new FloorIntVector2(xCounter, zCounter);
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(coord);
                if (floorTile != null) {
                    // Tiles in the square that fail the distance check against the radius, such as
                    // the far corners, are set HIDDEN and the rest VISIBLE.
                    FloorTile.FogOfWar fogOfWar = FloorIntVector2.CheapDistanceCheck(militaryData.coreLayer.coord, coord, ownershipRange) ? FloorTile.FogOfWar.VISIBLE : FloorTile.FogOfWar.HIDDEN;
                    if (floorTile.UpdateFogOfWar(ownerData.owner, fogOfWar)) {
                        affectedTiles.Add(floorTile);
                    }
                }
            }
        }
        affectedTiles.Clear();
    }

    /// <summary>
    /// Rebuilds the building's flag and building-to-building links from a fresh path search.
    /// Buildings that are destroyed or being destroyed are left as they are.
    /// </summary>
    public void ReassignTransportConnections() {
        if (state == State.DESTROYED || state == State.UNDER_DESTRUCTION_1 || state == State.DESTRUCTION_COMPLETE) {
            return;
        }
        // These are shared scratch collections that are cleared first, so their contents are only
        // meaningful during this call. The pooled list is released further down.
        List<Flag> removedFlags = ReusableData.GetFlagList();
        ReusableData.tempBuildingHash.Clear();
        ReusableData.tempFlagsHash1.Clear();
        ReusableData.tempBuildingTransportConnectionResults.Clear();

        // An entrance layer is searched from only when one of its neighbours is occupied by this
        // building, so entrances that do not touch the building add no results.
        foreach (FloorTileLayer layer in occupierData.entranceLayers) {
            var canPathFromEntrance = false;
            foreach (var neigboringLayer in layer.GetNeighbours()) {
                var occupier = neigboringLayer.occupier as Building;
                if (occupier == this) {
                    canPathFromEntrance = true;
                }
            }
            if (canPathFromEntrance) {
                FloorTileLayerPathfinder.CalculateFlagsAndBuildingsOnPath(ownerData.owner, layer, Game.instance.codex.globalInfo.maxPathToFlagLength, ref ReusableData.tempBuildingTransportConnectionResults);
            }
        }

        // Reset to int.MaxValue so the loop below keeps the shortest route to any flag found. If
        // no flag is found, the value stays at int.MaxValue.
        nearestFlagRouteLength = int.MaxValue;
        bool hasChanged = false;
        // A result carries either a flag or a building. Each found one is recorded in a scratch
        // set so that the later passes can tell which existing links have disappeared.
        for (int x = ReusableData.tempBuildingTransportConnectionResults.Count - 1; x >= 0; x--) {
            BuildingTransportConnectionResult result = ReusableData.tempBuildingTransportConnectionResults[x];
            Flag flag = result.flag;
            Building building = result.building;
            // Only flags not yet in flagsHash get new connections. A flag that is already known is
            // kept as it is, and its cost is not refreshed.
            if (flag != null) {
                if (result.route.Count < nearestFlagRouteLength) {
                    nearestFlagRouteLength = result.route.Count;
                }
                if (!flagsHash.Contains(flag)) {
                    hasChanged = true;
                    AddFlagConnection(flag, result.cost);
                }
                ReusableData.tempFlagsHash1.Add(flag);
            } else if (building != null && building != this) {
                // transportConnectionEntityUidDict maps the uid of the far endpoint to a
                // connection. It is filled by AddOutgoingTransportConnection, which is how an
                // existing link to this building is detected here.
                if (!transportConnectionEntityUidDict.ContainsKey(building.uid)) {
                    hasChanged = true;
                    AddBuildingConnection(building, result.cost);
                }
                ReusableData.tempBuildingHash.Add(building);
            }
        }

        removedFlags.Clear();
        // Walks backwards because OnRemoveFlag removes the entry from flags while the loop runs.
        for (int x = flags.Count - 1; x >= 0; x--) {
            if (!ReusableData.tempFlagsHash1.Contains(flags[x])) {
                hasChanged = true;
                removedFlags.Add(flags[x]);
                OnRemoveFlag(flags[x]);
            }
        }

        // This runs after OnRemoveFlag has updated flagsHash, so flag connections to the flags
        // just dropped are destroyed in this pass. The list is walked backwards because destroying
        // a connection can shrink it.
        for (int x = outgoingTransportConnections.Count - 1; x >= 0; x--) {
            TransportConnection connection = outgoingTransportConnections[x];
            if (connection.type == TransportConnection.Type.BUILDING) {
                Building building = connection.GetEndBuilding();
                if (!ReusableData.tempBuildingHash.Contains(building)) {
                    ownerData.owner.DestroyTransportConnection(connection, TransportConnectionRemovalSource.BUILDING);
                }
            } else if (connection.type == TransportConnection.Type.BUILDING_FLAG) {
                Flag flag = connection.GetEndFlag();
                if (!flagsHash.Contains(flag)) {
                    ownerData.owner.DestroyTransportConnection(connection, TransportConnectionRemovalSource.BUILDING);
                }
            }
        }

        // Flags give up this building as an owner only after the connections to them have been
        // destroyed.
        for (int x = removedFlags.Count - 1; x >= 0; x--) {
            removedFlags[x].RemoveOwnerBuilding(this);
        }

        ReusableData.Release(removedFlags);

        // hasChanged is set by a newly added flag, a removed flag or a newly added building
        // connection. Only then are the export queue, the idle check and listeners refreshed.
        if (hasChanged) {
            flagCount = flags.Count;

            List<Item> reassignItems = ReusableData.GetItemList();
            // Export entries whose flag is no longer connected, or whose target building has no
            // connection left, are taken out and released. Their items are collected so they can
            // be routed again. The loop walks backwards so that RemoveAt is safe.
            for (int x = dueForFlagExportItems.Count - 1; x >= 0; x--) {
                FlagItemExport flagItemExport = dueForFlagExportItems[x];
                if (flagItemExport.flag != null && !flagsHash.Contains(flagItemExport.flag)) {
                    Item item = flagItemExport.item;
                    dueForFlagExportItems.RemoveAt(x);
                    flagItemExport.Release();
                    reassignItems.Add(item);
                } else if (flagItemExport.building != null && !transportConnectionEntityUidDict.ContainsKey(flagItemExport.building.uid)) {
                    Debug.Log("Building connection has been lost, reassess!");
                    Item item = flagItemExport.item;
                    dueForFlagExportItems.RemoveAt(x);
                    flagItemExport.Release();
                    reassignItems.Add(item);
                }
            }

            foreach (Item item in reassignItems) {
                // An item goes back into the export queue only when RefreshRoute finds a route for
                // it from this building.
                if (item.RefreshRoute(null, this)) {
                    AddItemToExportQueue(item);
                }
            }

            ReusableData.Release(reassignItems);

            ForceUtilityIdleCheck(2);
            if (onFlagsChanged != null) {
                onFlagsChanged();
            }
        }
    }

    public void UpdateFlagRouteLayers() {
    }

    /// <summary>
    /// Removes the flag from both the list and the hash set, so the two stay matched. Subclasses
    /// that override this should keep that pairing.
    /// </summary>
    protected virtual void OnRemoveFlag(Flag flag) {
        flags.Remove(flag);
        flagsHash.Remove(flag);
        if (onFlagRemoved != null) {
            onFlagRemoved(flag, this);
        }
    }

    /// <summary>
    /// Creates one connection from the building to the flag and one from the flag back, both with
    /// the same cost. Each is handed to the owning player, which tracks it.
    /// </summary>
    protected virtual void AddFlagConnection(Flag flag, int cost) {
        flags.Add(flag);
        flagsHash.Add(flag);
        flag.AddOwnerBuilding(this);
        BuildingFlagConnection buildingFlagConnectionOut = new BuildingFlagConnection();
        buildingFlagConnectionOut.OnCreation(this, flag, cost);
        ownerData.owner.OnCreateTransportConnection(buildingFlagConnectionOut);
        BuildingFlagConnection buildingFlagConnectionIn = new BuildingFlagConnection();
        buildingFlagConnectionIn.OnCreation(flag, this, cost);
        ownerData.owner.OnCreateTransportConnection(buildingFlagConnectionIn);
        if (onFlagAdded != null) {
            onFlagAdded(flag, this);
        }
    }

    /// <summary>
    /// Like AddFlagConnection, this creates a pair of opposite connections with equal cost. It does
    /// not touch flags or flagsHash.
    /// </summary>
    protected void AddBuildingConnection(Building building, int cost) {
        BuildingConnection buildingConnectionOut = new BuildingConnection();
        buildingConnectionOut.OnCreation(this, building, cost);
        ownerData.owner.OnCreateTransportConnection(buildingConnectionOut);
        BuildingConnection buildingConnectionIn = new BuildingConnection();
        buildingConnectionIn.OnCreation(building, this, cost);
        ownerData.owner.OnCreateTransportConnection(buildingConnectionIn);
    }

    public void AddIncomingTransportConnection(TransportConnection transportConnection) {
        incomingTransportConnections.Add(transportConnection);
        // The whole list is re-sorted by cost, ignoring item type, after each insert, so the
        // cheapest connection comes first. List.Sort is not stable, so connections of equal cost
        // may change order.
        incomingTransportConnections.Sort(delegate (TransportConnection conn1, TransportConnection conn2) {
            return conn1.GetCost(ItemID._NONE).CompareTo(conn2.GetCost(ItemID._NONE));
        });
    }

    /// <summary>
    /// Keeps three things matched: the cost-sorted list, the lookup by connection uid, and the
    /// lookup by far-endpoint uid. Port and train-station components are also told about the
    /// connection.
    /// </summary>
    public virtual void AddOutgoingTransportConnection(TransportConnection transportConnection) {
        outgoingTransportConnections.Add(transportConnection);
        outgoingTransportConnections.Sort(delegate (TransportConnection conn1, TransportConnection conn2) {
            return conn1.GetCost(ItemID._NONE).CompareTo(conn2.GetCost(ItemID._NONE));
        });
        transportConnectionUidDict[transportConnection.uid] = transportConnection;
        int otherUid = transportConnection.GetOtherUId(this);
        // GetOtherUId returning -1 means there is no endpoint entity to index. A later connection
        // to the same endpoint overwrites the earlier mapping.
        if (otherUid > -1) {
            transportConnectionEntityUidDict[otherUid] = transportConnection.uid;
        }
        if (portData != null) {
            portData.AddOutgoingTransportConnection(transportConnection);
        }
        if (trainStationData != null) {
            trainStationData.AddOutgoingTransportConnection(transportConnection);
        }
        if (onTransportConnectionsUpdated != null) {
            onTransportConnectionsUpdated(this);
        }
    }

    /// <summary>
    /// The clean-up only runs when the connection was actually in the outgoing list, so removing
    /// one that is unknown or already gone does nothing.
    /// </summary>
    public virtual void RemoveOutgoingTransportConnection(TransportConnection doomedTransportConnection) {
        if (outgoingTransportConnections.Remove(doomedTransportConnection)) {
            transportConnectionUidDict.Remove(doomedTransportConnection.uid);
            transportConnectionEntityUidDict.Remove(doomedTransportConnection.GetOtherUId(this));

            // Only building-to-building connections reroute queued items. Each queued item that is
            // not destroyed and was headed over this connection is pulled from the export queue
            // and, when a new route is found, queued again.
            if (doomedTransportConnection.type == TransportConnection.Type.BUILDING) {
                List<Item> items = ReusableData.GetItemList();
                for (int x = dueForFlagExportItems.Count - 1; x >= 0; x--) {
                    FlagItemExport flagItemExport = dueForFlagExportItems[x];
                    if (flagItemExport.item.nextTransportConnection == doomedTransportConnection && !flagItemExport.item.isDestroyed) {
                        Item item = flagItemExport.item;
                        dueForFlagExportItems.RemoveAt(x);
                        flagItemExport.Release();
                        items.Add(item);
                        if (item.RefreshRoute(null, this)) {
                            AddItemToExportQueue(item);
                        }
                    }
                }
                ReusableData.Release(items);
            }

            if (portData != null) {
                portData.RemoveOutgoingTransportConnection(doomedTransportConnection);
            }
            if (trainStationData != null) {
                trainStationData.RemoveOutgoingTransportConnection(doomedTransportConnection);
            }
            if (onTransportConnectionsUpdated != null) {
                onTransportConnectionsUpdated(this);
            }
        }
    }

    public void RemoveIncomingTransportConnection(TransportConnection doomedTransportConnection) {
        incomingTransportConnections.Remove(doomedTransportConnection);
    }

    /// <summary>
    /// Appends to the caller's list without clearing it first, so any earlier contents stay.
    /// </summary>
    public void GetTransportConnections(List<TransportConnection> connections) {
        foreach (TransportConnection connection in this.outgoingTransportConnections) {
            connections.Add(connection);
        }
    }

    /// <summary>
    /// Reroutes stored items whose next hop uses the given connection type. Then it reroutes the
    /// unassigned items waiting at each of this building's flags.
    /// </summary>
    public void RecheckStoredItemRoutes(TransportConnection.Type transportConnectionType) {
        List<Item> items = ReusableData.GetItemList();

        transportOutgoingStorageData.GetAllStoredItems(items);
        for (int x = items.Count - 1; x >= 0; x--) {
            Item item = items[x];
            // The && order means RefreshRoute is only called for items currently routed over the
            // given type.
            if (item.nextTransportConnection != null && item.nextTransportConnection.type == transportConnectionType && item.RefreshRoute(null, this)) {
                // An item is re-queued for export only when its new route starts with a different
                // connection type. Items that stay on the same type are left where they are.
                if (item.nextTransportConnection != null && item.nextTransportConnection.type != transportConnectionType) {
                    AddItemToExportQueue(item);
                }
            }
        }

        items.Clear();
        foreach (Flag flag in flags) {
            // The list is cleared before each flag, so only that flag's unassigned items are
            // rerouted from it.
            items.Clear();
            flag.storageData.GetUnassignedItems(items);
            for (int x = items.Count - 1; x >= 0; x--) {
                items[x].RefreshRoute(flag, null);
            }
        }

        ReusableData.Release(items);
    }

    /// <summary>
    /// Checks each storage component in a fixed order and returns the first block whose id matches.
    /// If none matches, it falls back to the base class. The order matters only if two components
    /// could hold the same block id.
    /// </summary>
    public override StorageBlock FindStorageBlockByRef(StorageBlockRef storageBlockRef) {
        if (incomingStorageData != null) {
            StorageBlock storageBlock = incomingStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (outgoingStorageData != null) {
            StorageBlock storageBlock = outgoingStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (constructionStorageData != null) {
            StorageBlock storageBlock = constructionStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (constructionIncomingStorageData != null) {
            StorageBlock storageBlock = constructionIncomingStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (productionStorageData != null) {
            StorageBlock storageBlock = productionStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (productionIncomingStorageData != null) {
            StorageBlock storageBlock = productionIncomingStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (temporaryStorageData != null) {
            StorageBlock storageBlock = temporaryStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (transportOutgoingStorageData != null) {
            StorageBlock storageBlock = transportOutgoingStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (transportIncomingStorageData != null) {
            StorageBlock storageBlock = transportIncomingStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (transportBufferStorageData != null) {
            StorageBlock storageBlock = transportBufferStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (tradeSaleStorageData != null) {
            StorageBlock storageBlock = tradeSaleStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (tradePurchaseStorageData != null) {
            StorageBlock storageBlock = tradePurchaseStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (harbourExpeditionStorageData != null) {
            StorageBlock storageBlock = harbourExpeditionStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        if (specialStorageData != null) {
            StorageBlock storageBlock = specialStorageData.FindStorageBlockById(storageBlockRef.blockId);
            if (storageBlock != null) {
                return storageBlock;
            }
        }

        return base.FindStorageBlockByRef(storageBlockRef);
    }

    /// <summary>
    /// Adds the block counts of the same fourteen storage components to the base offset. For
    /// example, a base of 2 with 3 incoming and 1 outgoing block gives 6.
    /// </summary>
    public override int GetStorageIdOffset() {
        int offset = base.GetStorageIdOffset();
        if (incomingStorageData != null) {
            offset += incomingStorageData.storageBlocks.Count;
        }
        if (outgoingStorageData != null) {
            offset += outgoingStorageData.storageBlocks.Count;
        }
        if (constructionStorageData != null) {
            offset += constructionStorageData.storageBlocks.Count;
        }
        if (constructionIncomingStorageData != null) {
            offset += constructionIncomingStorageData.storageBlocks.Count;
        }
        if (productionStorageData != null) {
            offset += productionStorageData.storageBlocks.Count;
        }
        if (productionIncomingStorageData != null) {
            offset += productionIncomingStorageData.storageBlocks.Count;
        }
        if (temporaryStorageData != null) {
            offset += temporaryStorageData.storageBlocks.Count;
        }
        if (transportOutgoingStorageData != null) {
            offset += transportOutgoingStorageData.storageBlocks.Count;
        }
        if (transportIncomingStorageData != null) {
            offset += transportIncomingStorageData.storageBlocks.Count;
        }
        if (transportBufferStorageData != null) {
            offset += transportBufferStorageData.storageBlocks.Count;
        }
        if (tradeSaleStorageData != null) {
            offset += tradeSaleStorageData.storageBlocks.Count;
        }
        if (tradePurchaseStorageData != null) {
            offset += tradePurchaseStorageData.storageBlocks.Count;
        }
        if (harbourExpeditionStorageData != null) {
            offset += harbourExpeditionStorageData.storageBlocks.Count;
        }
        if (specialStorageData != null) {
            offset += specialStorageData.storageBlocks.Count;
        }
        return offset;
    }

    public void ForceStartConstruction() {
        StartConstruction();
    }

    /// <summary>
    /// Creates the construction data component on first use, then starts construction. The isPaused
    /// argument does not reach InitiateConstruction.
    /// </summary>
    private void StartConstruction(bool isPaused = false) {
        if (constructionData == null) {
            BuildingConstructionData buildingConstructionData = new BuildingConstructionData();
            CreateDataComponent(buildingConstructionData);
        }

        constructionData.InitiateConstruction();
    }

    /// <summary>
    /// The state is set first, before components, the owner and units are notified, so they all see
    /// the building in its new state.
    /// </summary>
    public virtual void CompleteConstruction(State initialState, State nextState = State.ACTIVE) {
        SetState(nextState);

        int index = 0;

        if (constructionData == null) {
            CreateDataComponent(new BuildingConstructionData());
        }
        if (constructionIncomingStorageData != null) {
            constructionIncomingStorageData.ClearImportBuildingRules();
        }

        ownerData.owner.OnBuildingConstructionComplete(this);

        // Auto-upgraded buildings demand no units here. Otherwise, a harbour finishing free
        // construction demands its initial unit positions, and every building demands its
        // non-initial positions. The position index is passed so each unit is tied to its slot.
        if (initialState != State.AUTO_UPGRADED) {
            BuildingInfo buildingInfo = GetInfo<BuildingInfo>();
            index = buildingInfo.unitPositions.Count;
            if (CustomEnumExt.IsHarbour(typeId) && initialState == State.UNDER_FREE_CONSTRUCTION) {
                while (index-- > 0) {
                    if (buildingInfo.unitPositions[index].isInitial) {
                        Game.instance.DemandUnit(buildingInfo.unitPositions[index].unitTypeId, this, ownerData.owner, index);
                    }
                }
            }

            index = buildingInfo.unitPositions.Count;
            while (index-- > 0) {
                if (!buildingInfo.unitPositions[index].isInitial) {
                    Game.instance.DemandUnit(buildingInfo.unitPositions[index].unitTypeId, this, ownerData.owner, index);
                }
            }

        }

        // Construction units are recycled and the count reset to 0 before the idle checks, so
        // those checks no longer see the builders.
        index = constructionUnits.Count;
        while (index-- > 0) {
            constructionUnits[index].RecycleToPrinter();
        }
        constructionUnits.Clear();
        totalConstructionUnitCount = 0;

        CheckForIdleUtilityUnits();
        CheckForIdleWorkerUnits();
        UpdateIdleState();

        ownerData.owner.CreateBuldingConstructionCompleteNotification(this);

        // When temporary storage has rules, the search for the nearest export buildings is
        // rescheduled 1 step ahead.
        if (temporaryStorageData != null && temporaryStorageData.rules.Count > 0) {
            timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_CHECK_NEAREST_EXPORTS, 1);
        }

        index = buildingDataComponents.Count;
        while (index-- > 0) {
            buildingDataComponents[index].OnConstructionComplete();
        }
        AddEvent(EntityEvent.Type.BuildingConstructionCompleted);
    }

    /// <summary>
    /// Expects constructionData to exist, because it is used without a null check after the
    /// construction units are recycled.
    /// </summary>
    public void CancelConstruction() {
        int index = constructionUnits.Count;
        while (index-- > 0) {
            constructionUnits[index].RecycleToPrinter();
        }
        constructionUnits.Clear();
        totalConstructionUnitCount = 0;
        constructionData.Cancel();
    }

    public bool IsUnderConstruction() {
        // A TEMPORARY building counts as under construction when its tempConstructionState is
        // UNDER_CONSTRUCTION.
        return (state == State.UNDER_CONSTRUCTION || state == State.UNDER_FREE_CONSTRUCTION || (state == State.TEMPORARY && tempConstructionState == State.UNDER_CONSTRUCTION));
    }

    public bool IsUnderDeconstruction() {
        return state == State.UNDER_DECONSTRUCTION || state == State.DECONSTRUCTION_COMPLETE;
    }

    public bool HasUpgrade() {
        return GetInfo().HasAge(CustomEnumExt.ToNextAge(age));
    }

    /// <summary>
    /// All the cheap state checks run before Requirement.CheckRequirements. These are that a next
    /// age exists, no upgrade or construction is running, no research project is active, and the
    /// building is not under repair. constructionData is only used once they pass.
    /// </summary>
    public bool CanUpgrade() {
        if (HasUpgrade() && !IsUpgrading() && !IsUnderConstruction() && (techResearchData == null || techResearchData.GetActiveResearchProject() == null) && (militaryData == null || militaryData.captureState != BuildingMilitaryData.CaptureState.UNDER_REPAIR)) {
            return Requirement.CheckRequirements(ownerData.owner, constructionData.GetUpgradeInfo().requirements);
        }
        return false;
    }

    public bool IsUpgrading() {
        return (upgradingAge != Age._NONE);
    }

    /// <summary>
    /// upgradingAge is cleared first, so IsUpgrading is already false while the rest of the
    /// cancellation runs. This includes dropping the upgrade item demands and emptying the
    /// construction incoming storage.
    /// </summary>
    public void CancelUpgrade() {
        upgradingAge = Age._NONE;

        int index = constructionUnits.Count;
        while (index-- > 0) {
            constructionUnits[index].RecycleToPrinter();
        }
        constructionUnits.Clear();
        totalConstructionUnitCount = 0;

        constructionData.OnCancelUpgrade();

        // deactivate demands
        ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Upgrade, this);
        ownerData.owner.CheckAdviceAndAlerts(this);

        constructionIncomingStorageData.ClearItems();

        AddEvent(EntityEvent.Type.BuildingUpgradeCancelled);

        if (onUpgradeCancelled != null) {
            onUpgradeCancelled(this);
        }
    }

    public BuildingAge GetAge() {
        return new BuildingAge() {
            buildingTypeId = typeId,
            age = age
        };
    }

    public Age GetUpgradeAge() {
        return upgradingAge;
    }

    /// <summary>
    /// When already upgrading or under construction, this only logs or returns, with no state
    /// change.
    /// </summary>
    public void StartUpgrade() {
        if (IsUpgrading()) {
            Debug.LogErrorFormat("Upgrade has been triggered but we are already upgrading! - building: {0}", this);
        }
        if (!IsUpgrading() && !IsUnderConstruction()) {
            upgradingAge = CustomEnumExt.ToNextAge(age);
            constructionData.InitiateUpgrade(upgradingAge);
            // Checked again because InitiateUpgrade may leave upgradingAge reset. The upgrade
            // events fire only when the upgrade really began, while the StateChange event fires
            // either way.
            if (IsUpgrading()) {
                ownerData.owner.OnBuildingUpgradeStarted(this);
                if (onUpgradeStarted != null) {
                    onUpgradeStarted(this);
                }
                AddEvent(EntityEvent.Type.BuildingUpgradeInitiated);
            }
            AddEvent(EntityEvent.Type.StateChange);
        }
    }

    public void PauseUpgrade() {
        constructionData.PauseConstruction();
        if (onUpgradePaused != null) {
            onUpgradePaused(this);
        }
    }

    public void ResumeUpgrade() {
        constructionData.ResumeConstruction();
        if (onUpgradeResumed != null) {
            onUpgradeResumed(this);
        }
    }

    public float GetUpgradeProgress() {
        return constructionData.GetProgress();
    }

    public void CompleteUpgrade() {
        // The new age is set before the needs, production, fuel and military components run their
        // upgrade steps, so they read the upgraded age.
        age = upgradingAge;
        upgradingAge = Age._NONE;

        if (constructionIncomingStorageData != null) {
            constructionIncomingStorageData.ClearImportBuildingRules();
        }

        ownerData.owner.OnBuildingUpgradeComplete(this);

        if (activeNeedsData != null) {
            activeNeedsData.OnUpgrade();
        }

        if (productionData != null) {
            productionData.OnUpgrade();
        }

        if (fuelConsumptionData != null) {
            fuelConsumptionData.Upgrade();
        }

        if (militaryData != null) {
            militaryData.OnCompleteUpgrade();
        }

        int index = constructionUnits.Count;
        while (index-- > 0) {
            constructionUnits[index].RecycleToPrinter();
        }
        constructionUnits.Clear();
        totalConstructionUnitCount = 0;

        // Hook for subclasses. It runs after the construction units are recycled and before the
        // onUpgraded listeners and events.
        OnUpgradeProcess();

        if (onUpgraded != null) {
            onUpgraded(this);
        }
        AddEvent(EntityEvent.Type.StateChange);
        AddEvent(EntityEvent.Type.BuildingUpgradeCompleted);
        occupierData.RefreshFloor();
        ownerData.owner.CreateBuldingUpgradeCompleteNotification(this);

    }

    protected virtual void OnUpgradeProcess() {

    }

    /// <summary>
    /// Works out where a unit lives from its position info: the tile offset is flipped if needed
    /// and resolved to one of the building's layers, and the sub-position is flipped and then
    /// rotated to match the building. The result is computed once per unit id, from the age, flip
    /// and rotation at the first request, and reused after that.
    /// </summary>
    public FloorTileLayerSubLocation GetHomeLayerSubLoc(Unit unit) {
        if (!unitHomeOffsetsDict.ContainsKey(unit.buildingUnitId)) {
            List<UnitPositionInfo> buildingUnitIdInfos = GetInfo<BuildingInfo>().unitPositions;
            // Ids past the end of the position list return null and nothing is cached for them.
            if (unit.buildingUnitId >= buildingUnitIdInfos.Count) {
                return null;
            }
            FloorTileLayerSubLocation layerSubLocation = new FloorTileLayerSubLocation();
            FloorIntVector2SubLocation homeOffset = buildingUnitIdInfos[unit.buildingUnitId].GetHomeLayerOffset(age);
            FloorIntVector2 offset = homeOffset.coord;
            if (isFlipped) {
                offset.Flip();
            }
            layerSubLocation.layer = occupierData.GetAdditionalLayerByOffset(offset);

            FloorVector2 subPos = new FloorVector2(homeOffset.subX, homeOffset.subY);
            if (isFlipped) {
                subPos.Flip();
            }
            subPos.Rotate(occupierData.rotation);
            layerSubLocation.subX = subPos.x;
            layerSubLocation.subY = subPos.y;

            unitHomeOffsetsDict[unit.buildingUnitId] = layerSubLocation;
        }

        // The caller gets a pooled copy, so changing it does not change the cached value.
        FloorTileLayerSubLocation tempLayerSubLoc = ReusableData.GetLayerSubLocation();
        tempLayerSubLoc.Copy(unitHomeOffsetsDict[unit.buildingUnitId]);
        return tempLayerSubLoc;
    }

    /// <summary>
    /// Uses the same flip, rotate and cache steps as GetHomeLayerSubLoc. All builders share one
    /// entry under a fixed key in the home-offset cache.
    /// </summary>
    public FloorTileLayerSubLocation GetBuilderLayerSubLoc(Unit unit) {
        int id = 100;
        if (!unitHomeOffsetsDict.ContainsKey(id)) {
            FloorTileLayerSubLocation layerSubLocation = new FloorTileLayerSubLocation();
            // Without an idle spot of its own the site's builders wait on its main base layer, as they work there.
            FloorIntVector2SubLocation homeOffset = GetInfo<BuildingInfo>().constructionSiteIdleLoc ?? new FloorIntVector2SubLocation();
            FloorIntVector2 offset = homeOffset.coord;
            if (isFlipped) {
                offset.Flip();
            }
            layerSubLocation.layer = occupierData.GetAdditionalLayerByOffset(offset);

            FloorVector2 subPos = new FloorVector2(homeOffset.subX, homeOffset.subY);
            if (isFlipped) {
                subPos.Flip();
            }
            subPos.Rotate(occupierData.rotation);
            layerSubLocation.subX = subPos.x;
            layerSubLocation.subY = subPos.y;

            unitHomeOffsetsDict[id] = layerSubLocation;
        }

        FloorTileLayerSubLocation tempLayerSubLoc = ReusableData.GetLayerSubLocation();
        tempLayerSubLoc.Copy(unitHomeOffsetsDict[id]);
        return tempLayerSubLoc;
    }

    /// <summary>
    /// Unlike the home lookup, there is no bounds check here. The unit id must be a valid index
    /// into unitPositions.
    /// </summary>
    public virtual FloorTileLayerSubLocation GetWorkLayerSubLoc(Unit unit) {
        if (!unitWorkOffsetsDict.ContainsKey(unit.buildingUnitId)) {
            FloorTileLayerSubLocation layerSubLocation = new FloorTileLayerSubLocation();
            FloorIntVector2SubLocation workOffset = GetInfo<BuildingInfo>().unitPositions[unit.buildingUnitId].GetWorkLayerOffset(age);
            FloorIntVector2 offset = workOffset.coord;
            if (isFlipped) {
                offset.Flip();
            }
            layerSubLocation.layer = occupierData.GetAdditionalLayerByOffset(offset);
            // When the offset is not one of the building's own layers, the top walkable layer is
            // used instead. It is found at the offset rotated from the main base layer, within the
            // unit height leeway of that layer's average upper height.
            if (layerSubLocation.layer == null) {
                layerSubLocation.layer = Game.instance.floorData.GetTopWalkableLayer(occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(offset, occupierData.rotation), occupierData.mainBaseLayer.avgUpperHeight, FloorData.unitHeightLeewayNeeded);
            }

            FloorVector2 subPos = new FloorVector2(workOffset.subX, workOffset.subY);
            if (isFlipped) {
                subPos.Flip();
            }
            subPos.Rotate(occupierData.rotation);
            layerSubLocation.subX = subPos.x;
            layerSubLocation.subY = subPos.y;
            // The facing is mirrored when the building is flipped, and then the building's
            // rotation is added. For example, 30 on a flipped building rotated by 90 gives -30 +
            // 90 = 60.
            layerSubLocation.rotationY = workOffset.rotationY;
            if (isFlipped) {
                layerSubLocation.rotationY = -layerSubLocation.rotationY;
            }
            layerSubLocation.rotationY += occupierData.rotation.ToRotation();

            unitWorkOffsetsDict[unit.buildingUnitId] = layerSubLocation;
        }
        FloorTileLayerSubLocation tempLayerSubLoc = ReusableData.GetLayerSubLocation();
        tempLayerSubLoc.Copy(unitWorkOffsetsDict[unit.buildingUnitId]);
        return tempLayerSubLoc;
    }

    /// <summary>
    /// Adding a structure can change a pier's docking layers and the work available, so both are
    /// refreshed before production rates are updated.
    /// </summary>
    public virtual void AddStructure(Structure structure) {
        structuresData.AddStructure(structure);
        if (pierData != null) {
            pierData.RecalculateDockingLayers();
        }
        ForceWorkerIdleCheck();
        OnStructuresChanged();
    }

    public virtual void OnStructureDestroyed(Structure structure) {
        structuresData.OnStructureDestroyed(structure);
        OnStructuresChanged();
    }

    public virtual void OnStructureLost(Structure structure) {
        structuresData.OnStructureLost(structure);
        OnStructuresChanged();
    }

    /// <summary>
    /// Buildings being destroyed or already destroyed skip the production rate update.
    /// </summary>
    protected virtual void OnStructuresChanged() {
        if (state == State.UNDER_DESTRUCTION_1 || state == State.DESTROYED) {
            return;
        }

        if (productionData != null) {
            productionData.UpdateProductionRates();
        }
    }

    public bool IsTrainStation() {
        return CustomEnumExt.IsTrainStation(typeId);
    }

    public bool IsResidence() {
        return CustomEnumExt.IsResidence(typeId);
    }

    public bool IsHarbour() {
        return CustomEnumExt.IsHarbour(typeId);
    }

    public bool IsTransportBuilding() {
        return IsHarbour() || IsTrainStation();
    }

    public void OnAddConsumptionStat(ItemConsumptionStat itemConsumptionStat) {
        // Stats for the listed source types, such as upgrade, repair or boat construction, are
        // always active. Other stats are active only while the building is not idle.
        if (itemConsumptionStat.sourceType == ItemDemandBase.SourceType.None || itemConsumptionStat.sourceType == ItemDemandBase.SourceType.Upgrade || itemConsumptionStat.sourceType == ItemDemandBase.SourceType.Repair || itemConsumptionStat.sourceType == ItemDemandBase.SourceType.Boat_Construction) {
            itemConsumptionStat.isActive = true;
        } else {
            itemConsumptionStat.isActive = !isIdle;
        }

        // A stat is indexed by source type and then by item type and/or category, so one stat can
        // appear in both dictionaries. A later stat with the same keys replaces the earlier one in
        // the dictionary.
        if (itemConsumptionStat.itemTypeId != ItemID._NONE) {
            if (!itemConsumptionStatsDict.ContainsKey(itemConsumptionStat.sourceType)) {
                itemConsumptionStatsDict[itemConsumptionStat.sourceType] = new Dictionary<ItemID, ItemConsumptionStat>(ItemIDComparer.instance);
            }
            itemConsumptionStatsDict[itemConsumptionStat.sourceType][itemConsumptionStat.itemTypeId] = itemConsumptionStat;
        }

        if (itemConsumptionStat.itemCategory != Item.Category._NONE) {
            if (!itemCategoryConsumptionStatsDict.ContainsKey(itemConsumptionStat.sourceType)) {
                itemCategoryConsumptionStatsDict[itemConsumptionStat.sourceType] = new Dictionary<Item.Category, ItemConsumptionStat>(ItemCategoryComparer.instance);
            }
            itemCategoryConsumptionStatsDict[itemConsumptionStat.sourceType][itemConsumptionStat.itemCategory] = itemConsumptionStat;
        }

        ownerData.owner.OnAddItemConsumptionStat(this, itemConsumptionStat, false);
    }

    /// <summary>
    /// The owner is told about every stat under this source. The inner dictionaries are then
    /// emptied but kept in place.
    /// </summary>
    public void OnRemoveConsumptionStats(ItemDemandBase.SourceType sourceType) {
        if (itemConsumptionStatsDict.ContainsKey(sourceType)) {
            foreach (ItemConsumptionStat itemConsumptionStat in itemConsumptionStatsDict[sourceType].Values) {
                ownerData.owner.OnRemoveItemConsumptionStat(this, itemConsumptionStat);
            }
            itemConsumptionStatsDict[sourceType].Clear();
        }
        if (itemCategoryConsumptionStatsDict.ContainsKey(sourceType)) {
            foreach (ItemConsumptionStat itemConsumptionStat in itemCategoryConsumptionStatsDict[sourceType].Values) {
                ownerData.owner.OnRemoveItemConsumptionStat(this, itemConsumptionStat);
            }
            itemCategoryConsumptionStatsDict[sourceType].Clear();
        }
    }


    /// <summary>
    /// Only the item-type dictionary is touched. Category stats under this source stay registered.
    /// </summary>
    public void OnRemoveConsumptionStats(ItemDemandBase.SourceType sourceType, ItemID itemTypeId) {
        if (itemConsumptionStatsDict.ContainsKey(sourceType)) {
            foreach (ItemConsumptionStat itemConsumptionStat in itemConsumptionStatsDict[sourceType].Values) {
                if (itemConsumptionStat.itemTypeId == itemTypeId) {
                    ownerData.owner.OnRemoveItemConsumptionStat(this, itemConsumptionStat);
                }
            }
            itemConsumptionStatsDict[sourceType].Remove(itemTypeId);
        }
    }
}
