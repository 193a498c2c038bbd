/*
 * Drives the entity information panel. Activate binds one entity and subscribes to its events. For
 * buildings it also highlights the building's flags and the items headed to its storages.
 * RefreshSectionMenu then decides which section tabs are visible and which one is selected.
 * Selecting a tab goes through OnSectionChanged into RefreshContent, which initialises the
 * matching EntitySubInfoUI panels, parents them under the content holder and records the section
 * per building type or for flags. A coroutine on CoreManager calls Refresh every
 * customRefreshDelay seconds, and Close undoes each subscription, highlight and coroutine that
 * Activate started, so the two must always be edited together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using TMPro;
using DarkTonic.MasterAudio;

public class EntityInfo2PanelUI : DraggablePanel
{
    /// <summary>
    /// Every member has an explicit number, so adding a member between others never shifts an
    /// existing value. Groups are spaced by entity kind: buildings 0 to 29, transport boats from
    /// 30, flags from 50, trains from 99. The default value of a Section field is 0, which is
    /// BUILDING_CONSTRUCTION, and RefreshSectionMenu relies on that when no section has been
    /// remembered yet.
    /// </summary>
    public enum Section
    {
        //---Building
        BUILDING_CONSTRUCTION = 0,
        BUILDING_PRODUCTION = 1,
        BUILDING_STORAGE = 2,
        BUILDING_MILITARY = 3,
        BUILDING_UPGRADE = 4,
        BUILDING_TECH = 5,
        BUILDING_RESIDENCE_NEEDS = 6,
        BUILDING_STRUCTURES = 7,
        BUILDING_DEBUG = 8,
        BUILDING_HQ_EMERGENCY_RESOURCES = 9,
        BUILDING_PORT_BOATS = 10,
        BUILDING_PORT_COLONY_SHIP = 11,
        BUILDING_STATION_TRAINS = 12,
        BUILDING_TRADE_TERMINAL_ORDERS = 13,
        BUILDING_PRIORITY_LAYERS = 14,
        BUILDING_TRADE_TERMINAL_PURCHASE = 15,
        BUILDING_LIFETIME_STATS = 16,
        BUILDING_MILITARY_LOGS = 17,
        BUILDING_RELIGOUS_NEEDS = 18,
        BUILDING_PRODUCTION_STATS = 19,
        BUILDING_TECH_RESEARCH_STATS = 20,
        BUILDING_TRANSPORT_CONNECTIONS = 21,
        BUILDING_EXPORT_TRANSPORT_RULES = 22,
        BUILDING_IMPORT_TRANSPORT_RULES = 23,
        BUILDING_PROXIMITY_BOOST = 24,
        BUILDING_HQ_COLONY_COLOUR = 25,
        BUILDING_DECONSTRUCTION = 26,
        BUILDING_ROAD_BRIDGE_CONSTRUCTION_YARD = 27,
        BUILDING_PRIORITY_ENTITIES = 28,
        BUILDING_ALLIED_TRADE_TERMINAL = 29,

        //--Transport Boat
        TRANSPORT_BOAT_STORAGE = 30,
        TRANSPORT_BOAT_COLONY_SHIP = 31,
        TRANSPORT_BOAT_READY = 32,
        TRANSPORT_BOAT_STOPS = 33,
        TRANSPORT_BOAT_DEBUG = 34,
        FISHING_BOAT = 37,

        //--Boatyard
        BOATYARD_DOCKS = 40,

        //-Runestone
        RUNESTONE_MAIN = 45,

        //--Flag
        FLAG_RULES = 50,
        FLAG_STORAGE = 51,
        TRANSPORT_CONNECTIONS = 52,
        FLAG_DEBUG = 53,
        FLAG_RESOURCE_STATS = 54,

        //--Item
        ITEM_DETAILS = 60,
        ITEM_DEBUG = 61,

        //--Unit
        UNIT_DEBUG = 71,
        UNIT_STATS = 72,

        //RoadBridge
        ROADBRIDGE_MAIN = 75,

        //--Track
        TRACK_SUMMARY = 80,
        TRACK_DEBUG = 81,

        //--Summary
        SUMMARY = 90,

        //--Train
        TRAIN_READY = 99,
        TRAIN_STOPS = 100,
        TRAIN_DEBUG = 101,
        TRAIN_STORAGE = 102,

        //--Debug
        DEBUG_STOREHOUSE = 110,

        //--Resource Exchange Yard
        BUILDING_RESOURCE_EXCHANGE_INCOMING = 120,
        BUILDING_RESOURCE_EXCHANGE_OUTGOING  = 121,

        //--Special
        _NONE = 254,
        _AUTO = 255,
    }

    private Dictionary<Section, List<Section>> subSectionDict = new Dictionary<Section, List<Section>>()
    {
        {
            Section.BUILDING_PRODUCTION, new List<Section>()
            {
                Section.BUILDING_PRODUCTION,
                Section.BUILDING_PRODUCTION_STATS
            }
        }
    };

    [Header("Section Menu")]
    public ToggleGroup sectionToggleGrp;
    public Transform tabHolder;
    public List<EntityInfo2SectionToggleUI> sectionMenuToggles;
    /// <summary>
    /// Filled in Awake from sectionMenuToggles, one entry per toggle's section. If two toggles
    /// share a section, the later one in the list replaces the earlier. Every indexer lookup in
    /// this class throws KeyNotFoundException for a section that has no toggle in that list, so any
    /// section made visible in RefreshSectionMenu needs a matching toggle in the inspector.
    /// </summary>
    private Dictionary<Section, EntityInfo2SectionToggleUI> sectionMenuToggleDict = new Dictionary<Section, EntityInfo2SectionToggleUI>(EntityInfo2PanelSectionComparer.instance);
    /// <summary>
    /// Keyed by building type, not by building instance, so every building of the same type reopens
    /// on the tab that was last viewed on any of them. It is written on each RefreshContent for a
    /// building and read back in RefreshSectionMenu.
    /// </summary>
    private Dictionary<BuildingID, Section> lastBuildingSectionMenuToggleDict = new Dictionary<BuildingID, Section>(BuildingIDComparer.instance);
    /// <summary>
    /// Written only by RefreshContent while a flag is shown, but read in RefreshSectionMenu for
    /// both flags and road bridges. Until a flag has been viewed it holds 0, that is
    /// BUILDING_CONSTRUCTION, which matches no visible flag or bridge toggle, so the default
    /// selection logic decides the tab instead.
    /// </summary>
    private Section lastFlagSectionMenuToggleSection;

    public GameObject subMenuGrp;
    public List<EntityInfo2SectionToggleUI> subSectionMenuToggles;
    private Dictionary<Section, EntityInfo2SectionToggleUI> subSectionMenuToggleDict = new Dictionary<Section, EntityInfo2SectionToggleUI>(EntityInfo2PanelSectionComparer.instance);
    public TextMeshProUGUI subHeaderLbl;
    public ScrollRect mainContentScr;

    [Header("Panels")]
    public List<EntitySubInfoUI> subInfoPanels;

    [Header("---Construction")]
    public EntityBuildingConstructionUI constructionUI;

    [Header("---Deconstruction")]
    public EntityBuildingDeconstructionUI deconstructionUI;

    [Header("---Production")]
    public EntityBuildingProductionUI productionUI;
    public EntityBuildingProductionStatsUI productionStatsUI;

    [Header("---Military")]
    public EntityBuildingMilitaryUI militaryUI;
    public EntityBuildingMilitaryLogsUI militaryLogsUI;

    [Header("---Tech")]
    public EntityBuildingTechResearchUI techResearchUI;
    public EntityBuildingTechResearchStatsUI techResearchStatsUI;

    [Header("---Storage")]
    public EntityBuildingStorageUI storageUI;

    [Header("---Structures")]
    public EntityBuildingStructuresUI structuresUI;

    [Header("---Upgrade")]
    public EntityBuildingUpgradeUI upgradeUI;

    [Header("---Stats")]
    public EntityBuildingLifetimeStatsUI buildingLifetimeStatsUI;

    [Header("---Connections")]
    public EntityBuildingTransportConnectionsUI buildingTransportConnectionsUI;
    public EntityBuildingTransportRulesUI buildingTransportRulesUI;

    [Header("---Proximity Boost")]
    public EntityBuildingProximityBoostUI proximityBoostRulesUI;

    [Header("---Colony Colours")]
    public EntityBuildingColonyColourUI colonyColourUI;

    [Header("---Ports")]
    public EntityPortBoatsUI portBoatsUI;
    public EntityPortExpeditionUI portExpeditionUI;

    [Header("---Stations")]
    public EntityStationTrainsUI stationTrainsUI;

    public EntityBuildingFlagsUI flagsUI;

    [Header("---Trade Terminal")]
    public EntityTradeTerminalOrdersUI tradeTerminalSellingUI;

    [Header("---Allied Trade Terminal")]
    public EntityBuildingAlliedTradeTerminalUI alliedTradeTerminalUI;


    [Header("Resource Exchange")]
    public EntityBuildingResourceExchangeIncomingUI resourceExchangeIncomingUI;
    public EntityBuildingResourceExchangeOutgoingUI resourceExchangeOutgoingUI;


    [Header("---Priority Layers")]
    public EntityBuildingPriorityLayersUI priorityLayersUI;
    public EntityBuildingPriorityEntitiesUI priorityEntitiesUI;

    [Header("Items")]
    public EntityItemDetailsUI itemDetailsUI;
    public EntityDebugItemDetailsUI debugItemDetailsUI;

    [Header("Flags")]
    public EntityFlagStorageUI flagStorageUI;
    public EntityFlagTransportRulesUI flagRulesUI;
    public EntityDebugFlagUI debugFlagUI;

    [Header("Trains")]
    public EntityTrainControlUI trainControlUI;
    public EntityTrainReadyUI trainReadyUI;
    public EntityTrainStorageUI trainStorageUI;
    public EntityDebugTrainUI trainDebugUI;

    [Header("Boats")]
    public EntityTransportBoatReadyUI transportBoatReadyUI;
    public EntityTransportVehicleStopsUI transportVehicleStopsUI;
    public EntityTransportBoatStorageUI transportBoatStorageUI;
    public EntityTransportBoatColonyShipUI transportBoatColonyShipUI;
    public EntityDebugTransportBoatUI transportBoatDebugUI;


    [Header("Fishing Boats")]
    public EntityFishingBoatUI fishingBoatUI;

    [Header("Boat Yard Prefabs")]
    public EntityBoatyardDocksUI boatyardDocksUI;

    [Header("Tracks")]
    public EntityDebugTrackUI debugTrackUI;

    [Header("Units")]
    public EntityDebugUnitUI debugUnitUI;
    public EntityUnitLifetimeStatsUI unitStatsUI;
    public EntityUnitActivityUI unitActivityUI;
    public EntityDebugLocomotorUI debugLocomotorUI;

    [Header("Path Prefabs")]
    public EntityPathUnitUI pathUnitUI;
    public EntityPathCostsUI pathCostsUI;

    [Header("Road Bridges")]
    public EntityRoadBridgeMainUI roadBridgeMainUI;

    [FormerlySerializedAs("runestoneUI")]
    [Header("Runestones")]
    public EntityRunestoneMainUI runestoneMainUI;

    [Header("Summary")]
    public EntitySummaryUI summaryUI;

    [Header("Help")]
    public HelpPanelUI helpPanelUI;

    [Header("Debug")]
    public EntityDebugStorehouseUI debugStorehouseUI;
    public EntityDebugTransportConnectionsUI debugTransportConnectionsUI;

    [Header("Sounds")]
    [SoundGroup]
    public string sheepClickSFX;

    [SoundGroup]
    public string cowClickSFX;


    [Header("Header")]
    public Button editNameBtn;
    public Button nameBtn;
    public TMP_InputField nameIpt;
    public Button closeBtn;
    public Button copyBtn;
    public Button pasteBtn;
    public Button helpBtn;
    public Toggle cameraTgl; //Legacy
    public TextMeshProUGUI nameLbl;


    [Header("Content")]
    public Transform contentHolder;
    public Text statusLbl;
    public RawImage cameraImg; //Legacy

    [Header("Command Panel")]
    public EntityInfo2CommandPanelUI commandPanelUI;
    public EntityInfo2BlessingUI blessingUI;

    [Header("Side Panel")]
    public EntityInfoItemSidePanelUI sidePanelUI;
    public EntityInfoSelectExportBuildingSidePanelUI selectExportBuildingSidePanelUI;
    public EntityInfoSelectImportBuildingSidePanelUI selectImportBuildingSidePanelUI;
    public EntitySelectFlagTransportRuleSidePanelUI selectFlagTransportRuleSidePanelUI;
    public EntitySelectBuildingTransportRuleSidePanelUI selectBuildingTransportRuleSidePanelUI;
    public EntityInfoSelectNaturalResourceTypeUI selectNaturalResourceSidePanelUI;
    public EntityInfoSelectTreeTypeUI selectTreeSidePanelUI;
    public EntityInfoSelectTradeTerminalSellingRuleSidePanelUI selectTradeTerminalSellingRuleSidePanelUI;
    public EntityInfoSelectTradeTerminalPurchaseOrderSidePanelUI selectTradeTerminalPurchaseOrderSidePanelUI;
    public EntityInfoSelectTradeTerminalSupplyRuleSidePanelUI selectTradeTerminalSupplyRuleSidePanelUI;
    public EntityInfoSelectMarketContractSidePanelUI selectMarketContractSidePanelUI;
    public EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelUI selectAlliedTradeTerminalContributionRuleSidePanelUI;
    public EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelUI selectAlliedTradeTerminalWithdrawalOrderSidePanelUI;
    public EntityInfoSelectMilitaryTargetSidePanelUI selectMilitaryTargetSidePanelUI;
    public EntityInfoSelectExpeditionPortSidePanelUI selectExpeditionPortSidePanelUI;
    public EntityInfoSelectVehicleStopBuildingSidePanelUI selectVehicleStopBuildingSidePanelUI;
    public EntityInfoSelectVehicleStopTransportRulesSidePanelUI selectVehicleStopTransportRulesSidePanelUI;
    public EntitySelectVehicleStopTransportRuleResourceTypeSidePanelUI selectVehicleStopTransportRuleResourceTypeSidePanelUI;
    public EntityInfoSelectBoatTypeUI selectBoatSidePanelUI;
    public EntityInfoSelectExpeditionTypeUI selectExpeditionSidePanelUI;
    public EntityInfoCreateResourcesSidePanelUI createResourcesSidePanelUI;

    public EntityInfoSelectRoadBridgeConstructionDepotSidePanelUI selectRoadBridgeConstructionDepotSidePanelUI;

    public EntityInfoSelectResourceExchangeRequestSidePanelUI selectResourceExchangeRequestSidePanelUI;

    private DraggablePanel currentSidePanelUI; //The primary side panel. There is only one of these
    private DraggablePanel currentSubSidePanelUI; //The secondary side panel. There can be an unlimited number of these, but they appear one above the other (like the select import/export building panel)

    [Header("Debug")]
    public EntityDebugStateUI debugStateUI;
    public EntityDebugTimestampsUI debugTimestampsUI;
    public EntityDebugBuildingDemandsUI debugBuildingDemandsUI;
    public EntityDebugMilitaryUI debugMilitaryUI;
    public GameObject debugGO;
    public Dropdown addItemDrp;
    public Button addItemBtn;
    public Button addHopperBtn;
    public Button returnToIdleBtn;
    public Button checkJobsBtn;
    public Button checkFireBtn;

    public Entity entity;
    private Item selectedItem;
    /// <summary>
    /// Cleared at the start of RefreshSectionMenu and set by RefreshContent. If switching a toggle
    /// on during the menu rebuild already refreshed the content, the flag is set and the rebuild
    /// skips a second RefreshContent at its end.
    /// </summary>
    private bool hasRefreshContented = false;
    /// <summary>
    /// Sub panels currently shown under contentHolder for the current section, in the order they
    /// were added. Refresh walks this list every timer tick, and RefreshContent and ClearSubInfos
    /// close and replace its contents.
    /// </summary>
    private List<EntitySubInfoUI> subInfos = new List<EntitySubInfoUI>();
    /// <summary>
    /// Resource types in codex order, filled by InitGame. Index i matches option i of addItemDrp,
    /// which AddItem relies on, so InitGame must run before the debug add button is used.
    /// </summary>
    private List<ResourceInfo> items;

    /// <summary>
    /// Becomes true on the first Activate and stays true afterwards. OnSectionChanged ignores
    /// toggle events until then, so toggle changes raised during scene setup never call
    /// RefreshContent while no entity is bound.
    /// </summary>
    private bool hasInit = false;

    /// <summary>
    /// The tab whose content is shown. It changes in OnSectionChanged when a different toggle turns
    /// on, and RefreshSectionMenu sets it to _NONE to force the next selection to count as a
    /// change.
    /// </summary>
    public Section currentSection { get; private set; }

    public Section currentSubSection { get; private set; }

    private HashSet<Section> copyPasteDict = new HashSet<Section>(EntityInfo2PanelSectionComparer.instance);

    /// <summary>
    /// Sections that have a help page. RefreshContent shows the help button only when the current
    /// section is a key here, and OpenHelpPanel reads the same dictionary, so the button never
    /// opens a section without an entry.
    /// </summary>
    private Dictionary<Section, Lexicon.HelpType> sectionHelpDict = new Dictionary<Section, Lexicon.HelpType>(EntityInfo2PanelSectionComparer.instance)
    {
        { Section.FLAG_RULES, Lexicon.HelpType.ItemInfoRoadPostRules },
        { Section.BUILDING_TRANSPORT_CONNECTIONS, Lexicon.HelpType.EntityInfoPanel_BuildingTransportConnections },
        { Section.BUILDING_LIFETIME_STATS, Lexicon.HelpType.EntityInfoPanel_BuildingLifetimeStats }
    };

    /// <summary>
    /// Handle of the periodic refresh loop. It runs on CoreManager rather than on this object, so
    /// StartCustomRefresh and Close must stop it explicitly; deactivating the panel alone would
    /// leave it running.
    /// </summary>
    private Coroutine customRefreshCo;
    /// <summary>
    /// Seconds between Refresh calls, 0.2 giving about five refreshes a second. StartCustomRefresh
    /// overwrites it, and the loop reads it again on every wait, so a new value applies from the
    /// next pause.
    /// </summary>
    private float customRefreshDelay = 0.2f;

    /// <summary>
    /// While false, Close returns at once. This also affects Activate and UnInitGame, because both
    /// rely on Close to detach from the previous entity.
    /// </summary>
    private bool isCloseable = true;

    /// <summary>
    /// Reused list of the sub panels the current section needs. RefreshContent clears it at the
    /// start of each call instead of allocating a new list every time.
    /// </summary>
    private List<EntitySubInfoUI> newSubInfos = new List<EntitySubInfoUI>();


    /// <summary>
    /// One-time wiring. It indexes the section and sub-section toggles by section, hooks their
    /// value changes, gives every sub panel a back reference through BaseInit, and hides each side
    /// panel so that none is visible before it is opened. base.Awake runs last, after this setup.
    /// </summary>
    protected override void Awake()
    {
        // The same handler is attached to every section toggle and fires for both on and off
        // changes. OnSectionChanged therefore ignores "off" events and searches for whichever
        // toggle is now on.
        foreach(EntityInfo2SectionToggleUI toggleUI in sectionMenuToggles)
        {
            sectionMenuToggleDict[toggleUI.section] = toggleUI;
            toggleUI.mainTgl.onValueChanged.AddListener(OnSectionChanged);
        }

        foreach(EntityInfo2SectionToggleUI toggleUI in subSectionMenuToggles)
        {
            subSectionMenuToggleDict[toggleUI.section] = toggleUI;
            toggleUI.mainTgl.onValueChanged.AddListener(OnSubSectionChanged);
        }

        // BaseInit runs for every panel in subInfoPanels, including panels that are never shown
        // for the current entity. That way each one already knows its owning panel when
        // RefreshContent later calls Init on it.
        foreach(EntitySubInfoUI subInfo in subInfoPanels)
        {
            subInfo.BaseInit(this);
        }

        // Every side panel added to the inspector list also needs a line here and a Close call in
        // CloseSidePanels. Without that, it could start visible, or stay open when the panel
        // switches to another side panel.
        sidePanelUI.gameObject.SetActive(false);
        selectExportBuildingSidePanelUI.gameObject.SetActive(false);
        selectImportBuildingSidePanelUI.gameObject.SetActive(false);
        selectFlagTransportRuleSidePanelUI.gameObject.SetActive(false);
        selectBuildingTransportRuleSidePanelUI.gameObject.SetActive(false);
        selectNaturalResourceSidePanelUI.gameObject.SetActive(false);
        selectTreeSidePanelUI.gameObject.SetActive(false);
        selectTradeTerminalSellingRuleSidePanelUI.gameObject.SetActive(false);
        selectTradeTerminalPurchaseOrderSidePanelUI.gameObject.SetActive(false);
        selectTradeTerminalSupplyRuleSidePanelUI.gameObject.SetActive(false);
        selectMarketContractSidePanelUI.gameObject.SetActive(false);
        selectAlliedTradeTerminalContributionRuleSidePanelUI.gameObject.SetActive(false);
        selectAlliedTradeTerminalWithdrawalOrderSidePanelUI.gameObject.SetActive(false);
        selectMilitaryTargetSidePanelUI.gameObject.SetActive(false);
        selectExpeditionPortSidePanelUI.gameObject.SetActive(false);
        selectVehicleStopBuildingSidePanelUI.gameObject.SetActive(false);
        selectVehicleStopTransportRulesSidePanelUI.gameObject.SetActive(false);
        selectVehicleStopTransportRuleResourceTypeSidePanelUI.gameObject.SetActive(false);
        selectBoatSidePanelUI.gameObject.SetActive(false);
        createResourcesSidePanelUI.gameObject.SetActive(false);
        selectExpeditionSidePanelUI.gameObject.SetActive(false);
        selectRoadBridgeConstructionDepotSidePanelUI.gameObject.SetActive(false);
        selectResourceExchangeRequestSidePanelUI.gameObject.SetActive(false);

        // No sub-section is active until a sub-section toggle turns on.
        currentSubSection = Section._NONE;

        base.Awake();
    }

    /// <summary>
    /// Button and DevTools listeners are attached on enable and removed in OnDisable. Close
    /// deactivates the GameObject and Activate reactivates it, so these listeners live exactly as
    /// long as the panel is on screen.
    /// </summary>
    private void OnEnable()
    {
        closeBtn.onClick.AddListener(Close);
        cameraTgl.onValueChanged.AddListener(OnToggleCamera);
        addItemBtn.onClick.AddListener(AddItem);
        addHopperBtn.onClick.AddListener(AddHopper);
        returnToIdleBtn.onClick.AddListener(ReturnToIdle);
        checkJobsBtn.onClick.AddListener(CheckJobs);
        checkFireBtn.onClick.AddListener(CheckFire);

        // DevTools.onToggled is an event on another type, so the matching removal in OnDisable is
        // what stops a hidden panel from rebuilding its menu when developer tools are toggled.
        DevTools.onToggled += onDebugToggleChanged;
    }

    private void OnDisable()
    {
        closeBtn.onClick.RemoveListener(Close);
        cameraTgl.onValueChanged.RemoveListener(OnToggleCamera);
        addItemBtn.onClick.RemoveListener(AddItem);
        addHopperBtn.onClick.RemoveListener(AddHopper);
        returnToIdleBtn.onClick.RemoveListener(ReturnToIdle);
        checkJobsBtn.onClick.RemoveListener(CheckJobs);
        checkFireBtn.onClick.RemoveListener(CheckFire);

        DevTools.onToggled -= onDebugToggleChanged;
    }

    /// <summary>
    /// Shows the panel for one entity. It first closes any previous binding, then subscribes to the
    /// new entity's events according to its type and plays click sounds. Next it rebuilds the tab
    /// menu, which also fills the content, optionally jumps to presetSection, and starts the
    /// periodic refresh. Every handler added here must have a removal in Close, or a closed panel
    /// would keep reacting to that entity.
    /// </summary>
    public void Activate(Entity entity, Section presetSection = Section._AUTO)
    {
        // Close runs before anything is attached, so the previous entity's handlers, highlights
        // and sub panels are released first. When SetCloseable(false) is in force, Close returns
        // immediately and none of that happens.
        Close();
        gameObject.SetActive(true);

        hasInit = true;
        bool isNewEntity = entity != this.entity;
        this.entity = entity;
        entity.onDestroyed += Entity_onDestroyed;
        if(selectedItem != null)
        {
            SetItemHighlight(selectedItem, false);
            selectedItem = null;
        }
        
        // Only buildings, transport boats, trains, carrier units and animals get extra work here.
        // Flags, flora and resources need nothing beyond the shared steps after the switch.
        switch(entity.type)
        {
            case EntityInfo.Type.BUILDING:
                Building building = entity as Building;
                // These handlers feed RefreshSectionMenu and RefreshContent. A state change can
                // add or remove tabs, for example when construction finishes, so the menu is
                // rebuilt as well as the content.
                building.onStateUpdated += EntityInfoPanel_onStateUpdated;
                if(building.techResearchData != null)
                {
                    building.techResearchData.onTechResearchStarted += EntityInfoPanel_onTechResearchStarted;
                    building.techResearchData.onTechResearchCompleted += EntityInfoPanel_onTechResearchCompleted;
                    building.techResearchData.onTechResearchCancelled += EntityInfoPanel_onTechResearchCancelled;
                }
                building.onDestructionStarted += Building_onDestructionStarted;
                building.onLost += Building_onLost;

                // Demand changes only rebuild the tab menu, because the toggles' Init calls in
                // RefreshSectionMenu take the building and demand source types and refresh their
                // state from them.
                building.onItemDemandBaseUrgencyChanged += Building_onItemDemandBaseUrgencyChanged;
                building.onItemDemandAdded += Building_onItemDemandAdded;
                building.onItemCategoryDemandAdded += Building_onItemCategoryDemandAdded;
                building.onItemDemandRemoved += Building_onItemDemandRemoved;
                building.onItemCategoryDemandRemoved += Building_onItemCategoryDemandRemoved;

                // Flags present now are highlighted in one pass. Flags added or removed later are
                // handled one at a time through Building_onFlagAdded and Building_onFlagRemoved.
                building.onFlagAdded += Building_onFlagAdded;
                building.onFlagRemoved += Building_onFlagRemoved;
                building.onFlagsChanged += Building_onFlagsChanged;
                RefreshAllFlagHighlights(building);

                // Each of the six optional storages shares the same two handlers. Each is
                // null-checked because a building type may lack any of them.
                // RefreshAllItemHighlights clears the route overlay manager before marking items,
                // so the calls for the storages each clear it again.
                if(building.constructionIncomingStorageData != null)
                {
                    building.constructionIncomingStorageData.onExpectItemChanged += IncomingStorage_onExpectItemChanged;
                    building.constructionIncomingStorageData.onAddItem += IncomingStorage_onAddItem;
                    RefreshAllItemHighlights(building.constructionIncomingStorageData);
                }

                if(building.incomingStorageData != null)
                {
                    building.incomingStorageData.onExpectItemChanged += IncomingStorage_onExpectItemChanged;
                    building.incomingStorageData.onAddItem += IncomingStorage_onAddItem;
                    RefreshAllItemHighlights(building.incomingStorageData);
                }

                if(building.temporaryStorageData != null)
                {
                    building.temporaryStorageData.onExpectItemChanged += IncomingStorage_onExpectItemChanged;
                    building.temporaryStorageData.onAddItem += IncomingStorage_onAddItem;
                    RefreshAllItemHighlights(building.temporaryStorageData);
                }

                if(building.transportOutgoingStorageData != null)
                {
                    building.transportOutgoingStorageData.onExpectItemChanged += IncomingStorage_onExpectItemChanged;
                    building.transportOutgoingStorageData.onAddItem += IncomingStorage_onAddItem;
                    RefreshAllItemHighlights(building.transportOutgoingStorageData);
                }

                if(building.transportIncomingStorageData != null)
                {
                    building.transportIncomingStorageData.onExpectItemChanged += IncomingStorage_onExpectItemChanged;
                    building.transportIncomingStorageData.onAddItem += IncomingStorage_onAddItem;
                    RefreshAllItemHighlights(building.transportIncomingStorageData);
                }

                if(building.harbourExpeditionStorageData != null)
                {
                    building.harbourExpeditionStorageData.onExpectItemChanged += IncomingStorage_onExpectItemChanged;
                    building.harbourExpeditionStorageData.onAddItem += IncomingStorage_onAddItem;
                    RefreshAllItemHighlights(building.harbourExpeditionStorageData);
                }

                // Runs after the storage loops above, which clear the route overlay manager.
                DrawBuildingFlagRoutes();
                break;
            case EntityInfo.Type.BOAT:
                if(entity is TransportBoat)
                {
                    (entity as TransportBoat).onChangeColonyShipState += TransportBoat_onChangeColonyShipState;
                    (entity as TransportBoat).onModifyingVehicleStopsChanged += EntityInfoPanel_onBoatModifyingStateUpdated;
                }
                break;
            case EntityInfo.Type.TRAIN:
                (entity as Train).onModifyingVehicleStopsChanged += EntityInfoPanel_onTrainModifyingStateUpdated;
                break;
            case EntityInfo.Type.UNIT:
                Unit unit = entity as Unit;
                if(unit.typeId == UnitID.CARRIER)
                {
                    (unit as CarrierUnit).DoIdleWave();
                }
                break;
            case EntityInfo.Type.ANIMAL:
                Animal animal = entity as Animal;

                // The sound plays at the animal's render position, or at the world origin when the
                // animal currently has no render.
                Vector3 pos = entity.GetRender() != null ? entity.GetRender().transform.position : Vector3.zero;
                if(animal.typeId == AnimalID.SHEEP)
                {
                    MasterAudio.PlaySound3DAtVector3AndForget(sheepClickSFX, pos);
                }
                else if(animal.typeId == AnimalID.COW)
                {
                    MasterAudio.PlaySound3DAtVector3AndForget(cowClickSFX, pos);
                }

                
                break;
            case EntityInfo.Type.FLAG:
                break;
            case EntityInfo.Type.FLORA:
                break;
            case EntityInfo.Type.RESOURCE:
                break;
        }

        AudioManager.instance.PlayInteractionSound(entity);

        // Set here, after Close, because Close calls CancelNameEditing, which always reactivates
        // the edit button. This line then hides it again for entity types whose name cannot be
        // set.
        editNameBtn.gameObject.SetActive(CustomEnumExt.CanSetName(entity.type));

        RefreshName();
        // Builds the tab list and selects a tab. That selection normally triggers RefreshContent,
        // so the content is filled before presetSection is considered.
        RefreshSectionMenu(isNewEntity);

        // A preset section is honoured only when RefreshSectionMenu has made its tab visible.
        // Otherwise the automatically chosen tab stays. Turning the toggle on goes through
        // OnSectionChanged, which refreshes content only if the section differs from the current
        // one.
        if(presetSection != Section._AUTO)
        {
            if(sectionMenuToggleDict[presetSection].gameObject.activeSelf)
            {
                sectionMenuToggleDict[presetSection].mainTgl.isOn = true;
            }
        }

        // Starts the timer with the current delay value. Any earlier loop is stopped first, so
        // reopening the panel never leaves two loops running.
        StartCustomRefresh(customRefreshDelay);
    }

    

    /// <summary>
    /// Demand urgency changes only affect the alert state shown on the tabs, so only the menu is
    /// rebuilt here and the content is left alone.
    /// </summary>
    private void Building_onItemDemandBaseUrgencyChanged(ItemDemandBase obj)
    {
        RefreshSectionMenu();
    }

    /// <summary>
    /// The panel closes as soon as the shown building starts being destroyed or is lost. Close also
    /// detaches these very handlers.
    /// </summary>
    private void Building_onDestructionStarted(Entity entity)
    {
        Close();
    }

    private void Building_onLost()
    {
        Close();
    }

    /// <summary>
    /// Public form of the preset logic in Activate. It does nothing for _AUTO or for a tab that is
    /// currently hidden, and it throws if the section has no toggle.
    /// </summary>
    public void GoToSection(Section presetSection)
    {
        if(presetSection != Section._AUTO)
        {
            if(sectionMenuToggleDict[presetSection].gameObject.activeSelf)
            {
                sectionMenuToggleDict[presetSection].mainTgl.isOn = true;
            }
        }
    }

    /// <summary>
    /// Called when the shown building gains a flag. Only that one flag is highlighted.
    /// </summary>
    private void Building_onFlagAdded(Flag flag, Building building)
    {
        AddFlagHighlight(flag, building);
    }

    private void Building_onFlagRemoved(Flag flag, Building building)
    {
        RemoveFlagHighlight(flag, building);
    }

    /// <summary>
    /// Any change in the building's flag set redraws the route layers through the building.
    /// </summary>
    private void Building_onFlagsChanged()
    {
        DrawBuildingFlagRoutes();
    }

    /// <summary>
    /// Stores the new delay and restarts the loop on CoreManager. The previous coroutine is stopped
    /// first, so only one refresh loop exists per panel.
    /// </summary>
    protected void StartCustomRefresh(float delay)
    {
        customRefreshDelay = delay;
        if(customRefreshCo != null) CoreManager.instance.StopCoroutine(customRefreshCo);
        customRefreshCo = CoreManager.instance.StartCoroutine(CustomRefreshCo());
    }

    /// <summary>
    /// Refreshes once straight away and then after every wait. It never ends by itself; only
    /// StopCoroutine in StartCustomRefresh or Close stops it.
    /// </summary>
    private IEnumerator CustomRefreshCo()
    {
        while(true)
        {
            Refresh();
            yield return new WaitForSeconds(customRefreshDelay);
        }
    }

    /// <summary>
    /// Lets callers pin the panel open. While false, Close, Activate's initial close and
    /// UnInitGame's close all return without changing anything.
    /// </summary>
    public void SetCloseable(bool isCloseable)
    {
        this.isCloseable = isCloseable;
    }

    /// <summary>
    /// Tears down everything Activate set up. It hides the panel, closes help and side panels,
    /// stops the refresh loop, resets tabs, closes sub panels and cancels name editing. It then
    /// detaches from the entity's events, removes highlights and debug drawing, and clears the
    /// route overlay and entity reference. It is safe to call with no entity bound, because the
    /// entity-specific part is null-guarded.
    /// </summary>
    public override void Close()
    {
        if(!isCloseable)
        {
            return;
        }

        // Deactivating first triggers OnDisable, so button and DevTools listeners are already gone
        // before the rest of the teardown runs.
        gameObject.SetActive(false);
        commandPanelUI.UnInit();

        CloseHelpPanel();
        CloseSidePanels();

        // The loop runs on CoreManager and would keep calling Refresh on a hidden panel, so it has
        // to be stopped here explicitly.
        if(customRefreshCo != null) CoreManager.instance.StopCoroutine(customRefreshCo);
        customRefreshCo = null;

        foreach(EntityInfo2SectionToggleUI section in sectionMenuToggles)
        {
            section.Reset();
        }

        // Sub panels are closed here, so the next Activate or RefreshContent starts with an empty
        // content area.
        ClearSubInfos();
        CancelNameEditing();

        // This block removes exactly what Activate added for each entity type. The storages are
        // checked for null again, because only existing storages were subscribed.
        if(entity != null)
        {
            entity.onDestroyed -= Entity_onDestroyed;
            if(entity.type == EntityInfo.Type.BUILDING)
            {
                Building building = entity as Building;
                building.onStateUpdated -= EntityInfoPanel_onStateUpdated;
                if(building.techResearchData != null)
                {
                    building.techResearchData.onTechResearchStarted -= EntityInfoPanel_onTechResearchStarted;
                    building.techResearchData.onTechResearchCompleted -= EntityInfoPanel_onTechResearchCompleted;
                    building.techResearchData.onTechResearchCancelled -= EntityInfoPanel_onTechResearchCancelled;
                }

                building.onDestructionStarted -= Building_onDestructionStarted;
                building.onLost -= Building_onLost;
                building.onItemDemandBaseUrgencyChanged -= Building_onItemDemandBaseUrgencyChanged;
                building.onItemDemandAdded -= Building_onItemDemandAdded;
                building.onItemCategoryDemandAdded -= Building_onItemCategoryDemandAdded;
                building.onItemDemandRemoved -= Building_onItemDemandRemoved;
                building.onItemCategoryDemandRemoved -= Building_onItemCategoryDemandRemoved;

                building.onFlagAdded -= Building_onFlagAdded;
                building.onFlagRemoved -= Building_onFlagRemoved;
                building.onFlagsChanged -= Building_onFlagsChanged;
                RemoveAllFlagHighlights(building);

                if(building.constructionIncomingStorageData != null)
                {
                    building.constructionIncomingStorageData.onExpectItemChanged -= IncomingStorage_onExpectItemChanged;
                    building.constructionIncomingStorageData.onAddItem -= IncomingStorage_onAddItem;
                    RemoveAllItemHighlights(building.constructionIncomingStorageData);
                }

                if(building.incomingStorageData != null)
                {
                    building.incomingStorageData.onExpectItemChanged -= IncomingStorage_onExpectItemChanged;
                    building.incomingStorageData.onAddItem -= IncomingStorage_onAddItem;
                    RemoveAllItemHighlights(building.incomingStorageData);
                }

                if(building.temporaryStorageData != null)
                {
                    building.temporaryStorageData.onExpectItemChanged -= IncomingStorage_onExpectItemChanged;
                    building.temporaryStorageData.onAddItem -= IncomingStorage_onAddItem;
                    RemoveAllItemHighlights(building.temporaryStorageData);
                }

                if(building.transportOutgoingStorageData != null)
                {
                    building.transportOutgoingStorageData.onExpectItemChanged -= IncomingStorage_onExpectItemChanged;
                    building.transportOutgoingStorageData.onAddItem -= IncomingStorage_onAddItem;
                    RemoveAllItemHighlights(building.transportOutgoingStorageData);
                }

                if(building.transportIncomingStorageData != null)
                {
                    building.transportIncomingStorageData.onExpectItemChanged -= IncomingStorage_onExpectItemChanged;
                    building.transportIncomingStorageData.onAddItem -= IncomingStorage_onAddItem;
                    RemoveAllItemHighlights(building.transportIncomingStorageData);
                }

                if(building.harbourExpeditionStorageData != null)
                {
                    building.harbourExpeditionStorageData.onExpectItemChanged -= IncomingStorage_onExpectItemChanged;
                    building.harbourExpeditionStorageData.onAddItem -= IncomingStorage_onAddItem;
                    RemoveAllItemHighlights(building.harbourExpeditionStorageData);
                }
            }
            else if(entity.type == EntityInfo.Type.BOAT)
            {
                if(entity is TransportBoat)
                {
                    TransportBoat boat = entity as TransportBoat;
                    boat.onChangeColonyShipState -= TransportBoat_onChangeColonyShipState;
                    boat.onModifyingVehicleStopsChanged -= EntityInfoPanel_onBoatModifyingStateUpdated;
                }
            }
            else if(entity.type == EntityInfo.Type.TRAIN)
            {
                (entity as Train).onModifyingVehicleStopsChanged -= EntityInfoPanel_onTrainModifyingStateUpdated;
            }
        }

        // Debug drawing is switched off for the shown unit, boat or train only while developer
        // tools are on. The null-conditional calls skip entities without locomotor data.
        if(ResourceSingleton<DevTools>.Instance.isOn)
        {
            if(entity != null && entity.type == EntityInfo.Type.UNIT)
            {
                (entity as Unit).locomotorData?.ToggleDebug(false);
            }

            if(entity != null && entity.type == EntityInfo.Type.BOAT)
            {
                (entity as Boat).boatLocomotorData?.ToggleDebug(false);
            }

            if(entity != null && entity.type == EntityInfo.Type.TRAIN)
            {
                (entity as Train).ToggleDebug(false);
            }
        }

        // Clears the route overlay for every entity type, including overlays drawn by the item
        // highlight code.
        GameRender.instance.floorRender.routeOverlayRenderManager.Clear();

        // Clearing the reference lets the next Activate see a fresh entity. It also means later
        // Refresh ticks or handlers have no entity to act on.
        entity = null;
        selectedItem = null;
    }

    private void Building_onItemDemandAdded(ItemDemand obj)
    {
        RefreshSectionMenu();
    }

    private void Building_onItemCategoryDemandAdded(ItemCategoryDemand obj)
    {
        RefreshSectionMenu();
    }

    private void Building_onItemDemandRemoved(ItemDemand obj)
    {
        RefreshSectionMenu();
    }

    private void Building_onItemCategoryDemandRemoved(ItemCategoryDemand obj)
    {
        RefreshSectionMenu();
    }

    private void TransportBoat_onChangeColonyShipState(bool state)
    {
        RefreshSectionMenu();
    }

    /// <summary>
    /// Turning follow on always centres the camera on the entity, passing 0.35. Units, boats and
    /// trains then either enter first-person view, when either Control key is held, or start camera
    /// follow. Other entity types are only centred. Turning follow off stops any follow.
    /// </summary>
    private void ToggleFollow(bool isOn)
    {
        if(isOn)
        {
            CameraManager.instance.CentreOnFloorPosition(entity, 0.35f);
            // The two branches for units or boats and for trains do the same thing and return
            // early, so nothing after the if-chain runs for these types.
            if(entity.type == EntityInfo.Type.UNIT || entity.type == EntityInfo.Type.BOAT)
            {
                if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    CameraManager.instance.EnterFirstPersonViewMode(entity);
                    return;
                }
                else
                {
                    CameraManager.instance.StartFollow(entity);
                    return;
                }
                
            }
            else if(entity.type == EntityInfo.Type.TRAIN)
            {
                if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    CameraManager.instance.EnterFirstPersonViewMode(entity);
                    return;
                }
                else
                {
                    CameraManager.instance.StartFollow(entity);
                    return;
                }
            }
            
        }
        else
        {
            CameraManager.instance.StopFollow();
        }
    }

    /// <summary>
    /// Developer tools add or remove debug tabs and the uid prefix in RefreshName, so the menu is
    /// rebuilt and the content refreshed. The name label itself is not refreshed here.
    /// </summary>
    private void onDebugToggleChanged(bool isOn)
    {
        RefreshSectionMenu();
        RefreshContent();
    }

    /// <summary>
    /// Starting or stopping stop editing on a boat or train changes which tab RefreshSectionMenu
    /// shows, for example the stops tab instead of the ready tab, so both the menu and the content
    /// are rebuilt.
    /// </summary>
    private void EntityInfoPanel_onBoatModifyingStateUpdated(bool isOn)
    {
        RefreshSectionMenu();
        RefreshContent();
    }

    private void EntityInfoPanel_onTrainModifyingStateUpdated(bool isOn)
    {
        RefreshSectionMenu();
        RefreshContent();
    }

    /// <summary>
    /// A building state change can add or remove tabs, such as construction finishing, so the menu
    /// is rebuilt first and the content refreshed after it.
    /// </summary>
    private void EntityInfoPanel_onStateUpdated(Building.State state)
    {
        RefreshSectionMenu();
        RefreshContent();
    }

    /// <summary>
    /// Research events leave the set of tabs unchanged, so only the shown content is rebuilt.
    /// </summary>
    private void EntityInfoPanel_onTechResearchStarted(TechID techId)
    {
        RefreshContent();
    }

    private void EntityInfoPanel_onTechResearchCompleted(TechID techId)
    {
        RefreshContent();
    }

    private void EntityInfoPanel_onTechResearchCancelled(TechID techId)
    {
        RefreshContent();
    }

    /// <summary>
    /// Acts only on an "on" event after the first Activate. It takes the first toggle in list order
    /// that is on and differs from currentSection, makes it current, rebuilds content and closes
    /// help. Switching back on the tab that is already current causes no refresh.
    /// </summary>
    private void OnSectionChanged(bool isOn)
    {
        if(isOn && hasInit)
        {
            foreach(EntityInfo2SectionToggleUI section in sectionMenuToggles)
            {
                // With a toggle group only one tab is on at a time, so the first match is the
                // newly selected tab. Updating currentSection before RefreshContent matters,
                // because RefreshContent reads it to pick sub panels and to remember the tab.
                if(section.mainTgl.isOn && currentSection != section.section)
                {
                    currentSection = section.section;
                    RefreshContent();

                    CloseHelpPanel();

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as OnSectionChanged, but it stops at the first toggle that is on whether or not
    /// it changed, and it has no hasInit guard.
    /// </summary>
    private void OnSubSectionChanged(bool isOn)
    {
        if(isOn)
        {
            foreach(EntityInfo2SectionToggleUI section in subSectionMenuToggles)
            {
                if(section.mainTgl.isOn)
                {
                    if(currentSubSection != section.section)
                    {
                        currentSubSection = section.section;
                        RefreshContent();

                        CloseHelpPanel();
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Leading and trailing spaces are dropped. An empty or whitespace-only entry, such as "   ",
    /// records no command and keeps the old name, but editing still ends. A valid name is recorded
    /// as a user command for the local player.
    /// </summary>
    private void EndNameEditing(string str)
    {
        string refinedStr = str.Trim();
        if(refinedStr.Length > 0)
        {
            Game.instance.RecordUserCommand(new ChangeEntityNameUserCommand(entity, refinedStr), Player.me);
            RefreshName();
        }
        CancelNameEditing();
    }
    /// <summary>
    /// Restores the read-only header: the input hides, the label and edit button show, and camera
    /// control is re-enabled. The selection is then cleared one frame later through a coroutine on
    /// CoreManager, which keeps working even when Close has just deactivated this object.
    /// </summary>
    private void CancelNameEditing()
    {
        nameIpt.gameObject.SetActive(false);
        nameLbl.gameObject.SetActive(true);
        editNameBtn.gameObject.SetActive(true);
        CameraManager.instance.SetEnabled(true);
        CoreManager.instance.StartCoroutine(CancelNameEditingCo());
    }

    /// <summary>
    /// Waits one frame so the input field's end-edit handling finishes first. It then deselects the
    /// field unless the event system is already in the middle of changing the selection.
    /// </summary>
    private IEnumerator CancelNameEditingCo()
    {
        yield return null;
        if(!EventSystem.current.alreadySelecting)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Editing is refused during replay playback and for entities that cannot be named. Camera
    /// control is turned off while the field has focus and turned back on by CancelNameEditing.
    /// </summary>
    private void StartNameEditing()
    {
        if(Game.instance.playbackMode == Game.PlaybackMode.REPLAY) return;
        if(!entity.CanSetName()) return;

        nameIpt.gameObject.SetActive(true);
        nameLbl.gameObject.SetActive(false);
        editNameBtn.gameObject.SetActive(false);
        CameraManager.instance.SetEnabled(false);
        nameIpt.text = entity.GetName();
        nameIpt.Select();
    }

    private void OnToggleCamera(bool isOn)
    {
        cameraImg.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Debug action: records a command that adds the resource chosen in the dropdown to the shown
    /// building, then refreshes the visible panels. The dropdown index maps straight into items, so
    /// InitGame must have filled both in the same order.
    /// </summary>
    private void AddItem()
    {
        Game.instance.RecordUserCommand(new DebugAddItemUserCommand(entity as Building, items[addItemDrp.value].typeId), Player.me);
        Refresh();
    }

    private void AddHopper()
    {
        if(entity.type == EntityInfo.Type.TRAIN)
        {
            Train train = entity as Train;
            Building dockedStation = train.dockedStation;
        }
    }

    private void ReturnToIdle()
    {
        if(entity.type == EntityInfo.Type.UNIT)
        {
            (entity as Unit).ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
        }
    }

    private void CheckJobs()
    {
        if(entity.type == EntityInfo.Type.UNIT)
        {
            if((entity as Unit).workerBuilding == null)
            {
                Debug.Log("ForceJobCheck not longer exists...");
            }
        }
    }

    private void CheckFire()
    {

    }

    /// <summary>
    /// With developer tools on, the entity uid is prefixed in brackets. For example, uid 42 named
    /// Farm shows as "[42] Farm"; otherwise the label shows just the name.
    /// </summary>
    private void RefreshName()
    {
        nameLbl.text = ((ResourceSingleton<DevTools>.Instance.isOn ? "[" + entity.uid + "] " : "") + entity.GetName());
    }

    /// <summary>
    /// Throws when no toggle is registered for the section, so callers should only pass sections
    /// that have a tab.
    /// </summary>
    public EntityInfo2SectionToggleUI GetSectionToggle(Section sectionType)
    {
        return sectionMenuToggleDict[sectionType];
    }

    /// <summary>
    /// Rebuilds the tab bar for the current entity. It resets all toggles, makes visible the tabs
    /// that apply to the entity's type and state, and picks a target section to reselect. It then
    /// scales the bar to fit and falls back to a per-type default tab when the target is not
    /// visible. Turning a toggle on usually calls RefreshContent through OnSectionChanged; if none
    /// did, the content is refreshed directly at the end.
    /// </summary>
    private void RefreshSectionMenu(bool isNewEntity = false)
    {
        foreach(EntityInfo2SectionToggleUI menu in sectionMenuToggles)
        {
            menu.Reset();
        }
        // RefreshContent sets this flag again when it runs during the selection below, which lets
        // the end of this method skip a redundant second refresh.
        hasRefreshContented = false;

        // Defaults to the tab shown now. Buildings and flags replace it with their remembered tab,
        // and other types keep it, so for example a unit stays on the same tab across rebuilds if
        // that tab is still visible.
        Section checkSection = currentSection;
        switch(entity.type)
        {
            case EntityInfo.Type.BUILDING:
                Building building = entity as Building;

                // A building being deconstructed shows only deconstruction and storage from this
                // block. The transport connections, summary and debug tabs below the else are
                // still added for every building.
                if(building.IsUnderDeconstruction())
                {
                    sectionMenuToggleDict[Section.BUILDING_DECONSTRUCTION].gameObject.SetActive(true);
                    sectionMenuToggleDict[Section.BUILDING_STORAGE].gameObject.SetActive(true);
                }
                else
                {
                    if(building.productionData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_PRODUCTION].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BUILDING_PRODUCTION].Init(building, ItemDemandBase.SourceType.Production);
                        sectionMenuToggleDict[Section.BUILDING_PRODUCTION_STATS].gameObject.SetActive(true);
                    }

                    sectionMenuToggleDict[Section.BUILDING_STORAGE].gameObject.SetActive(true);

                    // The structures tab appears only when at least one allowance is a plantable,
                    // tree or animal field. The loop stops at the first match. A null info or a
                    // null allowance list means no structures tab.
                    if(building.structuresData != null)
                    {
                        bool hasStructures = false;
                        List<BuildingStructureAllowanceDataInfo> structureAllowances = building.structuresData.GetInfo()?.structureAllowances;
                        if(structureAllowances != null)
                        {
                            foreach(BuildingStructureAllowanceDataInfo buildingStructureAllowanceData in structureAllowances)
                            {
                                StructureInfo structureInfo = Game.instance.codex.GetByTypeId<StructureInfo>(EntityInfo.Type.STRUCTURE, (byte)buildingStructureAllowanceData.structureTypeId);
                                if(structureInfo is PlantableFieldInfo || structureInfo is TreeFieldInfo || structureInfo is AnimalFieldInfo)
                                {
                                    hasStructures = true;
                                    break;
                                }
                            }
                        }
                        if(hasStructures)
                        {
                            sectionMenuToggleDict[Section.BUILDING_STRUCTURES].gameObject.SetActive(true);
                            sectionMenuToggleDict[Section.BUILDING_STRUCTURES].InitStructuresAlert(building.structuresData);
                        }
                        
                    }

                    if(building.IsUnderConstruction())
                    {
                        sectionMenuToggleDict[Section.BUILDING_CONSTRUCTION].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BUILDING_CONSTRUCTION].Init(building, ItemDemandBase.SourceType.Construction);
                    }

                    // Military and military log tabs require both a military building and an info
                    // that allows it to be attacked.
                    if(building.IsMilitaryBuilding() && building.militaryData.GetInfo().canBeAttacked)
                    {
                        sectionMenuToggleDict[Section.BUILDING_MILITARY].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BUILDING_MILITARY].Init(building, ItemDemandBase.SourceType.Military, ItemDemandBase.SourceType.Repair);
                        sectionMenuToggleDict[Section.BUILDING_MILITARY_LOGS].gameObject.SetActive(true);
                    }

                    // Research tabs are hidden while the building is still under construction,
                    // even for research buildings.
                    if(CustomEnumExt.IsResearchBuilding(building.typeId) && !building.IsUnderConstruction())
                    {
                        sectionMenuToggleDict[Section.BUILDING_TECH].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BUILDING_TECH].Init(building, ItemDemandBase.SourceType.Research);
                        sectionMenuToggleDict[Section.BUILDING_TECH_RESEARCH_STATS].gameObject.SetActive(true);
                    }

                    if(building.HasUpgrade())
                    {
                        sectionMenuToggleDict[Section.BUILDING_UPGRADE].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BUILDING_UPGRADE].Init(building, ItemDemandBase.SourceType.Upgrade);
                    }

                    if(building.typeId != BuildingID.Colony_Ship)
                    {
                        sectionMenuToggleDict[Section.BUILDING_LIFETIME_STATS].gameObject.SetActive(true);
                    }

                    if(building.IsHarbour() && !building.IsUnderConstruction())
                    {
                        sectionMenuToggleDict[Section.BUILDING_PORT_BOATS].gameObject.SetActive(true);
                    }


                    if(building.portExpeditionData != null && !building.IsUnderConstruction())
                    {
                        sectionMenuToggleDict[Section.BUILDING_PORT_COLONY_SHIP].gameObject.SetActive(true);
                    }

                    if(building.IsTrainStation() && !building.IsUnderConstruction())
                    {
                        sectionMenuToggleDict[Section.BUILDING_STATION_TRAINS].gameObject.SetActive(true);
                    }

                    // The colony colour tab is offered for the colony ship only when the game is
                    // not networked or has exactly one team.
                    if(building.typeId == BuildingID.Colony_Ship)
                    {
                        if(Game.instance.networkMode != Game.NetworkMode.NETWORKED || (Game.instance.playerManager.teams.Count == 1))
                        {
                            sectionMenuToggleDict[Section.BUILDING_HQ_COLONY_COLOUR].gameObject.SetActive(true);

                        }
                            
                    }

                    if(building.proximityBoostData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_PROXIMITY_BOOST].gameObject.SetActive(true);
                    }

                    if(building.IsTransportBuilding())
                    {
                        sectionMenuToggleDict[Section.BUILDING_EXPORT_TRANSPORT_RULES].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BUILDING_IMPORT_TRANSPORT_RULES].gameObject.SetActive(true);
                    }

                    if(building.boatyardDocksData != null)
                    {
                        sectionMenuToggleDict[Section.BOATYARD_DOCKS].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BOATYARD_DOCKS].Init(building, ItemDemandBase.SourceType.Boat_Construction);
                    }

                    if(building.tradeTerminalData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_TRADE_TERMINAL_ORDERS].gameObject.SetActive(true);
                    }

                    if(building.alliedTradeTerminalData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_ALLIED_TRADE_TERMINAL].gameObject.SetActive(true);
                    }


                    if(building.priorityLayersData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_PRIORITY_LAYERS].gameObject.SetActive(true);
                        // Tree planters get the forestry alert bound to their priority layer data.
                        // Every other building passes null to the same call.
                        if(CustomEnumExt.IsTreePlanter(building.typeId))
                        {
                            sectionMenuToggleDict[Section.BUILDING_PRIORITY_LAYERS].InitForestryAlert(building.priorityLayersData);
                        }
                        else
                        {
                            sectionMenuToggleDict[Section.BUILDING_PRIORITY_LAYERS].InitForestryAlert(null);
                        }
                    }

                    if(building.priorityEntitiesData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_PRIORITY_ENTITIES].gameObject.SetActive(true);
                        if(CustomEnumExt.IsChurch(building.typeId))
                        {
                            sectionMenuToggleDict[Section.BUILDING_PRIORITY_ENTITIES].InitChurchAlert(building.priorityEntitiesData);
                        }
                    }


                    if(building.resourceExchangeData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_RESOURCE_EXCHANGE_INCOMING].gameObject.SetActive(true);
                        sectionMenuToggleDict[Section.BUILDING_RESOURCE_EXCHANGE_OUTGOING].gameObject.SetActive(true);
                    }
                }

                

                sectionMenuToggleDict[Section.BUILDING_TRANSPORT_CONNECTIONS].gameObject.SetActive(true);

                sectionMenuToggleDict[Section.SUMMARY].gameObject.SetActive(true);

                // The storehouse debug tab is also shown in dev mode when the End key is held at
                // the moment this rebuild runs. It is not re-evaluated until the next rebuild.
                if(ResourceSingleton<DevTools>.Instance.isOn || (ResourceSingleton<DevTools>.Instance.isDevMode && Input.GetKey(KeyCode.End)))
                {
                    sectionMenuToggleDict[Section.DEBUG_STOREHOUSE].gameObject.SetActive(true);
                }

                if(ResourceSingleton<DevTools>.Instance.isOn)
                {
                    sectionMenuToggleDict[Section.BUILDING_DEBUG].gameObject.SetActive(true);
                    sectionMenuToggleDict[Section.TRANSPORT_CONNECTIONS].gameObject.SetActive(true);
                }

                // If this building type has no remembered tab, TryGetValue sets checkSection to
                // the default value, which is BUILDING_CONSTRUCTION. A new building under
                // construction is forced to that tab anyway.
                lastBuildingSectionMenuToggleDict.TryGetValue(building.typeId, out checkSection);
                if(building.IsUnderConstruction() && isNewEntity)
                {
                    checkSection = Section.BUILDING_CONSTRUCTION;
                }

                break;
            case EntityInfo.Type.BOAT:
                Boat boat = entity as Boat;

                // A transport boat always shows storage, plus exactly one of stops, colony ship or
                // ready. Stops win when the boat has any stops or is editing them; for example, a
                // colony ship with two stops shows the stops tab.
                TransportBoat transportBoat = boat as TransportBoat;
                if(transportBoat != null)
                {
                    sectionMenuToggleDict[Section.TRANSPORT_BOAT_STORAGE].gameObject.SetActive(true);
                    if(transportBoat.vehicleStops.Count > 0 || transportBoat.isModifyingVehicleStops)
                    {
                        sectionMenuToggleDict[Section.TRANSPORT_BOAT_STOPS].gameObject.SetActive(true);
                    }
                    else if(transportBoat.isColonyShip)
                    {
                        sectionMenuToggleDict[Section.TRANSPORT_BOAT_COLONY_SHIP].gameObject.SetActive(true);
                    }
                    else
                    {
                        sectionMenuToggleDict[Section.TRANSPORT_BOAT_READY].gameObject.SetActive(true);
                    }

                    if(ResourceSingleton<DevTools>.Instance.isOn)
                    {
                        sectionMenuToggleDict[Section.TRANSPORT_BOAT_DEBUG].gameObject.SetActive(true);
                    }
                }
                else if(boat is FishingBoat)
                {
                    sectionMenuToggleDict[Section.FISHING_BOAT].gameObject.SetActive(true);
                }
                


                break;
            case EntityInfo.Type.FLAG:
                sectionMenuToggleDict[Section.FLAG_STORAGE].gameObject.SetActive(true);
                sectionMenuToggleDict[Section.FLAG_RULES].gameObject.SetActive(true);

                if(ResourceSingleton<DevTools>.Instance.isOn)
                {
                    sectionMenuToggleDict[Section.FLAG_DEBUG].gameObject.SetActive(true);
                    sectionMenuToggleDict[Section.TRANSPORT_CONNECTIONS].gameObject.SetActive(true);
                }

                // Flags and road bridges both read the remembered flag tab. Road bridges never
                // write it, so they reuse whatever tab a flag last showed, and that only matches
                // if a visible bridge toggle has the same section.
                checkSection = lastFlagSectionMenuToggleSection;
                break;
            case EntityInfo.Type.ROAD_BRIDGE:
                sectionMenuToggleDict[Section.ROADBRIDGE_MAIN].gameObject.SetActive(true);
                checkSection = lastFlagSectionMenuToggleSection;
                break;
            case EntityInfo.Type.RESOURCE:
                if(ResourceSingleton<DevTools>.Instance.isOn)
                {
                    sectionMenuToggleDict[Section.ITEM_DEBUG].gameObject.SetActive(true); 
                }
                sectionMenuToggleDict[Section.ITEM_DETAILS].gameObject.SetActive(true);
                sectionMenuToggleDict[Section.SUMMARY].gameObject.SetActive(true);
                break;
            case EntityInfo.Type.UNIT:
                if(ResourceSingleton<DevTools>.Instance.isOn)
                {
                    sectionMenuToggleDict[Section.UNIT_DEBUG].gameObject.SetActive(true);
                }
                sectionMenuToggleDict[Section.UNIT_STATS].gameObject.SetActive(true);
                sectionMenuToggleDict[Section.SUMMARY].gameObject.SetActive(true);
                break;
            case EntityInfo.Type.TRACK:
                if(ResourceSingleton<DevTools>.Instance.isOn)
                {
                    sectionMenuToggleDict[Section.TRACK_DEBUG].gameObject.SetActive(true);
                }
                break;
            case EntityInfo.Type.TRAIN:
                sectionMenuToggleDict[Section.TRAIN_STOPS].gameObject.SetActive(true);
                sectionMenuToggleDict[Section.TRAIN_STORAGE].gameObject.SetActive(true);

                if(ResourceSingleton<DevTools>.Instance.isOn)
                {
                    sectionMenuToggleDict[Section.TRAIN_DEBUG].gameObject.SetActive(true);
                    sectionMenuToggleDict[Section.DEBUG_STOREHOUSE].gameObject.SetActive(true);
                }
                break;
            case EntityInfo.Type.NATURAL_RESOURCE:
                sectionMenuToggleDict[Section.SUMMARY].gameObject.SetActive(true);
                break;
            case EntityInfo.Type.FLORA:
                Flora flora = entity as Flora;
                if(flora.typeId == FloraID.Small_Runestone || flora.typeId == FloraID.Large_Runestone)
                {
                    sectionMenuToggleDict[Section.RUNESTONE_MAIN].gameObject.SetActive(true);
                }
                sectionMenuToggleDict[Section.SUMMARY].gameObject.SetActive(true);
                break;
        }
        // totalValidToggles counts visible toggles that match the target section, at most one per
        // toggle with that section. validSectionCount counts all visible tabs and drives the bar
        // scale below.
        int totalValidToggles = 0;
        int validSectionCount = 0;
        foreach(EntityInfo2SectionToggleUI toggle in sectionMenuToggles)
        {
            
            // Switching the target toggle on is what normally triggers RefreshContent through
            // OnSectionChanged, but only when its section differs from currentSection.
            if((toggle.gameObject.activeSelf) && (toggle.section == checkSection))
            {
                toggle.mainTgl.isOn = true;
                totalValidToggles++;
            }
            // Hidden toggles are forced off, so a tab that disappeared, such as construction after
            // completion, cannot stay selected while invisible.
            if(!toggle.gameObject.activeSelf)
            {
                toggle.mainTgl.isOn = false;
            }
            else
            {
                validSectionCount++;
            }
        }
        // Shrinks the tab bar so more tabs fit. 9 or more visible tabs give scale 0.805, exactly 8
        // give 0.9, and 7 or fewer keep full size.
        if(validSectionCount >= 9)
        {
            tabHolder.localScale = Vector3.one * 0.805f;
        }
        else if(validSectionCount >= 8)
        {
            tabHolder.localScale = Vector3.one * 0.9f;
        }
        else
        {
            tabHolder.localScale = Vector3.one;
        }
        
        // The remembered or current tab is not visible, so a default is chosen instead.
        if(totalValidToggles <= 0) //If no toggles were reset properly...
        {
            // Setting _NONE first guarantees that whichever toggle is switched on next differs
            // from currentSection, so OnSectionChanged will rebuild the content.
            currentSection = Section._NONE;
            bool wasDefaulted = false;

            if(entity.type == EntityInfo.Type.BOAT)
            {
                TransportBoat transportBoat = entity as TransportBoat;
                if(transportBoat != null)
                {
                    if(transportBoat.vehicleStops.Count > 0 || transportBoat.isModifyingVehicleStops)
                    {
                        sectionMenuToggleDict[Section.TRANSPORT_BOAT_STOPS].mainTgl.isOn = true;
                    }
                    else if(transportBoat.isColonyShip)
                    {
                        sectionMenuToggleDict[Section.TRANSPORT_BOAT_COLONY_SHIP].mainTgl.isOn = true;
                    }
                    else
                    {
                        sectionMenuToggleDict[Section.TRANSPORT_BOAT_READY].mainTgl.isOn = true;
                    }

                    wasDefaulted = true;
                }
                else if(entity is FishingBoat)
                {
                    sectionMenuToggleDict[Section.FISHING_BOAT].mainTgl.isOn = true;

                    wasDefaulted = true;
                }
                
            }
            else if(entity.type == EntityInfo.Type.TRAIN)
            {
                Train train = entity as Train;
                if(train != null)
                {
                    sectionMenuToggleDict[Section.TRAIN_STOPS].mainTgl.isOn = true;
                    wasDefaulted = true;
                }
            }
            else if(entity.type == EntityInfo.Type.BUILDING)
            {
                Building building = entity as Building;
                // Buildings get a type-specific default only when newly shown. The first matching
                // case in this order wins: construction, deconstruction, production, research,
                // attacking military, boatyard, harbour, station, storage, trade terminal,
                // proximity boost, allied terminal. Otherwise the first visible tab is used.
                if(isNewEntity)
                {
                    if(building.IsUnderConstruction())
                    {
                        sectionMenuToggleDict[Section.BUILDING_CONSTRUCTION].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.IsUnderDeconstruction())
                    {
                        sectionMenuToggleDict[Section.BUILDING_DECONSTRUCTION].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.productionData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_PRODUCTION].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.techResearchData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_TECH].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.IsAttackingMilitaryBuilding())
                    {
                        sectionMenuToggleDict[Section.BUILDING_MILITARY].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.boatyardDocksData != null)
                    {
                        sectionMenuToggleDict[Section.BOATYARD_DOCKS].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.IsHarbour())
                    {
                        sectionMenuToggleDict[Section.BUILDING_PORT_BOATS].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.IsTrainStation())
                    {
                        sectionMenuToggleDict[Section.BUILDING_STATION_TRAINS].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.IsStorageBuilding())
                    {
                        sectionMenuToggleDict[Section.BUILDING_STORAGE].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.tradeTerminalData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_TRADE_TERMINAL_ORDERS].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.proximityBoostData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_PROXIMITY_BOOST].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                    else if(building.alliedTradeTerminalData != null)
                    {
                        sectionMenuToggleDict[Section.BUILDING_ALLIED_TRADE_TERMINAL].mainTgl.isOn = true;
                        wasDefaulted = true;
                    }
                }
            }
            else if(entity.type == EntityInfo.Type.RESOURCE)
            {
                sectionMenuToggleDict[Section.ITEM_DETAILS].mainTgl.isOn = true;
                wasDefaulted = true;
            }
            else if(entity.type == EntityInfo.Type.FLORA)
            {
                Flora flora = entity as Flora;
                if(flora is Runestone)
                {
                    sectionMenuToggleDict[Section.RUNESTONE_MAIN].mainTgl.isOn = true;
                    wasDefaulted = true;
                }
            }


            // Last resort: the first visible toggle in inspector list order is selected, which
            // need not be the leftmost tab on screen.
            if(!wasDefaulted)
            {
                foreach(EntityInfo2SectionToggleUI toggle in sectionMenuToggles)
                {
                    if(toggle.gameObject.activeSelf)
                    {
                        toggle.mainTgl.isOn = true;
                        break;
                    } 
                }
            }
        }


        // Covers the case where the selected tab did not change, for example a building state
        // update that keeps the same tab. No toggle event fires then, so the content is rebuilt
        // here to match the new menu.
        if(!hasRefreshContented)
        {
            RefreshContent();
        }
    }

    /// <summary>
    /// Call once per loaded game before using the debug add-item button. It fills the dropdown with
    /// resource names in codex order and selects the first one.
    /// </summary>
    public void InitGame()
    {
        items = Game.instance.codex.GetResourceInfos();
        addItemDrp.options.Clear();
        for(int i = 0; i < items.Count; i++)
        {
            ResourceInfo resourceInfo = items[i];
            addItemDrp.options.Add(new Dropdown.OptionData(resourceInfo.GetName()));
        }
        addItemDrp.value = 0;
    }

    /// <summary>
    /// Game teardown. Every sub panel in the inspector list is closed and uninitialised whether or
    /// not it is shown, tabs are reset, the blessing and command panels are released, and side
    /// panels are closed. The final Close is skipped while the panel is marked not closeable.
    /// </summary>
    public void UnInitGame()
    {
        foreach(EntitySubInfoUI subInfo in subInfoPanels)
        {
            subInfo.Close();
            subInfo.UnInitGame();
        }

        foreach(EntityInfo2SectionToggleUI menu in sectionMenuToggles)
        {
            menu.Reset();
        }
        blessingUI.UnInit();
        commandPanelUI.UnInit();
        CloseSidePanels();
        Close();
    }

    /// <summary>
    /// If the shown entity is destroyed, the panel closes, and Close detaches this handler too.
    /// </summary>
    private void Entity_onDestroyed(Entity entity)
    {
        Close();
    }

    /// <summary>
    /// Closes the shown sub panels from last to first and empties the list. The panels stay in
    /// subInfoPanels and can be reused by the next RefreshContent.
    /// </summary>
    private void ClearSubInfos()
    {
        int i = subInfos.Count;
        while(i-- > 0)
        {
            subInfos[i].Close();
        }
        subInfos.Clear();

        
    }

    /// <summary>
    /// Runs on CoreManager so the scroll can be applied even from code that is about to change this
    /// object's state. In a ScrollRect, 1 is the top and 0 the bottom.
    /// </summary>
    public void ScrollToPosition(float pos)
    {
        CoreManager.instance.StartCoroutine(ScrollToPositionCo(pos));
    }

    /// <summary>
    /// The position is set now and again one frame later, so the requested scroll still holds after
    /// a layout pass on new content changes it in between.
    /// </summary>
    private IEnumerator ScrollToPositionCo(float pos)
    {
        mainContentScr.verticalNormalizedPosition = pos;
        yield return null;
        mainContentScr.verticalNormalizedPosition = pos;
    }

    public void SetSubHeaderTitle(string title)
    {
        subHeaderLbl.text = title;
    }

    /// <summary>
    /// Rebuilds the content area for currentSection. It drops the selected item highlight, updates
    /// the command panel, sub header and header buttons, and remembers the tab for this building
    /// type or for flags. It then initialises the sub panels the section needs and swaps them in.
    /// Sections with no case, such as _NONE, produce an empty content area.
    /// </summary>
    private void RefreshContent()
    {
        hasRefreshContented = true;

        // Reused list: it ends up holding exactly the sub panels the current section needs, and
        // the swap step below compares it with what is shown.
        newSubInfos.Clear();

        if(selectedItem != null)
        {
            SetItemHighlight(selectedItem, false);
            selectedItem = null;
        }

        // The command panel is re-initialised on every content refresh, so it always follows the
        // current section.
        commandPanelUI.Init(entity, currentSection);
        SetSubHeaderTitle(Lexicon.GetEntityPanelSubHeader(currentSection));
        copyBtn.gameObject.SetActive(copyPasteDict.Contains(currentSection));
        pasteBtn.gameObject.SetActive(copyPasteDict.Contains(currentSection));
        helpBtn.gameObject.SetActive(sectionHelpDict.ContainsKey(currentSection));

        // Recording happens on every refresh, not only on a user click, so automatic defaults
        // picked by RefreshSectionMenu are remembered too.
        if(entity.type == EntityInfo.Type.BUILDING)
        {
            lastBuildingSectionMenuToggleDict[(entity as Building).typeId] = currentSection;
        }
        else if(entity.type == EntityInfo.Type.FLAG)
        {
            lastFlagSectionMenuToggleSection = currentSection;
        }

        Building building;
        // Each case calls Init with the entity cast to the type that sub panel expects and queues
        // the panel. A section shown for the wrong entity type passes null from the cast, so
        // RefreshSectionMenu must only show tabs that fit the entity.
        switch(currentSection)
        {
            case Section.BUILDING_PRODUCTION:
                building = entity as Building;
                productionUI.Init(building);

                newSubInfos.Add(productionUI);
                break;
            case Section.BUILDING_STORAGE:
                building = entity as Building;
                storageUI.Init(building);
                newSubInfos.Add(storageUI);
                break;
            case Section.BUILDING_STRUCTURES:
                building = entity as Building;
                structuresUI.Init(building);
                newSubInfos.Add(structuresUI);

                // Replaces the <x> placeholder with the plural name of the first allowance's
                // structure type. This needs at least one allowance, which holds because
                // RefreshSectionMenu only shows this tab when one allowance is a field type.
                SetSubHeaderTitle(Lexicon.GetEntityPanelSubHeader(currentSection).Replace("<x>",Lexicon.GetPluralName(building.structuresData.GetInfo().structureAllowances[0].structureTypeId)));
                break;
            case Section.BUILDING_CONSTRUCTION:
                building = entity as Building;
                // The construction panel is only added while the building is still under
                // construction. Otherwise the section stays selected with empty content until the
                // menu is rebuilt by the state change.
                if(building.IsUnderConstruction())
                {
                    constructionUI.Init(building);
                    newSubInfos.Add(constructionUI);
                }
                break;
            case Section.BUILDING_DECONSTRUCTION:
                building = entity as Building;
                if(building.IsUnderDeconstruction())
                {
                    deconstructionUI.Init(building);
                    newSubInfos.Add(deconstructionUI);
                }
                break;
            case Section.BUILDING_MILITARY:
                militaryUI.Init(entity as Building);
                newSubInfos.Add(militaryUI);
                break;
            case Section.BUILDING_MILITARY_LOGS:
                militaryLogsUI.Init(entity as Building);
                newSubInfos.Add(militaryLogsUI);
                break;
            case Section.BUILDING_TECH:
                techResearchUI.Init(entity as Building);
                newSubInfos.Add(techResearchUI);
                break;
            case Section.BUILDING_UPGRADE:
                upgradeUI.Init(entity as Building);
                newSubInfos.Add(upgradeUI);
                break;
            case Section.BUILDING_LIFETIME_STATS:
                buildingLifetimeStatsUI.Init(entity as Building);
                newSubInfos.Add(buildingLifetimeStatsUI);
                break;
            case Section.BUILDING_PORT_BOATS:
                portBoatsUI.Init(entity as Building);
                newSubInfos.Add(portBoatsUI);
                break;
            case Section.BUILDING_PORT_COLONY_SHIP:
                portExpeditionUI.Init(entity as Building);
                newSubInfos.Add(portExpeditionUI);
                break;
            case Section.BUILDING_STATION_TRAINS:
                stationTrainsUI.Init(entity as Building);
                newSubInfos.Add(stationTrainsUI);
                break;
            case Section.BOATYARD_DOCKS:
                boatyardDocksUI.Init(entity as Building);
                newSubInfos.Add(boatyardDocksUI);
                break;
            case Section.BUILDING_TRADE_TERMINAL_ORDERS:
                tradeTerminalSellingUI.Init(entity as Building);
                newSubInfos.Add(tradeTerminalSellingUI);
                break;
            case Section.BUILDING_ALLIED_TRADE_TERMINAL:
                alliedTradeTerminalUI.Init(entity as Building);
                newSubInfos.Add(alliedTradeTerminalUI);
                break;
            case Section.BUILDING_PRIORITY_LAYERS:
                priorityLayersUI.Init(entity as Building);
                newSubInfos.Add(priorityLayersUI);
                break;
            case Section.BUILDING_PRIORITY_ENTITIES:
                priorityEntitiesUI.Init(entity as Building);
                newSubInfos.Add(priorityEntitiesUI);
                break;
            case Section.BUILDING_PRODUCTION_STATS:
                productionStatsUI.Init(entity as Building);
                newSubInfos.Add(productionStatsUI);
                break;
            case Section.BUILDING_TECH_RESEARCH_STATS:
                techResearchStatsUI.Init(entity as Building);
                newSubInfos.Add(techResearchStatsUI);
                break;
            case Section.BUILDING_TRANSPORT_CONNECTIONS:
                buildingTransportConnectionsUI.Init(entity);
                newSubInfos.Add(buildingTransportConnectionsUI);
                break;
            case Section.TRANSPORT_BOAT_READY:
                transportBoatReadyUI.Init(entity as TransportBoat);
                newSubInfos.Add(transportBoatReadyUI);
                break;
            case Section.TRANSPORT_BOAT_STOPS:
                transportVehicleStopsUI.Init(entity as TransportBoat, null);
                newSubInfos.Add(transportVehicleStopsUI);
                break;
            case Section.TRANSPORT_BOAT_STORAGE:
                transportBoatStorageUI.Init(entity as TransportBoat);
                newSubInfos.Add(transportBoatStorageUI);
                break;
            case Section.TRANSPORT_BOAT_COLONY_SHIP:
                transportBoatColonyShipUI.Init(entity as TransportBoat);
                newSubInfos.Add(transportBoatColonyShipUI);
                break;
            case Section.TRANSPORT_BOAT_DEBUG:
                transportBoatDebugUI.Init(entity as TransportBoat);
                newSubInfos.Add(transportBoatDebugUI);
                break;
            case Section.FISHING_BOAT:
                fishingBoatUI.Init(entity as FishingBoat);
                newSubInfos.Add(fishingBoatUI);
                break;
            // The flag rules panel takes either a flag or a building, with the other argument
            // null. Any other entity type still queues the panel without calling Init.
            case Section.FLAG_RULES:
                if(entity is Flag)
                {
                    flagRulesUI.Init(entity as Flag, null);
                }
                else if(entity is Building)
                {
                    flagRulesUI.Init(null, entity as Building);
                }
                

                newSubInfos.Add(flagRulesUI);
                break;
            case Section.ROADBRIDGE_MAIN:
                roadBridgeMainUI.Init(entity as RoadBridge);

                newSubInfos.Add(roadBridgeMainUI);
                break;
            // Export and import tabs share one panel. Only the direction passed to Init differs.
            case Section.BUILDING_EXPORT_TRANSPORT_RULES:
                buildingTransportRulesUI.Init(entity as Building, TransportRuleDirection.Outgoing);
                newSubInfos.Add(buildingTransportRulesUI);
                break;
            case Section.BUILDING_IMPORT_TRANSPORT_RULES:
                buildingTransportRulesUI.Init(entity as Building, TransportRuleDirection.Incoming);
                newSubInfos.Add(buildingTransportRulesUI);
                break;
            case Section.BUILDING_PROXIMITY_BOOST:
                proximityBoostRulesUI.Init(entity as Building);
                newSubInfos.Add(proximityBoostRulesUI);
                break;
            case Section.BUILDING_HQ_COLONY_COLOUR:
                colonyColourUI.Init(entity as Building);
                newSubInfos.Add(colonyColourUI);
                break;
            case Section.FLAG_STORAGE:
                flagStorageUI.Init(entity as Flag);
                newSubInfos.Add(flagStorageUI);
                break;
            case Section.TRANSPORT_CONNECTIONS:
                debugTransportConnectionsUI.Init(entity);
                newSubInfos.Add(debugTransportConnectionsUI);
                break;
            case Section.FLAG_DEBUG:
                debugFlagUI.Init(entity as Flag);
                newSubInfos.Add(debugFlagUI);
                break;
            case Section.ITEM_DEBUG:
                debugItemDetailsUI.Init(entity as Item);
                newSubInfos.Add(debugItemDetailsUI);
                break;
            // Unit debug shows two panels, the unit debug panel and the locomotor debug panel for
            // the entity's locomotor data.
            case Section.UNIT_DEBUG:
                debugUnitUI.Init(entity as Unit);
                newSubInfos.Add(debugUnitUI);
                debugLocomotorUI.Init(entity.locomotorData);
                newSubInfos.Add(debugLocomotorUI);
                break;
            case Section.UNIT_STATS:
                unitStatsUI.Init(entity as Unit);
                newSubInfos.Add(unitStatsUI);
                break;
            case Section.RUNESTONE_MAIN:
                runestoneMainUI.Init(entity as Runestone);
                newSubInfos.Add(runestoneMainUI);
                break;
            case Section.TRAIN_READY:
                trainReadyUI.Init(entity as Train);
                newSubInfos.Add(trainReadyUI);
                break;
            case Section.TRAIN_STOPS:
                transportVehicleStopsUI.Init(null, entity as Train);
                newSubInfos.Add(transportVehicleStopsUI);
                break;
            case Section.TRAIN_STORAGE:
                trainStorageUI.Init(entity as Train);
                newSubInfos.Add(trainStorageUI);
                break;
            case Section.TRAIN_DEBUG:
                trainDebugUI.Init(entity as Train);
                newSubInfos.Add(trainDebugUI);
                break;
            case Section.TRACK_DEBUG:
                debugTrackUI.Init(entity as Track);
                newSubInfos.Add(debugTrackUI);
                break;
            // Building debug always shows the demand and state panels. Timestamp and military
            // panels are added only when the entity has timestamp data or is a military building.
            case Section.BUILDING_DEBUG:
                building = entity as Building;
                debugBuildingDemandsUI.Init(building);
                newSubInfos.Add(debugBuildingDemandsUI);

                debugStateUI.Init(building);
                newSubInfos.Add(debugStateUI);


                if(entity.timestampData != null)
                {
                    debugTimestampsUI.Init(building);
                    newSubInfos.Add(debugTimestampsUI);
                }

                if(building.IsMilitaryBuilding())
                {
                    debugMilitaryUI.Init(building);
                    newSubInfos.Add(debugMilitaryUI);
                }
                break;
            case Section.ITEM_DETAILS:
                itemDetailsUI.Init(entity as Item);
                newSubInfos.Add(itemDetailsUI);
                break;
            case Section.SUMMARY:
                summaryUI.Init(entity);
                newSubInfos.Add(summaryUI);
                break;
            case Section.DEBUG_STOREHOUSE:
                debugStorehouseUI.Init(entity);
                newSubInfos.Add(debugStorehouseUI);
                break;
            case Section.BUILDING_RESOURCE_EXCHANGE_INCOMING:
                resourceExchangeIncomingUI.Init(entity as Building);
                newSubInfos.Add(resourceExchangeIncomingUI);
                break;
            case Section.BUILDING_RESOURCE_EXCHANGE_OUTGOING:
                resourceExchangeOutgoingUI.Init(entity as Building);
                newSubInfos.Add(resourceExchangeOutgoingUI);
                break;
        }
        


        // Panels that are needed by both the old and the new section stay open. Only those missing
        // from the new list are closed, which avoids closing and reopening shared panels such as
        // the vehicle stops panel.
        int i = subInfos.Count; //Remove subinfos that aren't required for this new section
        while(i-- > 0)
        {
            if(!newSubInfos.Contains(subInfos[i]))
            {
                subInfos[i].Close();
            }
        }
        subInfos.Clear();

        //Add subinfo
        i = 0;
        // Each needed panel is parented under the content holder, refreshed once straight away,
        // and added to subInfos in the order the switch queued them. subInfos therefore matches
        // exactly what is now shown.
        for(; i < newSubInfos.Count; i++) //Add subinfos that are required for this section
        {
            EntitySubInfoUI sub = newSubInfos[i];
            sub.transform.SetParent(contentHolder);
            sub.Refresh();
            subInfos.Add(sub);
        }
    }

    /// <summary>
    /// Moves to the next visible tab in on-screen order, wrapping around. Toggles are placed into a
    /// 100-slot array by sibling index, so a toggle with sibling index 100 or above throws. For
    /// example, with visible tabs at indices 2, 5 and 7 and tab 7 selected, the first pass finds
    /// nothing after it and the second pass selects tab 2.
    /// </summary>
    public void AdvanceSubInfo()
    {
        EntityInfo2SectionToggleUI[] toggles = new EntityInfo2SectionToggleUI[100];

        foreach(EntityInfo2SectionToggleUI toggle in sectionMenuToggles)
        {
            // Sibling index gives the order the tabs are drawn in, which can differ from the
            // inspector list order.
            toggles[toggle.transform.GetSiblingIndex()] = toggle;
        }

        int i = 0;
        bool isOnFound = false;
        bool hasBeenUpdated = false;
        // After the selected tab is found, the first later toggle whose GameObject is active is
        // switched on. Hidden toggles in between are skipped.
        while(i < 100)
        {
            EntityInfo2SectionToggleUI toggle = toggles[i];
            i++;
            if(toggle == null) continue;
            if(isOnFound && toggle.gameObject.activeSelf)
            {
                toggle.mainTgl.isOn = true;
                hasBeenUpdated = true;
                break;
            }
            if(toggle.mainTgl.isOn)
            {
                isOnFound = true;
                continue;
            }
        }

        // Nothing was selected after the current tab, because it was the last visible one or no
        // tab was on. The first visible tab by sibling index is selected instead.
        if(!hasBeenUpdated)
        {
            i = 0;
            while(i < 100)
            {
                EntityInfo2SectionToggleUI toggle = toggles[i];
                i++;
                if(toggle == null) continue;
                if(toggle.gameObject.activeSelf)
                {
                    toggle.mainTgl.isOn = true;
                    break;
                }
            }
        }
        
    }

    /// <summary>
    /// Only called while a building is shown; the route layer work itself is done by the building.
    /// </summary>
    private void DrawBuildingFlagRoutes()
    {
        Building building = entity as Building;

        building.UpdateFlagRouteLayers();
    }

    /// <summary>
    /// Called by the refresh loop and by AddItem. It refreshes every shown sub panel, then the
    /// primary side panel. The secondary side panel is refreshed only when a primary one is open.
    /// </summary>
    private void Refresh()
    {
        int subInfosCount = subInfos.Count;
        for(int i = 0; i < subInfosCount; i++)
        {
            subInfos[i].Refresh();
        }

        if(currentSidePanelUI != null)
        {
            currentSidePanelUI.CustomRefresh();

            if(currentSubSidePanelUI != null)
            {
                currentSubSidePanelUI.CustomRefresh();
            }
        }
    }

    /// <summary>
    /// Closes every side panel whether or not it is open and forgets both current references. Each
    /// Open method below calls this first, so at most one primary side panel is open at a time.
    /// </summary>
    public void CloseSidePanels()
    {
        sidePanelUI.Close();
        selectExportBuildingSidePanelUI.Close();
        selectImportBuildingSidePanelUI.Close();
        selectFlagTransportRuleSidePanelUI.Close();
        selectBuildingTransportRuleSidePanelUI.Close();
        selectNaturalResourceSidePanelUI.Close();
        selectTreeSidePanelUI.Close();
        selectTradeTerminalSellingRuleSidePanelUI.Close();
        selectTradeTerminalPurchaseOrderSidePanelUI.Close();
        selectTradeTerminalSupplyRuleSidePanelUI.Close();
        selectMarketContractSidePanelUI.Close();
        selectAlliedTradeTerminalContributionRuleSidePanelUI.Close();
        selectAlliedTradeTerminalWithdrawalOrderSidePanelUI.Close();
        selectMilitaryTargetSidePanelUI.Close();
        selectExpeditionPortSidePanelUI.Close();
        selectVehicleStopBuildingSidePanelUI.Close();
        selectVehicleStopTransportRulesSidePanelUI.Close();
        selectVehicleStopTransportRuleResourceTypeSidePanelUI.Close();
        selectBoatSidePanelUI.Close();
        createResourcesSidePanelUI.Close();
        selectExpeditionSidePanelUI.Close();
        selectRoadBridgeConstructionDepotSidePanelUI.Close();
        selectResourceExchangeRequestSidePanelUI.Close();
        currentSidePanelUI = null;
        currentSubSidePanelUI = null;
    }

    /// <summary>
    /// All the Open methods follow the same pattern: close every side panel, open one with its
    /// data, and record it as currentSidePanelUI so the refresh loop keeps it up to date.
    /// </summary>
    public void OpenSidePanel(BuildingStorageData buildingStorageData)
    {
        CloseSidePanels();
        sidePanelUI.Open(buildingStorageData);
        currentSidePanelUI = sidePanelUI;
    }

    public void OpenSelectExportBuildingSidePanel(Building building)
    {
        CloseSidePanels();
        selectExportBuildingSidePanelUI.Open(building);
        currentSidePanelUI = selectExportBuildingSidePanelUI;
    }

    public void OpenSelectImportBuildingSidePanel(Building building, EntityStorageData.StorageType storageType)
    {
        CloseSidePanels();
        selectImportBuildingSidePanelUI.Open(building, storageType);
        currentSidePanelUI = selectImportBuildingSidePanelUI;
    }

    public void OpenSelectEntityTransportRuleSidePanel(TransportConnection transportConnection)
    {
        CloseSidePanels();
    }

    public void OpenSelectFlagTransportRuleSidePanel(Flag flag, Building building, TransportRuleType transportRuleType)
    {
        CloseSidePanels();
        selectFlagTransportRuleSidePanelUI.Open(flag, building, transportRuleType);
        currentSidePanelUI = selectFlagTransportRuleSidePanelUI;
    }

    public void OpenSelectBuildingTransportRuleSidePanel(Building building, TransportRuleType transportRuleType, TransportRuleDirection transportRuleDirection)
    {
        CloseSidePanels();
        selectBuildingTransportRuleSidePanelUI.Open(building, transportRuleType, transportRuleDirection);
        currentSidePanelUI = selectBuildingTransportRuleSidePanelUI;
    }


    public void OpenSelectNaturalResourceSidePanel(Building building)
    {
        CloseSidePanels();
        selectNaturalResourceSidePanelUI.Open(building);
        currentSidePanelUI = selectNaturalResourceSidePanelUI;
    }

    public void OpenSelectTreeSidePanel(Building forestry)
    {
        CloseSidePanels();
        selectTreeSidePanelUI.Open(forestry);
        currentSidePanelUI = selectTreeSidePanelUI;
    }


    public void OpenSelectTradeTerminalPurchaseOrderPanel(BuildingTradeTerminalData tradeTerminalData)
    {
        CloseSidePanels();
        selectTradeTerminalPurchaseOrderSidePanelUI.Open(tradeTerminalData);
        currentSidePanelUI = selectTradeTerminalPurchaseOrderSidePanelUI;
    }

    public void OpenSelectTradeTerminalSellingRulePanel(BuildingTradeTerminalData tradeTerminalData)
    {
        CloseSidePanels();
        selectTradeTerminalSellingRuleSidePanelUI.Open(tradeTerminalData);
        currentSidePanelUI = selectTradeTerminalSellingRuleSidePanelUI;
    }

    public void OpenSelectTradeTerminalSupplyRulePanel(BuildingTradeTerminalData tradeTerminalData)
    {
        CloseSidePanels();
        selectTradeTerminalSupplyRuleSidePanelUI.Open(tradeTerminalData);
        currentSidePanelUI = selectTradeTerminalSupplyRuleSidePanelUI;
    }

    public void OpenSelectMarketContractPanel(Building tradeTerminal)
    {
        CloseSidePanels();
        selectMarketContractSidePanelUI.Open(tradeTerminal);
        currentSidePanelUI = selectMarketContractSidePanelUI;
    }

    public void OpenSelectMilitaryTargetSidePanel(Building building)
    {
        CloseSidePanels();
        selectMilitaryTargetSidePanelUI.Open(building);
        currentSidePanelUI = selectMilitaryTargetSidePanelUI;
    }

    public void OpenSelectTradeAlliedTerminalContributionRulePanel(BuildingAlliedTradeTerminalData alliedTradeTerminalData)
    {
        CloseSidePanels();
        selectAlliedTradeTerminalContributionRuleSidePanelUI.Open(alliedTradeTerminalData);
        currentSidePanelUI = selectAlliedTradeTerminalContributionRuleSidePanelUI;
    }

    public void OpenSelectTradeAlliedTerminalWithdrawalRulePanel(BuildingAlliedTradeTerminalData alliedTradeTerminalData)
    {
        CloseSidePanels();
        selectAlliedTradeTerminalWithdrawalOrderSidePanelUI.Open(alliedTradeTerminalData);
        currentSidePanelUI = selectAlliedTradeTerminalWithdrawalOrderSidePanelUI;
    }

    public void OpenSelectResourceExchangeYardRequestPanel(BuildingResourceExchangeData resourceExchangeData)
    {
        CloseSidePanels();
        selectResourceExchangeRequestSidePanelUI.Open(resourceExchangeData);
        currentSidePanelUI = selectResourceExchangeRequestSidePanelUI;
    }

    public void OpenSelectExpeditionPortSidePanel(TransportBoat boat)
    {
        CloseSidePanels();
        selectExpeditionPortSidePanelUI.Open(boat);
        currentSidePanelUI = selectExpeditionPortSidePanelUI;
    }


    public void OpenSelectVehicleStopBuildingSidePanel(TransportBoat boat, Train train)
    {
        CloseSidePanels();
        selectVehicleStopBuildingSidePanelUI.Open(boat, train);
        currentSidePanelUI = selectVehicleStopBuildingSidePanelUI;
    }

    /// <summary>
    /// Closing the stop-building picker also tells the vehicle stops panel that the picker closed,
    /// and clears the primary reference.
    /// </summary>
    public void CloseSelectVehicleStopBuildingSidePanel()
    {
        selectVehicleStopBuildingSidePanelUI.Close();
        transportVehicleStopsUI.OnSelectVehicleStopSidePanelClosed();
        currentSidePanelUI = null;
    }

    public void OpenSelectVehicleStopTransportRulesSidePanel(TransportBoat boat, Train train, bool isModifyingRoute, VehicleStop vehicleStop)
    {
        CloseSidePanels();
        selectVehicleStopTransportRulesSidePanelUI.Open(boat, train, isModifyingRoute, vehicleStop);
        currentSidePanelUI = selectVehicleStopTransportRulesSidePanelUI;
    }

    /// <summary>
    /// The resource-type sub panel is closed first, because it belongs on top of the transport
    /// rules panel and should not outlive it.
    /// </summary>
    public void CloseSelectVehicleStopTransportRulesSidePanel()
    {
        CloseSelectVehicleStopTransportRuleResourceTypeSidePanel();
        selectVehicleStopTransportRulesSidePanelUI.Close();
        currentSidePanelUI = null;
    }

    /// <summary>
    /// Unlike the other Open methods, this one does not close anything. It stacks a secondary panel
    /// on top of the open transport rules panel, and the refresh loop refreshes it only while that
    /// primary panel is set.
    /// </summary>
    public void OpenSelectVehicleStopTransportRuleResourceTypeSidePanel(TransportBoat boat, Train train, bool isModifyingRoute, VehicleStop vehicleStop, TransportRuleType transportRuleType)
    {
        selectVehicleStopTransportRuleResourceTypeSidePanelUI.Open(boat, train, isModifyingRoute, vehicleStop, transportRuleType);
        currentSubSidePanelUI = selectVehicleStopTransportRuleResourceTypeSidePanelUI;
    }

    public void CloseSelectVehicleStopTransportRuleResourceTypeSidePanel()
    {
        selectVehicleStopTransportRuleResourceTypeSidePanelUI.Close();
        currentSubSidePanelUI = null;
    }

    public void OpenSelectBoatSidePanel(Building boatyard)
    {
        CloseSidePanels();
        selectBoatSidePanelUI.Open(boatyard);
        currentSidePanelUI = selectBoatSidePanelUI;
    }

    public void OpenResourceCreationSidePanel(BuildingStorageData buildingStorageData)
    {
        CloseSidePanels();
        createResourcesSidePanelUI.Open(buildingStorageData);
        currentSidePanelUI = createResourcesSidePanelUI;
    }

    public void OpenSelectExpeditionTypeSidePanel(Building harbour)
    {
        CloseSidePanels();
        selectExpeditionSidePanelUI.Open(harbour);
        currentSidePanelUI = selectExpeditionSidePanelUI;
    }

    public void OpenSelectRoadBridgeConstructionDepotSidePanel(RoadBridge roadBridge)
    {
        CloseSidePanels();
        selectRoadBridgeConstructionDepotSidePanelUI.Open(roadBridge);
        currentSidePanelUI = selectRoadBridgeConstructionDepotSidePanelUI;
    }

    /// <summary>
    /// Highlights every item destined for this storage and marks the currently selected one as
    /// selected. It clears the route overlay manager first, so calling it for several storages in a
    /// row clears the overlay each time.
    /// </summary>
    private void RefreshAllItemHighlights(BuildingStorageData storageData)
    {
        // ReusableData.tempItems is a shared scratch list. It is cleared before it is filled, and
        // its contents are only valid until the next user of that list clears it.
        ReusableData.tempItems.Clear();
        storageData.GetAllDestinedItems(ReusableData.tempItems);

        int i = ReusableData.tempItems.Count;

        GameRender.instance.floorRender.routeOverlayRenderManager.Clear();

        Item flooritemCheck;
        while(i-- > 0)
        {
            flooritemCheck = ReusableData.tempItems[i];
            AddItemHighlight(flooritemCheck, flooritemCheck == selectedItem);
        }
    }

    /// <summary>
    /// Waits one frame before highlighting. It runs on CoreManager from
    /// IncomingStorage_onExpectItemChanged, which starts it when an item becomes expected.
    /// </summary>
    private IEnumerator AddItemHighlightCo(Item item, bool isSelected)
    {
        yield return null;

        AddItemHighlight(item, isSelected);
    }

    /// <summary>
    /// Adds the overlay only when the item currently has a render. The item is tracked in
    /// activeHighlightItemHash only when an overlay was actually returned, so
    /// RemoveAllItemHighlights can find it later.
    /// </summary>
    private void AddItemHighlight(Item item, bool isSelected)
    {
        EntityRender entityRender;
        if(item.TryGetRender(out entityRender))
        {
            InWorldItemHighlighterOverlayUI highlighter = (entityRender as ItemRender).AddHighlighterOverlay(item, isSelected);
            if(highlighter != null)
            {
                activeHighlightItemHash.Add(item);
            }
        }
    }

    /// <summary>
    /// Re-applies the overlay with the given selected flag. SetSelectedItem calls it with false for
    /// the previous item and true for the new one.
    /// </summary>
    private void SetItemHighlight(Item item, bool isSelected)
    {
        EntityRender entityRender;
        if(item.TryGetRender(out entityRender))
        {
            InWorldItemHighlighterOverlayUI highlighter = (entityRender as ItemRender).AddHighlighterOverlay(item, isSelected);
            if(highlighter != null)
            {
                activeHighlightItemHash.Add(item);
            }
        }
    }

    /// <summary>
    /// Every item given an overlay while this panel is bound. RemoveAllItemHighlights uses it as a
    /// second pass and then empties it.
    /// </summary>
    private HashSet<Item> activeHighlightItemHash = new HashSet<Item>();

    /// <summary>
    /// Removes overlays from items still destined for this storage, then from every item tracked in
    /// the set. Close calls it once per storage, so the set is emptied on the first call and the
    /// route overlay manager is cleared each time.
    /// </summary>
    private void RemoveAllItemHighlights(BuildingStorageData storageData)
    {
        ReusableData.tempItems.Clear();
        storageData.GetAllDestinedItems(ReusableData.tempItems);

        int i = ReusableData.tempItems.Count;

        while(i-- > 0)
        {
            //Do a list check to make sure that the items are cleaned up
            activeHighlightItemHash.Remove(ReusableData.tempItems[i]);

            RemoveItemHighlight(ReusableData.tempItems[i]);
        }

        //Double check the itemHash incase some items were missed (items move around while we're running this function...
        foreach(Item item in activeHighlightItemHash)
        {
            RemoveItemHighlight(item);
        }
        activeHighlightItemHash.Clear();

        GameRender.instance.floorRender.routeOverlayRenderManager.Clear();
    }

    /// <summary>
    /// Nothing happens if the item has no render at the moment.
    /// </summary>
    private void RemoveItemHighlight(Item item)
    {
        EntityRender entityRender;
        if(item.TryGetRender(out entityRender))
        {
            (entityRender as ItemRender).RemoveHighlighterOverlay();
        }
    }

    /// <summary>
    /// Switches the selected-item highlight from the previous item to this one. RefreshContent and
    /// Activate drop the selection again by re-highlighting it as unselected.
    /// </summary>
    public void SetSelectedItem(Item selectedItem)
    {
        if(this.selectedItem != null)
        {
            SetItemHighlight(this.selectedItem, false);
        }
        this.selectedItem = selectedItem;
        SetItemHighlight(selectedItem, true);
    }

    /// <summary>
    /// An item becoming expected gets its highlight one frame later, selected if it is the chosen
    /// item. Any other change type removes the overlay at once.
    /// </summary>
    private void IncomingStorage_onExpectItemChanged(EntityStorageData storageData, Item item, EntityStorageData.ExpectChangeType expectChangeType)
    {
        if(expectChangeType == EntityStorageData.ExpectChangeType.EXPECTING)
        {
            CoreManager.instance.StartCoroutine(AddItemHighlightCo(item, item == selectedItem));
        }
        else
        {
            RemoveItemHighlight(item);
        }
        
    }

    /// <summary>
    /// When an item arrives in a storage its overlay is removed. The item stays in
    /// activeHighlightItemHash until the next full removal.
    /// </summary>
    private void IncomingStorage_onAddItem(EntityStorageData storageData, Item item)
    {
        EntityRender entityRender;
        if(item.TryGetRender(out entityRender))
        {
            (entityRender as ItemRender).RemoveHighlighterOverlay();
        }
    }

    private void DrawBuoyMarkers(List<BasePortQueueBuoyLocation> buoyLocations)
    {
    }

    private void ClearBuoyMarkers()
    {
    }

    /// <summary>
    /// Highlighting is requested through an entity event on the flag, carrying the building's uid.
    /// </summary>
    private void AddFlagHighlight(Flag flag, Building building)
    {
        flag.AddEvent(EntityEvent.Type.FlagToggleHighlightOn, building.uid);
    }

    private void RemoveFlagHighlight(Flag flag, Building building)
    {
        flag.AddEvent(EntityEvent.Type.FlagToggleHighlightOff, building.uid);
    }

    /// <summary>
    /// Flags highlighted by RefreshAllFlagHighlights. RemoveAllFlagHighlights turns these off on
    /// Close, even if the building's flag list has changed since.
    /// </summary>
    private List<Flag> highlightedFlags = new List<Flag>();

    /// <summary>
    /// Snapshot of the building's current flags. Each one is recorded and sent a highlight-on event
    /// with the building's uid.
    /// </summary>
    private void RefreshAllFlagHighlights(Building building)
    {
        highlightedFlags.Clear();
        List<Flag> flags = building.flags;
        int i = flags.Count;
        while(i-- > 0)
        {
            Flag flag = flags[i];
            highlightedFlags.Add(flag);
            flag.AddEvent(EntityEvent.Type.FlagToggleHighlightOn, building.uid);
        }
    }

    /// <summary>
    /// Sends highlight-off to each recorded flag and forgets them.
    /// </summary>
    private void RemoveAllFlagHighlights(Building building)
    {
        foreach(Flag flag in highlightedFlags)
        {
            flag.AddEvent(EntityEvent.Type.FlagToggleHighlightOff, building.uid);
        }
        highlightedFlags.Clear();
    }

    /// <summary>
    /// Throws if the section has no registered toggle.
    /// </summary>
    public void PromptMenu(Section section)
    {
        sectionMenuToggleDict[section].Prompt();
    }

    /// <summary>
    /// Opens help for the current section only when sectionHelpDict has an entry for it. Otherwise
    /// the click does nothing.
    /// </summary>
    private void OpenHelpPanel()
    {
        Lexicon.HelpType helpType;
        if(sectionHelpDict.TryGetValue(currentSection, out helpType))
        {
            helpPanelUI.Init(helpType, null);
        }
    }

    /// <summary>
    /// Opens a specific help page, regardless of the current section.
    /// </summary>
    public void OpenHelpPanel(Lexicon.HelpType helpType)
    {
        helpPanelUI.Init(helpType, null);
    }

    /// <summary>
    /// Called on every tab change and on Close, so help never stays open for a section it does not
    /// describe.
    /// </summary>
    public void CloseHelpPanel()
    {
        helpPanelUI.Close();
    }

    #region ButtonResponses
    public void ClickSectionButton()
    {
        
    }

    public void ClickStartNameEditing()
    {
        StartNameEditing();
    }

    public void OnNameEndEdit(string str)
    {
        EndNameEditing(str);
    }

    /// <summary>
    /// Bound to a UI toggle; its value decides between following or centring, and stopping the
    /// follow.
    /// </summary>
    public void ClickFollowChanged(bool isOn)
    {
        ToggleFollow(isOn);
    }

    /// <summary>
    /// Behaves like switching follow on: it centres the camera and, for units, boats and trains,
    /// starts following or enters first-person view.
    /// </summary>
    public void ClickGoTo()
    {
        ToggleFollow(true);
    }

    public void ClickClose()
    {
        
    }

    public void ClickCopy()
    {
        
    }

    public void ClickPaste()
    {
        
    }

    public void ClickHelp()
    {
        OpenHelpPanel();
    }
    #endregion
}
