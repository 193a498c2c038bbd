/*
 * Builds the in-game information panel from the live state in Game.instance. The panel shows what
 * kind of game is running, the victory goals, the time limit, measurements, medal times and the
 * active mods. Activate redraws every section each time the panel opens. InitGame and UnInitGame
 * add and remove the listeners that trigger partial refreshes: workshop detail updates,
 * achievements and dev-tool toggles. Victory rows come from AssetPoolManager and are kept in one
 * list per row type, so ClearVictoryConditionGroupRows can hand them back before the next redraw.
 * The Click handlers open leaderboard, mod, sandbox and workshop windows, or rebuild the codex.
 */
using I2.Loc;
using MiroRix.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using TMPro;
using Steamworks;

/// <summary>
/// Inherits its open, close and lifecycle behaviour from CorePanelUI and overrides Activate,
/// InitGame, UnInitGame and Close. Each override still calls the base version, so the base panel
/// behaviour keeps working.
/// </summary>
public class InfoPanelUI : CorePanelUI
{
    [Header("Mission Info - Campaign")]
    public GameObject campaignGrp;
    public TextMeshProUGUI campaignTitleLbl;
    public TextMeshProUGUI campaignNameLbl;
    public TextMeshProUGUI aiDifficultyLevelLbl;
    public Button campaignLeaderboardBtn;

    [Header("Mission Info - Challenge")]
    public GameObject challengeGrp;
    public TextMeshProUGUI challengeTitleLbl;
    public TextMeshProUGUI challengeDescriptionLbl;

    [Header("Mission Info - Sandbox")]
    public GameObject sandboxGrp;

    [Header("Mission Info - Scenario Test")]
    public GameObject scenarioTestGrp;

    [Header("Mission Info - Frontier")]
    public GameObject frontierGrp;
    public TextMeshProUGUI frontierTitleLbl;
    /// <summary>
    /// Shown whenever IsActiveFrontier reports false for the current frontier id. It is hidden
    /// again when the frontier is active.
    /// </summary>
    public GameObject frontierEndedGrp; // The frontier space and time has ended.
    public TextMeshProUGUI frontierBestTimeValueLbl;
    public TextMeshProUGUI frontierBestScoreValueLbl;
    public TextMeshProUGUI frontierRankValueLbl;
    /// <summary>
    /// These groups are toggled on every refresh. The score mode selects between the best-time
    /// group and the best-score group, and the frontier's active state controls the rank group.
    /// </summary>
    public GameObject frontierTimeScoreGrp;
    public GameObject frontierBestTimeGrp;
    public GameObject frontierBestScoreGrp;
    public GameObject frontierRankGrp;
    public Button frontierLeaderboardBtn;

    [Header("Mission Info - Random")]
    public GameObject randomGrp;
    public TextMeshProUGUI randomSeedLbl;
    public TextMeshProUGUI randomSizeLbl;
    public TextMeshProUGUI randomBiomeLbl;
    public TextMeshProUGUI randomWaterLbl;
    public TextMeshProUGUI randomTreesLbl;
    public TextMeshProUGUI randomNaturalResourcesLbl;
    public TextMeshProUGUI randomFishLbl;

    [Header("Mission Info - Workshop")]
    public GameObject workshopGrp;
    public TextMeshProUGUI workshopNameLbl;
    public TextMeshProUGUI workshopCreatorLbl;

    [Header("Mission Info - Map Editor Test")]
    public GameObject mapEditorTestGrp;
    public TextMeshProUGUI mapEditorTestNameLbl;

    [Header("Mission Info - Multiplayer")]
    public GameObject multiplayerGrp;
    /// <summary>
    /// Keeps references assigned in scenes or prefabs under the old field name from being lost when
    /// they are loaded under this name.
    /// </summary>
    [FormerlySerializedAs("scenarioNameLbl")]
    public TextMeshProUGUI multiplayerScenarioNameLbl;

    [Header("Time Limit")]
    public GameObject timeLimitGrp;
    /// <summary>
    /// Filled from Game.instance.gameTickLimit during every goal redraw. It is also closed
    /// explicitly in Close and UnInitGame.
    /// </summary>
    public GameScenarioPanelTimeLimitRowUI timeLimitPanel;

    [Header("Measurements")]
    public GameObject measurementsGrp;
    public GameScenarioPanelMeasurementCashMoneyUI measurementCashMoneyPanel;
    public GameScenarioPanelMeasurementVictoryPointsUI measurementVictoryPointsPanel;

    [Header("Mission Goals")]
    public GameObject goalsGrp;
    public GameScenarioPanelDominationUI dominationPanel;
    public GameScenarioPanelCashMoneyBalanceUI cashMoneyBalancePanel;

    /// <summary>
    /// This panel and the construct-buildings panel follow a set order on every redraw: Init, then
    /// Add per condition, then CompleteInit.
    /// </summary>
    public GameScenarioPanelConstructBoatsUI constructBoatsPanel;
    public GameScenarioPanelConstructBuildingsUI constructBuildingsPanel;

    public GameScenarioPanelTechResearchUI techResearchPanel;
    public GameScenarioPanelTraderReputationUI traderReputationPanel;
    public GameScenarioPanelResourceStorageUI resourceStoragePanel;
    /// <summary>
    /// Keeps inspector references saved under the old field name when the serialized data is
    /// loaded.
    /// </summary>
    [FormerlySerializedAs("objectInTerritoryPanel")]
    public GameScenarioPanelObjectInTerritoryUI holdEntityInTerritoryPanel;

    /// <summary>
    /// Parent transform that every pooled victory row and group separator is activated under.
    /// </summary>
    public Transform victoryConditionGroupRowHolderTfm;

    /// <summary>
    /// Victory Conditions.
    /// </summary>
    private List<GameScenarioVictoryCashMoneyBalanceRowUI> cashMoneyBalanceRowUIs = new List<GameScenarioVictoryCashMoneyBalanceRowUI>();
    private List<GameScenarioVictoryConstructBuildingsRowUI> constructBuildingsRowUIs = new List<GameScenarioVictoryConstructBuildingsRowUI>();
    private List<GameScenarioVictoryDominationRowUI> dominationRowUIs = new List<GameScenarioVictoryDominationRowUI>();
    private List<GameScenarioVictoryRecoverCrashedColonyShipRowUI> recoverCrashedColonyShipRowUIs = new List<GameScenarioVictoryRecoverCrashedColonyShipRowUI>();
    private List<GameScenarioVictoryMostCashMoneyRowUI> mostCashMoneyRowUIs = new List<GameScenarioVictoryMostCashMoneyRowUI>();
    private List<GameScenarioVictoryMostVictoryPointsRowUI> mostVictoryPointsRowUIs = new List<GameScenarioVictoryMostVictoryPointsRowUI>();
    private List<GameScenarioVictoryFulfilMarketContractsRowUI> fulfilMarketContractRowUIs = new List<GameScenarioVictoryFulfilMarketContractsRowUI>();
    private List<GameScenarioVictoryResourceStorageRowUI> resourceStorageRowUIs = new List<GameScenarioVictoryResourceStorageRowUI>();
    private List<GameScenarioVictoryHasFlorasRowUI> hasFlorasRowUIs = new List<GameScenarioVictoryHasFlorasRowUI>();
    /// <summary>
    /// Separator rows placed between victory condition groups. They are tracked like the condition
    /// rows so they also go back to the pool on clear.
    /// </summary>
    private List<GameScenarioVictoryGroupSepRowUI> groupSepRowUIs = new List<GameScenarioVictoryGroupSepRowUI>();

