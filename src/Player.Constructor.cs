/*
 * Sets up and tears down the Player object. The default constructor gives almost every collection
 * field a fresh, empty instance and sets scalar fields to starting values, so later code can add
 * entries without checking for null first. Many of these collections are keyed by game ID types
 * and take a matching comparer, and the nested dictionaries only get their outer layer here. The
 * constructor and the finalizer each bump a counter and log the instance hash, so each creation
 * can be matched to its finalization in the log. UnInit nulls out a subset of those fields and two
 * linked objects, and any member access through those fields afterwards throws
 * NullReferenceException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// PlayerData. Details about this player, how many buildings it owns, thats it!

public partial class Player : ISerialisable
{
    // Default constructor
    public Player()
    {
        // Both strings start empty rather than null, so string operations on them work before a
        // real value is assigned.
        uid2 = "";

        name = "";

        ppVanquisherPlayerId = 255;

        nextEnergyTimestamp = -1;
        // 1.0f leaves any value it multiplies unchanged, so a new player starts with no change to
        // energy amounts.
        energyMultiplier = 1.0f;

        // Dictionaries and sets keyed by ID types are given the matching comparer, so key equality
        // and hashing follow that comparer rather than the key type's default Equals and
        // GetHashCode; some calls pass a new comparer and others pass the shared instance.
        globalBuildingProductionSettings = new Dictionary<BuildingID, EntityEnergyConsumptionData.ConsumptionRate>(new BuildingIDComparer());

        // The priority map and the ordered list are separate collections and both start empty, so
        // a new player has no construction priorities in either form.
        buildingConstructionPriorityDict = new Dictionary<BuildingID, int>(new BuildingIDComparer());
        orderedBuildingConstructionPriorities = new List<BuildingID>();

        zzz_energyPriorityBuildingsTypes = new List<BuildingID>();

        zzz_lockedEnergyPriorityBuildingsHash = new HashSet<BuildingID>(new BuildingIDComparer());

        itemTransportPriorities = new Dictionary<ItemID, int>(new ItemIDComparer());
        orderedItemTransportPriorities = new List<ItemID>();

        // Item id
        // Source type
        // Priority
        itemConsumptionSourceTypePrioritiesDict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, int>>(new ItemIDComparer());
        // Only the outer dictionary exists after construction; for each new item or category key,
        // the inner SourceType dictionary has to be created before a priority can be stored under
        // it.
        itemCategoryConsumptionSourceTypePrioritiesDict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, int>>(new ItemCategoryComparer());

        orderedItemConsumptionSourceTypePrioritiesDict = new Dictionary<ItemID, List<ItemDemandBase.SourceType>>(new ItemIDComparer());
        orderedItemCategoryConsumptionSourceTypePrioritiesDict = new Dictionary<Item.Category, List<ItemDemandBase.SourceType>>(new ItemCategoryComparer());

        // Item id
        // Source type
        // Building type id
        // Priority
        itemConsumptionSourceTypeBuildingTypePrioritiesDict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>>(new ItemIDComparer());
        // This holds the same nesting as the priority dictionary above, but each innermost level
        // is a List<int> of building type ids instead of an id-to-priority map; the inner levels
        // use default comparers.
        orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, List<int>>>(new ItemIDComparer());

        itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>>(new ItemCategoryComparer());
        orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, List<int>>>(new ItemCategoryComparer());

        // Unlike buildingsDict, which maps a type to a list, this maps each BuildingID to one
        // Building, so adding a second building of the same type replaces the first entry.
        prioritisedBuildingDict = new Dictionary<BuildingID, Building>(BuildingIDComparer.instance);

        itemHasProducedDict = new Dictionary<ItemID, bool>(new ItemIDComparer());
        itemCategoryHasProducedDict = new Dictionary<Item.Category, bool>(new ItemCategoryComparer());

        buildingProductionDatas = new List<BuildingProductionData>();
        itemProductionDatas = new Dictionary<ItemID, List<BuildingProductionData>>(new ItemIDComparer());
        itemCategoryProductionDatas = new Dictionary<Item.Category, List<BuildingProductionData>>(new ItemCategoryComparer());

        // This is four levels deep (item, source type, int key, list of stats), and only the
        // outermost level exists here, so a lookup of any deeper level on a new player finds
        // nothing.
        itemConsumptionStatsDict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>>(ItemIDComparer.instance);
        itemCategoryConsumptionStatsDict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>>(ItemCategoryComparer.instance);

        globalResidenceBalance = 5;

        landRoutes = new List<LandRoute>();

        boats = new List<Boat>();
        trains = new List<Train>();

        bridges = new List<Bridge>();

        flags = new List<Flag>();

        buildings = new List<Building>();
        // The flat buildings list and the per-type dictionaries all start empty; the construction
        // and upgrade dictionaries keep their own per-type lists, separate from buildingsDict.
        buildingsDict = new Dictionary<BuildingID, List<Building>>(new BuildingIDComparer());
        buildingsConstructionDict = new Dictionary<BuildingID, List<Building>>(new BuildingIDComparer());
        buildingsUpgradeDict = new Dictionary<BuildingID, List<Building>>(new BuildingIDComparer());
        buildingCountDict = new Dictionary<BuildingID, int>(new BuildingIDComparer());

        // This is grouped first by Age and then by BuildingID, and only the Age level exists at
        // construction.
        ageBuildingsDict = new Dictionary<Age, Dictionary<BuildingID, List<Building>>>(new AgeComparer());
        ageBuildingCountDict = new Dictionary<Age, Dictionary<BuildingID, int>>(new AgeComparer());

        residences = new List<Building>();

        ports = new List<Building>();
        trainStations = new List<Building>();

        militaryBuildingDatas = new List<BuildingMilitaryData>();
        militaryBuildings = new List<Building>();

        religousProximityPointsDatas = new List<BuildingProximityBoostData>();

        buildingCountLimitDict = new Dictionary<BuildingID, int>(BuildingIDComparer.instance);


        tracks = new List<Track>();

        units = new List<Unit>();

        carrierUnits = new List<Unit>();

        unitDemands = new List<UnitDemand>();



        items = new List<Item>();
        itemFirstProducedTickDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);
        itemTotalProducedDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);
        itemQuantityDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);
        itemCategoryQuantityDict = new Dictionary<Item.Category, int>(ItemCategoryComparer.instance);
        itemQuantityChangeDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);

        // The day, week and month history dictionaries hold a Queue<int> per key, and no queue
        // exists for any item or category until one is added under that key.
        itemQuantityDayHistoryDict = new Dictionary<ItemID, Queue<int>>(ItemIDComparer.instance);
        itemCategoryQuantityDayHistoryDict = new Dictionary<Item.Category, Queue<int>>(ItemCategoryComparer.instance);
        itemQuantityWeekHistoryDict = new Dictionary<ItemID, Queue<int>>(ItemIDComparer.instance);
        itemCategoryQuantityWeekHistoryDict = new Dictionary<Item.Category, Queue<int>>(ItemCategoryComparer.instance);
        itemQuantityMonthHistoryDict = new Dictionary<ItemID, Queue<int>>(ItemIDComparer.instance);
        itemCategoryQuantityMonthHistoryDict = new Dictionary<Item.Category, Queue<int>>(ItemCategoryComparer.instance);

        // The rate histories use Queue<float> and come only in day and week variants, covering
        // current and maximum production and consumption rates for both items and categories.
        itemCurrentProductionRateDayHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryCurrentProductionRateDayHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);
        itemCurrentProductionRateWeekHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryCurrentProductionRateWeekHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);

        itemMaximumProductionRateDayHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryMaximumProductionRateDayHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);
        itemMaximumProductionRateWeekHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryMaximumProductionRateWeekHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);

        itemCurrentConsumptionRateDayHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryCurrentConsumptionRateDayHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);
        itemCurrentConsumptionRateWeekHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryCurrentConsumptionRateWeekHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);

        itemMaximumConsumptionRateDayHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryMaximumConsumptionRateDayHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);
        itemMaximumConsumptionRateWeekHistoryDict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
        itemCategoryMaximumConsumptionRateWeekHistoryDict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);

        itemDemands = new List<ItemDemand>();

        itemUrgentDemandBuildingUIdHashDict = new Dictionary<ItemID, HashSet<int>>(ItemIDComparer.instance);
        itemUrgentDemandBuildingCountDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);

        itemCategoryDemands = new List<ItemCategoryDemand>();

        itemCategoryUrgentDemandBuildingUIdHashes = new Dictionary<Item.Category, HashSet<int>>(ItemCategoryComparer.instance);
        itemCategoryUrgentDemandBuildingCounts = new Dictionary<Item.Category, int>(ItemCategoryComparer.instance);


        buildingStorageDatas = new List<BuildingStorageData>();


        // This dictionary gets no comparer, so the enum key uses default equality; the same goes
        // for residenceCountDict below, while residenceSatisfactionAgeCountDict passes
        // AgeComparer.
        residenceSatisfactionCounts = new Dictionary<BuildingActiveNeedsData.SatisfactionState, int>();

        unsatisfiedResidences = new HashSet<Building>();

        ppUnsatisfiedResidencesUIds = new HashSet<int>();

        residenceCountDict = new Dictionary<Age, int>();

        residenceSatisfactionAgeCountDict = new Dictionary<Age, int>(AgeComparer.instance);

        researchedTechHash = new HashSet<TechID>(TechIDComparer.instance);
        researchingTechDict = new Dictionary<TechID, Building>(TechIDComparer.instance);
        ppResearchingTechUIdDict = new Dictionary<TechID, int>(TechIDComparer.instance);

        researchStatEntries = new List<PlayerResearchStatsEntry>();

        researchRepeatedCountDict = new Dictionary<TechID, int>(TechIDComparer.instance);

        availableNaturalResourceGroupIdsHashDict = new Dictionary<NaturalResourceID, HashSet<int>>(NaturalResourceIDComparer.instance);
        availableNaturalResourceGroupBuildingUIdsDict = new Dictionary<NaturalResourceID, List<int>>(NaturalResourceIDComparer.instance);
        availableMountainNaturalResourceMinesDict = new Dictionary<NaturalResourceID, List<MountainNaturalResourceMine>>(NaturalResourceIDComparer.instance);
        ppAvailableMountainNaturalResourceMinesDict = new Dictionary<NaturalResourceID, int[]>(NaturalResourceIDComparer.instance);
        availableNaturalResourceCount = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
        visibleNaturalResourceCount = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
        visibleNaturalResourceGroupIdDict = new Dictionary<NaturalResourceID, HashSet<int>>(NaturalResourceIDComparer.instance);
        visibleMountainNaturalResourceMineUIdDict = new Dictionary<NaturalResourceID, HashSet<int>>(NaturalResourceIDComparer.instance);
        availableNaturalResourceGroupDict = new Dictionary<NaturalResourceID, List<NaturalResourceGroup>>(NaturalResourceIDComparer.instance);

        floraAvailableCountDict = new Dictionary<FloraID, int>(FloraIDComparer.instance);

        availableFish = new List<WaterContent>();
        // This is a zero-length array rather than null, so Length checks and loops over it work
        // right away.
        ppAvailableFishUIds = new int[0];

        visibleWaterContentUIdDict = new Dictionary<WaterContentID, HashSet<int>>(WaterContentIDComparer.instance);
        visibleWaterContentGroupIdDict = new Dictionary<WaterContentID, HashSet<int>>(WaterContentIDComparer.instance);

        recentBuildingItemArrivalRecords = new Queue<BuildingItemArrivalRecord>();
        globalProductionItemJourneyTimeFactor = 1;

        globalProductivityHistory = new List<float>();
        globalResourceProductionRateHistory = new List<float>();

        blockedRoadsUnitUIdsHash = new HashSet<int>();

        lastSelectedBuildingAgeDict = new Dictionary<BuildingID, Age>();

        forestryLayersCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

        discoveredLandMasses = new HashSet<int>();

        trainSignals = new List<TrainSignalBlock>();

        zzz_militarySizeAgeDict = new Dictionary<Age, int>();

        religousPointsData = new PlayerPointsData();
        technologyPointsData = new PlayerPointsData();

        userCommands = new List<UserCommand>();

        notifications2 = new List<Notification2>();
        notification2Dict = new Dictionary<int, Notification2>();
        zzz_notifications = new List<Notification>();
        zzz_notificationDict = new Dictionary<int, Notification>();

        // All five overlay types are added with false, so reading any of these keys with the
        // indexer succeeds, while a type not listed here would throw KeyNotFoundException on an
        // indexer read.
        inWorldOverlayToggleDict = new Dictionary<InWorldEntityOverlayBaseUI.Type, bool>()
        {
            { InWorldEntityOverlayBaseUI.Type.CONSTRUCTION, false },
            { InWorldEntityOverlayBaseUI.Type.DEMAND, false },
            { InWorldEntityOverlayBaseUI.Type.ENERGY, false },
            { InWorldEntityOverlayBaseUI.Type.PRODUCTION, false },
            { InWorldEntityOverlayBaseUI.Type.MILITARY, false },
        };
        // The tutorial manager is created along with the player.
        tutorialManager = new zzzTutorialManager();


        ccOwnedTileCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

        ccOwnedTileCoords = new List<FloorIntVector2>();

        minFogOfWarX = 50000;
        minFogOfWarY = 50000;

        availableMilitaryCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
        bannedMilitaryCoordBuildingUIdDict = new Dictionary<FloorIntVector2, HashSet<int>>(FloorIntVector2IDComparer.instance);

        relationships = new List<PlayerRelationship>();
        // Relationships are keyed by byte, so the dictionary can hold at most 256 distinct keys, 0
        // through 255.
        relationshipDict = new Dictionary<byte, PlayerRelationship>();

        xxHash = new XXHash(0);

        // Four separate data objects are created here, and UnInit nulls only the first two of
        // them.
        gameCompleteData = new PlayerGameCompleteData();
        cashMoneyData = new PlayerCashMoneyData();
        victoryPointData = new PlayerVictoryPointData();
        traderData = new PlayerTraderData();

        inGameEntityInfoMode = GameUI.InGameEntityInfoMode.Off;

        adviceTypeQueue = new Queue<AdviceType>();
        currentAdviceItemsDict = new Dictionary<AdviceType, PlayerAdviceItem>();
        completedAdviceHash = new HashSet<AdviceType>();
        currentAdviceItems = new List<PlayerAdviceItem>();

        customLogs = new Dictionary<int, HashSet<string>>();

        colonyName = string.Empty;

        transportConnections = new List<TransportConnection>();
        transportConnectionUIdDict = new Dictionary<int, TransportConnection>();
        allRemainingTechs = new List<TechInfo>();
        beerAchievementDict = new Dictionary<int, int>();

        clipboardExportBuildingUIdHash = new HashSet<int>();
        clipboardImportBuildingUIdHash = new HashSet<int>();
        clipboardConstructionImportBuildingUIdHash = new HashSet<int>();

        clipboardBlacklistItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);
        clipboardBlacklistExcStorageItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);

        clipboardWhitelistItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);
        clipboardWhitelistStorageOnlyItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);

        unconnectedBuildings = new List<Entity>();
        // -1 sits before the first element, and because unconnectedBuildings starts empty, any
        // non-negative index would be out of range at this point.
        unconnectedBuildingIndex = -1;

        inactiveForestries = new List<Entity>();

        verificationNum = 2;

        jumpLocationCameraViewDict = new Dictionary<int, CameraView>();

        buildingAvailabilityHash = new HashSet<BuildingID>(BuildingIDComparer.instance);

        // Each of these multipliers starts at 1, which leaves the value it scales unchanged until
        // something else sets it.
        proximityBoostMultipler = 1;
        arrowDamageMultiplier = 1;
        cannonballDamageMultiplier = 1;
        armourDamageReductionMultiplier = 1;
        repairHitPointMultiplier = 1;


        // Speed multipliers start with no entries at all rather than one entry per building type,
        // so a lookup here finds nothing for any type until it is set.
        buildingProductionSpeedMultiplierDict = new Dictionary<BuildingID, float>(BuildingIDComparer.instance);


        fixedOverlayCoordDict = new Dictionary<FloorIntVector2, PlayerFixedOverlayCoordEntry>(FloorIntVector2IDComparer.instance);

        debugFloorTileLayerEntries = new List<PlayerDebugFloorTileLayerEntry>();

        tradeTerminalItemSuppliedDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);


        // These scratch collections are created once in the constructor, so they already exist on
        // every new player.
        tempBuildingUIdHash = new HashSet<int>();

        tempEntries = new List<PlayerFixedOverlayCoordEntry>();

        mismatches = new List<DebugFloorTileLayerLoadMismatch>();


        // This pairs with the destructorCount increment in the finalizer.
        constructorCount++;

        // The finalizer logs the same GetHashCode value, so the NEW and FINALISE lines for one
        // instance can be paired up, as long as the hash stays the same between the two calls.
        UnityEngine.Debug.Log("#PLAYER INSTANCE# NEW [" + GetHashCode() + "]");
    }

    /// <summary>
    /// The garbage collector runs this finalizer at a time it chooses, after the object can no
    /// longer be reached, so the log line does not appear when UnInit is called.
    /// </summary>
    ~Player ()
    {
        destructorCount++;
        UnityEngine.Debug.Log("#PLAYER FINALISE# Player[" + GetHashCode() + "] - gameId:" + gameId.ToString());
    }

    /// <summary>
    /// Setting these references to null means this Player no longer keeps those objects reachable.
    /// Many other collections are left as they are, such as trains, tracks, notifications2 and the
    /// item history dictionaries. After this call, any member access through a cleared field throws
    /// NullReferenceException.
    /// </summary>
    public void UnInit()
    {
        ccOwnedTileCoords = null;
        ccOwnedTileCoordsHash = null;

        // headquarters and ai are not assigned in the constructor; they are set elsewhere and only
        // cleared here.
        headquarters = null;

        buildings = null;
        buildingsDict = null;
        buildingsConstructionDict = null;
        buildingsUpgradeDict = null;

        units = null;

        carrierUnits = null;

        buildingStorageDatas = null;

        userCommands = null;

        ai = null;

        customLogs = null;

        relationships = null;
        relationshipDict = null;

        // Only the older zzz_ notification collections are cleared; notifications2 and
        // notification2Dict keep their references.
        zzz_notifications = null;
        zzz_notificationDict = null;

        availableFish = null;

        items = null;

        landRoutes = null;

        boats = null;

        bridges = null;

        flags = null;

        // victoryPointData and traderData are not cleared, so they remain reachable through this
        // Player.
        gameCompleteData = null;
        cashMoneyData = null;

        // Of the natural resource maps, only these three are cleared; the visible-group, mine and
        // flora maps stay assigned.
        availableNaturalResourceCount = null;
        visibleNaturalResourceCount = null;

        availableNaturalResourceGroupDict = null;

        militaryBuildingDatas = null;

        itemCategoryDemands = null;
    }
}
