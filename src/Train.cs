/*
 * Runs a train made of one engine and an ordered list of hoppers along a cyclic schedule of
 * vehicle stops, and handles its cargo at each station. TryAdvanceToNextVehicleStop picks the next
 * stop. HeadToStation finds a track route to it, and SetOnRoute gives the engine and every hopper
 * its own track sequence. On arrival, DockAtStation registers the train with the station and
 * schedules a departure check. CheckCurrentStopOrders decides when to leave, and OnIdleStationUnit
 * gives station workers unload, load or buffer jobs. Schedule edits work on a separate stop list
 * until ConfirmModifyingVehicleStops rebuilds the track connections, and loading resolves saved
 * uids in OnPostDeserialise.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An Entity whose byte type id maps onto the TrainID enum; the engine and hoppers are separate
/// entities that this class creates links to, drives and destroys.
/// </summary>
public class Train : Entity
{
    /// <summary>
    /// Raised only by DockAtStation, and always with true; Undock signals leaving through
    /// onCurrentVehicleStopChanged with a null stop instead.
    /// </summary>
    public event System.Action<Building, bool> onDockedStateChanged;
    /// <summary>
    /// Raised by StartModifyingVehicleStops, CancelModifyingVehicleStops and
    /// ConfirmModifyingVehicleStops with the new value of isModifyingVehicleStops.
    /// </summary>
    public event System.Action<bool> onModifyingVehicleStopsChanged;
    /// <summary>
    /// Raised by the three temp-stop events below only for changes to modifyingVehicleStops, the
    /// working copy used while editing; the live schedule is untouched until confirmation.
    /// </summary>
    public event System.Action<Train, VehicleStop> onTempVehicleStopAdded;
    public event System.Action<Train, VehicleStop> onTempVehicleStopRemoved;
    public event System.Action<Train> onTempVehicleStopsChanged;
    public event System.Action<Train> onVehicleStopsCleared;
    /// <summary>
    /// Raised with the new stop when TryAdvanceToNextVehicleStop succeeds, and with null when the
    /// train undocks.
    /// </summary>
    public event System.Action<Train, VehicleStop> onCurrentVehicleStopChanged;
    /// <summary>
    /// Raised only through ChangeIsStuck, and only when the value really changes.
    /// </summary>
    public event System.Action<bool> onStuckChanged;
    public event System.Action<VehicleStop> onTransportRulesUpdated;
    public enum State {UNDER_CONSTRUCTION, IDLE, IN_MOTION};
    public enum ControlState { ACTIVE, DISABLED };
    public enum FulfillmentType { STANDARD, CUSTOM_ORDERS };
    public State state { get; protected set; }
    public ControlState controlState { get; protected set; }
    /// <summary>
    /// Engine uid read by Deserialise; OnPostDeserialise turns it into the engine reference once
    /// every entity exists.
    /// </summary>
    private int ppEngineUId;
    /// <summary>
    /// Hopper uids in train order, from front to back, resolved in OnPostDeserialise.
    /// </summary>
    private int[] ppHopperUIds;
    /// <summary>
    /// While true, control is DISABLED and edits go to modifyingVehicleStops; vehicleStops stays as
    /// the running schedule.
    /// </summary>
    public bool isModifyingVehicleStops = false;
    public List<VehicleStop> modifyingVehicleStops = new List<VehicleStop>();
    /// <summary>
    /// Ordered cyclic schedule: the stop after the last one is the first one, as
    /// GetVehicleStopAfter shows.
    /// </summary>
    public List<VehicleStop> vehicleStops = new List<VehicleStop>();
    public VehicleStop currentVehicleStop;
    /// <summary>
    /// Saved uid of currentVehicleStop; -1 means no current stop.
    /// </summary>
    private int ppCurrentVehicleStopUId = -1;
    /// <summary>
    /// Each new VehicleStop takes the next value; it is saved and restored so stop uids stay unique
    /// after a load.
    /// </summary>
    private int vehicleStopUIdCounter = 0;
    public TrainEngine engine { get; private set; }
    public List<TrainHopper> hoppers { get; private set; }
    public Building targetStation { get; private set; }
    public Building dockedStation { get; private set; }
    private int zzz_trackConnectionUIdCounter = 0;
    /// <summary>
    /// Filled only when decoding saves below the bundle threshold checked in Deserialise.
    /// </summary>
    private Dictionary<int, System.Collections.Generic.HashSet<int>> zzz_ppOtherBaseTrainStationDict = new Dictionary<int, System.Collections.Generic.HashSet<int>>();
    /// <summary>
    /// Compared in CreateVehicleStopFromOldGame to decide which rebuilt stop becomes current.
    /// </summary>
    private int zzz_ppCurrentTrackConnectionUId = -1;
    /// <summary>
    /// Game tick of the latest dock; CheckCurrentStopOrders measures time docked from here, and
    /// GetProgress uses it as the start of the docked window.
    /// </summary>
    private int dockedTick = 0;
    /// <summary>
    /// Tick returned by the departure-check timestamp set in DockAtStation; it is the end of the
    /// docked window in GetProgress.
    /// </summary>
    private int departureTick = 0;
    /// <summary>
    /// Set in Undock to the tick the train left; saved and restored.
    /// </summary>
    protected int lastUndockTick = -1;
    private int zzz_lastDockTick = -1;
    private int ppTargetStationUId = -1;
    private int ppDockedStationUId = -1;
    /// <summary>
    /// Maps each station the train has docked at to the tick of that dock; DockAtStation turns
    /// these into travel-cost records on this train's track connections.
    /// </summary>
    private Dictionary<Entity, int> entityLastDockTickDict = new Dictionary<Entity, int>();
    /// <summary>
    /// Uid-keyed form of entityLastDockTickDict as read from a save; OnPostDeserialise converts it
    /// and drops entries whose entity no longer resolves.
    /// </summary>
    private Dictionary<int, int> ppPortLastDockTickDict = new Dictionary<int, int>();
    private TransportConnection zzz_recordingTransportConnection;
    private int ppRecordingTransportConnectionUId = -1;
    /// <summary>
    /// Station items a worker may load, rebuilt on every OnIdleStationUnit call; an item is removed
    /// once it lands in a hopper, and CheckCurrentStopOrders prunes destroyed ones.
    /// </summary>
    private List<Item> validItemsToLoad = new List<Item>();
    private int[] ppValidItemsToLoadUIds;
    private bool isPreparingToDepart = false;
    /// <summary>
    /// Scratch sets reused by ClearAllVehicleStops so it does not allocate on each call.
    /// </summary>
    private HashSet<Building> affectedStationsHash = new HashSet<Building>();
    private HashSet<Building> usedStationsHash = new HashSet<Building>();
    public bool isStuck = false;
    /// <summary>
    /// Reused route buffer: HeadToStation fills it and SetOnRoute reshapes it in place for each
    /// vehicle.
    /// </summary>
    private List<Track> route = new List<Track>();
    /// <summary>
    /// Direction chosen by the last SetOnRoute call; false means the train backs along the route
    /// with the hoppers leading.
    /// </summary>
    public bool isForwardDirection;
    public bool isBlocked = false;
    private List<Track> startingTrackNeighbours = new List<Track>();
    /// <summary>
    /// Set by CreateVehicleStopFromOldGame so OnPostDeserialise builds track connections for those
    /// stops instead of resolving saved ones.
    /// </summary>
    private bool hasQueuedOldVehicleStops = false;
    /// <summary>
    /// Scratch per-type counter shared by GetStoredItemStacks and GetDestinedItemStacks; it is
    /// cleared at the start of each call.
    /// </summary>
    private Dictionary<ItemID, int> itemDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);
    public TrainID typeId;
    /// <summary>
    /// Cast straight to and from TrainID, so any byte value is accepted on set.
    /// </summary>
    public override byte byteTypeId { get { return (byte)typeId; } set { typeId = (TrainID)value; } }

    /// <summary>
    /// Registers the train with its owner and creates timestamp data before anything can schedule
    /// on it. The train starts DISABLED, so CheckCurrentStopOrders and OnIdleStationUnit do nothing
    /// until control is made ACTIVE, as ConfirmModifyingVehicleStops does. The engine is not set
    /// here; SetEngine and AddHopper must run before any method that uses engine or hoppers.
    /// </summary>
    public void OnCreation(Player owner)
    {
        SetOwner(owner);
        owner.OnAddTrain(this);
        CreateTimestampData();
        controlState = ControlState.DISABLED;

        hoppers = new List<TrainHopper>();

        base.OnCreation();
    }

    /// <summary>
    /// Rebuilds object links from saved uids after all entities have been deserialised: owner
    /// registration first, then engine, hoppers, stations, stops, valid load items and the
    /// dock-tick map. SetState runs last because it reaches into the engine and hoppers.
    /// </summary>
    public override void OnPostDeserialise()
    {
        base.OnPostDeserialise();
        this.ownerData.owner.OnAddTrain(this);
        engine = Game.instance.GetEntityByUId<TrainEngine>(ppEngineUId);
        engine.OnPostDeserialise();
        hoppers = new List<TrainHopper>();
        // Going through AddHopper again re-subscribes the hopper storage events, which are not
        // part of the save, and reapplies the tech capacity.
        for (int i = 0; i < ppHopperUIds.Length; i++)
        {
            TrainHopper trainHopper = Game.instance.GetEntityByUId<TrainHopper>(ppHopperUIds[i]);
            trainHopper.OnPostDeserialise();
            AddHopper(trainHopper);
        }

        if (ppTargetStationUId > -1)
        {
            targetStation = Game.instance.GetEntityByUId<Building>(ppTargetStationUId);
        }
        if (ppDockedStationUId > -1)
        {
            dockedStation = Game.instance.GetEntityByUId<Building>(ppDockedStationUId);
        }

        // Stops queued by CreateVehicleStopFromOldGame during this load still need their track
        // connections built. Otherwise the saved stops only need their link back to this train,
        // and the current stop is found again by uid.
        if (hasQueuedOldVehicleStops)
        {
            ProcessNewVehicleStopsFromOldGame();
        }
        else
        {
            foreach (VehicleStop vehicleStop in vehicleStops)
            {
                vehicleStop.OnPostDeserialise(null, this);
            }

            if (ppCurrentVehicleStopUId > -1)
            {
                currentVehicleStop = FindVehicleStopByUId(ppCurrentVehicleStopUId);
            }
        }

        // Cleared first so the resolved items replace, rather than add to, anything already in the
        // list.
        validItemsToLoad.Clear();
        int numItems = ppValidItemsToLoadUIds.Length;
        for (int i = 0; i < numItems; i++)
        {
            Item itemFromUId = Game.instance.GetEntityByUId<Item>(ppValidItemsToLoadUIds[i]);
            validItemsToLoad.Add(itemFromUId);
        }

        if (ppPortLastDockTickDict != null)
        {
            foreach (KeyValuePair<int, int> kVP in ppPortLastDockTickDict)
            {
                Entity entity = Game.instance.GetEntityByUId<Entity>(kVP.Key);
                if (entity != null)
                {
                    entityLastDockTickDict[entity] = kVP.Value;
                }
            }
        }

        // Re-running SetState with the loaded state makes the dirty flags on the train, engine and
        // hoppers match it.
        SetState(state);
    }

    /// <summary>
    /// Second load pass, run after every OnPostDeserialise, forwarded to the engine and each
    /// hopper.
    /// </summary>
    public void OnPostDeserialise2()
    {
        if (engine != null)
        {
            engine.OnPostDeserialise2();
        }
        foreach (TrainHopper trainHopper in hoppers)
        {
            trainHopper.OnPostDeserialise2();
        }
    }

    /// <summary>
    /// Tears down everything the train owns: the owner link, the engine, hoppers from last to
    /// first, and each stop. A docked station is told so it can release the train, and the stuck
    /// alert is refreshed for the local player's stuck train.
    /// </summary>
    protected override void OnDestroy()
    {
        this.ownerData.owner.OnRemoveTrain(this);
        Game.instance.DestroyTrainEngine(engine);
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            Game.instance.DestroyTrainHopper(hoppers[numHoppers]);
        }
        hoppers.Clear();

        int numVehicleStops = vehicleStops.Count;
        while (numVehicleStops-- > 0)
        {
            vehicleStops[numVehicleStops].OnDestroy();
        }
        vehicleStops.Clear();

        // Logs the docked station on every destroy.
        Debug.Log("#TRAIN DESTROY# ******** dockedStation:"+dockedStation);
        if (dockedStation != null)
        {
            dockedStation.trainStationData.OnDockedTrainDestroyed(this);
            dockedStation = null;
        }
        if (isStuck && this.ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshStuckTrainAlert();
        }

        base.OnDestroy();
    }

    public void ToggleDebug(bool isOn)
    {
        engine.trainLocomotorData.ToggleDebug(false);
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            hoppers[numHoppers].trainLocomotorData.ToggleDebug(false);
        }
    }

    /// <summary>
    /// IDLE clears dirty flags on the train, engine and every hopper; IN_MOTION marks POSITION
    /// dirty on all of them so movement is tracked. Any other state is only stored.
    /// </summary>
    public void SetState(Train.State newState)
    {
        this.state = newState;
        switch (state)
        {
            case State.IDLE:
                ClearDirty();
                engine.ClearDirty();
                int numHoppers = hoppers.Count;
                while (numHoppers-- > 0)
                {
                    hoppers[numHoppers].ClearDirty();
                }
                break;
            case State.IN_MOTION:
                SetDirty(EntityDirtyType.POSITION);
                engine.SetDirty(EntityDirtyType.POSITION);
                numHoppers = hoppers.Count;
                while (numHoppers-- > 0)
                {
                    hoppers[numHoppers].SetDirty(EntityDirtyType.POSITION);
                }
                break;
        }
    }

    /// <summary>
    /// Always succeeds; callers may ignore the result.
    /// </summary>
    public bool SetControlState(ControlState newControlState)
    {
        controlState = newControlState;
        return true;
    }

    public void SetEngine(TrainEngine engine)
    {
        this.engine = engine;
    }

    /// <summary>
    /// A hopper gets capacity 3 once the owner has researched STEAM_ENGINE_2; otherwise it keeps
    /// its current capacity. The storage subscriptions route every add or remove in this hopper
    /// into CheckCurrentStopOrders.
    /// </summary>
    public void AddHopper(TrainHopper hopper)
    {
        if (this.ownerData.owner.HasResearchedTech(TechID.STEAM_ENGINE_2))
        {
            hopper.storageData.SetCapacity(3);
        }
        hopper.storageData.onAddItem += StorageData_onAddItem;
        hopper.storageData.onRemoveItem += StorageData_onRemoveItem;
        hoppers.Add(hopper);
    }

    /// <summary>
    /// Needs at least one hopper, because it indexes the last element directly.
    /// </summary>
    public bool IsLastHopper(TrainHopper trainHopper)
    {
        return hoppers[hoppers.Count - 1] == trainHopper;
    }

    /// <summary>
    /// Fills hoppers front to back: the item goes to the first one with room. Returns false when
    /// all hoppers are full or there are none.
    /// </summary>
    public bool TryAutoAddItem(Item item)
    {
        foreach (TrainHopper hopper in hoppers)
        {
            if (hopper.storageData.HasRoom())
            {
                hopper.storageData.AutoAddItem(item);
                return true;
            }
        }

        return false;
    }

    public void OnHopperItemsUpdated(TrainHopper hopper)
    {
        CheckCurrentStopOrders();
    }

    /// <summary>
    /// With presetStation, the train just docks there. Otherwise it docks at the current stop's
    /// building and first records travel costs. Every other station in entityLastDockTickDict whose
    /// outgoing track connection of this train ends here gets the ticks elapsed since the train
    /// docked there. Example: docked at A on tick 1000 and at B now on tick 1600, so A's connection
    /// to B records 600. The else branch needs currentVehicleStop to be non-null.
    /// </summary>
    public void DockAtStation(Building presetStation = null)
    {
        dockedTick = Game.instance.gameTick;
        if (presetStation != null)
        {
            dockedStation = presetStation;
        }
        else
        {
            dockedStation = currentVehicleStop.building;
            // Dropping this station's own entry means no cost is recorded from a station back to
            // itself.
            entityLastDockTickDict.Remove(dockedStation);
            foreach (var dockedRecord in entityLastDockTickDict)
            {
                Building originBuilding = dockedRecord.Key as Building;
                List<TransportConnection> outgoingTransportConnections = originBuilding.outgoingTransportConnections;
                foreach (TransportConnection tc in outgoingTransportConnections)
                {
                    TrackConnection trackConnection = tc as TrackConnection;
                    if (trackConnection != null && trackConnection.GetEndBuilding() == dockedStation && trackConnection.train == this)
                    {
                        trackConnection.RecordCost(Game.instance.gameTick - dockedRecord.Value);
                    }
                }
            }
        }

        StopMoving();

        dockedStation.trainStationData.DockTrain(this);
        // Stamped after the costs are recorded, so the next dock elsewhere measures from this
        // tick.
        entityLastDockTickDict[dockedStation] = Game.instance.gameTick;
        // Schedules the first departure check one unit after the default maximum docked length;
        // the returned tick becomes the end of the docked window in GetProgress.
        departureTick = timestampData.MarkNextTimestamp(TimestampAction.TRAIN_CHECK_DEPART, this.GetInfo<TrainInfo>().defaultMaximumDockedLength + 1f);

        // Checked right away, so a train with nothing to do at this stop can leave on the same
        // tick it docks.
        CheckCurrentStopOrders();

        AddTrainEvent(EntityEvent.Type.TrainDock);
        if (engine.driverUnit != null)
        {
            engine.driverUnit.AddEvent(EntityEvent.Type.UnitTrainDriverToggleDocked, 1);
        }

        if (onDockedStateChanged != null)
        {
            onDockedStateChanged(dockedStation, true);
        }
    }

    /// <summary>
    /// Does nothing when not docked. Clearing the load list and both pending timestamps stops
    /// dock-time checks from firing after the train has left.
    /// </summary>
    public void Undock()
    {
        if(dockedStation == null)
        {
            return;
        }

        lastUndockTick = Game.instance.gameTick;

        isPreparingToDepart = false;

        validItemsToLoad.Clear();
        timestampData.RemoveNextTimestamp(TimestampAction.TRAIN_CHECK_ROUTE);
        timestampData.RemoveNextTimestamp(TimestampAction.TRAIN_CHECK_DEPART);

        dockedStation.trainStationData.UndockTrain(this);
        dockedStation = null;

        AddTrainEvent(EntityEvent.Type.TrainUndock);
        if (engine.driverUnit != null)
        {
            engine.driverUnit.AddEvent(EntityEvent.Type.UnitTrainDriverToggleDocked, 0);
        }
        if (onCurrentVehicleStopChanged != null)
        {
            onCurrentVehicleStopChanged(this, null);
        }
    }

    public bool IsDocked()
    {
        return this.dockedStation != null;
    }

    /// <summary>
    /// Sets targetStation before pathfinding, even if that fails. An empty route marks the train
    /// stuck and returns false, and a docked train stays docked. Otherwise the route is applied
    /// through SetOnRoute, a docked train undocks, and true is returned.
    /// </summary>
    private bool HeadToStation(Building nextStation)
    {
        targetStation = nextStation;

        bool isForward = true;

        route.Clear();
        TrackPathfinder.CalculateFloorTileLayerTrackRoute(route, engine.trainLocomotorData.currentTrackSubLoc.track,
            nextStation.trainStationData, hoppers.Count);

        if (route.Count == 0)
        {
            ChangeIsStuck(true);
        }
        else if (route.Count > 0)
        {
            ChangeIsStuck(false);
            TrainHopper hopper = hoppers[0];
            // When the engine and first hopper are on different tracks, the first five route
            // tracks (fewer on a short route) are searched for the hopper's track. Finding it
            // means the route runs back through the hopper, so the train must reverse. Example:
            // route [T1, H, T3] with the hopper on H gives isForward false.
            if (engine.trainLocomotorData.currentTrackSubLoc.track != hopper.trainLocomotorData.currentTrackSubLoc.track)
            {
                isForward = true;
                int maxAttempts = Mathf.Min(route.Count, 5);
                for (int i = 0; i < maxAttempts; i++)
                {
                    if (route[i] == hopper.trainLocomotorData.currentTrackSubLoc.track)
                    {
                        isForward = false;
                        break;
                    }
                }
            }
        }

        if (route.Count > 0)
        {
            SetOnRoute(route, isForward);
            if (dockedStation != null)
            {
                Undock();
            }
        }

        return route.Count > 0;
    }

    /// <summary>
    /// Needs a route of at least two tracks. The engine's sequence ends on the route end. Each
    /// hopper's copy starts at that hopper's own track, and each one ends one track further along
    /// the extension. When going forward, the engine follows the extension past the station and
    /// each hopper ends one track further back. When reversing, the engine stops at the station and
    /// the leading hoppers run onto tracks beyond it.
    /// </summary>
    private void SetOnRoute(List<Track> route, bool isForward)
    {
        // Onward direction at the route end: the end track's rotation, reversed when the previous
        // track lies to its local SOUTH, so it points away from where the train came from.
        FloorIntVector2 previousForward = (route[route.Count - 1].GetLocalDirectionOfNeighbour(route[route.Count - 2]) == FloorIntVector2.SOUTH) ? FloorIntVector2.Reverse(route[route.Count - 1].occupierData.rotation) : route[route.Count - 1].occupierData.rotation;

        int numHoppers = hoppers.Count;
        
        List<Track> trailingForwardRoute = ReusableData.GetTrackList();
        trailingForwardRoute.Add(route[route.Count - 1]);
        // Going forward, numHoppers + 1 tracks are appended in a straight line from the end, using
        // the world offset from the newly added last track each time, so the engine runs past the
        // station by that many tracks.
        if (isForward)
        {
            for (int i = 0; i < numHoppers + 1; i++)
            {
                Track nextTrack = route[route.Count - 1].GetNeighbourByWorldOffset(previousForward);
                route.Add(nextTrack);
            }
        }
        else
        {
            // Reversing, the extension is built in trailingForwardRoute instead: from the end
            // track, each step takes the neighbour opposite the track it came from. The first step
            // uses the second-to-last route track, later steps use the previous extension track,
            // and the end track itself is dropped afterwards. That leaves numHoppers + 1 extension
            // tracks.
            for (int i = 0; i < numHoppers + 1; i++)
            {
                Track currentTrack = null;
                if (trailingForwardRoute.Count == 1)
                {
                    currentTrack = route[route.Count - 2];
                }
                else
                {
                    currentTrack = trailingForwardRoute[trailingForwardRoute.Count - 2];
                }
                Track trackOfThisEngine = trailingForwardRoute[trailingForwardRoute.Count - 1];
                FloorIntVector2 currentForward = trackOfThisEngine.GetLocalDirectionOfNeighbour(currentTrack);
                Track nextTrack = trackOfThisEngine.GetTrackNeighbourByLocalConnection(FloorIntVector2.Reverse(currentForward));

                trailingForwardRoute.Add(nextTrack);
            }
            trailingForwardRoute.RemoveAt(0);
        }

        Track firstNextBlockedTrack = null;

        // The engine receives the full route, and the same list is then reshaped in place for each
        // hopper below; a blocked first track stops the whole train.
        engine.trainLocomotorData.SetTrackSequence(route, isForward);
        if (route[0].IsBlocked(this))
        {
            firstNextBlockedTrack = route[0];
        }
        for (int i = 0; i < hoppers.Count; i++)
        {
            TrainHopper hopper = hoppers[i];
            // Trace for 2 hoppers with the route [T1..T5, E1, E2, E3]. Hopper 0 drops two tail
            // tracks to end on E1, and hopper 1 drops one more to end on T5. At the front, tracks
            // behind route[0] are prepended until the next would be the hopper's own track, up to
            // five.
            if (isForward)
            {
                if (i == 0)
                {
                    route.RemoveAt(route.Count - 1);
                }
                route.RemoveAt(route.Count - 1);
                for (int j = 0; j < 5; j++)
                {
                    Track hopperTrack = route[0].GetTrackNeighbourByLocalConnection(FloorIntVector2.Reverse(route[0].GetLocalDirectionOfNeighbour(route[1])));
                    if (hopperTrack == hopper.trainLocomotorData.currentTrackSubLoc.track)
                    {
                        break;
                    }
                    route.Insert(0, hopperTrack);
                }
            }
            else
            {
                // Up to five front tracks are removed until route[0] is the hopper's current track
                // or the list is empty. The first hopper then gets two extension tracks and each
                // later hopper one more, so hopper i ends on trailingForwardRoute[i + 1].
                for (int j = 0; j < 5; j++)
                {
                    route.RemoveAt(0);
                    if (route.Count == 0)
                    {
                        break;
                    }
                    if(route[0] == hopper.trainLocomotorData.currentTrackSubLoc.track)
                    {
                        break;
                    }
                }
                if (i == 0)
                {
                    route.Add(trailingForwardRoute[i]);
                }
                route.Add(trailingForwardRoute[i + 1]);
            }
            hoppers[i].trainLocomotorData.SetTrackSequence(route, isForward);
        }

        ReusableData.Release(trailingForwardRoute);

        // route now holds the last hopper's sequence, so a block at its first track also counts
        // and overrides the engine's.
        if (route[0].IsBlocked(this))
        {
            firstNextBlockedTrack = route[0];
        }
        isForwardDirection = isForward;

        // A blocked start pauses and queues the train on that track; otherwise it starts moving at
        // once.
        if (firstNextBlockedTrack != null)
        {
            OnBlocked(firstNextBlockedTrack);
        }
        else
        {
            StartMoving();
        }
    }

    /// <summary>
    /// Coordinate step from the engine to the first hopper, so it points back along the train.
    /// Example: engine at (5,3) and hopper at (4,3) gives (-1,0).
    /// </summary>
    public FloorIntVector2 GetDirection()
    {
        return hoppers[0].locomotorData.currentLayer.coord - engine.locomotorData.currentLayer.coord;
    }

    /// <summary>
    /// The layer one step behind the last hopper, continuing the engine-to-first-hopper direction.
    /// </summary>
    public FloorTileLayer GetNextHopperFloorTileLayer()
    {
        return hoppers[hoppers.Count - 1].locomotorData.currentLayer.GetNeighbour(GetDirection());
    }

    /// <summary>
    /// While docked, this is the elapsed fraction of the docked window. Example: docked at tick
    /// 1000 with departure at 1600; at tick 1300 it is 1 - 300/600 = 0.5. While moving, it is the
    /// engine locomotor's own progress.
    /// </summary>
    public float GetProgress()
    {
        if (dockedStation != null)
        {
            return 1 - ((departureTick - Game.instance.gameTick) / (float)(departureTick-dockedTick));
        }

        return engine.trainLocomotorData.GetProgress();
    }

    /// <summary>
    /// Same calculation as GetProgress.
    /// </summary>
    public float GetJourneyProgress()
    {
        if (dockedStation != null)
        {
            return 1 - ((departureTick - Game.instance.gameTick) / (float)(departureTick - dockedTick));
        }

        return engine.trainLocomotorData.GetProgress();
    }

    /// <summary>
    /// An item that has been loaded must not be offered to another worker, so it leaves the load
    /// list before the departure decision runs again.
    /// </summary>
    protected void StorageData_onAddItem(EntityStorageData storageData, Item item)
    {
        if (validItemsToLoad.Contains(item))
        {
            validItemsToLoad.Remove(item);
        }
        CheckCurrentStopOrders();
    }

    /// <summary>
    /// Besides re-checking departure, freed hopper space at a docked station triggers the station's
    /// idle check so workers can take new jobs.
    /// </summary>
    protected void StorageData_onRemoveItem(EntityStorageData storageData, Item item, bool wasFull)
    {
        CheckCurrentStopOrders();
        if (IsDocked())
        {
            dockedStation.ForceUtilityIdleCheck();
        }
    }

    /// <summary>
    /// Gives an idle worker at the current stop's building one job: unload when the station has
    /// room, otherwise load, otherwise unload into the station buffer. It returns null when control
    /// is DISABLED, the train is moving, there is no current stop, the worker belongs to another
    /// building, or there is no work. The train must be docked, since dockedStation is
    /// dereferenced. Every path returns the lists it borrowed to ReusableData.
    /// </summary>
    public TrainStationWorkerAction OnIdleStationUnit(Unit unit)
    {
        if(controlState == ControlState.DISABLED)
        {
            return null;
        }

        if(state == State.IN_MOTION)
        {
            return null;
        }

        if (currentVehicleStop == null)
        {
            return null;
        }

        if (currentVehicleStop.building != unit.workerBuilding)
        {
            return null;
        }

        TrainStationWorkerAction trainStationWorkerAction = null;
        TrainHopper hopper = null;
        Item item = null;
        StorageBlock storageBlock = null;

        storageBlock = null;
        validItemsToLoad.Clear();
        // Load candidates are gathered only if some hopper has room; hopper and storageBlock are
        // then the first hopper with a free block and that block, and the LOAD job uses them.
        if (HasStorageRoom(out hopper, ref storageBlock))
        {
            List<Item> tHopItems = ReusableData.GetItemList();
            if (currentVehicleStop.building.transportOutgoingStorageData != null)
            {
                currentVehicleStop.building.transportOutgoingStorageData.GetUnassignedItems(tHopItems);
            }
            if (currentVehicleStop.building.transportIncomingStorageData != null)
            {
                currentVehicleStop.building.transportIncomingStorageData.GetUnassignedItems(tHopItems);
            }
            int numTHopItems = tHopItems.Count;

            // A station item qualifies when its next hop is a track connection, the stop accepts
            // its type at all, it is not banned-except-for-storage when it has no destination or a
            // storage destination, and its connection ends at a building among the stops after
            // this one.
            while (numTHopItems-- > 0)
            {
                Item thItem = tHopItems[numTHopItems];
                if (thItem.nextTransportConnection != null)
                {
                    if (thItem.nextTransportConnection is TrackConnection)
                    {
                        if (currentVehicleStop.DoesAcceptAtAll(thItem.typeId))
                        {

                            bool canAddToValidItemsToLoad = true;
                            if (thItem.destinationBuilding == null || thItem.destinationBuilding.IsStorageBuilding())
                            {
                                if (currentVehicleStop.IsBannedExceptForStorage(thItem.typeId))
                                {
                                    canAddToValidItemsToLoad = false;
                                }
                            }

                            if (canAddToValidItemsToLoad)
                            {
                                if (currentVehicleStop.subsequentBuildingStopsHash.Contains(thItem.nextTransportConnection.GetEndBuilding()))
                                {
                                    validItemsToLoad.Add(thItem);
                                }
                            }
                        }
                    }
                }
            }

            ReusableData.Release(tHopItems);
        }

        // Requires the train to be docked; the chosen storage is replaced per item inside the loop
        // below.
        BuildingStorageData incomingStorageData = (dockedStation.transportIncomingStorageData != null ? dockedStation.transportIncomingStorageData : dockedStation.temporaryStorageData);

        List<Item> expectedItems = ReusableData.GetItemList();
        List<Item> toBufferItems = ReusableData.GetItemList();
        List<Item> availableTransportItems = ReusableData.GetItemList();
        // The train's own unassigned hopper items are the unload candidates.
        GetUnassignedItems(availableTransportItems);
        int numAvailableItems = availableTransportItems.Count;

        while (numAvailableItems-- > 0)
        {
            Item aItem = availableTransportItems[numAvailableItems];
            if (aItem.nextTransportConnection != null)
            {
                Building endBuilding = aItem.nextTransportConnection.GetEndBuilding();
                // Only items whose next hop ends at this station unload here, and only when the
                // station is built or is the item's final destination.
                if (endBuilding == dockedStation)
                {
                    if (endBuilding.IsUnderConstruction() == false || aItem.destinationBuilding == endBuilding)
                    {
                        // Items continuing by track are unloaded into outgoing storage; all others
                        // go to incoming storage.
                        if (aItem.nextAfterTransportConnection != null && aItem.nextAfterTransportConnection.type == TransportConnection.Type.TRACK)
                        {
                            incomingStorageData = dockedStation.transportOutgoingStorageData;
                        }
                        else
                        {
                            incomingStorageData = dockedStation.transportIncomingStorageData;
                        }

                        if (incomingStorageData.HasRoom())
                        {
                            expectedItems.Add(aItem);
                        }
                        else
                        {
                            // With no room in the target storage, the item may go to the buffer,
                            // but only while the buffer holds fewer than 2 items.
                            if (dockedStation.transportBufferStorageData.GetTotalAmount() < 2)
                            {
                                toBufferItems.Add(aItem);
                            }
                        }
                    }
                }
            }
        }

        if (expectedItems.Count > 0)
        {
            // Order: items for prioritised destinations first, then the lower
            // itemTransportPriorities value, then the lower uid, so ties break the same way every
            // time. Example: neither prioritised, with priorities 2 and 5, so the priority-2 item
            // comes first.
            expectedItems.Sort((item1, item2) =>
            {
                bool item1DestinationPrioritised = item1.destinationBuilding != null && item1.destinationBuilding.isPrioritised;
                bool item2DestinationPrioritised = item2.destinationBuilding != null && item2.destinationBuilding.isPrioritised;


                if (item1DestinationPrioritised != item2DestinationPrioritised)
                {
                    if (item1DestinationPrioritised)
                    {
                        return -1;
                    }
                    else if (item2DestinationPrioritised)
                    {
                        return 1;
                    }
                }

                int item1Priority = this.ownerData.owner.itemTransportPriorities[item1.typeId];
                int item2Priority = this.ownerData.owner.itemTransportPriorities[item2.typeId];
                if (item1Priority < item2Priority)
                {
                    return -1;
                }
                else if (item1Priority > item2Priority)
                {
                    return 1;
                }
                return item1.uid.CompareTo(item2.uid);
            });

            Item highestPriorityExpectedItem = expectedItems[0];

            // For UNLOAD the hopper is the one holding the chosen item, and the block is where
            // that item sits now.
            hopper = FindHopperForItem(highestPriorityExpectedItem);
            ReusableData.Release(expectedItems);
            ReusableData.Release(toBufferItems);
            ReusableData.Release(availableTransportItems);

            return trainStationWorkerAction = new TrainStationWorkerAction { type = TrainStationWorkerAction.Type.UNLOAD, item = highestPriorityExpectedItem, trainHopper = hopper, storageBlock = highestPriorityExpectedItem.currentStorageLocation.storageBlock };
        }

        ReusableData.Release(expectedItems);
        ReusableData.Release(availableTransportItems);

        if (validItemsToLoad.Count > 0)
        {
            // Same ordering as the unload sort above.
            validItemsToLoad.Sort((item1, item2) =>
            {
                bool item1DestinationPrioritised = item1.destinationBuilding != null && item1.destinationBuilding.isPrioritised;
                bool item2DestinationPrioritised = item2.destinationBuilding != null && item2.destinationBuilding.isPrioritised;
                if (item1DestinationPrioritised != item2DestinationPrioritised)
                {
                    if (item1DestinationPrioritised)
                    {
                        return -1;
                    }
                    else if (item2DestinationPrioritised)
                    {
                        return 1;
                    }
                }

                int item1Priority = this.ownerData.owner.itemTransportPriorities[item1.typeId];
                int item2Priority = this.ownerData.owner.itemTransportPriorities[item2.typeId];
                if (item1Priority < item2Priority)
                {
                    return -1;
                }
                else if (item1Priority > item2Priority)
                {
                    return 1;
                }
                return item1.uid.CompareTo(item2.uid);
            });

            Item highestPriorityValidItem = validItemsToLoad[0];
            ReusableData.Release(toBufferItems);
            return trainStationWorkerAction = new TrainStationWorkerAction { type = TrainStationWorkerAction.Type.LOAD, item = highestPriorityValidItem, trainHopper = hopper, storageBlock = storageBlock };
        }

        // Only the first buffer candidate is tried, and only if the station buffer has a free
        // block; otherwise no job is returned.
        if (toBufferItems.Count > 0) 
        {
            item = toBufferItems[0];
            if (dockedStation.transportBufferStorageData.HasRoom(ref storageBlock, ItemID._NONE))
            {
                ReusableData.Release(toBufferItems);
                return trainStationWorkerAction = new TrainStationWorkerAction { type = TrainStationWorkerAction.Type.UNLOAD_BUFFER, item = item, trainHopper = hopper, storageBlock = storageBlock };
            }
        }
        ReusableData.Release(toBufferItems);

        return trainStationWorkerAction;
    }

    /// <summary>
    /// Fraction of total hopper capacity in use across all hoppers. Example: 4 items in a capacity
    /// of 6 gives about 0.667.
    /// </summary>
    public float GetAmountFull()
    {
        int storedItemCount = 0;
        int storedCapacity = 0;
        foreach (TrainHopper hopper in hoppers)
        {
            storedItemCount += hopper.storageData.storedItemCount;
            storedCapacity += hopper.storageData.capacity;
        }

        return (float)storedItemCount / storedCapacity;
    }

    /// <summary>
    /// Checks hoppers front to back. The first with a free block sets availableHopper, and its
    /// storage call fills nextAvailableStorageBlock. availableHopper is null and the result false
    /// when none has room.
    /// </summary>
    public bool HasStorageRoom(out TrainHopper availableHopper, ref StorageBlock nextAvailableStorageBlock)
    {
        for (int i = 0; i < hoppers.Count; i++)
        {
            TrainHopper hopper = hoppers[i];
            if (hopper.storageData.HasRoom(ref nextAvailableStorageBlock, ItemID._NONE))
            {
                availableHopper = hopper;
                return true;
            }
        }

        availableHopper = null;
        return false;
    }

    /// <summary>
    /// True when every hopper is full, including the case of no hoppers at all.
    /// </summary>
    public bool IsFullyLoaded()
    {
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            if (hoppers[numHoppers].storageData.IsFull() == false)
            {
                return false;
            }
        }

        return true;
    }

    public bool IsExpectingItem()
    {
        for (int i = hoppers.Count - 1; i >= 0; i--)
        {
            if(hoppers[i].storageData.IsExpectingItem())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Hoppers are searched front to back, and assignedItemsLeftToUnload passes by reference
    /// through each hopper's search, so later hoppers see what earlier ones left. foundItem and
    /// containingHopper come from the first hopper that succeeds.
    /// </summary>
    public bool TryFindItemToUnload(ItemID itemTypeId, out TrainHopper containingHopper, out Item foundItem, ref int assignedItemsLeftToUnload)
    {
        int hopperIndex = 0;
        foundItem = null;
        for (; hopperIndex < hoppers.Count; hopperIndex++)
        {
            TrainHopper hopper = hoppers[hopperIndex];
            
            if (hopper.TryFindItemToUnload(itemTypeId, out foundItem, ref assignedItemsLeftToUnload))
            {
                containingHopper = hopper;
                return true;
            }
        }
        containingHopper = null;
        return false;
    }

    /// <summary>
    /// First hopper, front to back, that holds the item; null when none does.
    /// </summary>
    public TrainHopper FindHopperForItem(Item item)
    {
        int count = hoppers.Count;
        for (int i = 0; i < count; i++)
        {
            TrainHopper hopper = hoppers[i];
            if (hopper.storageData.HasItem(item))
            {
                return hopper;
            }
        }
        return null;
    }

    public int GetCapacity()
    {
        int hopperIndex = hoppers.Count - 1;
        int capacity = 0;
        for(; hopperIndex >= 0; hopperIndex--)
        {
            capacity += hoppers[hopperIndex].storageData.capacity;
        }

        return capacity;
    }

    /// <summary>
    /// These collectors append to the caller's list without clearing it, walking hoppers from last
    /// to first.
    /// </summary>
    public void GetAllDestinedItems(List<Item> foundItems)
    {
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            hoppers[numHoppers].storageData.GetAllDestinedItems(foundItems);
        }
    }

    public int GetDestinedItemCount()
    {
        int destinedItemCount = 0;
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            destinedItemCount += hoppers[numHoppers].storageData.GetDestinedItemCount();
        }
        return destinedItemCount;
    }

    public void GetAllStoredItems(List<Item> foundItems)
    {
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            hoppers[numHoppers].storageData.GetAllStoredItems(foundItems);
        }
    }

    public int GetStoredItemCount()
    {
        int storedItemCount = 0;
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            storedItemCount += hoppers[numHoppers].storageData.GetStoredItemCount();
        }
        return storedItemCount;
    }

    public int GetStoredAmountOfItem(ItemID itemTypeId)
    {
        int amount = 0;
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            amount += hoppers[numHoppers].storageData.GetStoredAmountOfItem(itemTypeId);
        }
        return amount;
    }

    public void GetUnassignedItems(List<Item> foundItems, ItemID itemTypeId)
    {
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            hoppers[numHoppers].storageData.GetUnassignedItems(foundItems, itemTypeId);
        }
    }
    public void GetUnassignedItems(List<Item> foundItems)
    {
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            hoppers[numHoppers].storageData.GetUnassignedItems(foundItems);
        }
    }

    /// <summary>
    /// Counts stored items per type and appends one stack per type, in dictionary order. Example: 3
    /// coal and 1 iron give two stacks, 3 and 1. It shares ReusableData.tempItems with
    /// CheckCurrentStopOrders, so neither may run inside the other.
    /// </summary>
    public void GetStoredItemStacks(List<ItemStack> itemStacks)
    {
        itemDict.Clear();
        ReusableData.tempItems.Clear();
        GetAllStoredItems(ReusableData.tempItems);
        int numItems = ReusableData.tempItems.Count;
        for (int i = 0; i < numItems; i++)
        {
            Item item = ReusableData.tempItems[i];
            int existingQuantity = 0;
            if(itemDict.TryGetValue(item.typeId, out existingQuantity))
            {
                itemDict[item.typeId] = existingQuantity + 1;
            }
            else
            {
                itemDict.Add(item.typeId, 1);
            }
        }
        foreach(KeyValuePair<ItemID, int> kVP in itemDict)
        {
            itemStacks.Add(new ItemStack
            {
                itemTypeId = kVP.Key,
                quantity = kVP.Value
            });
        }
    }

    /// <summary>
    /// Same counting as GetStoredItemStacks, over items on their way into the hoppers rather than
    /// stored ones.
    /// </summary>
    public void GetDestinedItemStacks(List<ItemStack> itemStacks)
    {
        itemDict.Clear();
        ReusableData.tempItems.Clear();
        GetAllDestinedItems(ReusableData.tempItems);
        int numItems = ReusableData.tempItems.Count;
        for (int i = 0; i < numItems; i++)
        {
            Item item = ReusableData.tempItems[i];
            int existingQuantity = 0;
            if (itemDict.TryGetValue(item.typeId, out existingQuantity))
            {
                itemDict[item.typeId] = existingQuantity + 1;
            }
            else
            {
                itemDict.Add(item.typeId, 1);
            }
        }
        foreach (KeyValuePair<ItemID, int> kVP in itemDict)
        {
            itemStacks.Add(new ItemStack
            {
                itemTypeId = kVP.Key,
                quantity = kVP.Value
            });
        }
    }

    /// <summary>
    /// Disabling control freezes departure and worker decisions while editing. The working list
    /// holds clones, so edits cannot touch the live stops.
    /// </summary>
    public void StartModifyingVehicleStops()
    {
        SetControlState(ControlState.DISABLED);
        isModifyingVehicleStops = true;
        modifyingVehicleStops.Clear();
        foreach (VehicleStop vehicleStop in vehicleStops)
        {
            modifyingVehicleStops.Add(vehicleStop.Clone());
        }

        if (onModifyingVehicleStopsChanged != null)
        {
            onModifyingVehicleStopsChanged(isModifyingVehicleStops);
        }
    }

    /// <summary>
    /// Control is made ACTIVE before CheckCurrentStopOrders, which returns at once while DISABLED;
    /// the clones are then discarded.
    /// </summary>
    public void CancelModifyingVehicleStops()
    {
        SetControlState(ControlState.ACTIVE);
        CheckCurrentStopOrders();
        modifyingVehicleStops.Clear();
        isModifyingVehicleStops = false;

        if (onModifyingVehicleStopsChanged != null)
        {
            onModifyingVehicleStopsChanged(isModifyingVehicleStops);
        }
    }

    /// <summary>
    /// The new stop takes the next uid but joins only the working list.
    /// </summary>
    public void AddModifyingVehicleStop(Building station)
    {
        VehicleStop vehicleStop = new VehicleStop();
        vehicleStop.OnCreation(vehicleStopUIdCounter++, null, this, station);
        modifyingVehicleStops.Add(vehicleStop);
        if (onTempVehicleStopAdded != null)
        {
            onTempVehicleStopAdded(this, vehicleStop);
        }
    }

    /// <summary>
    /// Searches from the end for the stop; dir 1 moves it one place later and -1 one place earlier,
    /// while any other value just raises the event. Example: [A, B, C] moving B with dir 1 gives
    /// [A, C, B].
    /// </summary>
    public void MoveModifyingVehicleStop(VehicleStop targetVehicleStop, int dir)
    {
        int numModifyingVehicleStops = modifyingVehicleStops.Count;
        while (numModifyingVehicleStops-- > 0)
        {
            if(modifyingVehicleStops[numModifyingVehicleStops] == targetVehicleStop)
            {
                if (dir == 1)
                {
                    modifyingVehicleStops.RemoveAt(numModifyingVehicleStops);
                    modifyingVehicleStops.Insert(numModifyingVehicleStops + 1, targetVehicleStop);
                }
                else if (dir == -1)
                {
                    modifyingVehicleStops.RemoveAt(numModifyingVehicleStops);
                    modifyingVehicleStops.Insert(numModifyingVehicleStops - 1, targetVehicleStop);
                }

                if (onTempVehicleStopsChanged != null)
                {
                    onTempVehicleStopsChanged(this);
                }
                return;
            }
        }
    }

    /// <summary>
    /// The removed event is raised whether or not the stop was in the list.
    /// </summary>
    public void RemoveModifyingVehicleStop(VehicleStop doomedVehicleStop)
    {
        modifyingVehicleStops.Remove(doomedVehicleStop);
        if(onTempVehicleStopRemoved != null)
        {
            onTempVehicleStopRemoved(this, doomedVehicleStop);
        }
    }

    /// <summary>
    /// Replaces the schedule with the given stops and rebuilds its track connections. Items that
    /// can no longer be routed are destroyed, and routes at the old stations are rechecked. A new
    /// current stop is chosen and the train is moved on if needed. Control is then re-enabled and
    /// demands, exports, alerts and listeners are refreshed.
    /// </summary>
    public bool ConfirmModifyingVehicleStops(List<VehicleStop> _modifyingVehicleStops)
    {
        Building currentStopBuilding = currentVehicleStop?.building;

        currentVehicleStop = null;

        // Old stop buildings are collected once each before ClearVehicleStops empties the list, so
        // their stored items can be rerouted afterwards.
        List<Building> affectedBuildings = new List<Building>();
        HashSet<Building> affectedBuildingsHash = new HashSet<Building>();
        int numVS = vehicleStops.Count;
        for (int i = 0; i < numVS; i++)
        {
            VehicleStop vs = vehicleStops[i];
            if ( affectedBuildingsHash.Add(vs.building) )
            {
                affectedBuildings.Add(vs.building);
            }
        }

        ClearVehicleStops();

        foreach (VehicleStop modVS in _modifyingVehicleStops)
        {
            vehicleStops.Add(modVS);
        }
        numVS = vehicleStops.Count;

        for (int i = 0; i < numVS; i++)
        {
            VehicleStop cVS = vehicleStops[i];
            // The loop keeps going, so the last new stop at the previous current building wins.
            if(cVS.building == currentStopBuilding)
            {
                currentVehicleStop = cVS;
            }

            // Each stop gets a connection to each later stop's building, wrapping around, until it
            // meets a stop at its own building or itself; 40 is a cap per stop. Example: [A, B, C]
            // gives A→B, A→C, B→C, B→A, C→A and C→B.
            int nextIndex = i;
            int nextLoopProtection = 40;
            while (nextLoopProtection-- > 0)
            {
                nextIndex++;
                if (nextIndex >= numVS)
                {
                    nextIndex = 0;
                }
                if (nextIndex == i || vehicleStops[nextIndex].building == cVS.building)
                {
                    break;
                }


                TrackConnection trackConnection = new TrackConnection();
                trackConnection.OnCreation(this, cVS, cVS.building, vehicleStops[nextIndex].building);
                this.ownerData.owner.OnCreateTransportConnection(trackConnection);
            }
        }

        // Both stored and incoming items are checked; any whose next hop now ends at a building
        // with no stop is destroyed as unroutable.
        List<Item> oldStoredItems = ReusableData.GetItemList();
        GetAllStoredItems(oldStoredItems);
        GetAllDestinedItems(oldStoredItems);
        foreach (Item item in oldStoredItems)
        {
            bool stillHasDestination = false;
            if (item.nextTransportConnection != null)
            {
                if (DoesStopAt(item.nextTransportConnection.GetEndBuilding()))
                {
                    stillHasDestination = true;
                }
            }

            if (stillHasDestination == false)
            {
                Game.instance.DestroyUnroutableItem(this.ownerData.owner, item, item.destinationBuilding, this, true);
            }
        }
        ReusableData.Release(oldStoredItems);

        foreach (Building building in affectedBuildings)
        {
            building.RecheckStoredItemRoutes(TransportConnection.Type.TRACK);
        }

        // No stop matched the old current building. A docked train takes the stop at its dock, or
        // else the first stop, and then advances to the stop after it. If a current stop matched
        // but the engine has no route left, the train also advances.
        if (currentVehicleStop == null)
        {
            if (dockedStation != null)
            {
                foreach(VehicleStop vS in vehicleStops)
                {
                    if (vS.building == dockedStation)
                    {
                        currentVehicleStop = vS;
                        break;
                    }
                }
            }
            else
            {
                currentVehicleStop = vehicleStops[0];
            }
            TryAdvanceToNextVehicleStop();
        }
        else if (engine.trainLocomotorData.trackRouteSequence.Count == 0)
        {
            TryAdvanceToNextVehicleStop();
        }

        modifyingVehicleStops.Clear();
        isModifyingVehicleStops = false;

        SetControlState(ControlState.ACTIVE);

        ownerData.owner.RecheckAllItemDemands();
        ownerData.owner.RecheckAllItemExports();

        // Runs only when docked; CheckCurrentStopOrders reads dockedStation.
        if (IsDocked())
        {
            CheckCurrentStopOrders();
        }

        if (this.ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshIdleTrainAlert();
        }

        if (onModifyingVehicleStopsChanged != null)
        {
            onModifyingVehicleStopsChanged(isModifyingVehicleStops);
        }

        return true;
    }

    /// <summary>
    /// Builds a stop at the start building of a track connection from a save below the bundle
    /// threshold. It is marked current when that connection was the saved current one, and it is
    /// flagged so OnPostDeserialise builds the new connections.
    /// </summary>
    public void CreateVehicleStopFromOldGame(TrackConnection trackConnection)
    {
        VehicleStop vehicleStop = new VehicleStop();
        vehicleStop.OnCreation(vehicleStopUIdCounter++, null, this, trackConnection.GetStartBuilding());
        vehicleStops.Add(vehicleStop);

        if (trackConnection.uid == zzz_ppCurrentTrackConnectionUId)
        {
            currentVehicleStop = vehicleStop;
        }

        hasQueuedOldVehicleStops = true;
    }

    /// <summary>
    /// Links the queued stops with the same cyclic scheme as ConfirmModifyingVehicleStops, passing
    /// true as an extra argument; it does not change the current stop or touch items.
    /// </summary>
    private void ProcessNewVehicleStopsFromOldGame()
    {
        int numVS = vehicleStops.Count;
        for (int i = 0; i < numVS; i++)
        {
            VehicleStop cVS = vehicleStops[i];

            int nextIndex = i;
            int nextLoopProtection = 40;
            while (nextLoopProtection-- > 0)
            {
                nextIndex++;
                if (nextIndex >= numVS)
                {
                    nextIndex = 0;
                }
                if (nextIndex == i || vehicleStops[nextIndex].building == cVS.building)
                {
                    break;
                }


                TrackConnection trackConnection = new TrackConnection();
                trackConnection.OnCreation(this, cVS, cVS.building, vehicleStops[nextIndex].building, true);
                this.ownerData.owner.OnCreateTransportConnection(trackConnection);
            }
        }
    }

    /// <summary>
    /// Searches live stops first, then the working list; null when the uid is in neither.
    /// </summary>
    public VehicleStop FindVehicleStopByUId(int uid)
    {
        foreach (VehicleStop vehicleStop in vehicleStops)
        {
            if (vehicleStop.uid == uid)
            {
                return vehicleStop;
            }
        }

        foreach (VehicleStop vehicleStop in modifyingVehicleStops)
        {
            if (vehicleStop.uid == uid)
            {
                return vehicleStop;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes the whole schedule and destroys all hopper items. A train that is not docked is
    /// stopped; a docked one cancels the incoming storage slots reserved for its destined items.
    /// Each former station then rechecks its track routes once, and the current stop is cleared.
    /// </summary>
    public void ClearAllVehicleStops()
    {
        // Copied first because ClearVehicleStops empties vehicleStops.
        List<VehicleStop> affectedVehicleStops = new List<VehicleStop>(vehicleStops);

        ClearVehicleStops();

        foreach (TrainHopper trainHopper in hoppers)
        {
            trainHopper.storageData.DestroyStoredItems(true);
        }

        if (IsDocked() == false)
        {
            engine.trainLocomotorData.Stop();
            {
                StopMoving();
            }
        }
        else
        {
            List<Item> destinedItems = ReusableData.GetItemList();
            GetAllDestinedItems(destinedItems);
            int numDestinedItems = destinedItems.Count;
            while (numDestinedItems-- > 0)
            {
                Item unloadingItem = destinedItems[numDestinedItems];
                if (unloadingItem.nextStorageLocation != null)
                {
                    unloadingItem.nextStorageLocation.storageBlock.UnExpectItem(unloadingItem, unloadingItem.nextStorageLocation);
                    unloadingItem.nextStorageLocation = null;
                }
            }
            ReusableData.Release(destinedItems);
        }

        affectedStationsHash.Clear();
        foreach (VehicleStop vehicleStop in affectedVehicleStops)
        {
            affectedStationsHash.Add(vehicleStop.building);
        }

        usedStationsHash.Clear();
        foreach (VehicleStop vehicleStop in affectedVehicleStops)
        {
            // The set makes each building recheck only once, even if it appears in several stops.
            if(usedStationsHash.Add(vehicleStop.building))
            {
                vehicleStop.building.RecheckStoredItemRoutes(TransportConnection.Type.TRACK);
            }
        }

        currentVehicleStop = null;

        if (ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshIdleTrainAlert();
        }

        if(onVehicleStopsCleared != null)
        {
            onVehicleStopsCleared(this);
        }
    }

    /// <summary>
    /// Destroys every stop's outgoing connections from last to first, empties the schedule and
    /// clears the stuck flag; it leaves currentVehicleStop alone.
    /// </summary>
    private void ClearVehicleStops()
    {
        int numVehicleStops = vehicleStops.Count;
        while (numVehicleStops-- > 0)
        {

            List<TransportConnection> outgoingTransportConnections = vehicleStops[numVehicleStops].outgoingTransportConnections;
            int numOutGoingConnections = outgoingTransportConnections.Count;
            while (numOutGoingConnections-- > 0)
            {
                ownerData.owner.DestroyTransportConnection(outgoingTransportConnections[numOutGoingConnections], TransportConnectionRemovalSource.VEHICLE);
            }
        }
        vehicleStops.Clear();
        ChangeIsStuck(false);
    }

    /// <summary>
    /// Losing any one of this train's track connections wipes the whole schedule.
    /// </summary>
    public void OnTrackConnectionDestroyed(TrackConnection trackConnection)
    {
        ClearAllVehicleStops();
    }

    private bool DoesStopAt(Building port)
    {
        int numVehicleStop = vehicleStops.Count;
        for (int i = 0; i < numVehicleStop; i++)
        {
            if (vehicleStops[i].building == port)
            {
                return true;
            }
        }
        return false;
    }

    public VehicleStop GetNextVehicleStop()
    {
        return GetVehicleStopAfter(currentVehicleStop);
    }

    /// <summary>
    /// Returns null for schedules with 0 or 1 stops, or when the stop is not in the list, including
    /// null. The last stop wraps to the first. Example: [A, B, C] after C gives A.
    /// </summary>
    public VehicleStop GetVehicleStopAfter(VehicleStop checkVehicleStop)
    {
        int numVS = vehicleStops.Count;
        if (numVS <= 1)
        {
            return null;
        }

        for(int i = 0; i < numVS; i++)
        {
            if(vehicleStops[i] == checkVehicleStop)
            {
                if (i == numVS - 1)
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
    /// Uses the first stop whose building is the docked station, wrapping after the last; null when
    /// no stop matches.
    /// </summary>
    public VehicleStop GetNextVehicleStopAfterDockedPort()
    {
        int numVS = vehicleStops.Count;
        for (int i = 0; i < numVS; i++)
        {
            if (vehicleStops[i].building == dockedStation)
            {
                if (i == numVS-1)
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

    private void StartMoving()
    {
        SetState(State.IN_MOTION);
        engine.trainLocomotorData.RefreshSpeed();
        AddTrainEvent(EntityEvent.Type.TrainStartMoving);
    }

    private void StopMoving()
    {
        this.SetState(State.IDLE);
        AddTrainEvent(EntityEvent.Type.TrainStopMoving);
    }

    /// <summary>
    /// Pauses the locomotor, queues the train on the blocking track and goes IDLE; OnTrackOpened
    /// reverses this.
    /// </summary>
    public void OnBlocked(Track blockedTrack)
    {
        engine.trainLocomotorData.Pause();
        isBlocked = true;
        blockedTrack.QueueBlockedTrain(this);
        if (engine.driverUnit != null)
        {
            engine.driverUnit.AddEvent(EntityEvent.Type.UnitTrainDriverToggleBlocked, 1);
        }

        StopMoving();
    }

    public void OnTrackOpened()
    {
        isBlocked = false;
        if (engine.driverUnit != null)
        {
            engine.driverUnit.AddEvent(EntityEvent.Type.UnitTrainDriverToggleBlocked, 0);
        }

       StartMoving();
    }

    /// <summary>
    /// Only a stuck train retries pathing when the network changes.
    /// </summary>
    public void OnNewTrackOrSignal()
    {
        if(isStuck == false)
        {
            return;
        }
        TryAdvanceToNextVehicleStop();
    }

    /// <summary>
    /// When the next stop is at the docked station, the stop after the docked station's first entry
    /// is used. With no candidate, for example a one-stop schedule, the first stop is used; with no
    /// stops at all the train is marked stuck. currentVehicleStop changes only when HeadToStation
    /// finds a route.
    /// </summary>
    public bool TryAdvanceToNextVehicleStop()
    {
        VehicleStop nextVehicleStop = GetNextVehicleStop();
        Building nextStation = nextVehicleStop?.building;
        if (nextStation == dockedStation)
        {
            nextVehicleStop = GetNextVehicleStopAfterDockedPort();
        }
        if (nextVehicleStop == null)
        {
            if(vehicleStops.Count > 0)
            {
                nextVehicleStop = vehicleStops[0];
            }
            else
            {
                ChangeIsStuck(true);
                return false;
            }
        }
        if (HeadToStation(nextVehicleStop.building) == false)
        {
            return false;
        }
        currentVehicleStop = nextVehicleStop;
        if(onCurrentVehicleStopChanged != null)
        {
            onCurrentVehicleStopChanged(this, currentVehicleStop);
        }
        return true;
    }

    /// <summary>
    /// Refreshes the alert and raises the event only on a real change.
    /// </summary>
    private void ChangeIsStuck(bool newIsStuck)
    {
        if(isStuck == newIsStuck)
        {
            return;
        }

        isStuck = newIsStuck;

        if (this.ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshStuckTrainAlert();
        }

        if (onStuckChanged != null)
        {
            onStuckChanged(isStuck);
        }
    }

    /// <summary>
    /// A stuck train gets its departure check moved to one unit ahead, so it retries soon.
    /// </summary>
    public void OnTrackAdded()
    {
        if(isStuck)
        {
            timestampData.ReplaceNextTimestamp(TimestampAction.TRAIN_CHECK_DEPART, 1);
        }
    }

    public bool HasRuleFor(ItemID itemTypeId)
    {
        foreach(VehicleStop vehicleStop in vehicleStops)
        {
            if(vehicleStop.HasRuleFor(itemTypeId))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Besides the event, the local player's trains also emit a global "meFlagRulesChanged" event.
    /// </summary>
    public void OnTransportRulesUpdated(VehicleStop vehicleStop)
    {
        if (onTransportRulesUpdated != null)
        {
            onTransportRulesUpdated(vehicleStop);
        }

        if (this.ownerData.owner.IsMe())
        {
            GameEventAggregator.Emit<Train>("meFlagRulesChanged", this);
        }
    }

    /// <summary>
    /// Decides whether a docked train leaves now. It does nothing when control is DISABLED, the
    /// train is moving or there is no current stop. Otherwise it gathers what work is left and
    /// compares the time docked against the maximum docked length.
    /// </summary>
    private void CheckCurrentStopOrders()
    {
        if (controlState == ControlState.DISABLED)
        {
            return;
        }
        if (state == State.IN_MOTION)
        {
            return;
        }
        if (currentVehicleStop == null)
        {
            return;
        }

        bool shouldDepart = false;
        int destinedItemCount = GetDestinedItemCount();
        bool hasItemsToUnload = false;
        bool hasAssignedItems = false;
        bool hasItemsToLoad = false;

        // Destroyed items are pruned from the back so removal does not shift indexes still to be
        // visited.
        int numValidItems = validItemsToLoad.Count;
        while (numValidItems-- > 0)
        {
            if (validItemsToLoad[numValidItems].isDestroyed)
            {
                validItemsToLoad.RemoveAt(numValidItems);
            }
        }

        // Loadable items with space left are enough to stay, so the unload scan is skipped.
        if (validItemsToLoad.Count > 0 && IsFullyLoaded() == false)
        {
            hasItemsToLoad = true;
        }
        else
        {
            List<Item> storedItems = ReusableData.tempItems;
            storedItems.Clear();
            GetAllStoredItems(storedItems);
            int numStoredItems = storedItems.Count;
            // Only stored items whose next hop ends at this station matter; the scan stops early
            // once both unload and assigned work are found.
            while (numStoredItems-- > 0)
            {
                Item storedItem = storedItems[numStoredItems];
                if (storedItem.nextTransportConnection != null && storedItem.nextTransportConnection.GetEndBuilding() == dockedStation)
                {
                    // An item continuing by track counts as unloadable only while the station's
                    // outgoing storage has room. Any other onward connection, or none, always counts.
                    if (storedItem.nextAfterTransportConnection != null)
                    {
                        if (storedItem.nextAfterTransportConnection.type != TransportConnection.Type.TRACK)
                        {
                            hasItemsToUnload = true;
                        }
                        else if (dockedStation.transportOutgoingStorageData.IsFull() == false)
                        {
                            hasItemsToUnload = true;
                        }
                    }
                    else
                    {
                        hasItemsToUnload = true;
                    }
                    if (storedItem.assignedUnit != null)
                    {
                        hasAssignedItems = true;
                    }
                    if (hasItemsToUnload && hasAssignedItems)
                    {
                        break;
                    }
                }
            }
        }

        bool hasExceededDockedLength = false;
        // Leaves at once when there is nothing to unload, nothing incoming, nothing to load, no
        // worker holds an item, and the train is full or the station bans all outgoing item types.
        if (!hasItemsToUnload && destinedItemCount == 0 && !hasItemsToLoad && !hasAssignedItems
            && (IsFullyLoaded() || dockedStation.outgoingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS)))
        {
            shouldDepart = true;
        }
        else
        {
            int numTicksDocked = Game.instance.gameTick - dockedTick;
            // The limit is defaultMaximumDockedLength × 60 ticks. Past it, the train leaves if no
            // work is left. Otherwise it waits and is marked as preparing to depart, unless more
            // than three times the limit has passed and only unloads remain. Example: a limit of
            // 10 gives 600 ticks, and at 2000 ticks the ratio of about 3.33 makes it leave.
            float maximumDockedTicks = this.GetInfo<TrainInfo>().defaultMaximumDockedLength * 60f;
            hasExceededDockedLength = numTicksDocked >= maximumDockedTicks;
            if (hasExceededDockedLength)
            {
                shouldDepart = true;
                if (destinedItemCount > 0 || hasItemsToLoad || hasAssignedItems || hasItemsToUnload)
                {
                    isPreparingToDepart = true;
                    shouldDepart = false;
                    if (numTicksDocked / maximumDockedTicks > 3f && destinedItemCount == 0 && !hasItemsToLoad && !hasAssignedItems)
                    {
                        shouldDepart = true;
                    }
                }
            }
        }

        if (shouldDepart)
        {
            TryAdvanceToNextVehicleStop();
            return;
        }

        // A train past the limit that stays is checked again 10 units later.
        if (hasExceededDockedLength)
        {
            timestampData.MarkNextTimestamp(TimestampAction.TRAIN_CHECK_DEPART, 10f);
        }
    }

    /// <summary>
    /// Sent to the engine and every hopper; the train entity itself gets no event.
    /// </summary>
    private void AddTrainEvent(EntityEvent.Type type)
    {
        engine.AddEvent(type, 0);
        int numHoppers = hoppers.Count;
        while (numHoppers-- > 0)
        {
            hoppers[numHoppers].AddEvent(type, 0);
        }
    }

    /// <summary>
    /// Handles the two train timestamps by re-checking departure or re-trying the route; true means
    /// the action was handled here.
    /// </summary>
    public override bool ProcessAction(int action)
    {
        base.ProcessAction(action);
        switch ((TimestampAction)action)
        {
            case TimestampAction.TRAIN_CHECK_DEPART:
                CheckCurrentStopOrders();
                return true;
            case TimestampAction.TRAIN_CHECK_ROUTE:
                TryAdvanceToNextVehicleStop();
                return true;
        }
        return false;
    }

    /// <summary>
    /// Speed is computed once so every vehicle moves the same amount. When moving forwards, the
    /// engine updates first and then the hoppers front to back; otherwise the last hopper goes
    /// first and the engine last, so the leading vehicle always moves first.
    /// </summary>
    public override void CustomUpdate()
    {
        float speed = engine.trainLocomotorData.CalculateSpeed();
        if (engine.trainLocomotorData.isMovingForwards)
        {
            engine.CustomUpdate(speed);
            int numHoppers = hoppers.Count;
            for (int i = 0; i < numHoppers; i++)
            {
                hoppers[i].CustomUpdate(speed);
            }
            return;
        }

        for (int i = hoppers.Count - 1; i >= 0; i--)
        {
            hoppers[i].CustomUpdate(speed);
        }
        engine.CustomUpdate(speed);
    }

    /// <summary>
    /// IN_MOTION needs currentVehicleStop to name the destination; states other than IDLE and
    /// IN_MOTION give an empty string.
    /// </summary>
    public override string GetStatus()
    {
        switch (state)
        {
            case State.IDLE:
                return "Idle";
            case State.IN_MOTION:
                return "Heading to " + currentVehicleStop.building.GetName();
        }
        return "";
    }

    // ----------------------  SAVING AND LOADING ------------------------

    public override int Serialise(byte[] buffer, int offset)
    {

        // The write order must match Deserialise exactly. References are stored as uids with -1
        // for none, and the base entity data follows the train's own fields.
        offset = DataEncoder.Encode((byte)state, buffer, offset);

        offset = DataEncoder.Encode((byte)controlState, buffer, offset);
        offset = DataEncoder.Encode(engine.uid, buffer, offset);

        // Hopper uids keep train order so OnPostDeserialise rebuilds the hoppers front to back.
        List<int> hopperUIds = new List<int>();
        int numHoppers = hoppers.Count;
        for (int i = 0; i < numHoppers; i++)
        {
            hopperUIds.Add(hoppers[i].uid);
        }
        offset = DataEncoder.Encode(hopperUIds.ToArray(), buffer, offset);

        offset = DataEncoder.Encode(currentVehicleStop != null ? currentVehicleStop.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(vehicleStopUIdCounter, buffer, offset);


        offset = DataEncoder.Encode(targetStation != null ? targetStation.uid : -1, buffer, offset);

        offset = DataEncoder.Encode(dockedStation != null ? dockedStation.uid : -1, buffer, offset);


        offset = DataEncoder.Encode(dockedTick, buffer, offset);

        offset = DataEncoder.Encode(departureTick, buffer, offset);

        List<int> itemUids = new List<int>();
        int numItems = validItemsToLoad.Count;
        for (int i = 0; i < numItems; i++)
        {
            itemUids.Add(validItemsToLoad[i].uid);
        }
        offset = DataEncoder.Encode(itemUids.ToArray(), buffer, offset);

        offset = DataEncoder.Encode(lastUndockTick, buffer, offset);
        offset = DataEncoder.Encode(isStuck, buffer, offset);
        // Vehicle stops are encoded inline, unlike the engine and hoppers, which are stored as
        // uids.
        offset = DataEncoder.EncodeList<VehicleStop>(vehicleStops, buffer, offset);
        offset = DataEncoder.Encode(zzz_lastDockTick, buffer, offset);
        offset = DataEncoder.Encode(zzz_recordingTransportConnection != null ? zzz_recordingTransportConnection.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(isBlocked, buffer, offset);
        offset = DataEncoder.EncodeEntityIntDict(entityLastDockTickDict, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Reads fields in Serialise order, each gated on the save's bundle version; a field that is
    /// not read keeps its initial value. References stay as uids until OnPostDeserialise.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        byte stateValue = 0;
        offset = DataEncoder.Decode(out stateValue, buffer, offset);
        state = (State)stateValue;

        byte controlStateValue = 0;
        offset = DataEncoder.Decode(out controlStateValue, buffer, offset);
        controlState = (ControlState)controlStateValue;
        
        
        offset = DataEncoder.Decode(out ppEngineUId, buffer, offset);

        offset = DataEncoder.Decode(out ppHopperUIds, buffer, offset);

        // Saves below this threshold hold track-connection data instead of vehicle stops;
        // CreateVehicleStopFromOldGame later turns it into stops.
        if(Game.instance.currentBundleVersion < 539)
        {
            offset = DataEncoder.Decode(out zzz_ppOtherBaseTrainStationDict, buffer, offset);
            offset = DataEncoder.Decode(out zzz_ppCurrentTrackConnectionUId, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 539)
        {
            offset = DataEncoder.Decode(out ppCurrentVehicleStopUId, buffer, offset);
            offset = DataEncoder.Decode(out vehicleStopUIdCounter, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 364)
        {
            offset = DataEncoder.Decode(out ppTargetStationUId, buffer, offset);
        }
        // Read for every bundle version, unlike the target station above.
        offset = DataEncoder.Decode(out ppDockedStationUId, buffer, offset);
        offset = DataEncoder.Decode(out dockedTick, buffer, offset);

        if(Game.instance.currentBundleVersion >= 282)
        {
            offset = DataEncoder.Decode(out departureTick, buffer, offset);
        }            

        offset = DataEncoder.Decode(out ppValidItemsToLoadUIds, buffer, offset);

        if(Game.instance.currentBundleVersion >= 369)
        {
            offset = DataEncoder.Decode(out lastUndockTick, buffer, offset);
        }

        if(Game.instance.currentBundleVersion >= 409)
        {
            offset = DataEncoder.Decode(out isStuck, buffer, offset);
        }
        
        if(Game.instance.currentBundleVersion >= 539)
        {
            // Replaces the field with the decoded list; the stops are linked back to this train in
            // OnPostDeserialise.
            offset = DataEncoder.DecodeList<VehicleStop>(out vehicleStops, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 590)
        {
            offset = DataEncoder.Decode(out zzz_lastDockTick, buffer, offset);
            offset = DataEncoder.Decode(out ppRecordingTransportConnectionUId, buffer, offset);
        }


        if(Game.instance.currentBundleVersion >= 664)
        {
            offset = DataEncoder.Decode(out isBlocked, buffer, offset);
        }

        if(Game.instance.currentBundleVersion >= 1472)
        {
            // Read into the uid-keyed map; OnPostDeserialise converts it to entity keys.
            offset = DataEncoder.DecodeEntityIntDict(out ppPortLastDockTickDict, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