    [Header("Challenge Goals")]
    public GameObject challengeGoalsGrp;
    /// <summary>
    /// Only one of these four goal views is shown at a time, chosen by the challenge id found in
    /// RefreshScenarioInfo. All four are initialised in InitGame and uninitialised in UnInitGame.
    /// </summary>
    public GameScenarioPanelChallenge0GoalsUI challenge0GoalsUI;
    public GameScenarioPanelChallenge1GoalsUI challenge1GoalsUI;
    public GameScenarioPanelChallenge2GoalsUI challenge2GoalsUI;
    public GameScenarioPanelChallenge3GoalsUI challenge3GoalsUI;

    [Header("Medals")]
    public GameObject medalsGrp;
    public GameScenarioPanelMedalTimeRowUI goldMedalTimeRowUI;
    public GameScenarioPanelMedalTimeRowUI silverMedalTimeRowUI;
    public GameScenarioPanelMedalTimeRowUI bronzeMedalTimeRowUI;

    [Header("Challenge Levels")]
    public GameObject challengeLevelsGrp;
    public GameScenarioPanelChallengeLevelRowUI legendaryTimeRowUI;
    public GameScenarioPanelChallengeLevelRowUI championTimeRowUI;
    public GameScenarioPanelChallengeLevelRowUI expertTimeRowUI;

    [Header("Mods")]
    public GameObject modsGrp;
    public Transform modRowHolderTfm;
    /// <summary>
    /// Shown only when at least one listed mod has the Local entry type. See DrawActiveMods.
    /// </summary>
    public GameObject modReloadCodexGrp;

    public GameObject modShowDetailTextureGrp;
    /// <summary>
    /// Button caption rewritten by ClickShowDebugMainDetailTexture with the properties of the debug
    /// texture.
    /// </summary>
    public TextMeshProUGUI detailTextureButtonTxt;

    /// <summary>
    /// Calls base.Activate first, then redraws each section from current game state. The last call
    /// pushes the current dev-tools flag into the debug button group, because the devToolsToggled
    /// listener only changes that group when the event arrives.
    /// </summary>
    public override void Activate(float customRefreshDelay = -1f)
    {
        base.Activate(customRefreshDelay);
        RefreshScenarioInfo();
        RedrawScenarioGoals();
        DrawMedalTimeRows();
        DrawActiveMods();
        OnDevModeToggled(ResourceSingleton<DevTools>.Instance.isOn);
    }

    /// <summary>
    /// Registers handlers that refresh parts of the panel while it is alive. Each subscription here
    /// has a matching removal in UnInitGame, and the challenge goal views are initialised before
    /// the base panel finishes its own setup.
    /// </summary>
    public override void InitGame()
    {
        // onDetailsUpdated is read through the type name, so it is a static event. The handler
        // added here keeps this panel referenced until it is removed in UnInitGame.
        WorkshopManager.onDetailsUpdated += WorkshopManager_onDetailsUpdated;
        challenge0GoalsUI.InitGame();
        challenge1GoalsUI.InitGame();
        challenge2GoalsUI.InitGame();
        challenge3GoalsUI.InitGame();
        // A new achievement can change the frontier or challenge info, so the scenario section is
        // rebuilt when one arrives.
        GameEventAggregator.Listen(this, "ACHIEVEMENT_ACHIEVED", OnAchievementAchieved);
        GameEventAggregator.Listen<bool>(this, "devToolsToggled", OnDevModeToggled);
        base.InitGame();
    }

    /// <summary>
    /// Tears down the goal panels, closes the time limit panel, and removes every listener added in
    /// InitGame before the base teardown runs.
    /// </summary>
    public override void UnInitGame()
    {
        dominationPanel.UnInitGame();
        cashMoneyBalancePanel.UnInitGame();

        constructBoatsPanel.UnInitGame();
        constructBuildingsPanel.UnInitGame();

        techResearchPanel.UnInitGame();
        traderReputationPanel.UnInitGame();
        resourceStoragePanel.UnInitGame();
        timeLimitPanel.Close();

        challenge0GoalsUI.UnInitGame();
        challenge1GoalsUI.UnInitGame();
        challenge2GoalsUI.UnInitGame();
        challenge3GoalsUI.UnInitGame();

        // Without this removal the static event would keep calling a torn-down panel.
        WorkshopManager.onDetailsUpdated -= WorkshopManager_onDetailsUpdated;
        GameEventAggregator.StopListening(this, "ACHIEVEMENT_ACHIEVED");
        GameEventAggregator.StopListening(this, "devToolsToggled");

        base.UnInitGame();
    }

    /// <summary>
    /// Closes the time limit row together with the panel so it does not stay open on its own.
    /// </summary>
    public override void Close()
    {
        timeLimitPanel.Close();
        base.Close();
    }

    /// <summary>
    /// Runs when WorkshopManager reports new item details, typically after the QueryItem call in
    /// RefreshScenarioInfo. The labels are overwritten from the incoming details as given.
    /// </summary>
    void WorkshopManager_onDetailsUpdated(SteamUGCDetails_t obj)
    {
        RefreshWorkshopInfo(obj);
    }

    private void OnAchievementAchieved()
    {
        RefreshScenarioInfo();
    }

    /// <summary>
    /// Shows the debug detail-texture controls only while dev tools are on.
    /// </summary>
    void OnDevModeToggled(bool isOn)
    {
        modShowDetailTextureGrp.SetActive(isOn);
    }

