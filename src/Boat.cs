/*
 * Models a player-owned boat entity that is built at a boat yard, carries worker units and
 * optional storage, moves over floor tile layers through a boat locomotor, and is saved and loaded
 * as binary data. Creation sets the state and owner, then attaches the storage and locomotor
 * components. AssignDataComponent subscribes to their events, and OnDestroy unsubscribes them.
 * SetState is the shared state-change path: it adjusts dirty flags and raises a StateChange event.
 * Deserialise keeps uids and layer refs in pp fields, and OnPostDeserialise resolves them once
 * entities exist, then reapplies the loaded state.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class Boat : Entity {
    public enum State {
        UNDER_CONSTRUCTION,
        IDLE,
        IN_MOTION
    }

    public enum NavigationType {
        AUTOMATIC,
        MANUAL
    }

    /// <summary>
    /// Change it through SetState so that dirty flags and the StateChange event follow. Deserialise
    /// is the only direct assignment besides OnCreation.
    /// </summary>
    public Boat.State state { get; protected set; }
    public Boat.NavigationType navigationType { get; protected set; }
    public BoatLocomotorData boatLocomotorData;
    /// <summary>
    /// Units listed here are destroyed along with the boat in OnDestroy.
    /// </summary>
    public List<Unit> workerUnits = new List<Unit>();
    public List<FloorTileLayer> targetPierDockingLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Raised by OnFinaliseConstruction after the state becomes IDLE.
    /// </summary>
    public event System.Action onConstructionComplete;
    /// <summary>
    /// Dock raises it with the port and true; Undock raises it with null and false.
    /// </summary>
    public event System.Action<Building, bool> onDockedStateChanged;

    /// <summary>
    /// Worker uids from Deserialise. OnPostDeserialise turns them into workerUnits and drops any
    /// uid that has no live Unit.
    /// </summary>
    private int[] ppWorkerUnitUIds;
    private List<FloorTileLayerRef> ppTargetPierDockingLayers = new List<FloorTileLayerRef>();
    protected FloorTileLayer targetMainDockingLayer;
    private FloorTileLayerRef ppTargetMainDockingLayerRef;
    protected FloorIntVector2 targetMainDockingRotation;
    /// <summary>
    /// -1 means no yard was stored, so OnPostDeserialise skips the lookup.
    /// </summary>
    private int ppConstructionBoatYardUId = -1;
    public Building constructionBoatYard;
    /// <summary>
    /// Set in OnStartConstruction and saved next to the yard reference.
    /// </summary>
    private int constructionBoatYardDockIndex;

    public BoatID typeId;
    public override byte byteTypeId {
        get {
            return (byte)this.typeId;
        }
        set {
            this.typeId = (BoatID)value;
        }
    }

    public BoatInfo GetInfo() {
        return base.GetInfo<BoatInfo>();
    }

    /// <summary>
    /// initialState defaults to UNDER_CONSTRUCTION. The owner is registered before the components
    /// are built. base.OnCreation runs last, after storage, locomotor and timestamp data exist.
    /// </summary>
    public virtual void OnCreation(Player owner, FloorTileLayer layer, FloorIntVector2 direction, Boat.State initialState = Boat.State.UNDER_CONSTRUCTION) {
        this.state = initialState;
        this.SetOwner(owner);
        owner.OnAddBoat(this);
        // A storage component is created only when the boat's info defines storage data, so
        // storageData can stay null and later code checks for that.
        if(this.GetInfo().GetCompInfo<EntityStorageDataInfo>(EntityDataComponent.TypeID.Storage) != null) {
            this.CreateStorage();
        }

        this.CreateBoatLocomotor(layer, direction);
        this.CreateTimestampData();
        base.OnCreation();
    }

    /// <summary>
    /// Runs after every entity is loaded, so uid lookups can succeed. The boat is registered with
    /// its owner again because that registration isn't part of the saved bytes.
    /// </summary>
    public override void OnPostDeserialise() {
        base.OnPostDeserialise();
        this.ownerData.owner.OnAddBoat(this);
        // Cleared first so the list holds only resolved units.
        this.workerUnits.Clear();
        for(int i = 0; i < this.ppWorkerUnitUIds.Length; i++) {
            Unit entityByUId = Game.instance.GetEntityByUId<Unit>(this.ppWorkerUnitUIds[i]);
            if(entityByUId != null) {
                this.workerUnits.Add(entityByUId);
            }
        }

        int dockingLayerCount = this.ppTargetPierDockingLayers.Count;
        for(int j = 0; j < dockingLayerCount; j++) {
            // Each saved layer ref is turned back into a live layer through GetLayer.
            this.targetPierDockingLayers.Add(this.ppTargetPierDockingLayers[j].GetLayer());
        }

        if(this.ppConstructionBoatYardUId != -1) {
            this.constructionBoatYard = Game.instance.GetEntityByUId<Building>(this.ppConstructionBoatYardUId);
        }

        if(this.ppTargetMainDockingLayerRef != null) {
            this.targetMainDockingLayer = this.ppTargetMainDockingLayerRef.GetLayer();
        }

        // The saved dictionary is keyed by entity uid. Entries whose entity no longer resolves are
        // dropped when the entity-keyed dictionary is rebuilt.
        if(this.ppPortLastDockTickDict != null) {
            foreach(KeyValuePair<int, int> current in this.ppPortLastDockTickDict) {
                Entity entityByUId2 = Game.instance.GetEntityByUId<Entity>(current.Key);
                if(entityByUId2 != null) {
                    this.entityLastDockTickDict[entityByUId2] = current.Value;
                }
            }
        }

        // Reapplies the loaded state through SetState, so the matching dirty flags are set and a
        // StateChange event is added, which a plain assignment in Deserialise does not do.
        this.SetState(this.state);
    }

    /// <summary>
    /// Unregisters from the owner, destroys the worker units, then removes the storage and
    /// locomotor handlers added in AssignDataComponent, so those components stop calling back into
    /// this boat.
    /// </summary>
    protected override void OnDestroy() {
        this.ownerData.owner.OnRemoveBoat(this);
        int i = this.workerUnits.Count;
        // The loop runs from the last index down, so the indices not yet visited stay valid if
        // DestroyUnit takes the unit out of this list.
        while(i-- > 0) {
            Game.instance.DestroyUnit(this.workerUnits[i]);
        }

        this.workerUnits.Clear();
        if(this.storageData != null) {
            this.storageData.onAddItem -= new System.Action<EntityStorageData, Item>(this.StorageData_onAddItem);
            this.storageData.onRemoveItem -= new System.Action<EntityStorageData, Item, bool>(this.StorageData_onRemoveItem);
        }

        this.boatLocomotorData.onNewLayer -= new System.Action<FloorTileLayer>(this.Locomotor_onNewLayer);
        base.OnDestroy();
    }

    /// <summary>
    /// Stored items and worker units get renders only when the boat's own render was created; the
    /// method returns false otherwise.
    /// </summary>
    public override bool CreateRender() {
        if(base.CreateRender()) {
            // ReusableData.tempItems is a shared buffer, so it is cleared before being filled with
            // this boat's items.
            ReusableData.tempItems.Clear();
            if(this.storageData != null) {
                this.storageData.GetAllStoredItems(ReusableData.tempItems);
                int i = ReusableData.tempItems.Count;
                while(i-- > 0) {
                    ReusableData.tempItems[i].CreateRender();
                }
            }

            foreach(Unit current in this.workerUnits) {
                if(current != null) {
                    current.CreateRender();
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes the boat's render first, then the render of each stored item, using the shared
    /// tempItems buffer.
    /// </summary>
    public override void DestroyRender() {
        base.DestroyRender();
        if(this.storageData != null) {
            ReusableData.tempItems.Clear();
            this.storageData.GetAllStoredItems(ReusableData.tempItems);
            int i = ReusableData.tempItems.Count;
            while(i-- > 0) {
                ReusableData.tempItems[i].DestroyRender();
            }
        }
    }

    /// <summary>
    /// OnCustomCreation is called on boatLocomotorData, which is assigned in AssignDataComponent,
    /// so this depends on CreateDataComponent having led there.
    /// </summary>
    private void CreateBoatLocomotor(FloorTileLayer layer, FloorIntVector2 direction) {
        this.CreateDataComponent(new BoatLocomotorData());
        this.boatLocomotorData.OnCustomCreation(layer, direction);
    }

    /// <summary>
    /// Hooks each new component as it is attached. Storage gets add and remove handlers, and the
    /// locomotor is cached with a new-layer handler. OnDestroy removes the same handlers.
    /// </summary>
    protected override void AssignDataComponent(EntityDataComponent dataComp) {
        base.AssignDataComponent(dataComp);
        switch(dataComp.typeId) {
            case EntityDataComponent.TypeID.Storage:
                this.storageData.onAddItem += new System.Action<EntityStorageData, Item>(this.StorageData_onAddItem);
                this.storageData.onRemoveItem += new System.Action<EntityStorageData, Item, bool>(this.StorageData_onRemoveItem);
                break;
            case EntityDataComponent.TypeID.Boat_Locomotor:
                this.boatLocomotorData = (BoatLocomotorData)dataComp;
                this.boatLocomotorData.onNewLayer += new System.Action<FloorTileLayer>(this.Locomotor_onNewLayer);
                break;
        }
    }

    /// <summary>
    /// Each time the boat enters a new layer, the fog around it is revealed.
    /// </summary>
    private void Locomotor_onNewLayer(FloorTileLayer obj) {
        this.UpdateFogOfWar();
    }

    /// <summary>
    /// Records which yard and dock are building the boat, so the link survives saving through
    /// Serialise.
    /// </summary>
    public virtual void OnStartConstruction(BoatYardDock boatYardDock) {
        this.constructionBoatYard = boatYardDock.parentBuilding;
        this.constructionBoatYardDockIndex = boatYardDock.dockIndex;
        this.AddEvent(EntityEvent.Type.BoatConstructionStarted);
    }

    /// <summary>
    /// Only raises the completion event; the state stays as it is until OnFinaliseConstruction.
    /// </summary>
    public void OnCompleteConstruction() {
        this.AddEvent(EntityEvent.Type.BoatConstructionCompleted);
    }

    /// <summary>
    /// Moves to IDLE first, so listeners of onConstructionComplete see the finished state.
    /// </summary>
    public virtual void OnFinaliseConstruction() {
        this.SetState(Boat.State.IDLE);
        if(this.onConstructionComplete != null) {
            this.onConstructionComplete();
        }
    }

    public void SetNavigationType(Boat.NavigationType navType) {
        this.navigationType = navType;
    }

    /// <summary>
    /// IDLE clears all dirty flags, IN_MOTION marks the position dirty, and UNDER_CONSTRUCTION
    /// leaves the flags unchanged. Every call adds a StateChange event, even when the state does
    /// not change.
    /// </summary>
    public void SetState(Boat.State newState) {
        this.state = newState;
        switch(this.state) {
            case Boat.State.IDLE:
                this.ClearDirty();
                break;
            case Boat.State.IN_MOTION:
                this.SetDirty(EntityDirtyType.POSITION);
                break;
        }

        this.AddEvent(EntityEvent.Type.StateChange);
    }

    public override void ReachDestination() {
    }

    /// <summary>
    /// The layers are copied into the boat's own list, so the caller can reuse or change its list
    /// afterwards.
    /// </summary>
    public void SetTargetPierDockingLayers(FloorTileLayer mainDockingLayer, FloorIntVector2 mainDockingRotation, List<FloorTileLayer> layers) {
        this.targetMainDockingLayer = mainDockingLayer;
        this.targetMainDockingRotation = mainDockingRotation;
        this.targetPierDockingLayers.Clear();
        foreach(FloorTileLayer current in layers) {
            this.targetPierDockingLayers.Add(current);
        }
    }

    /// <summary>
    /// Uses targetMainDockingLayer, so SetTargetPierDockingLayers must have set it first.
    /// </summary>
    public void SetInstantlyToTargetPier(FloorIntVector2 direction) {
        this.boatLocomotorData.SetInstantlyToLayer(this.targetMainDockingLayer, direction);
    }

    protected void Dock(Building dockedPort) {
        this.boatLocomotorData.OnDock();
        if(this.onDockedStateChanged != null) {
            this.onDockedStateChanged(dockedPort, true);
        }
    }

    public virtual void Undock() {
        if(this.onDockedStateChanged != null) {
            this.onDockedStateChanged(null, false);
        }
    }

    private List<FloorTileLayer> tempRoute = new List<FloorTileLayer>();
    /// <summary>
    /// Returns false when the boat is already on the target layer or when no sea route is found.
    /// Otherwise it starts moving and returns true. tempRoute is a reused field, and it is cleared
    /// before each route is calculated.
    /// </summary>
    public bool TryNavigateTo(FloorTileLayer targetFloorTileLayer) {
        if(this.boatLocomotorData.currentLayer == targetFloorTileLayer) {
            return false;
        }

        this.tempRoute.Clear();
        // The route takes the boat's current heading and its info height into account and is
        // written into tempRoute.
        FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(this.boatLocomotorData.currentLayer, targetFloorTileLayer, this.boatLocomotorData.direction, this.GetInfo().height, null, this.tempRoute);
        if(this.tempRoute.Count > 0) {
            this.ManuallyNavigateTo(this.tempRoute);
        }

        return this.tempRoute.Count > 0;
    }

    /// <summary>
    /// Virtual, so subclasses can change how a found route is followed. SetNavigateTo does the same
    /// steps but cannot be overridden.
    /// </summary>
    protected virtual void ManuallyNavigateTo(List<FloorTileLayer> route) {
        this.SetState(Boat.State.IN_MOTION);
        this.boatLocomotorData.SetFloorTileLayerSequence(route, null, false);
    }

    public void SetNavigateTo(List<FloorTileLayer> route) {
        this.SetState(Boat.State.IN_MOTION);
        this.boatLocomotorData.SetFloorTileLayerSequence(route, null, false);
    }

    private List<FloorTile> affectedTiles = new List<FloorTile>();
    /// <summary>
    /// Reveals tiles for the owner within baseRadius plus the terrain's default fog distance. With
    /// a default of 4, radius is 10: a 21 × 21 block around the current layer is scanned, and
    /// CheapDistanceCheck limits it to tiles within that radius. Tiles outside the floor come back
    /// null and are skipped.
    /// </summary>
    public void UpdateFogOfWar() {
        int baseRadius = 6;
        this.affectedTiles.Clear();
        int radius = baseRadius + Game.instance.codex.terrainInfo.defaultFogOfWarDistance;
        for(int i = -radius; i <= radius; i++) {
            for(int j = -radius; j <= radius; j++) {
                FloorIntVector2 coord = this.boatLocomotorData.currentLayer.coord + new FloorIntVector2(i, j);
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(coord);
                if(floorTile != null && FloorIntVector2.CheapDistanceCheck(this.boatLocomotorData.currentLayer.coord, coord, radius) && floorTile.UpdateFogOfWar(this.ownerData.owner, FloorTile.FogOfWar.VISIBLE, false)) {
                    this.affectedTiles.Add(floorTile);
                }
            }
        }

        this.affectedTiles.Clear();
    }

    /// <summary>
    /// Saved and loaded as a single tick value; within this class only Deserialise assigns it.
    /// </summary>
    protected int zzz_lastDockTick = -1;
    /// <summary>
    /// Last dock tick per entity. It is rebuilt from ppPortLastDockTickDict after loading, because
    /// entities are saved by uid.
    /// </summary>
    protected Dictionary<Entity, int> entityLastDockTickDict = new Dictionary<Entity, int>();
    private Dictionary<int, int> ppPortLastDockTickDict = new Dictionary<int, int>();
    /// <summary>
    /// Each item added to storage raises a boat event that carries the item and its storage
    /// location.
    /// </summary>
    protected virtual void StorageData_onAddItem(EntityStorageData storageData, Item item) {
        this.AddBoatItemAddedToStorageEvent(item, item.currentStorageLocation);
    }

    protected virtual void StorageData_onRemoveItem(EntityStorageData storageData, Item item, bool wasFull) {
    }

    /// <summary>
    /// The base boat gives idle port units no action; it returns null.
    /// </summary>
    public virtual PortWorkerAction OnIdlePortUnit(Building port, Unit unit) {
        return null;
    }

    /// <summary>
    /// If the boat has no custom name, it is renamed with the localized EntityNameFormat, filled
    /// with the unit's short name and the current name. The unit gets a render only when the boat's
    /// tile is not hidden from the local player.
    /// </summary>
    public void AddWorkerUnit(Unit unit) {
        this.workerUnits.Add(unit);
        if(!base.HasCustomName()) {
            this.SetName(ReusableData.FormatString(LocalizationManager.GetTranslation("EntityNameFormat", true, 0, true, false, null, null), unit.GetShortName(), base.GetName()), false);
        }

        if(this.boatLocomotorData.currentLayer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN) {
            unit.CreateRender();
        }
    }

    /// <summary>
    /// Searches from the end and returns the unit's index. A unit that isn't listed also gives 0,
    /// the same result as the first slot.
    /// </summary>
    public int GetWorkerUnitSlot(Unit unit) {
        int i = this.workerUnits.Count;
        while(i-- > 0) {
            if(this.workerUnits[i] == unit) {
                return i;
            }
        }

        return 0;
    }

    public void RemoveWorkerUnit(Unit unit) {
        this.workerUnits.Remove(unit);
    }

    /// <summary>
    /// Each update is passed straight to the locomotor.
    /// </summary>
    public override void CustomUpdate() {
        this.boatLocomotorData.CustomUpdate();
    }

    public override string ToString() {
        return ReusableData.FormatString<int, string>("[Boat({0}) state:{1}]", this.uid, this.state.ToString());
    }

    /// <summary>
    /// The write order must match the read order in Deserialise. Worker units are stored as a uid
    /// array, and a missing main docking layer is written as a null object.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode((byte)this.state, buffer, offset);
        offset = DataEncoder.Encode((byte)this.navigationType, buffer, offset);
        offset = DataEncoder.EncodeObj(this.storageData, buffer, offset);
        offset = DataEncoder.EncodeEntity(this.constructionBoatYard, buffer, offset);
        offset = DataEncoder.Encode(this.constructionBoatYardDockIndex, buffer, offset);
        List<int> workerUnitUIds = new List<int>();
        int count = this.workerUnits.Count;
        for(int i = 0; i < count; i++) {
            workerUnitUIds.Add(this.workerUnits[i].uid);
        }

        offset = DataEncoder.Encode(workerUnitUIds.ToArray(), buffer, offset);
        offset = DataEncoder.EncodeObj((this.targetMainDockingLayer != null) ? this.targetMainDockingLayer.GetRef() : null, buffer, offset);
        offset = DataEncoder.Encode(this.targetMainDockingRotation, buffer, offset);
        offset = DataEncoder.Encode(this.targetPierDockingLayers, buffer, offset);
        offset = DataEncoder.Encode(this.zzz_lastDockTick, buffer, offset);
        offset = DataEncoder.EncodeEntityIntDict(this.entityLastDockTickDict, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Reads are gated on the bundle version. For example, a version 300 bundle reads the yard
    /// fields (207 and up) and the main docking layer and rotation (267 and up), but not
    /// zzz_lastDockTick (328 and up) or the dock tick dictionary (1472 and up). Fields that are
    /// skipped keep their current values.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset) {
        byte stateByte;
        offset = DataEncoder.Decode(out stateByte, buffer, offset);
        this.state = (Boat.State)stateByte;
        byte navigationTypeByte = 0;
        offset = DataEncoder.Decode(out navigationTypeByte, buffer, offset);
        this.navigationType = (Boat.NavigationType)navigationTypeByte;
        // Bundles up to version 1300 hold the storage data inline, so a new EntityStorageData is
        // built and fills itself; later bundles go through DecodeObj.
        if(Game.instance.currentBundleVersion <= 1300) {
            this.storageData = new EntityStorageData();
            offset = this.storageData.Deserialise(buffer, offset);
        } else {
            offset = DataEncoder.DecodeObj<EntityStorageData>(out this.storageData, buffer, offset);
        }

        if(Game.instance.currentBundleVersion >= 207) {
            offset = DataEncoder.DecodeEntity(out this.ppConstructionBoatYardUId, buffer, offset);
            offset = DataEncoder.Decode(out this.constructionBoatYardDockIndex, buffer, offset);
        }

        offset = DataEncoder.Decode(out this.ppWorkerUnitUIds, buffer, offset);
        if(Game.instance.currentBundleVersion >= 267) {
            offset = DataEncoder.DecodeObj<FloorTileLayerRef>(out this.ppTargetMainDockingLayerRef, buffer, offset);
            offset = DataEncoder.Decode(out this.targetMainDockingRotation, buffer, offset);
        }

        offset = DataEncoder.Decode(out this.ppTargetPierDockingLayers, buffer, offset);
        if(Game.instance.currentBundleVersion >= 328) {
            offset = DataEncoder.Decode(out this.zzz_lastDockTick, buffer, offset);
        }

        if(Game.instance.currentBundleVersion >= 1472) {
            offset = DataEncoder.DecodeEntityIntDict(out this.ppPortLastDockTickDict, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
