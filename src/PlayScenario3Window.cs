/*
 * Drives the scenario-selection window for one of three campaign modes, which the open parameters
 * choose. On open it shows that mode's content and restores the last selected scenario id from
 * PlayerPrefs. The id is clamped into the mode's id range, and it is replaced by the lowest
 * unlocked uncompleted scenario if it is already completed. Then it builds the scenario icons.
 * Selecting a scenario saves its id, caches its ScenarioGame and the player's own score, and
 * rebuilds the detail panel, which finishes by switching to NORMAL difficulty. The rankings view
 * fills pooled rows, fetching scores first when none are cached; Play and Host run their action
 * from the window's close callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PlayScenario3Window : ProjectRomeWindow
{
    /// <summary>
    /// Chooses the spec list, content groups, header text and PlayerPrefs key the window uses; Base
    /// is the fallback when no typed params arrive.
    /// </summary>
    public enum Mode
    {
        Base,
        DLC1,
        MPCoop1,
    }

    /// <summary>
    /// Open parameters carrying the mode; any other WindowParams type, or null, opens the window in
    /// Base mode.
    /// </summary>
    public class PlayScenario3WindowParams : WindowParams
    {
        public Mode mode;
    }

    public TMPro.TextMeshProUGUI headerTitleLbl;

    /// <summary>
    /// Each of these three arrays holds decorations for one mode: ProcessOpen activates every
    /// object in the current mode's array and deactivates those in the other two.
    /// </summary>
    [FormerlySerializedAs("baseImgs")]
    public GameObject[] baseGrps;

    [FormerlySerializedAs("dlc1Imgs")]
    public GameObject[] dlc1Grps;

    public GameObject[] mpCoop1Grps;

    public ToggleGroup toggleGrp;

    /// <summary>
    /// Per-mode icon lists; RefreshScenarios and ToggleDebug pick one by mode, and the spec whose
    /// id matches the selection is the one that gets selected.
    /// </summary>
    [FormerlySerializedAs("scenarioSpecs")]
    public List<PlayScenario3WindowScenarioSpec> baseScenarioSpecs;

    [FormerlySerializedAs("dlcScenarioSpecs")]
    public List<PlayScenario3WindowScenarioSpec> dlc1ScenarioSpecs;

    public List<PlayScenario3WindowScenarioSpec> mpCoop1ScenarioSpecs;

    public GameObject baseContentGrp;

    public GameObject dlc1ContentGrp;

    public GameObject mpCoop1ContentGrp;

    [Header("Panel")]
    public TMPro.TextMeshProUGUI titleLbl;

    public TMPro.TextMeshProUGUI bodyLbl;

    public GameObject militaryInfoGrp;

    public GameObject difficultyInfoGrp;

    public TMPro.TextMeshProUGUI difficultyInfoLbl;

    public GameObject completedGrp;

    public GameObject difficultiesGrp;

    /// <summary>
    /// Indexed 0 CASUAL, 1 NORMAL, 2 HARD to match the list built in RefreshPanel, so this and the
    /// best-time and medal arrays need at least three entries.
    /// </summary>
    public Toggle[] difficultyTgls;

    public TMPro.TextMeshProUGUI[] bestTimeLbls;

    public GameObject[] medalGoldIcons, medalSilverIcons, medalBronzeIcons;

    public GameObject playBtn;

    public GameObject mpHostBtn;

    public GameObject mpLoadBtn;

    public GameObject mpJoinBtn;

    public TMPro.TextMeshProUGUI playButtonLbl;

    public GameObject skipMission1Grp;

    public GameObject medalGrp;

    public TMPro.TextMeshProUGUI medalGoldTargetLbl;

    public TMPro.TextMeshProUGUI medalSilverTargetLbl;

    public TMPro.TextMeshProUGUI medalBronzeTargetLbl;

    public GameObject subRankingsGrp;

    public TMPro.TextMeshProUGUI subRankingRankLbl;

    [Header("Rankings")]
    public GameObject rankingsGrp;

    public GameObject rankingsMyRankingGrp;

    public TMPro.TextMeshProUGUI rankingsMyRankingRankLbl;

    public TMPro.TextMeshProUGUI rankingsMyRankingNameLbl;

    public TMPro.TextMeshProUGUI rankingsMyRankingScoreLbl;

    public GameObject rankingsLoadingGrp;

    public ScrollRect mainContentScr;

    public Transform rankingsHolderTfm;

    [Header("Debug")]
    public GameObject mpCoopPreviewGrp;

    public Button unlockAllBtn;

    public int debugbestTime;

    /// <summary>
    /// Separate keys keep one remembered scenario per mode; SelectScenario writes them and
    /// ProcessOpen reads them.
    /// </summary>
    string ppLastSelectedKey = "PP_lastSelectedScenarioId";

    string ppLastSelectedKey_DLC1 = "PP_lastSelectedDLC1ScenarioId";

    string ppLastSelectedKey_MPCoop1 = "PP_lastSelectedMPCoop1ScenarioId";

    ScenarioID selectedScenarioId;

    ScenarioGame selectedScenarioGame;

    ScenarioDifficulty currentScenarioDifficulty;

    /// <summary>
    /// How many difficulty toggles are shown for the selected scenario; above 1, SelectDifficulty
    /// puts the difficulty name into the play button label.
    /// </summary>
    int currentDifficultyCount;

    /// <summary>
    /// Cached in SelectScenario; null means the player has no score here and the sub-ranking shows
    /// "-".
    /// </summary>
    HighScoreEntry selectedHighScore;

    Mode mode;

    /// <summary>
    /// Flipped by ToggleDebug and pushed to every icon of the current mode.
    /// </summary>
    bool isUnlockAll;

    /// <summary>
    /// The body has no yield, so all of this setup runs at once when called, and the base coroutine
    /// is what the caller then iterates.
    /// </summary>
    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        PlayScenario3WindowParams p = parameters as PlayScenario3WindowParams;
        // Mode must be set first, because the content toggles, header and PlayerPrefs key below
        // all depend on it.
        mode = p != null ? p.mode : Mode.Base;
        baseContentGrp.SetActive(mode == Mode.Base);
        dlc1ContentGrp.SetActive(mode == Mode.DLC1);
        mpCoop1ContentGrp.SetActive(mode == Mode.MPCoop1);

        headerTitleLbl.text = mode switch
        {
            Mode.Base => "Campaign".Loc(),
            Mode.DLC1 => "DLC1_Campaign".Loc(),
            Mode.MPCoop1 => "MultiplayerCoopCampaign".Loc(),
            _ => headerTitleLbl.text,
        };
        foreach (GameObject imgGrp in baseGrps)
        {
            imgGrp.SetActive(mode == Mode.Base);
        }

        foreach (GameObject imgGrp in dlc1Grps)
        {
            imgGrp.SetActive(mode == Mode.DLC1);
        }

        foreach (GameObject imgGrp in mpCoop1Grps)
        {
            imgGrp.SetActive(mode == Mode.MPCoop1);
        }

        RefreshDevTools(ResourceSingleton<DevTools>.Instance.isOn);
        // Shown only in MPCoop1 mode and only when the project settings flag the coop preview.
        mpCoopPreviewGrp.SetActive(mode == Mode.MPCoop1 && ResourceSingleton<ProjectRomeSettings>.Instance.isMPCoop1Preview);

        switch (mode)
        {
            case Mode.Base:
                // Falls back to SCENARIO_A when nothing has been stored yet.
                selectedScenarioId = (ScenarioID)PlayerPrefs.GetInt(ppLastSelectedKey, (int)ScenarioID.SCENARIO_A);
                break;
            case Mode.DLC1:

                selectedScenarioId = (ScenarioID)PlayerPrefs.GetInt(ppLastSelectedKey_DLC1, (int)ScenarioID.SCENARIO_DLC1_A);
                // DLC1 ids are taken to run from SCENARIO_DLC1_A up to just below
                // SCENARIO_MPCOOP1_A, so reordering the enum changes what counts as valid here.
                if ((int)selectedScenarioId >= (int)ScenarioID.SCENARIO_MPCOOP1_A || (int)selectedScenarioId < (int)ScenarioID.SCENARIO_DLC1_A)
                {
                    selectedScenarioId = ScenarioID.SCENARIO_DLC1_A;
                }

                break;
            case Mode.MPCoop1:
                ProjectRomeUser.me.RegisterSeenLatestMultiplayerCoopCampaign();
                // Only a lower bound is checked here, so any stored id from SCENARIO_MPCOOP1_A
                // upward is kept.
                selectedScenarioId = (ScenarioID)PlayerPrefs.GetInt(ppLastSelectedKey_MPCoop1, (int)ScenarioID.SCENARIO_MPCOOP1_A);
                if ((int)selectedScenarioId < (int)ScenarioID.SCENARIO_MPCOOP1_A)
                {
                    selectedScenarioId = ScenarioID.SCENARIO_MPCOOP1_A;
                }

                break;
        }

        Debug.LogFormat("--- selectedScenarioId: {0}", selectedScenarioId);

        // A remembered scenario that is already completed is replaced by the mode's lowest
        // unlocked uncompleted one; SelectScenario also saves that id and builds the panel
        // straight away.
        if (ProjectRomeUser.me.HasCompletedScenario(selectedScenarioId))
        {
            switch (mode)
            {
                case Mode.Base:
                    SelectScenario(ProjectRomeUser.me.GetLowestUnlockedUncompletedBaseScenarioId());
                    break;
                case Mode.DLC1:
                    SelectScenario(ProjectRomeUser.me.GetLowestUnlockedUncompletedDLC1ScenarioId());
                    break;
                case Mode.MPCoop1:
                    SelectScenario(ProjectRomeUser.me.GetLowestUnlockedUncompletedMPCoop1ScenarioId());
                    break;
            }
        }

        // Starting with rankings hidden means RefreshPanel won't fetch rankings during the
        // selection that RefreshScenarios makes next.
        rankingsGrp.SetActive(false);

        RefreshScenarios(true);

        // With switch-off disallowed, clicking the active toggle can't leave the group with none
        // on.
        toggleGrp.allowSwitchOff = false;

        return base.ProcessOpen(parameters);
    }

    /// <summary>
    /// Target wired onto each icon by RefreshScenarios; it uses the default isAutoSelect of true.
    /// </summary>
    void OnSelectScenario(ScenarioID scenarioId)
    {
        SelectScenario(scenarioId);
    }

    protected override void Enable()
    {
        base.Enable();

        // The static event is subscribed on enable and removed on disable, so it does not keep
        // reaching this window while disabled; the state at open comes from ProcessOpen.
        DevTools.onToggled += RefreshDevTools;
    }

    protected override void Disable()
    {
        base.Disable();

        DevTools.onToggled -= RefreshDevTools;
    }

    void RefreshDevTools(bool isOn)
    {
        unlockAllBtn.gameObject.SetActive(isOn);
    }

    protected override IEnumerator ProcessClose()
    {
        // Resets the pooled ranking rows before handing off to the base close.
        ClearRankings();

        return base.ProcessClose();
    }

    /// <summary>
    /// Opens the multiplayer menu window for MPCoop1 and the main menu window otherwise;
    /// right-click and ClickClose both use it.
    /// </summary>
    void DoClose()
    {
        if (mode == Mode.MPCoop1)
        {
            WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
        }
        else
        {
            WindowManager.instance.OpenWindow<MainMenuWindow>();
        }
    }

    protected override void OnRightClick()
    {
        DoClose();
    }

    /// <summary>
    /// Initialises each icon of the current mode's list, marking the one that matches
    /// selectedScenarioId and flagging whether the scenario manager has a core scenario for it. A
    /// null list leaves the icons untouched.
    /// </summary>
    void RefreshScenarios(bool isAutoSelect = true)
    {
        List<PlayScenario3WindowScenarioSpec> spec = null;
        switch (mode)
        {
            case Mode.Base:
                spec = baseScenarioSpecs;
                break;
            case Mode.DLC1:
                spec = dlc1ScenarioSpecs;
                break;
            case Mode.MPCoop1:
                spec = mpCoop1ScenarioSpecs;
                break;
        }

        if (spec == null)
        {
            return;
        }

        foreach (PlayScenario3WindowScenarioSpec scenarioSpec in spec)
        {
            ScenarioGame scenarioGame = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(scenarioSpec.scenarioId);
            scenarioSpec.iconUI.Init(scenarioSpec.scenarioId, selectedScenarioId == scenarioSpec.scenarioId, scenarioGame != null);
            if (selectedScenarioId == scenarioSpec.scenarioId)
            {
                // Selecting the matching spec rebuilds the panel and rewrites the mode's
                // PlayerPrefs key; if no spec matches, nothing is selected here.
                SelectScenario(scenarioSpec.scenarioId, isAutoSelect);
            }

            // Clearing the delegate before adding keeps exactly one handler per icon however often
            // this runs.
            scenarioSpec.iconUI.onSelectScenario = null;
            scenarioSpec.iconUI.onSelectScenario += OnSelectScenario;
        }
    }

    /// <summary>
    /// Caches the scenario and the player's score, stores the id under the current mode's key, then
    /// rebuilds the panel; RefreshPanel needs selectedScenarioGame to be non-null.
    /// </summary>
    void SelectScenario(ScenarioID scenarioId, bool isAutoSelect = true)
    {
        Debug.LogFormat("SelectScenario() - scenarioId: {0}", scenarioId);
        selectedScenarioId = scenarioId;
        selectedScenarioGame = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(selectedScenarioId);
        selectedHighScore = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(selectedScenarioId);
        switch (mode)
        {
            case Mode.Base:
                PlayerPrefs.SetInt(ppLastSelectedKey, (int)scenarioId);
                break;
            case Mode.DLC1:
                PlayerPrefs.SetInt(ppLastSelectedKey_DLC1, (int)scenarioId);
                break;
            case Mode.MPCoop1:
                PlayerPrefs.SetInt(ppLastSelectedKey_MPCoop1, (int)scenarioId);
                break;
        }

        RefreshPanel();
    }

    /// <summary>
    /// Fills the detail panel from selectedScenarioGame, sets which difficulties and best times
    /// show, decides whether rankings and which play buttons appear, and ends by selecting NORMAL.
    /// </summary>
    void RefreshPanel()
    {
        titleLbl.text = Lexicon.GetName(selectedScenarioGame.scenarioData.scenarioId);
        bodyLbl.text = Lexicon.GetDescription(selectedScenarioGame.scenarioData.scenarioId);
        completedGrp.SetActive(ProjectRomeUser.me.HasCompletedScenario(selectedScenarioGame.scenarioData.scenarioId));

        militaryInfoGrp.SetActive(ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(selectedScenarioGame.scenarioData.scenarioId));

        if (selectedScenarioGame.scenarioData.scenarioId == ScenarioID.SCENARIO_A)
        {
            difficultiesGrp.SetActive(false);
            // A count of 1 makes SelectDifficulty label the button with plain "Play".
            currentDifficultyCount = 1;
            skipMission1Grp.SetActive(false);
        }
        else
        {
            difficultiesGrp.SetActive(true);
            skipMission1Grp.SetActive(false);
            ScenarioGame.Type type = selectedScenarioGame.scenarioData.scenarioId.GetScenarioGameType();
            currentDifficultyCount = 0;
            // This order fixes the index used for toggles, best-time labels and medal icons.
            List<ScenarioDifficulty> difficulties = new List<ScenarioDifficulty> { ScenarioDifficulty.CASUAL, ScenarioDifficulty.NORMAL, ScenarioDifficulty.HARD };
            for (int i = 0; i < difficulties.Count; ++i)
            {
                ScenarioDifficulty difficulty = difficulties[i];

                // Every index is cleared first, so a hidden or unscored difficulty shows no medal
                // left over from an earlier selection.
                medalGoldIcons[i].SetActive(false);
                medalSilverIcons[i].SetActive(false);
                medalBronzeIcons[i].SetActive(false);

                // For a military scenario that isn't the coop type, all three difficulties pass
                // and the count ends at 3; for any other scenario only NORMAL passes, the count is
                // 1, and the button reads "Play".
                if (difficulty == ScenarioDifficulty.NORMAL || (selectedScenarioGame.scenarioData.IsMilitary() && type != ScenarioGame.Type.Core_Multiplayer_Coop1))
                {
                    difficultyTgls[i].gameObject.SetActive(true);
                    difficultyTgls[i].isOn = false;

                    currentDifficultyCount++;

                    Dictionary<ScenarioDifficulty, int> bestTimesDict = ProjectRomeUser.me.GetBestTimesDict(selectedScenarioGame.scenarioData.scenarioId);
                    // A missing dictionary, a missing key or a time of zero or less counts as no
                    // best time and shows "-".
                    if (bestTimesDict != null && bestTimesDict.ContainsKey(difficulty) && bestTimesDict[difficulty] > 0)
                    {
                        int bestTime = bestTimesDict[difficulty];

                        bestTimeLbls[i].text = NumberExtensions.FormatGameTimeRoundedWordy(bestTime);

                        // Medals are graded only for non-military scenarios, from the best time at
                        // that difficulty.
                        if (!selectedScenarioGame.scenarioData.IsMilitary())
                        {
                            VictoryMedalType medalType = selectedScenarioGame.scenarioData.GetVictoryMedalType(difficulty, bestTime);
                            if (medalType == VictoryMedalType.GOLD)
                            {
                                medalGoldIcons[i].gameObject.SetActive(true);
                            }
                            else if (medalType == VictoryMedalType.SILVER)
                            {
                                medalSilverIcons[i].gameObject.SetActive(true);
                            }
                            else if (medalType == VictoryMedalType.BRONZE)
                            {
                                medalBronzeIcons[i].gameObject.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        bestTimeLbls[i].text = "-";
                    }
                }
                else
                {
                    difficultyTgls[i].gameObject.SetActive(false);
                }
            }
        }

        // Rankings exist only for non-military scenarios other than SCENARIO_A.
        bool isRankingsAvailable = selectedScenarioId != ScenarioID.SCENARIO_A && !selectedScenarioGame.scenarioData.IsMilitary();
        subRankingsGrp.gameObject.SetActive(isRankingsAvailable);

        if (isRankingsAvailable)
        {
            if (selectedHighScore == null)
            {
                subRankingRankLbl.text = "-";
            }
            else
            {
                subRankingRankLbl.text = selectedHighScore.Rank.ToString();
            }
        }

        // An open rankings view is reloaded for the new scenario; otherwise it stays closed until
        // ClickRankings.
        if (!isRankingsAvailable)
        {
            rankingsGrp.SetActive(false);
        }
        else if (rankingsGrp.gameObject.activeSelf)
        {
            RefreshRankings();
        }

        // Coop scenarios swap Play for Host and Join; mpLoadBtn is not changed here.
        bool isCore3Player = selectedScenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1;
        playBtn.gameObject.SetActive(!isCore3Player);
        mpHostBtn.gameObject.SetActive(isCore3Player);
        mpJoinBtn.gameObject.SetActive(isCore3Player);

        // NORMAL is index 1; setting the toggle and also calling SelectDifficulty directly makes
        // the panel show NORMAL whether or not the toggle's change handler runs.
        difficultyTgls[1].isOn = true;
        SelectDifficulty(ScenarioDifficulty.NORMAL);
    }

    /// <summary>
    /// Stores the difficulty and updates the play label, AI note and medal targets. With more than
    /// one difficulty, the label key is "MapPlay" plus the enum name, e.g. "MapPlayHARD" for HARD.
    /// </summary>
    void SelectDifficulty(ScenarioDifficulty scenarioDifficulty)
    {
        currentScenarioDifficulty = scenarioDifficulty;

        if (currentDifficultyCount > 1)
        {
            playButtonLbl.text = ("MapPlay" + currentScenarioDifficulty.ToString()).Loc();
        }
        else
        {
            playButtonLbl.text = "Play".Loc();
        }

        if (currentScenarioDifficulty == ScenarioDifficulty.CASUAL)
        {
            difficultyInfoGrp.SetActive(true);
            difficultyInfoLbl.text = "MapCasualAI".Loc();
        }
        else if (currentScenarioDifficulty == ScenarioDifficulty.HARD)
        {
            difficultyInfoGrp.SetActive(true);
            // This literal is passed into the localized HARD text as its format argument.
            string percents = "25";
            difficultyInfoLbl.text = "MapHardAI".Loc().FormatString(percents);
        }
        else
        {
            difficultyInfoGrp.SetActive(false);
        }

        Dictionary<VictoryMedalType, int> victoryMedalBoundaries = selectedScenarioGame.scenarioData.GetVictoryMedalBoundaries(currentScenarioDifficulty);

        // Targets show only when boundaries exist and the scenario isn't military; then GOLD,
        // SILVER and BRONZE must all be keys, or the lookups below throw KeyNotFoundException.
        bool isShowMedalTargets = victoryMedalBoundaries != null && victoryMedalBoundaries.Count > 0 && !ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(selectedScenarioGame.scenarioData.scenarioId);
        medalGrp.SetActive(isShowMedalTargets);

        if (isShowMedalTargets)
        {
            medalGoldTargetLbl.text = victoryMedalBoundaries[VictoryMedalType.GOLD].FormatGameTime();
            medalSilverTargetLbl.text = victoryMedalBoundaries[VictoryMedalType.SILVER].FormatGameTime();
            medalBronzeTargetLbl.text = victoryMedalBoundaries[VictoryMedalType.BRONZE].FormatGameTime();
        }
    }

    /// <summary>
    /// The list is refreshed before the group is shown, so opening never shows the previous
    /// scenario's rows.
    /// </summary>
    void ToggleRankings(bool isOn)
    {
        if (isOn)
        {
            RefreshRankings();
        }

        rankingsGrp.SetActive(isOn);
    }

    void ClearRankings()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayScenario3WindowRankingEntryUI>();
    }

    /// <summary>
    /// Rebuilds the rankings from cached scores, or shows the loader and fetches them when the
    /// cache isn't current. Old rows are reset in the pool first and the scroll view returns to the
    /// top.
    /// </summary>
    void RefreshRankings()
    {
        Debug.Log("RefreshRankings()");

        ClearRankings();

        rankingsLoadingGrp.SetActive(false);

        // 1 is the top position of a vertical ScrollRect.
        mainContentScr.verticalNormalizedPosition = 1f;

        Debug.Log("---HighScoreManager.Instance.HasLatestScoresByScenario(" + selectedScenarioId + "):" + ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(selectedScenarioId));
        HighScoreEntry[] scores;
        if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(selectedScenarioId))
        {
            scores = ResourceSingleton<HighScoreManager>.Instance.GetScoresByScenario(selectedScenarioId);
        }
        else
        {
            // The player's own row is blanked while loading, so the previous scenario's values
            // aren't shown beside the loader.
            rankingsLoadingGrp.SetActive(true);
            rankingsMyRankingNameLbl.text = "";
            rankingsMyRankingRankLbl.text = "";
            rankingsMyRankingScoreLbl.text = "";
            // The callback re-enters this method only once the scores are cached; otherwise the
            // loader is hidden and no further fetch goes out.
            ResourceSingleton<HighScoreManager>.Instance.FetchScores(selectedScenarioId, resp =>
            {
                if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(selectedScenarioId))
                    RefreshRankings();
                else
                    rankingsLoadingGrp.SetActive(false);
            }).Send();
            return;
        }

        // The displayed rank is the position in the returned array, starting at 1, not the entry's
        // own Rank; score mode 0 shows each score as game time.
        int realRank = 0;
        for (int i = 0; i < scores.Length; ++i)
        {
            HighScoreEntry entry = scores[i];
            PlayScenario3WindowRankingEntryUI rankUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayScenario3WindowRankingEntryUI>();
            rankUI.Init(++realRank, entry, 0, selectedScenarioId.ToString());
            rankUI.Activate(rankingsHolderTfm);
        }

        HighScoreEntry myScore = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(selectedScenarioId);
        // A two-player score shows both names; otherwise, including when there is no score, the
        // local user's name is shown.
        if (myScore != null && !string.IsNullOrEmpty(myScore.Player2Name))
        {
            rankingsMyRankingNameLbl.text = "{0} & {1}".FormatString(myScore.PlayerName, myScore.Player2Name);
        }
        else
        {
            rankingsMyRankingNameLbl.text = ProjectRomeUser.me.name;
        }

        if (myScore == null)
        {
            rankingsMyRankingRankLbl.text = "";
            rankingsMyRankingScoreLbl.text = "-";
        }
        else
        {
            // A score that fails to parse leaves 0, which is then formatted as game time.
            int.TryParse(myScore.Score, out int myScoreNum);
            rankingsMyRankingScoreLbl.text = myScoreNum.FormatGameTime();
            rankingsMyRankingRankLbl.text = myScore.Rank.ToString();
        }
    }

    /// <summary>
    /// Flips the unlock override and applies it to every icon of the current mode; a null spec list
    /// leaves the flag flipped but the icons unchanged.
    /// </summary>
    void ToggleDebug()
    {
        isUnlockAll = !isUnlockAll;
        List<PlayScenario3WindowScenarioSpec> spec = null;
        switch (mode)
        {
            case Mode.Base:
                spec = baseScenarioSpecs;
                break;
            case Mode.DLC1:
                spec = dlc1ScenarioSpecs;
                break;
            case Mode.MPCoop1:
                spec = mpCoop1ScenarioSpecs;
                break;
        }

        if (spec == null)
        {
            return;
        }

        foreach (PlayScenario3WindowScenarioSpec scenarioSpec in spec)
        {
            scenarioSpec.iconUI.OverrideUnlocked(isUnlockAll);
        }
    }

    #region ButtonCallbacks
    public void ClickClose()
    {
        DoClose();
    }

    public void ClickSkipMission1()
    {
        WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams() { message = "SkipMission1Body".Loc() });
    }

    /// <summary>
    /// Only the toggle turning on selects a difficulty; its turning off is ignored, so the off
    /// change from the other toggle can't overwrite the choice.
    /// </summary>
    public void ClickTogglePlayCasual(bool isOn)
    {
        if (isOn)
        {
            SelectDifficulty(ScenarioDifficulty.CASUAL);
        }
    }

    public void ClickTogglePlayNormal(bool isOn)
    {
        if (isOn)
        {
            SelectDifficulty(ScenarioDifficulty.NORMAL);
        }
    }

    public void ClickTogglePlayHard(bool isOn)
    {
        if (isOn)
        {
            SelectDifficulty(ScenarioDifficulty.HARD);
        }
    }

    /// <summary>
    /// The scenario starts from the close callback, using the selection and difficulty that are
    /// current when that callback runs.
    /// </summary>
    public void ClickPlayScenario()
    {
        SetCloseFunc(() => CoreManager.instance.PlayScenario(selectedScenarioGame, currentScenarioDifficulty, false));
        CloseSelf();
    }

    public void ClickHost()
    {
        // Built inside the close callback: private coop settings come from the selected scenario
        // and the project version settings, then the upload window opens with them.
        SetCloseFunc(() =>
        {
            MultiplayerGameSettings settings = new MultiplayerGameSettings
            {
                scenarioGameType = ScenarioGame.Type.Core_Multiplayer_Coop1,
                scenarioId = selectedScenarioId,
                isPrivateGame = true,
                bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion,
                version = ResourceSingleton<ProjectRomeSettings>.Instance.version,
                requiredBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerBundleVersion,
                requiredVersion = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerVersion,
            };
            settings.InitCampaign(selectedScenarioGame.scenarioData);
            WindowManager.instance.OpenWindow<HostMultiplayerUploadingWindow>(new HostMultiplayerUploadingWindowParams { multiplayerGameSettings = settings });
        });
        CloseSelf();
    }

    public void ClickLoad()
    {
        // Unlike Play and Host, Load and Join open their windows directly without closing this one
        // first.
        WindowManager.instance.OpenWindow<LoadGameWindow>(new LoadGameWindow.Params { filterMode = LoadGameWindow.Params.FilterMode.Network, sourceType = LoadGameWindow.SourceType.MultiplayerCoop });
    }

    public void ClickJoin()
    {
        WindowManager.instance.OpenWindow<JoinMultiplayerGameWindow>(new JoinMultiplayerGameWindow.Params { mode = JoinMultiplayerGameWindow.Mode.CoopCampaign });
    }

    public void ClickUnlockAll()
    {
        ToggleDebug();
    }

    public void ClickRankings()
    {
        ToggleRankings(true);
    }

    public void ClickBackToScenario()
    {
        ToggleRankings(false);
    }
    #endregion
}
