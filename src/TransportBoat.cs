/*
 * Runs a cargo boat that either follows a looping list of vehicle stops (ports) or, while flagged
 * as a colony ship, loads expedition provisions at one harbour and delivers them to a new harbour
 * site. Arrival goes through ReachDestination into DockAtPort, which sets dockedPort and schedules
 * timestamp actions. ProcessAction turns those actions into CheckCurrentPortCallOrders, which
 * decides when to leave and calls TryAdvanceToNextVehicleStop and HeadToPort. While the boat is
 * docked, port workers ask OnIdlePortUnit for one load or unload job at a time. Editing a route
 * copies vehicleStops into modifyingVehicleStops with control disabled, and
 * ConfirmModifyingVehicleStops rebuilds the stops and their SeaConnections; saved uids become
 * object references in OnPostDeserialise.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;



/// <summary>
/// Adds route and colony-ship behaviour on top of Boat. The int fields prefixed pp hold uids read
/// by Deserialise until OnPostDeserialise resolves them into references; -1 means no reference.
/// </summary>
[Serializable]
public class TransportBoat : Boat
{
    public enum FulfillmentType
    {
        STANDARD,
        CUSTOM_ORDERS,
    }

    public enum ControlState
    {
        ACTIVE,
        DISABLED
    }

    /// <summary>
    /// Starts DISABLED (OnCreation) and returns to DISABLED while stops are edited. In that state
    /// OnIdlePortUnit hands out no work and CheckCurrentPortCallOrders returns at once, so a docked
    /// boat neither loads nor departs.
    /// </summary>
    public ControlState controlState { get; protected set; }

    /// <summary>
    /// ReachDestination docks on arrival only in HARBOUR_DOCK. In HARBOUR_QUEUE it retries for a
    /// free pier; NO_TARGET is set when the boat leaves a dock with no stops.
    /// </summary>
    public enum TargetMode
    {
        HARBOUR_QUEUE,
        HARBOUR_DOCK,
        NO_TARGET
    }
    public TargetMode targetMode;
    public bool isModifyingVehicleStops;

    /// <summary>
    /// Read only from bundles at version 590 or later, and resolved through the owner's transport
    /// connections in OnPostDeserialise.
    /// </summary>
    private int ppRecordingTransportConnectionUId = -1;
    [FormerlySerializedAs("recordingTransportConnection")]
    public TransportConnection zzz_recordingTransportConnection;

    /// <summary>
    /// Working copy of the route while it is being edited. Its stops can be reordered, added or
    /// removed without touching vehicleStops until ConfirmModifyingVehicleStops.
    /// </summary>
    public List<VehicleStop> modifyingVehicleStops = new List<VehicleStop>();
    /// <summary>
    /// Ordered route treated as a cycle: the stop after the last one is the first (see
    /// GetVehicleStopAfter).
    /// </summary>
    public List<VehicleStop> vehicleStops = new List<VehicleStop>();
    private int ppCurrentVehicleStopUId = -1;
    public VehicleStop currentVehicleStop;
    /// <summary>
    /// Post-incremented for every new stop, so stops get increasing uids. It is saved so that uids
    /// keep counting after a load instead of repeating.
    /// </summary>
    private int vehicleStopUIdCounter;
    /// <summary>
    /// Read only from bundles older than 537; CreateVehicleStopFromOldGame compares it with each
    /// old connection's uid to pick the current stop.
    /// </summary>
    private int zzz_ppCurrentSeaConnectionUId = -1;
    private int zzz_seaConnectionUIdCounter;

    /// <summary>
    /// Decoded only from bundles with versions 274 to 536 so that later fields are read from the
    /// right offset; nothing in this class reads it afterwards.
    /// </summary>
    private Dictionary<int, HashSet<int>> zzz_ppOtherBasePortDict = new Dictionary<int, HashSet<int>>();

    /// <summary>
    /// Raised with the new value of isModifyingVehicleStops by Start, Cancel and
    /// ConfirmModifyingVehicleStops.
    /// </summary>
    public event System.Action<bool> onModifyingVehicleStopsChanged;

    public event System.Action<TransportBoat, VehicleStop> onTempVehicleStopAdded;

    public event System.Action<TransportBoat, VehicleStop> onTempVehicleStopRemoved;

    public event System.Action<TransportBoat> onTempVehicleStopsChanged;

    public event System.Action<TransportBoat> onVehicleStopsCleared;

    /// <summary>
    /// Raised with null by Undock and with the chosen stop by TryAdvanceToNextVehicleStop.
    /// </summary>
    public event System.Action<TransportBoat, VehicleStop> onCurrentVehicleStopChanged;
    public event Action< bool > onChangeColonyShipState;
    public event Action onColonyShipTargetPortAssigned;

    public event System.Action<VehicleStop> onTransportRulesUpdated;


    /// <summary>
    /// Port the boat is currently being routed to. HeadToPort sets it, and DockAtPort clears it
    /// once docking is done.
    /// </summary>
    public Building targetPort { get; private set; }

    private int ppTargetPortUId = -1;
    private int ppDockedPortUId = -1;
    public Building dockedPort { get; private set; }

    private int ppColonyShipLoadPortUId = -1;
    private int ppColonyShipTargetPortUId = -1;
    private int ppColonyShipHomePortUId = -1;
    /// <summary>
    /// The target port is the new harbour site the colony cargo is delivered to. The home port is
    /// the harbour the colony ship loaded at, or the one it returns to after delivery.
    /// </summary>
    public Building colonyShipTargetPort { get; protected set; }
    public Building colonyShipHomePort { get; protected set; }

    /// <summary>
    /// DockAtPort sets dockedTick and departureTick; GetProgress interpolates between them and
    /// CheckCurrentPortCallOrders measures time docked from dockedTick.
    /// </summary>
    private int dockedTick;
    private int departureTick;
    public bool isColonyShip;
    /// <summary>
    /// Harbour whose expedition storage supplies colony cargo. It is subscribed to for onDestroyed
    /// so losing it cancels the expedition.
    /// </summary>
    public Building colonyShipLoadPort;
    public bool isColonyShipReadyToSail;
    [FormerlySerializedAs("targetBuildingId")]
    public BuildingID expeditionTargetBuildingId;


    /// <summary>
    /// The boat stays DISABLED after base creation; OnFinaliseConstruction switches it to ACTIVE.
    /// </summary>
    public override void OnCreation(Player owner, FloorTileLayer layer, FloorIntVector2 direction, Boat.State initialState = Boat.State.UNDER_CONSTRUCTION)
    {
        base.OnCreation(owner, layer, direction, initialState);
        controlState = ControlState.DISABLED;
    }

    /// <summary>
    /// Resolves saved uids into objects. Ports and connections come first, then the stops, and the
    /// current stop is looked up only after broken stops are pruned.
    /// </summary>
    public override void OnPostDeserialise()
    {
        base.OnPostDeserialise();

        if (ppTargetPortUId > -1)
        {
            targetPort = Game.instance.GetEntityByUId<Building>(ppTargetPortUId);
        }
        if (ppDockedPortUId > -1)
        {
            dockedPort = Game.instance.GetEntityByUId<Building>(ppDockedPortUId);
        }

        if (ppColonyShipLoadPortUId > -1)
        {
            colonyShipLoadPort = Game.instance.GetEntityByUId<Building>(ppColonyShipLoadPortUId);
            if (colonyShipLoadPort != null)
            {
                // Subscription is restored here because event handlers are not part of the saved
                // data.
                colonyShipLoadPort.onDestroyed += ColonyShipLoadPort_onDestroyed;
            }
        }

        if (ppColonyShipTargetPortUId > -1)
        {
            colonyShipTargetPort = Game.instance.GetEntityByUId<Building>(ppColonyShipTargetPortUId);
            if (colonyShipTargetPort != null)
            {
                colonyShipTargetPort.onDestroyed += ColonyShipTargetPort_onDestroyed;
            }
        }
        if (ppColonyShipHomePortUId > -1)
        {
            colonyShipHomePort = Game.instance.GetEntityByUId<Building>(ppColonyShipHomePortUId);
        }

        if (ppRecordingTransportConnectionUId > -1)
        {
            zzz_recordingTransportConnection = ownerData.owner.GetTransportConnection(ppRecordingTransportConnectionUId);
        }

        // Set by CreateVehicleStopFromOldGame while an older bundle loads; those stops have no
        // SeaConnections yet, so they are built here instead of being resolved.
        if (hasQueuedOldVehicleStops)
        {
            ProcessNewVehicleStopsFromOldGame();
        }
        else
        {
            foreach (VehicleStop vs in vehicleStops)
            {
                // Each stop resolves its own saved references and is bound to this boat.
                vs.OnPostDeserialise(this, null);
            }
            // Backwards loop so RemoveAt does not shift unvisited entries. Stops whose building
            // failed to resolve are dropped.
            int i = vehicleStops.Count;
            while (i-- > 0)
            {
                if (vehicleStops[i].building == null)
                {
                    vehicleStops.RemoveAt(i);
                }
            }

            if (ppCurrentVehicleStopUId > -1)
            {
                // If the saved current stop was just pruned, FindVehicleStopByUId finds nothing
                // and currentVehicleStop stays null.
                currentVehicleStop = FindVehicleStopByUId(ppCurrentVehicleStopUId);
            }
        }

        // Rebuilds the load candidates from saved uids and skips any item that no longer resolves.
        validItemsToLoad.Clear();
        int len = ppValidItemsToLoadUIds.Length;
        for (int i = 0; i < len; i++)
        {
            Item item = Game.instance.GetEntityByUId<Item>(ppValidItemsToLoadUIds[i]);
            if (item != null)
            {
                validItemsToLoad.Add(item);
            }
        }

        // Fixes crash from Beta 5.3
        if (IsDocked() && !timestampData.HasActionTimestamp(TimestampAction.TRANSPORT_BOAT_CHECK_DEPART))
        {
            // A docked boat loaded without a pending depart check gets one scheduled 1.0 ahead,
            // which ProcessAction turns into CheckCurrentPortCallOrders.
            timestampData.MarkNextTimestamp(TimestampAction.TRANSPORT_BOAT_CHECK_DEPART, 1.0f);
        }
    }
    /// <summary>
    /// Tears down in reverse: stops and their state first, then the dock slot, then the colony
    /// reservation at the load port, and the base class last.
    /// </summary>
    protected override void OnDestroy()
    {
        int i = vehicleStops.Count;
        while (i-- > 0)
        {
            vehicleStops[i].OnDestroy();
        }
        vehicleStops.Clear();

        if (dockedPort != null)
        {
            dockedPort.portData.UndockBoat(this);
            dockedPort = null;
        }

        if (isColonyShip)
        {
            if (colonyShipLoadPort != null)
            {
                // Cancels the port's colony ship and detaches the handler, so a later destruction
                // of the port does not call back into this boat.
                colonyShipLoadPort.portExpeditionData.CancelColonyShip();
                colonyShipLoadPort.onDestroyed -= ColonyShipLoadPort_onDestroyed;
            }
        }
        base.OnDestroy();
    }

    public override void OnFinaliseConstruction()
    {
        base.OnFinaliseConstruction();
        SetControlState(ControlState.ACTIVE);
    }

    /// <summary>
    /// Always returns true. Every call ends in OnStatesUpdated, so the dirty flag follows the new
    /// state.
    /// </summary>
    public bool SetControlState(ControlState newControlState)
    {
        controlState = newControlState;

        // If we are activating our boat while docked, let the port check whether it is still in use.
        if (controlState == ControlState.ACTIVE)
        {
            if (dockedPort != null)
            {
                dockedPort.ForceUtilityIdleCheck();
            }
        }

        // Set Dirty
        OnStatesUpdated();

        return true;
    }

    /// <summary>
    /// Position changes are reported only for an active boat in motion. Any other combination
    /// clears the dirty flag, for example a disabled boat that is still moving.
    /// </summary>
    private void OnStatesUpdated()
    {
        if (controlState == ControlState.ACTIVE && state == Boat.State.IN_MOTION)
        {
            SetDirty(EntityDirtyType.POSITION);
        }
        else
        {
            ClearDirty();
        }
    }

    /// <summary>
    /// Undocks first so the port releases the boat before the base class starts following the
    /// manual route.
    /// </summary>
    protected override void ManuallyNavigateTo(List< FloorTileLayer> route)
    {
        Undock();
        base.ManuallyNavigateTo(route);

    }

    /// <summary>
    /// Completes an arrival. It faces the boat along its pier, and either hands colony cargo to a
    /// construction site or records travel cost along the route. It then registers the boat with
    /// the port, schedules the first departure check and raises BoatDockAtPort.
    /// </summary>
    public void DockAtPort()
    {
        // Becomes the start point for GetProgress and for the docked-time limit in
        // CheckCurrentPortCallOrders.
        dockedTick = Game.instance.gameTick;

        // Harbour and other port types use the direction of the docking location reserved for this
        // boat. Harbour_Large ignores locations and faces along the building's own rotation.
        if (targetPort != null)
        {
            if (targetPort.typeId == BuildingID.Harbour)
            {
                foreach (BuildingPierDataDockingLocation loc in targetPort.pierData.dockingLocations)
                {
                    if (loc.assignedBoat == this)
                    {
                        boatLocomotorData.direction = loc.direction;
                        break;
                    }
                }
            }
            else if (targetPort.typeId == BuildingID.Harbour_Large)
            {
                boatLocomotorData.direction = targetPort.occupierData.rotation;
            }
            else
            {
                foreach (BuildingPierDataDockingLocation loc in targetPort.pierData.dockingLocations)
                {
                    if (loc.assignedBoat == this)
                    {
                        boatLocomotorData.direction = loc.direction;
                        break;
                    }
                }
            }
        }

        if (isColonyShip)
        {
            if (targetPort != null)
            {
                dockedPort = targetPort;
            }

            // A destination still UNDER_FREE_CONSTRUCTION means this arrival is the delivery to
            // the new harbour site. All cargo moves into the site's construction storage and a
            // builder is demanded there.
            if (dockedPort.state == Building.State.UNDER_FREE_CONSTRUCTION)
            {
                List<Item> items = ReusableData.GetItemList();
                storageData.GetAllStoredItems(items);
                int len = items.Count;
                // Reverse iteration over a pooled list that is released once all items have moved.
                while (len-- > 0)
                {
                    Item item = items[len];
                    storageData.RemoveItem(item);
                    dockedPort.constructionIncomingStorageData.AddItem(item, false);
                    item.AddItemAddedToStorageEvent(item.currentStorageLocation);
                }
                ReusableData.Release(items);

                Game.instance.DemandUnit(UnitID.BUILDER, dockedPort, dockedPort.ownerData.owner, -1);

                // With a home port known, the ship first gets a two-stop route between the two
                // harbours and then drops its colony role. Without one it only drops the role.
                if (colonyShipHomePort != null)
                {
                    colonyShipTargetPort.pierData.UnexpectBoat(this);
                    // Check if this is the first passenger transport route, and block arrow confirm until we left our starting port.
                    if (ownerData.owner.IsMe())
                    {
                        ownerData.owner.CheckFirstTransportRouteOverlay();
                    }
                    CreateVehicleStopsFromExpedition(colonyShipTargetPort, colonyShipHomePort);
                    UnassignFromColonyShip();
                }
                else
                {
                    colonyShipTargetPort.pierData.UnexpectBoat(this);
                    UnassignFromColonyShip();
                }
                ownerData.owner.OnColonyBoatProvisionsDelivered(this);
                // This return skips the docking bookkeeping below, so SetState, DockBoat, the
                // departure timestamp, Dock and the docking event are not run for a delivery
                // arrival.
                return;
            }
            else
            {
                // Arriving anywhere else means the colony ship reached its loading harbour. That
                // harbour becomes home, and the ship waits under manual navigation.
                colonyShipHomePort = dockedPort;
                SetNavigationType(Boat.NavigationType.MANUAL);
            }

        }
        else
        {
            // The port that is arrived at is taken from the current stop. Its own entry is removed
            // so the loop below sees only earlier ports.
            dockedPort = currentVehicleStop.building;
            entityLastDockTickDict.Remove(dockedPort);

            // Find the seaconnection this boat used to go from one port to another port.
            foreach (KeyValuePair<Entity, int> kvp in entityLastDockTickDict)
            {
                // For each earlier dock it checks that port's outgoing sea connections. Only
                // connections that end here and belong to this boat record a cost, measured as the
                // ticks since that dock. Leaving A at tick 1000 and docking here at 1450 records
                // 450.
                Building fromPort = kvp.Key as Building;
                foreach (TransportConnection transportConnection in fromPort.outgoingTransportConnections)
                {
                    SeaConnection seaConnection = transportConnection as SeaConnection;
                    if (seaConnection != null)
                    {
                        if (seaConnection.GetEndBuilding() == dockedPort)
                        {
                            if (seaConnection.boat == this)
                            {
                                seaConnection.RecordCost(Game.instance.gameTick - kvp.Value);
                            }
                        }
                    }
                }
            }
        }

        // The state becomes IDLE, the port registers the boat and the target is cleared. The dock
        // tick is stored so that the next arrival can measure its travel cost from this port.
        SetState(Boat.State.IDLE);
        dockedPort.portData.DockBoat(this);
        targetPort = null;
        entityLastDockTickDict[dockedPort] = Game.instance.gameTick;

        if (!isColonyShip)
        {
            // Schedules the first departure check one second past the default maximum dock length.
            // MarkNextTimestamp returns -1 when scheduling fails, and the log then shows the
            // stored timestamp.
            departureTick = timestampData.MarkNextTimestamp(TimestampAction.TRANSPORT_BOAT_CHECK_DEPART, this.GetInfo<BoatInfo>().defaultMaximumDockedLength + 1f);
            if (departureTick == -1)
            {
                Debug.Log("[" + Game.instance.gameTick + "]---departureTick:" + departureTick + ", timestampData.actionTimestamps[(int) TimestampAction.TRANSPORT_BOAT_CHECK_DEPART]:" + timestampData.actionTimestampDict[(int)TimestampAction.TRANSPORT_BOAT_CHECK_DEPART]);
            }
            // Evaluates departure immediately, in case nothing needs loading or unloading here.
            CheckCurrentPortCallOrders();
        }

        Dock(dockedPort);
        // Any pending route retry is cancelled, because the boat has arrived.
        timestampData.RemoveNextTimestamp(TimestampAction.TRANSPORT_BOAT_RETRY_ROUTE);

        AddEvent(EntityEvent.Type.BoatDockAtPort);
    }

    /// <summary>
    /// Leaving a boat yard only clears constructionBoatYard. Leaving a port clears the load
    /// candidates and both port-call timers, since they belong to this call. The port releases the
    /// boat, and listeners get a null current stop.
    /// </summary>
    public override void Undock()
    {
        if (constructionBoatYard != null)
        {
            constructionBoatYard = null;
            base.Undock();
            return;
        }

        if (dockedPort == null)
        {
            // Nothing to undo when the boat is not docked, so repeated calls are harmless.
            return;
        }

        base.Undock();

        validItemsToLoad.Clear();

        timestampData.RemoveNextTimestamp(TimestampAction.TRANSPORT_BOAT_RETRY_ROUTE);
        timestampData.RemoveNextTimestamp(TimestampAction.TRANSPORT_BOAT_CHECK_DEPART);

        dockedPort.portData.UndockBoat(this);
        dockedPort = null;

        if (onCurrentVehicleStopChanged != null)
        {
            onCurrentVehicleStopChanged(this, null);
        }
    }

    public bool IsDocked()
    {
        return dockedPort != null;
    }

    /// <summary>
    /// Linear scan over the route; a port that appears twice still just returns true.
    /// </summary>
    public bool DoesStopAt(Building port)
    {
        foreach (VehicleStop vs in vehicleStops)
        {
            if (vs.building == port)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Routes the boat to a port. Busy or hub ports (more than one sea connection, or any docked or
    /// expected boats) get a queue buoy; quiet ports get a direct pier reservation. Any failure
    /// schedules TRANSPORT_BOAT_RETRY_ROUTE in 5, and ProcessAction then calls HeadToPort again
    /// with targetPort.
    /// </summary>
    public void HeadToPort(Building port)
    {
        targetPort = port;

        if (dockedPort != null)
        {
            // Before leaving a Harbour_Large, the boat is moved instantly one step along the
            // harbour's rotation. For example, a rotation of (1,0) at coord (10,4) gives (11,4).
            if (dockedPort.typeId == BuildingID.Harbour_Large)
            {
                FloorTileLayer layer = boatLocomotorData.currentLayer;
                FloorIntVector2 centreCoord = layer.coord + dockedPort.occupierData.rotation;
                FloorTileLayer centreLayer = layer.GetNeighbour(centreCoord - layer.coord);
                boatLocomotorData.SetInstantlyToLayer(centreLayer, centreCoord - layer.coord);
            }
        }

        // If the harbour has more than one sea connection (hub harbours), let it handle routing logic.
        if (port.portData.GetSeaConnections().Count > 1 || port.pierData.dockedBoats.Count > 0 || port.pierData.expectedBoats.Count > 0)
        {
            // Fills the shared direction set with the docking rotation and its reverse before the
            // port picks a queue buoy.
            tempRoute.Clear();
            ReusableData.tempDirectionHash.Clear();
            ReusableData.tempDirectionHash.Add(targetMainDockingRotation);
            ReusableData.tempDirectionHash.Add(FloorIntVector2.Reverse(targetMainDockingRotation));

            if (targetPort.portData.SendBoatToAvailableQueueBuoy(this))
            {
                // Undocks only after a buoy is secured, so on failure the boat stays docked while
                // the retry is pending.
                Undock();
            }
            else
            {
                Debug.Log("[" + uid + "]----- no route 1!");
                timestampData.MarkNextTimestamp(TimestampAction.TRANSPORT_BOAT_RETRY_ROUTE, 5);
            }
        }
        else
        {
            // A null target counts as no route and also leads to a retry.
            bool foundRoute = targetPort == null ? false : TryFindDockingPiersAtTargetPort();
            if (foundRoute == false)
            {
                Debug.Log("[" + uid + "]----- no route 2! - targetPort:" + targetPort);
                timestampData.MarkNextTimestamp(TimestampAction.TRANSPORT_BOAT_RETRY_ROUTE, 5);
            }
        }
    }

    /// <summary>
    /// Returns a 0 to 1 style progress. A docked colony ship returns stored items divided by 12, so
    /// 6 items gives 0.5. A docked route boat returns the elapsed share of its dock time, and a
    /// moving boat returns the locomotor's progress.
    /// </summary>
    public float GetProgress()
    {
        if (isColonyShip)
        {
            if (dockedPort != null)
            {
                return storageData.GetStoredItemCount() * 1.0f / 12;
            }
            else
            {
                return boatLocomotorData.GetProgress();
            }
        }
        else
        {
            if (dockedPort != null)
            {
                // With dockedTick 1000, departureTick 1600 and gameTick 1300, this gives 1 -
                // 300/600 = 0.5.
                return 1 - ((departureTick - Game.instance.gameTick) * 1.0f / (departureTick - dockedTick));
            }
            else
            {
                if (state == Boat.State.IDLE)
                {
                    return 0;
                }
                if (boatLocomotorData == null)
                {
                    return 0;
                }
                return boatLocomotorData.GetProgress();
            }
        }
    }
    /// <summary>
    /// An item that has just come aboard is no longer a load candidate. The port call is
    /// re-evaluated, and a colony ship checks whether loading is complete.
    /// </summary>
    protected override void StorageData_onAddItem(EntityStorageData storageData, Item item)
    {
        base.StorageData_onAddItem(storageData, item);
        if (validItemsToLoad.Contains(item))
        {
            validItemsToLoad.Remove(item);
        }

        CheckCurrentPortCallOrders();

        if (isColonyShip)
        {
            CheckColonyShipReadyToSail();
        }
    }

    protected override void StorageData_onRemoveItem(EntityStorageData storageData, Item item, bool wasFull)
    {
        base.StorageData_onRemoveItem(storageData, item, wasFull);
        // Unloading may free port workers or leave the port idle, so the docked port is asked to
        // recheck.
        CheckCurrentPortCallOrders();

        if (IsDocked())
        {
            dockedPort.ForceUtilityIdleCheck();
        }
    }

    /// <summary>
    /// Gives an idle port worker at most one job, in this order: unload to the port, load onto the
    /// boat, then unload into the port's buffer. It returns null when the boat is disabled, moving
    /// or has no job for this worker.
    /// </summary>
    public override PortWorkerAction OnIdlePortUnit(Building port, Unit unit)
    {
        if (controlState == ControlState.DISABLED)
        {
            return null;
        }

        if (state == Boat.State.IN_MOTION)
        {
            return null;
        }

        Item itemToLoad = null;

        // Collect cargo for colony boat.
        if (isColonyShip)
        {
            StorageBlock storageBlock = null;
            // Colony loading runs only while the hold has room. HasRoom fills storageBlock, which
            // becomes the load target, and the first unassigned expedition item from the end of
            // the list is chosen.
            if (storageData.HasRoom(ref storageBlock))
            {

                List<Item> items = ReusableData.GetItemList();
                dockedPort.harbourExpeditionStorageData.GetAllStoredItems(items);
                int len = items.Count;
                while (len-- > 0)
                {
                    if (items[len].assignedUnit == null)
                    {
                        PortWorkerAction action = new PortWorkerAction();
                        action.type = PortWorkerAction.Type.LOAD;
                        action.item = items[len];
                        action.boat = this;
                        action.storageBlock = storageBlock;
                        // Every return path releases each pooled list it took; missing one would
                        // leave that list out of the pool.
                        ReusableData.Release(items);
                        return action;
                    }
                }
                ReusableData.Release(items);
            }
        }
        else
        {
            if (currentVehicleStop == null)
            {
                return null;
            }
            else
            {
                // Only workers of the port that is the current stop may work this boat.
                if (currentVehicleStop.building != unit.workerBuilding)
                {
                    return null;
                }

                StorageBlock storageBlock = null;

                // Load stuff
                validItemsToLoad.Clear();
                // Load candidates are rebuilt on every call from unassigned items in both the
                // outgoing and the incoming transport storage of the current stop.
                List<Item> checkItems = ReusableData.GetItemList();
                if (currentVehicleStop.building.transportOutgoingStorageData != null)
                {
                    currentVehicleStop.building.transportOutgoingStorageData.GetUnassignedItems(checkItems);
                }
                if (currentVehicleStop.building.transportIncomingStorageData != null)
                {
                    currentVehicleStop.building.transportIncomingStorageData.GetUnassignedItems(checkItems);
                }
                int len = checkItems.Count;
                while (len-- > 0)
                {
                    Item item = checkItems[len];

                    // Connects to boat
                    if (item.nextTransportConnection != null && item.nextTransportConnection is SeaConnection && currentVehicleStop.DoesAcceptAtAll(item.typeId))
                    {
                        // An item qualifies if its next hop is a sea connection and the stop
                        // accepts its type at all. It must also not be banned, except when headed
                        // for a storage building, and its hop must end at one of the stops later
                        // on this route.
                        bool qualifies = true;

                        // Destined to storage building.
                        if (item.destinationBuilding == null || ! item.destinationBuilding.IsStorageBuilding())
                        {
                            if (currentVehicleStop.IsBannedExceptForStorage(item.typeId))
                            {
                                qualifies = false;
                            }
                        }

                        if (qualifies)
                        {
                            Building itemPort = item.nextTransportConnection.GetEndBuilding();
                            if (currentVehicleStop.subsequentBuildingStopsHash.Contains(itemPort))
                            {
                                validItemsToLoad.Add(item);
                            }
                        }
                    }
                }
                ReusableData.Release(checkItems);

                // Unload stuff
                BuildingStorageData storageDataToCheck = dockedPort.transportIncomingStorageData == null ? dockedPort.temporaryStorageData : dockedPort.transportIncomingStorageData;

                // Incoming overflow holds items that can be unloaded now. Outgoing overflow holds
                // items whose port storage is full and that may go to the buffer instead.
                List<Item> incomingOverflowItems = ReusableData.GetItemList();
                List<Item> outgoingOverflowItems = ReusableData.GetItemList();

                List<Item> destinedItemsToBeMoved = ReusableData.GetItemList();
                // Only unassigned items aboard are examined, so items already taken by a worker
                // are not offered twice.
                storageData.GetUnassignedItems(destinedItemsToBeMoved);
                len = destinedItemsToBeMoved.Count;
                while (len-- > 0)
                {
                    Item destinedItem = destinedItemsToBeMoved[len];
                    // Determine if the item is on this port heading for the next one, don't remove it if it's on the last hop.
                    if (destinedItem.nextTransportConnection != null)
                    {
                        // Considers only items whose next hop ends at this port. Items for later
                        // ports stay aboard.
                        Building potentialTargetStorageBuilding = destinedItem.nextTransportConnection.GetEndBuilding();
                        if (potentialTargetStorageBuilding == dockedPort)
                        {
                            // Check if it is to be exported further.
                            if (potentialTargetStorageBuilding.IsUnderConstruction() == false || destinedItem.destinationBuilding == potentialTargetStorageBuilding)
                            {
                                // The item is checked against outgoing storage if its hop after
                                // this one is by sea, and against incoming storage otherwise.
                                // storageDataToCheck is reassigned for each item.
                                if (destinedItem.nextAfterTransportConnection != null && destinedItem.nextAfterTransportConnection.type == TransportConnection.Type.SEA)
                                {
                                    storageDataToCheck = dockedPort.transportOutgoingStorageData;
                                }
                                else
                                {
                                    storageDataToCheck = dockedPort.transportIncomingStorageData;
                                }

                                if (storageDataToCheck.HasRoom())
                                {
                                    incomingOverflowItems.Add(destinedItem);
                                }
                                else
                                {
                                    // A full port storage sends the item to the buffer list only
                                    // while the buffer holds fewer than 2.
                                    if (dockedPort.transportBufferStorageData.GetTotalAmount() < 2)
                                    {
                                        outgoingOverflowItems.Add(destinedItem);
                                    }
                                }
                            }
                        }
                    }
                }

                if (incomingOverflowItems.Count > 0)
                {
                    // Items bound for prioritised destinations go first, then lower
                    // itemTransportPriorities values, then lower uid. For example, with priorities
                    // 3 and 1, the item whose type has 1 is unloaded first.
                    incomingOverflowItems.Sort(delegate (Item item1, Item item2)
                    {
                        bool is1Prioritised = item1.destinationBuilding != null && item1.destinationBuilding.isPrioritised;
                        bool is2Prioritised = item2.destinationBuilding != null && item2.destinationBuilding.isPrioritised;

                        if (is1Prioritised != is2Prioritised)
                        {
                            if (is1Prioritised)
                                return -1;
                            else if (is2Prioritised)
                                return 1;
                        }

                        int order1 = ownerData.owner.itemTransportPriorities[item1.typeId];
                        int order2 = ownerData.owner.itemTransportPriorities[item2.typeId];

                        if (order1 < order2) { return -1; }
                        if (order1 > order2) { return 1; }
                        return item1.uid.CompareTo(item2.uid);
                    });

                    itemToLoad = incomingOverflowItems[0];
                    ReusableData.Release(incomingOverflowItems);
                    ReusableData.Release(outgoingOverflowItems);
                    ReusableData.Release(destinedItemsToBeMoved);
                    // The worker takes the item from the boat storage block where it currently
                    // sits.
                    return new PortWorkerAction { type = PortWorkerAction.Type.UNLOAD, item = itemToLoad, boat = this, storageBlock = itemToLoad.currentStorageLocation.storageBlock };
                }
                ReusableData.Release(incomingOverflowItems);
                ReusableData.Release(destinedItemsToBeMoved);

                // Fill up the empty spaces in the boat
                if (validItemsToLoad.Count > 0 && storageData.HasRoom(ref storageBlock))
                {
                    // Same ordering as the unload sort, except that ties on priority go to the
                    // higher uid.
                    validItemsToLoad.Sort(delegate (Item item1, Item item2)
                    {
                        bool is1Prioritised = item1.destinationBuilding != null && item1.destinationBuilding.isPrioritised;
                        bool is2Prioritised = item2.destinationBuilding != null && item2.destinationBuilding.isPrioritised;

                        if (is1Prioritised != is2Prioritised)
                        {
                            if (is1Prioritised)
                                return -1;
                            else if (is2Prioritised)
                                return 1;
                        }

                        int order1 = ownerData.owner.itemTransportPriorities[item1.typeId];
                        int order2 = ownerData.owner.itemTransportPriorities[item2.typeId];

                        if (order1 < order2) { return -1; }
                        if (order1 > order2) { return 1; }
                        if (item1.uid > item2.uid) { return -1; }
                        return 1;
                    });

                    itemToLoad = validItemsToLoad[0];
                    ReusableData.Release(outgoingOverflowItems);
                    // storageBlock is the free block in the boat found by HasRoom above.
                    return new PortWorkerAction { type = PortWorkerAction.Type.LOAD, item = itemToLoad, boat = this, storageBlock = storageBlock };
                }

                if (outgoingOverflowItems.Count > 0 && validItemsToLoad.Count > 0)
                {
                    // Buffer unloading happens only when items are also waiting to load and the
                    // buffer has a free block.
                    itemToLoad = outgoingOverflowItems[0];
                    if (dockedPort.transportBufferStorageData.HasRoom(ref storageBlock))
                    {
                        ReusableData.Release(outgoingOverflowItems);
                        return new PortWorkerAction { type = PortWorkerAction.Type.UNLOAD_BUFFER, item = itemToLoad, boat = this, storageBlock = storageBlock };
                    }
                }
                ReusableData.Release(outgoingOverflowItems);
            }
        }
        return null;
    }

    /// <summary>
    /// Turns the boat into a colony ship for the expedition at port. It records the expedition's
    /// target building type and watches the port for destruction. If the boat is already docked
    /// there, it switches to manual, sets the port as home and asks the port to recheck workers;
    /// otherwise it sails to the port.
    /// </summary>
    public void AssignToColonyShip(Building port)
    {
        isColonyShip = true;

        if (Game.instance.codex.portExpeditionsInfo.expeditionDict.TryGetValue(port.portExpeditionData.expeditionId, out PortExpeditionInfo portExpeditionInfo))
        {
            expeditionTargetBuildingId = portExpeditionInfo.targetBuildingId;
        }
        colonyShipLoadPort = port;
        colonyShipLoadPort.onDestroyed += ColonyShipLoadPort_onDestroyed;
        SetControlState(ControlState.ACTIVE);

        Debug.Log("AssignToColonyShip() ---dockedPort:" + dockedPort);

        if (dockedPort != port)
        {
            HeadToPort(port);
        }
        else
        {
            SetNavigationType(Boat.NavigationType.MANUAL);
            colonyShipHomePort = dockedPort;
            port.ForceUtilityIdleCheck();
        }


        // Notify boat
        if (ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshIdleBoatAlert();
        }
        if (onChangeColonyShipState != null)
        {
            onChangeColonyShipState(isColonyShip);
        }
    }

    /// <summary>
    /// Losing the load port cancels the whole expedition.
    /// </summary>
    private void ColonyShipLoadPort_onDestroyed(Entity obj)
    {
        CancelExpedition();
    }

    /// <summary>
    /// Latches once ready. Readiness requires the home port's expedition storage to be empty and no
    /// items still on their way into this boat, after which the load port subscription is dropped.
    /// </summary>
    public void CheckColonyShipReadyToSail()
    {
        if (isColonyShipReadyToSail)
        {
            return;
        }

        if (colonyShipHomePort != null && colonyShipHomePort.harbourExpeditionStorageData.IsEmpty() && storageData.GetDestinedItemCount() == 0)
        {
            isColonyShipReadyToSail = true;

            ownerData.owner.OnColonyBoatProvisionsLoaded(this);

            if (colonyShipLoadPort != null)
            {
                colonyShipLoadPort.onDestroyed -= ColonyShipLoadPort_onDestroyed;
                colonyShipLoadPort = null;
            }

            // Notify boat
            if (onChangeColonyShipState != null)
            {
                onChangeColonyShipState(isColonyShip);
            }
        }
    }

    /// <summary>
    /// Clears every colony field and detaches both port handlers, leaving the boat an ordinary
    /// transport boat with its existing stops.
    /// </summary>
    public void UnassignFromColonyShip()
    {
        isColonyShip = false;
        isColonyShipReadyToSail = false;
        colonyShipHomePort = null;

        if (colonyShipLoadPort != null)
        {
            colonyShipLoadPort.onDestroyed -= ColonyShipLoadPort_onDestroyed;
            colonyShipLoadPort = null;
        }
        if (colonyShipTargetPort != null)
        {
            colonyShipTargetPort.onDestroyed -= ColonyShipTargetPort_onDestroyed;
            colonyShipTargetPort = null;
        }

        // Notify boat
        if (ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshIdleBoatAlert();
        }
        if (onChangeColonyShipState != null)
        {
            onChangeColonyShipState(isColonyShip);
        }
    }

    /// <summary>
    /// Sends the loaded colony ship to a new harbour site. It removes the site's item demands and
    /// raises its construction storage capacity to 40. Each cargo item is then tagged with the site
    /// as destination, flagged as construction supply when its type matches a needed running cost.
    /// </summary>
    public void AssignNewHarbourToColonyShip(Building port)
    {
        Debug.Log("AssignNewHarbourToColonyShip - port:" + port);

        colonyShipTargetPort = port;
        colonyShipTargetPort.onDestroyed += ColonyShipTargetPort_onDestroyed;

        colonyShipTargetPort.ownerData.owner.RemoveItemDemands(colonyShipTargetPort);
        colonyShipTargetPort.ownerData.owner.RemoveItemCategoryDemands(colonyShipTargetPort);

        // Generate boat cargo to nominate the new harbour.
        List<RunningCost> runningCosts = RunningCost.Clone(colonyShipTargetPort.constructionData.runningCosts);
        colonyShipTargetPort.constructionIncomingStorageData.capacity = 40;

        List<Item> items = ReusableData.GetItemList();
        storageData.GetAllStoredItems(items);
        int len = items.Count;
        while (len-- > 0)
        {
            Item item = items[len];
            bool hasAssignedConstruction = false;
            int size = runningCosts.Count;
            while (size-- > 0)
            {
                // The match scans cost entries from the end and takes the first with amountNeeded
                // above 0 and the same item type. It bumps currentAmount on the list from
                // RunningCost.Clone.
                if (runningCosts[size].amountNeeded > 0 && item.typeId == runningCosts[size].cost.itemTypeId)
                {
                    runningCosts[size].currentAmount++;
                    hasAssignedConstruction = true;
                    break;
                }
            }

            if (hasAssignedConstruction)
            {
                item.SetDestinationBuilding(colonyShipTargetPort, new List<TransportConnection>(), 0, ItemDemandBase.Type.Item_Type, ItemDemandBase.SourceType.Construction, true);
            }
            else
            {
                item.SetDestinationBuilding(colonyShipTargetPort, new List<TransportConnection>(), 0, ItemDemandBase.Type.Item_Type, ItemDemandBase.SourceType.None, false);
            }
        }
        ReusableData.Release(items);

        // Automatic navigation is needed so that ReachDestination docks the boat at the site.
        SetNavigationType(Boat.NavigationType.AUTOMATIC);

        HeadToPort(port);

        if (onColonyShipTargetPortAssigned != null)
        {
            onColonyShipTargetPortAssigned();
        }
    }
    /// <summary>
    /// The handler is detached before the destroy call, so ColonyShipTargetPort_onDestroyed cannot
    /// run for this destruction even if the destroy raises onDestroyed.
    /// </summary>
    public void CancelNewHarbour()
    {
        if (colonyShipTargetPort != null)
        {
            colonyShipTargetPort.onDestroyed -= ColonyShipTargetPort_onDestroyed;
            Game.instance.DestroyBuilding(colonyShipTargetPort);
            colonyShipTargetPort = null;
        }
    }
    /// <summary>
    /// The target site is gone, so cargo keeps its items but loses their destination. The ship
    /// stops under manual navigation, waiting for a new site.
    /// </summary>
    private void ColonyShipTargetPort_onDestroyed(Entity obj)
    {
        if (colonyShipTargetPort != null)
        {
            colonyShipTargetPort.onDestroyed -= ColonyShipTargetPort_onDestroyed;
            colonyShipTargetPort = null;
        }
        ReusableData.tempItems.Clear();
        storageData.GetAllStoredItems(ReusableData.tempItems);
        int len = ReusableData.tempItems.Count;
        while (len-- > 0)
        {
            ReusableData.tempItems[len].UnsetDestinationBuilding();
        }
        SetNavigationType(Boat.NavigationType.MANUAL);
        boatLocomotorData.Stop();

        // Notify boat
        if (onChangeColonyShipState != null)
        {
            onChangeColonyShipState(isColonyShip);
        }
    }

    /// <summary>
    /// Cancels the expedition completely. It frees queue and pier reservations at the load port,
    /// destroys the target site and every item aboard, and drops the colony role. The boat is left
    /// idle under automatic navigation.
    /// </summary>
    public void CancelExpedition()
    {
        if (colonyShipLoadPort != null)
        {
            colonyShipLoadPort.portData.ClearQueueBuoysBoatEntry(this, false);
            colonyShipLoadPort.pierData.UnexpectBoat(this);
            colonyShipLoadPort.portExpeditionData.CancelColonyShip();
            colonyShipLoadPort.onDestroyed -= ColonyShipLoadPort_onDestroyed;
            colonyShipLoadPort = null;

        }
        if (colonyShipTargetPort != null)
        {
            colonyShipTargetPort.onDestroyed -= ColonyShipTargetPort_onDestroyed;
            Game.instance.DestroyBuilding(colonyShipTargetPort);
            colonyShipTargetPort = null;
        }

        List<Item> items = ReusableData.GetItemList();
        storageData.GetAllStoredItems(items);
        int len = items.Count;
        while (len-- > 0)
        {
            Item item = items[len];
            Game.instance.DestroyItem(ownerData.owner, item, false);

        }
        ReusableData.Release(items);
        UnassignFromColonyShip();
        SetNavigationType(Boat.NavigationType.AUTOMATIC);
        boatLocomotorData.Stop();
        SetState(Boat.State.IDLE);

        // Notify boat
        if (onChangeColonyShipState != null)
        {
            onChangeColonyShipState(isColonyShip);
        }
    }

    /// <summary>
    /// Control is disabled first so the boat takes no new work while editing. The working list
    /// holds clones, so edits do not change the live stops.
    /// </summary>
    public void StartModifyingVehicleStops()
    {
        SetControlState(ControlState.DISABLED);

        isModifyingVehicleStops = true;

        modifyingVehicleStops.Clear();
        foreach (VehicleStop vs in vehicleStops)
        {
            modifyingVehicleStops.Add(vs.Clone());
        }

        if (onModifyingVehicleStopsChanged != null)
        {
            onModifyingVehicleStopsChanged(isModifyingVehicleStops);
        }
    }

    /// <summary>
    /// Discards the edits and reactivates the boat. The port call is re-evaluated at once because
    /// departure checks were skipped while it was disabled.
    /// </summary>
    public void CancelModifyingVehicleStops()
    {
        SetControlState(ControlState.ACTIVE);
        CheckCurrentPortCallOrders();

        modifyingVehicleStops.Clear();
        isModifyingVehicleStops = false;

        if (onModifyingVehicleStopsChanged != null)
        {
            onModifyingVehicleStopsChanged(isModifyingVehicleStops);
        }
    }

    public void AddModifyingVehicleStop(Building port)
    {
        VehicleStop vs = new VehicleStop();
        // The new stop takes the next counter value as its uid.
        vs.OnCreation(vehicleStopUIdCounter++, this, null, port);
        modifyingVehicleStops.Add(vs);

        if (onTempVehicleStopAdded != null)
        {
            onTempVehicleStopAdded(this, vs);
        }
    }

    /// <summary>
    /// dir 1 moves the stop one place later and -1 one place earlier. Any other value only raises
    /// the change event.
    /// </summary>
    public void MoveModifyingVehicleStop(VehicleStop targetVehicleStop, int dir)
    {
        int i = modifyingVehicleStops.Count;
        while (i-- > 0)
        {
            if (modifyingVehicleStops[i] == targetVehicleStop)
            {
                if (dir == 1)
                {
                    modifyingVehicleStops.RemoveAt(i);
                    modifyingVehicleStops.Insert(i + 1, targetVehicleStop);
                }
                else if (dir == -1)
                {
                    modifyingVehicleStops.RemoveAt(i);
                    modifyingVehicleStops.Insert(i - 1, targetVehicleStop);
                }

                if (onTempVehicleStopsChanged != null)
                {
                    onTempVehicleStopsChanged(this);
                }
                return;
            }
        }
    }

    public void RemoveModifyingVehicleStop(VehicleStop doomedVehicleStop)
    {
        modifyingVehicleStops.Remove(doomedVehicleStop);

        if (onTempVehicleStopRemoved != null)
        {
            onTempVehicleStopRemoved(this, doomedVehicleStop);
        }
    }

    /// <summary>
    /// Replaces the route with the given stops. It keeps the current stop if its port survives,
    /// destroys and rebuilds every SeaConnection, and destroys cargo that no longer has a route. It
    /// then reroutes items at the old ports and picks the next stop. Always returns true.
    /// </summary>
    public bool ConfirmModifyingVehicleStops(List<VehicleStop> _modifyingVehicleStops, bool isCreatedFromExpedition = false)
    {
        // The port of the current stop before the change, used to find a kept current stop and to
        // release the pier reservation later.
        Building previousVehicleStopTargetPort = currentVehicleStop?.building;

        currentVehicleStop = null;

        // Collect the harbours of the old stops so their stored items can be rerouted afterwards.
        List<Building> oldStops = new List<Building>();
        // The set removes duplicates, so each old port is rechecked only once even if the route
        // visited it twice.
        HashSet<Building> insertedHash = new HashSet<Building>();
        foreach (VehicleStop vs in vehicleStops)
        {
            if (insertedHash.Add(vs.building))
            {
                oldStops.Add(vs.building);
            }
        }

        // Check if any of the modifying vehicle find a new current vehicle., if not then clear all.
        Building stopThatIsCurrentAndBeingKept = null;
        // The queue-buoy entry is kept only for the current port, and only when some new stop
        // still visits it.
        if (_modifyingVehicleStops.Exists((VehicleStop stop) =>
        {
            return stop.building == previousVehicleStopTargetPort;
        }))
        {
            stopThatIsCurrentAndBeingKept = previousVehicleStopTargetPort;
        }

        // Destroys every old outgoing connection and empties vehicleStops before the new stops are
        // added.
        ClearVehicleStops(stopThatIsCurrentAndBeingKept);


        // The passed stop objects themselves are added; callers passing vehicleStops must pass a
        // copy, because it was just emptied.
        foreach (VehicleStop newVs in _modifyingVehicleStops)
        {
            vehicleStops.Add(newVs);
        }

        int len = vehicleStops.Count;
        for (int i = 0; i < len; i++)
        {
            VehicleStop vs = vehicleStops[i];

            // recalculate route
            if (previousVehicleStopTargetPort != null)
            {
                // If the old current port appears more than once, the last matching stop becomes
                // current.
                if (vs.building == previousVehicleStopTargetPort)
                {
                    currentVehicleStop = vs;
                }
            }

            // Find SeaConnection leading to the next building stop.
            insertedHash.Remove(vs.building);
            // Walks forward around the cycle from stop i, adding a connection from it to each
            // later stop until it meets the same port again or returns to i, with at most 40
            // steps. Stops A,B,C give A→B, A→C, B→C, B→A, C→A and C→B. Stops A,B,A,C give only A→B
            // from the first stop.
            int j = i;
            int verifyCount = 40;
            while (verifyCount-- > 0)
            {
                j++;
                if (j >= len) j = 0;
                if (j == i)
                {
                    break;
                }

                if (vehicleStops[j].building == vs.building)
                {
                    break;
                }

                SeaConnection seaConnection = new SeaConnection();
                seaConnection.OnCreation(this, vs, vs.building, vehicleStops[j].building);
                ownerData.owner.OnCreateTransportConnection(seaConnection);
            }
        }

        // Any item aboard whose next hop does not end at a port on the new route is destroyed as
        // unroutable.
        List<Item> items = ReusableData.GetItemList();
        storageData.GetAllItems(items);
        foreach (Item item in items)
        {
            bool hasRoute = false;
            if (item.nextTransportConnection != null)
            {
                if (DoesStopAt(item.nextTransportConnection.GetEndBuilding()))
                {
                    hasRoute = true;
                }
            }

            if (hasRoute == false)
            {
                Game.instance.DestroyUnroutableItem(ownerData.owner, item, item.destinationBuilding, this, true);
            }
        }
        ReusableData.Release(items);

        // Reroute all existing items through the new route.

        foreach (Building oldStop in oldStops)
        {
            // Items waiting at ports of the old route are rerouted by sea now that the connections
            // have changed.
            oldStop.RecheckStoredItemRoutes(TransportConnection.Type.SEA);
        }

        // Before leaving construction mode, let's first not use the isModifyingVehicleStop to prevent the creating of new route under the car in motion
        if (isCreatedFromExpedition)
        {
            // The expedition path advances from the stop that matched the previous port, so the
            // boat heads for the other harbour.
            TryAdvanceToNextVehicleStop(null);
        }
        else
        {

            if (currentVehicleStop == null)
            {
                // No current stop was kept, so the route starts at its first stop. A boat at sea
                // heads there straight away.
                currentVehicleStop = vehicleStops[0];
                if (IsDocked() == false)
                {
                    TryAdvanceToNextVehicleStop(currentVehicleStop);
                }
                else if (currentVehicleStop.building != dockedPort)
                {
                    // A boat docked at a different port first releases the storage slots its
                    // destined items were expected in, then sets off.
                    List<Item> destinedItems = ReusableData.GetItemList();
                    storageData.GetAllDestinedItems(destinedItems);
                    int size2 = destinedItems.Count;
                    while (size2-- > 0)
                    {
                        Item item = destinedItems[size2];
                        if (item.nextStorageLocation != null)
                        {
                            item.nextStorageLocation.storageBlock.UnExpectItem(item, item.nextStorageLocation);
                            item.nextStorageLocation = null;
                        }
                    }
                    ReusableData.Release(destinedItems);

                    TryAdvanceToNextVehicleStop(currentVehicleStop);
                }
            }
            else
            {
                // A kept stop with no queued route while at sea means the boat was about to leave,
                // so it advances.
                if (boatLocomotorData.floorTileLayerSubSequenceQueue.Count == 0 && ! IsDocked())
                {
                    // If boat is just about to leave but the docked amount hasn't yet been assigned, just go to the next port.
                    TryAdvanceToNextVehicleStop(null);
                }
            }
        }

        // We should only unexpect the boat if the boat is not heading at its current target port. So this boat may be redockking at the same port.
        if (previousVehicleStopTargetPort != null)
        {
            // Unexpects the boat at the old port only when the current stop moved to a different
            // port.
            if (currentVehicleStop != null)
            {
                if (currentVehicleStop.building != previousVehicleStopTargetPort)
                {
                    previousVehicleStopTargetPort.pierData.UnexpectBoat(this);
                }
            }
        }

        modifyingVehicleStops.Clear();
        isModifyingVehicleStops = false;

        SetControlState(ControlState.ACTIVE);

        // New connections can open or close routes, so all of the owner's demands and exports are
        // rechecked.
        ownerData.owner.RecheckAllItemDemands();
        ownerData.owner.RecheckAllItemExports();

        if (IsDocked())
        {
            // Evaluates the port call at once, since checks were skipped while the boat was
            // disabled.
            CheckCurrentPortCallOrders();
        }

        // Notify boat
        if (ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshIdleBoatAlert();
        }

        if (onModifyingVehicleStopsChanged != null)
        {
            onModifyingVehicleStopsChanged(isModifyingVehicleStops);
        }
        return true;
    }

    /// <summary>
    /// Builds a two-stop route and marks the first stop current before confirming, so Confirm
    /// treats homePort as the previous port and advances from it.
    /// </summary>
    public void CreateVehicleStopsFromExpedition(Building homePort, Building targetPort)
    {
        modifyingVehicleStops.Clear();

        VehicleStop vs = currentVehicleStop = new VehicleStop();
        vs.OnCreation(vehicleStopUIdCounter++, this, null, homePort);
        modifyingVehicleStops.Add(vs);

        vs = new VehicleStop();
        vs.OnCreation(vehicleStopUIdCounter++, this, null, targetPort);
        modifyingVehicleStops.Add(vs);

        ConfirmModifyingVehicleStops(modifyingVehicleStops, true);
    }

    /// <summary>
    /// Converts one saved sea connection into a stop at its start port. Connections for these stops
    /// are built later in OnPostDeserialise via ProcessNewVehicleStopsFromOldGame.
    /// </summary>
    public void CreateVehicleStopFromOldGame(SeaConnection seaConnection)
    {
        VehicleStop vs = new VehicleStop();
        vs.OnCreation(vehicleStopUIdCounter++, this, null, seaConnection.GetStartBuilding());
        vehicleStops.Add(vs);

        if (seaConnection.uid == zzz_ppCurrentSeaConnectionUId)
        {
            currentVehicleStop = vs;
        }

        hasQueuedOldVehicleStops = true;
    }

    /// <summary>
    /// Creates the same cyclic connections as ConfirmModifyingVehicleStops for stops loaded from
    /// older bundles, passing true as the extra creation flag. It does not clear anything first.
    /// </summary>
    private void ProcessNewVehicleStopsFromOldGame()
    {
        int len = vehicleStops.Count;
        for (int i = 0; i < len; i++)
        {
            VehicleStop vs = vehicleStops[i];

            // Find SeaConnection leading to the next building stop.
            int j = i;
            int verifyCount = 40;
            while (verifyCount-- > 0)
            {
                j++;
                if (j >= len) j = 0;
                if (j == i)
                {
                    break;
                }

                if (vehicleStops[j].building == vs.building)
                {
                    break;
                }

                SeaConnection seaConnection = new SeaConnection();
                seaConnection.OnCreation(this, vs, vs.building, vehicleStops[j].building, true);
                ownerData.owner.OnCreateTransportConnection(seaConnection);
            }
        }
    }

    /// <summary>
    /// Searches live stops before working stops, so a uid present in both returns the live one.
    /// </summary>
    public VehicleStop FindVehicleStopByUId(int uid)
    {
        foreach (VehicleStop vs in vehicleStops)
        {
            if (vs.uid == uid)
            {
                return vs;
            }
        }
        foreach (VehicleStop vs in modifyingVehicleStops)
        {
            if (vs.uid == uid)
            {
                return vs;
            }
        }
        return null;
    }


    /// <summary>
    /// Removes the route completely. It snapshots the old stops first, destroys connections and all
    /// stored items, and schedules a small move out of the dock. Each old port then rechecks its
    /// items once and clears this boat's queue-buoy entries.
    /// </summary>
    public void ClearAllVehicleStops()
    {
        Debug.LogFormat("ClearAllVehicleStops");
        // A copy, because ClearVehicleStops empties the live list but the ports are still needed
        // below.
        List<VehicleStop> affectedVehicleStops = new List<VehicleStop>(this.vehicleStops);

        ClearVehicleStops();

        // Destined items should become undestined after clearing all stops
        storageData.DestroyStoredItems( true, null);

        int len;
        if (IsDocked() == false)
        {
            // At sea the boat stops and goes idle. A leave-dock action is scheduled only if it had
            // a main docking layer.
            boatLocomotorData.Stop();
            SetState(Boat.State.IDLE);

            // Move the boat a bit away from the port, ensuring the port is no longer utilityinuse.
            Debug.Log("targetMainDockingLayer:" + targetMainDockingLayer);
            if (targetMainDockingLayer != null)
            {
                timestampData.MarkNextTimestamp(TimestampAction.TRANSPORT_BOAT_LEAVE_DOCK, 1);
            }
        }
        else
        {
            List<Item> destinedItems = ReusableData.GetItemList();
            storageData.GetAllDestinedItems(destinedItems);
            len = destinedItems.Count;
            while (len-- > 0)
            {
                Item item = destinedItems[len];
                if (item.nextStorageLocation != null)
                {
                    item.nextStorageLocation.storageBlock.UnExpectItem(item, item.nextStorageLocation);
                    item.nextStorageLocation = null;
                }
            }
            ReusableData.Release(destinedItems);

            // Move the boat a bit away from the port, ensuring the port is no longer utilityinuse.
            timestampData.MarkNextTimestamp(TimestampAction.TRANSPORT_BOAT_LEAVE_DOCK, 1);
        }

        // Shared scratch set; clearing it makes each port recheck routes only once below.
        usedPortsHash.Clear();

        len = affectedVehicleStops.Count;
        for (int i = 0; i < len; i++)
        {
            VehicleStop vs = affectedVehicleStops[i];

            if (usedPortsHash.Add(vs.building))
            {
                vs.building.RecheckStoredItemRoutes(TransportConnection.Type.SEA);
            }

            Building port = vs.building;

            port.portData?.ClearQueueBuoysBoatEntry(this, false);


        }

        if (currentVehicleStop != null)
        {
            // currentVehicleStop still points at the removed stop here, so its port can release
            // the pier expectation before the reference is cleared.
            currentVehicleStop.building.pierData.UnexpectBoat(this);
        }
        currentVehicleStop = null;


        if (ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshIdleBoatAlert();
        }

        // Notify boat
        if (onVehicleStopsCleared != null)
        {
            onVehicleStopsCleared(this);
        }
    }

    /// <summary>
    /// Goes through the stops in reverse. It clears this boat's queue-buoy entries at each port,
    /// passing true only for the kept current port, then destroys every outgoing connection through
    /// the owner.
    /// </summary>
    private void ClearVehicleStops(Building stopThatIsCurrentAndBeingKept = null)
    {
        // Destroy connections.
        int len = vehicleStops.Count;
        while (len-- > 0)
        {
            Building port = vehicleStops[len].building;
            port.portData?.ClearQueueBuoysBoatEntry(this, (stopThatIsCurrentAndBeingKept != null && stopThatIsCurrentAndBeingKept == port));

            List<TransportConnection> outgoingTransportConnections = vehicleStops[len].outgoingTransportConnections;
            int size = outgoingTransportConnections.Count;
            while (size-- > 0)
            {
                ownerData.owner.DestroyTransportConnection(outgoingTransportConnections[size], TransportConnectionRemovalSource.VEHICLE);
            }
        }
        vehicleStops.Clear();
    }

    /// <summary>
    /// Drops every stop that owned the destroyed connection and then collapses duplicates. The
    /// remaining route is rebuilt, or cleared if one stop or none is left. A,B,C losing B's
    /// connection becomes A,C and is rebuilt.
    /// </summary>
    public void OnSeaConnectionDestroyed(SeaConnection doomedSeaConnection)
    {
        // This boat must also remove an vehicle stop is the destroyed sea connection is one of its outgoingconnections;
        // Use negative loop
        int i = vehicleStops.Count;
        while (i-- > 0)
        {
            if (vehicleStops[i].outgoingTransportConnections.Contains(doomedSeaConnection))
            {
                vehicleStops.RemoveAt(i);
            }
        }

        // Merges adjacent stops at the same port that the removal may have created. A,B,A with B
        // removed becomes A,A and then A.
        i = vehicleStops.Count - 1;
        while (i-- > 0)
        {
            if (vehicleStops[i].building == vehicleStops[i + 1].building)
            {
                vehicleStops.RemoveAt(i + 1);
            }
        }
        // Remove copy of the starting port at the last position.
        if (vehicleStops.Count > 1)
        {
            if (vehicleStops[0].building == vehicleStops[vehicleStops.Count - 1].building)
            {
                vehicleStops.RemoveAt(vehicleStops.Count - 1);
            }
        }

        if (vehicleStops.Count > 1)
        {
            // Passes a copy, because Confirm empties vehicleStops before adding the stops it is
            // given.
            ConfirmModifyingVehicleStops(new List<VehicleStop>(vehicleStops));
        }
        else
        {
            ClearAllVehicleStops();
        }
    }

    public VehicleStop GetNextVehicleStop()
    {
        return GetVehicleStopAfter(currentVehicleStop);
    }

    /// <summary>
    /// Returns the stop after the given one, wrapping from the last to the first. It returns null
    /// with fewer than two stops or when the stop is not in the route.
    /// </summary>
    public VehicleStop GetVehicleStopAfter(VehicleStop checkVehicleStop)
    {
        int count = vehicleStops.Count;
        if (count < 2)
        {
            return null;
        }
        for (int i = 0; i < count; i++)
        {
            if (vehicleStops[i] == checkVehicleStop)
            {
                if (i == count - 1)
                {
                    return vehicleStops[0];
                }
                else
                {
                    return vehicleStops[i + 1];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the first stop at the docked port and returns the stop after it, wrapping; it returns
    /// null if no stop is at that port.
    /// </summary>
    private VehicleStop GetNextVehicleStopAfterDockedPort()
    {
        int count = vehicleStops.Count;
        for (int i = 0; i < count; i++)
        {
            if (vehicleStops[i].building == dockedPort)
            {
                if (i == count - 1)
                {
                    return vehicleStops[0];
                }
                else
                {
                    return vehicleStops[i + 1];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the next stop, or the override. If that stop is the port the boat is docked at, it
    /// skips ahead past it. With nothing found it falls back to the first stop, sets it current and
    /// heads there. Returns false only when the route is empty.
    /// </summary>
    public bool TryAdvanceToNextVehicleStop(VehicleStop overrideStop = null)
    {
        VehicleStop nextVehicleStop = null;
        if (overrideStop == null)
        {
            nextVehicleStop = GetNextVehicleStop();
        }
        else
        {
            nextVehicleStop = overrideStop;
        }

        // Skip the station the boat is currently on. Take the some next outgoings for the next stop.
        Building building = nextVehicleStop?.building;

        if (building == dockedPort)
        {
            nextVehicleStop = GetNextVehicleStopAfterDockedPort();
        }

        if (nextVehicleStop == null)
        {
            if (vehicleStops.Count > 0)
            {
                nextVehicleStop = vehicleStops[0];
            }
        }

        if (nextVehicleStop == null)
        {
            return false;
        }

        // This local hides the targetPort property; HeadToPort sets the property.
        Building targetPort = nextVehicleStop?.building;
        currentVehicleStop = nextVehicleStop;

        if (onCurrentVehicleStopChanged != null)
        {
            onCurrentVehicleStopChanged(this, currentVehicleStop);
        }

        HeadToPort(targetPort);
        return true;
    }

    /// <summary>
    /// True if any stop has a rule for the item type.
    /// </summary>
    public bool HasRuleFor(ItemID itemTypeId)
    {
        foreach (VehicleStop stop in vehicleStops)
        {
            if (stop.HasRuleFor(itemTypeId))
            {
                return true;
            }
        }
        return false;
    }

    public void OnTransportRulesUpdated(VehicleStop vehicleStop)
    {
        if (onTransportRulesUpdated != null)
        {
            onTransportRulesUpdated(vehicleStop);
        }
        if (ownerData.owner.IsMe())
        {
            GameEventAggregator.Emit("meFlagRulesChanged", this);
        }
    }

    public void CheckCurrentPortCallOrders()
    {
        // Conditions
        //  1: The boat is in a port either idle or docked,
        //  2: There are items to load for onward delivery, including existing items on the boat.
        //  3: There are unloads required.

        // Actions:
        //  - Boat must decide on port to go try to unload what it can.
        //  - Boat must decide on port to go load up on goods.
        //  - Boat must decide on port to go back to this one to unload once loaded...
        if (controlState == ControlState.DISABLED)
        {
            // If we are changing our group, we don't want the boats docking at any harbour without a full source departure to check itself for items, as it may collect items it is not supposed to.
            return;
        }

        if (state == Boat.State.IN_MOTION)
        {
            return;
        }

        if (currentVehicleStop == null)
        {
            return;
        }
        if (IsDocked() == false)
        {
            return;
        }
        // isValid is never set to false, so Check 1 always runs.
        bool isValid = true;

        bool shouldDepart = false;

        // Counts items still on their way into the boat, not items already stored.
        int itemsOnBoat = storageData.GetDestinedItemCount();

        bool hasExportableItems = false;
        bool hasExportableItemsAwaitingPickup = false;
        bool hasUnloadables = false;

        // Drop destroyed items that are left over in the load list.
        int len = validItemsToLoad.Count;
        // Backwards removal of load candidates that were destroyed since they were collected.
        while( len-- > 0)
        {
            if (validItemsToLoad[len].isDestroyed)
            {
                validItemsToLoad.RemoveAt( len );
            }
        }


        // Check 1: Determine if there are exportable items to carry.
        if (isValid == true)
        {
            // Room in the hold plus load candidates means the boat still has items to carry.
            // Otherwise stored items are scanned for unloads at this port.
            if (validItemsToLoad.Count > 0 && storageData.IsFull() == false)
            {
                hasExportableItems = true;
            }
            else
            {
                ReusableData.tempItems.Clear();
                storageData.GetAllStoredItems(ReusableData.tempItems);
                len = ReusableData.tempItems.Count;
                while (len-- > 0)
                {
                    Item item = ReusableData.tempItems[len];
                    // An item ending its hop here can be unloaded unless it continues by sea and
                    // the port's outgoing storage is full. An assigned worker marks it as being
                    // handled.
                    if( item.nextTransportConnection != null && item.nextTransportConnection.GetEndBuilding() == dockedPort)
                    {
                        if (item.nextAfterTransportConnection != null)
                        {
                            if (item.nextAfterTransportConnection.type != TransportConnection.Type.SEA)
                            {
                                hasUnloadables = true;
                            }
                            else if (dockedPort.transportOutgoingStorageData.IsFull()==false)
                            {
                                hasUnloadables = true;
                            }

                        }
                        else
                        {
                            hasUnloadables = true;
                        }

                        if ( item.assignedUnit != null)
                        {
                            hasExportableItemsAwaitingPickup = true;
                        }

                        // If boat can unload and load outgoing.
                        if (hasUnloadables && hasExportableItemsAwaitingPickup)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // Check 2: If no exportable and unloadable items. depart.
        bool isStayPastTheStop = false;
        if (hasUnloadables == false && itemsOnBoat == 0 && hasExportableItems == false && hasExportableItemsAwaitingPickup == false)
        {
            // With nothing to do, the boat leaves early only when its hold is full or the port
            // bans all outgoing items; otherwise it waits for the time limit.
            if (storageData.IsFull() || dockedPort.outgoingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS))
            {
                shouldDepart = true;
            }
        }

        // Check 3: Don't depart if we have not waited long enough.
        int dockedTicks = Game.instance.gameTick - dockedTick;
        // Time docked and the limit are compared in the same unit. A defaultMaximumDockedLength of
        // 5 gives a limit of 300.
        int defaultMaximumDockedTicks = this.GetInfo<BoatInfo>().defaultMaximumDockedLength * 60;

        isStayPastTheStop = dockedTicks > defaultMaximumDockedTicks;
        if (isStayPastTheStop)
        {
            // Past the limit the boat leaves, unless work remains.
            shouldDepart = true;

            if (itemsOnBoat > 0 || hasExportableItems || hasExportableItemsAwaitingPickup || hasUnloadables)
            {
                shouldDepart = false;


                // Force a departure sometimes
                if (dockedTicks * 1.0f / defaultMaximumDockedTicks > 3)
                {
                    // Past three times the limit, pending unloads alone no longer hold the boat.
                    // With a limit of 300, this applies once dockedTicks exceeds 900.
                    if (itemsOnBoat == 0 && hasExportableItems == false && hasExportableItemsAwaitingPickup == false)
                    {
                        shouldDepart = true;
                    }
                }

            }
        }

        if (shouldDepart)
        {
            TryAdvanceToNextVehicleStop(null);
        }
        else if (isStayPastTheStop)
        {
            // Still busy past the limit, so the check is repeated in 10.
            timestampData.MarkNextTimestamp(TimestampAction.TRANSPORT_BOAT_CHECK_DEPART, 10);
        }


    }

    /// <summary>
    /// Runs the base actions first and then this class's timestamp actions. Returns false only for
    /// actions not handled here.
    /// </summary>
    public override bool ProcessAction(int action)
    {
        base.ProcessAction(action);

        TimestampAction timestampAction = (TimestampAction)action;
        switch (timestampAction)
        {
            case TimestampAction.TRANSPORT_BOAT_CHECK_DEPART:
                CheckCurrentPortCallOrders();
                break;
            case TimestampAction.TRANSPORT_BOAT_RETRY_ROUTE:
                HeadToPort(targetPort);
                break;
            case TimestampAction.TRANSPORT_BOAT_LEAVE_DOCK:
                // The leave-dock move applies only to a boat with no stops that is not a colony
                // ship; otherwise the action is consumed without effect.
                if (isColonyShip)
                {
                    return true;
                }
                if (vehicleStops.Count > 0)
                {
                    return true;
                }

                tempRoute.Clear();
                FloorTileLayer portLayer = null;
                if (dockedPort != null)
                {
                    portLayer = dockedPort.portData.GetEntranceBuoyLayer();
                }
                if (portLayer != null)
                {
                    // Routes the boat toward the docked port's entrance buoy so that it clears the
                    // pier.
                    FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boatLocomotorData.currentLayer, portLayer, boatLocomotorData.direction, GetInfo().height, null, tempRoute);
                    if (tempRoute.Count > 0)
                    {
                        SetState(Boat.State.IN_MOTION);
                        SetTargetMode(TransportBoat.TargetMode.NO_TARGET);

                        boatLocomotorData.SetFloorTileLayerSequence(tempRoute);
                    }
                }

                // If the boats disappear after entering a harbour, it's it doesn't leave the port it was because of problems with the Undock - which relies on the targetMainDockingRotation, which gets corrupted when we went through the process of enter harbour, found no open dock, and waiting in buoys.
                if (IsDocked())
                {
                    Undock();
                }
                else
                {
                    // A boat not docked but still holding a target is removed from that port and
                    // its target cleared.
                    if (targetPort != null)
                    {
                        targetPort.portData.UndockBoat(this);
                        targetPort = null;
                    }
                }
                break;
            default:
                return false;
        }

        return true;
    }

    public void SetTargetMode(TargetMode targetMode)
    {
        this.targetMode = targetMode;
    }

    /// <summary>
    /// Only automatic navigation reacts to arrival. Reaching a reserved pier layer in HARBOUR_DOCK
    /// mode docks the boat. A queued boat retries for a pier, and a boat without a target goes
    /// idle.
    /// </summary>
    public override void ReachDestination()
    {
        if (navigationType == NavigationType.AUTOMATIC)
        {
            if (targetPierDockingLayers.Contains(boatLocomotorData.currentLayer))
            {
                if (targetMode == TransportBoat.TargetMode.HARBOUR_DOCK)
                {
                    DockAtPort();
                    return;
                }
            }

            if (targetPort != null)
            {
                if (targetMode == TargetMode.HARBOUR_QUEUE)
                {
                    // Boat is still entering through the port queue to look for an open spot.
                    if (TryFindDockingPiersAtTargetPort())
                    {
                        targetPort.portData.OnBoatLeavingQueueBuoyAndHeadingToDock(this);
                    }
                    else
                    {
                        // Boat gives up waiting at the port.
                        SetState(Boat.State.IDLE);
                    }
                }
            }
            else
            {
                SetState(Boat.State.IDLE);
            }
        }
    }

    /// <summary>
    /// Needs a non-null targetPort. If the pier reserves docking layers, a sea route is planned to
    /// the main docking layer and the boat undocks and sails. Otherwise the boat is sent to a queue
    /// buoy and false is returned.
    /// </summary>
    public bool TryFindDockingPiersAtTargetPort()
    {
        List<FloorTileLayer> dockingLayers = ReusableData.GetLayerList();
        if (targetPort.pierData.ExpectBoat(this, dockingLayers))
        {
            tempRoute.Clear();
            ReusableData.tempDirectionHash.Clear();
            ReusableData.tempDirectionHash.Add(targetMainDockingRotation);
            ReusableData.tempDirectionHash.Add(FloorIntVector2.Reverse(targetMainDockingRotation));

            // Determine the route over sea to the main docking layer.
            FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boatLocomotorData.currentLayer, targetMainDockingLayer, boatLocomotorData.direction, GetInfo().height, ReusableData.tempDirectionHash, tempRoute);

            if (tempRoute.Count > 0)
            {
                SetState(Boat.State.IN_MOTION);
                SetTargetMode(TransportBoat.TargetMode.HARBOUR_DOCK);
                Undock();

                boatLocomotorData.SetFloorTileLayerSequence(tempRoute);
                ReusableData.Release(dockingLayers);
                return true;
            }
            else
            {
                Debug.LogError(this + " couldn't find route to dockinglayer:" + targetMainDockingLayer + " at " + targetPort + ", from:" + boatLocomotorData.currentLayer);
                ReusableData.Release(dockingLayers);
                return false;
            }
        }
        else
        {
            // The boat waits at a queue buoy; ReachDestination retries for a pier when it gets
            // there.
            targetPort.portData.OnBoatEnterAtQueueBuoy(this);
            ReusableData.Release(dockingLayers);
            return false;
        }
    }

    public override string ToString()
    {
        return "[Boat(" + uid + ") state:" + state + "]";
    }

    #region Serialisation
    /// <summary>
    /// The write order must match the read order in Deserialise exactly. Missing references are
    /// written as -1, and the base class data follows last.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(currentVehicleStop != null ? currentVehicleStop.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(vehicleStopUIdCounter, buffer, offset);

        offset = DataEncoder.Encode(targetPort != null ? targetPort.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(dockedPort != null ? dockedPort.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(dockedTick, buffer, offset);
        offset = DataEncoder.Encode(departureTick, buffer, offset);
        offset = DataEncoder.Encode(isColonyShip, buffer, offset);
        offset = DataEncoder.Encode(colonyShipLoadPort != null ? colonyShipLoadPort.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(colonyShipTargetPort != null ? colonyShipTargetPort.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(colonyShipHomePort != null ? colonyShipHomePort.uid : -1, buffer, offset);
        // Load candidates are saved as item uids and resolved again in OnPostDeserialise.
        List<int> itemUids = new List<int>();
        int size = validItemsToLoad.Count;
        for (int i = 0; i < size; i++)
        {
            itemUids.Add(validItemsToLoad[i].uid);
        }
        offset = DataEncoder.Encode(itemUids.ToArray(), buffer, offset);
        offset = DataEncoder.Encode(isColonyShipReadyToSail, buffer, offset);


        offset = DataEncoder.EncodeList(vehicleStops, buffer, offset);
        offset = DataEncoder.Encode(targetMode, buffer, offset);
        offset = DataEncoder.Encode(zzz_recordingTransportConnection != null ? zzz_recordingTransportConnection.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(expeditionTargetBuildingId, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Reads fields in the order Serialise writes them, skipping any field absent from the bundle
    /// version being loaded. Fields that are skipped keep their initial values.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        if (Game.instance.currentBundleVersion >= 274 && Game.instance.currentBundleVersion < 537)
        {
            offset = DataEncoder.Decode(out zzz_ppOtherBasePortDict, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 537)
        {
            offset = DataEncoder.Decode(out ppCurrentVehicleStopUId, buffer, offset);
            offset = DataEncoder.Decode(out vehicleStopUIdCounter, buffer, offset);
        }

        // Bundles older than 537 store a current connection and counter instead of stops; their
        // stops are rebuilt through CreateVehicleStopFromOldGame.
        if (Game.instance.currentBundleVersion < 537)
        {
            offset = DataEncoder.Decode(out zzz_ppCurrentSeaConnectionUId, buffer, offset);
            offset = DataEncoder.Decode(out zzz_seaConnectionUIdCounter, buffer, offset);
        }

        offset = DataEncoder.Decode(out ppTargetPortUId, buffer, offset);
        offset = DataEncoder.Decode(out ppDockedPortUId, buffer, offset);

        if( Game.instance.currentBundleVersion >= 253)
        {
            // Older bundles leave dockedTick at 0.
            offset = DataEncoder.Decode(out dockedTick, buffer, offset);
        }
        offset = DataEncoder.Decode(out departureTick, buffer, offset);
        offset = DataEncoder.Decode(out isColonyShip, buffer, offset);

        if (Game.instance.currentBundleVersion >= 316)
        {
            offset = DataEncoder.Decode(out ppColonyShipLoadPortUId, buffer, offset);
        }

        offset = DataEncoder.Decode(out ppColonyShipTargetPortUId, buffer, offset);
        offset = DataEncoder.Decode(out ppColonyShipHomePortUId, buffer, offset);
        offset = DataEncoder.Decode(out ppValidItemsToLoadUIds, buffer, offset);
        offset = DataEncoder.Decode(out isColonyShipReadyToSail, buffer, offset);

        if (Game.instance.currentBundleVersion >= 537)
        {
            offset = DataEncoder.DecodeList(out vehicleStops, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 538)
        {
            offset = DataEncoder.Decode(out targetMode, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 590)
        {
            offset = DataEncoder.Decode(out ppRecordingTransportConnectionUId, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 1150)
        {
            offset = DataEncoder.Decode(out expeditionTargetBuildingId, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }

    /// <summary>
    /// Filled by Deserialise and read in OnPostDeserialise to rebuild validItemsToLoad.
    /// </summary>
    private int[] ppValidItemsToLoadUIds;
    private bool hasQueuedOldVehicleStops;

    #endregion

    /// <summary>
    /// Items at the current port that qualify for loading. OnIdlePortUnit rebuilds it, and it is
    /// emptied on undock and trimmed as items come aboard or are destroyed.
    /// </summary>
    private List<Item> validItemsToLoad = new List<Item>();

    private HashSet<Building> affectedPortsHash = new HashSet<Building>();
    /// <summary>
    /// Scratch set reused by ClearAllVehicleStops to recheck each port once.
    /// </summary>
    private HashSet<Building> usedPortsHash = new HashSet<Building>();
    /// <summary>
    /// Reusable route buffer, cleared before each pathfinding call.
    /// </summary>
    private List<FloorTileLayer> tempRoute = new List<FloorTileLayer>();

}
