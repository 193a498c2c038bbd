/*
 * Drives the tutorial's dialogue panel by pairing event-driven redraws with a per-frame poll of
 * the game's UI and input. Four tutorial events are subscribed through GameEventAggregator, and an
 * advance event stores the new and previous segments and redraws the icon, text, buttons and
 * pooled objective rows. A coroutine hosted on CoreManager calls CustomUpdate every frame.
 * CustomUpdate switches on the current segment's dialogue id, prompts UI elements, completes
 * objectives or calls Advance on the tutorial manager once that step's condition is met. Per-step
 * flags persist across frames so each prompt is issued once rather than every frame. InitGame must
 * run before any of this works, and UnInitGame stops the loop and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial panel: shows the current segment's dialogue and objectives, and watches game state to
/// move the tutorial forward.
/// </summary>
public class TutorialDialoguePanelUI : CorePanelUI {
    #region Content

    /// <summary>
    /// Shows the icon of the segment's focus item or natural resource, and is hidden when the
    /// segment has neither.
    /// </summary>
    [Header("Content")] public Image bodyImg;

    /// <summary>
    /// Holds the segment's parsed dialogue text with the player's name substituted.
    /// </summary>
    public TextMeshProUGUI bodyLbl;

    /// <summary>
    /// Shown when a segment that has objectives reports completion, and hidden again on each
    /// redraw.
    /// </summary>
    public GameObject tickGrp;
    /// <summary>
    /// Its visibility also gates the Enter key, so Enter advances only while this group is shown.
    /// </summary>
    public GameObject nextGrp;
    /// <summary>
    /// The Next and Finish buttons are never both shown by RefreshContent: Finish appears only once
    /// the tutorial manager reports isComplete.
    /// </summary>
    public Button nextBtn;
    public Button finishBtn;
    /// <summary>
    /// Shown only for segments flagged isHideable.
    /// </summary>
    public Button hideBtn;
    /// <summary>
    /// Shown for skippable segments, and hidden as soon as the segment completes.
    /// </summary>
    public GameObject skipGrp;
    /// <summary>
    /// Parent for the pooled objective rows, and visible only when the segment has objectives.
    /// </summary>
    public Transform rowHolder;

    #endregion

    #region Misc

    /// <summary>
    /// Replaces this panel during the building-placement steps: it is initialised with the dialogue
    /// id, and this panel deactivates itself.
    /// </summary>
    [Header("Misc")] public TutorialBlackoutDialogueConstructionOverlayUI constructionDialogueOverlayUI;
    /// <summary>
    /// Replaces this panel for the steps that explain the building info panel, and receives the
    /// whole segment.
    /// </summary>
    public TutorialBlackoutDialogueEntityInfoOverlayUI entityDialogueOverlayUI;

    #endregion

    #region Audio

    /// <summary>
    /// Played when a segment is shown after a previous one, so it stays silent for the first
    /// segment.
    /// </summary>
    [Header("Audio")]
    [SoundGroup]
    public string newSegmentSFX;

    /// <summary>
    /// Played whenever the completion tick is turned on.
    /// </summary>
    [SoundGroup]
    public string segmentCompleteSFX;

    #endregion

    /// <summary>
    /// Set only by the advance event. While it is null, CustomUpdate returns immediately.
    /// </summary>
    TutorialSegment currentSegment;
    /// <summary>
    /// The segment shown before the current one. If it is null, RefreshContent plays no new-segment
    /// sound.
    /// </summary>
    TutorialSegment prevSegment;

    /// <summary>
    /// Two-step state for the speed-controls step: hasPaused records that the game speed reached
    /// zero, and hasUnpaused records that the pause hotkey was then held while running.
    /// </summary>
    bool hasPaused;
    bool hasUnpaused;
    bool prevItemInfoPanelActive;

    /// <summary>
    /// Prompt guards. Each one is set when a prompt is issued and cleared when the player reaches
    /// the next sub-step, so the per-frame loop does not re-issue the same prompt every frame.
    /// </summary>
    bool isPromptingBuildingIcon;
    bool isPromptingBuild;
    bool isPromptingBuildBuilding;
    bool isPromptingProductionToggle;
    bool isPromptingUpgrade;
    bool isPromptingScenario;
    bool isPromptingResourceCategoryIcon;
    bool isPromptingResourceLogsIcon;
    bool isPromptingResourceFishIcon;
    bool isPromptingResourceEnergyIcon;
    bool isPromptingResourceEnergyOverviewTab;

    bool hasShownBlackoutDialogueInfoOverlay;

    bool isExplainGlobalEnergy2b;
    bool isExplainGlobalEnergy2;
    bool isExplainGlobalEnergy2a;
    bool isExplainGlobalEnergy2aa;

    /// <summary>
    /// -1 means the land-route count has not been sampled yet for the split-path step. Otherwise it
    /// holds the count taken on that step's first frame.
    /// </summary>
    int currentPathCount = -1;
    bool hasSetBlackout;
    bool hasSetBlackout2;

    /// <summary>
    /// Throttle for the slower checks: a check runs only once Time.time passes this value, which is
    /// then pushed forward by 1 or 0.5 seconds.
    /// </summary>
    float nextCheckReqTime;

    /// <summary>
    /// The building info panel's section as last seen. A menu prompt fires only when the section
    /// differs from this value, which avoids re-prompting every frame.
    /// </summary>
    EntityInfo2PanelUI.Section curMenuSection;

    /// <summary>
    /// Runs on CoreManager rather than on this object, so polling continues after this panel
    /// deactivates itself to make room for an overlay.
    /// </summary>
    Coroutine updateCo;

    /// <summary>
    /// Rows borrowed from AssetPoolManager. They stay here until ClearRows returns them to the
    /// pool.
    /// </summary>
    List<TutorialDialoguePanelGameObjectiveRowUI> objectiveRows = new List<TutorialDialoguePanelGameObjectiveRowUI>();

    #region Init

    /// <summary>
    /// Restores per-run step state and the default button layout. It also hides both overlays so a
    /// new run starts with only this panel's own content.
    /// </summary>
    void Reset() {
        hasPaused = false;
        hasUnpaused = false;
        prevItemInfoPanelActive = false;

        isPromptingBuild = false;
        isPromptingBuildBuilding = false;
        isPromptingScenario = false;
        isPromptingResourceCategoryIcon = false;
        isPromptingResourceLogsIcon = false;
        isPromptingResourceFishIcon = false;

        isExplainGlobalEnergy2b = false;
        isExplainGlobalEnergy2 = false;
        isExplainGlobalEnergy2a = false;
        isExplainGlobalEnergy2aa = false;

        hasSetBlackout = false;
        hasSetBlackout2 = false;

        // Back to "not sampled", so the split-path step takes a fresh snapshot of the route count.
        currentPathCount = -1;
        nextCheckReqTime = 0;

        hasShownBlackoutDialogueInfoOverlay = false;
        // _NONE differs from any real section, so the first section seen after a reset counts as a
        // change and can trigger a menu prompt.
        curMenuSection = EntityInfo2PanelUI.Section._NONE;

        // Default layout: only Next is visible until RefreshContent applies the segment's own
        // settings.
        skipGrp.gameObject.SetActive(false);
        hideBtn.gameObject.SetActive(false);
        finishBtn.gameObject.SetActive(false);
        nextBtn.gameObject.SetActive(true);

        constructionDialogueOverlayUI.gameObject.SetActive(false);
        entityDialogueOverlayUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Subscribes to the tutorial events and resets state before starting the polling loop, so the
    /// first CustomUpdate sees clean flags.
    /// </summary>
    public override void InitGame() {
        base.InitGame();
        GameEventAggregator.Listen<TutorialSegment>(this, "tutorialSegmentCompleted",
            TutorialManager2_onCompleteSegment);
        GameEventAggregator.Listen<TutorialSegment, TutorialSegment>(this, "tutorialSegmentAdvanced",
            TutorialManager2_onAdvanceSegment);
        GameEventAggregator.Listen(this, "tutorialStarted", TutorialManager2_onStart);
        GameEventAggregator.Listen(this, "hotKeysChanged", TutorialManager2_onHotkeysChanged);

        Reset();
        // Started on CoreManager so that this panel going inactive does not stop the loop. For
        // that reason UnInitGame must stop it explicitly.
        updateCo = CoreManager.instance.StartCoroutine(CustomUpdateCo());
    }

    /// <summary>
    /// Tears down in the reverse order of InitGame. Pooled rows are returned before the base
    /// teardown, and the segment is cleared so the loop does nothing before it is stopped.
    /// </summary>
    public override void UnInitGame() {
        GameEventAggregator.StopListening(this, "tutorialSegmentCompleted");
        GameEventAggregator.StopListening(this, "tutorialSegmentAdvanced");
        GameEventAggregator.StopListening(this, "tutorialStarted");
        GameEventAggregator.StopListening(this, "hotKeysChanged");

        ClearRows();
        base.UnInitGame();

        currentSegment = null;

        // updateCo is null if InitGame never ran, so StopCoroutine is called only on a coroutine
        // that was actually started.
        if (updateCo != null) {
            CoreManager.instance.StopCoroutine(updateCo);
        }

        updateCo = null;
    }

    #endregion

    #region Events

    void TutorialManager2_onHotkeysChanged() { }

    /// <summary>
    /// Makes the panel visible when a tutorial starts. Content arrives with the first advance
    /// event.
    /// </summary>
    void TutorialManager2_onStart() {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The parameter shadows the field of the same name, so this.prevSegment is needed to store it.
    /// </summary>
    void TutorialManager2_onAdvanceSegment(TutorialSegment prevSegment, TutorialSegment newSegment) {
        currentSegment = newSegment;
        this.prevSegment = prevSegment;

        RefreshContent();
    }

    #endregion

    #region Main

    /// <summary>
    /// Rebuilds everything shown for currentSegment. It must only run after an advance event has
    /// set currentSegment.
    /// </summary>
    void RefreshContent() {
        // The item icon wins over the natural-resource icon when a segment sets both, and the
        // image is hidden when neither is set.
        if (currentSegment.focusItemTypeId != ItemID._NONE) {
            bodyImg.sprite = IconManager.instance.GetSpriteIcon(currentSegment.focusItemTypeId);
            bodyImg.gameObject.SetActive(true);
        } else if (currentSegment.focusNaturalResourceTypeId != NaturalResourceID._NONE) {
            bodyImg.sprite = IconManager.instance.GetSpriteIcon(currentSegment.focusNaturalResourceTypeId);
            bodyImg.gameObject.SetActive(true);
        } else {
            bodyImg.gameObject.SetActive(false);
        }

        // The text is looked up by dialogue id and parsed, then the literal "<name>" placeholder
        // is replaced with the local player's name.
        var bodyStr = Lexicon.GetTutorialDialogue(currentSegment.dialogueId).ParseGameText();
        bodyStr = bodyStr.Replace("<name>", Player.me.name);

        bodyLbl.text = bodyStr;

        // Segments without objectives can be advanced right away. For segments with objectives,
        // Next stays hidden until the completion event reveals it.
        nextGrp.gameObject.SetActive(currentSegment.objectives.Count == 0);
        finishBtn.gameObject.SetActive(Game.instance.tutorialManager2.isComplete);
        nextBtn.gameObject.SetActive(!Game.instance.tutorialManager2.isComplete);
        // Passing false clears any tick left from the previous segment without playing the
        // completion sound.
        ToggleTick(false);
        hideBtn.gameObject.SetActive(currentSegment.isHideable);
        skipGrp.gameObject.SetActive(currentSegment.isSkippable);

        DrawObjectives();

        if (prevSegment != null) {
            MasterAudio.PlaySoundAndForget(newSegmentSFX);
        }
    }

    /// <summary>
    /// Called when the manager reports a segment done. It reveals Next and withdraws Skip, but
    /// shows the tick and its sound only for segments that had objectives.
    /// </summary>
    void TutorialManager2_onCompleteSegment(TutorialSegment completedSegment) {
        nextGrp.gameObject.SetActive(true);
        skipGrp.gameObject.SetActive(false);

        if (completedSegment.objectives.Count > 0) {
            ToggleTick(true);
        }
    }

    /// <summary>
    /// The sound plays on every call with true, so callers pass true only at the moment of
    /// completion.
    /// </summary>
    void ToggleTick(bool isOn) {
        if (isOn) {
            MasterAudio.PlaySoundAndForget(segmentCompleteSFX);
        }

        tickGrp.gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Only asks the manager to advance. The panel redraws when the tutorialSegmentAdvanced event
    /// arrives, not here.
    /// </summary>
    void DoNext() {
        Game.instance.tutorialManager2.Advance();
    }

    /// <summary>
    /// Ends the tutorial by chaining to the next scenario. If there is no next scenario id, or the
    /// id is not found, the game returns to the main menu. A found scenario loads at CASUAL
    /// difficulty.
    /// </summary>
    void DoComplete() {
        var tutScenarioId = Game.instance.tutorialManager2.currentTutorial.nextScenarioId;

        if (tutScenarioId == ScenarioID._NO_SCENARIO) {
            CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
            return;
        }

        var nextScenario = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(tutScenarioId);

        if (nextScenario != null) {
            CoreManager.instance.QuitGame(tutScenarioId, ScenarioDifficulty.CASUAL);
        } else {
            CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
        }
    }

    #endregion

    #region Objective Rows

    /// <summary>
    /// Returns rows to the pool from last to first, then empties the list. For example, three rows
    /// are returned at indices 2, 1 and 0.
    /// </summary>
    void ClearRows() {
        var rowCount = objectiveRows.Count;

        while (rowCount-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance
                .ResetItem<TutorialDialoguePanelGameObjectiveRowUI>(objectiveRows[rowCount]);
        }

        objectiveRows.Clear();
    }

    /// <summary>
    /// Always clears the old rows first. Rows are built only in SCENARIO_A, and in other scenarios
    /// rowHolder's visibility is left as it was.
    /// </summary>
    void DrawObjectives() {
        ClearRows();

        if (Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A) {
            return;
        }

        // Visibility depends on the objective count, so the holder shows even when every objective
        // is skipped below.
        rowHolder.gameObject.SetActive(currentSegment.objectives.Count > 0);

        foreach (var segmentObjective in currentSegment.objectives) {
            // Objectives with the _Empty dialogue id get no row, but can still be completed by the
            // loop, as in the resource overview steps.
            if (segmentObjective.dialogueId == TutorialDialogueID._Empty) {
                continue;
            }

            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<TutorialDialoguePanelGameObjectiveRowUI>();
            rowUI.Init(segmentObjective);
            rowUI.Activate(rowHolder);
            objectiveRows.Add(rowUI);
        }
    }

    #endregion

    #region Custom Update

    /// <summary>
    /// Runs CustomUpdate once per frame, yielding null between calls, until UnInitGame stops it.
    /// </summary>
    IEnumerator CustomUpdateCo() {
        while (true) {
            CustomUpdate();
            yield return null;
        }
    }

    /// <summary>
    /// Polls input and UI state for the current segment. Within each case, the first true branch
    /// wins for the frame, so the order of the else-if chains is the order of the sub-steps.
    /// </summary>
    void CustomUpdate() {
        if (currentSegment == null) {
            return;
        }

        // Pressing M while N is held reveals the Next group, which then also enables the Enter
        // key.
        if (Input.GetKeyDown(KeyCode.M) && Input.GetKey(KeyCode.N)) {
            nextGrp.gameObject.SetActive(true);
        }

        // Enter and keypad Enter act as Next, but only while the Next group is visible.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            if (nextGrp.gameObject.activeSelf) {
                DoNext();
            }
        }

        switch (currentSegment.dialogueId) {
            case TutorialDialogueID.T1_KeyboardControls:

                // Holding any of the four pan hotkeys completes the pan objective. The segment
                // must contain an objective with that id, and Complete is called on every frame
                // the key is held.
                if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.CameraPanLeft])) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_KeyboardControls_TaskPan).Complete();
                } else if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.CameraPanRight])) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_KeyboardControls_TaskPan).Complete();
                } else if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.CameraPanForward])) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_KeyboardControls_TaskPan).Complete();
                } else if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.CameraPanBack])) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_KeyboardControls_TaskPan).Complete();
                }

                // Either rotate hotkey completes the rotate objective. It is checked separately
                // from panning, so both objectives can complete on the same frame.
                if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.CameraRotateLeft])) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_KeyboardControls_TaskRotate).Complete();
                } else if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.CameraRotateRight])) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_KeyboardControls_TaskRotate).Complete();
                }

                break;

            case TutorialDialogueID.T1_MouseControls:

                // Each mouse action completes its own objective independently: drag-scroll for
                // pan, rotate-view for tilt, and any non-zero scroll-wheel value for zoom.
                if (InputManager.instance.isDragScrolling) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_MouseControls_TaskPan).Complete();
                }

                if (InputManager.instance.isRotateViewing) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_MouseControls_TaskTilt).Complete();
                }

                if (!Mathf.Approximately(Input.GetAxis("Mouse ScrollWheel"), 0)) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_MouseControls_TaskZoom).Complete();
                }

                break;

            case TutorialDialogueID.T1_ResourceStorage:

                // Two-stage prompt. If the storage grid is not on Construction, the category icon
                // at index 1 is prompted once and the logs flag is cleared, so the logs icon is
                // prompted again after the player comes back. Otherwise the category prompt is
                // removed and LOGS is prompted once.
                if (GameUI.instance.globalStoragePanelUI.itemGridUI.currentCategory !=
                    GlobalStorageCategoryIconUI.Category.Construction) {
                    if (!isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[1].Prompt();
                        isPromptingResourceCategoryIcon = true;
                    }

                    isPromptingResourceLogsIcon = false;
                } else {
                    if (isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[1].Unprompt();
                    }

                    isPromptingResourceCategoryIcon = false;

                    if (!isPromptingResourceLogsIcon) {
                        GameUI.instance.globalStoragePanelUI.itemGridUI.PromptIcon(ItemID.LOGS);
                        isPromptingResourceLogsIcon = true;
                    }
                }

                // Advances once the item info panel is open on logs, whichever stage the prompts
                // reached.
                if (GameUI.instance.itemInfoPanelUI.gameObject.activeSelf) {
                    if (GameUI.instance.itemInfoPanelUI.itemTypeId == ItemID.LOGS) {
                        Game.instance.tutorialManager2.Advance();
                    }
                }

                break;

            case TutorialDialogueID.T1_ResourceClickOverview:

                // Completes the segment's _Empty objective while the item info panel shows its
                // overview section.
                if (GameUI.instance.itemInfoPanelUI.gameObject.activeSelf) {
                    if (GameUI.instance.itemInfoPanelUI.currentSection == ItemInfoPanelUI.Section.OVERVIEW) {
                        currentSegment.objectives
                            .Find(_obj => _obj.dialogueId == TutorialDialogueID._Empty).Complete();
                    }
                }

                break;

            case TutorialDialogueID.T1_ResourceCloseOverview:

                // Completes the _Empty objective as soon as the item info panel is closed.
                if (!GameUI.instance.itemInfoPanelUI.gameObject.activeSelf) {
                    currentSegment.objectives
                        .Find(_obj => _obj.dialogueId == TutorialDialogueID._Empty).Complete();
                }

                break;

            // Sub-steps in order: prompt Build mode while the panel is closed, notice that it
            // opened, wait for the Resource_Collection category, then advance once a building is
            // being placed. For example, frame 1 has mode None and the prompt is issued; frame 2
            // has mode Build and the flag clears; then the category matches and
            // isPromptingBuildBuilding is set, which is what lets the BUILD-input branch be
            // reached.
            case TutorialDialogueID.T1_BuildLumberjackHut:
            case TutorialDialogueID.T1_PlaceLumberjackHut:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                    isPromptingBuildBuilding = false;
                    hasShownBlackoutDialogueInfoOverlay = false;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding) {
                    if (GameUI.instance.constructionPanelUI.buildingGridUI.currentCategory ==
                        Building.Category.Resource_Collection) {
                        isPromptingBuildBuilding = true;
                    }
                } else if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILD &&
                           !hasShownBlackoutDialogueInfoOverlay) {
                    Game.instance.tutorialManager2.Advance();
                    // The construction overlay takes over and this panel hides itself.
                    // hasShownBlackoutDialogueInfoOverlay stops the branch from repeating on later
                    // frames, while the loop keeps running on CoreManager.
                    constructionDialogueOverlayUI.Init2(currentSegment.dialogueId);
                    gameObject.SetActive(false);
                    hasShownBlackoutDialogueInfoOverlay = true;
                } else if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILD &&
                           currentSegment.dialogueId == TutorialDialogueID.T1_BuildResidence) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T1_ExplainEntityConstruction:

                // While the building info panel is closed and at least one lumberjack hut exists,
                // the first hut's LOGS demand marker is prompted every frame, if it is found.
                if (!GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf &&
                    Player.me.buildingCountDict[BuildingID.Lumberjack_Hut] > 0) {
                    isPromptingBuildingIcon = true;
                    var demandUI = GameUI.instance.FindInWorldEntityOverlayDemandUI(
                        Player.me.buildingsDict[BuildingID.Lumberjack_Hut][0], ItemID.LOGS);

                    if (demandUI != null) {
                        demandUI.Prompt();
                    }
                } else if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf && GameUI.instance.entityInfoPanel2UI.entity.Is(BuildingID.Lumberjack_Hut)) {
                    isPromptingBuildingIcon = false;
                    Game.instance.tutorialManager2.Advance();
                    entityDialogueOverlayUI.Init(currentSegment);
                    gameObject.SetActive(false);
                }

                break;

            // Same Build-mode sequence as the placement steps, except that it prompts the path
            // category and then DIRT_ROAD when the grid shows land routes. It advances once
            // road-drawing input mode is active.
            case TutorialDialogueID.T1_RoadToLumberjackHut1:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                    isPromptingBuildBuilding = false;
                    GameUI.instance.constructionPanelUI.PromptPathCategoryIcon();
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding) {
                    if (GameUI.instance.constructionPanelUI.buildingGridUI.constructionType ==
                        ConstructionBuildingGridUI.ConstructionType.LandRoutes) {
                        GameUI.instance.constructionPanelUI.buildingGridUI.PromptIcon(LandRouteID.DIRT_ROAD);
                        isPromptingBuildBuilding = true;
                    }
                } else if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.ROAD) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T1_LumberjackHutConstructionComplete:

                // Indexes the first lumberjack hut, so it relies on at least one existing. It
                // advances when that hut's worker unit has arrived.
                if (Player.me.buildingsDict[BuildingID.Lumberjack_Hut][0].hasWorkerUnitArrived) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T1_LumberjackHutWaitForBot:

                // Advances once the building info panel shows a lumberjack hut.
                if (!GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    isPromptingBuildingIcon = true;
                } else if (GameUI.instance.entityInfoPanel2UI.entity.Is(BuildingID.Lumberjack_Hut)) {
                    isPromptingBuildingIcon = false;
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            // These two steps only hand over to the entity overlay. The hand-off repeats every
            // frame until the segment changes, keeping this panel hidden.
            case TutorialDialogueID.T1_ExplainEntityProductionPanel1:

                entityDialogueOverlayUI.Init(currentSegment);
                gameObject.SetActive(false);

                break;

            case TutorialDialogueID.T1_ExplainEntityProductionPanel2:

                entityDialogueOverlayUI.Init(currentSegment);
                gameObject.SetActive(false);

                break;

            // Same sequence as the lumberjack placement, using the residential category.
            case TutorialDialogueID.T1_BuildResidence0:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                    isPromptingBuildBuilding = false;
                    hasShownBlackoutDialogueInfoOverlay = false;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                    GameUI.instance.constructionPanelUI.PromptResidentialCategoryIcon();
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding) {
                    if (GameUI.instance.constructionPanelUI.buildingGridUI.currentCategory ==
                        Building.Category.Residential) {
                        isPromptingBuildBuilding = true;
                    }
                } else if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILD &&
                           !hasShownBlackoutDialogueInfoOverlay) {
                    Game.instance.tutorialManager2.Advance();
                    constructionDialogueOverlayUI.Init2(currentSegment.dialogueId);
                    gameObject.SetActive(false);
                    hasShownBlackoutDialogueInfoOverlay = true;
                } else if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILD &&
                           currentSegment.dialogueId == TutorialDialogueID.T1_BuildResidence) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            // This step only issues prompts (Build mode, path category, DIRT_ROAD icon) and has no
            // advancing branch of its own.
            case TutorialDialogueID.T1_ConnectResidence:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                    isPromptingBuildBuilding = false;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                    GameUI.instance.constructionPanelUI.PromptPathCategoryIcon();
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding &&
                           GameUI.instance.constructionPanelUI.buildingGridUI.constructionType ==
                           ConstructionBuildingGridUI.ConstructionType.LandRoutes) {
                    GameUI.instance.constructionPanelUI.buildingGridUI.PromptIcon(LandRouteID.DIRT_ROAD);
                    isPromptingBuildBuilding = true;
                }

                break;

            // Also prompt-only: it guides the player to Build mode and the Food_Production1
            // category.
            case TutorialDialogueID.T1_BuildWell:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                    isPromptingBuildBuilding = false;
                    hasShownBlackoutDialogueInfoOverlay = false;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                    GameUI.instance.constructionPanelUI.PromptFoodCategoryIcon();
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding) {
                    if (GameUI.instance.constructionPanelUI.buildingGridUI.currentCategory ==
                        Building.Category.Food_Production1) {
                        isPromptingBuildBuilding = true;
                    }
                }

                break;

            // Guides to DIRT_PATH. It advances once path input mode is active and the first well
            // has a flag.
            case TutorialDialogueID.T1_BuildPath:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                    isPromptingBuildBuilding = false;
                    GameUI.instance.constructionPanelUI.PromptPathCategoryIcon();
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding) {
                    if (GameUI.instance.constructionPanelUI.buildingGridUI.constructionType ==
                        ConstructionBuildingGridUI.ConstructionType.LandRoutes) {
                        GameUI.instance.constructionPanelUI.buildingGridUI.PromptIcon(LandRouteID.DIRT_PATH);
                        isPromptingBuildBuilding = true;
                    }
                } else if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.PATH &&
                           Player.me.buildingCountDict[BuildingID.Well] > 0 &&
                           Player.me.buildingsDict[BuildingID.Well][0].flag != null) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            // Both ids share the prompts, including the Fishing_Hut icon. Only T1_BuildFishingHut
            // advances on BUILD input; during T1_PlaceFishingHut that branch stays false.
            case TutorialDialogueID.T1_BuildFishingHut:
            case TutorialDialogueID.T1_PlaceFishingHut:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                    isPromptingBuildBuilding = false;
                    hasShownBlackoutDialogueInfoOverlay = false;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                    GameUI.instance.constructionPanelUI.PromptFoodCategoryIcon();
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding) {
                    if (GameUI.instance.constructionPanelUI.buildingGridUI.currentCategory ==
                        Building.Category.Food_Production1) {
                        GameUI.instance.constructionPanelUI.buildingGridUI.PromptIcon(BuildingID.Fishing_Hut);
                        isPromptingBuildBuilding = true;
                    }
                } else if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILD &&
                           currentSegment.dialogueId == TutorialDialogueID.T1_BuildFishingHut) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            // Like the path step, but it waits for a flag on the first fishing hut.
            case TutorialDialogueID.T1_ConnectFishingHut:

                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                } else if (isPromptingBuild && GameUI.instance.constructionPanelUI.currentMode ==
                           ConstructionPanelUI.Mode.Build) {
                    isPromptingBuild = false;
                    isPromptingBuildBuilding = false;
                    GameUI.instance.constructionPanelUI.PromptPathCategoryIcon();
                } else if (!isPromptingBuild &&
                           GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           !isPromptingBuildBuilding) {
                    if (GameUI.instance.constructionPanelUI.buildingGridUI.constructionType ==
                        ConstructionBuildingGridUI.ConstructionType.LandRoutes) {
                        GameUI.instance.constructionPanelUI.buildingGridUI.PromptIcon(LandRouteID.DIRT_PATH);
                        isPromptingBuildBuilding = true;
                    }
                } else if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.PATH &&
                           Player.me.buildingCountDict[BuildingID.Fishing_Hut] > 0 &&
                           Player.me.buildingsDict[BuildingID.Fishing_Hut][0].flag != null) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T1_SpeedControls:

                // A speed of zero marks a pause. The pause objective then needs a later frame with
                // the game running while the pause hotkey is held.
                if (CoreManager.instance.GetGameSpeed() == 0) {
                    hasPaused = true;
                }

                if (CoreManager.instance.GetGameSpeed() > 0 &&
                    hasPaused && Input.GetKey(HotKeys.hotkeyDict[HotKeyID.GameSpeedPause])) {
                    hasUnpaused = true;
                }

                // Once hasUnpaused is set, the pause objective is completed on every following
                // frame of this step.
                if (hasUnpaused) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_SpeedControls_TaskPause).Complete();
                }

                // The speed hotkeys count only while the game is not paused.
                if (CoreManager.instance.GetGameSpeed() != 0)
                {
                    var didDecreaseSpeed = Input.GetKey(HotKeys.hotkeyDict[HotKeyID.GameSpeedDecrease]);
                    var didIncreaseSpeed = Input.GetKey(HotKeys.hotkeyDict[HotKeyID.GameSpeedIncrease]);

                    if (didDecreaseSpeed || didIncreaseSpeed) {
                        currentSegment.objectives.Find(_obj =>
                            _obj.dialogueId == TutorialDialogueID.T1_SpeedControls_TaskSpeedUpDown).Complete();
                    }
                }

                // Clicks on the speed widget complete a separate objective, based on the widget's
                // own hasChangedGameSpeed flag.
                if (GameUI.instance.gameSpeedWidgetUI.hasChangedGameSpeed) {
                    currentSegment.objectives.Find(_obj =>
                        _obj.dialogueId == TutorialDialogueID.T1_SpeedControls_TaskButtons).Complete();
                }

                break;

            case TutorialDialogueID.T1_ClickStoneDeposit:

                // Advances when the building info panel shows any natural resource.
                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    if (GameUI.instance.entityInfoPanel2UI.entity.type == EntityInfo.Type.NATURAL_RESOURCE) {
                        Game.instance.tutorialManager2.Advance();
                    }
                }

                break;

            case TutorialDialogueID.T1_BuildWatchtower:

                if (Player.me.buildingCountDict[BuildingID.Watchtower] > 0) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T1_ConnectWatchtower:

                // Uses TryGetValue, so missing watchtower entries simply wait. It advances once
                // the first watchtower has at least one flag.
                if (Player.me.buildingCountDict.TryGetValue(BuildingID.Watchtower, out var watchtowerCount) &&
                    watchtowerCount > 0 &&
                    Player.me.buildingsDict.TryGetValue(BuildingID.Watchtower, out var watchtowers) &&
                    watchtowers[0].flags.Count > 0) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T1_ForestryPlantTrees:

                // Prompts the priority-layers menu each time the panel moves to a different
                // section other than that one. Recording curMenuSection stops the prompt from
                // firing again while the section stays the same.
                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    if (curMenuSection != GameUI.instance.entityInfoPanel2UI.currentSection
                        && GameUI.instance.entityInfoPanel2UI.currentSection !=
                        EntityInfo2PanelUI.Section.BUILDING_PRIORITY_LAYERS) {
                        GameUI.instance.entityInfoPanel2UI.PromptMenu(
                            EntityInfo2PanelUI.Section.BUILDING_PRIORITY_LAYERS);
                    }

                    curMenuSection = GameUI.instance.entityInfoPanel2UI.currentSection;
                }

                // The manager's requirement check runs at most about once per second. For example,
                // a check at 10.2 s sets the next one for 11.2 s.
                if (Time.time > nextCheckReqTime) {
                    Game.instance.tutorialManager2.CheckCurrentSegmentRequirements();
                    nextCheckReqTime = Time.time + 1;
                }

                break;

            case TutorialDialogueID.T1_WaitWatchtowerComplete:

                // Advances once the first watchtower is occupied by a soldier.
                if (Player.me.buildingCountDict[BuildingID.Watchtower] > 0 &&
                    Player.me.buildingsDict[BuildingID.Watchtower][0].militaryData.hasSoldierOccupied) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T1_SurfaceMineComplete:

                // Same two-stage prompt as the storage steps, but with the category icon at index
                // 0 and the ENERGY_L1 icon.
                if (GameUI.instance.globalStoragePanelUI.itemGridUI.currentCategory !=
                    GlobalStorageCategoryIconUI.Category.Energy) {
                    if (!isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[0].Prompt();
                        isPromptingResourceCategoryIcon = true;
                    }

                    isPromptingResourceEnergyIcon = false;
                } else {
                    if (isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[0].Unprompt();
                    }

                    isPromptingResourceCategoryIcon = false;

                    if (!isPromptingResourceEnergyIcon) {
                        GameUI.instance.globalStoragePanelUI.itemGridUI.PromptIcon(ItemID.ENERGY_L1);
                        isPromptingResourceEnergyIcon = true;
                    }
                }

                // With the energy item panel open, the step advances on the overview section, and
                // otherwise prompts the overview tab once.
                if (GameUI.instance.itemInfoPanelUI.gameObject.activeSelf &&
                    GameUI.instance.itemInfoPanelUI.itemTypeId == ItemID.ENERGY_L1) {
                    if (GameUI.instance.itemInfoPanelUI.currentSection == ItemInfoPanelUI.Section.OVERVIEW) {
                        Game.instance.tutorialManager2.Advance();
                    } else if (!isPromptingResourceEnergyOverviewTab &&
                               GameUI.instance.itemInfoPanelUI.currentSection !=
                               ItemInfoPanelUI.Section.OVERVIEW) {
                        isPromptingResourceEnergyOverviewTab = true;
                        GameUI.instance.itemInfoPanelUI.PromptClickOverview();
                    }
                } else {
                    // Cleared when the panel is closed or shows another item, so the overview-tab
                    // prompt can be shown again.
                    isPromptingResourceEnergyOverviewTab = false;
                }

                break;

            case TutorialDialogueID.T2_Welcome2:

                // These steps each advance when a named UI panel becomes active.
                if (GameUI.instance.gameScenarioPanel.gameObject.activeSelf) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_SoloInstructions:

                if (GameUI.instance.advisorPanel.gameObject.activeSelf) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_SoloInstructionsB1:

                if (GameUI.instance.infoPanel.gameObject.activeSelf) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_SoloInstructionsB3:

                if (GameUI.instance.advisorPanel.gameObject.activeSelf) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_BuildLookout2bPath2:

                // The first frame of this step records the current land-route count and clears
                // hasSplitPath. The step advances once the count has grown and a split has been
                // recorded, for example from 12 recorded routes to 13 with hasSplitPath true.
                if (currentPathCount == -1) {
                    currentPathCount = Player.me.landRoutes.Count;
                    Game.instance.hasSplitPath = false;
                } else if (Player.me.landRoutes.Count > currentPathCount && Game.instance.hasSplitPath) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_CheckWaterBalance:

                // The production toggle is prompted once. The step advances as soon as the storage
                // panel is in PRODUCTION mode, whether or not the prompt was shown.
                if (GameUI.instance.globalStoragePanelUI.currentMode != GlobalStoragePanelUI.Type.PRODUCTION &&
                    !isPromptingProductionToggle) {
                    GameUI.instance.globalStoragePanelUI.PromptProductionToggle();
                    isPromptingProductionToggle = true;
                } else if (GameUI.instance.globalStoragePanelUI.currentMode == GlobalStoragePanelUI.Type.PRODUCTION) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_CheckWaterBalance2:

                // Reuses the logs-icon flag to guard the WATER icon prompt. It advances once the
                // item panel shows water.
                if (GameUI.instance.globalStoragePanelUI.itemGridUI.currentCategory !=
                    GlobalStorageCategoryIconUI.Category.Construction) {
                    if (!isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[1].Prompt();
                        isPromptingResourceCategoryIcon = true;
                    }

                    isPromptingResourceLogsIcon = false;
                } else {
                    if (isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[1].Unprompt();
                    }

                    isPromptingResourceCategoryIcon = false;

                    if (!isPromptingResourceLogsIcon) {
                        GameUI.instance.globalStoragePanelUI.itemGridUI.PromptIcon(ItemID.WATER);
                        isPromptingResourceLogsIcon = true;
                    }
                }

                if (GameUI.instance.itemInfoPanelUI.gameObject.activeSelf) {
                    if (GameUI.instance.itemInfoPanelUI.itemTypeId == ItemID.WATER) {
                        Game.instance.tutorialManager2.Advance();
                    }
                }

                break;

            case TutorialDialogueID.T2_CheckFoodBalance:

                // The same pattern with the FISH icon and its own flag.
                if (GameUI.instance.globalStoragePanelUI.itemGridUI.currentCategory !=
                    GlobalStorageCategoryIconUI.Category.Construction) {
                    if (!isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[1].Prompt();
                        isPromptingResourceCategoryIcon = true;
                    }

                    isPromptingResourceFishIcon = false;
                } else {
                    if (isPromptingResourceCategoryIcon) {
                        GameUI.instance.globalStoragePanelUI.categoryIconUIs[1].Unprompt();
                    }

                    isPromptingResourceCategoryIcon = false;

                    if (!isPromptingResourceFishIcon) {
                        GameUI.instance.globalStoragePanelUI.itemGridUI.PromptIcon(ItemID.FISH);
                        isPromptingResourceFishIcon = true;
                    }
                }

                if (GameUI.instance.itemInfoPanelUI.gameObject.activeSelf) {
                    if (GameUI.instance.itemInfoPanelUI.itemTypeId == ItemID.FISH) {
                        Game.instance.tutorialManager2.Advance();
                    }
                }

                break;

            case TutorialDialogueID.T2_CreateSheepFarmFields:

                // Prompts the structures menu on section changes, and the requirement check runs
                // about once per second.
                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    if (curMenuSection != GameUI.instance.entityInfoPanel2UI.currentSection
                        && GameUI.instance.entityInfoPanel2UI.currentSection !=
                        EntityInfo2PanelUI.Section.BUILDING_STRUCTURES) {
                        GameUI.instance.entityInfoPanel2UI.PromptMenu(
                            EntityInfo2PanelUI.Section.BUILDING_STRUCTURES);
                    }

                    curMenuSection = GameUI.instance.entityInfoPanel2UI.currentSection;
                }

                if (Time.time > nextCheckReqTime) {
                    Game.instance.tutorialManager2.CheckCurrentSegmentRequirements();

                    nextCheckReqTime = Time.time + 1;
                }

                break;

            case TutorialDialogueID.T2_CreateSheepFarmFields2:

                // Advances as soon as the input mode is anything other than STRUCTURE.
                if (InputManager.instance.currentInputState.inputMode != InputManager.InputMode.STRUCTURE) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_UpgradeResidence1:

                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    // Acts only on a section change: it prompts the upgrade menu if the new
                    // section is something else, and advances if the panel switched into the
                    // upgrade section.
                    if (curMenuSection != GameUI.instance.entityInfoPanel2UI.currentSection) {
                        if (GameUI.instance.entityInfoPanel2UI.currentSection !=
                            EntityInfo2PanelUI.Section.BUILDING_UPGRADE) {
                            GameUI.instance.entityInfoPanel2UI.PromptMenu(
                                EntityInfo2PanelUI.Section.BUILDING_UPGRADE);
                        } else {
                            Game.instance.tutorialManager2.Advance();
                        }
                    }

                    curMenuSection = GameUI.instance.entityInfoPanel2UI.currentSection;
                }

                break;

            case TutorialDialogueID.T2_UpgradeResidence3:

                // Advances once any residence upgrade is recorded. It indexes the Residence entry
                // directly.
                if (Player.me.buildingsUpgradeDict[BuildingID.Residence].Count > 0) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T2_SecondLumberjackComplete:

                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    // Advances while the upgrade section is shown. Otherwise the upgrade menu is
                    // prompted once, guarded by isPromptingUpgrade.
                    if (GameUI.instance.entityInfoPanel2UI.currentSection ==
                        EntityInfo2PanelUI.Section.BUILDING_UPGRADE) {
                        Game.instance.tutorialManager2.Advance();
                    } else if (!isPromptingUpgrade) {
                        GameUI.instance.entityInfoPanel2UI.PromptMenu(
                            EntityInfo2PanelUI.Section.BUILDING_UPGRADE);
                        isPromptingUpgrade = true;
                    }
                }

                break;

            case TutorialDialogueID.T2_SwitchToWool:

                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    // Prompts the production menu when the panel moves to a different section
                    // other than production.
                    if (curMenuSection != GameUI.instance.entityInfoPanel2UI.currentSection
                        && GameUI.instance.entityInfoPanel2UI.currentSection !=
                        EntityInfo2PanelUI.Section.BUILDING_PRODUCTION) {
                        GameUI.instance.entityInfoPanel2UI.PromptMenu(
                            EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
                    }

                    curMenuSection = GameUI.instance.entityInfoPanel2UI.currentSection;
                }

                // About twice a second, it reads the first sheep farm's production balance for
                // wool and advances at 50 or more. For example, 49.9 waits and 50 advances.
                if (Time.time > nextCheckReqTime) {
                    var sheepFarm = Player.me.buildingsDict[BuildingID.Sheep_Farm][0];
                    var filledProductionRatio =
                        sheepFarm.productionData.GetProductionBalance(ItemID.WOOL);

                    if (filledProductionRatio >= 50) {
                        Game.instance.tutorialManager2.Advance();
                    }

                    nextCheckReqTime = Time.time + 0.5f;
                }

                break;

            case TutorialDialogueID.T2_ForestryAllocateTiles:

                // These two steps match the forestry step: a priority-layers menu prompt on
                // section change and a requirement check about once a second.
                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    if (curMenuSection != GameUI.instance.entityInfoPanel2UI.currentSection
                        && GameUI.instance.entityInfoPanel2UI.currentSection !=
                        EntityInfo2PanelUI.Section.BUILDING_PRIORITY_LAYERS) {
                        GameUI.instance.entityInfoPanel2UI.PromptMenu(
                            EntityInfo2PanelUI.Section.BUILDING_PRIORITY_LAYERS);
                    }

                    curMenuSection = GameUI.instance.entityInfoPanel2UI.currentSection;
                }

                if (Time.time > nextCheckReqTime) {
                    Game.instance.tutorialManager2.CheckCurrentSegmentRequirements();

                    nextCheckReqTime = Time.time + 1;
                }

                break;

            case TutorialDialogueID.T2_LumberjackAllocateTiles:

                if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf) {
                    if (curMenuSection != GameUI.instance.entityInfoPanel2UI.currentSection
                        && GameUI.instance.entityInfoPanel2UI.currentSection !=
                        EntityInfo2PanelUI.Section.BUILDING_PRIORITY_LAYERS) {
                        GameUI.instance.entityInfoPanel2UI.PromptMenu(
                            EntityInfo2PanelUI.Section.BUILDING_PRIORITY_LAYERS);
                    }

                    curMenuSection = GameUI.instance.entityInfoPanel2UI.currentSection;
                }

                if (Time.time > nextCheckReqTime) {
                    Game.instance.tutorialManager2.CheckCurrentSegmentRequirements();

                    nextCheckReqTime = Time.time + 1;
                }

                break;

            case TutorialDialogueID.T2_ConnectSheepFarm:

                // Advances when the first sheep farm has at least one flag. The Count check guards
                // the list index.
                var sheepBuildings = Player.me.buildingsDict[BuildingID.Sheep_Farm];

                if (sheepBuildings.Count > 0 && sheepBuildings[0].flagCount > 0) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T3_Intro:

                // Advances when the scenario panel opens.
                if (GameUI.instance.gameScenarioPanel.gameObject.activeSelf) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;

            case TutorialDialogueID.T5_Build_Road1:

                // Once Build mode is open, the grid is forced to land routes, the info panel is
                // closed, the Build prompt is removed and STONE_ROAD is prompted. The step
                // advances when road input mode is active.
                if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.None && !isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.Prompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = true;
                } else if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           isPromptingBuild) {
                    GameUI.instance.constructionPanelUI.buildingGridUI.ForceToLandRoutes();
                    GameUI.instance.constructionPanelUI.constructionInfoPanelUI.Close();
                    GameUI.instance.constructionPanelUI.Unprompt(ConstructionPanelUI.Mode.Build);
                    isPromptingBuild = false;
                    GameUI.instance.constructionPanelUI.buildingGridUI.PromptIcon(LandRouteID.STONE_ROAD);
                } else if (GameUI.instance.constructionPanelUI.currentMode == ConstructionPanelUI.Mode.Build &&
                           InputManager.instance.currentInputState.inputMode == InputManager.InputMode.ROAD) {
                    Game.instance.tutorialManager2.Advance();
                }

                break;
        }

        // Runs for every segment: while the building info panel shows its upgrade section, the
        // upgrade button is locked or unlocked by the tutorial manager's isUpgradeButtonLocked
        // flag.
        if (GameUI.instance.entityInfoPanel2UI.gameObject.activeSelf && GameUI.instance.entityInfoPanel2UI.currentSection == EntityInfo2PanelUI.Section.BUILDING_UPGRADE) {
            GameUI.instance.entityInfoPanel2UI.upgradeUI.LockUpgrade(Game.instance.tutorialManager2.isUpgradeButtonLocked);
        }
    }

    #endregion

    #region Input Events

    public void ClickNext() {
        DoNext();
    }

    public void ClickFinish() {
        DoComplete();
    }

    /// <summary>
    /// Hides only this panel. The polling loop keeps running on CoreManager, so steps can still
    /// advance.
    /// </summary>
    public void ClickHide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Skip advances exactly as Next does. Its group is shown only for skippable segments and is
    /// withdrawn on completion.
    /// </summary>
    public void ClickSkip() {
        DoNext();
    }

    #endregion
}