    /// <summary>
    /// Hides every game-type group first, then tests one case after another and shows only the
    /// first that matches: scenario test, sandbox, challenge, frontier, random map, workshop map,
    /// networked multiplayer, then campaign. A game that is both sandbox and challenge therefore
    /// shows only the sandbox info. Because every group starts hidden, a case that fills nothing
    /// leaves the section empty.
    /// </summary>
    void RefreshScenarioInfo()
    {
        campaignGrp.SetActive(false);
        challengeGrp.SetActive(false);
        sandboxGrp.SetActive(false);
        frontierGrp.SetActive(false);
        randomGrp.SetActive(false);
        workshopGrp.SetActive(false);
        mapEditorTestGrp.SetActive(false);
        multiplayerGrp.SetActive(false);
        scenarioTestGrp.SetActive(false);
        challengeGoalsGrp.SetActive(false);
        challengeLevelsGrp.SetActive(false);

        // Scenario tests show only their own group and skip all other info.
        if (Game.instance.isScenarioTest == true)
        {
            scenarioTestGrp.SetActive(true);
            return;
        }

        if (Game.instance.isSandbox == true)
        {
            sandboxGrp.SetActive(true);
            // A sandbox on a random map shows the sandbox group and the random-map details
            // together. The return below keeps the later random branch from running a second time.
            if (Game.instance.scenarioData.scenarioId == ScenarioID._RANDOM)
            {
                randomGrp.SetActive(true);
                randomSeedLbl.text = Game.instance.settings.seed.ToString();
                // The translated size text is itself a format string, and its {0} is filled with
                // GetSize. For example, sizeType 1 looks up "RandomMap_Size1", and that
                // translation receives the size value.
                randomSizeLbl.text = ReusableData.FormatString(
                    LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Size{0}", (int)Game.instance.mapGenerationSettings.sizeType)),
                    Game.instance.mapGenerationSettings.GetSize().ToString());
                // Each key is built from the enum's integer value. A biomeType that casts to 2
                // gives the key "Biome_2", and the same pattern builds the water, trees,
                // natural-resource and fish keys.
                randomBiomeLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("Biome_{0}", (int)Game.instance.mapGenerationSettings.biomeType));
                randomWaterLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Water{0}", (int)Game.instance.mapGenerationSettings.waterAmountType));
                randomTreesLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Trees{0}", (int)Game.instance.mapGenerationSettings.treeAmountType));
                randomNaturalResourcesLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_NaturalResources{0}", (int)Game.instance.mapGenerationSettings.naturalResourceAmountType));
                randomFishLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Fish{0}", (int)Game.instance.mapGenerationSettings.fishAmountType));
            }
            return;
        }

        if (Game.instance.isChallengeEnabled == true)
        {
            challengeGrp.SetActive(true);
            challengeGoalsGrp.SetActive(true);
            int challengeId;
            // The challenge id is found from the scenario id. When the scenario has no entry, the
            // else branch below shows a fallback title and the challenge level rows stay hidden.
            if (ChallengeData.scenarioChallengeDict.TryGetValue(Game.instance.scenarioData.scenarioId, out challengeId))
            {
                // The same challenge id picks both the name key and the task key, for example
                // "Challenge_2_Name" and "Challenge_2_Task".
                challengeTitleLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("Challenge_{0}_Name", challengeId));

                challengeDescriptionLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("Challenge_{0}_Task", challengeId));

                // Can possibly skip over medal levels and refer to the names/thresholds.
                legendaryTimeRowUI.Init(0, AchievementTimeLimits.timeLimitDict[ChallengeData.challengeAchievementDict[challengeId][0]]);
                // Positions 0, 1 and 2 of the challenge's achievement list feed the legendary,
                // champion and expert rows, and each achievement supplies its own time limit.
                championTimeRowUI.Init(1, AchievementTimeLimits.timeLimitDict[ChallengeData.challengeAchievementDict[challengeId][1]]);
                expertTimeRowUI.Init(2, AchievementTimeLimits.timeLimitDict[ChallengeData.challengeAchievementDict[challengeId][2]]);

                // All four goal views are hidden before the switch. An id outside 0 to 3 therefore
                // leaves every goal view hidden while the level rows are still shown.
                challenge0GoalsUI.gameObject.SetActive(false);
                challenge1GoalsUI.gameObject.SetActive(false);
                challenge2GoalsUI.gameObject.SetActive(false);
                challenge3GoalsUI.gameObject.SetActive(false);

                switch (challengeId)
                {
                    case 0:
                        challenge0GoalsUI.Init(BoatID.Clipper, 1);
                        challenge0GoalsUI.gameObject.SetActive(true);
                        break;
                    case 1:
                        challenge1GoalsUI.Init();
                        challenge1GoalsUI.gameObject.SetActive(true);
                        break;
                    case 2:
                        challenge2GoalsUI.Init();
                        challenge2GoalsUI.gameObject.SetActive(true);
                        break;
                    case 3:
                        challenge3GoalsUI.Init();
                        challenge3GoalsUI.gameObject.SetActive(true);
                        break;
                }

