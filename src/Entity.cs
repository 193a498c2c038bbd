/*
 * Base class for every simulated game object. It holds a numeric uid, a type tag and a list of
 * data components (owner, storage, occupier, timestamps, locomotion and so on) that carry most of
 * its state. Components are attached through CreateDataComponent, which also caches the common
 * ones in typed fields. Creation and deserialisation then run the component hooks in a fixed order
 * before OnCacheAndListeners. Every net change to the dirty flags is reported to
 * Game.instance.UpdateDirtyEntity. Visual changes leave as EntityEvent objects from ReusableData,
 * stamped with uid and tick and queued on GameRender; destruction tears down components, queues a
 * destroyed event and then raises onDestroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

/// <summary>
/// Inheriting FastPriorityQueueNode lets an entity be enqueued directly in a Priority_Queue
/// FastPriorityQueue, which stores the priority and queue position on the node itself.
/// </summary>
public class Entity : Priority_Queue.FastPriorityQueueNode, IExtSerialisable, ISerialisable {
    // Events
    public event Action<Entity> onDestroyed;
    public event Action<Entity> onNameChanged;

    // Properties
    public bool isDestroyed { get; private set; }

    // Constants
    public const int UID_TEMP_BUILDING = int.MaxValue - 1000;
    /// <summary>
    /// Fixed uids for temporary entities, counted down from int.MaxValue. The lowest of them,
    /// UID_TEMP_BUILDING at int.MaxValue - 1000, is well inside the band IsPreparedEntity accepts,
    /// which starts at int.MaxValue - 500000 = 2146983647.
    /// </summary>
    public const int UID_TEMP_START_FLAG = int.MaxValue - 1;
    public const int UID_TEMP_END_FLAG = int.MaxValue - 2;
    public const int UID_TEMP_FLORA = int.MaxValue - 200;
    public const int UID_TEMP_TRACK = int.MaxValue - 10;
    public const int UID_TEMP_BRIDGE = int.MaxValue - 20;
    public const int UID_TEMP_UTILITY = int.MaxValue - 40;

    // Debug
    public static int constructorCount = 0;
    /// <summary>
    /// Incremented by the finaliser when the garbage collector reclaims an instance, so
    /// constructorCount minus destructorCount counts entities built but not yet finalised.
    /// </summary>
    public static int destructorCount = 0;

    // Public Variables
    public int uid;
    /// <summary>
    /// Type tag read by GetInfo, ToString, the Is overloads and the destruction checks.
    /// GenerateObject sets it, and Deserialise reads it before anything else.
    /// </summary>
    public EntityInfo.Type type;
    /// <summary>
    /// Shortcuts to components held in dataComponents, filled by AssignDataComponent. Each stays
    /// null until a component with the matching TypeID is attached.
    /// </summary>
    public EntityCustomMetaData customMetaData;
    public EntityStorageData storageData;
    public EntityOccupierData occupierData;
    public EntityTimestampData timestampData;
    public EntityLocomotorData locomotorData;
    public EntityDirectLocomotorData directLocomotorData;
    /// <summary>
    /// Owns the components in attach order. Every hook loop runs in this order, and
    /// GetDataComponent returns the first match.
    /// </summary>
    public List<EntityDataComponent> dataComponents = new List<EntityDataComponent>();
    /// <summary>
    /// Starts as a standalone instance that is not in dataComponents, so it is neither serialised
    /// nor torn down with the list. An attached Owner component replaces it.
    /// </summary>
    public EntityOwnerData ownerData = new EntityOwnerData();
    public int pTypeId0;
    public byte pTypeId1;
    protected byte _pTypeId2;
    public byte pTypeId2 {
        get => _pTypeId2;
        set => _pTypeId2 = value;
    }
    protected byte _typeId;
    /// <summary>
    /// Together with type, this selects the codex entry in GetInfo and the Lexicon name in
    /// ToString. Changing it through this setter does not clear the cached info; UpdateType does.
    /// </summary>
    public virtual byte byteTypeId {
        get => _typeId;
        set => _typeId = value; 
    }
    public Dictionary<int, HashSet<string>> customLogs = new Dictionary<int, HashSet<string>>();
    /// <summary>
    /// Bit flags that are changed through SetDirty, UnsetDirty, ChangeDirty or ClearDirty so that
    /// Game hears of each net change; writing the field directly skips that notification.
    /// </summary>
    public EntityDirtyType dirtyTypes = EntityDirtyType.NONE;

    // Prepared Destruction
    protected bool isPreparedDestruction = false;
    /// <summary>
    /// Set by UnsetPreparedDestroy and never reset in this class, so it records that a preparation
    /// was undone at least once.
    /// </summary>
    protected bool wasPreparedDestruction = false;

    // Privates

    // --- Info
    private EntityInfo _info; // Use GetInfo()

    // ================================================================================
    // Main
    // ================================================================================

    // ----------------------
    // Constructor and Destructor
    // ----------------------

    public Entity() {
        Entity.constructorCount++;
    }

    ~Entity() {
        Entity.destructorCount++;
    }

    // ----------------------
    // Get info
    // ----------------------

    public T GetInfo<T>() where T : EntityInfo {
        // The info is looked up once from the codex by (type, byteTypeId) and cached. The cast to
        // T throws InvalidCastException if the cached info is not a T, and both keys must be set
        // before the first call.
        if (this._info == null) {
            this._info = Game.instance.codex.GetByTypeId<EntityInfo>(this.type, this.byteTypeId);
        }
        return (T)this._info;
    }

    /// <summary>
    /// Sets the type, called from the serialise factory during deserialisation
    /// </summary>
    protected void UpdateType(byte newTypeId) {
        // Goes through the virtual byteTypeId setter, so subclass overrides of it see the new id.
        this.byteTypeId = newTypeId;
        this._info = null; // Clear the info, so we don't have it cached
    }

    // ----------------------
    // On Creation
    // ----------------------

    public virtual void OnCreation() {
        // Calls each component's OnPostCreation, then OnCacheAndListeners. The components' own
        // OnCreation already ran in CreateDataComponent, and the entity's OnPostCreation is not
        // called from here.
        for (int i = 0, count = this.dataComponents.Count; i < count; i++) {
            this.dataComponents[i].OnPostCreation();
        }
        this.OnCacheAndListeners();
    }

    public virtual void OnPostCreation() {

    }

    /// <summary>
    /// Shared by the creation and deserialisation paths, so caches and listeners are set up the
    /// same way in both. An override that skips base leaves the components without this step.
    /// </summary>
    protected virtual void OnCacheAndListeners() {
        for (int i = 0, count = this.dataComponents.Count; i < count; i++) {
            this.dataComponents[i].OnCacheAndListeners();
        }
    }

    // ----------------------
    // On Deserialisation
    // ----------------------

    public virtual void OnPostDeserialise0() {
        
    }

    /// <summary>
    /// Component hooks run first with the entity passed in. Caches and listeners follow, and then
    /// any dirty flags restored by Deserialise are announced again.
    /// </summary>
    public virtual void OnPostDeserialise() {
        for (int i = 0, count = this.dataComponents.Count; i < count; i++) {
            this.dataComponents[i].OnPostDeserialise(this);
        }
        this.OnCacheAndListeners();
        if (this.dirtyTypes != EntityDirtyType.NONE) {
            // Previous flags are passed as NONE, so Game sees every restored flag as newly added;
            // a loaded POSITION flag is reported as NONE to POSITION.
            Game.instance.UpdateDirtyEntity(this, EntityDirtyType.NONE, this.dirtyTypes, true);
        }
    }

    // ================================================================================
    // Destructors
    // ================================================================================

    // ----------------------
    // Main
    // ----------------------

    public void Destroy() {
        // isDestroyed is set first, so code run from component OnDestroy, the render event and
        // onDestroyed handlers already sees the entity as destroyed; ShouldDestroyedWhenNotOwned
        // then returns false.
        this.isDestroyed = true;
        this.OnDestroy();
        this.DestroyRender();
        // Listeners hear of the destruction last, after teardown and after the EntityDestroyed
        // event is queued.
        this.PostDestroy();
    }

    protected virtual void OnDestroy() {
        for (int i = 0, count = this.dataComponents.Count; i < count; i++) {
            this.dataComponents[i].OnDestroy();
        }
        // Clearing after component teardown reports a final change to NONE to Game, so the entity
        // leaves with no dirty flags recorded there.
        this.ClearDirty();
    }

    protected void PostDestroy() {
        if (this.onDestroyed != null) {
            this.onDestroyed(this);
        }
    }

    /// <summary>
    /// The base class allows every removal with no reason code; subclasses override this to refuse.
    /// </summary>
    public virtual bool CanRemove(out ValidityResultType resultType) {
        resultType = ValidityResultType.None;
        return true;
    }

    // ================================================================================
    // Dirty
    // ================================================================================

    public void SetDirty(EntityDirtyType dirtyType) {
        // Notifies only when at least one requested bit is missing. With dirtyTypes at POSITION,
        // SetDirty(POSITION) returns without calling Game.
        if ((this.dirtyTypes & dirtyType) != dirtyType) {
            EntityDirtyType prevDirtyTypes = this.dirtyTypes;
            this.dirtyTypes |= dirtyType;
            Game.instance.UpdateDirtyEntity(this, prevDirtyTypes, this.dirtyTypes);
        }
    }

    public void UnsetDirty(EntityDirtyType dirtyType) {
        // Clears only when every requested bit is set; a mask that is only partly present leaves
        // dirtyTypes unchanged and sends nothing.
        if ((this.dirtyTypes & dirtyType) == dirtyType) {
            EntityDirtyType prevDirtyTypes = this.dirtyTypes;
            this.dirtyTypes &= ~dirtyType;
            Game.instance.UpdateDirtyEntity(this, prevDirtyTypes, this.dirtyTypes);
        }
    }

    public void ChangeDirty(EntityDirtyType addDirtyType, EntityDirtyType removeDirtyType) {
        // Adds first and removes second, sending at most one Game update for the net change. A
        // flag passed in both masks ends up cleared, and if it was not set beforehand nothing is
        // sent.
        EntityDirtyType prevDirtyTypes = this.dirtyTypes;
        if ((this.dirtyTypes & addDirtyType) != addDirtyType) {
            this.dirtyTypes |= addDirtyType;
        }
        if ((this.dirtyTypes & removeDirtyType) == removeDirtyType) {
            this.dirtyTypes &= ~removeDirtyType;
        }
        if (this.dirtyTypes != prevDirtyTypes) {
            Game.instance.UpdateDirtyEntity(this, prevDirtyTypes, this.dirtyTypes);
        }
    }

    public void ClearDirty() {
        if (this.dirtyTypes != EntityDirtyType.NONE) {
            EntityDirtyType prevDirtyTypes = this.dirtyTypes;
            this.dirtyTypes = EntityDirtyType.NONE;
            Game.instance.UpdateDirtyEntity(this, prevDirtyTypes, this.dirtyTypes);
        }
    }

    // ================================================================================
    // Render
    // ================================================================================

    public virtual bool CreateRender() {
        // Returns what GameRender.QueueEntityRenderCreation reports; the render object itself is
        // made by GameRender.
        return GameRender.instance.QueueEntityRenderCreation(this);
    }

    public virtual void DestroyRender() {
        // The base version does not touch the render directly; it queues an EntityDestroyed event
        // stamped with this uid and the current tick.
        this.AddEvent(EntityEvent.Type.EntityDestroyed);
    }

    public virtual EntityRender GetRender() {
        return GameRender.instance.GetEntityRender(this.uid);
    }

    public virtual bool TryGetRender(out EntityRender resEntityRender) {
        // Reads GameRender's uid-keyed dictionary directly, so it returns false with a null render
        // when none exists, where GetRender would go through GameRender's own lookup.
        if (GameRender.instance.entityRenderDict.TryGetValue(this.uid, out resEntityRender)) {
            return true;
        }
        return false;
    }

    // ================================================================================
    // Changes
    // ================================================================================
   public void SetOwner(Player owner) {
        // Each call attaches a new owner component, and ownerData then points at it.
        // OnCustomCreation runs before attaching, which is the opposite order to the locomotor
        // helpers.
        EntityOwnerData ownerData = new EntityOwnerData();
        ownerData.OnCustomCreation(owner);
        this.CreateDataComponent(ownerData);
    }

    /// <summary>
    /// Follows the same configure-then-attach pattern as SetOwner and leaves occupierData pointing
    /// at the new component; both layer lists default to null.
    /// </summary>
    public void SetOccupier(FloorTileLayer.OccupierType occupierType, FloorTileLayer mainBaseLayer, FloorIntVector2 mainBaseCoord, FloorIntVector2 rotation, List<FloorTileLayer> additionalBaseLayers = null, List<FloorTileLayer> entranceLayers = null) {
        EntityOccupierData occupierData = new EntityOccupierData();
        occupierData.OnCustomCreation(occupierType, mainBaseLayer, mainBaseCoord, rotation, additionalBaseLayers, entranceLayers);
        this.CreateDataComponent(occupierData);
    }

    // ================================================================================
    // Events
    // ================================================================================

    private void AddEvent(EntityEvent entityEvent) {
        // Update the entityEvent with the relevant entity and tick info before adding it
        // to the list to be dispatched later.
        entityEvent.entityUId = this.uid;
        // Stamping here means every queued event carries the entity it belongs to and the tick it
        // was raised on.
        entityEvent.tick = Game.instance.gameTick;
        GameRender.instance.AddEntityEvent(entityEvent);
    }

    public void AddEvent(EntityEvent.Type type, int targetInt = 0) {
        // Event objects come from ReusableData rather than being constructed here. The default
        // targetInt of 0 is overwritten only when the caller passes a value.
        EntityEvent newEvent = ReusableData.GetBase();
        newEvent.type = type;
        // By default these events have 0 targetInt, which is used most of the time, 
        // but in certain cases where events can have more specific info, we pass the updated
        // targetInt info here.
        newEvent.targetInt = targetInt;
        this.AddEvent(newEvent);
    }

    public void AddBuildingRemovedEvent(List<FloorIntVector2> floorCoords) {
        BuildingRemovedEvent buildingRemovedEvent = ReusableData.GetBuildingRemovedEvent();
        buildingRemovedEvent.floorCoords = floorCoords;
        this.AddEvent(buildingRemovedEvent);
    }

    /// <summary>
    /// targetInt defaults to -1 here, unlike the default of 0 in AddEvent.
    /// </summary>
    public void AddUnitItemInteractionEvent(EntityEvent.Type type, Item item, ItemStorageLocation itemStorageLocation = null, int targetInt = -1) {
        UnitItemInteractionEvent unitItemInteractionEvent = ReusableData.GetUnitItemInteractionEvent();
        unitItemInteractionEvent.type = type;
        unitItemInteractionEvent.item = item;
        unitItemInteractionEvent.itemStorageLocation = itemStorageLocation;
        unitItemInteractionEvent.targetInt = targetInt;
        this.AddEvent(unitItemInteractionEvent);
    }

    public void AddBuildingItemTradedEvent(EntityEvent.Type type, ItemID itemTypeId, float price) {
        BuildingItemTradedEvent buildingItemTradedEvent = ReusableData.GetBuildingItemTradedEvent();
        buildingItemTradedEvent.type = type;
        buildingItemTradedEvent.itemTypeId = itemTypeId;
        buildingItemTradedEvent.price = price;
        this.AddEvent(buildingItemTradedEvent);
    }

    public void AddBuildingItemSuppliedEvent(EntityEvent.Type type, ItemID itemTypeId) {
        BuildingItemSuppliedEvent buildingItemSuppliedEvent = ReusableData.GetBuildingItemSuppliedEvent();
        buildingItemSuppliedEvent.type = type;
        buildingItemSuppliedEvent.itemTypeId = itemTypeId;
        this.AddEvent(buildingItemSuppliedEvent);
    }

    public void AddVictoryPointScoredEvent(EntityEvent.Type type, Player player, int amount) {
        VictoryPointScoredEvent victoryPointScoredEvent = ReusableData.GetVictoryPointScoredEvent();
        victoryPointScoredEvent.type = type;
        victoryPointScoredEvent.player = player;
        victoryPointScoredEvent.amount = amount;
        this.AddEvent(victoryPointScoredEvent);
    }

    public void AddItemAddedToStorageEvent(ItemStorageLocation itemStorageLocation) {
        // The POSITION dirty flag is dropped first, together with its Game update if it was set,
        // and only then is the event queued.
        this.UnsetDirty(EntityDirtyType.POSITION);
        ItemAddedToStorageEvent itemAddedToStorageEvent = ReusableData.GetItemAddedToStorageEvent();
        itemAddedToStorageEvent.itemStorageLocation = itemStorageLocation;
        this.AddEvent(itemAddedToStorageEvent);
    }

    public void AddItemDroppedWithinStorageEvent(ItemStorageLocation storageLocation) {
        ItemDroppedWithinStorageEvent itemDroppedWithinStorageEvent = ReusableData.GetItemDroppedWithinStorageEvent();
        itemDroppedWithinStorageEvent.storageLocation = storageLocation;
        this.AddEvent(itemDroppedWithinStorageEvent);
    }

    public void AddItemNudgedWithinStorageEvent(ItemStorageLocation fromStorageLocation, ItemStorageLocation toStorageLocation) {
        ItemNudgedWithinStorageEvent itemMovedWithinStorageEvent = ReusableData.GetItemMovedWithinStorageEvent();
        itemMovedWithinStorageEvent.fromStorageLocation = fromStorageLocation;
        itemMovedWithinStorageEvent.toStorageLocation = toStorageLocation;
        this.AddEvent(itemMovedWithinStorageEvent);
    }

    public void AddBuildingMilitaryTakeHitEvent(FloorVector3 pos, bool isFirst) {
        BuildingMilitaryTakeHitEvent buildingMilitaryTakeHitEvent = ReusableData.GetBuildingMilitaryTakeHitEvent();
        buildingMilitaryTakeHitEvent.pos = pos;
        buildingMilitaryTakeHitEvent.isFirst = isFirst;
        this.AddEvent(buildingMilitaryTakeHitEvent);
    }

    public void AddBuildingMilitaryChangeTargetEvent(FloorVector3 pos) {
        BuildingMilitaryChangeTargetEvent buildingMilitaryChangeTargetEvent = ReusableData.GetBuildingMilitaryChangeTargetEvent();
        buildingMilitaryChangeTargetEvent.pos = pos;
        this.AddEvent(buildingMilitaryChangeTargetEvent);
    }

    public void AddBoatItemAddedToStorageEvent(Item item, ItemStorageLocation itemStorageLocation) {
        BoatItemAddedToStorageEvent boatItemAddedToStorageEvent = ReusableData.GetBoatItemAddedToStorageEvent();
        boatItemAddedToStorageEvent.item = item;
        boatItemAddedToStorageEvent.itemStorageLocation = itemStorageLocation;
        this.AddEvent(boatItemAddedToStorageEvent);
    }

    public void AddTrainItemAddedToStorageEvent(Item item, ItemStorageLocation itemStorageLocation) {
        TrainItemAddedToStorageEvent trainItemAddedToStorageEvent = ReusableData.GetTrainItemAddedToStorageEvent();
        trainItemAddedToStorageEvent.item = item;
        trainItemAddedToStorageEvent.itemStorageLocation = itemStorageLocation;
        this.AddEvent(trainItemAddedToStorageEvent);
    }

    public void AddVegetableFieldHarvestTileEvent(FloorIntVector2 coord) {
        FieldHarvestTileEvent fieldHarvestTileEvent = ReusableData.GetHarvestTileEvent();
        fieldHarvestTileEvent.coord = coord;
        this.AddEvent(fieldHarvestTileEvent);
    }

    // ================================================================================
    // Timestamp Data
    // ================================================================================

    public void CreateTimestampData() {
        // This makes the call idempotent: an existing timestamp component is kept, and repeated
        // calls never attach a second one.
        if (this.timestampData != null) {
            return;
        }
        EntityTimestampData timestampData = new EntityTimestampData();
        timestampData.OnCustomCreation();
        this.CreateDataComponent(timestampData);
    }

    // ================================================================================
    // Custom Meta / Name
    // ================================================================================

    public virtual bool CanSetName() {
        return true;
    }

    public virtual void SetName(string name, bool isCustom) {
        // The custom meta component is created on first use. CreateDataComponent sets
        // customMetaData through AssignDataComponent, which the next line relies on.
        if (this.customMetaData == null) {
            this.CreateDataComponent(new EntityCustomMetaData());
        }
        this.customMetaData.SetName(name, isCustom);
        // Dispatch event
        if (this.onNameChanged != null) {
            // Raised after every SetName call, whether or not the name actually changed.
            this.onNameChanged(this);
        }
    }

    public bool HasCustomName() {
        // True only when the custom meta component exists and its isCustom flag is set. A name set
        // with isCustom false still overrides GetName but does not count here.
        return this.customMetaData != null && this.customMetaData.isCustom;
    }

    public virtual string GetShortName() {
        return this.GetName();
    }

    public virtual string GetName() {
        // Any custom meta component's name wins over the codex name, whatever its isCustom flag
        // says.
        if (this.customMetaData != null) {
            return this.customMetaData.name;
        }
        // Grab the info class for the item type
        EntityInfo info = this.GetInfo<EntityInfo>();
        return info.GetName();
    }

    // ================================================================================
    // Create Data Components
    // ================================================================================

    public void CreateStorage() {
        // Each call attaches a new storage component and repoints storageData to it.
        EntityStorageData storageData = new EntityStorageData();
        this.CreateDataComponent(storageData);
    }

    // ================================================================================
    // Storage Data
    // ================================================================================

    public virtual StorageBlock FindStorageBlockByRef(StorageBlockRef storageBlockRef) {
        // Returns null for an entity without storage; otherwise the reference's blockId is
        // searched in this entity's storage.
        if (this.storageData == null) {
            return null;
        }
        return this.storageData.FindStorageBlockById(storageBlockRef.blockId);
    }

    public virtual int GetStorageIdOffset() {
        // Counts this entity's own storage blocks: three blocks give 3, and no storage component
        // gives 0.
        int offsetId = 0;
        if (this.storageData != null) {
            offsetId += this.storageData.storageBlocks.Count;
        }
        return offsetId;
    }

    // ================================================================================
    // Locomotor
    // ================================================================================

    public void CreateLocomotor(FloorTileLayer layer, FloorIntVector2 direction) {
        // Create new locomotor
        EntityLocomotorData locomotorData = new EntityLocomotorData();
        // The component is attached before OnCustomCreation, so its entity is set and its
        // OnCreation has run by the time it is configured.
        this.CreateDataComponent(locomotorData);
        locomotorData.OnCustomCreation(layer, direction);
    }

    public void CreateDirectLocomotor() {
        // Create new locomotor
        EntityDirectLocomotorData directLocomotorData = new EntityDirectLocomotorData();
        // Uses the same attach-then-configure order as CreateLocomotor.
        this.CreateDataComponent(directLocomotorData);
        directLocomotorData.OnCustomCreation();
    }

    public virtual void ReachDestination() {
        
    }

    // ================================================================================
    // Data Components
    // ================================================================================

    public void CreateDataComponent(EntityDataComponent newDataComponent) {
        // Order matters here. The typed field and the entity back-reference are set first so the
        // component's OnCreation can reach the entity, and the component joins dataComponents
        // last, so it is not in the list during its own OnCreation.
        this.AssignDataComponentVariable(newDataComponent);
        // New components need to do the "OnCreation" tasks
        newDataComponent.OnCreation(this);
        this.dataComponents.Add(newDataComponent);
    }

    protected void CreateDataComponents(List<EntityDataComponent> newDataComponents) {
        // Components are attached one at a time in list order, and each one is fully created
        // before the next.
        for (int i = 0; i < newDataComponents.Count; i++) {
            this.CreateDataComponent(newDataComponents[i]);
        }
    }

    /// <summary>
    /// Runs the component's OnDestroy and then drops it from the list; a typed field such as
    /// storageData that points at it is left unchanged.
    /// </summary>
    protected void RemoveDataComponent(EntityDataComponent doomedDataComponent) {
        // Doomed componenets need to do destroy tasks
        doomedDataComponent.OnDestroy();
        this.dataComponents.Remove(doomedDataComponent);
    }

    public T GetDataComponent<T>(EntityDataComponent.TypeID typeId) where T : EntityDataComponent {
        // Linear search in attach order that returns the first component with this TypeID, or
        // null. The cast throws InvalidCastException if T does not match that component's class.
        foreach (EntityDataComponent dataComponent in this.dataComponents) {
            if (dataComponent.typeId == typeId) {
                return (T)dataComponent;
            }
        }
        return null;
    }

    protected T AssignDataComponentVariable<T>(T dataComponent) where T : EntityDataComponent {
        // Wraps the single component in a new list to reuse the batch path, then returns the same
        // component.
        List<EntityDataComponent> dataComponents = new List<EntityDataComponent>();
        dataComponents.Add(dataComponent);
        this.AssignDataComponentVariables(dataComponents);
        return dataComponent;
    }

    protected void AssignDataComponentVariables(List<EntityDataComponent> newDataComponents) {
        // Deserialise also calls this on the decoded list, so loaded components get the same
        // back-references and typed fields as newly created ones.
        for (int i = 0, count = newDataComponents.Count; i < count; i++) {
            EntityDataComponent dataComp = newDataComponents[i];
            this.AssignDataComponent(dataComp);
        }
    }

    protected virtual void AssignDataComponent(EntityDataComponent dataComp) {
        // Set convenient local vars for common components 
        dataComp.entity = this;
        switch (dataComp.typeId) {
            case EntityDataComponent.TypeID.Owner:
                this.ownerData = (EntityOwnerData)dataComp;
                break;
            case EntityDataComponent.TypeID.Custom_Meta:
                this.customMetaData = (EntityCustomMetaData)dataComp;
                break;
            case EntityDataComponent.TypeID.Storage:
                this.storageData = (EntityStorageData)dataComp;
                break;
            case EntityDataComponent.TypeID.Occupier:
                this.occupierData = (EntityOccupierData)dataComp;
                break;
            case EntityDataComponent.TypeID.Timestamp:
                this.timestampData = (EntityTimestampData)dataComp;
                break;
            case EntityDataComponent.TypeID.Locomotor:
                this.locomotorData = (EntityLocomotorData)dataComp;
                break;
            case EntityDataComponent.TypeID.Direct_Locomotor:
                this.directLocomotorData = (EntityDirectLocomotorData)dataComp;
                break;
            // Energy_Consumption, and any TypeID not listed here, gets no typed field; such
            // components are reached through GetDataComponent.
            case EntityDataComponent.TypeID.Energy_Consumption:
                break;
        }
    }

    protected virtual void Entity_onEnergySupplyUpdated(float newEnergyFactor, float previousEnergyFactor) {

    }


    // ================================================================================
    // Destruction Preparation
    // ================================================================================

    public bool IsPreparedEntity() {
        // The uid starts from int.MaxValue and counts down for the temporary preparation entities
        return this.uid >= int.MaxValue - 500000;
    }

    /// <summary>
    /// Nothing is destroyed here; the method only sets the flag and queues a visibility event with
    /// targetInt 0.
    /// </summary>
    public virtual void SetPreparedDestroy() {
        this.isPreparedDestruction = true;
        // Add event for setting sprite to reduce opacity
        AddEvent(EntityEvent.Type.EntityToggleVisibility, 0);
    }

    /// <summary>
    /// Queues the same event type as SetPreparedDestroy, but with targetInt 1.
    /// </summary>
    public virtual void UnsetPreparedDestroy() {
        this.isPreparedDestruction = false;
        this.wasPreparedDestruction = true;
        // Add event for resetting sprite opacity
        AddEvent(EntityEvent.Type.EntityToggleVisibility, 1);
    }

    public bool IsPreparedForDestruction() {
        return this.isPreparedDestruction;
    }

    public bool ShouldDestroyedWhenNotOwned() {
        // True for buildings, flags, structures and tracks, and false for all of them once Destroy
        // has set isDestroyed.
        return (this.type == EntityInfo.Type.BUILDING || this.type == EntityInfo.Type.FLAG || this.type == EntityInfo.Type.STRUCTURE || this.type == EntityInfo.Type.TRACK) && this.isDestroyed == false;
    }

    public virtual bool IsManuallyDestroyable() {
        // A type-only check, virtual so subclasses can decide per instance. RESOURCE is on the
        // list, so loose items qualify.
        return (this.type == EntityInfo.Type.BUILDING ||
            this.type == EntityInfo.Type.FLAG ||
            this.type == EntityInfo.Type.STRUCTURE ||
            this.type == EntityInfo.Type.LAND_ROUTE ||
            this.type == EntityInfo.Type.BOAT ||
            this.type == EntityInfo.Type.TRAIN_ENGINE ||
            this.type == EntityInfo.Type.TRACK ||
            this.type == EntityInfo.Type.BRIDGE ||
            this.type == EntityInfo.Type.ROAD_BRIDGE ||
            this.type == EntityInfo.Type.ROAD_BRIDGE_SEGMENT ||
            this.type == EntityInfo.Type.RESOURCE ||
            this.type == EntityInfo.Type.TUNNEL ||
            this.type == EntityInfo.Type.TUNNEL_SEGMENT
        );
    }

    public bool CanDeconstruct() {
        if (this.type != EntityInfo.Type.BUILDING) {
            return false;
        }
        // Relies on the BUILDING type tag meaning the object is a Building.
        Building building = this as Building;
        if (building.typeId == BuildingID.Floating_Watchtower) {
            return false;
        }
        // An ACTIVE building whose construction costs list two entries gives canReturnItems true.
        // A building with no costs still qualifies if it has productionData.
        bool canReturnItems = building.constructionData.GetInfo().costs.Count > 0 && (building.state == Building.State.ACTIVE || building.IsUnderConstruction());
        bool mayHaveProduction = building.productionData != null;
        return canReturnItems || mayHaveProduction;
    }

    public bool IsDeconstructing() {
        if (this.type != EntityInfo.Type.BUILDING) {
            return false;
        }
        return (this as Building).IsUnderDeconstruction();
    }

    // ================================================================================
    // Completing the task
    // ================================================================================

    public virtual void StartDestruction(Player destroyer = null) {
        // The base version hands the entity straight to Game.instance.DestroyEntity through
        // CompleteDestruction.
        this.CompleteDestruction();
    }

    private void CompleteDestruction() {
        Game.instance.DestroyEntity(this);
    }
    // ================================================================================
    // Static
    // ================================================================================

    public static T GenerateObject<T>(byte id) where T : Entity {
        // The type comes from the created instance, so the tag follows the actual class the
        // factory returned; a null result is returned unchanged.
        T entity = SerialiseFactory.Create<T>(id);
        if (entity != null) {
            entity.type = EntityInfo.GetEntityType(entity);
        }
        return entity;
    }

    public static T GenerateObject<T>(EntityInfo entityInfo) where T : Entity {
        T entity = SerialiseFactory.Create<T>(entityInfo);
        if (entity != null) {
            // This overload takes the type from T rather than from the instance.
            entity.type = EntityInfo.GetEntityType(typeof(T));
        }
        return entity;
    }

    // ================================================================================
    // Temporary methods to handle those places which have not been properly structured yet
    // ================================================================================

    public bool Is(AnimalID animalId) {
        // Each Is overload checks the type tag before casting, so an entity of another kind
        // returns false instead of reaching the cast.
        if (this.type != EntityInfo.Type.ANIMAL) {
            return false;
        }
        return (this as Animal).typeId == animalId;
    }

    public bool Is(BoatID boatId) {
        if (this.type != EntityInfo.Type.BOAT) {
            return false;
        }
        return (this as Boat).typeId == boatId;
    }

    public bool Is(BuildingID buildingId) {
        if (this.type != EntityInfo.Type.BUILDING) {
            return false;
        }
        return (this as Building).typeId == buildingId;
    }

    public bool Is(FlagID flagId) {
        if (this.type != EntityInfo.Type.FLAG) {
            return false;
        }
        return (this as Flag).typeId == flagId;
    }

    public bool Is(FloraID floraId) {
        if (this.type != EntityInfo.Type.FLORA) {
            return false;
        }
        return (this as Flora).typeId == floraId;
    }

    public bool Is(ItemID itemId) {
        if (this.type != EntityInfo.Type.RESOURCE) {
            return false;
        }
        return (this as Item).typeId == itemId;
    }

    public bool Is(NaturalResourceID typeId) {
        if (this.type != EntityInfo.Type.NATURAL_RESOURCE) {
            return false;
        }
        return (this as NaturalResource).typeId == typeId;
    }

    public bool Is(LandRouteID routeId) {
        if (this.type != EntityInfo.Type.LAND_ROUTE) {
            return false;
        }
        return (this as LandRoute).typeId == routeId;
    }

    public bool Is(StructureID structureId) {
        if (this.type != EntityInfo.Type.STRUCTURE) {
            return false;
        }
        return (this as Structure).typeId == structureId;
    }

    public bool Is(Structure.Category structureCategory) {
        if (this.type != EntityInfo.Type.STRUCTURE) {
            return false;
        }
        // Compares the structure's codex category rather than its id.
        return (this as Structure).typeId.ToInfo().category == structureCategory;
    }

    public bool Is(TrainEngineID trainEngineId) {
        if (this.type != EntityInfo.Type.TRAIN_ENGINE) {
            return false;
        }
        return (this as TrainEngine).typeId == trainEngineId;
    }

    public bool Is(TrainHopperID trainHopperId) {
        if (this.type != EntityInfo.Type.TRAIN_HOPPER) {
            return false;
        }
        return (this as TrainHopper).typeId == trainHopperId;
    }

    public bool Is(UnitID unitId) {
        if (this.type != EntityInfo.Type.UNIT) {
            return false;
        }
        return (this as Unit).typeId == unitId;
    }

    public bool Is(UtilityID typeId) {
        if (this.type != EntityInfo.Type.UTILITY) {
            return false;
        }
        return (this as Utility).typeId == typeId;
    }

    public bool Is(WaterContentID waterContentId) {
        if (this.type != EntityInfo.Type.WATER_CONTENT) {
            return false;
        }
        return (this as WaterContent).typeId == waterContentId;
    }

    // ================================================================================
    // Interface
    // ================================================================================

    public virtual string GetStatus() {
        return "";
    }

    public virtual string GetTooltip() {
        return this.GetName();
    }

    public virtual string GetSubTooltip() {
        return "";
    }

    public override string ToString() {
        // Produces text such as [BUILDING][42]:name. The name comes from Lexicon by type and
        // byteTypeId, so a custom name is not shown.
        return ReusableData.FormatString("[{0}][{1}]:{2}", this.type.ToString(), this.uid, Lexicon.GetName(this.type, this.byteTypeId));
    }

    public void Log(string message) {
        this.Log("", message);
    }

    public void Log(string tag, string message) {
        // A non-empty tag is wrapped as #tag#. With tag AI and message done, the line reads "#AI#
        // [type][uid]:name - done", and an empty tag leaves only a leading space.
        Debug.Log(ReusableData.FormatString("{0} {1} - {2}", tag.Length > 0 ? "#" + tag + "#" : "", this.ToString(), message));
    }

    // ================================================================================
    // Actions
    // ================================================================================

    public virtual bool ProcessAction(int action) {
        // Needs a timestamp component to be attached. In the base class this only drops the
        // action's entry there and returns that result, which is false.
        return timestampData.ProcessAction(action);
    }

    // Custom Update
    public virtual void CustomUpdate() {

    }

    // ================================================================================
    // Interfaces
    // ================================================================================
    public virtual int Serialise(byte[] buffer, int offset) {
        // Write order is type, uid, components, customLogs, dirtyTypes, and Deserialise must read
        // in exactly that order.
        offset = DataEncoder.Encode(this.type, buffer, offset);
        offset = DataEncoder.Encode(this.uid, buffer, offset);
        offset = DataEncoder.EncodeExtList(this.dataComponents, buffer, offset);
        offset = DataEncoder.Encode(this.customLogs, buffer, offset);
        offset = DataEncoder.Encode(this.dirtyTypes, buffer, offset);
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.type, buffer, offset);
        // Each loaded entity is counted per type in a debug table as soon as its type is known.
        CoreManager.debugEntityCounts[this.type]++;
        offset = DataEncoder.Decode(out this.uid, buffer, offset);
        offset = DataEncoder.DecodeExtList(out this.dataComponents, buffer, offset);
        this.AssignDataComponentVariables(this.dataComponents);
        offset = DataEncoder.Decode(out this.customLogs, buffer, offset);
        // Bundles with currentBundleVersion below 123 carry no dirty flags, so dirtyTypes keeps
        // its NONE default.
        if (Game.instance.currentBundleVersion >= 123) {
            offset = DataEncoder.Decode(out this.dirtyTypes, buffer, offset);
        }
        return offset;
    }
}
