/*
 * Runs a scripted, segment-by-segment tutorial for one player. It picks a tutorial from a static
 * scenario registry and steps through its segments, running each segment's action lists to hide,
 * reveal, lock or filter parts of the game UI and build input. Progress is event-driven: entering
 * a segment subscribes to its objectives' events and the player's events, and each event re-checks
 * the requirements. When every objective holds, the segment completes, unsubscribes and may
 * auto-advance. Start must run before any segment method, and OnPostDeserialise must follow
 * Deserialise to rebuild the player reference and the listeners.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialManager2 : ISerialisable
{
    #region TutorialCreators
    /// <summary>
    /// Registry of tutorial factories keyed by scenario, shared by all instances. A scenario counts
    /// as a tutorial scenario exactly when it has an entry here, and OnCreation builds
    /// currentTutorial from that entry.
    /// </summary>
    static public Dictionary<ScenarioID, TutorialCreator> tutorials = new Dictionary<ScenarioID, TutorialCreator>();

    #endregion
    /// <summary>
    /// Null when the scenario has no tutorial or OnCreation skipped creation. IsActive and
    /// GetCurrentSegment treat null as no tutorial.
    /// </summary>
    public TutorialBase currentTutorial;
    /// <summary>
    /// Index into currentTutorial.segments, where -1 means not started. Start moves it to 0 through
    /// Advance, and ChangeSegment skips advance actions while it is negative.
    /// </summary>
    public int currentSegmentIndex = -1;

    /// <summary>
    /// Guards CompleteSegment so a segment completes once even when several checks find all
    /// objectives done. ChangeSegment resets it to false on every segment change.
    /// </summary>
    private bool isSegmentComplete = false;
    /// <summary>
    /// These three flags are sent to the build input state by RefreshSpecialBuildingRules and are
    /// toggled by the T2 Enable/Disable check actions.
    /// </summary>
    private bool isLookoutDistCheck = false;
    private bool isLookout2DistCheck = false;
    private bool isBuildingCountCheck = false;

    /// <summary>
    /// Restriction state pushed to the UI by RefreshVisibleBuildings and RefreshVisibleItems.
    /// HideAllUI, T2_Init and T3_Init replace several of these with the tutorial's own set objects,
    /// so these initial instances and their comparers are then dropped.
    /// </summary>
    public HashSet<Building.Category> visibleBuildingCategoriesHash = new HashSet<Building.Category>();
    public HashSet<BuildingID> visibleBuildingsHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    public HashSet<BuildingID> hiddenBuildingsHash = new HashSet<BuildingID>(BuildingIDComparer.instance);
    public HashSet<TechID> lockedTechsHash = new HashSet<TechID>(TechIDComparer.instance);
    public HashSet<Item.Category> visibleItemCategoriesHash = new HashSet<Item.Category>(new ItemCategoryComparer());
    public HashSet<ItemID> visibleItemsHash = new HashSet<ItemID>(new ItemIDComparer());
    public List<ItemSpecGroup> visibleItemSpecGroups = new List<ItemSpecGroup>();
    /// <summary>
    /// Per-building placement limits. Entries are overwritten from the tutorial's
    /// allowedBuildingStacks, raised with += by the T2 limit actions (which need the key to exist)
    /// and emptied by T2_RemoveBuildingLimits.
    /// </summary>
    public Dictionary<BuildingID, int> allowedBuildingCountDict = new Dictionary<BuildingID, int>(new BuildingIDComparer());


    /// <summary>
    /// Set true once a forward move lands on the last segment index, not when that last segment's
    /// objectives are finished.
    /// </summary>
    public bool isComplete { get; private set; }

    /// <summary>
    /// Lock flags changed by tutorial actions: T1_Init locks the emergency system menu, T3_Init
    /// locks declaring war and making peace, and the T2 unlock actions clear the two upgrade locks.
    /// </summary>
    public bool isUpgradeMenuLocked = false;
    public bool isUpgradeButtonLocked = false;
    public bool isEmergencySysemMenuLocked = false;
    public bool isDeclareWarLocked = false;
    public bool isMakePeaceLocked = false;



    /// <summary>
    /// Player whose events drive the requirement checks and whose state CheckRequirements reads. It
    /// is rebuilt after loading from ppPlayerGameId. Several actions use Player.me instead of this
    /// field.
    /// </summary>
    public Player player;

    /// <summary>
    /// Game id used by OnPostDeserialise to look the player up again, since the Player reference
    /// itself is not encoded.
    /// </summary>
    private byte ppPlayerGameId;

    /// <summary>
    /// Only sets the player and possibly builds the tutorial. No segment is entered until Start is
    /// called.
    /// </summary>
    public void OnCreation(Player player, ScenarioID scenarioId)
    {
        this.player = player;

        if (tutorials.ContainsKey(scenarioId))
        {
            // SCENARIO_A always gets its tutorial. Any other registered scenario gets one only if
            // the current user has not completed it, otherwise currentTutorial stays null and the
            // manager is inactive.
            if (scenarioId == ScenarioID.SCENARIO_A || (!ProjectRomeUser.me.HasCompletedScenario(scenarioId)))
                this.currentTutorial = tutorials[scenarioId].Create();
        }
    }

    /// <summary>
    /// Must run after Deserialise. It resolves the player first because OnNewSegment subscribes to
    /// that player's events, then resends the restored lookout and building-count flags to the
    /// build input state.
    /// </summary>
    public void OnPostDeserialise(ScenarioID scenarioId)
    {
        player = Game.instance.playerManager.GetPlayerByGameId(ppPlayerGameId);

        // Listeners are not serialised, so the restored segment's subscriptions are rebuilt here.
        // Its start actions are not run again.
        this.OnNewSegment();

        RefreshSpecialBuildingRules();
    }

    public static bool IsTutorialScenario(ScenarioID scenarioId)
    {
        return tutorials.ContainsKey(scenarioId);
    }
    public bool IsActive()
    {
        return currentTutorial != null;
    }

    /// <summary>
    /// Returns null with no tutorial or when the index is past the end. Only the upper bound is
    /// checked, so this expects Start to have moved the index off -1.
    /// </summary>
    public TutorialSegment GetCurrentSegment()
    {
        if (currentTutorial == null) return null;
        if (currentSegmentIndex >= currentTutorial.segments.Count) return null;

        return currentTutorial.segments[currentSegmentIndex];
    }

    /// <summary>
    /// Order matters here. Listeners are removed before the completion event and before any
    /// auto-advance, so the finished segment's objectives no longer trigger checks while
    /// ChangeSegment enters the next one. Without isAutoAdvance the segment stays current and
    /// complete until something calls Advance.
    /// </summary>
    private void CompleteSegment()
    {
        if (this.isSegmentComplete == true) return;

        this.isSegmentComplete = true;

        AdjustSegmentListeners(currentTutorial.segments[currentSegmentIndex], false);

        GameEventAggregator.Emit<TutorialSegment>("tutorialSegmentCompleted", currentTutorial.segments[currentSegmentIndex]);

        if (currentTutorial.segments[currentSegmentIndex].isAutoAdvance)
        {
            this.Advance();
        }
    }

    /// <summary>
    /// From the initial index of -1, Advance lands on segment 0 and skips advance actions because
    /// the index is negative. tutorialStarted is emitted only after segment 0's start actions and
    /// first requirement check, which may already have auto-advanced further.
    /// </summary>
    public void Start()
    {
        this.Advance();

        GameEventAggregator.Emit("tutorialStarted");
    }

    /// <summary>
    /// moves the active segment down 1 index, to the previous segment
    /// </summary>
    public void Regress(int amount = -1)
    {
        // Passes amount straight to ChangeSegment, so the default -1 steps back one segment.
        // Moving back skips the advance actions and the tutorialSegmentAdvanced event, but still
        // runs the target segment's start actions.
        ChangeSegment(amount);
    }

    /// <summary>
    /// Moves the active segment up 1 index, to the next segment
    /// </summary>
    public void Advance()
    {
        // A step of 1 runs the current segment's advance actions before leaving it.
        ChangeSegment(1);
    }

    /// <summary>
    /// For a positive direction this runs the advanceActions of the segment being left, then moves
    /// the index and resets the completion guard. The left segment's listeners are removed by
    /// CompleteSegment, not here. The closing requirement check can complete the new segment at
    /// once and, with auto-advance, call back into this method, so a run of objective-free
    /// auto-advance segments is passed in one call.
    /// </summary>
    public void ChangeSegment(int direction)
    {
        if (currentSegmentIndex >= 0 && direction > 0)
        {
            ProcessActions(currentTutorial.segments[currentSegmentIndex], 
                currentTutorial.segments[currentSegmentIndex].advanceActions);
        }

        currentSegmentIndex += direction;
        isSegmentComplete = false;

        // Example with 5 segments: moving from index 3 to 4 gives 4 >= 4, so the tutorial is
        // marked complete on entering the last segment, before that segment's start actions run.
        if (direction > 0 && currentSegmentIndex >= currentTutorial.segments.Count - 1)
        {
            isComplete = true;        
        
            GameEventAggregator.Emit("tutorialCompleted");
        }

        // Subscribes the new segment's listeners before its start actions run and before the
        // requirement check below.
        OnNewSegment();

        // Process segment actions
        ProcessActions(currentTutorial.segments[currentSegmentIndex], 
            currentTutorial.segments[currentSegmentIndex].startActions);

        if (direction > 0)
        {
            // The previous segment is passed as null when entering index 0.
            GameEventAggregator.Emit<TutorialSegment, TutorialSegment>("tutorialSegmentAdvanced", 
                currentSegmentIndex > 0 ? currentTutorial.segments[currentSegmentIndex-1] : null, 
                currentTutorial.segments[currentSegmentIndex]);
        }

        // Requirements may already hold on entry, so they are checked straight away. A segment
        // with no objectives completes right here.
        CheckCurrentSegmentRequirements();
    }

    /// <summary>
    /// Subscribes the current segment's listeners when the index is below the segment count. The
    /// index must not be negative when this runs.
    /// </summary>
    private void OnNewSegment()
    {
        if (currentTutorial == null) return;

        if (currentSegmentIndex < currentTutorial.segments.Count)
        {
            AdjustSegmentListeners(currentTutorial.segments[currentSegmentIndex], true);
        }
    }

    /// <summary>
    /// Runs each action of the list in order against the shared GameUI, InputManager and game
    /// singletons. The segment supplies coordinates, rotation and flip for the filter and highlight
    /// actions. The restriction sets and limit dictionary changed here reach the UI only through
    /// the Refresh helpers. Action types not listed in the switch do nothing.
    /// </summary>
    private void ProcessActions(TutorialSegment segment, List<TutorialActionType> actions)
    {
        foreach (var action in actions)
        {
            switch (action)
            {
                // Full lockdown: hides the main UI groups while keeping the dialogue panel shown,
                // installs the tutorial's item and building restrictions and limits, and turns off
                // hotkeys, auto-select, production rate display and build rotation.
                case TutorialActionType.HideAllUI:
                    GameUI.instance.topLeftGrp.SetActive(false);
                    GameUI.instance.tutorialDialoguePanelUI.gameObject.SetActive(true);
                    GameUI.instance.topCentreGrp.SetActive(false);
                    GameUI.instance.entityInfoPanel2UI.gameObject.SetActive(false);
                    GameUI.instance.bottomRightGrp.SetActive(false);
                    GameUI.instance.bottomLeftGrp.SetActive(false);
                    GameUI.instance.globalStoragePanelUI.toggleGrp.SetActive(false);
                    
                    //tutorial starting restricted items
                    visibleItemCategoriesHash = currentTutorial.visibleItemCategoriesHash;
                    // RefreshVisibleItems hands categories and spec groups to the storage panel.
                    // visibleItemsHash is kept and serialised but not passed to the panel there.
                    visibleItemsHash = currentTutorial.visibleItemHash;
                    visibleItemSpecGroups = currentTutorial.visibleItemSpecGroups;
                    this.RefreshVisibleItems();

                    //new construction stuff
                    GameUI.instance.constructionPanelUI.sculptModeTgl.gameObject.SetActive(false);
                    GameUI.instance.constructionPanelUI.removeModeTgl.gameObject.SetActive(false);

                    // Shares the tutorial's set object rather than copying it. Later Add calls
                    // such as the one in AddWellToVisibleBuildingsHash therefore also change
                    // currentTutorial.visibleBuildingsHash.
                    visibleBuildingsHash = currentTutorial.visibleBuildingsHash;
                    this.RefreshVisibleBuildings();

                    foreach (var stack in currentTutorial.allowedBuildingStacks)
                    {
                        // The indexer adds or overwrites, so if a building appears in several
                        // stacks its limit is the last amount.
                        allowedBuildingCountDict[stack.buildingTypeId] = stack.amount;
                    }

                    GameUI.instance.constructionPanelUI.HideAllCategoryEntries();
                    GameUI.instance.ToggleHotkeys(false);
                    GameUI.instance.constructionPanelUI.buildingGridUI.isAutoSelect = false;

                    GameUI.instance.entityInfoPanel2UI.productionUI.HideProductionRate();                
                    
                    // disable build rotation
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ChangeModificationMode(InputBuildState.ModificationMode.None);
                    
                    GameUI.instance.bottomRightGrp.SetActive(false);
                    break;
                case TutorialActionType.T1_Init:
                    isEmergencySysemMenuLocked = true;
                    break;
                case TutorialActionType.ToggleHotkeysOn:
                    GameUI.instance.ToggleHotkeys(true);
                    break;
                case TutorialActionType.ShowMainDialogue:
                    GameUI.instance.tutorialDialoguePanelUI.gameObject.SetActive(true);
                    break;
                case TutorialActionType.HideConstructionBlackoutDialogue:
                    GameUI.instance.tutorialDialoguePanelUI.constructionDialogueOverlayUI.gameObject.SetActive(false);
                    GameUI.instance.tutorialDialoguePanelUI.gameObject.SetActive(true);
                    break;
                case TutorialActionType.HideEntityPanelBlackoutDialogue:
                    GameUI.instance.tutorialDialoguePanelUI.entityDialogueOverlayUI.gameObject.SetActive(false);
                    GameUI.instance.tutorialDialoguePanelUI.gameObject.SetActive(true);
                    // SetAsFirstSibling makes Unity UI draw the entity panel before its siblings,
                    // so they render over it.
                    GameUI.instance.entityInfoPanel2UI.transform.SetAsFirstSibling();
                    break;
                case TutorialActionType.HideEntityInfoPanel:
                    GameUI.instance.entityInfoPanel2UI.Close();
                    break;
                case TutorialActionType.DisableGameSpeed:
                    CoreManager.instance.ToggleGameSpeedAvailability(false);
                    GameUI.instance.gameSpeedWidgetUI.gameObject.SetActive(false);
                    break;
                case TutorialActionType.EnableGameSpeed:
                    CoreManager.instance.ToggleGameSpeedAvailability(true);
                    GameUI.instance.gameSpeedWidgetUI.gameObject.SetActive(true);
                    break;
                case TutorialActionType.EnableItemInfoConsumptionMenu:
                    GameUI.instance.itemInfoPanelUI.consumptionTgl.gameObject.SetActive(true);
                    break;
                case TutorialActionType.ShowBottomLeftUI:
                    GameUI.instance.bottomLeftGrp.SetActive(true);
                    GameUI.instance.globalStoragePanelUI.ForceSelectCategory(GlobalStorageCategoryIconUI.Category.Construction);
                    break;
                case TutorialActionType.ShowBottomRightUI:
                    GameUI.instance.bottomRightGrp.SetActive(true);
                    break;
                case TutorialActionType.PromptGlobalStorageIcon:
                    GameUI.instance.globalStoragePanelUI.itemGridUI.PromptIcons();
                    break;
                case TutorialActionType.PromptResourceOverviewButton:
                    GameUI.instance.itemInfoPanelUI.PromptClickOverview();
                    break;
                case TutorialActionType.T1_PromptLumberjackBuilding:
                    // Targets the first Lumberjack_Hut in Player.me's building list, so one must
                    // already exist when this action runs.
                    GameUI.instance.CreateInWorldPrompter(Player.me.buildingsDict[BuildingID.Lumberjack_Hut][0].GetRender().inWorldOverlayTfm.position);
                    break;
                case TutorialActionType.T1_JumpToEntityPanelProductionTab:
                    GameUI.instance.entityInfoPanel2UI.GetSectionToggle(EntityInfo2PanelUI.Section.BUILDING_PRODUCTION).mainTgl.isOn = true;
                    break;
                case TutorialActionType.T1_PromptStoneNaturalResource:
                    // Fixed map tile. The prompter is placed on the ground at that tile's top
                    // land-layer height.
                    var coord = new FloorIntVector2(111,127);
                    GameUI.instance.CreateInWorldPrompter(GameRender.instance.floorRender.GetGroundLocation(coord, Game.instance.floorData.GetLandLayer(coord).topHeight));
                    break;
                case TutorialActionType.T1_ClearInWorldPrompt:
                    GameUI.instance.ClearInWorldPrompter();
                    break;
                case TutorialActionType.CloseItemInfoPanel:
                    GameUI.instance.itemInfoPanelUI.Close();
                    break;
                case TutorialActionType.DisableResourcePanelClose:
                    GameUI.instance.itemInfoPanelUI.SetCloseDisabled(true);
                    break;
                case TutorialActionType.EnableResourcePanelClose:
                    GameUI.instance.itemInfoPanelUI.SetCloseDisabled(false);
                    break;
                case TutorialActionType.DisableBuildingToggle:
                    GameUI.instance.constructionPanelUI.buildModeTgl.interactable = false;
                    break;
                case TutorialActionType.EnableBuildingToggle:
                    GameUI.instance.constructionPanelUI.buildModeTgl.interactable = true;
                    break;
                case TutorialActionType.DisableBuildings:
                    GameUI.instance.constructionPanelUI.buildingGridUI.ClearEnabledBuildings();
                    break;
                case TutorialActionType.EnableAllBuildings:
                    GameUI.instance.constructionPanelUI.buildingGridUI.EnableAllBuildings();
                    break;
                case TutorialActionType.EnableDestroyMode:
                    GameUI.instance.constructionPanelUI.removeModeTgl.gameObject.SetActive(true);
                    GameUI.instance.constructionPanelUI.removeModeTgl.interactable = true;
                    break;
                case TutorialActionType.SetFilteredMinMaxBuildCoord:                  
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).SetMinMaxCoordFilter(segment.minCoord, segment.maxCoord);
                    break;
                case TutorialActionType.ClearFilteredMinMaxBuildCoord:
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ClearMinMaxCoordFilter();
                    break;
                case TutorialActionType.SetHighlightBuildLocation:
                    // Uses only the first entry of focusCoords, which must be non-empty, together
                    // with the segment's focus rotation and flip flag.
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).SetFilterLocation(segment.focusCoords[0], segment.focusRotation, segment.isFocusFlipped);
                    break;
                case TutorialActionType.ClearHighlightBuildLocation:
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ClearFilterLocation();
                    break;
                case TutorialActionType.ReturnToSelectMode:
                    InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
                    break;
                case TutorialActionType.AddPathToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Path);
                    break;
                // The Add...ToVisibleBuildingsHash actions mostly share one pattern: show the
                // category entry, add the building to the visible set, refresh the filters, then
                // clear the enabled list and enable only the new building so it is the single
                // selectable choice.
                case TutorialActionType.AddWellToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.FoodWater);
                    visibleBuildingsHash.Add(BuildingID.Well);
                    this.RefreshVisibleBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.ClearEnabledBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.EnableBuildings(BuildingID.Well);
                    break;
                case TutorialActionType.SetFilteredRoadCoords:                  
                    // Road filtering takes a start and end coordinate, while path filtering takes
                    // the whole focusCoords list.
                    InputManager.instance.GetInputState<InputRoadState>(InputManager.InputMode.ROAD).SetFilteredCoords(segment.focusStartCoord, segment.focusEndCoord);
                    break;
                case TutorialActionType.ClearFilteredRoadAndPathCoords:
                    InputManager.instance.GetInputState<InputRoadState>(InputManager.InputMode.ROAD).ClearFilteredCoords();
                    InputManager.instance.GetInputState<InputPathState>(InputManager.InputMode.PATH).ClearFilteredCoords();
                    break;
                case TutorialActionType.SetFilteredPathCoords:                  
                    InputManager.instance.GetInputState<InputPathState>(InputManager.InputMode.PATH).SetFilteredCoords(segment.focusCoords);
                    break;
                case TutorialActionType.AddResidenceToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Residential);
                    visibleBuildingsHash.Add(BuildingID.Residence);
                    this.RefreshVisibleBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.ClearEnabledBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.EnableBuildings(BuildingID.Residence);
                    // Limits the build input to rotation only for this step. The fishing hut,
                    // watchtower and resource collector steps reopen all modification modes.
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ChangeModificationMode(InputBuildState.ModificationMode.OnlyRotate);
                    break;
                case TutorialActionType.FilterEntityFirstResidence:
                    GameUI.instance.filteredEntityTypes.Add(EntityInfo.Type.BUILDING);
                    GameUI.instance.filteredBuildingTypes.Add(BuildingID.Residence);
                    break;
                case TutorialActionType.AddFishingHutToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.FoodWater);
                    visibleBuildingsHash.Add(BuildingID.Fishing_Hut);
                    this.RefreshVisibleBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.ClearEnabledBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.EnableBuildings(BuildingID.Fishing_Hut);
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ChangeModificationMode(InputBuildState.ModificationMode.All);
                    break;
                case TutorialActionType.AddLumberjackToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Collection);
                    visibleBuildingsHash.Add(BuildingID.Lumberjack_Hut);
                    this.RefreshVisibleBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.ClearEnabledBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.EnableBuildings(BuildingID.Lumberjack_Hut);
                    break;
                case TutorialActionType.AddWatchtowerToVisibleBuildingsHash:                    
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Military);
                    visibleBuildingsHash.Add(BuildingID.Watchtower);
                    this.RefreshVisibleBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.ClearEnabledBuildings();
                    GameUI.instance.constructionPanelUI.buildingGridUI.EnableBuildings(BuildingID.Watchtower);
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ChangeModificationMode(InputBuildState.ModificationMode.All);
                    break;
                // Unlike the other Add actions, this one leaves the category entries and the
                // enabled-building list unchanged.
                case TutorialActionType.AddResourceCollectorToVisibleBuildingsHash:
                    visibleBuildingsHash.Add(BuildingID.Surface_Mine);
                    this.RefreshVisibleBuildings();
                    InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ChangeModificationMode(InputBuildState.ModificationMode.All);
                    break;
                case TutorialActionType.EnableRoads:
                    GameUI.instance.constructionPanelUI.buildingGridUI.isRoadsDisabled = false;
                    break;
                case TutorialActionType.EnablePaths:
                    GameUI.instance.constructionPanelUI.buildingGridUI.isPathsDisabled = false;                    
                    break;
                case TutorialActionType.DisableRoads:
                    GameUI.instance.constructionPanelUI.buildingGridUI.isRoadsDisabled = true;
                    break;
                case TutorialActionType.DisablePaths:
                    GameUI.instance.constructionPanelUI.buildingGridUI.isPathsDisabled = true;
                    break;
                case TutorialActionType.DisableLandRoutes:
                    GameUI.instance.constructionPanelUI.buildingGridUI.isRoadsDisabled = true;
                    GameUI.instance.constructionPanelUI.buildingGridUI.isPathsDisabled = true;
                    break;
                case TutorialActionType.EnableLandRoutes:
                    GameUI.instance.constructionPanelUI.buildingGridUI.isRoadsDisabled = false;
                    GameUI.instance.constructionPanelUI.buildingGridUI.isPathsDisabled = false;
                    break;
                case TutorialActionType.ShowGlobalEnergyBarUI:
                    GameUI.instance.topCentreGrp.SetActive(true);
                    break;
                // Records completion on Player.me. This is separate from isComplete, which follows
                // the segment index.
                case TutorialActionType.T1_CompleteTutorial:
                    Player.me.CompleteTutorial();
                    break;
                // Replaces the restriction sets with the tutorial's own objects. Of all the
                // actions, only this one installs hiddenBuildingsHash and lockedTechsHash.
                // Building limits and visibleItemSpecGroups are left as they are.
                case TutorialActionType.T2_Init:
                    visibleItemCategoriesHash = currentTutorial.visibleItemCategoriesHash;
                    visibleItemsHash = currentTutorial.visibleItemHash;
                    this.RefreshVisibleItems();
                    visibleBuildingsHash = currentTutorial.visibleBuildingsHash;
                    hiddenBuildingsHash = currentTutorial.hiddenBuildingsHash;
                    lockedTechsHash = currentTutorial.lockedTechHash;
                    this.RefreshVisibleBuildings();
                    GameUI.instance.constructionPanelUI.HideCategoryEntry(ConstructionPanelUI.BuildCategory.Tracks);
                    break;
                // Installs items, visible buildings and limits as HideAllUI does, but keeps the UI
                // groups shown. It also hides four construction categories and the market button
                // and locks war and peace.
                case TutorialActionType.T3_Init:
                    visibleItemCategoriesHash = currentTutorial.visibleItemCategoriesHash;
                    visibleItemsHash = currentTutorial.visibleItemHash;
                    this.RefreshVisibleItems();
                    visibleBuildingsHash = currentTutorial.visibleBuildingsHash;
                    this.RefreshVisibleBuildings();
                    foreach (var stack in currentTutorial.allowedBuildingStacks)
                    {
                        allowedBuildingCountDict[stack.buildingTypeId] = stack.amount;
                    }
                    GameUI.instance.constructionPanelUI.HideCategoryEntry(ConstructionPanelUI.BuildCategory.Transport);
                    GameUI.instance.constructionPanelUI.HideCategoryEntry(ConstructionPanelUI.BuildCategory.Research);
                    GameUI.instance.constructionPanelUI.HideCategoryEntry(ConstructionPanelUI.BuildCategory.Misc);
                    GameUI.instance.constructionPanelUI.HideCategoryEntry(ConstructionPanelUI.BuildCategory.Tracks);

                    GameUI.instance.marketBtn.gameObject.SetActive(false);
                    isDeclareWarLocked = true;
                    isMakePeaceLocked = true;
                    break;
                case TutorialActionType.T1_MoveTopCentreToBottom:
                    GameUI.instance.topCentreGrp.transform.SetAsLastSibling();
                    break;
                case TutorialActionType.T2_ShowTopLeft:                    
                    GameUI.instance.topLeftGrp.SetActive(true);                    
                    GameUI.instance.OpenTopLeftPanel(GameUI.instance.gameScenarioPanel);
                    break;
                case TutorialActionType.T2_ShowTopLeftButtons:
                    GameUI.instance.transportPrioritiesBtn.gameObject.SetActive(true);
                    GameUI.instance.constructionPrioritiesBtn.gameObject.SetActive(true);
                    break;
                // Each special-check toggle changes one flag, then resends all three flags to the
                // build input state.
                case TutorialActionType.T2_EnableSpecialLookoutDistanceCheck:
                    isLookoutDistCheck = true;
                    RefreshSpecialBuildingRules();
                    break;
                case TutorialActionType.T2_DisableSpecialLookoutDistanceCheck:
                    isLookoutDistCheck = false;
                    RefreshSpecialBuildingRules();
                    break;
                case TutorialActionType.T2_EnableSpecialLookout2DistanceCheck:
                    isLookout2DistCheck = true;
                    RefreshSpecialBuildingRules();
                    break;
                case TutorialActionType.T2_DisableSpecialLookout2DistanceCheck:
                    isLookout2DistCheck = false;
                    RefreshSpecialBuildingRules();
                    break;
                case TutorialActionType.T2_EnableBuildingCountCheck:
                    isBuildingCountCheck = true;
                    RefreshSpecialBuildingRules();
                    break;
                case TutorialActionType.T2_DisableBuildingCountCheck:
                    isBuildingCountCheck = false;
                    RefreshSpecialBuildingRules();
                    break;
                case TutorialActionType.T2_SelectFoodCategoryGlobalStorage:
                    GameUI.instance.globalStoragePanelUI.ForceSelectCategory(GlobalStorageCategoryIconUI.Category.WaterFood);
                    break;
                case TutorialActionType.AddLookoutToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Military);
                    // Sets the Watchtower limit to exactly 2, replacing any earlier value instead
                    // of adding to it.
                    allowedBuildingCountDict[BuildingID.Watchtower] = 2;
                    visibleBuildingsHash.Add(BuildingID.Watchtower);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.AddSheepFarmToVisibleBuildingsHash:
                    // Enables the sheep farm in the grid without adding it to
                    // visibleBuildingsHash.
                    GameUI.instance.constructionPanelUI.buildingGridUI.EnableBuildings(BuildingID.Sheep_Farm);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.AddStonecutterToVisibleBuildingsHash:
                    visibleBuildingsHash.Add(BuildingID.Surface_Mine);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.T2_Add3ResidencesToLimit:                    
                    // Raises the existing Residence limit by 4, so 2 becomes 6. The += needs the
                    // key to be present, because Dictionary throws KeyNotFoundException when
                    // reading a missing key.
                    allowedBuildingCountDict[BuildingID.Residence] += 4;
                    break;
                case TutorialActionType.T2_Add1WellToLimit:
                    // Same rule as above: a Well entry must already exist, for example from the
                    // tutorial's allowedBuildingStacks.
                    allowedBuildingCountDict[BuildingID.Well] += 1;
                    break;
                case TutorialActionType.AddSawmillToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Production);
                    visibleBuildingsHash.Add(BuildingID.Sawmill);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.AddForestryToVisibleBuildingsHash:
                    visibleBuildingsHash.Add(BuildingID.Forestry);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.AddFletcherToVisibleBuildingsHash:
                    visibleBuildingsHash.Add(BuildingID.Fletcher);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.AddStorehouseToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Storage);
                    visibleBuildingsHash.Add(BuildingID.Storehouse);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.AddMonumentToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Misc);
                    visibleBuildingsHash.Add(BuildingID.Monument);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.T2_RemoveBuildingLimits:
                    // Removes every limit. The += limit actions afterwards would need their keys
                    // set again first.
                    allowedBuildingCountDict.Clear();
                    break;
                case TutorialActionType.UnlockBuildings:
                    // Clears the grid's enabled-building list, the same call the Add actions make
                    // before enabling their single building.
                    GameUI.instance.constructionPanelUI.buildingGridUI.ClearEnabledBuildings();
                    break;
                case TutorialActionType.T2_ShowProductionToggle:
                    GameUI.instance.globalStoragePanelUI.toggleGrp.gameObject.SetActive(true);
                    GameUI.instance.globalStoragePanelUI.productionModeTgl.gameObject.SetActive(true);
                    break;
                case TutorialActionType.T2_ReenableGlobalItemIcons:
                    GameUI.instance.globalStoragePanelUI.itemGridUI.ClearClickableItems();
                    break;
                case TutorialActionType.T2_UnlockUpgradeMenu:
                    isUpgradeMenuLocked = false;
                    break;
                case TutorialActionType.T2_UnlockUpgradeButton:
                    isUpgradeButtonLocked = false;
                    break;
                case TutorialActionType.AddWorkshopToVisibleBuildingsHash:
                    GameUI.instance.constructionPanelUI.ShowCategoryEntry(ConstructionPanelUI.BuildCategory.Research);
                    visibleBuildingsHash.Add(BuildingID.Workshop);
                    this.RefreshVisibleBuildings();
                    break;
                case TutorialActionType.T3_AI_Attack:
                    // Records a relationship command issued as the first other player that sets
                    // its status toward Player.me to war. At least one other player must exist.
                    Game.instance.RecordUserCommand(new ChangePlayerRelationshipUserCommand(Game.instance.playerManager.GetOtherPlayers()[0], Player.me, PlayerRelationship.Status.WAR), Game.instance.playerManager.GetOtherPlayers()[0]);
                    break;
                case TutorialActionType.PromptAdvisorButton:
                    GameUI.instance.PromptAdvisorButton();
                    break;
                case TutorialActionType.PromptMissionInfoButton:
                    GameUI.instance.PromptMissionInfoButton();
                    break;
            };
        }
    }

    /// <summary>
    /// Sends the locked techs to the research panel and the visible and hidden buildings to the
    /// construction grid. Call it after any change to these sets, since changing them alone does
    /// not update the UI.
    /// </summary>
    private void RefreshVisibleBuildings()
    {
        GameUI.instance.techResearchOverview2PanelUI.FilterTechs(lockedTechsHash);
        GameUI.instance.constructionPanelUI.buildingGridUI.FilterBuildings(visibleBuildingsHash, hiddenBuildingsHash);
    }

    /// <summary>
    /// Applies the category and spec-group filters to the global storage panel.
    /// </summary>
    private void RefreshVisibleItems()
    {
        GameUI.instance.globalStoragePanelUI.FilterCategories(visibleItemCategoriesHash);
        GameUI.instance.globalStoragePanelUI.itemGridUI.FilterVisibleItems(visibleItemSpecGroups);
    }

    /// <summary>
    /// All three flags are sent together, so the build input state matches the full current set of
    /// flags and not just the one that changed.
    /// </summary>
    private void RefreshSpecialBuildingRules()
    {
        InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ToggleTutorialLookoutDistanceCheck(isLookoutDistCheck);
        InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ToggleTutorialLookout2DistanceCheck(isLookout2DistCheck);
        InputManager.instance.GetInputState<InputBuildState>(InputManager.InputMode.BUILD).ToggleTutorialBuildingCountCheck(isBuildingCountCheck);
    }

    /// <summary>
    /// Adds or removes the same handlers for one segment, so true and false calls must be paired on
    /// the same segment and the same player object. Each objective gets its complete/uncomplete
    /// handlers, and each requirement of the four event-backed types subscribes to one player
    /// event. The other requirement types get no event and are re-evaluated only when another event
    /// or a direct call runs CheckCurrentSegmentRequirements.
    /// </summary>
    private void AdjustSegmentListeners(TutorialSegment segment, bool isAdd)
    {
        foreach (var objective in segment.objectives)
        {
            if (isAdd)
            {
                objective.onComplete += Objective_onComplete;
                objective.onUncomplete += Objective_onUncomplete;
            }
            else
            {
                objective.onComplete -= Objective_onComplete;
                objective.onUncomplete -= Objective_onUncomplete;
            }

            foreach (var req in objective.requirements)
            {
                switch (req.type)
                {
                    // A handler is added once per matching requirement, so two such requirements
                    // mean two subscriptions and two checks per event. Removal takes off the same
                    // number.
                    case Requirement.Type.Has_Constructed_Buildings:
                        if (isAdd)
                            player.onBuildingConstructionCompleted += Player_onBuildingConstructionCompleted;
                        else
                            player.onBuildingConstructionCompleted -= Player_onBuildingConstructionCompleted;
                        break;
                    case Requirement.Type.Has_Buildings:
                        if (isAdd)
                            player.onBuildingCreated += Player_onBuildingCreated;
                        else
                            player.onBuildingCreated -= Player_onBuildingCreated;
                        break;
                    case Requirement.Type.Road_Count:
                        if (isAdd)
                            player.onRoadCreated += Player_onRoadCreated;
                        else
                            player.onRoadCreated -= Player_onRoadCreated;
                        break;
                    case Requirement.Type.Tech_Researched:
                        if (isAdd)
                            player.onResearchedTech += Player_onResearchedTech;
                        else
                            player.onResearchedTech -= Player_onResearchedTech;
                        break;        
                    case Requirement.Type.Click_Resource_Storage_Icon:
                        break;
                    case Requirement.Type.Has_Sheep_Fields:
                        break;
                    case Requirement.Type.Has_Forestry_Tiles:
                        break;
                    case Requirement.Type.Has_Lumberjack_Tiles:
                        break;
                    case Requirement.Type.Known_Players:
                        break;
                    case Requirement.Type.Has_Produced_Item:
                        break;
                    case Requirement.Type.Game_Over:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The player event handlers ignore their arguments and re-run the full requirement check for
    /// the current segment.
    /// </summary>
    private void Player_onOtherPlayerRevealed(Player otherPlayer)
    {
        Debug.Log("#TUT# Player_onReveal - player:" + otherPlayer);
        CheckCurrentSegmentRequirements();
    }

    private void Player_onRoadCreated()
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onPathCreated()
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onResearchedTech(TechID obj)
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onGameCompleteRegistered(Player arg1, bool arg2)
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onItemHasProducedChanged(ItemID obj)
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onOwnedLandUpdated(Building arg1)
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onBuildingConstructionCompleted(Building obj)
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onBuildingCreated()
    {
        CheckCurrentSegmentRequirements();
    }

    private void Player_onPathCreated(LandRoute obj)
    {
        CheckCurrentSegmentRequirements();
    }

    /// <summary>
    /// Re-evaluates each objective in both directions. An incomplete objective is completed when
    /// its requirements hold, and a complete one is uncompleted when they stop holding, for example
    /// after a counted building is lost. It ends with CheckAllComplete, so the segment can complete
    /// from here even if no objective changed.
    /// </summary>
    public void CheckCurrentSegmentRequirements()
    {
        foreach (var objective in currentTutorial.segments[currentSegmentIndex].objectives)
        {
            if (objective.isComplete == false)
            {
                if (Requirement.CheckRequirements(player, objective.requirements))
                    objective.Complete();
            }
            else
            {
                if (!Requirement.CheckRequirements(player, objective.requirements))
                    objective.Uncomplete();
            }
        }

        this.CheckAllComplete();
    }

    /// <summary>
    /// An empty objectives list counts as all complete. Repeated calls cannot complete a segment
    /// twice because of the isSegmentComplete guard, and an objective uncompleting later never
    /// reverses a segment that has already completed.
    /// </summary>
    private void CheckAllComplete()
    {

        bool isAllComplete = true;

        foreach (var objective in currentTutorial.segments[currentSegmentIndex].objectives)
        {
            if (!objective.isComplete)
            {
                isAllComplete = false;
                break;
            }
        }

        if (isAllComplete)
            this.CompleteSegment();
    }

    /// <summary>
    /// Objective events only re-count completion and never re-check requirements.
    /// </summary>
    private void Objective_onComplete()
    {
        this.CheckAllComplete();
    }

    private void Objective_onUncomplete()
    {
        this.CheckAllComplete();
    }
    /// <summary>
    /// Writes fields in a fixed order and returns the offset after the last byte. Deserialise must
    /// read the same fields in the same order, so any new field goes into both at the same
    /// position. Fields not written here, such as hiddenBuildingsHash, lockedTechsHash,
    /// visibleItemSpecGroups and isLookout2DistCheck, are not restored by Deserialise.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeObj(this.currentTutorial, buffer, offset);
        offset = DataEncoder.Encode(this.currentSegmentIndex, buffer, offset);
        offset = DataEncoder.Encode(this.isSegmentComplete, buffer, offset);
        offset = DataEncoder.Encode(this.visibleBuildingsHash, buffer, offset);
        offset = DataEncoder.Encode(this.visibleItemCategoriesHash, buffer, offset);
        offset = DataEncoder.Encode(this.visibleItemsHash, buffer, offset);
        // Limits use a dedicated dictionary encoder, and the matching decoder must be used when
        // reading them back.
        offset = DataEncoder.EncodeEnumIntByteDict(this.allowedBuildingCountDict, buffer, offset);
        offset = DataEncoder.Encode(this.isLookoutDistCheck, buffer, offset);
        offset = DataEncoder.Encode(this.isBuildingCountCheck, buffer, offset);
        offset = DataEncoder.Encode(this.isUpgradeMenuLocked, buffer, offset);
        offset = DataEncoder.Encode(this.isUpgradeButtonLocked, buffer, offset);
        return offset;
    }


    /// <summary>
    /// Reads in exactly the order Serialise wrote and assigns new set and dictionary objects
    /// through the out parameters. The player and the listeners are restored afterwards by
    /// OnPostDeserialise.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeObj<TutorialBase>(out this.currentTutorial, buffer, offset);
        offset = DataEncoder.Decode(out this.currentSegmentIndex, buffer, offset);
        offset = DataEncoder.Decode(out this.isSegmentComplete, buffer, offset);
        offset = DataEncoder.Decode(out this.visibleBuildingsHash, buffer, offset);
        offset = DataEncoder.Decode(out this.visibleItemCategoriesHash, buffer, offset);
        offset = DataEncoder.Decode(out this.visibleItemsHash, buffer, offset);
        offset = DataEncoder.DecodeEnumIntByteDict(out this.allowedBuildingCountDict, buffer, offset);
        offset = DataEncoder.Decode(out this.isLookoutDistCheck, buffer, offset);
        offset = DataEncoder.Decode(out this.isBuildingCountCheck, buffer, offset);
        offset = DataEncoder.Decode(out this.isUpgradeMenuLocked, buffer, offset);
        offset = DataEncoder.Decode(out this.isUpgradeButtonLocked, buffer, offset);
        return offset;
    }
}
