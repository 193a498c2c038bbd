/*
 * Runs the in-game HUD. It holds inspector references to every panel and widget and passes
 * InitGame and UnInitGame on to them. It keeps at most one top-left panel open and highlights that
 * panel's button through two lookup dictionaries. The map overview can stack over that panel and
 * restore it when closed. In-world overlays come from AssetPoolManager and are parented under one
 * holder; some are tracked per player, track or coordinate so they can be released later. The
 * expected order is InitGame, then OnStartGame, which starts a refresh coroutine on CoreManager,
 * then CustomLateUpdate once per frame, then UnInitGame, which stops that coroutine and returns
 * everything to the state Reset sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Serialization;
using System.IO;
using System;
using System.Globalization;

public class GameUI : BaseMonoBehaviour
{   
    /// <summary>
    /// Set to null in OnDestroy, so code that reads it after this HUD is destroyed gets null
    /// instead of a destroyed object.
    /// </summary>
    public static GameUI instance;

    //main
    public GameObject mainGrp;
    /// <summary>
    /// Every pooled overlay this class creates is activated under this transform.
    /// </summary>
    public RectTransform inWorldOverlayHolder; // The actual place where the overlay ui should be located
    //debug
    public GameObject debugGrp;
    /// <summary>
    /// Written only while dev tools are on, and only when the highlighted floor layer's coordinate
    /// differs from lastDebugLayerCoord, so the string is not rebuilt every frame.
    /// </summary>
    public Text debugBarBRLbl;

    //Top Left
    [Header("Top Left")]
    public GameObject topLeftGrp;
    public GameObject topLeftButtonsGrp;
    public GameObject topLeftPanelsGrp;
    /// <summary>
    /// OnEnable indexes these by their panelType into topLeftButtonDict. If two buttons share a
    /// panelType, the later one in the list is the one that gets highlighted.
    /// </summary>
    public List<GameTopLeftButton> topLeftButtons;
        /// <summary>
        /// Rebuilt on every OnEnable. OpenTopLeftPanel reads it with the indexer, so each type
        /// mapped in topLeftPanelDict needs a button in topLeftButtons or the lookup throws.
        /// </summary>
        private Dictionary<TopLeftPanelType, GameTopLeftButton> topLeftButtonDict = new Dictionary<TopLeftPanelType, GameTopLeftButton>(TopLeftPanelTypeComparer.instance);

    [Header("Top Left Buttons")]
    public Button transportPrioritiesBtn;
    public Button constructionPrioritiesBtn;
    /// <summary>
    /// Reset hides this button, and OnStartGame shows it again only when the game's network mode is
    /// NETWORKED.
    /// </summary>
    public Button multiplayerPlayersBtn;
    /// <summary>
    /// Reset shows this button, then OnStartGame hides it again unless the market is enabled for
    /// the game.
    /// </summary>
    public Button marketBtn;
    public Button buildingsBtn;
    /// <summary>
    /// OnStartGame always hides this button, whatever Reset did before.
    /// </summary>
    public Button challengeBtn;
    /// <summary>
    /// Needs an Animator component whose controller has Prompt and Normal triggers;
    /// PromptMissionInfoButton and UmpromptMissionInfoButton set those triggers.
    /// </summary>
    public Button infoBtn;
    /// <summary>
    /// Needs an Animator with Prompt and Normal triggers; the advisor prompt methods set them, and
    /// ClickOpenAdvisorPanel resets the button to Normal.
    /// </summary>
    public Button helpBtn;
    /// <summary>
    /// Shown only while dev mode is on; onDevModeToggled sets it on each toggle and at Awake and
    /// InitGame.
    /// </summary>
    public Button debugAIBtn;

    [Header("Top Left Panels")]
    public GameScenarioPanelUI gameScenarioPanel;
    public TransportPriorityPanel transportPriorityPanel;
    public BuildingConstructionPriorityPanel buildingConstructionPriorityPanel;
    public MultiplayerPlayersPanelUI multiplayerPlayersPanel;
    public MarketPanel marketPanel;
    public BuildingsPanelUI buildingsPanel;
    public BoatsPanelUI boatsPanel;
    public ColonyStatsPanelUI colonyStatsPanel;
	public ChallengePanelUI challengePanel;
    public InfoPanelUI infoPanel;
    public AdvisorPanelUI advisorPanel;
    /// <summary>
    /// The attribute lets Unity load values serialized under the name aiDebugPanel into this field,
    /// so existing scenes and prefabs keep their reference.
    /// </summary>
    [FormerlySerializedAs("aiDebugPanel")]
    public DebugAIPanelUI debugAIPanel;

    //Middle Left
    [Header("Mid Left Panels")]
    public LiveVictoryConditionsPanelUI liveVictoryConditionsPanelUI;
    /// <summary>
    /// OnEnable hooks each panel's onClose, and InitGame, UnInitGame and Reset go through the whole
    /// list. A panel listed here but missing from topLeftPanelDict still opens through
    /// OpenTopLeftPanel, but no button is highlighted for it.
    /// </summary>
    public List<CorePanelUI> topLeftPanels;
        /// <summary>
        /// Filled with eleven fixed entries in OnEnable. The map and tech research panels are not
        /// in it, so opening them never selects a top-left button.
        /// </summary>
        private Dictionary<CorePanelUI, TopLeftPanelType> topLeftPanelDict = new Dictionary<CorePanelUI, TopLeftPanelType>();
    /// <summary>
    /// Lives outside the one-open-panel rule: opening it does not change currentTopLeftPanel.
    /// ToggleTechResearchPanel and ToggleMap close this panel and the map against each other.
    /// </summary>
    public TechResearchOverview2PanelUI techResearchOverview2PanelUI;
    /// <summary>
    /// While open, this panel is stored in currentTopLeftPanel and the panel it covered is kept in
    /// previousTopLeftPanel; see OpenMapOverviewPanel.
    /// </summary>
    public MapOverviewPanelUI mapOverviewPanelUI;
    
    //Overlay Middle
    [Header("Overlays")]
	public InWorldEntityOverlayFullUI inWorldEntityOverlayFullUI;
    
    //Middle Right
    [Header("Middle Right")]
    public EntityInfo2PanelUI entityInfoPanel2UI;
    
    //Bottom Left
    [Header("Bottom Left")]
    public GameObject bottomLeftGrp;
    /// <summary>
    /// RefreshCo refreshes this panel once at start and then every 1.2 seconds.
    /// </summary>
    public GlobalStoragePanelUI globalStoragePanelUI;
    /// <summary>
    /// OpenTopLeftPanel closes this panel and OpenItemInfoPanel closes the top-left panel, so the
    /// two never stay open together through these methods.
    /// </summary>
    public ItemInfoPanelUI itemInfoPanelUI;
    
    //Bottom Center
    [Header("Bottom Centre")]
    public TutorialDialoguePanelUI tutorialDialoguePanelUI;
    public TutorialDialogueOverlayPanelUI tutorialDialogueOverlayPanelUI;
    public ScenarioCustomIntroPanelUI scenarioCustomIntroPanelUI;
    
    //Bottom Right
    [Header("Bottom Right")]
    public GameObject bottomRightGrp;
    /// <summary>
    /// Reset re-enables the build, sculpt and remove toggles, all buildings and all category
    /// entries on this panel.
    /// </summary>
    public ConstructionPanelUI constructionPanelUI;
    
    //Top Middle
    [Header("Top Centre")]
    public GameObject topCentreGrp;
    public ColonyNameUI colonyNameUI;
	public ColonyStatsUI colonyStatsUI;
    public NotificationsPanelUI notificationsPanelUI;

    //Top Right Aux
    [Header("Aux Top Right")]
    public GameTimeWidgetUI gameTimeWidgetUI;
    /// <summary>
    /// Shown only in dev mode, and refreshed in CustomLateUpdate only while dev tools are on.
    /// </summary>
    public DebugGameTimeWidget debugGameTimeWidget;
    public GameSpeedWidgetUI gameSpeedWidgetUI;
    public GameSpeedWidgetMultiplayerSpeedRequestsUI gameSpeedWidgetMultiplayerSpeedRequestsUI;
    public DevToolSettingsPanel devToolSettingsPanel;
    
    //Tooltip
    [Header("UITooltip")]
    public UITooltip2UI uiTooltip2UI;

    [Header("Tooltip")]
    public GameObject tooltip2HolderGrp;
    /// <summary>
    /// UnInitGame checks only this reference for null before using it. CustomLateUpdate updates the
    /// static Tooltip2UI.instance, not this field.
    /// </summary>
    public Tooltip2UI tooltip2UI;

    [Header("HQ Indicator")]
    public RectTransform hqIndicator;

    //Game Complete
    [Header("Game Complete")]
    public GameCompleteUI gameCompleteUI;

    //Alert Panel
    [Header("Alert")]
    public AlertPanelUI alertPanelUI;
    
    //Help Panel
    [Header("Help Panels")]
    public HelpPanelUI topLeftHelpPanelUI; // Just reuse this one

    //Postcard mode
    [Header("Postcard Mode")]
    public PostcardModePanelUI postcardModePanelUI;

    [Header("Custom View Toast")]
    public CustomViewToastUI customViewToastUI;

    //DEBUG
    [Header("Debug")]
        public RawImage debugMainTxr;

	[HideInInspector]
	public string lastErrorMessage = "";


	/// <summary>
	/// Values are set explicitly, so each member keeps the same integer even if members are
	/// reordered.
	/// </summary>
	public enum InGameEntityInfoMode
	{
		Default = 0,
		Custom = 1,
		Off = 2
	}

    /// <summary>
    /// The button highlighted for the open panel. It stays null when the open panel has no entry in
    /// topLeftPanelDict.
    /// </summary>
    private GameTopLeftButton currentTopLeftButton;
    /// <summary>
    /// The single tracked top-left panel, or null. While the map is open it holds
    /// mapOverviewPanelUI.
    /// </summary>
    private CorePanelUI currentTopLeftPanel;
    /// <summary>
    /// Only OpenMapOverviewPanel sets this field, and CloseMapOverviewPanel moves it back into
    /// currentTopLeftPanel.
    /// </summary>
    private CorePanelUI previousTopLeftPanel; // used for panels that pop over others such as Research Tech. The previous panel should be restored when this panel is closed
    
    /// <summary>
    /// Each overlay here is refreshed once every quickRefreshTarget CustomLateUpdate calls. Because
    /// it is a HashSet, adding the same overlay twice has no effect.
    /// </summary>
    private HashSet<InWorldEntityOverlayBaseUI> quickActiveInWorldEntityOverlays = new HashSet<InWorldEntityOverlayBaseUI>();
    /// <summary>
    /// Each overlay here is refreshed once every halfSecondRefreshTarget CustomLateUpdate calls.
    /// </summary>
    private HashSet<InWorldEntityOverlayBaseUI> halfSecondActiveInWorldEntityOverlays = new HashSet<InWorldEntityOverlayBaseUI>();
	
    /// <summary>
    /// Each member gets CustomUpdate on every CustomLateUpdate. The methods below change it only by
    /// flushing dirtyActiveInWorldOverlaysDict before the loop, so an add or remove requested
    /// during that loop does not alter the set while it is being enumerated.
    /// </summary>
    public HashSet<InWorldOverlayUI> activeInWorldOverlayUIs = new HashSet<InWorldOverlayUI>();
    /// <summary>
    /// For each overlay, the last request wins: Add then Remove in the same frame leaves only a
    /// removal. Entries are not cleared after a flush, so every flush re-applies each overlay's
    /// latest request until InitGame or UnInitGame clears the dictionary.
    /// </summary>
    private Dictionary<InWorldOverlayUI, bool> dirtyActiveInWorldOverlaysDict = new Dictionary<InWorldOverlayUI, bool>(); // true = add, false = remove

	//reminder to do tasks
    private bool shouldCheckCloseTopLeftPanelForReminder;
    /// <summary>
    /// PlayerPrefs key that DoGotItReminder sets to 1 once the player acknowledges the task list
    /// reminder.
    /// </summary>
    private const string PP_TASK_LIST_REMINDER_KEY = "taskListReminder4";

    //active resource/item overlays
    private bool areOverlaysDirty;

	// General UI Hotkeys
    public bool areHotkeysDisabled;

    private int quickRefreshCount;
    /// <summary>
    /// Counted in CustomLateUpdate calls, not seconds. At 60 calls a second, 6 means about ten
    /// refreshes a second.
    /// </summary>
    private int quickRefreshTarget = 6;
    private int halfSecondRefreshCount;
    /// <summary>
    /// At 60 calls a second, 30 calls is half a second. At 30 calls a second, the same target is
    /// one second.
    /// </summary>
    private int halfSecondRefreshTarget = 30;

    /// <summary>
    /// Started on CoreManager, not on this component, so deactivating this HUD in OnGameComplete or
    /// OnEnterFirstPersonView does not stop it. UnInitGame stops it through CoreManager.
    /// </summary>
    private Coroutine refreshCo;

	/// <summary>
	/// Stores the inverse value. ToggleScreenshotMode, ToggleTechResearchPanel and ToggleMap return
	/// early while areHotkeysDisabled is true.
	/// </summary>
	public void ToggleHotkeys(bool isOn)
	{
		areHotkeysDisabled = !isOn;
	}


	/// <summary>
	/// Matches the debug widgets to the current dev-tools state before OnEnable subscribes to later
	/// toggles.
	/// </summary>
	void Awake()
    {
        onDevModeToggled(ResourceSingleton<DevTools>.Instance.isOn);
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Everything subscribed here is unsubscribed in OnDisable, so panel-close and dev-toggle
    /// events reach this HUD only while its object is active. Both lookup dictionaries are rebuilt
    /// each time.
    /// </summary>
    void OnEnable()
    {
        DevTools.onToggled += onDevModeToggled;
        
        int count = topLeftPanels.Count;
        while (count-- > 0)
        {
            // When a panel closes itself, GameUI_onCloseTopLeftPanel clears the tracked panel and
            // its button highlight.
            topLeftPanels[count].onClose += GameUI_onCloseTopLeftPanel;
        }

        topLeftButtonDict.Clear();
        foreach (GameTopLeftButton button in topLeftButtons)
        {
            topLeftButtonDict[button.panelType] = button;
            // Starts every button unselected so no highlight is left over from before the object
            // was disabled.
            button.SetSelected(false);
        }

        topLeftPanelDict.Clear();
        topLeftPanelDict[transportPriorityPanel] = TopLeftPanelType.TransportPriorities;
        topLeftPanelDict[buildingConstructionPriorityPanel] = TopLeftPanelType.ConstructionPriorities;
        topLeftPanelDict[marketPanel] = TopLeftPanelType.Market;
        topLeftPanelDict[buildingsPanel] = TopLeftPanelType.Buildings;
        topLeftPanelDict[boatsPanel] = TopLeftPanelType.Boats;
        topLeftPanelDict[colonyStatsPanel] = TopLeftPanelType.ColonyStats;
        topLeftPanelDict[challengePanel] = TopLeftPanelType.Challenge;
        topLeftPanelDict[infoPanel] = TopLeftPanelType.Info;
        // The advisor panel is keyed to the Help button type, so opening it highlights the Help
        // button.
        topLeftPanelDict[advisorPanel] = TopLeftPanelType.Help;
        topLeftPanelDict[debugAIPanel] = TopLeftPanelType.DebugAI;
        topLeftPanelDict[multiplayerPlayersPanel] = TopLeftPanelType.MultiplayerPlayers;
    }

    void OnDisable()
    {
        DevTools.onToggled -= onDevModeToggled;
        
        int count = topLeftPanels.Count;
        while (count-- > 0)
        {
            topLeftPanels[count].onClose -= GameUI_onCloseTopLeftPanel;
        }
    }

    /// <summary>
    /// Reset runs first to restore the default layout. Then some panels are hidden, each child gets
    /// InitGame, the overlay sets are emptied, and the dev-mode widgets are synced last. The game
    /// argument is not read here.
    /// </summary>
    public void InitGame(Game game)
    {
        Reset();

        // Reset activated the entity info panel; it is hidden again here so a new game starts with
        // it closed.
        entityInfoPanel2UI.gameObject.SetActive(false);
        itemInfoPanelUI.gameObject.SetActive(false);
        tutorialDialoguePanelUI.gameObject.SetActive(false);
        tutorialDialogueOverlayPanelUI.gameObject.SetActive(false);
        scenarioCustomIntroPanelUI.gameObject.SetActive(false);
		colonyNameUI.InitGame();
		colonyStatsUI.InitGame();
        gameTimeWidgetUI.InitGame();
        gameSpeedWidgetUI.InitGame();
        gameSpeedWidgetMultiplayerSpeedRequestsUI.InitGame();
        notificationsPanelUI.InitGame();
		entityInfoPanel2UI.InitGame();
        globalStoragePanelUI.InitGame();
        itemInfoPanelUI.InitGame();
        constructionPanelUI.InitGame();
        tutorialDialoguePanelUI.InitGame();
        tutorialDialogueOverlayPanelUI.InitGame();
        uiTooltip2UI.InitGame();
        gameCompleteUI.InitGame();
        foreach (GameTopLeftButton button in topLeftButtons)
        {
            button.SetSelected(false);
        }

        foreach (CorePanelUI panel in topLeftPanels)
        {
            panel.InitGame();
        }

        techResearchOverview2PanelUI.InitGame();

        RefreshTopLeft();

        // Empties both the active set and the pending queue, so overlays queued in an earlier game
        // are never flushed into this one.
        activeInWorldOverlayUIs.Clear();
        dirtyActiveInWorldOverlaysDict.Clear();

        mapOverviewPanelUI.InitGame();
        customViewToastUI.InitGame();

        liveVictoryConditionsPanelUI.InitGame();

        // Runs last, so debugGrp matches dev mode alone and overrides the value RefreshTopLeft set
        // above.
        onDevModeToggled(ResourceSingleton<DevTools>.Instance.isOn);
    }

    /// <summary>
    /// Does roughly the reverse of InitGame. It uninitializes the children, returns every pooled
    /// overlay this class tracks or creates by type, stops the refresh coroutine and finishes with
    /// Reset.
    /// </summary>
    public void UnInitGame()
    {
        gameSpeedWidgetUI.UnInitGame();
        gameSpeedWidgetMultiplayerSpeedRequestsUI.UnInitGame();
        notificationsPanelUI.UnInitGame();
        entityInfoPanel2UI.UnInitGame();
        globalStoragePanelUI.UnInitGame();
        itemInfoPanelUI.UnInitGame();
		constructionPanelUI.UnInitGame();
        tutorialDialoguePanelUI.UnInitGame();
        tutorialDialogueOverlayPanelUI.UnInitGame();
        uiTooltip2UI.UnInitGame();
        gameCompleteUI.UnInitGame();
        if (tooltip2UI != null)
        {
            tooltip2UI.UnInitGame();
        }
        // Runs before the panels' UnInitGame, so the open panel gets Close and its button is
        // deselected first.
        CloseTopLeftPanel();
        foreach (CorePanelUI panel in topLeftPanels)
        {
            panel.UnInitGame();
        }

        techResearchOverview2PanelUI.UnInitGame();

        activeInWorldOverlayUIs.Clear();
        dirtyActiveInWorldOverlaysDict.Clear();

        ClearInWorldSelectableIndicators();
        ClearInWorldBoostIndicators();
        ClearInWorldPrompter();

        ClearAllInWorldAIOverlays();

        ClearCoordOverlays();

        // The coroutine belongs to CoreManager, so it has to be stopped there. Nulling the field
        // keeps a second UnInitGame from stopping it again.
        if (refreshCo != null)
        {
            CoreManager.instance.StopCoroutine(refreshCo);
            refreshCo = null;
        }

        Reset();
    }

    /// <summary>
    /// Called at the start of InitGame and the end of UnInitGame. It shows the default groups and
    /// buttons, hides every top-left, tech, map, postcard and help panel, restores the construction
    /// controls and hotkeys, clears both filter sets, puts both build input states back to
    /// ModificationMode.All, and hides the debug texture.
    /// </summary>
    private void Reset()
    {
        topLeftGrp.SetActive(true);
        postcardModePanelUI.gameObject.SetActive(false);
        transportPrioritiesBtn.gameObject.SetActive(true);
        constructionPrioritiesBtn.gameObject.SetActive(true);
        multiplayerPlayersBtn.gameObject.SetActive(false);
        marketBtn.gameObject.SetActive(true);
        tutorialDialoguePanelUI.gameObject.SetActive(false);
        tutorialDialogueOverlayPanelUI.gameObject.SetActive(false);
        gameSpeedWidgetUI.gameObject.SetActive(true);
        topCentreGrp.SetActive(true);
        // The first sibling is drawn first, so the top-centre group renders beneath any later
        // siblings under the same parent.
        topCentreGrp.transform.SetAsFirstSibling();

        // Panels are deactivated directly, not through Close, so their onClose handlers are not
        // involved here.
        foreach (CorePanelUI panel in topLeftPanels)
        {
            panel.gameObject.SetActive(false);
        }

        techResearchOverview2PanelUI.gameObject.SetActive(false);

        mapOverviewPanelUI.gameObject.SetActive(false);

        //Middle Right
        entityInfoPanel2UI.gameObject.SetActive(true);
        
        bottomRightGrp.SetActive(true);

        //Bottom Left
        bottomLeftGrp.SetActive(true);
        globalStoragePanelUI.toggleGrp.SetActive(true);
        itemInfoPanelUI.consumptionTgl.gameObject.SetActive(true);
        itemInfoPanelUI.productionTgl.gameObject.SetActive(true);
        itemInfoPanelUI.overviewTgl.gameObject.SetActive(true);

        // The build toggle stays visible and is only made interactable again. The sculpt and
        // remove toggles are shown again.
        constructionPanelUI.buildModeTgl.interactable = true;
        constructionPanelUI.sculptModeTgl.gameObject.SetActive(true);
        constructionPanelUI.removeModeTgl.gameObject.SetActive(true);
        constructionPanelUI.buildingGridUI.EnableAllBuildings();
        constructionPanelUI.ShowAllCategoryEntries();

        ToggleHotkeys(true);

        constructionPanelUI.buildingGridUI.isAutoSelect = true;
        
        // UnInitGame on the alert panel runs here, so both InitGame and UnInitGame clear any
        // alert.
        alertPanelUI.UnInitGame();
        topLeftHelpPanelUI.gameObject.SetActive(false);
       	filteredEntityTypes.Clear();
        filteredBuildingTypes.Clear();
		// Resets the modification mode of both the BUILD and BUILD_SINGLE input states, not just
		// the one currently in use.
		InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ChangeModificationMode(InputBuildState.ModificationMode.All);
		InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD_SINGLE).ChangeModificationMode(InputBuildState.ModificationMode.All);
        bottomRightGrp.SetActive(true);

        SetDebugMainDetailTextureVis(false);
    }

    /// <summary>
    /// Called after InitGame. It activates the HUD, shows or hides the buttons that depend on the
    /// game's settings and starts the refresh coroutine.
    /// </summary>
    public void OnStartGame()
    {
        gameObject.SetActive(true);
        marketBtn.gameObject.SetActive(Game.instance.isMarketEnabled);
        challengeBtn.gameObject.SetActive(false);
        multiplayerPlayersBtn.gameObject.SetActive(Game.instance.networkMode == Game.NetworkMode.NETWORKED);
        refreshCo = CoreManager.instance.StartCoroutine(RefreshCo());

        notificationsPanelUI.OnStartGame();
    }

    /// <summary>
    /// Closes whatever panel is tracked first, so at most one top-left panel is open. For example,
    /// ClickOpenAdvisorPanel passes advisorPanel, which maps to Help, so the button whose panelType
    /// is Help becomes selected and is stored in currentTopLeftButton.
    /// </summary>
    public void OpenTopLeftPanel(CorePanelUI topLeftPanel)
    {
        Debug.LogFormat("** OpenTopLeftPanel");
        // If the old panel's Close raises onClose, GameUI_onCloseTopLeftPanel clears the same
        // fields. Either way they are null before the new panel is stored.
        CloseTopLeftPanel();
        currentTopLeftPanel = topLeftPanel;
        currentTopLeftPanel.Activate();

        if (topLeftPanelDict.ContainsKey(currentTopLeftPanel))
        {
            TopLeftPanelType panelType = topLeftPanelDict[currentTopLeftPanel];
            // Requires a button with this panelType in topLeftButtons; the dictionary indexer
            // throws otherwise.
            topLeftButtonDict[panelType].SetSelected(true);

            currentTopLeftButton = topLeftButtonDict[panelType];
        }
        RefreshTopLeft();

        if (itemInfoPanelUI.gameObject.activeSelf)
        {
            itemInfoPanelUI.Close();
        }
    }

    /// <summary>
    /// Returns true only when a panel was tracked and has now been closed, so the caller knows
    /// whether anything happened. While the map is open, this closes the map, not the panel kept in
    /// previousTopLeftPanel.
    /// </summary>
    public bool TryCloseTopLeftPanel()
    {
        if (currentTopLeftPanel != null)
        {
            CloseTopLeftPanel();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Safe to call with nothing open: the null checks skip Close and deselection, and the fields
    /// simply stay null.
    /// </summary>
    public void CloseTopLeftPanel()
    {
        Debug.LogFormat("CloseTopLeftPanel - currentTopLeftPanel: {0}", currentTopLeftPanel);
        
        if (currentTopLeftPanel != null)
        {
            currentTopLeftPanel.Close();
        }
        if (currentTopLeftButton != null)
        {
            currentTopLeftButton.SetSelected(false);
        }

        currentTopLeftPanel = null;
        currentTopLeftButton = null;
        RefreshTopLeft();
    }

    public void DoGotItReminder()
    {
        // The flag is cleared and the key is written as 1 in PlayerPrefs.
        shouldCheckCloseTopLeftPanelForReminder = false;
        PlayerPrefs.SetInt(PP_TASK_LIST_REMINDER_KEY, 1);
    }

    /// <summary>
    /// Handles onClose from any panel in topLeftPanels without calling Close again. The event
    /// carries no sender, so the tracked panel is cleared whichever listed panel closed.
    /// </summary>
    private void GameUI_onCloseTopLeftPanel()
    {
        Debug.LogFormat("GameUI_onCloseTopLeftPanel");
        currentTopLeftPanel = null;
        if (currentTopLeftButton != null)
        {
            currentTopLeftButton.SetSelected(false);
        }
        currentTopLeftButton = null;

        RefreshTopLeft();
    }

    private void RefreshTopLeft()
    {
        // The debug group shows only with dev tools on and no top-left panel tracked.
        debugGrp.SetActive(ResourceSingleton<DevTools>.Instance.isOn && currentTopLeftPanel == null);
    }

    /// <summary>
    /// Init runs before Open so the panel opens on the requested item and section. The top-left
    /// panel is closed afterwards.
    /// </summary>
    public void OpenItemInfoPanel(ItemID itemTypeId, Item.Category itemCategory, ItemInfoPanelUI.Section presetSection = ItemInfoPanelUI.Section.OVERVIEW)
    {
        itemInfoPanelUI.Init(itemTypeId, itemCategory, presetSection);
        itemInfoPanelUI.Open();
        CloseTopLeftPanel();
    }

    /// <summary>
    /// Does not change currentTopLeftPanel. A null building is passed straight to SetBuilding.
    /// </summary>
    public void OpenTechResearchOverviewPanel(Building building = null)
    {
        techResearchOverview2PanelUI.SetBuilding(building);
        techResearchOverview2PanelUI.Activate();
    }

    // Don't trigger a full panel close, just a close from the GameUI's perspective. Should really only be use for hacky code
    public void CloseTechResearchOverviewPanel(bool shuldTriggerPanelClose = true)
    {
        // With false, the method has no effect, because GameUI keeps no state of its own for the
        // tech panel.
        if (shuldTriggerPanelClose)
        {
            techResearchOverview2PanelUI.Close();
        }
    }

    // map
    public void OpenMapOverviewPanel()
    {
        // Stacks the map over the tracked panel without closing it, and leaves
        // currentTopLeftButton selected. For example, with buildingsPanel open, previous becomes
        // buildingsPanel and current becomes the map; closing the map makes buildingsPanel current
        // again.
        previousTopLeftPanel = currentTopLeftPanel;
        currentTopLeftPanel = mapOverviewPanelUI;
        mapOverviewPanelUI.Activate();
    }

    // Don't trigger a full panel close, just a close from the GameUI's perspective. Should really only be use for hacky code
    public void CloseMapOverviewPanel(bool shuldTriggerPanelClose = true)
    {
        // Restores the tracked panel only when the map is still the current panel. With false,
        // only this bookkeeping changes and the panel's own Close is not called.
        Debug.LogFormat("CloseMapOverviewPanel - previousTopLeftPanel: {0}, currentTopLeftPanel: {1}", previousTopLeftPanel, currentTopLeftPanel);
        if (currentTopLeftPanel == mapOverviewPanelUI)
        {
            if (previousTopLeftPanel != null)
            {
                currentTopLeftPanel = previousTopLeftPanel;
                previousTopLeftPanel = null;
            }
            else
            {
                currentTopLeftPanel = null;
            }
        }

        if (shuldTriggerPanelClose)
        {
            mapOverviewPanelUI.Close();
        }
    }

    /// <summary>
    /// Subscribed to DevTools.onToggled. It sets debugGrp from dev mode alone, unlike
    /// RefreshTopLeft, which also hides the group while a panel is tracked.
    /// </summary>
    private void onDevModeToggled(bool isOn)
    {
        debugGrp.SetActive(isOn);
        debugGameTimeWidget.gameObject.SetActive(isOn);
        debugAIBtn.gameObject.SetActive(isOn);
    }

    #region Screen Toasts
    public void ActivateInfoToast(InfoToast.Type type, string title, string message)
    {

    }

    public void ActivateInfoToast(InfoToast.Type type, string title, string message, float timer)
    {

    }

    public void DeactivateToast()
    {

    }
    #endregion
    
    private void HidePanels()
    {
        entityInfoPanel2UI.Close();
        itemInfoPanelUI.Close();
    }

    /// <summary>
    /// Runs a chain of guards and returns silently at the first failure: null entity, another
    /// player's entity outside dev mode, a uid above the flag threshold, a type not in
    /// allowedEntityTypes, flora that is not a mine, tree or runestone, or a building being
    /// destroyed. Only an entity that passes every check reaches the info panel.
    /// </summary>
    public void SelectEntity(Entity entity, EntityInfo2PanelUI.Section presetSection = EntityInfo2PanelUI.Section._AUTO)
    {
        if (entity == null)
        {
            return;
        }

        // Entities with no owner pass this check; only entities owned by someone other than the
        // local player are filtered out.
        if (!ResourceSingleton<DevTools>.Instance.isOn && entity.ownerData.owner != null && !entity.ownerData.owner.IsMe())
        {
            return;
        }

        // Don't allow flag destinations to be selected
        if (entity.uid > 2147383647)
        {
            return;
        }

        if (!allowedEntityTypes.Contains(entity.type))
        {
            return;
        }

		// FLORA entities other than mountain mines, trees and runestones are ignored.
		if (entity.type == EntityInfo.Type.FLORA)
		{
			if (!(entity is MountainNaturalResourceMine) && !(entity is Tree) && !(entity is Runestone))
			{
				return;
			}
		}
		else if (entity.type == EntityInfo.Type.BUILDING)
		{
			// Buildings in UNDER_DESTRUCTION_1 or DESTRUCTION_COMPLETE are ignored; every other
			// state can be selected.
			if ((entity as Building).state == Building.State.UNDER_DESTRUCTION_1 || (entity as Building).state == Building.State.DESTRUCTION_COMPLETE)
			{
				return;
			}
		}
        entityInfoPanel2UI.Activate(entity, presetSection);
    }

    /// <summary>
    /// The refreshType picks which set the overlay joins. The same type must be passed to Remove,
    /// because Remove looks only in that set.
    /// </summary>
    public void AddActiveInWorldEntityOverlay(InWorldEntityOverlayBaseUI inWorldEntityOverlay, RefreshType refreshType)
    {
        if (refreshType == RefreshType.QUICK)
        {
            quickActiveInWorldEntityOverlays.Add(inWorldEntityOverlay);
        }
        else if (refreshType == RefreshType.HALF_SECOND)
        {
            halfSecondActiveInWorldEntityOverlays.Add(inWorldEntityOverlay);
        }
    }
    public void RemoveActiveInWorldEntityOverlay(InWorldEntityOverlayBaseUI inWorldEntityOverlay, RefreshType refreshType)
    {
        if (refreshType == RefreshType.QUICK)
        {
            quickActiveInWorldEntityOverlays.Remove(inWorldEntityOverlay);
        }
        else if (refreshType == RefreshType.HALF_SECOND)
        {
            halfSecondActiveInWorldEntityOverlays.Remove(inWorldEntityOverlay);
        }
    }

    /// <summary>
    /// Only queues the request. The overlay joins activeInWorldOverlayUIs at the next
    /// CustomLateUpdate, so it gets no CustomUpdate and the Find methods cannot see it until then.
    /// </summary>
    public void AddActiveInWorldOverlay(InWorldOverlayUI overlayUI)
    {
        dirtyActiveInWorldOverlaysDict[overlayUI] = true;
        areOverlaysDirty = true;
    }

    public void RemoveActiveInWorldOverlay(InWorldOverlayUI overlayUI)
    {
        dirtyActiveInWorldOverlaysDict[overlayUI] = false;
        areOverlaysDirty = true;
    }
    
    /// <summary>
    /// Searches linearly through every holder's icons and returns the first demand icon that
    /// matches the building and demanded item type, or null. Overlays still waiting in the queue
    /// are not searched.
    /// </summary>
    public InWorldEntityOverlayDemandUI FindInWorldEntityOverlayDemandUI(Building building, ItemID itemTypeId)
    {
        // Try to find an existing one
        foreach (InWorldOverlayUI inWorldOverlayUI in activeInWorldOverlayUIs)
        {
            if (inWorldOverlayUI is InWorldEntityOverlayHolderUI)
            {
                InWorldEntityOverlayHolderUI holder = inWorldOverlayUI as InWorldEntityOverlayHolderUI;
                // Icons are scanned from the last to the first.
                for (int i = holder.icons.Count - 1; i >= 0; --i)
                {
                    InWorldEntityOverlayBaseUI icon = holder.icons[i];
                    if (icon is InWorldEntityOverlayDemandUI && (icon as InWorldEntityOverlayDemandUI).building == building 
                        && (icon as InWorldEntityOverlayDemandUI).itemDemand != null && (icon as InWorldEntityOverlayDemandUI).itemDemand.itemTypeId == itemTypeId)
                    {
                        return icon as InWorldEntityOverlayDemandUI;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as the demand lookup, but it matches resident-need icons by building and by the
    /// item category of the active need.
    /// </summary>
    public InWorldEntityOverlayResidentNeedUI FindInWorldEntityOverlayResidentNeedUI(Building building, Item.Category itemCategory)
    {
        // Try to find an existing one
        foreach (InWorldOverlayUI inWorldOverlayUI in activeInWorldOverlayUIs)
        {
            if (inWorldOverlayUI is InWorldEntityOverlayHolderUI)
            {
                InWorldEntityOverlayHolderUI holder = inWorldOverlayUI as InWorldEntityOverlayHolderUI;
                for (int i = holder.icons.Count - 1; i >= 0; --i)
                {
                    InWorldEntityOverlayBaseUI icon = holder.icons[i];
                    if (icon is InWorldEntityOverlayResidentNeedUI && (icon as InWorldEntityOverlayResidentNeedUI).building == building
                        && (icon as InWorldEntityOverlayResidentNeedUI).activeNeed.info.itemCategory == itemCategory)
                    {
                        return icon as InWorldEntityOverlayResidentNeedUI;
                    }
                }
            }
        }
        return null;
    }

	/// <summary>
	/// Like the other Create methods, it takes an instance from the pool, initializes it, then
	/// activates it under inWorldOverlayHolder. This method returns nothing, so GameUI keeps no
	/// reference to the overlay.
	/// </summary>
	public void CreateInWorldItemCreationOverlay(Item item, EntityRender unitRender, float delay = 0.0f)
	{
		InWorldItemCreationOverlayUI newResourceRenderer = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldItemCreationOverlayUI>();
		newResourceRenderer.Init(item, unitRender, delay);
		newResourceRenderer.Activate(inWorldOverlayHolder, true);
	}

    public void CreateInWorldItemSaleOverlay(ItemID itemTypeId, float price, Vector3 position, float delay = 0f)
    {
        InWorldItemSaleOverlayUI saleOverlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldItemSaleOverlayUI>();
        saleOverlayUI.Init(itemTypeId, price, position, delay);
        saleOverlayUI.Activate(inWorldOverlayHolder, true);
    }

    public void CreateInWorldItemPurchaseOverlay(ItemID itemTypeId, float price, Vector3 position, float delay = 0f)
    {
        InWorldItemPurchaseOverlayUI purchaseOverlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldItemPurchaseOverlayUI>();
        purchaseOverlayUI.Init(itemTypeId, price, position, delay);
        purchaseOverlayUI.Activate(inWorldOverlayHolder, true);
    }

    public void CreateInWorldItemSuppliedOverlay(ItemID itemTypeId, Vector3 position, float delay = 0f)
    {
        InWorldItemSuppliedOverlayUI suppliedOverlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldItemSuppliedOverlayUI>();
        suppliedOverlayUI.Init(itemTypeId, position, delay);
        suppliedOverlayUI.Activate(inWorldOverlayHolder, true);
    }

    public void CreateInWorldPointScoredOverlay(Player player, EntityRender entityRender, float delay = 0f)
    {
        InWorldVictoryPointScoredOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldVictoryPointScoredOverlayUI>();
        overlayUI.Init(player, entityRender, delay);
        overlayUI.Activate(inWorldOverlayHolder, true);
    }

    public void CreateInWorldDamageTakenOverlay(int amount, Vector3 pos)
    {
        InWorldDamageTakenOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldDamageTakenOverlayUI>();
        overlayUI.Init(amount, pos);
        overlayUI.Activate(inWorldOverlayHolder, true);
    }

    /// <summary>
    /// The caller receives the highlighter. GameUI does not track it, and UnInitGame does not reset
    /// this type.
    /// </summary>
    public InWorldItemHighlighterOverlayUI CreateInWorldItemHighlighter(Item item, ItemRender itemRender, bool isSelected)
    {
        InWorldItemHighlighterOverlayUI item2HighlighterRenderer = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldItemHighlighterOverlayUI>();
        item2HighlighterRenderer.Init(item, itemRender, isSelected);
        item2HighlighterRenderer.Activate(inWorldOverlayHolder, true);
        return item2HighlighterRenderer;
    }

    public InWorldFlagHighlighterOverlayUI CreateInWorldFlagHighlighter(FlagRender flagRender, Building building)
    {
        InWorldFlagHighlighterOverlayUI highlighterRender = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldFlagHighlighterOverlayUI>();
        highlighterRender.Init(flagRender, building);
        highlighterRender.Activate(inWorldOverlayHolder, true);
        return highlighterRender;
    }

    public InWorldMountainMineHighlighterOverlayUI CreateInWorldMountainMineHighlighter(MountainNaturalResourceMineRender mountainNaturalResourceMineRender)
    {
        InWorldMountainMineHighlighterOverlayUI newResourceRenderer = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldMountainMineHighlighterOverlayUI>();
        newResourceRenderer.Init(mountainNaturalResourceMineRender);
        newResourceRenderer.Activate(inWorldOverlayHolder, true);
        return newResourceRenderer;
    }

    /// <summary>
    /// Kept per player, so one player's AI overlays can be cleared without touching the others.
    /// </summary>
    private Dictionary<Player, List<InWorldAICoordReservationOverlayUI>> aiCoordReservationOverlayDict = new Dictionary<Player, List<InWorldAICoordReservationOverlayUI>>();
    private Dictionary<Player, List<InWorldAICoordMilitaryExpansionTargetOverlayUI>> aiCoordMilitaryExpansionTargetOverlayDict = new Dictionary<Player, List<InWorldAICoordMilitaryExpansionTargetOverlayUI>>();
    private Dictionary<Player, List<InWorldAICoordTargetPotentialFarmLocationOverlayUI>> aiCoordTargetPotentialFarmLocationOverlayDict = new Dictionary<Player, List<InWorldAICoordTargetPotentialFarmLocationOverlayUI>>();

    public void ClearAllInWorldAIOverlays()
    {
        ClearAllInWorldAICoordReservationOverlays();
        ClearAllInWorldAICoordMilitaryExpansionTargetOverlays();
        ClearAllInWorldAICoordTargetPotentialFarmLocationOverlays();
    }

    /// <summary>
    /// Asks the pool to reset every item of this type, then clears the dictionary so no list still
    /// points at reset overlays.
    /// </summary>
    public void ClearAllInWorldAICoordReservationOverlays()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<InWorldAICoordReservationOverlayUI>();
        aiCoordReservationOverlayDict.Clear();
    }

    /// <summary>
    /// Resets only this player's overlays. The emptied list stays in the dictionary and is reused
    /// by the next Create for that player; an unknown player is a no-op.
    /// </summary>
    public void ClearInWorldAICoordReservationOverlays(Player player)
    {
        List<InWorldAICoordReservationOverlayUI> list;
        if (aiCoordReservationOverlayDict.TryGetValue(player, out list))
        {
            foreach (InWorldAICoordReservationOverlayUI overlay in list)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldAICoordReservationOverlayUI>(overlay);
            }
            list.Clear();
        }
    }

    /// <summary>
    /// This is the only overlay in this class activated with false as the second argument. The
    /// player's list is created on first use.
    /// </summary>
    public InWorldAICoordReservationOverlayUI CreateInWorldAICoordReservationOverlayUI(Player player, AI2CoordReservation coordReservation)
    {
        InWorldAICoordReservationOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldAICoordReservationOverlayUI>();
        overlayUI.Init(player, coordReservation);
        overlayUI.Activate(inWorldOverlayHolder, false);

        // Add to dict
        List<InWorldAICoordReservationOverlayUI> list;
        if (!aiCoordReservationOverlayDict.TryGetValue(player, out list))
        {
            list = new List<InWorldAICoordReservationOverlayUI>();
            aiCoordReservationOverlayDict.Add(player, list);
        }
        list.Add(overlayUI);

        return overlayUI;
    }

    public void ClearAllInWorldAICoordMilitaryExpansionTargetOverlays()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<InWorldAICoordMilitaryExpansionTargetOverlayUI>();
        aiCoordMilitaryExpansionTargetOverlayDict.Clear();
    }

    public void ClearInWorldAICoordMilitaryExpansionTargetOverlays(Player player)
    {
        List<InWorldAICoordMilitaryExpansionTargetOverlayUI> list;
        if (aiCoordMilitaryExpansionTargetOverlayDict.TryGetValue(player, out list))
        {
            foreach (InWorldAICoordMilitaryExpansionTargetOverlayUI overlay in list)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldAICoordMilitaryExpansionTargetOverlayUI>(overlay);
            }
            list.Clear();
        }
    }

    public InWorldAICoordMilitaryExpansionTargetOverlayUI CreateInWorldAICoordMilitaryExpansionTargetOverlayUI(Player player, AI2MilitaryExpansionTarget expansionTarget)
    {
        InWorldAICoordMilitaryExpansionTargetOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldAICoordMilitaryExpansionTargetOverlayUI>();
        overlayUI.Init(player, expansionTarget);
        overlayUI.Activate(inWorldOverlayHolder, true);

        // Add to dict
        List<InWorldAICoordMilitaryExpansionTargetOverlayUI> list;
        if (!aiCoordMilitaryExpansionTargetOverlayDict.TryGetValue(player, out list))
        {
            list = new List<InWorldAICoordMilitaryExpansionTargetOverlayUI>();
            aiCoordMilitaryExpansionTargetOverlayDict.Add(player, list);
        }
        list.Add(overlayUI);

        return overlayUI;
    }

    public void ClearAllInWorldAICoordTargetPotentialFarmLocationOverlays()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<InWorldAICoordTargetPotentialFarmLocationOverlayUI>();
        aiCoordTargetPotentialFarmLocationOverlayDict.Clear();
    }

    public void ClearInWorldAICoorTargetPotentialFarmLocationOverlays(Player player)
    {
        List<InWorldAICoordTargetPotentialFarmLocationOverlayUI> list;
        if (aiCoordTargetPotentialFarmLocationOverlayDict.TryGetValue(player, out list))
        {
            foreach (InWorldAICoordTargetPotentialFarmLocationOverlayUI overlay in list)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldAICoordTargetPotentialFarmLocationOverlayUI>(overlay);
            }
            list.Clear();
        }
    }

    public InWorldAICoordTargetPotentialFarmLocationOverlayUI CreateInWorldAICoordTargetPotentialFarmLocationUI(Player player, AI2PotentialFarmTarget layer)
    {
        InWorldAICoordTargetPotentialFarmLocationOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldAICoordTargetPotentialFarmLocationOverlayUI>();
        overlayUI.Init(player, layer);
        overlayUI.Activate(inWorldOverlayHolder, true);

        // Add to dict
        List<InWorldAICoordTargetPotentialFarmLocationOverlayUI> list;
        if (!aiCoordTargetPotentialFarmLocationOverlayDict.TryGetValue(player, out list))
        {
            list = new List<InWorldAICoordTargetPotentialFarmLocationOverlayUI>();
            aiCoordTargetPotentialFarmLocationOverlayDict.Add(player, list);
        }
        list.Add(overlayUI);

        return overlayUI;
    }

    /// <summary>
    /// Called only from UnInitGame. Indicators made by CreateInWorldSelectableIndicator are not
    /// tracked individually.
    /// </summary>
    private void ClearInWorldSelectableIndicators()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<InWorldSelectableIndicatorOverlayUI>();
    }

    public InWorldSelectableIndicatorOverlayUI CreateInWorldSelectableIndicator(Vector3 pos, bool isSelected)
    {
        InWorldSelectableIndicatorOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldSelectableIndicatorOverlayUI>();
        overlayUI.Init(pos, isSelected);
        overlayUI.Activate(inWorldOverlayHolder, true);
        return overlayUI;
    }

    private void ClearInWorldBoostIndicators()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<InWorldBoostIndicatorOverlayUI>();
    }

    public InWorldBoostIndicatorOverlayUI CreateInWorldBoostIndicator(Transform pos)
    {
        InWorldBoostIndicatorOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldBoostIndicatorOverlayUI>();
        overlayUI.Init(pos);
        overlayUI.Activate(inWorldOverlayHolder, true);
        return overlayUI;
    }

    // NOTE: Only 1 active prompter at a time
    private InWorldPrompterOverlayUI inWorldPrompter;
    /// <summary>
    /// Clears the previous prompter first, so the field always holds the latest one and only one
    /// exists.
    /// </summary>
    public InWorldPrompterOverlayUI CreateInWorldPrompter(Vector3 pos)
    {
        ClearInWorldPrompter();

        inWorldPrompter = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldPrompterOverlayUI>();
        inWorldPrompter.Init(pos);
        inWorldPrompter.Activate(inWorldOverlayHolder, true);
        return inWorldPrompter;
    }

    public void ClearInWorldPrompter()
    {
        // Uses the overlay's Deactivate rather than the pool's ResetItem, unlike the other clear
        // methods.
        if (inWorldPrompter != null)
        {
            inWorldPrompter.Deactivate();
            inWorldPrompter = null;
        }
    }

    public InWorldReligousHighlighterOverlayUI CreateInWorldReligousHighlighter(BuildingRender buildingRender)
    {
        InWorldReligousHighlighterOverlayUI religousHighLighter = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldReligousHighlighterOverlayUI>();
        religousHighLighter.Init(buildingRender);
        religousHighLighter.Activate(inWorldOverlayHolder, true);
        return religousHighLighter;
    }

    /// <summary>
    /// Creates one overlay per track of this player, from the last track to the first.
    /// </summary>
    public void ShowAllTrackHeightOverlays(Player player)
    {
        for (int i = player.tracks.Count - 1; i >= 0; --i)
        {
            Track track = player.tracks[i];
            CreateInWorldTrackHeightOverlay(player.tracks[i]);
        }
    }

    /// <summary>
    /// Resets every track height overlay in the pool, not just one player's, and empties the
    /// tracking dictionary.
    /// </summary>
    public void HideAllTrackHeightOverlays()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<InWorldTrackHeightOverlayUI>();
        trackHeightOverlayDict.Clear();
    }

    public void RemoveTrackHeightOverlay(Track track)
    {
        // An untracked track is logged as an error rather than thrown, and nothing is reset.
        if (trackHeightOverlayDict.ContainsKey(track))
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldTrackHeightOverlayUI>(trackHeightOverlayDict[track]);
            trackHeightOverlayDict.Remove(track);
        }
        else
        {
            Debug.LogError("trackHeightOverlayDict doesn't contain track:" + track);
        }
    }

    /// <summary>
    /// One tracked overlay per track, used by RemoveTrackHeightOverlay to find the instance to
    /// return to the pool.
    /// </summary>
    private Dictionary<Track, InWorldTrackHeightOverlayUI> trackHeightOverlayDict = new Dictionary<Track, InWorldTrackHeightOverlayUI>();
    public InWorldTrackHeightOverlayUI CreateInWorldTrackHeightOverlay(Track track)
    {
        InWorldTrackHeightOverlayUI trackVisualHeightOverlay = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldTrackHeightOverlayUI>();
        trackVisualHeightOverlay.Init(track);
        trackVisualHeightOverlay.Activate(inWorldOverlayHolder, true);
        // Assigned by indexer, so a second overlay for the same track replaces the dictionary
        // entry.
        trackHeightOverlayDict[track] = trackVisualHeightOverlay;
        return trackVisualHeightOverlay;
    }

    public void ShowFullOverlay(Entity entity, EntityRender entityRender)
	{
		// Cast with as, so a non-building entity reaches Init as null.
		inWorldEntityOverlayFullUI.Init(entity as Building, entityRender);
		inWorldEntityOverlayFullUI.Activate();
	}

    /// <summary>
    /// Deactivating the HUD also runs OnDisable, which unsubscribes the panel-close and dev-toggle
    /// handlers until RevertToGameUI activates it again. The refresh coroutine on CoreManager keeps
    /// running.
    /// </summary>
    public void OnGameComplete()
    {
        AudioManager.instance.OnGameCompleteStart();
        gameCompleteUI.Init();
        gameObject.SetActive(false);
    }

    // Reset Game to standard state, without fully reloading
    public void ClearGameComplete()
    {
        // Only hides the game-complete screen; RevertToGameUI is what reactivates the HUD.
        gameCompleteUI.Hide();
    }

    public void RevertToGameUI()
    {
        // Reactivation runs OnEnable, which rebuilds both lookup dictionaries and subscribes the
        // handlers again.
        gameObject.SetActive(true);
    }

    public void OnEnterFirstPersonView()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// One instance is reused for every yield, so the loop creates no new wait objects.
    /// WaitForSeconds follows Time.timeScale.
    /// </summary>
    private WaitForSeconds defaultWaitForSeconds = new WaitForSeconds(0.4f);
    /// <summary>
    /// Refreshes both widgets immediately, then loops with three 0.4-second waits: the time widget
    /// at 0.4 s, storage at 0.8 s, then a pause. The cycle is 1.2 s, so time refreshes at 1.6 s and
    /// storage at 2.0 s, each every 1.2 s, offset by 0.4 s.
    /// </summary>
    private IEnumerator RefreshCo()
    {
        gameTimeWidgetUI.Refresh();
        globalStoragePanelUI.Refresh();

        while (true)
        {
            yield return defaultWaitForSeconds;
            gameTimeWidgetUI.Refresh();

            yield return defaultWaitForSeconds;
            globalStoragePanelUI.Refresh();

            yield return defaultWaitForSeconds;
        }
    }

    /// <summary>
    /// Not a Unity message; the owner must call it once per frame, and the frame-count targets
    /// assume that. It ticks the time widget, updates the debug label, flushes queued overlay
    /// changes, updates every active overlay, runs the counted refreshes and updates the tooltip.
    /// </summary>
    public void CustomLateUpdate()
    {
        gameTimeWidgetUI.RefreshTick();

        if (ResourceSingleton<DevTools>.Instance.isOn)
        {
            // The label is rebuilt only when the highlighted layer's coordinate changes; a null
            // highlight skips it.
            if (InputManager.instance.currentHighlightFloorTileLayer != null && InputManager.instance.currentHighlightFloorTileLayer.coord != lastDebugLayerCoord)
            {
                debugBarBRLbl.text = ReusableData.FormatString<int, string>("{0}__{1}", InputManager.instance.currentMouseLayer, InputManager.instance.currentHighlightFloorTileLayer.parentTile.PrintLayers());
                lastDebugLayerCoord = InputManager.instance.currentHighlightFloorTileLayer.coord;
            }

            debugGameTimeWidget.Refresh();
        }
        

        // Applies each queued overlay's latest add or remove before the set is enumerated below.
        if (areOverlaysDirty)
        {
            foreach (var kvp in dirtyActiveInWorldOverlaysDict)
            {
                if (kvp.Value)
                {
                    activeInWorldOverlayUIs.Add(kvp.Key);
                }
                else
                {
                    activeInWorldOverlayUIs.Remove(kvp.Key);
                }
            }
            areOverlaysDirty = false;
        }

        // Adds or removes requested from inside CustomUpdate go to the queue and take effect next
        // frame.
        foreach (InWorldOverlayUI inWorldOverlayUI in activeInWorldOverlayUIs)
        {
            inWorldOverlayUI.CustomUpdate();
        }
        
        // The counter resets to 0 when it reaches the target. With a target of 6, refreshes happen
        // on calls 6, 12, 18 and so on.
        quickRefreshCount++;
        if (quickRefreshCount >= quickRefreshTarget)
        {
            quickRefreshCount = 0;
            foreach (InWorldEntityOverlayBaseUI inWorldEntityOverlay in quickActiveInWorldEntityOverlays)
            {
                inWorldEntityOverlay.Refresh();
            }
        }

        halfSecondRefreshCount++;
        if (halfSecondRefreshCount >= halfSecondRefreshTarget)
        {
            halfSecondRefreshCount = 0;
            foreach (InWorldEntityOverlayBaseUI inWorldEntityOverlay in halfSecondActiveInWorldEntityOverlays)
            {
                inWorldEntityOverlay.Refresh();
            }
        }

        // Update Tooltips as well
        Tooltip2UI.instance.CustomUpdate();
    }
    
    #region Tutorial

    /// <summary>
    /// The sandbox check exists only in this overload; the list overload shows the overlay
    /// regardless.
    /// </summary>
    public void ShowTutorialOverlay(TutorialDialogueID tutorialDialogueId)
    {
        if (Game.instance.isSandbox)
        {
            return;
        }

        List<TutorialDialogueID> ids = new List<TutorialDialogueID>();
        ids.Add(tutorialDialogueId);

        ShowTutorialOverlay(ids);
    }

    /// <summary>
    /// Looks up each id's text through Lexicon in list order and passes the whole list to the
    /// overlay panel in one Init call.
    /// </summary>
    public void ShowTutorialOverlay(List<TutorialDialogueID> tutorialDialogueIds)
    {
        List<string> texts = new List<string>();
        foreach (var tutorialDialgoueId in tutorialDialogueIds)
        {
            texts.Add(Lexicon.GetTutorialDialogue(tutorialDialgoueId));
        }

        tutorialDialogueOverlayPanelUI.Init(texts);
    }

    #endregion

    #region Advisor + Quests

    public void PromptAdvisorButton()
    {
        // GetComponent runs on every call, and the button needs an Animator whose controller
        // defines this trigger.
        helpBtn.GetComponent<Animator>().SetTrigger("Prompt");
    }

    public void UmpromptAdvisorButton()
    {
        helpBtn.GetComponent<Animator>().SetTrigger("Normal");
    }

    public void PromptMissionInfoButton()
    {
        infoBtn.GetComponent<Animator>().SetTrigger("Prompt");
    }

    public void UmpromptMissionInfoButton()
    {
        infoBtn.GetComponent<Animator>().SetTrigger("Normal");
    }

    /// <summary>
    /// Reuses the single help panel, initializing it with the help type and the given transform.
    /// The tracked top-left panel is not changed.
    /// </summary>
    public void OpenTopLeftHelpPanel(Transform transform, Lexicon.HelpType helpType)
    {
        topLeftHelpPanelUI.Init(helpType, transform);
    }

    public void CloseTopLeftHelpPanel()
    {
        topLeftHelpPanelUI.Close();
    }
    #endregion

    /// <summary>
    /// Returns true when the escape key should be consumed. An open alert takes priority and is
    /// left open; an open postcard panel is closed. Otherwise it returns false.
    /// </summary>
    public bool TryCaptureEscapeKeyValid()
    {
        if (alertPanelUI.gameObject.activeSelf)
        {
            return true;
        }

        if (postcardModePanelUI.gameObject.activeSelf)
        {
            SetScreenshotMode(false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The postcard panel's active state serves as the screenshot-mode flag, so the toggle flips
    /// whatever is visible now.
    /// </summary>
    public void ToggleScreenshotMode()
    {
        if (areHotkeysDisabled)
        {
            return;
        }

        SetScreenshotMode(!postcardModePanelUI.gameObject.activeSelf);
    }

    public void SetScreenshotMode(bool isOn)
    {
        if (isOn)
        {
            postcardModePanelUI.Init();
        }
        else
        {
            postcardModePanelUI.Close();
        }
    }

    /// <summary>
    /// Does nothing outside postcard mode. The coroutine runs on CoreManager, like RefreshCo.
    /// </summary>
    public void CapturePostcard()
    {
        if (!postcardModePanelUI.gameObject.activeSelf)
        {
            return;
        }

        CoreManager.instance.StartCoroutine(CapturePostcardCo());
    }

    /// <summary>
    /// Hides the postcard panel and waits a frame before capturing. After another frame it passes
    /// the file to Steam on the Steam platform, then waits a third frame before showing the panel
    /// again and emitting POSTCARD_CAPTURED.
    /// </summary>
    private IEnumerator CapturePostcardCo()
    {
        Debug.Log("CapturePostcardCo()");
        postcardModePanelUI.gameObject.SetActive(false);

        yield return null;

        // Make sure the Screeshot dir exists
        string outputDirectory = Path.GetFullPath(Path.Combine(Application.persistentDataPath, "Screenshots"));
        // Creates the Screenshots folder under persistentDataPath if it is missing, before the
        // capture writes into it.
        if (!Directory.Exists(outputDirectory))
        {
            Directory.CreateDirectory(outputDirectory);
        }
        // The UTC time uses an unpadded hour, so a capture at 09:05:07 ends in 9-05-07.png. Two
        // captures in the same second get the same name.
        string tempScreenshotFilename = Path.GetFullPath(Path.Combine(outputDirectory, "screenshot_" + DateTime.UtcNow.ToString("yyyy-MM-dd_H-mm-ss", CultureInfo.InvariantCulture) + ".png"));

        ScreenCapture.CaptureScreenshot(tempScreenshotFilename);

        yield return null;

        // Passes no thumbnail and the current screen size along with the file path.
        if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
        {
            var steamScreenshotHande = Steamworks.SteamScreenshots.AddScreenshotToLibrary(tempScreenshotFilename, null, Screen.width, Screen.height);
            Debug.Log("----steam screenshot:" + steamScreenshotHande);
        }

        yield return null;

        postcardModePanelUI.gameObject.SetActive(true);
        GameEventAggregator.Emit("POSTCARD_CAPTURED");
    }

    public void ShowCustomViewToastSaved(int id)
    {
        customViewToastUI.Init(CustomViewToastUI.Type.Saved, id);
    }

    public void ShowCustomViewToastNotSet(int id)
    {
        customViewToastUI.Init(CustomViewToastUI.Type.NotSet, id);
    }

    /// <summary>
    /// Flips the debug texture's visibility based on its current active state.
    /// </summary>
    public void ToggleDebugMainDetailTextureVis()
    {
        SetDebugMainDetailTextureVis(!debugMainTxr.gameObject.activeSelf);
    }

    public void SetDebugMainDetailTexture(Texture2D txr)
    {
        debugMainTxr.texture = txr;
    }

    public void SetDebugMainDetailTextureVis(bool isOn)
    {
        debugMainTxr.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// The tech and map panels sit outside the top-left tracking, so opening one closes the other
    /// first. Closing the map through CloseMapOverviewPanel also restores the panel it covered.
    /// </summary>
    public void ToggleTechResearchPanel()
    {
        if (areHotkeysDisabled)
        {
            return;
        }

        if (!techResearchOverview2PanelUI.gameObject.activeSelf)
        {
            // Remove the map (which is in a different panel spot, and doesn't get properly closed)
            if (mapOverviewPanelUI.gameObject.activeSelf)
            {
                CloseMapOverviewPanel();
            }

            OpenTechResearchOverviewPanel();
        }
        else
        {
            CloseTechResearchOverviewPanel();
        }
    }

    /// <summary>
    /// Unlike ToggleTechResearchPanel, it ignores disabled hotkeys and does not close the map.
    /// </summary>
    public void ClickOpenTechResearch()
    {
        OpenTechResearchOverviewPanel();
    }

    /// <summary>
    /// Mirrors ToggleTechResearchPanel, with the map and tech panels swapped.
    /// </summary>
    public void ToggleMap()
    {
        if (areHotkeysDisabled)
        {
            return;
        }

        if (!mapOverviewPanelUI.gameObject.activeSelf)
        {
            // Remove the tech research tree panel (which is in a different panel spot, and doesn't get properly closed)
            if (techResearchOverview2PanelUI.gameObject.activeSelf)
            {
                CloseTechResearchOverviewPanel();
            }

            OpenMapOverviewPanel();
        }
        else
        {
            CloseMapOverviewPanel();
        }
    }

    public void ClickOpenMap()
    {
        OpenMapOverviewPanel();
    }

    public void ClickOpenColonyStats()
    {
        OpenMapOverviewPanel();
    }

    public void ClickOpenTransportPriorityPanel()
    {
        OpenTopLeftPanel(transportPriorityPanel);
    }

    public void ClickOpenBuildingConstructionPriorityPanel()
    {
        OpenTopLeftPanel(buildingConstructionPriorityPanel);
    }

    public void ClickOpenMultiplayerPlayersPanel()
    {
        OpenTopLeftPanel(multiplayerPlayersPanel);
    }

    public void ClickOpenMarketPanel()
    {
        OpenTopLeftPanel(marketPanel);
    }

    public void ClickOpenBuildingsPanel()
    {
        OpenTopLeftPanel(buildingsPanel);
    }

    public void ClickOpenBoatsPanel()
    {
        OpenTopLeftPanel(boatsPanel);
    }

    public void ClickOpenColonyStatsPanel()
    {
        OpenTopLeftPanel(colonyStatsPanel);
    }

    /// <summary>
    /// The mode is set before the panel opens, so it activates already in that mode.
    /// </summary>
    public void ClickOpenColonyStatsPanel(ColonyStatsPanelUI.Mode mode)
    {
        colonyStatsPanel.SetMode(mode);
        OpenTopLeftPanel(colonyStatsPanel);
    }

    public void ClickOpenChallengePanel()
    {
        OpenTopLeftPanel(challengePanel);
    }

    /// <summary>
    /// Resets the advisor button's prompt animation before opening the panel.
    /// </summary>
    public void ClickOpenAdvisorPanel()
    {
        UmpromptAdvisorButton();
        OpenTopLeftPanel(advisorPanel);
    }

    public void ClickOpenInfoPanel()
    {
        UmpromptMissionInfoButton();
        OpenTopLeftPanel(infoPanel);
    }

    public void ClickOpenDebugAIPanel()
    {
        OpenTopLeftPanel(debugAIPanel);
    }

    public void ClickGotItTaskPanelReminder()
    {
        DoGotItReminder();
    }

    /// <summary>
    /// Research and Map have no panel mapped to them in topLeftPanelDict, so no button is ever
    /// highlighted for them.
    /// </summary>
    public enum TopLeftPanelType
    {
        TransportPriorities,
        ConstructionPriorities,
        Market,
        Buildings,
        Research,
        Map,
        ColonyStats,
        Challenge,
        Info,
        Help,
        Boats,
        DebugAI,
        MultiplayerPlayers,
    }

    /// <summary>
    /// QUICK overlays refresh every quickRefreshTarget calls, and HALF_SECOND overlays every
    /// halfSecondRefreshTarget calls, of CustomLateUpdate.
    /// </summary>
    public enum RefreshType
    {
        QUICK,
        HALF_SECOND,
    }

    /// <summary>
    /// Holds one overlay per floor coordinate, compared with FloorIntVector2IDComparer. UnInitGame
    /// empties it through ClearCoordOverlays.
    /// </summary>
    [HideInInspector]
    public Dictionary<FloorIntVector2, InWorldCoordOverlayUI> fixedCoordOverlayDict = new Dictionary<FloorIntVector2, InWorldCoordOverlayUI>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// The entry's coord keys the overlay, so adding the same coord again overwrites the dictionary
    /// entry.
    /// </summary>
    public void AddCoordOverlay(PlayerFixedOverlayCoordEntry entry)
    {
        InWorldCoordOverlayUI overlay = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldCoordOverlayUI>();
        overlay.Init(entry);
        overlay.Activate(inWorldOverlayHolder, true);
        fixedCoordOverlayDict[entry.coord] = overlay;
    }

    /// <summary>
    /// Only coordinates that already have an overlay are updated; others are ignored.
    /// </summary>
    public void UpdateFixedCoordOverlay(PlayerFixedOverlayCoordEntry entry)
    {
        InWorldCoordOverlayUI overlay;
        if (fixedCoordOverlayDict.TryGetValue(entry.coord, out overlay))
        {
            overlay.UpdateDisplayProperties();
        }
    }

    /// <summary>
    /// An untracked coordinate is a no-op; otherwise the overlay goes back to the pool and its
    /// entry is removed.
    /// </summary>
    public void RemoveCoordOverlay(FloorIntVector2 coord)
    {
        InWorldCoordOverlayUI overlay;
        if (fixedCoordOverlayDict.TryGetValue(coord, out overlay))
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldCoordOverlayUI>(overlay);
            fixedCoordOverlayDict.Remove(coord);
        }
    }

    public void RefreshCoordOverlay(FloorIntVector2 coord)
    {
        InWorldCoordOverlayUI overlay;
        if (fixedCoordOverlayDict.TryGetValue(coord, out overlay))
        {
            overlay.RefreshPosition();
        }
    }

    public void ClearCoordOverlays()
    {
        // Each overlay is reset during the loop, and the dictionary is cleared afterwards, since
        // removing entries while enumerating would throw.
        foreach (var keyValue in fixedCoordOverlayDict)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldCoordOverlayUI>(keyValue.Value);
        }
        fixedCoordOverlayDict.Clear();
    }

    public void ShowScenarioCustomIntro(string title, string message)
    {
        scenarioCustomIntroPanelUI.Init(title, message);
    }

    /// <summary>
    /// Reset empties this set.
    /// </summary>
    public HashSet<EntityInfo.Type> filteredEntityTypes = new HashSet<EntityInfo.Type>(EntityInfoTypeComparer.instance);

    public HashSet<BuildingID> filteredBuildingTypes = new HashSet<BuildingID>(BuildingIDComparer.instance);

    /// <summary>
    /// The whitelist SelectEntity checks. It is public and Reset does not restore it, so changes
    /// made elsewhere persist across games.
    /// </summary>
    public HashSet<EntityInfo.Type> allowedEntityTypes = new HashSet<EntityInfo.Type>(EntityInfoTypeComparer.instance)
    {
        EntityInfo.Type.ANIMAL,
        EntityInfo.Type.BOAT,
        EntityInfo.Type.BRIDGE,
        EntityInfo.Type.BUILDING,
        EntityInfo.Type.FLAG,
        EntityInfo.Type.FLORA,
        EntityInfo.Type.RESOURCE,
        EntityInfo.Type.NATURAL_RESOURCE,
        EntityInfo.Type.ROAD_BRIDGE,
        EntityInfo.Type.STRUCTURE,
        EntityInfo.Type.TRACK,
        EntityInfo.Type.TRAIN,
        EntityInfo.Type.UNIT,
    };

    /// <summary>
    /// Starts at the default value and is compared in CustomLateUpdate to decide when to rewrite
    /// debugBarBRLbl.
    /// </summary>
    private FloorIntVector2 lastDebugLayerCoord;
}
