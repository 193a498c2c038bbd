/*
 * Holds a port building's sea-side state: a chain of queue buoys on the water in front of it, the
 * boats waiting at those buoys, the outgoing sea connections that start here, and a companion
 * component that tracks colony ship expedition provisions. SendBoatToAvailableQueueBuoy sends a
 * boat to a free buoy. The boat joins the waiting list when it arrives, and each time a docked
 * boat undocks, CheckMarkerBuoyQueue lets the first waiting boat that finds a pier leave its buoy.
 * Idle port workers go through OnIdleUtilityUnit, which first empties the transport buffer and
 * then takes the best-ranked action offered by the docked boats. Deserialise reads only flat data
 * and UIds, and OnPostDeserialise later turns them into live boats and buoy layers, so it must run
 * after deserialisation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Newtonsoft.Json;
using TMPro;

/// <summary>
/// Port component of a Building. The building field is cached from the entity in OnCreation,
/// PopulateFromOld or OnPostDeserialise, and most methods below dereference it, so one of those
/// must have run first.
/// </summary>
public class BuildingPortData: EntityDataComponent {
    public FloorTileLayer markerBuoyLayer;
    /// <summary>
    /// Buoy layer reference that is decoded only from bundles of version 51 up to but not including
    /// 538. When it is non-null after loading, the buoy chain is rebuilt from the map instead of
    /// being taken from the save.
    /// </summary>
    private FloorTileLayerRef zzz_ppMarkerBuoyLayerRef;
    /// <summary>
    /// Ordered buoy chain. Index 0 is the entrance buoy, and each entry records in occupyingBoat
    /// the boat that has claimed it.
    /// </summary>
    public List<BasePortQueueBuoyLocation> queueBuoyLocations = new List<BasePortQueueBuoyLocation>();
    /// <summary>
    /// Boats that have arrived at a queue buoy, in arrival order. GetQueuePosition returns an index
    /// into this list, and CheckMarkerBuoyQueue rebuilds it.
    /// </summary>
    public List<TransportBoat> markerBuoyBoatQueueList = new List<TransportBoat>();
    /// <summary>
    /// Waiting-boat UIds decoded from bundles older than version 444. They are resolved into
    /// markerBuoyBoatQueueList in OnPostDeserialise.
    /// </summary>
    private Queue<int> ppMarkerBuoyBoatQueueUIds = new Queue<int>();
    /// <summary>
    /// Waiting-boat UIds decoded from version 444 onwards and resolved the same way. It starts
    /// empty, so resolving it does nothing for a port that was never loaded.
    /// </summary>
    private int[] ppMarkerBuoyBoatQueueListUIds = new int[0];
    private Building building;

    /// <summary>
    /// Raised by DockBoat and UndockBoat after the pier has been updated.
    /// </summary>
    public event Action<Boat> onBoatDocked, onBoatDeparted;
    /// <summary>
    /// Raised with this port's building by the colony ship methods further down.
    /// </summary>
    public event Action<Building> onColonyShipPreparationsStarted, onColonyShipPreparationsCancelled, onColonyShipPreparationsReset;
    public event Action<SeaConnection> onSeaConnectionAdded, onSeaConnectionRemoved;
    /// <summary>
    /// Holds only sea connections whose first stop is this port. It is filled from the building's
    /// outgoing connections and kept in step by AddOutgoingTransportConnection and
    /// RemoveOutgoingTransportConnection.
    /// </summary>
    private List<SeaConnection> seaConnections = new List<SeaConnection>();
    /// <summary>
    /// Scratch list reused by CheckMarkerBuoyQueue to hold a snapshot of the waiting list while the
    /// real list is rebuilt, so no list is allocated per call.
    /// </summary>
    private List<TransportBoat> copyBoatList = new List<TransportBoat>();

    public BuildingPortData() {
        typeId = TypeID.Building_Port;
    }

    /// <summary>
    /// Returns the static per-type settings used below, such as buoy offsets, supported boat types
    /// and the maximum boat count. The lookup goes through the building, so building must already
    /// be set.
    /// </summary>
    public BuildingPortDataInfo GetInfo() {
        return building.GetInfo().GetCompInfo<BuildingPortDataInfo>(TypeID.Building_Port);
    }

    /// <summary>
    /// On first creation, the buoy chain is computed at once from the map around the building's
    /// placement.
    /// </summary>
    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);
        building = entity as Building;
        RecalculateMarkerBuoyLayers();
    }

    /// <summary>
    /// Fills this component from data in an older layout. The entity and building fields are set
    /// first because RecalculateMarkerBuoyLayers and the connection scan both read them.
    /// </summary>
    public void PopulateFromOld(Entity entity, FloorTileLayerRef markerBuoyLayerRef, List<BasePortQueueBuoyLocation> buoyLocations, Queue<int> ppMarkerBuoyBoatQueueUIds, int[] markerBuoyBoatQueueListUIds) {
        this.entity = entity;
        building = entity as Building;
        // A buoy layer reference, or having neither source, leads to a fresh buoy calculation.
        // Only when no reference is given but a buoy list is are the list entries copied as they
        // are.
        if (markerBuoyLayerRef != null) {
            RecalculateMarkerBuoyLayers();
        } else if(buoyLocations != null) {
            foreach(BasePortQueueBuoyLocation buoy in buoyLocations) {
                this.queueBuoyLocations.Add(buoy);
            }
        } else {
            RecalculateMarkerBuoyLayers();
        }

        // Boats from both UId sources are appended, the old queue first. UIds whose boat no longer
        // exists are skipped.
        if (ppMarkerBuoyBoatQueueUIds != null) {
            foreach (int id in ppMarkerBuoyBoatQueueUIds) {
                TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(id);
                if (boat != null) {
                    this.markerBuoyBoatQueueList.Add(boat);
                }
            }
        }

        if (markerBuoyBoatQueueListUIds != null) {
            foreach (int id in markerBuoyBoatQueueListUIds) {
                TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(id);
                if (boat != null) {
                    this.markerBuoyBoatQueueList.Add(boat);
                }
            }
        }

        //Populate the seaconnections from the outgoing transport connections
        foreach (TransportConnection transportConnection in building.outgoingTransportConnections) {
            if (transportConnection.type == TransportConnection.Type.SEA) {
                seaConnections.Add(transportConnection as SeaConnection);
            }
        }

        // Makes sure the transport buffer storage exists, because OnIdleUtilityUnit reads
        // building.transportBufferStorageData without a null check.
        if (building.transportBufferStorageData == null) {
            BuildingStorageTransportBufferData transportBufferStorageData = new BuildingStorageTransportBufferData();
            transportBufferStorageData.typeId = TypeID.Building_Storage_Transport_Buffer;
            building.CreateDataComponent(transportBufferStorageData);
        }
    }

    /// <summary>
    /// Runs after all entities have been loaded, which is why UIds are resolved here and not in
    /// Deserialise.
    /// </summary>
    public override void OnPostDeserialise(Entity entity) {
        base.OnPostDeserialise(entity);
        building = entity as Building;

        // Loaded ports that lack an expedition component get one here, so the colony ship methods
        // find building.portExpeditionData set.
        CreateColonyShipData();

        // A legacy layer reference means the save has no stored buoy list, so the chain is
        // recalculated. Otherwise each decoded buoy resolves its own references.
        if (zzz_ppMarkerBuoyLayerRef != null) {
            RecalculateMarkerBuoyLayers();
        } else {
            foreach (BasePortQueueBuoyLocation buoyLocation in queueBuoyLocations) {
                buoyLocation.OnPostDeserialise();
            }
        }

        // Both UId arrays are resolved, but Deserialise fills only one of them depending on the
        // bundle version, so the other stays empty.
        foreach (int id in ppMarkerBuoyBoatQueueUIds) {
            TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(id);
            if (boat != null) {
                this.markerBuoyBoatQueueList.Add(boat);
            }
        }
        foreach (int id in ppMarkerBuoyBoatQueueListUIds) {
            TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(id);
            if (boat != null) {
                this.markerBuoyBoatQueueList.Add(boat);
            }
        }

        // Same buffer storage guarantee as in PopulateFromOld.
        if (building.transportBufferStorageData == null) {
            BuildingStorageTransportBufferData transportBufferStorageData = new BuildingStorageTransportBufferData();
            transportBufferStorageData.typeId = TypeID.Building_Storage_Transport_Buffer;
            building.CreateDataComponent(transportBufferStorageData);
        }
    }

    /// <summary>
    /// Appends every SEA outgoing connection. The list is not cleared first, so entries already
    /// present stay in it.
    /// </summary>
    public void PopulateSeaConnections() {
        foreach (TransportConnection transportConnection in building.outgoingTransportConnections) {
            if (transportConnection.type == TransportConnection.Type.SEA) {
                seaConnections.Add(transportConnection as SeaConnection);
            }
        }
    }

    public override void OnDestroy() {
        base.OnDestroy();
        seaConnections.Clear();
    }

    /// <summary>
    /// Rebuilds queueBuoyLocations from the water around the port. The old entries are discarded,
    /// along with any boat claims they held.
    /// </summary>
    public void RecalculateMarkerBuoyLayers() {
        queueBuoyLocations.Clear();
        // The preferred first buoy tile is the building's main tile plus the configured start
        // offset, rotated to the building's facing.
        FloorIntVector2 queueBoySearchTile = building.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(GetInfo().queueBuoyStartOffset, building.occupierData.rotation);
        FloorTile queueBoySearchFloorTile = Game.instance.floorData.GetFloorTile(queueBoySearchTile);
        FloorTileLayer calculatedMarkerBuoyLayer = null;
        FloorTileLayer customSearchLayer = null;
        bool needsCalculateInitialMarkerBuoy;

        // A second point, taken from the custom search offset, gives the layer that is passed to
        // both pathfinder calls. Its floor tile is used without a null check.
        FloorIntVector2 customSearchCoord = entity.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(GetInfo().queueBuoyCustomSearchOffset, entity.occupierData.rotation);
        customSearchLayer = Game.instance.floorData.GetFloorTile(customSearchCoord).GetTopWaterLayer();

        // If the start tile is open water, meaning its land layer is fully below water, its top
        // water layer becomes the first buoy directly. Otherwise the pathfinder picks one starting
        // from the custom search layer, and the flag tells the chain calculation which case
        // applies.
        if (queueBoySearchFloorTile != null && queueBoySearchFloorTile.landLayer.IsFullyBelowWater()) {
            calculatedMarkerBuoyLayer = queueBoySearchFloorTile.GetTopWaterLayer();
            needsCalculateInitialMarkerBuoy = false;
        } else {
            FloorTileLayerPathfinder.CalculateInitialMarkerBuoy(customSearchLayer, out calculatedMarkerBuoyLayer);
            needsCalculateInitialMarkerBuoy = true;
        }

        // The pathfinder writes the buoy layers into a pooled list. Each layer becomes an
        // unoccupied buoy entry in the same order, and the list goes back to the pool afterwards.
        List<FloorTileLayer> newMarkerBuoyLayers = ReusableData.GetLayerList();
        FloorTileLayerPathfinder.CalculateFloorTileLayerMarkerBuoys(calculatedMarkerBuoyLayer, customSearchLayer, needsCalculateInitialMarkerBuoy, 10, newMarkerBuoyLayers);
        foreach(FloorTileLayer markerBuoyLayer in newMarkerBuoyLayers) {
            queueBuoyLocations.Add(new BasePortQueueBuoyLocation() {
                layer = markerBuoyLayer
            });
        }
        ReusableData.Release(newMarkerBuoyLayers);
    }

    /// <summary>
    /// Indexes element 0 directly, so this throws when the chain is empty.
    /// </summary>
    public FloorTileLayer GetEntranceBuoyLayer() {
        //The first buoy is the entrance buoy
        return queueBuoyLocations[0].layer;
    }

    /// <summary>
    /// Claims the first free buoy, in chain order, that the boat can reach by sea. Returns false
    /// when every buoy is taken or no free buoy has a route.
    /// </summary>
    public bool SendBoatToAvailableQueueBuoy(TransportBoat boat) {
        foreach(BasePortQueueBuoyLocation buoy in queueBuoyLocations) {
            if(buoy.occupyingBoat == null) {
                List<FloorTileLayer> path = ReusableData.GetLayerList();
                // The route starts from the boat's current layer and heading and takes the boat's
                // height into account. An empty path means the buoy cannot be reached, so it is
                // skipped and the next free buoy is tried.
                FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boat.boatLocomotorData.currentLayer, buoy.layer, boat.boatLocomotorData.direction, boat.GetInfo().height, null, path);
                if(path.Count > 0) {
                    // The buoy is reserved before the boat starts moving, so another boat sent in
                    // the meantime picks a different buoy.
                    buoy.occupyingBoat = boat;
                    boat.SetTargetMode(TransportBoat.TargetMode.HARBOUR_QUEUE);
                    boat.SetState(Boat.State.IN_MOTION);
                    boat.boatLocomotorData.SetFloorTileLayerSequence(path);
                    ReusableData.Release(path);
                } else {
                    ReusableData.Release(path);
                    continue;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A boat enters the waiting order used by CheckMarkerBuoyQueue when it arrives at the buoy,
    /// not when the buoy is reserved.
    /// </summary>
    public void OnBoatEnterAtQueueBuoy(TransportBoat boat) {
        markerBuoyBoatQueueList.Add(boat);
    }

    /// <summary>
    /// Frees the boat's buoy. The boat itself stays in markerBuoyBoatQueueList until
    /// CheckMarkerBuoyQueue rebuilds that list.
    /// </summary>
    public void OnBoatLeavingQueueBuoyAndHeadingToDock(TransportBoat boat) {
        ClearQueueBuoysBoatEntry(boat);
    }

    /// <summary>
    /// Searches from the back and returns the zero-based index, where 0 is the longest-waiting
    /// boat, or -1 if the boat is not waiting.
    /// </summary>
    public int GetQueuePosition(TransportBoat boat) {
        for (int i = markerBuoyBoatQueueList.Count; i-- > 0;) {
            if (markerBuoyBoatQueueList[i] == boat) {
                return i;
            }

        }
        return -1;

    }

    /// <summary>
    /// Releases the buoy held by this boat and returns at once. Only when the boat held no buoy is
    /// the pier told to stop expecting it, and that step is skipped when isStayingAtExistingStop is
    /// true.
    /// </summary>
    public void ClearQueueBuoysBoatEntry(TransportBoat boat, bool isStayingAtExistingStop = false) {
        foreach (BasePortQueueBuoyLocation buoy in queueBuoyLocations) {
            if (buoy.occupyingBoat == boat) {
                buoy.occupyingBoat = null;
                return;
            }
        }
        // When in expedition stage with no docks, the boat will not have an expected dock point, but needs to know it has stopped and is idle.
        if (isStayingAtExistingStop == false) {
            building.pierData.UnexpectBoat(boat);
        }
    }

    /// <summary>
    /// Rebuilds the waiting list from a snapshot, in order, and releases at most one boat per call:
    /// the first one that is not departingBoat, is in NO_TARGET mode, serves this port and finds a
    /// docking pier. Before that release, boats that fail only the pier check are kept, and boats
    /// that fail any earlier check are dropped. After it, all the rest are kept. For example,
    /// [A,B,C] where A finds no pier and B finds one becomes [A,C].
    /// </summary>
    private void CheckMarkerBuoyQueue(TransportBoat departingBoat = null) {
        copyBoatList.Clear();
        foreach (TransportBoat boat in markerBuoyBoatQueueList) {
            copyBoatList.Add(boat);
        }
        markerBuoyBoatQueueList.Clear();

        bool queueShifted = false;
        while (copyBoatList.Count > 0) {
            TransportBoat boat = copyBoatList[0];
            copyBoatList.RemoveAt(0);
            // Until one boat is released, boats that cannot find a free pier yet are added back so
            // they stay in the waiting list; the boats after the released one also stay queued.
            if (queueShifted == false) {
                if (boat != departingBoat) {
                    if (boat.targetMode == TransportBoat.TargetMode.NO_TARGET) {
                        // A boat serves this port if the port is one of its stops or if the boat
                        // is the colony ship loading here.
                        if (boat.DoesStopAt(building) || boat.colonyShipLoadPort == building) {
                            if (boat.TryFindDockingPiersAtTargetPort() == true) {
                                // The first waiting boat found will go into the docking pier.
                                ClearQueueBuoysBoatEntry(boat);
                                queueShifted = true;
                            } else {
                                markerBuoyBoatQueueList.Add(boat);
                            }
                        }
                    }
                }
            } else {
                //Add the remaining boats back to the list in the same order
                markerBuoyBoatQueueList.Add(boat);
            }
        }
    }

    /// <summary>
    /// Checks membership in the per-type set of allowed boat types.
    /// </summary>
    public bool DoesAcceptBoat(BoatID boatTypeId) {
        return this.GetInfo().supportedBoatTypeHash.Contains(boatTypeId);
    }

    /// <summary>
    /// Counts distinct boats across the sea connections using a shared scratch hash set, so two
    /// routes run by the same boat count once. For example, connections served by boats X, X and Y
    /// count as 2, which reaches a maximum of 2.
    /// </summary>
    public bool IsAtMaximumConnections() {
        //We can only want to make a connection if we have capacity for said connection
        int count = 0;
        ReusableData.tempBoatCheckMaximumHash.Clear();
        foreach (SeaConnection seaConnection in seaConnections) {
            if (ReusableData.tempBoatCheckMaximumHash.Add(seaConnection.boat) == true) {
                count++;
            }
        }
        return count >= GetInfo().maxSupportedBoats;
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers see later additions and removals.
    /// </summary>
    public List<SeaConnection> GetSeaConnections() {
        // NOTE: ONLY HAS ROUTES THAT HAVE THIS PORT AS THE FIRST STOP.
        return seaConnections;
    }

    /// <summary>
    /// Connections that are not SEA are ignored. Stored item routes are rechecked before listeners
    /// hear about the new connection.
    /// </summary>
    public void AddOutgoingTransportConnection(TransportConnection transportConnection) {
        if (transportConnection.type == TransportConnection.Type.SEA) {
            seaConnections.Add(transportConnection as SeaConnection);
            building.RecheckStoredItemRoutes(transportConnection.type);
            if (onSeaConnectionAdded != null) {
                onSeaConnectionAdded(transportConnection as SeaConnection);
            }
        }
    }

    /// <summary>
    /// If the connection is not in the list, List.Remove leaves the list unchanged, but
    /// onSeaConnectionRemoved is still raised.
    /// </summary>
    public void RemoveOutgoingTransportConnection(TransportConnection doomedTransportConnection) {
        if (doomedTransportConnection.type == TransportConnection.Type.SEA) {
            seaConnections.Remove(doomedTransportConnection as SeaConnection);
            if (onSeaConnectionRemoved != null) {
                onSeaConnectionRemoved(doomedTransportConnection as SeaConnection);
            }
        }
    }

    /// <summary>
    /// The pier is updated first, then listeners are notified, then the building's utility idle
    /// check is forced.
    /// </summary>
    public void DockBoat(TransportBoat boat) {
        building.pierData.DockBoat(boat, true);
        if (onBoatDocked != null) {
            onBoatDocked(boat);
        }

        building.ForceUtilityIdleCheck();
    }

    /// <summary>
    /// The pier slot is freed before the queue is checked, so a waiting boat can take that slot.
    /// The departing boat is passed in so it is never the one released.
    /// </summary>
    public void UndockBoat(TransportBoat boat) {
        building.pierData.UndockBoat(boat);

        // Get Next In Queue, if already directed, skip.
        CheckMarkerBuoyQueue(boat);


        if (onBoatDeparted != null) {
            onBoatDeparted(boat);
        }
    }




    //COLONY SHIP EXPEDITION CODE BELOW
    void CreateColonyShipData() {
        // Creates the component only if missing, so repeated calls leave the existing component
        // and its state alone.
        if (building.portExpeditionData == null) {
            BuildingPortExpeditionData data = new BuildingPortExpeditionData();
            building.CreateDataComponent(data);
        }
    }

    //Called on the local port that the expedition will launch from
    //Starts gathering the materials needed for the expedition
    public bool PrepareColonyShipExpeditionResources(PortExpeditionId expeditionId) {
        // Hands provisioning to the expedition component, which must already exist, then notifies
        // listeners. The result is always true.
        building.portExpeditionData.PrepareColonyShipProvisions(expeditionId);
        if (onColonyShipPreparationsStarted != null) {
            onColonyShipPreparationsStarted.Invoke(building);
        }
        return true;
    }

    /// <summary>
    /// Clears provisions, demands and expedition storage through the expedition component, then
    /// notifies listeners. Always returns true.
    /// </summary>
    public bool CancelColonyShipProvisions() {
        building.portExpeditionData.CancelColonyProvisions();
        if (onColonyShipPreparationsCancelled != null) {
            onColonyShipPreparationsCancelled.Invoke(building);
        }
        return true;
    }

    /// <summary>
    /// Only raises the reset event. BuildingPortExpeditionData.ResetProvisions does the actual
    /// reset and then calls this method.
    /// </summary>
    public void ResetColonyShipProvisions() {
        if (onColonyShipPreparationsReset != null) {
            onColonyShipPreparationsReset.Invoke(building);
        }
    }

    /// <summary>
    /// Creates the expedition component if needed, then links the boat and the component to each
    /// other.
    /// </summary>
    public bool AssignExpeditionShip(TransportBoat targetBoat) {
        CreateColonyShipData();
        targetBoat.AssignToColonyShip(building);
        building.portExpeditionData.AssignColonyShip(targetBoat);
        return true;
    }

    /// <summary>
    /// Drops only the boat link. Collected provisions stay as they are.
    /// </summary>
    public bool CancelColonyShip() {
        building.portExpeditionData.CancelColonyShip();
        return true;
    }

    /// <summary>
    /// Picks one job for an idle port worker and returns true when the worker was sent to fetch an
    /// item. Buffered items come first. Otherwise the actions offered by docked boats are gathered
    /// and sorted, and the first usable one is carried out.
    /// </summary>
    public bool OnIdleUtilityUnit(Unit unit) {
        bool itemAssigned = false;
        // default code gets buffered items and moves them outside
        if (building.transportBufferStorageData.GetStoredItemCount() > 0 || building.transportBufferStorageData.GetDestinedItemCount() > 0) {
            itemAssigned = true;
            List<Item> bufferItems = ReusableData.GetItemList();
            building.transportBufferStorageData.GetUnassignedItems(bufferItems);
            if (bufferItems.Count > 0) {
                Item bufferedItem = bufferItems[0];
                if (bufferedItem.nextAfterTransportConnection != null && bufferedItem.nextAfterTransportConnection.type == TransportConnection.Type.SEA) {
                    if (building.transportOutgoingStorageData.HasRoom()) {
                        building.transportOutgoingStorageData.AllocateItem(bufferedItem);
                        unit.FetchItem(bufferedItem);
                        ReusableData.Release(bufferItems);
                        return true;
                    }
                }
                if (building.transportIncomingStorageData.HasRoom()) {
                    building.transportIncomingStorageData.AllocateItem(bufferedItem);
                    unit.FetchItem(bufferedItem);
                    ReusableData.Release(bufferItems);
                    return true;
                }
            }
            ReusableData.Release(bufferItems);
        }
        int dockedItems = 0;
        if (!itemAssigned){
            building.transportIncomingStorageData.HasRoom();
        }
        // Each docked boat, walked from the last one, may offer one action for this worker.
        if (dockedItems == 0 && building.pierData.dockedBoats.Count > 0) {
            List<PortWorkerAction> actions = ReusableData.tempPortWorkerActions;
            actions.Clear();
            for (int i = building.pierData.dockedBoats.Count; i-- > 0;) {
                PortWorkerAction action = building.pierData.dockedBoats[i].OnIdlePortUnit(building, unit);
                if (action != null) {
                    actions.Add(action);
                }
            }
            if (actions.Count > 0) {
                // Sort order: items headed to a prioritised building come first, then items with a
                // lower value in the owner's itemTransportPriorities, then items with a lower uid,
                // so ties sort the same way every time.
                actions.Sort((PortWorkerAction order1, PortWorkerAction order2) => {
                    //prioritised items first
                    bool isPrioritised1 = order1.item.destinationBuilding != null && order1.item.destinationBuilding.isPrioritised;
                    bool isPrioritised2 = order2.item.destinationBuilding != null && order2.item.destinationBuilding.isPrioritised;
                    if (isPrioritised1 != isPrioritised2) {
                        if (isPrioritised1 == true) {
                            return -1; // Move element x before y
                        } else if (isPrioritised2 == true) {
                            return 1; // Move element x after y
                        }
                    }
                    //items are transported in the order of activation
                    int priority1 = this.building.ownerData.owner.itemTransportPriorities[order1.item.typeId];
                    int priority2 = this.building.ownerData.owner.itemTransportPriorities[order2.item.typeId];
                    if (priority1 < priority2) {
                        return -1; // Move element x before y
                    } else if (priority1 > priority2) {
                        return 1; // Move element x after y
                    }
                    //sort by uid, to keep them consistent in the future
                    return order1.item.uid.CompareTo(order2.item.uid);
                });
                // Every matching case returns, so only the first action in sorted order is acted
                // on. The loop moves on only when an action's type matches none of the three
                // cases.
                for (int i = 0, count = actions.Count; i < count; i++) {
                    PortWorkerAction action = actions[i];
                    switch (action.type) {
                        case PortWorkerAction.Type.UNLOAD:
                            ProjectRomeUser.me.RegisterAchievement(AchievementID.FIRST_SEA_ROUTE);
                            // An item whose destination storage belongs to this port is finished
                            // here and carried by the worker. An item continuing by sea goes to
                            // outgoing storage, and any other item goes to incoming storage or, if
                            // that is absent, to temporary storage.
                            if (action.item.destinationStorageLocation != null && action.item.destinationStorageLocation.storageBlock.entityStorage.entity == building) {
                                //move the item to the cargo of the unit 
                                action.item.FinaliseDestinationDelivery();
                                unit.FetchItem(action.item);
                            } else if (action.item.nextAfterTransportConnection != null && action.item.nextAfterTransportConnection.type == TransportConnection.Type.SEA) {
                                // When the buffer step has already claimed this call, a sea-bound
                                // unload is declined with false rather than taken.
                                if (itemAssigned == true) {
                                    return false;
                                }                                
                                building.transportOutgoingStorageData.AllocateItem(action.item);
                                unit.FetchItem(action.item);
                            } else if (building.transportIncomingStorageData != null) {
                                building.transportIncomingStorageData.AllocateItem(action.item);
                                unit.FetchItem(action.item);
                            } else if (building.temporaryStorageData != null) {
                                building.temporaryStorageData.AllocateItem(action.item);
                                unit.FetchItem(action.item);
                            }
                            return true;
                        case PortWorkerAction.Type.LOAD:
                            // Allocates the item into the storage named by the action's block,
                            // then sends the worker to fetch it.
                            action.storageBlock.entityStorage.AllocateItem(action.item);
                            unit.FetchItem(action.item);
                            return true;
                        case PortWorkerAction.Type.UNLOAD_BUFFER:
                            // Buffer unloads always go into the transport buffer storage that
                            // PopulateFromOld and OnPostDeserialise create.
                            building.transportBufferStorageData.AllocateItem(action.item);
                            unit.FetchItem(action.item);
                            return true;
                    }
                }
            }
        }
        return false;
    }

    public override string ToString() {
        return base.ToString();
    }

    /// <summary>
    /// Writes the buoy chain, then the waiting boats as entity references, then the base data.
    /// Deserialise reads them back in the same order.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList<BasePortQueueBuoyLocation>(this.queueBuoyLocations, buffer, offset);

        offset = DataEncoder.EncodeEntities<TransportBoat>(this.markerBuoyBoatQueueList, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Which fields are read depends on the save's bundle version. Versions 51 to 537 hold a single
    /// buoy layer reference, version 538 and later hold the full buoy list, and the waiting-boat
    /// UIds go into one of two holders split at version 444. Nothing is resolved until
    /// OnPostDeserialise.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset) {
        if (Game.instance.currentBundleVersion >= 51 && Game.instance.currentBundleVersion < 538) {
            offset = DataEncoder.DecodeFloorTileLayer(out this.zzz_ppMarkerBuoyLayerRef, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 538) {
            offset = DataEncoder.DecodeList<BasePortQueueBuoyLocation>(out this.queueBuoyLocations, buffer, offset);
        }
        if (Game.instance.currentBundleVersion < 444) {
            offset = DataEncoder.DecodeEntities(out ppMarkerBuoyBoatQueueUIds, buffer, offset);
        } else {
            offset = DataEncoder.DecodeEntities(out ppMarkerBuoyBoatQueueListUIds, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}

/// <summary>
/// One job that a docked boat offers an idle port worker: the item to move, the boat, and, for
/// LOAD, the storage block that receives the item.
/// </summary>
public class PortWorkerAction {
    public Type type;
    public Item item;
    public TransportBoat boat;
    public StorageBlock storageBlock;

    /// <summary>
    /// OnIdleUtilityUnit sends UNLOAD items to destination, outgoing, incoming or temporary
    /// storage. It sends LOAD items to storageBlock and UNLOAD_BUFFER items to the transport
    /// buffer.
    /// </summary>
    public enum Type {
        LOAD,
        UNLOAD,
        UNLOAD_BUFFER
    }

    public override string ToString() {
        return ReusableData.FormatString("PortWorkerAction {0}, item:{1}, boat:{2}", this.type.ToString(), this.item.ToString(), this.boat.ToString());
    }
}

/// <summary>
/// Pairs a target item with a swap item. This file defines only its ToString.
/// </summary>
public struct PortWorkerActionItemSwap {
    public Item targetItem;
    public Item swapItem;

    public override string ToString() {
        return ReusableData.FormatString("PortWorkerActionItemSwap, targetItem:{0}, swapItem:{1}", this.targetItem.ToString(), this.swapItem.ToString());
    }
}


#region Exploration Colony Ship
/// <summary>
/// Expedition state for a port: the chosen expedition, the boat assigned to it, and a running tally
/// of provision items needed against items gathered.
/// </summary>
public class BuildingPortExpeditionData : EntityDataComponent {
    Building building;
    public PortExpeditionId expeditionId;
    public event System.Action onExpeditionTypeChanged;

    /// <summary>
    /// Resolved from ppTargetBoatUId after loading. While it is set, this component is subscribed
    /// to the boat's onDestroyed, so destroying the boat clears the link.
    /// </summary>
    public TransportBoat targetBoat { get; private set; }
    /// <summary>
    /// Holds the saved boat UId, where -1 means no boat.
    /// </summary>
    private int ppTargetBoatUId;

    //Colony Ship Items
    public bool isCollectingProvisions;
    /// <summary>
    /// Written and read in the save data in this slot, between the boat UId and the collecting
    /// flag.
    /// </summary>
    private int[] zzz_ppColonyProvisionItemUIds = new int[0];
    public List<RunningCost> colonyProvisionRunningCosts = new List<RunningCost>(); //Needed: to know which items should be checked for,how much of each, and if the list needs refreshing


    public BuildingPortExpeditionData() {
        typeId = EntityDataComponent.TypeID.Building_Port_Expedition;
    }

    //Nessesary for prototype associations
    public BuildingPortExpeditionDataInfo GetInfo() {
        return this.GetInfo<BuildingPortExpeditionDataInfo>();
    }

    //Call when Data object is added to entity
    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);
        building = entity as Building;

        // Compatibility with older expedition items.
        expeditionId = PortExpeditionId.ColonyShipHarbour;
        foreach (KeyValuePair<PortExpeditionId, PortExpeditionInfo> kp in Game.instance.codex.portExpeditionsInfo.expeditionDict) {
            if (kp.Value.targetBuildingId == building.typeId) {
                expeditionId = kp.Key;
                break;
            }
        }
    }

    //Called when full dependency is required, page a save file
    public override void OnPostDeserialise(Entity entity) {
        // The boat link is restored here, after all entities exist. A UId of -1, or a boat that no
        // longer exists, leaves targetBoat null.
        base.OnPostDeserialise(entity);
        building = entity as Building;
        if (ppTargetBoatUId > -1) {
            targetBoat = Game.instance.GetEntityByUId<TransportBoat>(ppTargetBoatUId);
            if (targetBoat != null) {
                targetBoat.onDestroyed += TargetBoat_onDestroyed;
            }
        }
    }

    /// <summary>
    /// Unsubscribes from the boat's onDestroyed before teardown.
    /// </summary>
    public override void OnDestroy() {
        CancelColonyShip();
        base.OnDestroy();
    }

    public void ChangeSelectedExpeditionType(PortExpeditionId expeditionId) {
        // Sets the selected expedition and raises onExpeditionTypeChanged without arguments.
        this.expeditionId = expeditionId;
        if (this.onExpeditionTypeChanged != null) {
            this.onExpeditionTypeChanged();
        }
    }

    #region ColonyShip

    //Get Method to retrive a specifc runningcosts object by its selling item.
    public RunningCost GetRunningCost(ItemID itemTypeId) {

        // Scans from the end, so when two entries share an item type, the one at the higher index
        // is returned. Returns null if nothing matches.
        for (int i = colonyProvisionRunningCosts.Count; i-- > 0;) {
            if (colonyProvisionRunningCosts[i].cost.itemTypeId == itemTypeId) {
                return colonyProvisionRunningCosts[i];
            }
        }
        return null;
    }

    /*Called when the colony ship provisions are needed at this port
     Called on the building where the expedition will take place*/
    public void PrepareColonyShipProvisions(PortExpeditionId expeditionId) {
        Debug.LogFormat("#COLONY SHIP# - PrepareColonyShipProvisions() - expeditionType: {0}", expeditionId);
        this.expeditionId = expeditionId;
        // New costs are appended to any already in the list. Only CancelColonyProvisions and
        // ResetProvisions clear it.
        isCollectingProvisions = true;
        // Add the costs
        if (Game.instance.codex.portExpeditionsInfo.expeditionDict.TryGetValue(expeditionId, out PortExpeditionInfo expeditionInfo)) {
            List<Cost> costs = expeditionInfo.targetBuildingId.ToInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(Age.LEVEL_1, EntityDataComponent.TypeID.Building_Construction).costs;

            foreach (Cost cost in costs) {
                //Make a duplicate costs
                colonyProvisionRunningCosts.Add(new RunningCost() {
                    cost = new Cost() {
                        itemTypeId = cost.itemTypeId,
                        quantity = cost.quantity
                    },
                    currentAmount = 0
                });
            }
        }
        // Items already in expedition storage that have no destination are claimed first, from the
        // highest index down, and the scan stops as soon as every cost is met.
        List<Item> items = ReusableData.GetItemList();
        items.Clear();

        building.harbourExpeditionStorageData.GetUnassignedItems(items);
        for (int i = items.Count; i-- > 0;) {
            Item item = items[i];
            if (item.destinationBuilding == null) {
                AssignItemToProvisions(item);
                if (AreProvisionsReady()) {
                    break;
                }
            }
        }

        ReusableData.Release(items);

        // Only still-unmet provisions cause demand. Each demand, like the statistic, uses the
        // amount still needed.
        if (!AreProvisionsReady()) {
            for (int j = colonyProvisionRunningCosts.Count, i = 0; i < j; i++) {
                RunningCost runningCost = colonyProvisionRunningCosts[i];
                if (runningCost.amountNeeded <= 0) {
                    continue;
                }
                (this.entity as Building).ownerData.owner.DemandItem(this.entity as Building, runningCost.cost.itemTypeId, runningCost.amountNeeded, ItemDemandBase.SourceType.Expedition);
                building.OnAddConsumptionStat(new ItemConsumptionStat() { sourceType = ItemDemandBase.SourceType.Expedition, itemTypeId = runningCost.cost.itemTypeId, building = this.building, consumptionRate = 0.0f, amountRequired = runningCost.amountNeeded });
            }
        }
    }
    /*Called to assign an item that is being brought into the exploration port*/
    private void AssignItemToProvisions(Item item) {
        // Every running cost of the item's type is credited, so if two entries share a type, one
        // item counts toward both. The item is marked for a future colony ship port, and when an
        // entry's amountNeeded reaches exactly 0, the expedition consumption stat for that type is
        // removed.
        for (int i = colonyProvisionRunningCosts.Count; i-- > 0;) {
            RunningCost runningCost = colonyProvisionRunningCosts[i];
            if (runningCost.cost.itemTypeId == item.typeId) {
                item.SetFakeDestinationBuilding(Building.CreateFutureColonyShipPort());
                runningCost.currentAmount++;
                if (runningCost.amountNeeded == 0) {
                    building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Expedition, item.typeId);
                }
            }
        }

        // The owner is notified each time this call finds the provisions complete, even if an
        // earlier call already reported them complete.
        if (AreProvisionsReady() == true) {
            building.ownerData.owner.OnColonyBoatProvisionsReady(building);
        }
    }

    public void CheckIfNeededProvision(Item item) {
        // Credits the item through AssignItemToProvisions at most once, and only if some cost
        // wants its type.
        for (int i = colonyProvisionRunningCosts.Count; i-- > 0;) {
            if (colonyProvisionRunningCosts[i].cost.itemTypeId == item.typeId) {
                AssignItemToProvisions(item);
                break;
            }
        }
        AreProvisionsReady();
    }

    /// <summary>
    /// Gives the ratio of items in expedition storage to the total from RunningCost.GetTotalAmount,
    /// or 1 when that total is 0. For example, 15 stored out of 60 gives 0.25, and storage holding
    /// more than the total gives a value above 1.
    /// </summary>
    public float GetLoadingProgress() {
        int progressCount = building.harbourExpeditionStorageData.GetStoredItemCount();
        int provisionsCount = RunningCost.GetTotalAmount(building.portExpeditionData.colonyProvisionRunningCosts);

        float progress = 1;
        if (provisionsCount != 0) {
            progress = progressCount / (float)provisionsCount;
        }

        return progress;

    }

    /// <summary>
    /// An empty tally counts as not ready, so a port that never started provisioning is never
    /// reported ready.
    /// </summary>
    public bool AreProvisionsReady() {
        return colonyProvisionRunningCosts.Count > 0 && RunningCost.GetTotalAmountNeeded(colonyProvisionRunningCosts) == 0;
    }

    /*Gets called when expedition is cancled or boat is forced to leave nporemature*/
    public void CancelColonyProvisions() {
        // Also removes every expedition demand of the owner and every expedition consumption stat
        // of this building, and empties the expedition storage. The target boat link is kept.
        isCollectingProvisions = false;
        colonyProvisionRunningCosts.Clear();
        entity.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Expedition);
        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Expedition);
        building.harbourExpeditionStorageData.ClearItems();
    }

    /* Called to check if an item should be removed from the harbour, with is required if all provisions are not in. */
    public void CheckColonyProvisionRemoved(Item item, int itemsRemaining) {
        // Acts only when the last item leaves (itemsRemaining is 0) while a boat is assigned. The
        // removed item's cost is decremented, and then the whole provisioning is reset, including
        // the boat link.
        if (itemsRemaining == 0) {
            if (targetBoat != null) {
                for (int i = 0; i < colonyProvisionRunningCosts.Count; i++) {
                    RunningCost runningCost = colonyProvisionRunningCosts[i];
                    if (runningCost.cost.itemTypeId == item.typeId) {
                        runningCost.currentAmount--;
                    }
                }
                ResetProvisions();
            }
        }
    }

    /* Called on all ports locations where parts of the Colony Ship have been building while collection is underway*/
    private void ResetProvisions() {
        // Unlike CancelColonyProvisions, this leaves owner demands, stats and storage in place. It
        // clears only the flag, the boat link and the tally, then has the port data raise its
        // reset event.
        isCollectingProvisions = false;
        CancelColonyShip();
        colonyProvisionRunningCosts.Clear();
        building.portData.ResetColonyShipProvisions();
    }

    /* Called on the departing port to assign the boat to this port for a expedition that is going to happen */
    public void AssignColonyShip(TransportBoat boat) {
        // Subscribes to onDestroyed so that destroying the boat clears the link through
        // CancelColonyShip.
        targetBoat = boat;
        targetBoat.onDestroyed += TargetBoat_onDestroyed;
    }

    private void TargetBoat_onDestroyed(Entity obj) {
        CancelColonyShip();
    }

    /* Called when the colony ship has already targeted a boat and the activity is cancelled for some reason*/
    public void CancelColonyShip() {
        // Does nothing when no boat is linked. OnDestroy, ResetProvisions and the boat's own
        // destruction all end up here.
        if (targetBoat != null) {
            targetBoat.onDestroyed -= TargetBoat_onDestroyed;
            targetBoat = null;
        }
    }
    #endregion

    #region OVERRIDES
    /// <summary>
    /// Writes the expedition id, the boat UId (-1 if none), the item UIds from
    /// zzz_ppColonyProvisionItemUIds, the collecting flag and the running costs, in the order
    /// Deserialise reads them.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.expeditionId, buffer, offset);

        offset = DataEncoder.Encode(this.targetBoat != null ? this.targetBoat.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.zzz_ppColonyProvisionItemUIds, buffer, offset);
        offset = DataEncoder.Encode(this.isCollectingProvisions, buffer, offset);
        offset = DataEncoder.EncodeList<RunningCost>(this.colonyProvisionRunningCosts, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        // Bundles before version 1147 hold no expedition id, so expeditionId keeps whatever value
        // it already had.
        if (Game.instance.currentBundleVersion >= 1147) {
            offset = DataEncoder.Decode(out this.expeditionId, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.ppTargetBoatUId, buffer, offset);
        offset = DataEncoder.Decode(out this.zzz_ppColonyProvisionItemUIds, buffer, offset);
        offset = DataEncoder.Decode(out this.isCollectingProvisions, buffer, offset);
        offset = DataEncoder.DecodeList<RunningCost>(out this.colonyProvisionRunningCosts, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
    #endregion


}
#endregion