                challengeLevelsGrp.SetActive(true);
            }
            else
            {
                // Unknown challenge: the title gets a fixed fallback text, the description is
                // emptied, and challengeLevelsGrp stays hidden from the reset above.
                challengeTitleLbl.text = "Error: Unknown Challenge";
                challengeDescriptionLbl.text = "";
            }
            return;
        }

        // Any non-empty frontier id selects the frontier view, and this check comes before the
        // random-map, workshop, multiplayer and campaign checks.
        if (string.IsNullOrEmpty(Game.instance.activeFrontierId) == false)
        {
            frontierGrp.SetActive(true);
            // Produces "<translated Frontiers> - <frontier title>", with the title derived from
            // the frontier id.
            frontierTitleLbl.text = ReusableData.FormatString("{0} - {1}",
                LocalizationManager.GetTranslation("Frontiers"),
                Game.instance.activeFrontierId.ToFrontierTitle());

            // New frontier logic. Just a visual indicator for leaderboards. Not necessarily tied to connectivity restrictions.
            bool isFrontierActive = Game.instance.activeFrontierId.IsActiveFrontier();
            // When the frontier is no longer active, the ended notice is shown and both the rank
            // row and the leaderboard button are hidden.
            frontierEndedGrp.SetActive(!isFrontierActive);
            // Manually adjust frontier best worked for now. This will work with quick save test frontiers.
            frontierTimeScoreGrp.gameObject.SetActive(true);
            // frontierScoreMode 0 measures time, so only the best-time row is shown. Any mode
            // above 0 shows the best-score row instead.
            frontierBestTimeGrp.gameObject.SetActive(Game.instance.frontierScoreMode == 0);
            frontierBestScoreGrp.gameObject.SetActive(Game.instance.frontierScoreMode > 0);
            frontierRankGrp.gameObject.SetActive(isFrontierActive);
            frontierLeaderboardBtn.gameObject.SetActive(isFrontierActive);

            // Update best score fields.
            HighScoreEntry myScore = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(Game.instance.activeFrontierId.ToFrontierRankingsId());
            // A value of -1 or lower means the profile holds no record for this frontier, and the
            // leaderboard entry is used instead.
            int improvedFrontierScore = ProjectRomeUser.me.GetBestFrontierTime(Game.instance.activeFrontierId.ToFrontierRankingsId());

            if (improvedFrontierScore > -1)
            {
                // Factor in tick adjust value (x.7 tps * 432k ticks/day = 302k ticks). 7 * 4 * 108 = 3024.
                if (Game.instance.activeFrontierId == "frontier_202506")
                {
                    // The same fixed amount is added in the leaderboard branch below, so both
                    // sources are adjusted alike for this one frontier id.
                    improvedFrontierScore += 302400;
                }

                // Mode 0 treats the value as a game time and formats it in words. Modes 1 and 2
                // write to the score label instead, and any other mode leaves both labels
                // unchanged.
                if (Game.instance.frontierScoreMode == 0)
                {
                    frontierBestTimeValueLbl.text = improvedFrontierScore.FormatGameTimeWordy();
                }
                else if (Game.instance.frontierScoreMode == 1)
                {
                    // Score values are stored inverted and turned back with int.MaxValue minus the
                    // stored value. For example, 2147483647 - 2147483547 shows "$100". Mode 1 adds
                    // the "$" prefix and mode 2 shows the bare number.
                    frontierBestScoreValueLbl.text = ReusableData.FormatString(
                        "${0}",
                        (int.MaxValue - improvedFrontierScore).ToString()
                    );
                }
                else if (Game.instance.frontierScoreMode == 2)
                {
                    frontierBestScoreValueLbl.text = ReusableData.FormatString(
        "{0}",
        (int.MaxValue - improvedFrontierScore).ToString()
    );
                }
            }
            // Show the best run from the frontier leaderboard if either you improved since last time or it's the first time you're viewing the frontier leaderboard.
            else if (myScore != null)
            {
                int myScoreValue;

                // The leaderboard keeps the score as a string. If it cannot be parsed as an int, a
                // dash is shown in the time label.
                if (int.TryParse(myScore.Score, out myScoreValue))
                {
                    // This applies the same per-frontier adjustment as the profile branch above,
                    // so values from both sources line up.
                    if (Game.instance.activeFrontierId == "frontier_202506")
                    {
                        myScoreValue += 302400;
                    }

                    if (Game.instance.frontierScoreMode == 0)
                    {
                        frontierBestTimeValueLbl.text = myScoreValue.FormatGameTimeWordy();
                    }
                    else if (Game.instance.frontierScoreMode == 1)
                    {
                        frontierBestScoreValueLbl.text = ReusableData.FormatString(
                            "${0}",
                            (int.MaxValue - myScoreValue).ToString()
                        );
                    }
                    else if (Game.instance.frontierScoreMode == 2)
                    {
                        frontierBestScoreValueLbl.text = ReusableData.FormatString(
            "{0}",
            (int.MaxValue - myScoreValue).ToString()
        );
                    }
                }
                else
                {
                    // Should never show up.
                    frontierBestTimeValueLbl.text = "-";
                }

                
            }
            // No record found, either in profile data or HighScoreManager.
            else
            {
                // With neither a profile record nor a leaderboard entry, only the time label is
                // reset to a dash.
                frontierBestTimeValueLbl.text = "-";
            }

            // New rank found on the leaderboards and HighScoreManager.
            if (myScore != null)
            {
                // The rank comes only from the leaderboard entry, for example "#12", whichever
                // source supplied the best value.
                frontierRankValueLbl.text = ReusableData.FormatString(
                    "#{0}",
                    myScore.Rank.ToString()
                );
            }
            else
            {
                frontierRankValueLbl.text = "-";
            }
        }
        else if (Game.instance.scenarioData.scenarioId == ScenarioID._RANDOM)
        {
            // Non-sandbox random maps fill the same labels as the sandbox random case above, using
            // the same keys.
            randomGrp.SetActive(true);
            randomSeedLbl.text = Game.instance.settings.seed.ToString();
            randomSizeLbl.text = ReusableData.FormatString(
                LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Size{0}", (int)Game.instance.mapGenerationSettings.sizeType)),
                Game.instance.mapGenerationSettings.GetSize().ToString());
            randomBiomeLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("Biome_{0}", (int)Game.instance.mapGenerationSettings.biomeType));
            randomWaterLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Water{0}", (int)Game.instance.mapGenerationSettings.waterAmountType));
            randomTreesLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Trees{0}", (int)Game.instance.mapGenerationSettings.treeAmountType));
            randomNaturalResourcesLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_NaturalResources{0}", (int)Game.instance.mapGenerationSettings.naturalResourceAmountType));
            randomFishLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("RandomMap_Fish{0}", (int)Game.instance.mapGenerationSettings.fishAmountType));
        }
        else if (Game.instance.publishedFileId > 0ul)
        {
            // A non-zero published file id marks a workshop map.
            workshopGrp.SetActive(true);

            SteamUGCDetails_t details;
            // Cached details are shown at once. Otherwise the labels show "..." until the query
            // below completes and onDetailsUpdated calls RefreshWorkshopInfo.
            if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetailExists(Game.instance.publishedFileId, out details) == true)
            {
                RefreshWorkshopInfo(details);
            }
            else
            {
                workshopNameLbl.text = "...";
                workshopCreatorLbl.text = "...";
                ResourceSingleton<WorkshopManager>.Instance.QueryItem(Game.instance.publishedFileId);
            }
        }
        else if (Game.instance.isScenarioTest == true)
        {
            mapEditorTestGrp.SetActive(true);
            // Shows the title of the scenario game under test.
            mapEditorTestNameLbl.text = Game.instance.currentGameplayScenarioGame.title;
        }
        else if ((Game.instance.networkMode == Game.NetworkMode.NETWORKED) && Game.instance.scenarioData.scenarioId.GetScenarioGameType() != ScenarioGame.Type.Core_Multiplayer_Coop1)
        {
            multiplayerGrp.SetActive(true);
            multiplayerScenarioNameLbl.text = Game.instance.multiplayerGameSettings.scenarioName;
        }
        else
        {
            ScenarioID scenarioId = Game.instance.scenarioData.scenarioId;
            // Placeholder scenario ids show nothing. For them every group stays hidden from the
            // reset at the top.
            if (
                scenarioId != ScenarioID._NO_SCENARIO &&
                scenarioId != ScenarioID._UNASSIGNED &&
                scenarioId != ScenarioID._RANDOM
                )
            {
                campaignGrp.SetActive(true);

                // The title is hidden first and shown only for the Core, DLC and co-op campaign
                // types below, so any other type shows just the name.
                campaignTitleLbl.gameObject.SetActive(false);
                switch (scenarioId.GetScenarioGameType())
                {
                    case ScenarioGame.Type.Core:
                        campaignTitleLbl.gameObject.SetActive(true);
                        // The translated text is a format string that receives the scenario's
                        // number from ScenarioManager, for example mission 3 of the core campaign.
                        campaignTitleLbl.text = ReusableData.FormatString(
                            LocalizationManager.GetTranslation("CampaignMissionTitleNumber"),
                            ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(Game.instance.scenarioData.scenarioId));
                        break;
                    case ScenarioGame.Type.Core_DLC1:
                        campaignTitleLbl.gameObject.SetActive(true);
                        campaignTitleLbl.text = ReusableData.FormatString(
                            LocalizationManager.GetTranslation("DLCCampaignMissionTitleNumber"),
                            ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(Game.instance.scenarioData.scenarioId));
                        break;
                    case ScenarioGame.Type.Core_Multiplayer_Coop1:
                        campaignTitleLbl.gameObject.SetActive(true);
                        campaignTitleLbl.text = ReusableData.FormatString(
                            LocalizationManager.GetTranslation("CoopCampaignMissionTitleNumber"),
                            ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(Game.instance.scenarioData.scenarioId));
                        break;
                }

                campaignNameLbl.text = Lexicon.GetName(scenarioId);
                // The campaign leaderboard button is offered only for scenarios that
                // ScenarioManager does not class as military.
                campaignLeaderboardBtn.gameObject.SetActive(ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(scenarioId) == false);

                // AI difficulty applies only to military scenarios, so the label is hidden for all
                // others.
                if (Game.instance.scenarioData.IsMilitary())
                {
                    aiDifficultyLevelLbl.gameObject.SetActive(true);
                    aiDifficultyLevelLbl.text = Lexicon.GetName(Game.instance.scenarioData.difficulty);
                }
                else
                {
                    aiDifficultyLevelLbl.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Fills the workshop labels from Steam UGC details. The title is copied directly, and the
    /// creator is looked up from the owner's Steam id.
    /// </summary>
    void RefreshWorkshopInfo(SteamUGCDetails_t details)
    {
        workshopNameLbl.text = details.m_rgchTitle;
        // In Steamworks, RequestUserInformation returns false when the persona name is already
        // available. Only then is the name read; otherwise a request starts and the label keeps a
        // placeholder.
        if (SteamFriends.RequestUserInformation(new CSteamID(details.m_ulSteamIDOwner), true) == false)
        {
            workshopCreatorLbl.text = SteamFriends.GetFriendPersonaName(new CSteamID(details.m_ulSteamIDOwner));
        }
        else
        {
            workshopCreatorLbl.text = "...";
        }
    }

    // NOTE: Using row UI might be easier for future extensions, but it increases memory usage.
    private void ClearVictoryConditionGroupRows()
    {
        // Counts down with a post-decrement, so the indices run from Count-1 to 0 and an empty
        // list skips the loop. Every row goes back to the pool, and the list is then cleared so a
        // redraw does not reuse rows the pool may hand out again.
        int i = cashMoneyBalanceRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(cashMoneyBalanceRowUIs[i]);
        }
        cashMoneyBalanceRowUIs.Clear();

        i = constructBuildingsRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(constructBuildingsRowUIs[i]);
        }
        constructBuildingsRowUIs.Clear();

        i = dominationRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(dominationRowUIs[i]);
        }
        dominationRowUIs.Clear();

        i = recoverCrashedColonyShipRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(recoverCrashedColonyShipRowUIs[i]);
        }
        recoverCrashedColonyShipRowUIs.Clear();

        i = mostCashMoneyRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(mostCashMoneyRowUIs[i]);
        }
        mostCashMoneyRowUIs.Clear();

        i = mostVictoryPointsRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(mostVictoryPointsRowUIs[i]);
        }
        mostVictoryPointsRowUIs.Clear();

        i = fulfilMarketContractRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(fulfilMarketContractRowUIs[i]);
        }
        fulfilMarketContractRowUIs.Clear();

        i = resourceStorageRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(resourceStorageRowUIs[i]);
        }
        resourceStorageRowUIs.Clear();

        i = hasFlorasRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(hasFlorasRowUIs[i]);
        }
        hasFlorasRowUIs.Clear();

        // Separators are cleared too, so a redraw with fewer groups leaves no extra separators
        // behind.
        i = groupSepRowUIs.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(groupSepRowUIs[i]);
        }
        groupSepRowUIs.Clear();
    }

    /// <summary>
    /// Rebuilds the goals section. It hides the fixed goal panels, hands pooled rows back, draws
    /// rows from either the grouped or the legacy condition list, finishes the builder panels, and
    /// then sets up the time limit and measurements. ClickResetVictoryConditions calls it again
    /// after conditions change.
    /// </summary>
    void RedrawScenarioGoals()
    {
        // Hides the fixed panels each time, so they show only if a later Init or CompleteInit
        // turns them on.
        dominationPanel.gameObject.SetActive(false);
        cashMoneyBalancePanel.gameObject.SetActive(false);

        constructBoatsPanel.gameObject.SetActive(false);
        constructBuildingsPanel.gameObject.SetActive(false);

        techResearchPanel.gameObject.SetActive(false);
        traderReputationPanel.gameObject.SetActive(false);
        resourceStoragePanel.gameObject.SetActive(false);

        // Don't need to redraw, but doesn't hurt.
        goalsGrp.SetActive(!Game.instance.isChallengeEnabled && Game.instance.victoryData.victoryConditions.Count > 0);

        // Initialize UI before special initialization.
        constructBoatsPanel.Init();
        // These panels must be initialised before the legacy loop calls Add on them, and they are
        // finished with CompleteInit after all conditions are read.
        constructBuildingsPanel.Init();
        resourceStoragePanel.Init();

        // Logs the legacy and grouped condition lists to help compare them when goals look wrong.
        Debug.LogFormat("Game.instance.victoryData.victoryConditions: {0}", Game.instance.victoryData.victoryConditions.PrintList());
        Debug.LogFormat("Game.instance.victoryData.victoryConditionGroups: {0}", Game.instance.victoryData.victoryConditionGroups.PrintList());

        // Must run before new rows are taken from the pool, or rows from the previous draw would
        // stay under the holder next to the new ones.
        ClearVictoryConditionGroupRows();

        // Victory condition groups.
        if (Game.instance.victoryData.victoryConditionGroups != null)
        {
            // Puts a separator before every group except the first. Three groups draw rows1,
            // separator, rows2, separator, rows3.
            bool isFirst = true;
            foreach (ScenarioVictoryConditionGroup victoryConditionGroup in Game.instance.victoryData.victoryConditionGroups)
            {
                // Separate multiple groups with an or' text.
                if (!isFirst)
                {
                    GameScenarioVictoryGroupSepRowUI groupSepRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryGroupSepRowUI>();
                    groupSepRowUI.Activate(victoryConditionGroupRowHolderTfm);
                    groupSepRowUIs.Add(groupSepRowUI);
                }
                isFirst = false;

                // In the grouped path only nine type ids draw a row. Any other type id inside a
                // group produces nothing here.
                foreach (ScenarioVictoryConditionInfo victoryCondition in victoryConditionGroup.victoryConditionInfos)
                {
                    // Each case follows the same steps: take a row from the pool, Init it with the
                    // condition cast to its info type, parent it under the holder, and record it
                    // so ClearVictoryConditionGroupRows can return it.
                    switch (victoryCondition.typeId)
                    {
                        case ScenarioVictoryID.Domination:
                            GameScenarioVictoryDominationRowUI dominationRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryDominationRowUI>();
                            // The as cast yields null if the info object is not of the expected
                            // type, and that null is passed on to Init.
                            dominationRowUI.Init(victoryCondition as ScenarioVictoryDominationInfo);
                            dominationRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            dominationRowUIs.Add(dominationRowUI);
                            break;

                        case ScenarioVictoryID.Cash_Money_Balance:
                            GameScenarioVictoryCashMoneyBalanceRowUI cashMoneyBalanceRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryCashMoneyBalanceRowUI>();
                            cashMoneyBalanceRowUI.Init(victoryCondition as ScenarioVictoryCashMoneyBalanceInfo);
                            cashMoneyBalanceRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            cashMoneyBalanceRowUIs.Add(cashMoneyBalanceRowUI);
                            break;

                        case ScenarioVictoryID.Construct_Building:
                            GameScenarioVictoryConstructBuildingsRowUI constructBuildingsRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryConstructBuildingsRowUI>();
                            constructBuildingsRowUI.Init(victoryCondition as ScenarioVictoryConstructBuildingsInfo);
                            constructBuildingsRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            constructBuildingsRowUIs.Add(constructBuildingsRowUI);
                            break;

                        case ScenarioVictoryID.Resource_Storage:
                            GameScenarioVictoryResourceStorageRowUI resourceStorageRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryResourceStorageRowUI>();
                            resourceStorageRowUI.Init(victoryCondition as ScenarioVictoryResourceStorageInfo);
                            resourceStorageRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            resourceStorageRowUIs.Add(resourceStorageRowUI);
                            break;

                        case ScenarioVictoryID.Recover_Crashed_Colony_Ship:
                            GameScenarioVictoryRecoverCrashedColonyShipRowUI recoverCrashedColonyShipRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryRecoverCrashedColonyShipRowUI>();
                            recoverCrashedColonyShipRowUI.Init(victoryCondition as ScenarioVictoryRecoverCrashedColonyShipInfo);
                            recoverCrashedColonyShipRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            recoverCrashedColonyShipRowUIs.Add(recoverCrashedColonyShipRowUI);
                            break;

                        case ScenarioVictoryID.Fulfil_Supply_Task:
                            GameScenarioVictoryFulfilMarketContractsRowUI fulfilMarketContractRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryFulfilMarketContractsRowUI>();
                            fulfilMarketContractRowUI.Init(victoryCondition as ScenarioVictoryFulfilSupplyTaskInfo);
                            fulfilMarketContractRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            fulfilMarketContractRowUIs.Add(fulfilMarketContractRowUI);
                            break;

                        case ScenarioVictoryID.Build_Large_Snowbots:
                            // Build_Large_Snowbots conditions are drawn with the HasFloras row
                            // type and tracked in hasFlorasRowUIs.
                            GameScenarioVictoryHasFlorasRowUI hasFlorasRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryHasFlorasRowUI>();
                            hasFlorasRowUI.Init(victoryCondition as ScenarioVictoryBuildLargeSnowbotsInfo);
                            hasFlorasRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            hasFlorasRowUIs.Add(hasFlorasRowUI);
                            break;

                        case ScenarioVictoryID.Most_Cash_Money:
                            GameScenarioVictoryMostCashMoneyRowUI mostCashMoneyRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostCashMoneyRowUI>();
                            // These two row types take a second argument, passed as true in both
                            // the grouped and the legacy path.
                            mostCashMoneyRowUI.Init(victoryCondition as ScenarioVictoryMostCashMoneyInfo, true);
                            mostCashMoneyRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            mostCashMoneyRowUIs.Add(mostCashMoneyRowUI);
                            break;

                        case ScenarioVictoryID.Most_Victory_Points:
                            GameScenarioVictoryMostVictoryPointsRowUI mostVictoryPointsRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostVictoryPointsRowUI>();
                            mostVictoryPointsRowUI.Init(victoryCondition as ScenarioVictoryMostVictoryPointsInfo, true);
                            mostVictoryPointsRowUI.Activate(victoryConditionGroupRowHolderTfm);
                            mostVictoryPointsRowUIs.Add(mostVictoryPointsRowUI);
                            break;
                    }
                }
            }
        }
        // Old victory conditions.
        else
        {
            // The legacy list is used only when victoryConditionGroups is null. A non-null but
            // empty group list draws no rows at all.
            foreach (ScenarioVictoryConditionInfo victoryCondition in Game.instance.victoryData.victoryConditions)
            {
                switch (victoryCondition.typeId)
                {
                    case ScenarioVictoryID.Domination:
                        GameScenarioVictoryDominationRowUI dominationRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryDominationRowUI>();
                        dominationRowUI.Init(victoryCondition as ScenarioVictoryDominationInfo);
                        dominationRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        dominationRowUIs.Add(dominationRowUI);
                        break;

                    case ScenarioVictoryID.Cash_Money_Balance:
                        GameScenarioVictoryCashMoneyBalanceRowUI cashMoneyBalanceRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryCashMoneyBalanceRowUI>();
                        cashMoneyBalanceRowUI.Init(victoryCondition as ScenarioVictoryCashMoneyBalanceInfo);
                        cashMoneyBalanceRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        cashMoneyBalanceRowUIs.Add(cashMoneyBalanceRowUI);
                        break;

                    case ScenarioVictoryID.Construct_Boat:
                        // Boats, tech research, trader reputation and hold-in-territory conditions
                        // go to the fixed panels rather than pooled rows. They are handled only in
                        // this legacy path.
                        constructBoatsPanel.Add(victoryCondition as ScenarioVictoryConstructBoatsInfo);
                        break;

                    case ScenarioVictoryID.Construct_Building:
                        GameScenarioVictoryConstructBuildingsRowUI constructBuildingsRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryConstructBuildingsRowUI>();
                        constructBuildingsRowUI.Init(victoryCondition as ScenarioVictoryConstructBuildingsInfo);
                        constructBuildingsRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        constructBuildingsRowUIs.Add(constructBuildingsRowUI);
                        break;

                    case ScenarioVictoryID.Researched_Tech:
                        techResearchPanel.Init(victoryCondition as ScenarioVictoryResearchedTechInfo);
                        break;

                    case ScenarioVictoryID.Trader_Reputation:
                        traderReputationPanel.Init(victoryCondition as ScenarioVictoryTraderReputationInfo);
                        break;

                    case ScenarioVictoryID.Resource_Storage:
                        GameScenarioVictoryResourceStorageRowUI resourceStorageRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryResourceStorageRowUI>();
                        resourceStorageRowUI.Init(victoryCondition as ScenarioVictoryResourceStorageInfo);
                        resourceStorageRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        resourceStorageRowUIs.Add(resourceStorageRowUI);
                        break;

                    case ScenarioVictoryID.Hold_Entity_In_Territory:
                        holdEntityInTerritoryPanel.Add(victoryCondition as ScenarioVictoryHoldEntityInTerritoryInfo);
                        break;

                    case ScenarioVictoryID.Recover_Crashed_Colony_Ship:
                        GameScenarioVictoryRecoverCrashedColonyShipRowUI recoverCrashedColonyShipRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryRecoverCrashedColonyShipRowUI>();
                        recoverCrashedColonyShipRowUI.Init(victoryCondition as ScenarioVictoryRecoverCrashedColonyShipInfo);
                        recoverCrashedColonyShipRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        recoverCrashedColonyShipRowUIs.Add(recoverCrashedColonyShipRowUI);
                        break;

                    case ScenarioVictoryID.Fulfil_Supply_Task:
                        GameScenarioVictoryFulfilMarketContractsRowUI fulfilMarketContractRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryFulfilMarketContractsRowUI>();
                        fulfilMarketContractRowUI.Init(victoryCondition as ScenarioVictoryFulfilSupplyTaskInfo);
                        fulfilMarketContractRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        fulfilMarketContractRowUIs.Add(fulfilMarketContractRowUI);
                        break;

                    case ScenarioVictoryID.Build_Large_Snowbots:
                        GameScenarioVictoryHasFlorasRowUI hasFlorasRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryHasFlorasRowUI>();
                        hasFlorasRowUI.Init(victoryCondition as ScenarioVictoryBuildLargeSnowbotsInfo);
                        hasFlorasRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        hasFlorasRowUIs.Add(hasFlorasRowUI);
                        break;

                    case ScenarioVictoryID.Most_Cash_Money:
                        GameScenarioVictoryMostCashMoneyRowUI mostCashMoneyRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostCashMoneyRowUI>();
                        mostCashMoneyRowUI.Init(victoryCondition as ScenarioVictoryMostCashMoneyInfo, true);
                        mostCashMoneyRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        mostCashMoneyRowUIs.Add(mostCashMoneyRowUI);
                        break;

                    case ScenarioVictoryID.Most_Victory_Points:
                        GameScenarioVictoryMostVictoryPointsRowUI mostVictoryPointsRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostVictoryPointsRowUI>();
                        mostVictoryPointsRowUI.Init(victoryCondition as ScenarioVictoryMostVictoryPointsInfo, true);
                        mostVictoryPointsRowUI.Activate(victoryConditionGroupRowHolderTfm);
                        mostVictoryPointsRowUIs.Add(mostVictoryPointsRowUI);
                        break;
                }
            }
        }

        // Complete init some UI after adding entries.
        constructBoatsPanel.CompleteInit();
        // CompleteInit runs once after all Add calls, so each panel can lay out the complete set
        // of entries.
        constructBuildingsPanel.CompleteInit();
        resourceStoragePanel.CompleteInit();

        // Time limit
        timeLimitGrp.SetActive(!Game.instance.isChallengeEnabled && Game.instance.gameTickLimit != int.MaxValue && Game.instance.gameTickLimit != 0);
        // The panel is initialised on every redraw even when its group is hidden. A tick limit of
        // int.MaxValue or 0 counts as no limit.
        timeLimitPanel.Init(Game.instance.gameTickLimit);

        Debug.LogFormat("Game.instance.victoryData.victoryMeasurements: {0}", Game.instance.victoryData.victoryMeasurements.PrintList());

        // Hidden in challenges or when there are no measurements. Each measurement still
        // initialises its panel, and unknown measurement types are ignored.
        measurementsGrp.SetActive(!Game.instance.isChallengeEnabled && Game.instance.victoryData.victoryMeasurements.Count > 0);
        foreach (ScenarioVictoryMeasurementInfo victoryMeasurement in Game.instance.victoryData.victoryMeasurements)
        {
            switch (victoryMeasurement.typeId)
            {
                case ScenarioVictoryMeasurementId.CashMoney:
                    measurementCashMoneyPanel.Init(victoryMeasurement as ScenarioVictoryMeasurementCashMoneyInfo);
                    break;
                case ScenarioVictoryMeasurementId.VictoryPoints:
                    measurementVictoryPointsPanel.Init(victoryMeasurement as ScenarioVictoryMeasurementVictoryPointsInfo);
                    break;
            }
        }
    }

    /// <summary>
    /// Medal times appear only for economic, non-sandbox, non-challenge scenarios that are not core
    /// multiplayer. Each medal row is shown only if the scenario defines a time boundary for that
    /// medal.
    /// </summary>
    void DrawMedalTimeRows()
    {
        bool doShow = ResourceSingleton<ScenarioManager>.Instance.IsEconomicScenario(Game.instance.scenarioData.scenarioId) &&
            Game.instance.isSandbox == false &&
            Game.instance.isChallengeEnabled == false &&
            ResourceSingleton<ScenarioManager>.Instance.IsCoreMultiplayerScenario(Game.instance.scenarioData.scenarioId) == false;

        medalsGrp.SetActive(doShow);

        if (doShow == true)
        {
            Dictionary<VictoryMedalType, int> victoryMedalTimeBoundariesDict = Game.instance.victoryData.victoryMedalTimeBoundariesDict;

            // A scenario that defines only a gold boundary shows just the gold row, and the silver
            // and bronze rows are hidden.
            if (victoryMedalTimeBoundariesDict.ContainsKey(VictoryMedalType.GOLD))
            {
                goldMedalTimeRowUI.gameObject.SetActive(true);
                goldMedalTimeRowUI.Init(VictoryMedalType.GOLD, victoryMedalTimeBoundariesDict[VictoryMedalType.GOLD]);
            }
            else
            {
                goldMedalTimeRowUI.gameObject.SetActive(false);
            }

            if (victoryMedalTimeBoundariesDict.ContainsKey(VictoryMedalType.SILVER))
            {
                silverMedalTimeRowUI.gameObject.SetActive(true);
                silverMedalTimeRowUI.Init(VictoryMedalType.SILVER, victoryMedalTimeBoundariesDict[VictoryMedalType.SILVER]);
            }
            else
            {
                silverMedalTimeRowUI.gameObject.SetActive(false);
            }

            if (victoryMedalTimeBoundariesDict.ContainsKey(VictoryMedalType.BRONZE))
            {
                bronzeMedalTimeRowUI.gameObject.SetActive(true);
                bronzeMedalTimeRowUI.Init(VictoryMedalType.BRONZE, victoryMedalTimeBoundariesDict[VictoryMedalType.BRONZE]);
            }
            else
            {
                bronzeMedalTimeRowUI.gameObject.SetActive(false);
            }
        }
    }

    void ClearActiveMods()
    {
        // Returns every pooled mod row of this type at once, so mod rows need no tracking list.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelPanelActiveModRowUI>();
    }

    /// <summary>
    /// Rebuilds the mod list after clearing old rows. The group starts hidden and is shown only if
    /// at least one listed mod is not Core.
    /// </summary>
    void DrawActiveMods()
    {
        ClearActiveMods();

        bool hasActiveMods = Game.instance.activeModInstances.Count > 0;
        // Hidden first, so the early return below leaves the section hidden when no mods are
        // active.
        modsGrp.SetActive(false);
        if (hasActiveMods == false)
        {
            return;
        }

        bool useDefaultModReloadCodex = false;
        int modCount = 0;
        Debug.LogFormat("Game.instance.activeModInstances: {0}", Game.instance.activeModInstances.PrintList());
        foreach (ModInstance modInstance in Game.instance.activeModInstances)
        {
            GameScenarioPanelPanelActiveModRowUI modRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelPanelActiveModRowUI>();
            ModEntry modEntry = null;

            // Networked games look the mod up in host mode with the multiplayer game id and a zero
            // published file id. Offline games pass the map's published file id instead.
            if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
            {
                modEntry = ResourceSingleton<ModManager>.Instance.GetMod(modInstance.id, 0ul, ModManager.MultiplayerMode.Host, Game.instance.multiplayerGameSettings.gameId);
            }
            else
            {
                modEntry = ResourceSingleton<ModManager>.Instance.GetMod(modInstance.id, Game.instance.publishedFileId, ModManager.MultiplayerMode.None);
            }

            // Core mods get no row. A mod with no matching entry still gets a row, built from its
            // id and a null entry.
            if (modEntry == null || modEntry.type != ModEntry.Type.Core)
            {
                // The reload codex button appears when at least one listed mod is of the Local
                // type.
                if (modEntry != null && modEntry.type == ModEntry.Type.Local)
                {
                    useDefaultModReloadCodex = true;
                }
                modRowUI.Init(modEntry, modInstance.id);
                modRowUI.Activate(modRowHolderTfm);
                ++modCount;
            }
        }

        // Shows the group only if rows were actually added. For example, three active mods that
        // are all Core give a modCount of 0 and leave the group hidden.
        modsGrp.SetActive(hasActiveMods && modCount > 0);
        modReloadCodexGrp.SetActive(useDefaultModReloadCodex);
    }

    /// <summary>
    /// The order matters: assets are uninitialised and UI settings reset before the codex is
    /// regenerated, then both are re-initialised, and finally the tech categories and construction
    /// panel are rebuilt from the new data.
    /// </summary>
    void ReloadCodex()
    {
        ResourceSingleton<GlobalAssetManager>.Instance.UnInitGame();
        ResourceSingleton<UISettingsManager>.Instance.Reset();
        Game.instance.GenerateLatestCodex(true);

        ResourceSingleton<GlobalAssetManager>.Instance.InitGame();
        ResourceSingleton<UISettingsManager>.Instance.InitGame();
        GameUI.instance.techResearchOverview2PanelUI.CalculateCategories();
        GameUI.instance.constructionPanelUI.Reload();
    }

    // UI Events.
    public void ClickResetVictoryConditions()
    {
        // Reloads the conditions from the latest scenario game data, then redraws so the panel
        // matches the new conditions.
        Game.instance.victoryData.ReassignVictoryConditionsFromLatestScenarioGame();
        RedrawScenarioGoals();
    }

    public void ClickEditSandboxSettings()
    {
        WindowManager.instance.OpenWindowOverlay<EditSandboxWindow>();
    }

    public void ClickOpenInWorkshop()
    {
        // Opens the Steam overlay browser on the workshop page, with the map's published file id
        // appended to the page address.
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + Game.instance.publishedFileId.ToString());
    }

    public void ClickReturnToMapEditor()
    {
        CoreManager.instance.ReturnFromTestScenario();
    }

    public void ClickOpenFrontierLeaderboard()
    {
        // Passes both the frontier id and the score mode, so the rankings window uses the same
        // time-or-score view as this panel.
        WindowManager.instance.OpenWindowOverlay<RankingsWindow>(new RankingsWindowParams
        {
            frontierId = Game.instance.activeFrontierId,
            frontierScoreMode = Game.instance.frontierScoreMode
        });
    }

    public void ClickOpenCustomMapLeaderboard()
    {
        // Uses the current workshop name label as the title. It may still read "..." if the item
        // details have not arrived yet.
        WindowManager.instance.OpenWindowOverlay<RankingsWindow>(new RankingsWindowParams
        {
            customMapId = Game.instance.publishedFileId,
            presetTitle = workshopNameLbl.text
        });
    }

    public void ClickOpenCampaignLeaderboard()
    {

        // Opens the rankings for this scenario id, titled with its translated mission number.
        WindowManager.instance.OpenWindowOverlay<RankingsWindow>(new RankingsWindowParams
        {
            scenarioId = Game.instance.scenarioData.scenarioId,
            presetTitle = ReusableData.FormatString(LocalizationManager.GetTranslation("CampaignMissionTitleNumber"), ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(Game.instance.scenarioData.scenarioId))
        });
    }

    public void ClickReloadCodex()
    {
        ReloadCodex();
    }

    public void ClickReloadCodexHelp()
    {
        // Shows a translated help alert that goes with the reload-codex button.
        WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
        {
            title = LocalizationManager.GetTranslation("ReloadCodexHelpTitle"),
            message = LocalizationManager.GetTranslation("ReloadCodexHelpBody"),
        });
    }

    public void ClickShowDebugMainDetailTexture()
    {
        // Deletes the main texture and then reads the debug texture. When there is none, the
        // overlay is hidden and the caption shows a dash.
        ResourceSingleton<GlobalAssetManager>.Instance.DebugDeleteMainTexture();

        Texture2D debugMainDetailTexture = ResourceSingleton<GlobalAssetManager>.Instance.GetDebugTexture();
        GameUI.instance.SetDebugMainDetailTexture(debugMainDetailTexture);
        GameUI.instance.SetDebugMainDetailTextureVis(debugMainDetailTexture != null);

        // The first value is debugCount modulo 5, so a count of 7 shows "2". It is followed by the
        // texture's filter mode, size, streaming flag, formats and requested mip level.
        detailTextureButtonTxt.text = debugMainDetailTexture != null ?
            ReusableData.FormatString(
                "Debug: {0} - {1}, {2}x{3}, {4}, {5}, {6} {7}",
                (ResourceSingleton<GlobalAssetManager>.Instance.debugCount % 5).ToString(),
                debugMainDetailTexture.filterMode,
                debugMainDetailTexture.width,
                debugMainDetailTexture.height,
                debugMainDetailTexture.streamingMipmaps,
                debugMainDetailTexture.format,
                debugMainDetailTexture.graphicsFormat,
                debugMainDetailTexture.requestedMipmapLevel) :
            "-";
    }

    public void ClickEditMods()
    {
        // Opens the mod browser in choose-active mode for the running game. When the window
        // closes, closeFunc regenerates the codex and redraws the mod list so the panel reflects
        // the new selection.
        WindowManager.instance.OpenWindow<ModBrowserWindow>(new ModBrowserWindow.ModBrowserWindowParams
        {
            sourceType = ModBrowserWindow.SourceType.InGame,
            activeModIds = Game.instance.activeModIds,
            pageMode = ModBrowserWindow.PageMode.ChooseActive,
            closeFunc = () =>
            {
                Game.instance.GenerateLatestCodex(true);
                DrawActiveMods();
            }
        });
    }
}
