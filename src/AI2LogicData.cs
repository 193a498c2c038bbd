/*
 * Holds the state of one player's computer opponent and runs it: a set of prioritised jobs,
 * coordinate reservations, building placement specs, military expansion targets and the list of
 * items whose supply is balanced. Game events such as building creation, completion, destruction,
 * upgrades, territory changes, research and demand are routed here; they update this state, and
 * most of them are then passed on to every job in the list. ProcessJob reschedules itself 30 ticks
 * ahead, advances every job's priority, runs the single highest job and redraws debug overlays
 * when reservations or expansion targets changed. Jobs call back into the building helpers, which
 * pick an age and rotation, check the position and record user commands for placement, paths and
 * destruction. Serialise and Deserialise store the core state in one fixed order, and
 * OnPostDeserialise must run afterwards to rebuild the lookup dictionaries and counters that are
 * not stored.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2LogicData : ISerialisable
{
    /// <summary>
    /// Base value for each priority level, each level ten times the one below, from Low at 10 up to
    /// Maximum at 1000000.
    /// </summary>
    public Dictionary<AI2Job.PriorityType, int> defaultPriorityDict = new Dictionary<AI2Job.PriorityType, int>(AI2PriorityTypeComparer.instance) {
        { AI2Job.PriorityType.Maximum, 1000000 },
        { AI2Job.PriorityType.High, 1000 },
        { AI2Job.PriorityType.Medium, 100 },
        { AI2Job.PriorityType.Low, 10 },
    };

    public Player player { get; private set; }

    /// <summary>
    /// Copied from the scenario in OnCreation and restored by Deserialise; CASUAL sets a postpone
    /// target and skips several of the active-item additions made on mine completion and research.
    /// </summary>
    public ScenarioDifficulty scenarioDifficulty;
    public bool isVisualDebug { get; private set; }

    /// <summary>
    /// The list keeps insertion order, which decides ties in ProcessJob, and it is the form that
    /// gets serialised; the dictionary allows one job per type and is rebuilt from the list in
    /// OnPostDeserialise.
    /// </summary>
    private List<AI2Job> jobs = new List<AI2Job>();
    private Dictionary<AI2Job.Type, AI2Job> jobDict = new Dictionary<AI2Job.Type, AI2Job>(AI2JobTypeComparer.instance);

    /// <summary>
    /// Specs are kept in a flat list, which is serialised, and in a per-type index that
    /// OnPostDeserialise rebuilds; AddBuildingPlacementSpec and RemoveBuildingPlacementSpec keep
    /// the two in step.
    /// </summary>
    private List<AI2BuildingPlacementSpec> buildingPlacementSpecs = new List<AI2BuildingPlacementSpec>();
    private Dictionary<AI2BuildingPlacementSpec.Type, List<AI2BuildingPlacementSpec>> buildingPlacementSpecDict = new Dictionary<AI2BuildingPlacementSpec.Type, List<AI2BuildingPlacementSpec>>(AI2BuildingPlacementSpecTypeComparer.instance);
    
    /// <summary>
    /// For each building type, the entrance coords where a building was destroyed because no road
    /// could reach it; the private CanBuildAt rejects these coords for that type.
    /// </summary>
    private Dictionary<BuildingID, HashSet<FloorIntVector2>> blockedBuildingTypeLocationsHashDict = new Dictionary<BuildingID, HashSet<FloorIntVector2>>(BuildingIDComparer.instance);
    /// <summary>
    /// Building types that skip the border distance check in CanBuildAt. Deserialise replaces this
    /// set with the stored one.
    /// </summary>
    private HashSet<BuildingID> excludeBorderDistanceLimitCheckHash = new HashSet<BuildingID>(BuildingIDComparer.instance) {
        BuildingID.Watchtower,
    };
    /// <summary>
    /// Number of failed road connection attempts per entity uid, used by
    /// BuildPathToNearestLandRoute to give up on an entity after repeated failures.
    /// </summary>
    private Dictionary<int, int> entityRetryCountDict = new Dictionary<int, int>();

    /// <summary>
    /// At most one reservation per coord, each holding any number of entries; the unreserve methods
    /// remove a coord's reservation once its last entry is gone.
    /// </summary>
    public Dictionary<FloorIntVector2, AI2CoordReservation> reservedCoordDict = new Dictionary<FloorIntVector2, AI2CoordReservation>(FloorIntVector2IDComparer.instance);

    public List<AI2MilitaryExpansionTarget> militaryExpansionTargets = new List<AI2MilitaryExpansionTarget>();

    public List<AITargetFloorTileLayer> targetLumberjackFloorTileLayers = new List<AITargetFloorTileLayer>();

    /// <summary>
    /// ProcessJob skips calls until currentProcessPostponeCount reaches targetProcessPostponeCount;
    /// both are serialised so the cycle resumes where it stopped after a load.
    /// </summary>
    private int targetProcessPostponeCount;
    private int currentProcessPostponeCount;

    /// <summary>
    /// Every entry handed out by GetCoordReservationEntry, keyed by uid. The next uid counter is
    /// not serialised, and OnPostDeserialise recomputes it from these keys.
    /// </summary>
    private Dictionary<int, AI2CoordReservationEntry> coordReservationEntryDict = new Dictionary<int, AI2CoordReservationEntry>();
    private int currentCoordReservationEntryUId;

    /// <summary>
    /// Gap in game ticks between one ProcessJob call and the next one it schedules.
    /// </summary>
    private readonly int JOB_PRIORITY_INTERVAL = 30;

    /// <summary>
    /// Dirty flags checked at the end of ProcessJob; the overlay redraw they trigger only does
    /// anything while visual debug is on.
    /// </summary>
    private bool hasReservationsChanged;
    private bool hasMilitaryExpansionTargetsChanged;

    /// <summary>
    /// Items and categories whose supply balance is checked. The two sets record what has already
    /// been added, so each item or category gets a single weighting entry.
    /// </summary>
    public List<AI2ResourceBalanceCheckWeighting> activeItemBalanceCheckWeightings = new List<AI2ResourceBalanceCheckWeighting>();
    private HashSet<ItemID> addedConsumptionBalanceCheckItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
    private HashSet<Item.Category> addedConsumptionBalanceCheckItemCategories = new HashSet<Item.Category>(ItemCategoryComparer.instance);
    /// <summary>
    /// Items that AddActiveItem ignores.
    /// </summary>
    private HashSet<ItemID> bannedActiveItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance) {
        ItemID.MEAT, ItemID.FISH, ItemID.WOOLEN_GARMENTS, ItemID._UNSPECIFIED_NATURAL_RESOURCE,
    };

    [UnityEngine.Serialization.FormerlySerializedAs("tempValidityResults")]
    public List<ValidityResultType> tempValidityResultTypes = new List<ValidityResultType>();
    /// <summary>
    /// Filled in parallel with tempValidityResultTypes: a result type and the entity uid it refers
    /// to share the same index, one pair per failed position check.
    /// </summary>
    public List<int> tempValidityResultEntityUIds = new List<int>();

    /// <summary>
    /// Recent job process logs, oldest first, capped at MAX_PROCESS_LOG_SIZE by dropping the oldest
    /// one.
    /// </summary>
    public Queue<AI2JobProcessLog> processLogQueue = new Queue<AI2JobProcessLog>();
    private int MAX_PROCESS_LOG_SIZE = 200;

    private List<Building> queuedNetworkBuildings = new List<Building>();
    private int[] queuedNetworkBuildingUIds;
    private bool isDevToolsOn;
    /// <summary>
    /// Scratch fields overwritten by each call that uses them; a value is only meaningful right
    /// after the call that wrote it.
    /// </summary>
    private List<Age> tempAges = new List<Age>();
    private FloorIntVector2 resultTryBuildRotation;
    private bool resultTryBuildIsFlipped;
    private List<FloorTileLayer> shortestRouteToExistingRoad = new List<FloorTileLayer>();
    private Flag foundFlag;
    public Building lastCreatedBuilding;
    public UserCommand lastCmd;
    private FloorTileLayer tempLayer;
    /// <summary>
    /// Handed to jobs in release builds, where no new log is created or queued, so Process always
    /// receives a log object.
    /// </summary>
    private AI2JobProcessLog placeholderLog = new AI2JobProcessLog();
    private int tempTryCount;
    private int tempCheckCount;

    /// <summary>
    /// Raised after each processed job, and when the log queue is cleared, for any listener that
    /// shows the logs.
    /// </summary>
    public event System.Action<AI2JobProcessLog> onProcessLogAdded;
    public event System.Action onProcessLogQueueCleared;

    /// <summary>
    /// Subscribes to dev tool toggling, then applies the current state at once so the debug flags
    /// start out correct.
    /// </summary>
    public AI2LogicData() {
        DevTools.onToggled += DevTools_onToggled;
        DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);
    }

    /// <summary>
    /// Sets up a new opponent. The player and difficulty are stored before the early returns, so
    /// replays and networked clients that are not the host keep the data but never receive an
    /// initial job or a first process timestamp.
    /// </summary>
    public void OnCreation(Player player) {
        this.player = player;

        this.scenarioDifficulty = Game.instance.scenarioData.difficulty;
        // Casual difficulty processes a job on one call in every six (see ProcessJob). Other
        // difficulties leave the target at 0 and process on every call.
        if (this.scenarioDifficulty == ScenarioDifficulty.CASUAL) {
            this.targetProcessPostponeCount = 5;
        }

        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
            return;
        }
        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED && !MiroRix.Network.GameNetworkManager.instance.IsHost()) {
            return;
        }

        this.AddJob<AI2InitialProcessJob>(AI2Job.Type.InitialProcess, AI2Job.PriorityType.Low);

        // The first timestamp is staggered by player id, e.g. gameId 3 gives 5 + 3 * 2 = 11, so
        // opponents do not all start on the same tick.
        Game.instance.MarkNextPlayerTimestamp(this.player, 5 + this.player.gameId * 2, JOB_PRIORITY_INTERVAL);
    }

    /// <summary>
    /// Must run after Deserialise. It restores the player and rebuilds every structure that is not
    /// serialised: the job and spec lookups, the reservation uid counter and the queued network
    /// buildings.
    /// </summary>
    public void OnPostDeserialise(Player player) {
        this.player = player;

        foreach (AI2Job job in this.jobs) {
            job.OnPostDeserialise(this);
            this.jobDict[job.type] = job;
        }
        // Loaded data may lack the flag connectivity job, which RegisterCreatedBuilding relies on,
        // so it is added here at Low priority.
        if (!jobDict.ContainsKey(AI2Job.Type.CheckFlagConnectivity)) {
            this.AddJob<AI2CheckFlagConnectivityJob>(AI2Job.Type.CheckFlagConnectivity, AI2Job.PriorityType.Low).SetCurrentPriority(AI2Job.PriorityType.Low);
        } 

        foreach (AI2BuildingPlacementSpec buildingPlacementSpec in this.buildingPlacementSpecs) {
            buildingPlacementSpec.OnPostDeserialise(this);

            List<AI2BuildingPlacementSpec> buildingPlacementSpecList;
            if (!this.buildingPlacementSpecDict.TryGetValue(buildingPlacementSpec.type, out buildingPlacementSpecList)) {
                this.buildingPlacementSpecDict[buildingPlacementSpec.type] = buildingPlacementSpecList = new List<AI2BuildingPlacementSpec>();
            }
            buildingPlacementSpecList.Add(buildingPlacementSpec);
        }

        foreach (KeyValuePair<FloorIntVector2, AI2CoordReservation> entry in this.reservedCoordDict) {
            entry.Value.OnPostDeserialise();
        }

        // Moves the uid counter past the largest stored key, e.g. keys 0, 4 and 7 give 8, so new
        // entries never reuse a stored uid.
        foreach (int entryUId in this.coordReservationEntryDict.Keys) {
            if (entryUId >= this.currentCoordReservationEntryUId) {
                this.currentCoordReservationEntryUId = entryUId + 1;
            }
        }

        foreach (AI2MilitaryExpansionTarget expansionTarget in this.militaryExpansionTargets) {
            expansionTarget.OnPostDeserialise(this.player);
            ReusableData.SetAITerritoryExpansionWeightingPool(expansionTarget);
        }

        foreach (AITargetFloorTileLayer targetLumberjackFloorTileLayer in this.targetLumberjackFloorTileLayers) {
            targetLumberjackFloorTileLayer.OnPostDeserialise();
        }

        // Uids whose building no longer exists are skipped.
        if (this.queuedNetworkBuildingUIds != null) {
            foreach (int queuedNetworkBuildingUId in this.queuedNetworkBuildingUIds) {
                var building = Game.instance.GetEntityByUId<Building>(queuedNetworkBuildingUId);
                if (building != null) {
                    this.queuedNetworkBuildings.Add(building);
                }
            }
        }
        
        // Forces both overlays to be redrawn on the next ProcessJob, because none are drawn for
        // freshly loaded data.
        this.hasMilitaryExpansionTargetsChanged = true;
        this.hasReservationsChanged = true;
    }

    /// <summary>
    /// Turning dev tools on marks both overlays dirty so they are drawn on the next ProcessJob;
    /// turning them off removes all AI overlays at once.
    /// </summary>
    private void DevTools_onToggled(bool isOn) {
        this.isVisualDebug = isOn;
        this.isDevToolsOn = isOn;

        if (this.isVisualDebug) {
            this.hasReservationsChanged = true;
            this.hasMilitaryExpansionTargetsChanged = true;
        } else {
            GameUI.instance.ClearAllInWorldAIOverlays();
        }
    }

    /// <summary>
    /// Jobs see the new building first; then every production input and fuel the building needs at
    /// its age becomes an active item. A requirement naming a specific item takes precedence over
    /// its category, and one naming neither is skipped.
    /// </summary>
    public void OnBuildingCreated(Building building) {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
            return;
        }

        foreach (AI2Job job in this.jobs) {
            job.OnBuildingCreated(building);
        }

        BuildingInfo bInfo = building.GetInfo();
        BuildingProductionDataInfo prodDI = bInfo.GetAgeCompInfo<BuildingProductionDataInfo>(building.age, EntityDataComponent.TypeID.Building_Production);
        BuildingFuelConsumptionDataInfo fuelDI = bInfo.GetAgeCompInfo<BuildingFuelConsumptionDataInfo>(building.age, EntityDataComponent.TypeID.Building_Fuel_Consumption);
        if (prodDI != null) {
            foreach (BuildingProductionRequirement r in prodDI.itemRequirements) {
                if (r.itemTypeId != ItemID._NONE) {
                    this.AddActiveItem(r.itemTypeId);
                } else if (r.itemCategory != Item.Category._NONE) { 
                    this.AddActiveItemCategory(r.itemCategory);
                }
            }
        }
        if (fuelDI != null){
            foreach (BuildingFuelConsumptionRequirement r in fuelDI.fuelRequirements) {
                if (r.itemTypeId != ItemID._NONE) {
                    this.AddActiveItem(r.itemTypeId);
                } else if (r.itemCategory != Item.Category._NONE) {
                    this.AddActiveItemCategory(r.itemCategory);
                }
            }
        }

        // Each new lumberjack hut records a command that sets the production demand priority for
        // LOGS to 0 for this player.
        if (building.typeId == BuildingID.Lumberjack_Hut) {
            Game.instance.RecordUserCommand(new ChangeItemDemandSourceTypePriorityUserCommand(ItemID.LOGS, ItemDemandBase.SourceType.Production, 0), this.player);
        } 
    }

    /// <summary>
    /// Bookkeeping runs before the jobs are told: prioritisation is turned off, every produced item
    /// becomes active, mines are registered and add their dependent items, and harbours are marked
    /// for the military job. Buildings of type None are ignored.
    /// </summary>
    public void OnBuildingConstructionComplete(Building building) {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
            return;
        }
        if (building.typeId == BuildingID.None) {
            return;
        }
        if (building.isPrioritised) {
            Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(building.uid, false), this.player);
        }

        if (building.productionData != null) {
            foreach (ItemStackGroup isg in building.productionData.GetInfo().itemStackGroupsProduced) {
                foreach (ItemStack i in isg.stacks) {
                    this.AddActiveItem(i.itemTypeId);
                }
            }
        }
        switch (building.typeId) {
            case BuildingID.Surface_Mine:
                int natResGroupId;
                // A surface mine is linked to a natural resource group only if the natural
                // resources job recorded a group for this building's uid.
                if (this.GetJob<AI2CheckNaturalResourcesJob>(AI2Job.Type.CheckNaturalResources).buildingUIdNaturalResourceGroupIdAssignmentDict.TryGetValue(building.uid, out natResGroupId)) {
                    this.RegisterResourceCollector(building, natResGroupId);
                }
    
                // Outside casual difficulty, iron ore and coal mines start balancing tools and fuel, and
                // clay mines start balancing bricks.
                if (this.scenarioDifficulty != ScenarioDifficulty.CASUAL) {
                    var maxCollector = building.productionData as BuildingProductionResourceCollectorData;
                    var natResId = maxCollector.targetNaturalResourceTypeId;
                    if (natResId == NaturalResourceID.IRON_ORE || natResId == NaturalResourceID.COAL) {
                        this.AddActiveItem(ItemID.TOOLS);
                        this.AddActiveItemCategory(Item.Category.FUEL);
                    } else if (natResId == NaturalResourceID.CLAY) {
                        this.AddActiveItem(ItemID.BRICKS);
                    } 
                }
                
                break;
            case BuildingID.Shaft_Mine:
                if (this.scenarioDifficulty != ScenarioDifficulty.CASUAL) {
                    var mineData = building.productionData as BuildingProductionMountainMineData;
                    var natResId = mineData.naturalResourceMine.naturalResourceTypeId;
                    if (natResId == NaturalResourceID.IRON_ORE || natResId == NaturalResourceID.COAL) {
                        this.AddActiveItem(ItemID.TOOLS);
                        this.AddActiveItemCategory(Item.Category.FUEL);
                    } else if (natResId == NaturalResourceID.CLAY) {
                        this.AddActiveItem(ItemID.BRICKS);
                    }
                }
                break;
        }
        if (building.IsHarbour()) {
            this.GetJob<AI2CheckMilitaryJob>(AI2Job.Type.CheckMilitary).AddDirtyMilitaryBuilding(building);
        }

        foreach (AI2Job job in this.jobs) {
            job.OnBuildingConstructionComplete(building);
        }
    }

    /// <summary>
    /// A destroyed colony ship clears the job list before the loop below, so in that case no job
    /// hears about the destruction.
    /// </summary>
    public void OnBuildingDestroyed(Building building) {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
            return;
        }

        switch (building.typeId) {
            case BuildingID.Colony_Ship:
                this.RemoveAllJobs();
                break;
            case BuildingID.Surface_Mine:
                break;
        }
        foreach (AI2Job job in this.jobs) {
            job.OnBuildingDestroyed(building);
        }
    }

    public void OnBuildingUpgradeStarted(Building building) {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
            return;
        }
        foreach (AI2Job job in this.jobs) {
            job.OnBuildingUpgradeStarted(building);
        }
    }

    public void OnBuildingUpgradeComplete(Building building) {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
            return;
        }
        
        foreach (AI2Job job in this.jobs) {
            job.OnBuildingUpgradeComplete(building);
        }

        if (building.isPrioritised) {
            Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(building.uid, false), this.player);
        }
    }

    /// <summary>
    /// Land ownership changes on military buildings mark them dirty for the military job; other
    /// buildings are only logged.
    /// </summary>
    public void OnUpdateBuildingLandOwnership(Building building) {
        if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY) {
            return;
        }

        this.Log("LAND", "OnUpdateBuildingLandOwnership - building:" + building);
        if (building.militaryData != null && building.typeId != BuildingID.None) {
            this.GetJob<AI2CheckMilitaryJob>(AI2Job.Type.CheckMilitary).AddDirtyMilitaryBuilding(building);
        }
    }

    public void RegisterResourceCollector(Building building, NaturalResource naturalResource) {
        this.GetJob<AI2CheckNaturalResourcesJob>(AI2Job.Type.CheckNaturalResources).RegisterResourceCollector(building, naturalResource);
    }
    public void RegisterResourceCollector(Building building, int naturalResourceGroupId) {
        this.GetJob<AI2CheckNaturalResourcesJob>(AI2Job.Type.CheckNaturalResources).RegisterResourceCollector(building, naturalResourceGroupId);
    }

    private void UnregisterResourceCollector(Building building) {
        this.GetJob<AI2CheckNaturalResourcesJob>(AI2Job.Type.CheckNaturalResources).UnregisterResourceCollector(building);
    }

    /// <summary>
    /// A newly available resource group gets an empty set of building uids in the natural resources
    /// job unless it already has one.
    /// </summary>
    public void OnNotification(Notification2 notification) {
        switch (notification.type) {
            case Notification2.Type.MOUNTAIN_NATURAL_RESOURCE_MINE_AVAILABLE:
                break;
            case Notification2.Type.NATURAL_RESOURCE_GROUP_AVAILABLE:
                var cast = notification as Notification2NaturalResourceGroupAvailable;
                var job = this.GetJob<AI2CheckNaturalResourcesJob>(AI2Job.Type.CheckNaturalResources);
                if (!job.naturalResourceGroupBuildingUIdsDict.ContainsKey(cast.groupId)) {
                    job.naturalResourceGroupBuildingUIdsDict.Add(cast.groupId, new HashSet<int>());
                }
                break;
        }
    }

    /// <summary>
    /// Territory gained while the player owns at most one building is ignored; after that each new
    /// tile is queued for the new territory job.
    /// </summary>
    public void OnTerritoryGain(FloorTile floorTile) {
        if (this.player.buildings.Count <= 1) {
            return;
        }
        this.GetJob<AI2ProcessNewTerritoryJob>(AI2Job.Type.ProcessNewTerritory).AddNewFloorTile(floorTile);
    }

    /// <summary>
    /// Losing a tile drops the tree planting reservations on it, plus any field, farm or harbour
    /// placement spec that covers the tile, after undoing that spec's reservations.
    /// </summary>
    public void OnTerritoryLost(FloorTile floorTile) {
        FloorIntVector2 targetCoord = floorTile.coord;
        AI2CoordReservation coordReservation;
        if (this.reservedCoordDict.TryGetValue(targetCoord, out coordReservation)) {
            int i = coordReservation.entries.Count;
            // Walks backwards because UnreserveCoord removes entries from this same list; the
            // local reference stays valid even if the coord is dropped from the dictionary.
            while (i-- > 0) {
                AI2CoordReservationEntry coordReservationEntry = coordReservation.entries[i];
                if (coordReservationEntry.type == AI2CoordReservationEntry.Type.Tree_Planting) {
                    this.UnreserveCoord(floorTile.coord, coordReservationEntry);
                    this.hasReservationsChanged = true;
                }
            }
        }

        // cleanup field placements
        int j = this.buildingPlacementSpecs.Count;
        // Walks backwards because RemoveBuildingPlacementSpec removes from this list; the inner
        // loop stops after the first match since the spec is then gone.
        while (j-- > 0) {
            AI2BuildingPlacementSpec buildingPlacementSpec = this.buildingPlacementSpecs[j];
            if (buildingPlacementSpec.type == AI2BuildingPlacementSpec.Type.Cow_Farm ||
                buildingPlacementSpec.type == AI2BuildingPlacementSpec.Type.Orchard ||
                buildingPlacementSpec.type == AI2BuildingPlacementSpec.Type.Sheep_Farm ||
                buildingPlacementSpec.type == AI2BuildingPlacementSpec.Type.Wheat_Farm ||
                buildingPlacementSpec.type == AI2BuildingPlacementSpec.Type.Harbour) {
                foreach (FloorIntVector2 coordToCheck in buildingPlacementSpec.coords) {
                    if (targetCoord == coordToCheck) {
                        buildingPlacementSpec.Unreserve(this);
                        this.RemoveBuildingPlacementSpec(buildingPlacementSpec);
                        this.hasReservationsChanged = true;
                        break;
                    }
                }
            }                
        }
    }

    public void OnTechResearchStarted(Building building, TechID techTypeId) {
        foreach (AI2Job job in this.jobs) {
            job.OnTechResearchStarted(building, techTypeId);
        }
    }
    /// <summary>
    /// Jobs are told first; outside casual difficulty, finishing CONSTRUCTION_MEDIEVAL also makes
    /// iron ore and coal active.
    /// </summary>
    public void OnTechResearchComplete(TechID techTypeId) {
        foreach (AI2Job job in this.jobs) {
            job.OnTechResearchComplete(techTypeId);
        }

        // Outside casual difficulty, finishing CONSTRUCTION_MEDIEVAL starts balancing iron ore and coal.
        if (this.scenarioDifficulty != ScenarioDifficulty.CASUAL && techTypeId == TechID.CONSTRUCTION_MEDIEVAL) {
            this.AddActiveItem(ItemID.IRON_ORE);
            this.AddActiveItem(ItemID.COAL);
        }
    }

    public void OnDemandItem(ItemID itemTypeId) {
        this.AddActiveItem(itemTypeId);
    }
    public void OnDemandItemCategory(Item.Category itemCategory) {
        this.AddActiveItemCategory(itemCategory);
    }

    /// <summary>
    /// Creates at most one job per type: if the type exists, the existing job is returned cast to
    /// T, which throws InvalidCastException if it is not a T. New jobs come from the serialisation
    /// factory keyed by the type's byte value, so the type must be registered there.
    /// </summary>
    public T AddJob<T>(AI2Job.Type type, AI2Job.PriorityType priorityType = AI2Job.PriorityType.Low, int startingPriorityVal = 0) where T : AI2Job{

        AI2Job existingJob;
        if (jobDict.TryGetValue(type, out existingJob)) {
            return (T)existingJob;
        }

        T job = SerialiseFactory.Create<T>((byte)type);
        job.OnCreation(this, priorityType, startingPriorityVal);

        this.jobs.Add(job);
        this.jobDict[job.type] = job;

        return job;

    }

    /// <summary>
    /// Creates the job on first use with Low priority and a starting value of 0, so callers never
    /// get null back.
    /// </summary>
    public T GetJob<T>(AI2Job.Type type) where T : AI2Job, new() {
        AI2Job job;
        if (!this.jobDict.TryGetValue(type, out job)) {
            job = this.AddJob<T>(type);
        }
        return (T)job;
    }

    /// <summary>
    /// Removes the job from both the list and the type lookup, so a later GetJob for that type
    /// creates a fresh job.
    /// </summary>
    private void RemoveJob(AI2Job job) {
        this.jobs.Remove(job);
        this.jobDict.Remove(job.type);
    }

    private void RemoveAllJobs() {
        this.jobs.Clear();
    }

    /// <summary>
    /// Adds the spec to the list and its type's index, then calls the spec's Reserve with this data
    /// so it can place its reservations.
    /// </summary>
    public void AddBuildingPlacementSpec(AI2BuildingPlacementSpec placementSpec) {
        this.buildingPlacementSpecs.Add(placementSpec);

        List<AI2BuildingPlacementSpec> buildingPlacementSpecs;
        if (!this.buildingPlacementSpecDict.TryGetValue(placementSpec.type, out buildingPlacementSpecs)) {
            buildingPlacementSpecs = new List<AI2BuildingPlacementSpec>();
            this.buildingPlacementSpecDict[placementSpec.type] = buildingPlacementSpecs;
        }
        buildingPlacementSpecs.Add(placementSpec);

        placementSpec.Reserve(this, null);
    }
    /// <summary>
    /// Returns the stored list itself, not a copy, or null when no spec of that type exists.
    /// </summary>
    public List<AI2BuildingPlacementSpec> GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type type) {
        List<AI2BuildingPlacementSpec> buildingPlacementSpecs;
        if (this.buildingPlacementSpecDict.TryGetValue(type, out buildingPlacementSpecs)) {
            return buildingPlacementSpecs;
        }
        return null;
    }

    /// <summary>
    /// Removes the type's list once it is empty, so GetBuildingPlacementSpecs returns null rather
    /// than an empty list.
    /// </summary>
    public void RemoveBuildingPlacementSpec(AI2BuildingPlacementSpec spec) {
        this.buildingPlacementSpecs.Remove(spec);

        List<AI2BuildingPlacementSpec> buildingPlacementSpecs;
        if (this.buildingPlacementSpecDict.TryGetValue(spec.type, out buildingPlacementSpecs))
        {
            buildingPlacementSpecs.Remove(spec);
            if (buildingPlacementSpecs.Count == 0)
            {
                this.buildingPlacementSpecDict.Remove(spec.type);
            }
        }
        else
        {
            Debug.LogError("#AI ERROR# should always have an existing list for an existing building spec");
        }
    }

    /// <summary>
    /// Runs once per scheduled timestamp. The next timestamp is marked first, so postponed calls
    /// and calls with no job still keep the cycle going.
    /// </summary>
    public void ProcessJob() {

        Game.instance.MarkNextPlayerTimestamp(this.player, Game.instance.gameTick + JOB_PRIORITY_INTERVAL, (int)Player.Action.AI2_Process_Job);

        // Skips calls until the counter reaches the target. With a target of 5 (casual), five
        // calls only increment the counter and the sixth processes a job. With the default of 0,
        // every call processes a job.
        if (this.currentProcessPostponeCount != this.targetProcessPostponeCount) {
            this.currentProcessPostponeCount++;
            return;
        }
        this.currentProcessPostponeCount = 0;


        // find job to process
        AI2Job jobToProcess = null;
        // Every job advances its priority on every processed call, chosen or not. The highest
        // totalPriority wins, and ties go to the earliest job in the list because the test is
        // strict. Starting at -1 lets a job at 0 be chosen, while jobs below 0 are never chosen.
        int maxPriority = -1;
        foreach (AI2Job job in this.jobs) {
            job.OnAIAdvancePriority();
            if (job.totalPriority > maxPriority) {
                jobToProcess = job;
                maxPriority = job.totalPriority;
            }
        }
        if (jobToProcess == null) {
            return;
        }

        // log process
        AI2JobProcessLog processLog = this.placeholderLog;
        // Outside release builds, each run stores a snapshot of every job's priority, sorted
        // highest total first, next to the chosen job and the tick.
        if (ResourceSingleton<ProjectRomeSettings>.Instance.buildType != ProjectRomeSettings.BuildType.Release) {
            List<AI2JobProcessLogJobPriority> jobPriorities = new List<AI2JobProcessLogJobPriority>();
            foreach (AI2Job job in this.jobs) {
                jobPriorities.Add(new AI2JobProcessLogJobPriority() {
                    jobType = job.type,
                    totalPriority = job.totalPriority,
                    currentPriority = job.currentPriority, 
                });
            }
            
            jobPriorities.Sort((AI2JobProcessLogJobPriority w1, AI2JobProcessLogJobPriority w2) => { return w2.totalPriority.CompareTo(w1.totalPriority); });

            processLog = new AI2JobProcessLog() {
                jobType = jobToProcess.type,
                tick = Game.instance.gameTick,
                jobPriorities = jobPriorities,
            };

            this.processLogQueue.Enqueue(processLog);
            if (this.processLogQueue.Count > this.MAX_PROCESS_LOG_SIZE) {
                this.processLogQueue.Dequeue();
            }
        }

        // start process
        float processStartTime = Time.realtimeSinceStartup;
        processLog.shouldLog = isDevToolsOn;
        bool isProcessComplete = jobToProcess.Process(ref processLog);
        float processTime = Time.realtimeSinceStartup - processStartTime;

        // Process returns true when the job has finished a pass; the job then gets OnComplete and
        // is removed unless ShouldKeep says otherwise.
        if (isProcessComplete) {
            jobToProcess.OnComplete();

            if (!jobToProcess.ShouldKeep()) {
                this.RemoveJob(jobToProcess);
            }
        }
         
        processLog.cpuMilliseconds = Mathf.RoundToInt(processTime * 1000);
        this.onProcessLogAdded?.Invoke(processLog);

        // Flags are cleared before redrawing, so changes made during this run produce a single
        // redraw.
        if (this.hasReservationsChanged) {
            this.hasReservationsChanged = false;
            this.OnReservationsUpdated();
        }
        if (this.hasMilitaryExpansionTargetsChanged) {
            this.hasMilitaryExpansionTargetsChanged = false;
            this.OnMilitaryExpansionTargetsUpdated();
        }
    }

    /// <summary>
    /// Listeners are told the queue was emptied.
    /// </summary>
    public void ClearProcessLog() {
        this.processLogQueue.Clear();
        this.onProcessLogQueueCleared?.Invoke();
    }

    /// <summary>
    /// Fills resultAges in preference order, highest age first, with each age where the building
    /// can be placed. Lumberjack huts are only offered at a higher age when residences of that age
    /// outnumber those one age below, e.g. 2 level 3 against 3 level 2 residences leaves level 3
    /// out. Level 1 is added whenever it is placeable.
    /// </summary>
    private void GetPreferredBuildingAges(BuildingID buildingTypeId, ref List<Age> resultAges) {
        resultAges.Clear();
        if (this.player.CanPlaceBuildingAtAge(buildingTypeId, Age.LEVEL_3)) {
            if (buildingTypeId == BuildingID.Lumberjack_Hut) {
                if (this.player.ageBuildingCountDict[Age.LEVEL_3][BuildingID.Residence] > this.player.ageBuildingCountDict[Age.LEVEL_2][BuildingID.Residence]) {
                    resultAges.Add(Age.LEVEL_3);
                }
            } else {
                resultAges.Add(Age.LEVEL_3);
            }
            
        }
        if (this.player.CanPlaceBuildingAtAge(buildingTypeId, Age.LEVEL_2)) {
            if (buildingTypeId == BuildingID.Lumberjack_Hut) {
                if (this.player.ageBuildingCountDict[Age.LEVEL_2][BuildingID.Residence] > this.player.ageBuildingCountDict[Age.LEVEL_1][BuildingID.Residence]) {
                    resultAges.Add(Age.LEVEL_2);
                }
            } else {
                resultAges.Add(Age.LEVEL_2);
            }
            
        }
        if (this.player.CanPlaceBuildingAtAge(buildingTypeId, Age.LEVEL_1)) {
            resultAges.Add(Age.LEVEL_1);
        }
    }

    /// <summary>
    /// Returns the highest placeable age from the ordering above, or Age._NONE if none.
    /// </summary>
    public Age GetPreferredBuildingAge(BuildingID buildingTypeId) {
        this.GetPreferredBuildingAges(buildingTypeId, ref this.tempAges);
        if (this.tempAges.Count > 0) {
            return this.tempAges[0];
        }
        return Age._NONE;
    }

    /// <summary>
    /// Same search as the private overload, with the found rotation and flip stored in the scratch
    /// fields rather than returned.
    /// </summary>
    public bool CanBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, bool shouldCheckPath = true) {
        return this.CanBuildAt(buildingTypeId, age, flagLayer, shouldCheckPath, out this.resultTryBuildRotation, out this.resultTryBuildIsFlipped);

    }
    /// <summary>
    /// Checks one given rotation and flip only; unlike the private overload it skips the blocked
    /// locations, the owner check and the border check.
    /// </summary>
    public bool CanBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, FloorIntVector2 rotation, bool isFlipped, bool shouldCheckPath = true) {
        return Game.instance.IsValidBuildingPosition(
            this.player, 
            flagLayer, 
            buildingTypeId, 
            age, 
            rotation, 
            isFlipped, 
            0, 
            TerritoryOwnershipRequirementType.PlayerOwned, 
            shouldCheckPath, 
            ref ReusableData.tempValidityResult
            );
    }
    /// <summary>
    /// Rejects blocked coords for this type and tiles the player does not own, then tries each
    /// direction unflipped and then flipped, returning the first that passes the position check
    /// and, unless exempt, the border check. On failure the outputs stay at ZERO and false.
    /// </summary>
    private bool CanBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer entranceLayer, bool shouldCheckPath, out FloorIntVector2 resultRotation, out bool resultIsFlipped) {
        resultRotation = FloorIntVector2.ZERO;
        resultIsFlipped = false;

        HashSet<FloorIntVector2> blockedCoords;
        if (this.blockedBuildingTypeLocationsHashDict.TryGetValue(buildingTypeId, out blockedCoords)) {
            if (blockedCoords.Contains(entranceLayer.coord)) {
               
                return false;
            }
        }

        if (entranceLayer.parentTile.owner != this.player) {
            return false;
        }

        foreach (FloorIntVector2 rotation in FloorIntVector2.GetDirections()) {
            ReusableData.tempValidityResult.Reset();
            if (Game.instance.IsValidBuildingPosition(this.player, entranceLayer, buildingTypeId, age, rotation, false, 0, TerritoryOwnershipRequirementType.PlayerOwned, shouldCheckPath, ref ReusableData.tempValidityResult)) {
                bool IsBorderValid = true;
                if (!this.excludeBorderDistanceLimitCheckHash.Contains(buildingTypeId) && !Game.instance.IsValidBuildingPositionInRelationToBorder(this.player, entranceLayer, buildingTypeId, age, rotation, false)) {
                    IsBorderValid = false;
                }
                if (IsBorderValid) {
                    resultRotation = rotation;
                    resultIsFlipped = false;
                    
                    return true;
                }
                
            } else {
                // Each failed position check appends its reason to the two parallel lists; a
                // position that passes but fails the border check appends nothing. Only the
                // five-argument TryBuildBuildingClosestToLayer clears these lists.
                this.tempValidityResultTypes.Add(ReusableData.tempValidityResult.type);
                this.tempValidityResultEntityUIds.Add(ReusableData.tempValidityResult.entityUId);
            }
            ReusableData.tempValidityResult.Reset();
            if (Game.instance.IsValidBuildingPosition(this.player, entranceLayer, buildingTypeId, age, rotation, true, 0, TerritoryOwnershipRequirementType.PlayerOwned, shouldCheckPath, ref ReusableData.tempValidityResult)) {
                bool IsBorderValid = true;
                if (!this.excludeBorderDistanceLimitCheckHash.Contains(buildingTypeId) && !Game.instance.IsValidBuildingPositionInRelationToBorder(this.player, entranceLayer, buildingTypeId, age, rotation, true)) {
                    IsBorderValid = false;
                }
                if (IsBorderValid) {
                    resultRotation = rotation;
                    resultIsFlipped = true;
                    
                    return true;
                }
            } else {
                this.tempValidityResultTypes.Add(ReusableData.tempValidityResult.type);
                this.tempValidityResultEntityUIds.Add(ReusableData.tempValidityResult.entityUId);
            }
        }

        return false;
    }

    /// <summary>
    /// True while at most five buildings are under construction, e.g. 5 gives true and 6 gives
    /// false.
    /// </summary>
    private bool ShouldBuild() {
        return this.player.buildingsUnderConstructionCount <= 5;
    }

    /// <summary>
    /// These overloads pick the highest preferred age and fail straight away when the building is
    /// placeable at no age.
    /// </summary>
    public bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, FloorIntVector2 targetCoord, int maxDistance) {
        this.GetPreferredBuildingAges(buildingTypeId, ref this.tempAges);
        if (this.tempAges.Count == 0) {
            return false;
        }
        return this.TryBuildBuildingClosestToLayer(buildingTypeId, this.tempAges[0], targetCoord, maxDistance);
    }

    public bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, FloorTileLayer targetLayer, int maxDistance) {
        this.GetPreferredBuildingAges(buildingTypeId, ref this.tempAges);
        if (this.tempAges.Count == 0) {
            return false;
        }
        return this.TryBuildBuildingClosestToLayer(buildingTypeId, this.tempAges[0], targetLayer, maxDistance);
    }

    public bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, Age age, FloorIntVector2 targetCoord, int maxDistance) {
        FloorTileLayer floorTileLayer = Game.instance.floorData.GetLandLayer(targetCoord);
        if (floorTileLayer == null) {
            return false;
        }
        return this.TryBuildBuildingClosestToLayer(buildingTypeId, age, floorTileLayer, maxDistance, ref this.tempLayer);
    }

    public bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, Age age, FloorTileLayer targetLayer, int maxDistance) {
        return this.TryBuildBuildingClosestToLayer(buildingTypeId, age, targetLayer, maxDistance, ref this.tempLayer);
    }
    /// <summary>
    /// Clears the failure lists, then lets the pathfinder search out to maxDistance from the
    /// target.
    /// </summary>
    public bool TryBuildBuildingClosestToLayer(BuildingID buildingTypeId, Age age, FloorTileLayer targetLayer, int maxDistance, ref FloorTileLayer resultantFlagLayer) {
        this.tempValidityResultTypes.Clear();
        this.tempValidityResultEntityUIds.Clear();
        
        if (FloorTileLayerPathfinder.TryBuildClosestTo(this, buildingTypeId, age, targetLayer, maxDistance, ref resultantFlagLayer, this.tempValidityResultTypes, this.tempValidityResultEntityUIds)) {
            return true;
        }

        // Fallback for surface mines only: checks square rings of radius 0 to maxDistance - 1
        // around the target, i.e. cells where x or y equals plus or minus the radius, e.g. radius
        // 1 gives the 8 tiles around the target. Only owned tiles are tried, and
        // resultantFlagLayer is overwritten with each one, so after a failure it holds the last
        // candidate.
        if (buildingTypeId == BuildingID.Surface_Mine) {
            // This is mainly used for surface mines to potentially cover a wider range on the ground if there is no immediate access to natural resources from the flag layer
            for (int i = 0; i < maxDistance; i++) {
                for (int x = -i; x <= i; x++) {
                    for (int y = -i; y <= i; y++) {
                        if (x == -i || x == i || y == -i || y == i) {
                            FloorTile checkTile = Game.instance.floorData.GetFloorTile(targetLayer.coord + new FloorIntVector2(x, y));
                            if (checkTile != null) {
                                if(checkTile.owner == this.player) {
                                    resultantFlagLayer = checkTile.GetLandLayer();
                                    if (TryBuildAt(buildingTypeId, age, resultantFlagLayer)) {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    private bool TryBuildAt(BuildingID buildingTypeId, FloorIntVector2 flagCoord) {
        return TryBuildAt(buildingTypeId, flagCoord, FloorIntVector2.ZERO, false);
    }
    /// <summary>
    /// When no age is available, the shared validity result is set to Not_Available_In_Any_Age so
    /// callers can read why nothing was built.
    /// </summary>
    private bool TryBuildAt(BuildingID buildingTypeId, FloorIntVector2 flagCoord, FloorIntVector2 fixedBuildRotation, bool fixedIsFlipped) {
        this.GetPreferredBuildingAges(buildingTypeId, ref this.tempAges);
        if (this.tempAges.Count == 0) {
            ReusableData.tempValidityResult.Reset();
            ReusableData.tempValidityResult.type = ValidityResultType.Not_Available_In_Any_Age;
            return false;
        }
        return TryBuildAt(buildingTypeId, this.tempAges[0], flagCoord, fixedBuildRotation, fixedIsFlipped);
    }
    private bool TryBuildAt(BuildingID buildingTypeId, Age age, FloorIntVector2 flagCoord, FloorIntVector2 fixedBuildRotation, bool fixedIsFlipped) {
        return this.TryBuildAt(buildingTypeId, age, Game.instance.floorData.GetLandLayer(flagCoord), fixedBuildRotation, fixedIsFlipped);
    }

    public bool TryBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer) {
        return this.TryBuildAt(buildingTypeId, age, flagLayer, FloorIntVector2.ZERO, false);
    }
    public bool TryBuildAt(BuildingID buildingTypeId, Age age, AI2BuildingPlacementSpec buildingPlacementSpec) {
        return this.TryBuildAt(buildingTypeId, age, buildingPlacementSpec.entranceCoord, buildingPlacementSpec.rotation, buildingPlacementSpec.isFlipped);
    }
    /// <summary>
    /// Builds at the flag layer and returns whether a command was recorded. A flag that already
    /// serves two buildings is refused. A ZERO rotation means any rotation may be chosen through
    /// the full CanBuildAt search; any other value is checked as given, with only the position
    /// check.
    /// </summary>
    public bool TryBuildAt(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, FloorIntVector2 fixedBuildRotation, bool fixedIsFlipped) {
        if (flagLayer == null) {
            return false;
        }
        if (flagLayer.flag != null && flagLayer.flag.ownerBuildings.Count == 2) {
            return false;
        }

        if (fixedBuildRotation == FloorIntVector2.ZERO) {
            if (this.CanBuildAt(buildingTypeId, age, flagLayer, true, out this.resultTryBuildRotation, out this.resultTryBuildIsFlipped)) {
                this.DoPlaceBuilding(buildingTypeId, age, flagLayer, this.resultTryBuildRotation, this.resultTryBuildIsFlipped);
                return true;
            }

        } else {
            if (Game.instance.IsValidBuildingPosition(this.player, flagLayer, buildingTypeId, age, fixedBuildRotation, fixedIsFlipped, 0, TerritoryOwnershipRequirementType.PlayerOwned, true, ref ReusableData.tempValidityResult)) {
                this.DoPlaceBuilding(buildingTypeId, age, flagLayer, fixedBuildRotation, fixedIsFlipped);
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Records a create command for a building under construction. In networked mode only the
    /// command is kept in lastCmd; in local mode the building is read straight from the command,
    /// and when it has no flag a road to the nearest route is started from the flag layer.
    /// </summary>
    private void DoPlaceBuilding(BuildingID buildingTypeId, Age age, FloorTileLayer flagLayer, FloorIntVector2 rotation, bool isFlipped) {
        var cmd = new CreateBuildingUserCommand(buildingTypeId, age, rotation.ToRotationInt(), isFlipped, 0, flagLayer, TerritoryOwnershipRequirementType.PlayerOwned, Building.State.UNDER_CONSTRUCTION);

        Game.instance.RecordUserCommand(cmd, this.player);
        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED) {
            this.lastCmd = cmd;
        } else if (Game.instance.networkMode == Game.NetworkMode.LOCAL || Game.instance.networkMode == Game.NetworkMode.NETWORKED) {
            if (cmd.createdBuilding != null) {
                this.lastCreatedBuilding = cmd.createdBuilding;
                if (cmd.createdBuilding.flag == null) {
                    this.BuildPathToNearestLandRoute(this.lastCreatedBuilding, flagLayer);
                }
            } else {
                this.Log("BUILD", "cmd failed to create building");
            }
        }
    }

    /// <summary>
    /// Hands the building to the flag connectivity job so its connection is checked first; the
    /// command uid is not used here.
    /// </summary>
    public void RegisterCreatedBuilding(int commandUId, Building building) {
        this.GetJob<AI2CheckFlagConnectivityJob>(AI2Job.Type.CheckFlagConnectivity).AddPriorityBuilding(building);
    }

    private void CheckCreatedBuildings() {
    }

    /// <summary>
    /// Caps residences first: under 2 watchtowers the cap is 4; otherwise, without
    /// CONSTRUCTION_MEDIEVAL, 8 or more residences with no available fish also stop building. Then
    /// it tries, in order, next to existing residences, near sheep farms, near fishing huts and at
    /// random owned tiles, returning at the first success.
    /// </summary>
    public bool TryBuildResidence(Age age, ref FloorTileLayer resultantFlagLayer, ref AI2JobProcessLog processLog) {
        //residence
        //limit residences if no food
        if (this.player.buildingCountDict[BuildingID.Watchtower] < 2) {
            if (this.player.buildingCountDict[BuildingID.Residence] >= 4) {
                return false;
            }
        } else if (!this.player.HasResearchedTech(TechID.CONSTRUCTION_MEDIEVAL) && this.player.buildingCountDict[BuildingID.Residence] >= 8 && this.player.availableFish.Count == 0) {
            return false;
        }

        // create near existing residence
        int i = this.player.residences.Count;
        List<FloorIntVector2> tempCoordList = ReusableData.GetFloorIntVector2List();
        // Residences are tried newest first. The base point is one tile ahead of the residence's
        // main base along its rotation, and the candidates are two tiles away from it along the
        // directions rotated by 1, -1, 2 and 3.
        while (i-- > 0) {
            Building building = this.player.residences[i];
            tempCoordList.Clear();
            FloorIntVector2 mainCoord = building.occupierData.mainBaseLayer.coord + building.occupierData.rotation;
            tempCoordList.Add(mainCoord + FloorIntVector2.Rotate(building.occupierData.rotation, 1) * 2);
            tempCoordList.Add(mainCoord + FloorIntVector2.Rotate(building.occupierData.rotation, -1) * 2);
            tempCoordList.Add(mainCoord + FloorIntVector2.Rotate(building.occupierData.rotation, 2) * 2);
            tempCoordList.Add(mainCoord + FloorIntVector2.Rotate(building.occupierData.rotation, 3) * 2);
            int j = tempCoordList.Count;
            while (j-- > 0) {
                this.tempLayer = Game.instance.floorData.GetLandLayer(tempCoordList[j]);
                if (tempLayer != null && this.TryBuildAt(BuildingID.Residence, age, this.tempLayer)) {
                    resultantFlagLayer = this.tempLayer;
                    // The pooled list is released on each exit path, both here and after the loop.
                    ReusableData.Release(tempCoordList);
                    return true;
                }
            }
        }
        ReusableData.Release(tempCoordList);

        int k;

        // create near sheep farms
        List<Building> farms = this.player.buildingsDict[BuildingID.Sheep_Farm];
        k = farms.Count;
        while (k-- > 0) {
            // Any residence within 8 of a farm or hut qualifies; the result layer comes from the
            // scratch field the search fills.
            if (this.TryBuildBuildingClosestToLayer(BuildingID.Residence, age, farms[k].occupierData.mainBaseLayer, 8, ref this.tempLayer)) {
                resultantFlagLayer = this.tempLayer;
                return true;
            }
        }

        // create near fishing huts
        List<Building> fishingHuts = this.player.buildingsDict[BuildingID.Fishing_Hut];
        k = fishingHuts.Count;
        while (k-- > 0) {
            if (this.TryBuildBuildingClosestToLayer(BuildingID.Residence, age, fishingHuts[k].occupierData.mainBaseLayer, 8, ref this.tempLayer)) {
                resultantFlagLayer = this.tempLayer;
                return true;
            }
        }

        //create random
        int tryCount = 30;
        while (tryCount-- > 0) {
            int randIndex = this.player.GetRandomRange(0, this.player.ccOwnedTileCoords.Count, tryCount);

            this.tempLayer = Game.instance.floorData.GetLandLayer(this.player.ccOwnedTileCoords[randIndex]);
            if (this.TryBuildAt(BuildingID.Residence, age, this.tempLayer)) {
                resultantFlagLayer = this.tempLayer;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uids increase by one per call and every entry is kept in coordReservationEntryDict, whether
    /// or not it is ever reserved, so it can be looked up by uid later.
    /// </summary>
    public AI2CoordReservationEntry GetCoordReservationEntry() {
        AI2CoordReservationEntry coordReservationEntry = new AI2CoordReservationEntry();
        coordReservationEntry.uid = this.currentCoordReservationEntryUId;

        this.coordReservationEntryDict[coordReservationEntry.uid] = coordReservationEntry;

        this.currentCoordReservationEntryUId++;

        return coordReservationEntry;
    }
    /// <summary>
    /// Returns null for an unknown uid.
    /// </summary>
    public AI2CoordReservationEntry GetCoordReservationEntryByUId(int uid) {
        AI2CoordReservationEntry coordReservationEntry = null;
        this.coordReservationEntryDict.TryGetValue(uid, out coordReservationEntry);
        return coordReservationEntry;
    }

    /// <summary>
    /// Creates the coord's reservation on first use; later entries for the same coord are added to
    /// it.
    /// </summary>
    public void ReserveCoord(FloorIntVector2 coord, AI2CoordReservationEntry reservationEntry) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            reservation = new AI2CoordReservation();
            reservation.OnCreation(coord);
            this.reservedCoordDict[coord] = reservation;
        }
        reservation.AddEntry(reservationEntry);
        this.hasReservationsChanged = true;
    }
    /// <summary>
    /// Removes every entry with the same uid as the given one and drops the coord once nothing is
    /// left. The overlays are marked dirty even when the coord was not reserved.
    /// </summary>
    public void UnreserveCoord(FloorIntVector2 coord, AI2CoordReservationEntry reservationEntry) {
        AI2CoordReservation reservation;
        if (this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            int i = reservation.entries.Count;
            while (i-- > 0) {
                if (reservation.entries[i].uid == reservationEntry.uid) {
                    reservation.entries.RemoveAt(i);
                    this.hasReservationsChanged = true;
                }
            }
            if (reservation.entries.Count == 0) {
                this.reservedCoordDict.Remove(coord);
            }
        }
        this.hasReservationsChanged = true;
    }
    /// <summary>
    /// Matches entries by entity rather than uid, and only marks the overlays dirty when something
    /// was removed.
    /// </summary>
    public void UnreserveCoord(FloorIntVector2 coord, Entity entity) {
        AI2CoordReservation reservation;
        if (this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            int i = reservation.entries.Count;
            while (i-- > 0) {
                if (reservation.entries[i].entity == entity) {
                    reservation.entries.RemoveAt(i);
                    this.hasReservationsChanged = true;
                }
            }
            if (reservation.entries.Count == 0) {
                this.reservedCoordDict.Remove(coord);
            }
        }
    }

    /// <summary>
    /// Rebuilds the reservation overlays from scratch for this player, only while visual debug is
    /// on.
    /// </summary>
    private void OnReservationsUpdated() {
        if (!this.isVisualDebug) {
            return;
        }
        GameUI.instance.ClearInWorldAICoordReservationOverlays(this.player);
        foreach (KeyValuePair<FloorIntVector2, AI2CoordReservation> entry in this.reservedCoordDict) {
            GameUI.instance.CreateInWorldAICoordReservationOverlayUI(this.player, entry.Value);
        }
    }

    /// <summary>
    /// An unreserved coord never blocks. A reserved coord blocks unless one of its entries is for
    /// the queried building type, e.g. a coord reserved for Wheat_Farm returns false for Wheat_Farm
    /// and true for Residence. The default None only matches entries whose type is also None.
    /// </summary>
    public bool IsCoordReservationBlocking(FloorIntVector2 coord, BuildingID buildingTypeId = BuildingID.None) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }

        foreach (AI2CoordReservationEntry entry in reservation.entries) {
            if (entry.GetBuildingTypeId() == buildingTypeId) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True only if one of the coord's entries has this entity, compared with ==.
    /// </summary>
    public bool IsCoordReservedByEntity(FloorIntVector2 coord, Entity entity) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }

        foreach (AI2CoordReservationEntry entry in reservation.entries) {
            if (entry.entity == entity) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the reservation's own road flag instead of looking at its entries.
    /// </summary>
    public bool IsCoordReservationBlockingRoadPath(FloorIntVector2 coord) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }
        return reservation.isRoadPathBlocked;
    }

    /// <summary>
    /// Sheep fields, like cow fields and tree planting below, are blocked by any reservation at
    /// all.
    /// </summary>
    public bool IsCoordReservationBlockingSheepField(FloorIntVector2 coord) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }
        return true;
    }

    public bool IsCoordReservationBlockingCowField(FloorIntVector2 coord) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Orchard and wheat fields, below, are only blocked by entries other than tree planting, so a
    /// coord reserved just for planting trees stays usable.
    /// </summary>
    public bool IsCoordReservationBlockingOrchardField(FloorIntVector2 coord) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }

        foreach (AI2CoordReservationEntry entry in reservation.entries) {
            if (entry.type != AI2CoordReservationEntry.Type.Tree_Planting) {
                return true;
            }
        }

        return false;
    }

    public bool IsCoordReservationBlockingWheatField(FloorIntVector2 coord) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }

        foreach (AI2CoordReservationEntry entry in reservation.entries) {
            if (entry.type != AI2CoordReservationEntry.Type.Tree_Planting) {
                return true;
            }
        }

        return false;
    }

    public bool IsCoordReservationBlockingTreePlanting(FloorIntVector2 coord) {
        AI2CoordReservation reservation;
        if (!this.reservedCoordDict.TryGetValue(coord, out reservation)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both add and remove mark the expansion overlays dirty for the next ProcessJob.
    /// </summary>
    public void AddMilitaryExpansionTarget(AI2MilitaryExpansionTarget militaryExpansionTarget) {
        this.militaryExpansionTargets.Add(militaryExpansionTarget);
        this.hasMilitaryExpansionTargetsChanged = true;
    }
    public void RemoveMilitaryExpansionTarget(AI2MilitaryExpansionTarget militaryExpansionTarget) {
        this.militaryExpansionTargets.Remove(militaryExpansionTarget);
        this.hasMilitaryExpansionTargetsChanged = true;
    }

    /// <summary>
    /// Rebuilds the expansion target overlays from scratch for this player, only while visual debug
    /// is on.
    /// </summary>
    private void OnMilitaryExpansionTargetsUpdated() {
        if (!this.isVisualDebug) {
            return;
        }
        GameUI.instance.ClearInWorldAICoordMilitaryExpansionTargetOverlays(this.player);
        foreach (AI2MilitaryExpansionTarget militaryExpansionTarget in this.militaryExpansionTargets) {
            GameUI.instance.CreateInWorldAICoordMilitaryExpansionTargetOverlayUI(this.player, militaryExpansionTarget);
        }
    }

    /// <summary>
    /// Targets closer than 30 to the enemy watchtower's core tile are forced to recheck, e.g. at
    /// 29.5 but not at 30. If any was hit, the military job's current priority is raised to High.
    /// </summary>
    public void OnEnemyWatchtowerPlace(Building building) {
        FloorIntVector2 watchtowerCoord = building.militaryData.coreLayer.coord;
        bool hasChanged = false;
        foreach (AI2MilitaryExpansionTarget militaryExpansionTarget in this.militaryExpansionTargets) {
            if (FloorIntVector2.Distance(watchtowerCoord, militaryExpansionTarget.coord) < 30f) {
                militaryExpansionTarget.ForceRecheck();
                hasChanged = true;
            }
        }
        if (hasChanged) {
            this.GetJob<AI2CheckMilitaryJob>(AI2Job.Type.CheckMilitary).SetCurrentPriority(AI2Job.PriorityType.High);
        }
    }

    public bool BuildPathToNearestLandRoute(Entity entity, FloorTileLayer entranceLayer) {
        return this.BuildPathToNearestLandRoute(entity, entranceLayer, ref this.foundFlag);
    }
    /// <summary>
    /// On success the found route is recorded as a path command and the retry count is dropped.
    /// Each failure counts up: the first sets 1, the tenth reaches 10, and the eleventh gives up. A
    /// building that is not of type None, and is not a completed watchtower, is then destroyed and
    /// its location blocked.
    /// </summary>
    public bool BuildPathToNearestLandRoute(Entity entity, FloorTileLayer entranceLayer, ref Flag resultFlag) {
        FloorTileLayerPathfinder.CalculateNearestAvailableRoad(this.shortestRouteToExistingRoad, this.player, this, entranceLayer, 40, 8, ReusableData.tempLayerHash, ref resultFlag);
        if (this.shortestRouteToExistingRoad.Count > 0) {
            Game.instance.RecordUserCommand(new CreatePathUserCommand(this.player.GetCurrentPathTypeId(), this.shortestRouteToExistingRoad), this.player);

            this.entityRetryCountDict.Remove(entity.uid);
            return true;
        }

        int previousRetryCount = 0;
        if (this.entityRetryCountDict.TryGetValue(entity.uid, out previousRetryCount)) {
            if (previousRetryCount >= 10) { //@Assumption, the entity will probably not be reachable if we have tried far too many times
                this.entityRetryCountDict.Remove(entity.uid);

                if (entity.type == EntityInfo.Type.BUILDING) {

                    Building building = entity as Building;

                    if ((building.typeId != BuildingID.Watchtower || building.IsUnderConstruction()) && building.typeId != BuildingID.None)
                    {
                        this.DestroyAndBlockLocationForBuilding(building);
                    }
                }
            } else {
                this.entityRetryCountDict[entity.uid] = previousRetryCount + 1;
            }
        } else {
            this.entityRetryCountDict[entity.uid] = previousRetryCount + 1;
        }
        return false;
    }

    /// <summary>
    /// Blocks the building's main entrance coord for its type, so CanBuildAt will not pick it
    /// again, then records the destroy command. The set is written back to the dictionary, which
    /// also stores a newly created set.
    /// </summary>
    private void DestroyAndBlockLocationForBuilding(Building building) {
        this.entityRetryCountDict.Remove(building.uid);
        HashSet<FloorIntVector2> blockedLocations;
        if (this.blockedBuildingTypeLocationsHashDict.TryGetValue(building.typeId, out blockedLocations)) {
            blockedLocations.Add(building.occupierData.GetMainEntranceLayer().coord);
        } else {
            HashSet<FloorIntVector2> newBlockedLocations = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
            newBlockedLocations.Add(building.occupierData.GetMainEntranceLayer().coord);
            blockedLocations = newBlockedLocations;
        }
        this.blockedBuildingTypeLocationsHashDict[building.typeId] = blockedLocations;

        Game.instance.RecordUserCommand(new DestroyBuildingUserCommand(building), this.player);
    }

    /// <summary>
    /// Recorded stone production makes planks active.
    /// </summary>
    public void OnItemProductionRecorded(ItemID itemTypeId) {
        if (itemTypeId == ItemID.STONE) {
            this.AddActiveItem(ItemID.PLANKS);
        }
    }

    /// <summary>
    /// Banned items are ignored. HashSet.Add returns false for an item already added, so each item
    /// gets one weighting entry of 10 with a total of 1000. The linked items and categories below
    /// are added on every call, and the recursion stops because IRON, PAPER, LEATHER and HIDE link
    /// to nothing further.
    /// </summary>
    public void AddActiveItem(ItemID itemTypeId) {
        if (this.bannedActiveItemTypeIds.Contains(itemTypeId)) {
            return;
        }
        if (this.addedConsumptionBalanceCheckItemTypeIds.Add(itemTypeId)) {
            this.Log("ACT_ITEM", itemTypeId + " added");
            this.activeItemBalanceCheckWeightings.Add(new AI2ResourceBalanceCheckWeighting() { itemTypeId = itemTypeId, weighting = 10, totalWeighting = 1000 });
        }

        if (itemTypeId == ItemID.ENERGY_L1) {
            this.AddActiveItemCategory(Item.Category.FOOD_SIMPLE);
        } else if (itemTypeId == ItemID.ENERGY_L2) {
            this.AddActiveItemCategory(Item.Category.ALCOHOL);
        } else if (itemTypeId == ItemID.ENERGY_L3) {
            this.AddActiveItemCategory(Item.Category.FOOD_LUXURY);
        } else if (itemTypeId == ItemID.TOOLS) {
            this.AddActiveItem(ItemID.IRON);
        } else if (itemTypeId == ItemID.BOOKS) {
            this.AddActiveItem(ItemID.PAPER);
            this.AddActiveItem(ItemID.LEATHER);
            this.AddActiveItem(ItemID.HIDE);
        }
    }
    /// <summary>
    /// Categories are added once, with a weighting of 10 and no total.
    /// </summary>
    public void AddActiveItemCategory(Item.Category itemCategory) {
        if (this.addedConsumptionBalanceCheckItemCategories.Add(itemCategory)) {
            this.activeItemBalanceCheckWeightings.Add(new AI2ResourceBalanceCheckWeighting() { itemCategory = itemCategory, weighting = 10 });
        }
    }


    /// <summary>
    /// Prints only while dev tools are on, tagged with the category, the player's game id and the
    /// current tick.
    /// </summary>
    private void Log(string category, string msg) {
        if (ResourceSingleton<DevTools>.Instance.isOn) {
            Debug.Log(("#AI {0}# [{1} {2}]: {3}").FormatString(category, this.player.gameId, Game.instance.gameTick, msg));
        }
    }

    private void RecordSerialiseTimestamp(string label, ref int prevOffset, int newOffset) {
        prevOffset = newOffset;
    }
    /// <summary>
    /// The write order here must match the read order in Deserialise. The lookup dictionaries and
    /// the reservation uid counter are not written; OnPostDeserialise rebuilds them.
    /// </summary>
    public int Serialise(byte[] buffer, int offset) {
        int prevOffset = offset;
        offset = DataEncoder.Encode(this.scenarioDifficulty, buffer, offset);
        offset = DataEncoder.EncodeExtList<AI2Job>(this.jobs, buffer, offset);
        this.RecordSerialiseTimestamp("jobs", ref prevOffset, offset);
        offset = DataEncoder.EncodeExtList<AI2BuildingPlacementSpec>(this.buildingPlacementSpecs, buffer, offset);
        this.RecordSerialiseTimestamp("buildingPlacementSpecs", ref prevOffset, offset);
        offset = DataEncoder.Encode(this.blockedBuildingTypeLocationsHashDict, buffer, offset);
        offset = DataEncoder.Encode(this.excludeBorderDistanceLimitCheckHash, buffer, offset);
        this.RecordSerialiseTimestamp("blocked", ref prevOffset, offset);
        offset = DataEncoder.EncodeIntIntDict(this.entityRetryCountDict, buffer, offset);
        this.RecordSerialiseTimestamp("entityRetryCountDict", ref prevOffset, offset);
        offset = DataEncoder.Encode(this.reservedCoordDict, buffer, offset);
        this.RecordSerialiseTimestamp("reservedCoordDict", ref prevOffset, offset);
        offset = DataEncoder.EncodeList<AI2MilitaryExpansionTarget>(this.militaryExpansionTargets, buffer, offset);
        this.RecordSerialiseTimestamp("militaryExpansionTargets", ref prevOffset, offset);
        offset = DataEncoder.EncodeList<AITargetFloorTileLayer>(this.targetLumberjackFloorTileLayers, buffer, offset);
        this.RecordSerialiseTimestamp("targetLumberjackFloorTileLayers", ref prevOffset, offset);
        offset = DataEncoder.Encode(this.targetProcessPostponeCount, buffer, offset);
        offset = DataEncoder.Encode(this.currentProcessPostponeCount, buffer, offset);
        offset = DataEncoder.EncodeList<AI2ResourceBalanceCheckWeighting>(this.activeItemBalanceCheckWeightings, buffer, offset);
        offset = DataEncoder.Encode(this.addedConsumptionBalanceCheckItemTypeIds, buffer, offset);
        offset = DataEncoder.Encode(this.addedConsumptionBalanceCheckItemCategories, buffer, offset);
        this.RecordSerialiseTimestamp("addedConsumptionBalanceCheckItemCategories", ref prevOffset, offset);
        offset = DataEncoder.Encode(this.coordReservationEntryDict, buffer, offset);
        this.RecordSerialiseTimestamp("coordReservationEntryDict", ref prevOffset, offset);

        offset = DataEncoder.Encode(this.processLogQueue, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Reads the fields in the same order Serialise writes them, replacing every stored collection;
    /// OnPostDeserialise must follow before this data is used.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.scenarioDifficulty, buffer, offset);
        offset = DataEncoder.DecodeExtList<AI2Job>(out this.jobs, buffer, offset);
        offset = DataEncoder.DecodeExtList<AI2BuildingPlacementSpec>(out this.buildingPlacementSpecs, buffer, offset);
        offset = DataEncoder.Decode(out this.blockedBuildingTypeLocationsHashDict, buffer, offset);
        offset = DataEncoder.Decode(out this.excludeBorderDistanceLimitCheckHash, buffer, offset);
        offset = DataEncoder.DecodeIntIntDict(out this.entityRetryCountDict, buffer, offset);
        offset = DataEncoder.Decode(out this.reservedCoordDict, buffer, offset);
        offset = DataEncoder.DecodeList<AI2MilitaryExpansionTarget>(out this.militaryExpansionTargets, buffer, offset);
        offset = DataEncoder.DecodeList<AITargetFloorTileLayer>(out this.targetLumberjackFloorTileLayers, buffer, offset);
        offset = DataEncoder.Decode(out this.targetProcessPostponeCount, buffer, offset);
        offset = DataEncoder.Decode(out this.currentProcessPostponeCount, buffer, offset);
        offset = DataEncoder.DecodeList<AI2ResourceBalanceCheckWeighting>(out this.activeItemBalanceCheckWeightings, buffer, offset);
        offset = DataEncoder.Decode(out this.addedConsumptionBalanceCheckItemTypeIds, buffer, offset);
        offset = DataEncoder.Decode(out this.addedConsumptionBalanceCheckItemCategories, buffer, offset);
        offset = DataEncoder.Decode(out this.coordReservationEntryDict, buffer, offset);

        // ai frozen fix
        if ((Game.instance.currentBundleVersion >= 1241 && Game.instance.currentBundleVersion < 1300) || Game.instance.currentBundleVersion >= 1337) {
            offset = DataEncoder.Decode(out this.processLogQueue, buffer, offset);
        }
            return offset;
    }
   
}
