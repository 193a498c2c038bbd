/*
 * Models a placed building: creating it, rebuilding it after a save is loaded, tearing it down,
 * and spreading its land ownership. OnCustomCreation sets owner and occupied tiles, builds demand
 * caches and flag links, and creates data components from the building info for the chosen age. It
 * then starts or completes construction, asks for initial units and places the structures the base
 * offsets call for. The post-deserialise methods turn the saved pp-prefixed uid arrays into live
 * references and convert older harbour, train station and transport connection data into current
 * components. OnLose undoes the owner-side registrations and links built during creation, and
 * ProcessLandOwnership pushes ownership power onto nearby tiles with a quadratic falloff.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class Building : Entity {
    /// <summary>
    /// Stored as the enum, and read and written as a byte through byteTypeId, whose setter casts
    /// the byte back to BuildingID.
    /// </summary>
    public BuildingID typeId;
    public static int constructorCount;
    public static int destructorCount;
    public Age age;
    public Building.PreparedState preparedState;
    /// <summary>
    /// Flag uids loaded from a save. OnPostDeserialise0 resolves them into flags and flagsHash and
    /// skips any uid that no longer resolves to a Flag.
    /// </summary>
    int[] ppFlagUIds;
    /// <summary>
    /// Recomputed from flags.Count after preset flags are connected and again after loading, so it
    /// counts only the flags that were actually attached.
    /// </summary>
    public int flagCount;
    public int nearestFlagRouteLength;
    /// <summary>
    /// Emptied at the end of OnPostDeserialise's main work. Nothing in these methods fills it.
    /// </summary>
    Dictionary<FloorTileLayerRef, FloorTileLayerRef> ppDoorwayRefs;
    /// <summary>
    /// Saved construction unit uids. For each uid that fails to resolve on load,
    /// totalConstructionUnitCount drops by one and idleConstructionUnitCount is reset to zero.
    /// </summary>
    int[] ppConstructionUnitUIds;
    int totalConstructionUnitCount;
    int idleConstructionUnitCount;
    /// <summary>
    /// Saved worker unit uids, resolved in the same way as the construction units, with matching
    /// adjustments to the worker counts.
    /// </summary>
    int[] ppWorkerUnitUIds;
    int totalWorkerUnitCount;
    int idleWorkerUnitCount;
    /// <summary>
    /// Saved utility unit uids, resolved in the same way. OnPostDeserialise2 reads the resolved
    /// list's count for ports.
    /// </summary>
    int[] ppUtilityUnitUIds;
    int totalUtilityUnitCount;
    int idleUtilityUnitCount;
    /// <summary>
    /// Each data component field is null when the building's type and age define no such component.
    /// The code in these methods checks for null before it uses production, fuel, port, train
    /// station, military or proximity boost data.
    /// </summary>
    public EntityTemporaryOccupierData tempOccupierData;
    public BuildingProductionData productionData;
    public BuildingStructuresData structuresData;
    public BuildingLifetimeStatsData buildingLifetimeStatsData;
    public BuildingActiveNeedsData activeNeedsData;
    public BuildingConstructionData constructionData;
    public BuildingDeconstructionData deconstructionData;
    public BuildingTechResearchData techResearchData;
    public BuildingFuelConsumptionData fuelConsumptionData;
    public BuildingMilitaryData militaryData;
    public BuildingStorageData incomingStorageData;
    public BuildingStorageData outgoingStorageData;
    public BuildingStorageData constructionStorageData;
    public BuildingStorageData constructionIncomingStorageData;
    public BuildingStorageData productionStorageData;
    public BuildingStorageData productionIncomingStorageData;
    public BuildingStorageData temporaryStorageData;
    public BuildingStorageData transportOutgoingStorageData;
    public BuildingStorageData transportIncomingStorageData;
    public BuildingStorageData transportBufferStorageData;
    public BuildingStorageData tradeSaleStorageData;
    public BuildingStorageData tradePurchaseStorageData;
    public BuildingStorageData repairStorageData;
    public BuildingPierData pierData;
    public BuildingPriorityLayersData priorityLayersData;
    public BuildingProximityBoostData proximityBoostData;
    public BuildingTradeTerminalData tradeTerminalData;
    public BuildingBotCreationData botCreationData;
    public BuildingPortData portData;
    public BuildingTrainStationData trainStationData;
    public BuildingStorageData harbourExpeditionStorageData;
    public BuildingPortExpeditionData portExpeditionData;
    public BuildingStorageData specialStorageData;
    public BuildingBoatyardDocksData boatyardDocksData;
    public BuildingPriorityEntitiesData priorityEntitiesData;
    public BuildingAlliedTradeTerminalData alliedTradeTerminalData;
    public BuildingBlessingReceiverData blessingReceiverData;
    public BuildingResourceExchangeData resourceExchangeData;
    public BuildingSharedStorageData sharedStorageData;
    public bool wasUnderConstructionWhenDestroyed;
    int startedDestructionTick;
    public bool isCaptured;
    public bool isBeingCaptured;
    public bool isFlipped;
    public bool hasWorkerUnitArrived;
    /// <summary>
    /// Allowed item filters. On load a stored ItemID._ALL_ITEMS entry is removed, and a set left
    /// empty by that removal becomes null.
    /// </summary>
    public HashSet<ItemID> outgoingAllowedFullItemTypeIds;
    public HashSet<ItemID> outgoingAllowedOnlyStorageItemTypeIds;
    public HashSet<ItemID> incomingAllowedFullItemTypeIds;
    public HashSet<ItemID> incomingAllowedOnlyStorageItemTypeIds;
    /// <summary>
    /// Other buildings whose storage holds an export rule aimed at this one. The list is built
    /// lazily on load and used in OnLose to remove those rules.
    /// </summary>
    List<Building> exportStorageBuildings;
    int[] ppExportStorageBuildingUIds;
    /// <summary>
    /// Other buildings whose storage holds an import rule aimed at this one. It is handled like
    /// exportStorageBuildings.
    /// </summary>
    List<Building> importStorageBuildings;
    int[] ppImportStorageBuildingUIds;
    public bool wasUpgraded;
    public bool isPrioritised;
    float currentProximityBoost;
    float currentBlessingBoost;
    /// <summary>
    /// Legacy harbour data. When isOldHarbour is set, OnPostDeserialise builds a BuildingPortData
    /// from the buoy location and the queue fields below it.
    /// </summary>
    bool isOldHarbour;
    FloorTileLayerRef markerBuoyLocation;
    List<BasePortQueueBuoyLocation> queueBuoyLocations;
    Queue<int> ppMarkerBuoyBoatQueueUIds;
    int[] ppMarkerBuoyBoatQueueListUIds;
    /// <summary>
    /// Legacy train station flag. When it is set, a BuildingTrainStationData is created on load and
    /// filled from ppDockedTrainUIds.
    /// </summary>
    bool isOldTrainStation;
    int[] ppDockedTrainUIds;
    public int pdOldEntryStructureUId;
    /// <summary>
    /// When true, every flag resolved in OnPostDeserialise0 also gets this building added as an
    /// owner building.
    /// </summary>
    bool shouldAddFlagOwnerBuildingsOnPostDes;
    /// <summary>
    /// Narrows typeId to a byte. OnTempCreation subtracts this value from Entity.UID_TEMP_BUILDING,
    /// so each building type gets its own temporary uid.
    /// </summary>
    public override byte byteTypeId {
        get {
            return ((byte)this.typeId);
        }
        set {
            this.typeId = (BuildingID)value;
        }
    }
    public BuildingInfo GetInfo() {
        return this.GetInfo<BuildingInfo>();
    }
    /// <summary>
    /// Of these events, only onStateUpdated (from SetState) and onLost (from OnLose) are raised by
    /// the code here.
    /// </summary>
    public event Action<Building.State> onStateUpdated;
    public event Action<Building.UnitAction, Unit> onUnitsUpdated;
    public event Action<Flag, Building> onFlagAdded;
    public event Action<Flag, Building> onFlagRemoved;
    public event Action onFlagsChanged;
    public event Action<ItemDemand> onItemDemandAdded;
    public event Action<ItemCategoryDemand> onItemCategoryDemandAdded;
    public event Action<ItemDemand> onItemDemandRemoved;
    public event Action<ItemCategoryDemand> onItemCategoryDemandRemoved;
    public event Action<ItemDemandBase> onItemDemandBaseUrgencyChanged;
    public event Action<Building> onUpgradeStarted;
    public event Action<Building> onUpgradePaused;
    public event Action<Building> onUpgradeResumed;
    public event Action<Building> onUpgradeCancelled;
    public event Action<Building> onUpgraded;
    public event Action<Unit, bool> onWorkerSleepingStateChanged;
    public event Action<Unit, bool> onUtilityBotSleepingStateChanged;
    public event Action<Entity> onCaptured;
    public event Action<Entity> onDestructionStarted;
    public event Action onLost;
    public event Action<bool> onPrioritisationChanged;
    public event Action<bool> onForceExportChanged;
    public event Action<Building> onTransportConnectionsUpdated;
    public event Action<Building> onTransportRulesUpdated;
    /// <summary>
    /// The first entry in flags, or null when the building has no flag connection.
    /// </summary>
    public Flag flag {
        get {
            if(this.flags.Count > 0) {
                return this.flags[0];
            }
            return null;
        }
    }
    /// <summary>
    /// A demand cache for every resource and every resource category.
    /// </summary>
    void CreateItemDemandCaches() {
        // Walks the resource list backwards and then every category, creating one cache per entry.
        // It runs both at creation and after loading.
        List<ItemID> resourceIds = Game.instance.codex.GetResourceIds();
        int numResources = resourceIds.Count;
        while(numResources-- > 0) {
            this.CreateItemDemandCache(resourceIds[numResources]);
        }
        List<Item.Category> categories = Game.instance.codex.GetResourceCategories();
        foreach(Item.Category category in categories) {
            this.CreateItemCategoryDemandCache(category);
        }
    }

    /// <summary>
    /// Builds a new building. The steps run in this order: owner and occupied tiles first, then
    /// demand caches, then flags, then data components, then construction state, then units, then
    /// base-offset structures. Production and fuel needs are checked only after the components
    /// exist, and OnCreation is called last.
    /// </summary>
    public virtual void OnCustomCreation(Player owner, Age age, Building.State initialState, FloorIntVector2 rotation, FloorTileLayer mainBaseLayer, FloorIntVector2 mainBaseCoord, List<FloorTileLayer> additionalBaseLayers, List<FloorTileLayer> entranceLayers, bool isFlipped, List<Flag> presetFlags, bool isConstructionPaused) {
        this.age = age;
        this.state = initialState;
        // Only an AUTO_UPGRADED start marks the building as upgraded. That same state also skips
        // the initial unit demands further down.
        this.wasUpgraded = (initialState == Building.State.AUTO_UPGRADED);
        this.isFlipped = isFlipped;
        // The owner is set before SetOccupier, and both happen before any flag or transport
        // recheck, because those steps read ownerData.owner and occupierData.
        base.SetOwner(owner);
        base.SetOccupier(FloorTileLayer.OccupierType.HARD, mainBaseLayer, mainBaseCoord, rotation, additionalBaseLayers, entranceLayers);
        // A demand cache exists for every resource and every category before any component can
        // raise a demand, and before the flag connections: items rerouted there ask this building.
        this.CreateItemDemandCaches();
        // Preset flags are linked directly. Without them, the owner rechecks transport connections
        // from the first entrance layer only, and does nothing if the building has no entrance
        // layers.
        if(presetFlags != null) {
            for(int i = 0; i < presetFlags.Count; i++) {
                this.AddFlagConnection(presetFlags[i], 60);
            }
            this.flagCount = this.flags.Count;
        } else {
            if(this.occupierData.entranceLayers.Count > 0)
            {
                ownerData.owner.RecheckBuildingTransportConnectionsFromLayer(this.occupierData.entranceLayers[0]);
            }
        }
        // Component list order: one component per base info, then one per age-specific info, then
        // a lifetime stats component. All of them are created together by CreateDataComponents.
        List<EntityDataComponent> dataComponents = new List<EntityDataComponent>();
        List<EntityDataComponentInfo> baseComponentInfos = this.GetInfo<BuildingInfo>().componentInfos;
        for(int i = 0; i < baseComponentInfos.Count; i++) {
            EntityDataComponent baseEdc = SerialiseFactory.Create<EntityDataComponent>((byte)baseComponentInfos[i].typeId);
            dataComponents.Add(baseEdc);
        }
        if(this.GetInfo<BuildingInfo>().ageComponentsDict.ContainsKey(age)) {
            List<EntityDataComponentInfo> ageComponentInfos = this.GetInfo<BuildingInfo>().ageComponentsDict[age];
            for(int i = 0; i < ageComponentInfos.Count; i++) {
                EntityDataComponent ageEdc = SerialiseFactory.Create<EntityDataComponent>((byte)ageComponentInfos[i].typeId);
                dataComponents.Add(ageEdc);
                // Only the construction component is told to start paused. The flag is also passed
                // to StartConstruction below.
                if(isConstructionPaused && ageEdc.typeId == EntityDataComponent.TypeID.Building_Construction) {
                    (ageEdc as BuildingConstructionData).SetInitialPaused();
                }
            }
        } else {
            // An age missing from ageComponentsDict is only logged. The building continues with
            // its base components and the lifetime stats component.
            Debug.Log("woops:" + this + " has no compos for age:" + age);
        }
        dataComponents.Add(new BuildingLifetimeStatsData());
        this.CreateTimestampData();
        this.CreateDataComponents(dataComponents);
        // UNDER_CONSTRUCTION and UNDER_FREE_CONSTRUCTION start construction. AUTO_UPGRADED and
        // AUTO_ACTIVATE complete it into ACTIVE. HEADQUARTERS_INTRO completes it but keeps that
        // state. Any other initial state triggers neither call.
        if(initialState == Building.State.UNDER_CONSTRUCTION || initialState == Building.State.UNDER_FREE_CONSTRUCTION) {
            this.StartConstruction(isConstructionPaused);
        } else if((initialState == State.AUTO_UPGRADED || initialState == Building.State.AUTO_ACTIVATE)) {
            CompleteConstruction(initialState, Building.State.ACTIVE);
        } else if(initialState == Building.State.HEADQUARTERS_INTRO) {
            CompleteConstruction(initialState, Building.State.HEADQUARTERS_INTRO);
        }
        if(initialState != Building.State.AUTO_UPGRADED) {
            BuildingInfo info = this.GetInfo<BuildingInfo>();
            // Walks unitPositions backwards and passes each index as the slot, so a demanded unit
            // is tied to its position entry. Only entries marked isInitial are requested.
            for(int i = info.unitPositions.Count; i-- > 0;) {
                if(info.unitPositions[i].isInitial) {
                    Game.instance.DemandUnit(info.unitPositions[i].unitTypeId, this, ownerData.owner, i);
                }
            }
        }
        foreach(BuildingBaseOffset offset in GetInfo().baseOffsets) {
            if(offset.isOccupy) {
                // CeilToInt rounds up, so 1.2 becomes 2. Any value in (-2, -1], such as -1.0 or
                // -1.5, becomes -1 and is replaced by FloorData.unitHeightLeewayNeeded.
                int requiredHeightOccupation = Mathf.CeilToInt(offset.heightOccupation);
                if(requiredHeightOccupation == -1) {
                    requiredHeightOccupation = FloorData.unitHeightLeewayNeeded;
                }
                // The additional layer is looked up by the raw offset coordinate. An offset with
                // no matching layer gets no height occupation.
                FloorTileLayer layer = occupierData.GetAdditionalLayerByOffset(offset.coord);
                if(layer != null) {
                    layer.SetHeightOccupation(requiredHeightOccupation);
                }
            }
            if(offset.structureToCreate != StructureID.None) {
                FloorIntVector2 structureCoordOffset = FloorIntVector2.Rotate(offset.coord, rotation.ToRotationInt());
                // Structures spanning more than one base offset are shifted one step in x when the
                // building is flipped, then rotated. A single-tile structure has its offset
                // mirrored by Flip() instead. The multi-tile path also skips creation when no land
                // layer exists there.
                if(CustomEnumExt.ToInfo(offset.structureToCreate).baseOffsets.Count > 1) {
                    FloorIntVector2 structureCoord = offset.coord;
                    if(isFlipped) {
                        structureCoord.x++;
                    }
                    structureCoordOffset = FloorIntVector2.Rotate(structureCoord, rotation.ToRotationInt());
                    FloorTileLayer lowestLayer = Game.instance.floorData.GetLandLayer(mainBaseLayer.coord + structureCoordOffset);
                    if(lowestLayer != null) {
                        Game.instance.CreateStructure(offset.structureToCreate, lowestLayer, occupierData.rotation, owner, this);
                    }
                } else {
                    FloorIntVector2 adjustedCoordOffset = offset.coord;
                    if(isFlipped) {
                        adjustedCoordOffset.Flip();
                    }
                    structureCoordOffset = FloorIntVector2.Rotate(adjustedCoordOffset, rotation.ToRotationInt());
                    FloorTileLayer lowestLayer = Game.instance.floorData.GetLandLayer(mainBaseLayer.coord + structureCoordOffset);
                    Game.instance.CreateStructure(offset.structureToCreate, lowestLayer, occupierData.rotation, owner, this);
                }
            }
        }
        // Runs only after CreateDataComponents, because productionData and fuelConsumptionData are
        // null until their components have been created.
        if(this.productionData != null) {
            this.productionData.CheckProductionItemNeeds();
        }
        if(fuelConsumptionData != null) {
            this.fuelConsumptionData.CheckFuelDemands();
        }
        this.OnCreation();
    }
    public override void OnCreation() {
        base.OnCreation();
        // Queues an OnCreation entity event after the base creation logic.
        AddEvent(EntityEvent.Type.OnCreation, 0);
    }
    /// <summary>
    /// Sets up a temporary placeholder building that has only a temporary occupier component and is
    /// owned by Player.me.
    /// </summary>
    public void OnTempCreation(Age age, int presetUId = 0) {
        if(presetUId != 0) {
            // Temporary uids count down from the top of the int range. For example, presetUId 5
            // gives int.MaxValue - 5 = 2147483642. Without a preset uid, the value comes from
            // UID_TEMP_BUILDING and the type byte.
            uid = (int.MaxValue - presetUId);
        } else {
            uid = (Entity.UID_TEMP_BUILDING - byteTypeId);
        }
        state = State.TEMPORARY;
        this.age = age;
        CreateDataComponent(new EntityTemporaryOccupierData());
        SetOwner(Player.me);
    }
    /// <summary>
    /// Relinks flags, checks that the saved age still exists, and re-attaches legacy transport
    /// connections to their vehicles.
    /// </summary>
    public override void OnPostDeserialise0() {
        base.OnPostDeserialise0();
        for(int i = 0; i < this.ppFlagUIds.Length; i++) {
            Flag flag = Game.instance.GetEntityByUId<Flag>(this.ppFlagUIds[i]);
            if(flag != null) {
                this.flags.Add(flag);
                this.flagsHash.Add(flag);
                if(shouldAddFlagOwnerBuildingsOnPostDes) {
                    flag.AddOwnerBuilding(this);
                }
            }
        }
        this.flagCount = this.flags.Count;
        // If the building info no longer defines the saved age, the building falls back to
        // Age.LEVEL_1, so later age-based component lookups have an entry to find.
        if(!this.GetInfo().HasAge(this.age)) {
            this.age = Age.LEVEL_1;
        }
        // Sea and track connections from the legacy list get a vehicle stop created on their boat
        // or train. OnPostDeserialise later skips those two types when it registers connections
        // with the owner.
        foreach(TransportConnection connection in zzz_oldTransportConnections) {
            connection.OnPostDeserialise(true);
            if(connection.type == TransportConnection.Type.SEA) {
                (connection as SeaConnection).boat.CreateVehicleStopFromOldGame(connection as SeaConnection);
            } else if(connection.type == TransportConnection.Type.TRACK) {
                (connection as TrackConnection).train.CreateVehicleStopFromOldGame(connection as TrackConnection);
            }
        }
    }
    /// <summary>
    /// Rebuilds lookups and links that are not stored directly in the save. It also converts legacy
    /// harbour and train station data, re-registers the building and its stats with the owner, and
    /// restores unit lists and storage rule links.
    /// </summary>
    public override void OnPostDeserialise() {
        base.OnPostDeserialise();
        // ownedTilesCoordHash mirrors ownedTileCoords so the land ownership code can do fast
        // membership tests.
        foreach(FloorIntVector2 coord in ownedTileCoords) {
            ownedTilesCoordHash.Add(coord);
        }
        // Applies only to Harbour_Large in saves whose creationBundleVersion is 557 or lower. It
        // links the additional layers at offsets (-1,4) and (-2,4) both ways, testing each
        // direction separately so neither link is added twice.
        if(typeId == BuildingID.Harbour_Large && Game.instance.creationBundleVersion <= 557) {
            FloorTileLayer startAddLayer = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-1, 4));
            FloorTileLayer midAddLayer = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(-2, 4));
            if(startAddLayer.HasNeighbour(midAddLayer) == false) {
                startAddLayer.AddNeighbour(midAddLayer);
            }
            if(midAddLayer.HasNeighbour(startAddLayer) == false) {
                midAddLayer.AddNeighbour(startAddLayer);
            }
        }
        // Legacy connections other than sea and track are registered with the owner here.
        foreach(TransportConnection connection in zzz_oldTransportConnections) {
            connection.OnPostDeserialise(true);
            if(connection.type == TransportConnection.Type.SEA || connection.type == TransportConnection.Type.TRACK) {
                continue;
            }
            ownerData.owner.OnCreateTransportConnection(connection);
        }
        // Outgoing uids that the owner cannot resolve are dropped. Sea connections missing a start
        // port, an end port or a vehicle stop are also dropped and never re-added.
        foreach(int UId in this.ppOutgoingTransportConnectionUIds) {
            TransportConnection connection = ownerData.owner.GetTransportConnection(UId);
            if(connection != null) {
                bool isValid = true;
                if(connection is SeaConnection seaConn) {
                    if(seaConn.startPort == null || seaConn.endPort == null|| seaConn.vehicleStop == null) {
                        isValid = false;
                    }
                }
                if(isValid) {
                    this.outgoingTransportConnections.Add(connection);
                }
            }
        }
        // Incoming connections are filtered by the same rules as outgoing ones.
        foreach(int UId in this.ppIncomingTransportConnectionUIds) {
            TransportConnection connection = ownerData.owner.GetTransportConnection(UId);
            if(connection != null) {
                bool isValid = true;
                if(connection is SeaConnection seaConn) {
                    if(seaConn.startPort == null || seaConn.endPort == null || seaConn.vehicleStop == null) {
                        isValid = false;
                    }
                }
                if(isValid) {
                    this.incomingTransportConnections.Add(connection);
                }
            }
        }
        // A legacy harbour gets a new port component built from the buoy fields. It is assigned to
        // portData and added to dataComponents directly. A current harbour only repopulates its
        // sea connections.
        if(this.isOldHarbour) {
            BuildingPortData harbourData = new BuildingPortData();
            if(this.queueBuoyLocations != null) {
                foreach(BasePortQueueBuoyLocation buoyLocation in this.queueBuoyLocations) {
                    buoyLocation.OnPostDeserialise();
                }
            }
            harbourData.PopulateFromOld(this, this.markerBuoyLocation, this.queueBuoyLocations, this.ppMarkerBuoyBoatQueueUIds, this.ppMarkerBuoyBoatQueueListUIds);
            this.AssignDataComponentVariable<BuildingPortData>(harbourData);
            this.dataComponents.Add(harbourData);
        } else {
            if(portData != null) {
                portData.PopulateSeaConnections();
            }
        }
        // A legacy station gets its component through CreateDataComponent before it is filled from
        // the docked train uids. A current station only repopulates its track connections.
        if(isOldTrainStation) {
            BuildingTrainStationData trainStationData = new BuildingTrainStationData();
            CreateDataComponent(trainStationData);
            trainStationData.PopulateFromOld(ppDockedTrainUIds);
        } else {
            if(this.trainStationData != null) {
                this.trainStationData.PopulateTrackConnections();
            }
        }
        // Each saved consumption stat, for both items and categories, is pointed back at this
        // building and registered again with the owner.
        foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> entry in this.itemConsumptionStatsDict) {
            foreach(ItemConsumptionStat cStat in entry.Value.Values) {
                cStat.building = this;
                ownerData.owner.OnAddItemConsumptionStat(this, cStat, true);
            }
        }
        foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> entry in this.itemCategoryConsumptionStatsDict) {
            foreach(ItemConsumptionStat cStat in entry.Value.Values) {
                cStat.building = this;
                ownerData.owner.OnAddItemConsumptionStat(this, cStat, true);
            }
        }
        // Demand caches are rebuilt here, just as during creation.
        this.CreateItemDemandCaches();
        this.ppDoorwayRefs.Clear();
        // Only buildings with a real owner, meaning not null and not Player.noone, register with
        // it.
        if(this.ownerData.owner != null && this.ownerData.owner != Player.noone) {
            this.ownerData.owner.OnAddBuilding(this, false, false);
        }
        bool checkForRevalidateDue = false;
        // Walks backwards so RemoveAt does not skip entries. Exports whose item is gone are
        // removed. If an export has neither a flag nor a building, a revalidation is scheduled one
        // step ahead.
        for(int i = this.dueForFlagExportItems.Count; i-- > 0;) {
            FlagItemExport itemExport = this.dueForFlagExportItems[i];
            itemExport.OnPostDeserialise(this);
            if(itemExport.item == null) {
                this.dueForFlagExportItems.RemoveAt(i);
            } else {
                if(itemExport.flag == null && itemExport.building == null) {
                    checkForRevalidateDue = true;
                }
            }
        }
        if(checkForRevalidateDue) {
            this.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_REVALIDATE_DUE_FOR_EXPORT, 1);
        }
        // Example: three saved uids with one missing leaves two units in the list,
        // totalConstructionUnitCount one lower, and idleConstructionUnitCount at 0.
        this.constructionUnits = new List<Unit>();
        for(int i = 0; i < this.ppConstructionUnitUIds.Length; i++) {
            Unit unit = Game.instance.GetEntityByUId<Unit>(this.ppConstructionUnitUIds[i]);
            if(unit != null) {
                this.constructionUnits.Add(unit);
            } else {
                Debug.Log("OnPostDes null construction unit for uid:" + ppConstructionUnitUIds[i] + " at:" + this);
                totalConstructionUnitCount--;
                idleConstructionUnitCount = 0;
            }
        }
        this.workerUnits = new List<Unit>();
        for(int i = 0; i < this.ppWorkerUnitUIds.Length; i++) {
            Unit unit = Game.instance.GetEntityByUId<Unit>(this.ppWorkerUnitUIds[i]);
            if(unit != null) {
                this.workerUnits.Add(unit);
            } else {
                Debug.LogFormat("OnPostDes null working unit for uid:" + ppWorkerUnitUIds[i] + " at:" + this);
                totalWorkerUnitCount--;
                idleWorkerUnitCount = 0;
            }
        }
        this.utilityUnits = new List<Unit>();
        for(int i = 0; i < this.ppUtilityUnitUIds.Length; i++) {
            Unit unit = Game.instance.GetEntityByUId<Unit>(this.ppUtilityUnitUIds[i]);
            if(unit != null) {
                this.utilityUnits.Add(unit);
            } else {
                totalUtilityUnitCount--;
                idleUtilityUnitCount = 0;
            }
        }
        // The list is created only when at least one uid resolves, so it stays null otherwise.
        // OnLose checks for that null.
        if(ppExportStorageBuildingUIds != null) {
            foreach(int uid in ppExportStorageBuildingUIds) {
                Building otherBuilding = Game.instance.GetEntityByUId<Building>(uid);
                if(otherBuilding != null) {
                    if(exportStorageBuildings == null) {
                        exportStorageBuildings = new List<Building>();
                    }
                    exportStorageBuildings.Add(otherBuilding);
                }
            }
        }
        if(ppImportStorageBuildingUIds != null) {
            foreach(int uid in ppImportStorageBuildingUIds) {
                Building otherBuilding = Game.instance.GetEntityByUId<Building>(uid);
                if(otherBuilding != null) {
                    if(importStorageBuildings == null) {
                        importStorageBuildings = new List<Building>();
                    }
                    importStorageBuildings.Add(otherBuilding);
                }
            }
        }
        // Buildings that are burning, finished destruction, or destroyed stop accepting items
        // after a load.
        if(state == Building.State.UNDER_DESTRUCTION_1 || state == Building.State.DESTRUCTION_COMPLETE || state == Building.State.DESTROYED) {
            doesAcceptItems = false;
        }
        if(incomingAllowedFullItemTypeIds != null) {
            // Remove returns true only if _ALL_ITEMS was present. For example, {_ALL_ITEMS}
            // becomes null and {_ALL_ITEMS, X} becomes {X}. A set that was already empty is left
            // as an empty set.
            if(incomingAllowedFullItemTypeIds.Remove(ItemID._ALL_ITEMS)) {
                if(incomingAllowedFullItemTypeIds.Count == 0) {
                    incomingAllowedFullItemTypeIds = null;
                }
            }
        }
        if(outgoingAllowedFullItemTypeIds != null) {
            if(outgoingAllowedFullItemTypeIds.Remove(ItemID._ALL_ITEMS)) {
                if(outgoingAllowedFullItemTypeIds.Count == 0) {
                    outgoingAllowedFullItemTypeIds = null;
                }
            }
        }
    }
    /// <summary>
    /// Adds components or links that older saves lack. A proximity boost component is added when
    /// the age defines one and none was loaded. A colony ship reprocesses land ownership when
    /// territory is on. A finished port with exactly three utility units demands the unit for
    /// position 3. A station whose first track has no signal block gets a new one.
    /// </summary>
    public virtual void OnPostDeserialise2() {
        if(GetInfo().GetAgeCompInfo<BuildingProximityBoostDataInfo>(age, EntityDataComponent.TypeID.Building_Proximity_Boost) != null && proximityBoostData == null) {
            this.proximityBoostData = new BuildingProximityBoostData();
            CreateDataComponent(proximityBoostData);
            this.proximityBoostData.RecalculateTargetEntities();
        }
        if(typeId == BuildingID.Colony_Ship && Game.instance.isTerritoryEnabled) {
            timestampData.MarkNextTimestamp(TimestampAction.FORCE_REPROCESS_LAND_OWNERSHIP, 1);
        }
        if(portData != null && !IsUnderConstruction() && utilityUnits.Count == 3) {
            int unitIndex = 3;
            Game.instance.DemandUnit(this.GetInfo<BuildingInfo>().unitPositions[unitIndex].unitTypeId, this, ownerData.owner, unitIndex);
        }
        if(trainStationData != null) {
            // The track list is borrowed from ReusableData and must be released after use.
            List<Track> tracks = ReusableData.GetTrackList();
            trainStationData.GetTracks(tracks);
            // Only the first track is checked. When it has no block, every track gets the same
            // single new block.
            if(tracks.Count > 0 && !tracks[0].HasTrainSignalBlock()) {
                //old train station where we need to create signals on old track networks
                TrainSignalBlock block = ownerData.owner.CreateTrainSignalBlock();
                foreach(Track track in tracks) {
                    track.SetTrainSignalBlock(block);
                    track.PostDeserialiseProcessTrainSignalBlock();
                }
            }
            ReusableData.Release(tracks);
        }
    }
    /// <summary>
    /// The state is set to DESTROYED before OnLose, so onStateUpdated listeners see it before the
    /// teardown runs.
    /// </summary>
    protected override void OnDestroy() {
        Debug.LogFormat("Building[{0}] - OnDestroy", uid);
        this.SetState(Building.State.DESTROYED);
        this.doesAcceptItems = false;
        this.OnLose();
        base.OnDestroy();
    }
    public override bool CreateRender() {
        if(base.CreateRender()) {
            // For each storage component, the stored items are collected into the shared
            // ReusableData.tempItems list, which is cleared first. Each item is then rendered and
            // its storage-added event is queued again. The method returns false without this work
            // when the base render fails.
            for(int a= dataComponents.Count, i = 0; i < a; i++) {
                if(dataComponents[i] is BuildingStorageData) {
                    BuildingStorageData storageData = dataComponents[i] as BuildingStorageData;
                    ReusableData.tempItems.Clear();
                    storageData.GetAllStoredItems(ReusableData.tempItems);
                    int numItems = ReusableData.tempItems.Count;
                    while(numItems-- > 0) {
                        Item item = ReusableData.tempItems[numItems];
                        item.CreateRender();
                        item.AddItemAddedToStorageEvent(item.currentStorageLocation);
                    }
                }
            }
            return true;
        }
        return false;
    }
    public override void DestroyRender() {
        // A removal event with the additional layer coordinates is emitted only when the
        // destruction was not prepared. SetPreparedDestroy emits the same event itself.
        if(!this.wasPreparedDestruction) {
            List<FloorIntVector2> addCoords = new List<FloorIntVector2>();
            int numAddLayers = this.occupierData.additionalBaseLayers.Count;
            while(numAddLayers-- > 0) {
                addCoords.Add(this.occupierData.additionalBaseLayers[numAddLayers].coord);
            }
            this.AddBuildingRemovedEvent(addCoords);
        }
        base.DestroyRender();
    }
    /// <summary>
    /// Undoes the building's presence in the game. It removes owner-side demands and stats, signals
    /// components, recycles units, destroys transport connections, detaches flags, removes storage
    /// rules on other buildings and clears land ownership. onLost is raised last.
    /// </summary>
    public virtual void OnLose() {
        Debug.Log("Building[" + uid + "].OnLose()");
        // Demands are removed from the owner first, and then the local lists are cleared.
        int numDemands = itemDemands.Count;
        while(numDemands-- > 0) {
            ownerData.owner.RemoveItemDemand(itemDemands[numDemands]);
        }
        itemDemands.Clear();
        this.itemDemands.Clear();
        numDemands = itemCategoryDemands.Count;
        while(numDemands-- > 0) {
            ownerData.owner.RemoveItemCategoryDemand(itemCategoryDemands[numDemands]);
        }
        this.itemCategoryDemands.Clear();
        foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> entry in itemConsumptionStatsDict) {
            foreach(ItemConsumptionStat cStat in entry.Value.Values) {
                ownerData.owner.OnRemoveItemConsumptionStat(this, cStat);
            }
        }
        itemConsumptionStatsDict.Clear();
        foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> entry in itemCategoryConsumptionStatsDict) {
            foreach(ItemConsumptionStat cStat in entry.Value.Values) {
                ownerData.owner.OnRemoveItemConsumptionStat(this, cStat);
            }
        }
        itemCategoryConsumptionStatsDict.Clear();
        // Every building component gets OnDestructionStart here. Further down, every data
        // component also gets OnLose.
        numDemands = buildingDataComponents.Count;
        while(numDemands-- > 0) {
            buildingDataComponents[numDemands].OnDestructionStart();
        }
        ClearUnitDemands();
        // All construction, worker and utility units are sent back to the printer, each list
        // walked backwards.
        int numUnits = constructionUnits.Count;
        while(numUnits-- > 0) {
            constructionUnits[numUnits].RecycleToPrinter(true);
        }
        numUnits = workerUnits.Count;
        while(numUnits-- > 0) {
            workerUnits[numUnits].RecycleToPrinter(true);
        }
        numUnits = utilityUnits.Count;
        while(numUnits-- > 0) {
            utilityUnits[numUnits].RecycleToPrinter(true);
        }
        // The connections are copied into a temporary list before being destroyed, so
        // DestroyTransportConnection never runs inside a foreach over the building's own
        // collection.
        ReusableData.tempTransportConnections.Clear();
        foreach(TransportConnection connection in outgoingTransportConnections) {
            ReusableData.tempTransportConnections.Add(connection);
        }
        numUnits = ReusableData.tempTransportConnections.Count;
        while(numUnits-- > 0) {
            ownerData.owner.DestroyTransportConnection(ReusableData.tempTransportConnections[numUnits], TransportConnectionRemovalSource.BUILDING);
        }
        outgoingTransportConnections.Clear();
        ReusableData.tempTransportConnections.Clear();
        foreach(TransportConnection connection in incomingTransportConnections) {
            ReusableData.tempTransportConnections.Add(connection);
        }
        numUnits = ReusableData.tempTransportConnections.Count;
        while(numUnits-- > 0) {
            ownerData.owner.DestroyTransportConnection(ReusableData.tempTransportConnections[numUnits], TransportConnectionRemovalSource.BUILDING);
        }
        incomingTransportConnections.Clear();
        // A flag whose tile has no owner, or whose tile owner's gameId is 254, is destroyed. Any
        // other flag only gets OnDestroyBuilding.
        for(int i = this.flags.Count; i-- > 0;) {
            Flag flag = this.flags[i];
            if(flag.occupierData.mainBaseLayer.parentTile.owner == null || flag.occupierData.mainBaseLayer.parentTile.owner.gameId == 254) {
                Game.instance.DestroyFlag(flag);
            } else {
                flag.OnDestroyBuilding(this);
            }
        }
        this.flags.Clear();
        this.flagsHash.Clear();
        int numComponents = dataComponents.Count;
        for(int i = 0; i < numComponents; i++) {
            dataComponents[i].OnLose();
        }
        // Export rules pointing at this building are removed from the other building's temporary
        // and outgoing storage. Import rules are removed from temporary, incoming and construction
        // incoming storage.
        if(exportStorageBuildings != null) {
            foreach(Building exportBuilding in exportStorageBuildings) {
                if(exportBuilding.temporaryStorageData != null) {
                    exportBuilding.temporaryStorageData.RemoveExportBuildingRule(this, true);
                }
                if(exportBuilding.outgoingStorageData != null) {
                    exportBuilding.outgoingStorageData.RemoveExportBuildingRule(this, true);
                }
            }
            exportStorageBuildings.Clear();
        }
        if(importStorageBuildings != null) {
            foreach(Building importBuilding in importStorageBuildings) {
                if(importBuilding.temporaryStorageData != null) {
                    importBuilding.temporaryStorageData.RemoveImportBuildingRule(this, true);
                }
                if(importBuilding.incomingStorageData != null) {
                    importBuilding.incomingStorageData.RemoveImportBuildingRule(this, true);
                }
                if(importBuilding.constructionIncomingStorageData != null) {
                    importBuilding.constructionIncomingStorageData.RemoveImportBuildingRule(this, true);
                }
            }
            importStorageBuildings.Clear();
        }
        ClearLandOwnership();
        if(onLost != null) {
            onLost();
        }
    }
    /// <summary>
    /// Does nothing when the state is unchanged, so no listener call or entity event fires.
    /// Entering UNDER_DESTRUCTION_1 also clears the animation dirty flag.
    /// </summary>
    public void SetState(Building.State newState) {
        if(newState == this.state) {
            return;
        }
        this.state = newState;
        if(this.state == Building.State.UNDER_DESTRUCTION_1) {
            this.UnsetDirty(EntityDirtyType.ANIMATION);
        }
        if(this.onStateUpdated != null) {
            this.onStateUpdated(this.state);
        }
        AddEvent(EntityEvent.Type.StateChange, 0);
        RefreshState();
    }
    void RefreshState() {
    }
    /// <summary>
    /// Emits the removal event with the additional layer coordinates, treating a null occupierData
    /// as having no layers. It then prepares the occupier and the base entity.
    /// </summary>
    public override void SetPreparedDestroy() {
        var addCoords = new List<FloorIntVector2>();
        int layerIndex = (this.occupierData != null) ? this.occupierData.additionalBaseLayers.Count : 0;
        while(layerIndex-- > 0) {
            addCoords.Add(this.occupierData.additionalBaseLayers[layerIndex].coord);
        }
        this.AddBuildingRemovedEvent(addCoords);
        if(occupierData != null) {
            occupierData.SetPreparedDestroy();
        }
        base.SetPreparedDestroy();
    }
    /// <summary>
    /// The base check runs first. Then the checks run in this order: prepared destruction, a docked
    /// train, burning. The first failing check decides the resultType returned.
    /// </summary>
    public override bool CanRemove(out ValidityResultType resultType) {
        if(base.CanRemove(out resultType)) {
            if(isPreparedDestruction) {
                resultType = ValidityResultType.CantDestroy_CommandPrepared;
                return false;
            }
            if(trainStationData != null) {
                //can't destroy train stations if there is a train parked there
                if(trainStationData.dockedTrains.Count > 0) {
                    resultType = ValidityResultType.CantDestroy_TrainDocked;
                    return false;
                }
            }
            if(state == Building.State.UNDER_DESTRUCTION_1) {
                resultType = ValidityResultType.CantDestroy_Burning;
                return false;
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Recomputes the tiles this building claims. It returns early without military data or outside
    /// the ACTIVE and HEADQUARTERS_INTRO states. Otherwise it clears the owned and newly owned
    /// lists and visits a (2r+1) by (2r+1) square around the core layer.
    /// </summary>
    public void ProcessLandOwnership(bool hasFinishedGrowth) {
        if(militaryData == null) {
            return;
        }
        if(state != State.ACTIVE && state != State.HEADQUARTERS_INTRO) {
            return;
        }
        this.ownedTileCoords.Clear();
        this.ownedTilesCoordHash.Clear();
        this.newlyOwnedCoords.Clear();
        // Example: ownershipRange 8 with growth factor 0.5 gives range 4. A captured building,
        // other than a colony ship, halves that with floor to 2.
        int range = Mathf.RoundToInt(this.militaryData.GetInfo().ownershipRange * this.militaryData.ownershipGrowthFactor);
        if(isCaptured && this.typeId != BuildingID.Colony_Ship) {
            range = Mathf.FloorToInt(range * 0.5f);
        }
        int power = this.militaryData.GetInfo().ownershipPower;
        int count = 0;
        // When power is zero or less, no tile is visited, so the lists stay empty after being
        // cleared above.
        if(power > 0f) {
            for(int x = -range; x <= range; x++) {
                for(int y = -range; y <= range; y++) {
                    FloorIntVector2 coord = this.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                    FloorTile floorTile = Game.instance.floorData.GetFloorTile(coord);
                    if(floorTile != null) {
                        float distance = FloorIntVector2.Distance(this.militaryData.coreLayer.coord, coord);
                        bool isAdditionalLayer = this.occupierData.IsAdditionalLayer(coord);
                        //we ignore distance for any tile the building is on
                        if(isAdditionalLayer) {
                            distance = 0f;
                        }
                        // Falloff is 1 - (d/r)^2. With r = 4, a tile at d = 2 gets 0.75. At d = 4
                        // it gets 0, and at corners such as d ≈ 5.66 the value is negative. Tiles
                        // with zero or negative falloff have this building removed as an owner.
                        // Tiles under the building always count as d = 0.
                        float decay = (1f - ((distance / range) * (distance / range)));
                        // On a captured colony ship, its own tiles get falloff 1000, which
                        // multiplies its power on them far beyond the normal maximum of 1.
                        if(this.typeId == BuildingID.Colony_Ship && isAdditionalLayer && isCaptured) {
                            decay = 1000f;
                        }
                        if(decay > 0f) {
                            Player beforeOwner = floorTile.owner;
                            // Only a true result from UpdateOwnerPower records the tile. The hash
                            // prevents duplicates in ownedTileCoords, and a change of owner also
                            // marks the tile as newly owned.
                            if(floorTile.UpdateOwnerPower(this, power * decay)) {
                                if(this.ownedTilesCoordHash.Add(floorTile.coord)) {
                                    this.ownedTileCoords.Add(floorTile.coord);
                                }
                                if(floorTile.owner != beforeOwner) {
                                    newlyOwnedCoords.Add(floorTile.coord);
                                }
                            }
                        } else {
                            floorTile.RemoveOwner(this);
                        }
                    }
                    count++;
                }
            }
        }
        // Fog of war is updated on every pass that gets past the early returns. The AI is notified
        // only once growth has finished and the owner has ai2.
        this.UpdateFogOfWar();
        if(hasFinishedGrowth && ownerData.owner.ai2 != null) {
            ownerData.owner.ai2.OnUpdateBuildingLandOwnership(this);
        }
    }
}
