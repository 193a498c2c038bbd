/*
 * Holds the full per-participant state of a game session. It covers identity and gameplay status,
 * energy and production figures, priority tables, owned entities, item and rate histories,
 * research, natural resources, notifications, advice, AI handles and tuning multipliers, plus
 * static handles to particular Player instances. Many collections come in pairs: a dictionary of
 * values beside an ordered list of the same key type, a HashSet beside a List, or an object
 * collection beside a pp-prefixed field holding byte or int ids. The only logic here is two
 * queries: IsMe compares this instance with the static me, and IsAI checks whether ai2 is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class Player : ISerialisable {
	/// <summary>
	/// Static, so one pair of counts is shared by every Player instance rather than kept per
	/// player.
	/// </summary>
	public static int constructorCount = 0;
	public static int destructorCount = 0;
	/// <summary>
	/// Static handles to particular Player instances, shared across the program; IsMe compares
	/// against me by reference, so its answer depends on which instance me points to.
	/// </summary>
	public static Player me;
	public static Player mapEditor;
	public static Player noone;

	/// <summary>
	/// The three highest byte values, 253, 254 and 255; gameId, ppVanquisherPlayerId and the
	/// relationshipDict keys all use this same byte type.
	/// </summary>
	public const byte SYSTEM = 253;
	public const byte NO_ONE = 254;
	public const byte NOT_USED = 255;

	public Type zzz_type;
	
	/// <summary>
	/// Starts at 254, the same value as NO_ONE, while uid starts at -1, so a newly built Player
	/// carries these values until they are assigned.
	/// </summary>
	public byte gameId = 254;
	public int uid = -1;
	public string uid2;
	public string name;

	public PlayerColourId colourId;

	public int seed;

	/// <summary>
	/// Defaults to Active with no vanquisher and no concession; vanquisherPlayer holds the object,
	/// while ppVanquisherPlayerId holds a byte the same width as gameId.
	/// </summary>
	public GameplayState gameplayState = GameplayState.Active;
	public Player vanquisherPlayer = null;
	byte ppVanquisherPlayerId;
	public bool didConcede = false;

	// Energy
	public int nextEnergyTimestamp;
	/// <summary>
	/// Several figures come in pairs, with and without buildings under construction, such as
	/// energyBalance and energyBalanceIncUnderConstruction; none has an initialiser, so each holds
	/// 0 until assigned.
	/// </summary>
	public float energyPotentialIncConstruction;
	public float energyPotential;
	public float energyGenerated;
	public float energyDemand;
	public float energyDemandUnderConstruction;
	public float energyBalanceIncUnderConstruction;
	public float energyBalance;
	public float zzz_spendableEnergy;
	public float zzz_maxSpendableEnergy;
	public float lastSpendableEnergyGain;
	public float lastSpendableEnergyPotentialGain;
	/// <summary>
	/// Three of these intervals are 60, while global productivity uses 300, five times as long.
	/// </summary>
	const int SPENDABLE_ENERGY_PROCESS_INTERVAL = 60;
	const int RELIGOUS_POINTS_PROCESS_INTERVAL = 60;
	const int ADVICE_CHECK_PROCESS_INTERVAL = 60;
	const int CALCULATE_GLOBAL_PRODUCTIVITY_PROCESS_INTERVAL = 300;
	/// <summary>
	/// Starts at 1, so multiplying by it leaves a value unchanged until it is set otherwise.
	/// </summary>
	public float zzz_energyCalculationMultiplier = 1f;

	/// <summary>
	/// 1800 is thirty times the 60 used by the spendable energy interval.
	/// </summary>
	const int CASH_MONEY_RECORDS_PROCESS_INTERVAL = 1800;

	/// <summary>
	/// Flags that all start false, each recording whether one overlay has been shown; the public
	/// shouldShowOverlay flags below are separate booleans.
	/// </summary>
	protected bool hasShownOverlayShaftMine = false;
	protected bool hasShownOverlayHostileColony = false;
	protected bool hasShownOverlayUnderAttack = false;
	protected bool hasShownOverlayWatchtowerCaptured = false;
	protected bool hasShownOverlayWatchtowerLost = false;
	protected bool hasShownOverlayFirstBoatConstructed = false;
	protected bool hasShownOverlayFirstExpeditionLoaded = false;
	protected bool hasShownOverlayFirstBoatRouteCreated = false;
	protected bool hasShownOverlayCoalDiscovered = false;
	protected bool hasShownOverlayMiningResearched = false;
	protected bool hasShownOverlayResidenceUpgraded = false;
	protected bool hasShownOverlayWorkshopUpgraded = false;
	protected bool hasShownOverlaySurfaceMineUpgraded = false;
	protected bool zzz_hasShownOverlayWatchtowerUpgrade = false;
	public bool shouldShowOverlayWatchtowerUpgrade = false;
	public bool shouldShowOverlaySurfaceMineUpgrade = false;
	public bool shouldShowOverlayGeneralUpgrade = false;
	public bool shouldShowOverlayShaftMineUnlock = false;

	public bool hasFreeRoadPostPlacement = false;

	// Production
	float energyMultiplier = 1f;
	/// <summary>
	/// Consumption rate per building type; energyMultiplier just above starts at 1, so it has no
	/// effect on a product until it is changed.
	/// </summary>
	public Dictionary<BuildingID, EntityEnergyConsumptionData.ConsumptionRate> globalBuildingProductionSettings;

	/// <summary>
	/// Priority values by building type, paired with a list of the same key type; the dictionary
	/// gives a type's value by lookup, and the list gives an order to iterate in.
	/// </summary>
	public Dictionary<BuildingID, int> buildingConstructionPriorityDict;
	List<BuildingID> orderedBuildingConstructionPriorities;

	List<BuildingID> zzz_energyPriorityBuildingsTypes;
	HashSet<BuildingID> zzz_lockedEnergyPriorityBuildingsHash;

	/// <summary>
	/// The same pairing as the construction priorities: an ItemID-to-int dictionary beside an
	/// ordered list of ItemID.
	/// </summary>
	public Dictionary<ItemID, int> itemTransportPriorities;
	List<ItemID> orderedItemTransportPriorities;

	public Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, int>> itemConsumptionSourceTypePrioritiesDict; // Just the source types like collectors, forestries, storages (Collector, demandBase.BuildingType)
	public Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, int>> itemCategoryConsumptionSourceTypePrioritiesDict; // Just the source types like collectors, forestries, storages (Collector, demandBase.BuildingType)
	Dictionary<ItemID, List<ItemDemandBase.SourceType>> orderedItemConsumptionSourceTypePrioritiesDict;
	Dictionary<Item.Category, List<ItemDemandBase.SourceType>> orderedItemCategoryConsumptionSourceTypePrioritiesDict;
	/// <summary>
	/// Three key levels: item, then source type, then an int key mapping to an int value; the
	/// category version on the next line has the same shape, keyed by Item.Category.
	/// </summary>
	Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> itemConsumptionSourceTypeBuildingTypePrioritiesDict; // The full building system for consumption prioritisation (ItemConsumptionPriorityType, DemandSourceId (BuildingType), demandBase.BuildingType)
	Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict; // The full building system for consumption prioritisation for categories (ItemConsumptionPriorityType, DemandSourceId (BuildingType), demandBase.BuildingType)
	/// <summary>
	/// The ordered variants replace the innermost int-to-int dictionary with a List&lt;int&gt; per
	/// source type.
	/// </summary>
	Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, List<int>>> orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict;
	Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, List<int>>> orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict;

	/// <summary>
	/// Holds Building references per type; ppPrioritisedBuildingUIdDict holds an int for the same
	/// key type. It is one of six pp-prefixed fields, each setting byte or int ids beside an object
	/// field or collection.
	/// </summary>
	public Dictionary<BuildingID, Building> prioritisedBuildingDict;
	Dictionary<BuildingID, int> ppPrioritisedBuildingUIdDict;

	/// <summary>
	/// A boolean per item and per category, with hasProducedEnergyL1AtHouseYet kept as a single
	/// separate flag.
	/// </summary>
	Dictionary<ItemID, bool> itemHasProducedDict;
	Dictionary<Item.Category, bool> itemCategoryHasProducedDict;
	bool hasProducedEnergyL1AtHouseYet = false;

	List<BuildingProductionData> buildingProductionDatas;
	public Dictionary<ItemID, List<BuildingProductionData>> itemProductionDatas;
	public Dictionary<Item.Category, List<BuildingProductionData>> itemCategoryProductionDatas;
	/// <summary>
	/// Nested in the same way as the consumption priority tables (item or category, source type,
	/// int key), ending in a list of ItemConsumptionStat entries.
	/// </summary>
	public Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>> itemConsumptionStatsDict;
	public Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>> itemCategoryConsumptionStatsDict;

	public int globalResidenceBalance = 0;

	public List<LandRoute> landRoutes;

	public List<Boat> boats;
	public List<Train> trains;

	public List<Bridge> bridges;
	public List<Flag> flags;
	
	/// <summary>
	/// All buildings in one list, plus views keyed by type for built, under-construction and
	/// upgrading buildings; buildingsUnderConstructionCount is its own int and is not derived from
	/// the dictionary here.
	/// </summary>
	public List<Building> buildings;
	public Dictionary<BuildingID, List<Building>> buildingsDict;
	public Dictionary<BuildingID, List<Building>> buildingsConstructionDict;
	public int buildingsUnderConstructionCount;
	public Dictionary<BuildingID, List<Building>> buildingsUpgradeDict;

	public Dictionary<BuildingID, int> buildingCountDict;

	/// <summary>
	/// Nested by Age and then by BuildingID, giving per-age building lists and counts.
	/// </summary>
	public Dictionary<Age, Dictionary<BuildingID, List<Building>>> ageBuildingsDict;
	public Dictionary<Age, Dictionary<BuildingID, int>> ageBuildingCountDict;

	/// <summary>
	/// The residences list is kept beside a private int residenceCount, which starts at 0.
	/// </summary>
	public List<Building> residences;
	int residenceCount = 0;
	public List<Building> ports;
	public List<Building> trainStations;

	public List<BuildingMilitaryData> militaryBuildingDatas;
	public List<Building> militaryBuildings;
	public int militarySize;

	public List<BuildingProximityBoostData> religousProximityPointsDatas;

	public Headquarters headquarters;

	public Dictionary<BuildingID, int> buildingCountLimitDict;

	public List<Track> tracks;

	/// <summary>
	/// Two lists declared on one line: units and carrierUnits.
	/// </summary>
	public List<Unit> units, carrierUnits;
	public List<UnitDemand> unitDemands;

	public List<Item> items;

	/// <summary>
	/// Three dictionaries declared on one line, all mapping ItemID to int.
	/// </summary>
	public Dictionary<ItemID, int> itemFirstProducedTickDict, itemTotalProducedDict, itemQuantityDict;
	public Dictionary<Item.Category, int> itemCategoryQuantityDict;
	public Dictionary<ItemID, int> itemQuantityChangeDict;
	/// <summary>
	/// Day, week and month history queues per item, with matching per-category queues on the next
	/// line; countSinceItemQuantityLastWeekRecord is a plain int counter that starts at 0.
	/// </summary>
	public Dictionary<ItemID, Queue<int>> itemQuantityDayHistoryDict, itemQuantityWeekHistoryDict, itemQuantityMonthHistoryDict;
	public Dictionary<Item.Category, Queue<int>> itemCategoryQuantityDayHistoryDict, itemCategoryQuantityWeekHistoryDict, itemCategoryQuantityMonthHistoryDict;
	int countSinceItemQuantityLastWeekRecord = 0;
	
	/// <summary>
	/// Sixteen queues of floats in total: current and maximum rates, for production and
	/// consumption, over a day and a week, each kept for items and for categories.
	/// </summary>
	public Dictionary<ItemID, Queue<float>> itemCurrentProductionRateDayHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryCurrentProductionRateDayHistoryDict;
	public Dictionary<ItemID, Queue<float>> itemCurrentProductionRateWeekHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryCurrentProductionRateWeekHistoryDict;

	public Dictionary<ItemID, Queue<float>> itemMaximumProductionRateDayHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryMaximumProductionRateDayHistoryDict;
	public Dictionary<ItemID, Queue<float>> itemMaximumProductionRateWeekHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryMaximumProductionRateWeekHistoryDict;

	public Dictionary<ItemID, Queue<float>> itemCurrentConsumptionRateDayHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryCurrentConsumptionRateDayHistoryDict;
	public Dictionary<ItemID, Queue<float>> itemCurrentConsumptionRateWeekHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryCurrentConsumptionRateWeekHistoryDict;
	
	public Dictionary<ItemID, Queue<float>> itemMaximumConsumptionRateDayHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryMaximumConsumptionRateDayHistoryDict;
	public Dictionary<ItemID, Queue<float>> itemMaximumConsumptionRateWeekHistoryDict;
	public Dictionary<Item.Category, Queue<float>> itemCategoryMaximumConsumptionRateWeekHistoryDict;
	/// <summary>
	/// A separate counter from countSinceItemQuantityLastWeekRecord, so the rate histories and the
	/// quantity histories are counted independently.
	/// </summary>
	int countSinceItemCurrentRateLastWeekRecord = 0;

	/// <summary>
	/// Item demands and category demands each pair a list with a HashSet of building uids and a
	/// count per key.
	/// </summary>
	List<ItemDemand> itemDemands;
	public Dictionary<ItemID, HashSet<int>> itemUrgentDemandBuildingUIdHashDict;
	public Dictionary<ItemID, int> itemUrgentDemandBuildingCountDict;

	List<ItemCategoryDemand> itemCategoryDemands;
	public Dictionary<Item.Category, HashSet<int>> itemCategoryUrgentDemandBuildingUIdHashes;
	public Dictionary<Item.Category, int> itemCategoryUrgentDemandBuildingCounts;

	public int totalStorage; // The max storage space currently available
	public int usedStorage; // The current storage space used

	public List<BuildingStorageData> buildingStorageDatas;

	/// <summary>
	/// Counts keyed by SatisfactionState, beside a single unsatisfied count and per-age residence
	/// counts.
	/// </summary>
	public Dictionary<BuildingActiveNeedsData.SatisfactionState, int> residenceSatisfactionCounts;
	public int residenceUnsatisfactionCount;
	/// <summary>
	/// A HashSet of Building objects, with ppUnsatisfiedResidencesUIds as its HashSet&lt;int&gt;
	/// counterpart.
	/// </summary>
	public HashSet<Building> unsatisfiedResidences;
	HashSet<int> ppUnsatisfiedResidencesUIds;
	Dictionary<Age, int> residenceCountDict;
	public Dictionary<Age, int> residenceSatisfactionAgeCountDict;

	// Research
	public HashSet<TechID> researchedTechHash;
	/// <summary>
	/// Maps a tech to a Building, with ppResearchingTechUIdDict as an int counterpart;
	/// researchRepeatedCountDict counts per TechID.
	/// </summary>
	public Dictionary<TechID, Building> researchingTechDict;
	Dictionary<TechID, int> ppResearchingTechUIdDict;
	public List<PlayerResearchStatsEntry> researchStatEntries;
	public Dictionary<TechID, int> researchRepeatedCountDict;

	/// <summary>
	/// Tracked per NaturalResourceID in available and visible forms;
	/// ppAvailableMountainNaturalResourceMinesDict stores an int[] per resource beside the list of
	/// mine objects.
	/// </summary>
	public Dictionary<NaturalResourceID, HashSet<int>> availableNaturalResourceGroupIdsHashDict;
	public Dictionary<NaturalResourceID, List<int>> availableNaturalResourceGroupBuildingUIdsDict;
	public Dictionary<NaturalResourceID, List<MountainNaturalResourceMine>> availableMountainNaturalResourceMinesDict;
	Dictionary<NaturalResourceID, int[]> ppAvailableMountainNaturalResourceMinesDict;
	public Dictionary<NaturalResourceID, int> availableNaturalResourceCount;
	public Dictionary<NaturalResourceID, int> visibleNaturalResourceCount;
	public Dictionary<NaturalResourceID, HashSet<int>> visibleNaturalResourceGroupIdDict;
	public Dictionary<NaturalResourceID, HashSet<int>> visibleMountainNaturalResourceMineUIdDict;
	public Dictionary<NaturalResourceID, List<NaturalResourceGroup>> availableNaturalResourceGroupDict;

	public int availableTreeCount;
	public int availableGrownTreeCount;
	public int treesPlantedCount;
	public Dictionary<FloraID, int> floraAvailableCountDict;

	/// <summary>
	/// A list of WaterContent objects with ppAvailableFishUIds as an int[] counterpart.
	/// </summary>
	public List<WaterContent> availableFish;
	int[] ppAvailableFishUIds;

	public Dictionary<WaterContentID, HashSet<int>> visibleWaterContentUIdDict;
	public Dictionary<WaterContentID, HashSet<int>> visibleWaterContentGroupIdDict;

	public int availableFertileLayersCount;

	public Queue<BuildingItemArrivalRecord> recentBuildingItemArrivalRecords;
	int recentProductionItemArrivalInTimeCount;
	public float globalProductionItemJourneyTimeFactor;

	/// <summary>
	/// A float value and an int count kept side by side for the whole game, both starting at 0,
	/// beside per-check history lists and lastGlobalProductivityCheckTick.
	/// </summary>
	public List<float> globalProductivityHistory;
	public List<float> globalResourceProductionRateHistory;
	int lastGlobalProductivityCheckTick;
	public float globalProductivity;
	public float wholeGameGlobalProductivityValue = 0;
	public int wholeGameGlobalProductivityCount = 0;
	public float globalResourceProductionRate;
	public float highestGlobalResourceProductionRate;

	/// <summary>
	/// blockedRoadsCount starts at 0 and maxBlockedRoadsCount at 1; unit uids are kept in a
	/// HashSet, so each uid appears at most once.
	/// </summary>
	public int blockedRoadsCount = 0;
	public int maxBlockedRoadsCount = 1;
	public HashSet<int> blockedRoadsUnitUIdsHash;

	public int totalItemsProduced; // The total number of items produced in my colony - for the score

	// Tutorial
	public bool hasCompletedTutorial = false;

	public Dictionary<BuildingID, Age> lastSelectedBuildingAgeDict;
	
	public HashSet<FloorIntVector2> forestryLayersCoordsHash;
	public HashSet<int> discoveredLandMasses;

	public List<TrainSignalBlock> trainSignals;
	/// <summary>
	/// Starts at 1, whereas currentNotificationId starts at 0.
	/// </summary>
	int currentTrainSignalUId = 1;

	int scoutCount = 0;

	public int vCount;

	/// <summary>
	/// Starts at Age._NONE; the dictionary below is set to null explicitly.
	/// </summary>
	Age zzz_currentAge = Age._NONE;
	
	Dictionary<Age, int> zzz_militarySizeAgeDict = null;


	public PlayerPointsData religousPointsData;
	public PlayerPointsData technologyPointsData;

	public List<UserCommand> userCommands = null;

	/// <summary>
	/// notifications2 is a list with an int-keyed dictionary beside it; zzz_notifications and
	/// zzz_notificationDict start as null.
	/// </summary>
	public List<Notification2> notifications2;
	Dictionary<int, Notification2> notification2Dict;

	public List<Notification> zzz_notifications = null;
	Dictionary<int, Notification> zzz_notificationDict = null;
	int currentNotificationId = 0;

	public Dictionary<InWorldEntityOverlayBaseUI.Type, bool> inWorldOverlayToggleDict;

	public zzzTutorialManager tutorialManager;

	/// <summary>
	/// Owned tile coordinates kept twice: a HashSet for membership tests and a List that keeps an
	/// order.
	/// </summary>
	public HashSet<FloorIntVector2> ccOwnedTileCoordsHash;
	public List<FloorIntVector2> ccOwnedTileCoords;

	/// <summary>
	/// Four ints bounding the fog of war, a min and a max for each of X and Y; with no initialiser
	/// each holds 0 until assigned.
	/// </summary>
	public int minFogOfWarX;
	public int maxFogOfWarX;
	public int minFogOfWarY;
	public int maxFogOfWarY;

	public HashSet<FloorIntVector2> availableMilitaryCoordHash;
	public Dictionary<FloorIntVector2, HashSet<int>> bannedMilitaryCoordBuildingUIdDict;

	/// <summary>
	/// Relationships as a list and as a dictionary keyed by byte, the same type as gameId.
	/// </summary>
	List<PlayerRelationship> relationships;
	Dictionary<byte, PlayerRelationship> relationshipDict;

	bool isAtWar = false;
	int victoryTick;
	int victoryScore;

	public XXHash xxHash;

	public PlayerGameCompleteData gameCompleteData;
	public PlayerCashMoneyData cashMoneyData;
	public PlayerVictoryPointData victoryPointData;

	public PlayerTraderData traderData;
	
	public GameUI.InGameEntityInfoMode inGameEntityInfoMode;

	/// <summary>
	/// Advice is held as a queue of types, a dictionary of current items by type, a HashSet of
	/// completed types and a public list of current items.
	/// </summary>
	Queue<AdviceType> adviceTypeQueue;
	Dictionary<AdviceType, PlayerAdviceItem> currentAdviceItemsDict;
	HashSet<AdviceType> completedAdviceHash;

	public List<PlayerAdviceItem> currentAdviceItems;

	public AILogic ai;
	public AI2LogicData ai2;

	public Dictionary<int, HashSet<string>> customLogs;

	public string colonyName = "";

	/// <summary>
	/// A transport connection is reached through the list or through the dictionary keyed by its
	/// int uid; the uid counter is an int with no initialiser, so it starts at 0.
	/// </summary>
	int currentTransportConnectionUId;
	List<TransportConnection> transportConnections;
	Dictionary<int, TransportConnection> transportConnectionUIdDict;

	List<TechInfo> allRemainingTechs;

	Dictionary<int, int> beerAchievementDict;

	bool hasManuallyDestroyedItem = false;

	public HashSet<int> clipboardExportBuildingUIdHash;
	public HashSet<int> clipboardImportBuildingUIdHash;
	public HashSet<int> clipboardConstructionImportBuildingUIdHash;
	public HashSet<ItemID> clipboardBlacklistItemTypeIdHash;
	public HashSet<ItemID> clipboardBlacklistExcStorageItemTypeIdHash;
	public HashSet<ItemID> clipboardWhitelistItemTypeIdHash;
	public HashSet<ItemID> clipboardWhitelistStorageOnlyItemTypeIdHash;

	/// <summary>
	/// Paired with an int position that starts at 0.
	/// </summary>
	List<Entity> unconnectedBuildings;
	int unconnectedBuildingIndex = 0;

	List<Entity> inactiveForestries;

	int verificationNum = 0;

	public Dictionary<int, CameraView> jumpLocationCameraViewDict;

	public HashSet<BuildingID> buildingAvailabilityHash;

	/// <summary>
	/// Only proximityBoostMultipler is public; none of these floats has an initialiser, so each
	/// holds 0 until assigned, unlike energyMultiplier, which starts at 1.
	/// </summary>
	public float proximityBoostMultipler;
	float floraGrowthMultiplier;
	float constructionSpeedMultiplier;
	float arrowDamageMultiplier;
	float cannonballDamageMultiplier;
	float armourDamageReductionMultiplier;
	float repairHitPointMultiplier;
	float miningSpeedMultiplier;
	float researchSpeedMultiplier;
	float vehicleSpeedMultiplier;
	Dictionary<BuildingID, float> buildingProductionSpeedMultiplierDict;

	public Dictionary<FloorIntVector2, PlayerFixedOverlayCoordEntry> fixedOverlayCoordDict;
	public PlayerFixedOverlayCoordEntry.DisplayType currentFixedOverlayCoordEntryDisplayType;
	public PlayerFixedOverlayCoordEntry.ColourType currentFixedOverlayCoordEntryColourType;

	float landRouteSpeedBoost;
	float boatSpeedBoost;

	public Team team = null;

	List<ChangeBuildingPrioritisationUserCommand> mpPreparedPrioritisationStateCommands;

	public List<PlayerDebugFloorTileLayerEntry> debugFloorTileLayerEntries;

	public Dictionary<ItemID, int> tradeTerminalItemSuppliedDict;

	/// <summary>
	/// Temporary collections and an int grid id that starts at 0.
	/// </summary>
	HashSet<int> tempBuildingUIdHash;
	List<PlayerFixedOverlayCoordEntry> tempEntries;
	int coordOverlayGridId = 0;
	

	public List<DebugFloorTileLayerLoadMismatch> mismatches;



	/// <summary>
	/// Six events; only onBuildingConstructionCompleted, onResearchedTech and onColourChanged carry
	/// an argument. The explicit null on two of them matches the language default, so any of them
	/// with no subscriber has a null backing delegate.
	/// </summary>
	public event System.Action onBuildingCreated;
	public event Action<Building> onBuildingConstructionCompleted = null;
	public event Action<TechID> onResearchedTech = null;
	public event System.Action onRoadCreated;
	public event System.Action onPathCreated;
	public event Action<PlayerColourId> onColourChanged;



	/// <summary>
	/// A reference comparison with the static me: it is true for at most the one instance me points
	/// to, and false for every instance while me is null.
	/// </summary>
	public bool IsMe() {
		return (this == me);
	}

	/// <summary>
	/// Tests only ai2; a Player whose ai field is set but whose ai2 is null still reports false.
	/// </summary>
	public bool IsAI() {
		return ai2 != null;
	}
}
