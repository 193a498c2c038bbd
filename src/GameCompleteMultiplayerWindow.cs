/*
 * Builds and runs the end-of-match window for multiplayer games. On open, ProcessOpen records the
 * scenario and then refreshes the tab visibility, the win or loss summary and the stats. The
 * summary step works out whether the local player or team won and picks a localized title and
 * medal or military text. It also fills a holder with pooled victory-condition rows and turns on
 * the game-over bot render. The row lists are the shared state between drawing and clearing, and
 * rows are handed back to the pool before a redraw, on destroy and before quitting to the main
 * menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using MiroRix.UI;
using UnityEngine.UI;
using I2.Loc;

public class GameCompleteMultiplayerWindow : ProjectRomeWindow
{
    #region Member Variables - Types
    
    /// <summary>
    /// The tab whose content panel is shown; LEADERBOARD has no panel of its own, so choosing it
    /// hides both the summary and stats groups.
    /// </summary>
    enum Mode
    {
        SUMMARY,
        STATS,
        LEADERBOARD
    }
    
    #endregion

    #region Member Variables - Inpsector
    
    [Header("Summary")]
    public GameObject       summaryGrp;
    public TextMeshProUGUI  titleLbl;
    public TextMeshProUGUI  summaryLbl;
    public Transform        victoryConditionGroupRowHolderTfm;
    
	[Header("Stats")]
	public GameObject       statsGrp;
	public TextMeshProUGUI  averageProductivityLbl;
	public TextMeshProUGUI  maximumProductionRateLbl;
	public TextMeshProUGUI  maximumBlockedRoadsLbl;
	public TextMeshProUGUI  botPopulationLbl;
	public TextMeshProUGUI  totalResourcesProducedLbl;
    
    [Header("Buttons")]
	public Button           statsBtn;
	public Button           summaryBtn;
    public Button           mainMenuBtn;

    #endregion

    #region Member Variables - Instances
    
    /// <summary>
    /// Each list tracks the pooled rows currently shown for one victory-condition type, so
    /// ClearVictoryConditionGroupRows can give every one back to AssetPoolManager.
    /// </summary>
    private List<GameScenarioVictoryCashMoneyBalanceRowUI>      cashMoneyBalanceRowUIs        = new List<GameScenarioVictoryCashMoneyBalanceRowUI>();
    private List<GameScenarioVictoryConstructBuildingsRowUI>   constructBuildingsRowUIs     = new List<GameScenarioVictoryConstructBuildingsRowUI>();
    private List<GameScenarioVictoryDominationRowUI>           dominationRowUIs             = new List<GameScenarioVictoryDominationRowUI>();
    private List<GameScenarioVictoryMostCashMoneyRowUI>        mostCashMoneyRowUIs          = new List<GameScenarioVictoryMostCashMoneyRowUI>();
    private List<GameScenarioVictoryMostVictoryPointsRowUI>    mostVictoryPointsRowUIs      = new List<GameScenarioVictoryMostVictoryPointsRowUI>();
    private List<GameScenarioVictoryHasFlorasRowUI>            hasFlorasRowUIs              = new List<GameScenarioVictoryHasFlorasRowUI>();
    private List<GameScenarioVictoryGroupSepRowUI>             groupSepRowUIs               = new List<GameScenarioVictoryGroupSepRowUI>();
    
    #endregion

    #region Member Variables - Values Gameplay
    
    /// <summary>
    /// Reset to SUMMARY on every open, so a reopened window never starts on the tab that was last
    /// viewed.
    /// </summary>
    Mode        mode                = Mode.SUMMARY;
    bool        showUsernamePopup   = false;
    string      mapId;
    bool        isLeaderboardValid  = false;
    ScenarioID  scenarioId;
    int         tempCount;
    
    #endregion

    #region MonoBehaviour Methods

    /// <summary>
    /// Subscribing here and unsubscribing in Disable keeps exactly one handler attached while the
    /// window is enabled.
    /// </summary>
    protected override void Enable()
    {
        base.Enable();
        DevTools.onToggled += DevTools_onToggled;
    }
    
    protected override void Disable()
    {
        base.Disable();
        DevTools.onToggled -= DevTools_onToggled;
    }
    
    void DevTools_onToggled(bool isOn)
    {
    }
    
    #endregion
    
    #region Methods

    /// <summary>
    /// The pooled rows are returned before QuitGame starts unloading, and the quit only goes ahead
    /// while tempCount is zero.
    /// </summary>
    void DoQuitMainMenu()
    {
        if (tempCount == 0)
        {
            ClearVictoryConditionGroupRows();
            CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
        }
    }
    
    void ChangeMainContentMode(Mode mode)
    {
        this.mode = mode;
        RefreshMainContent();
    }

    /// <summary>
    /// A tab's button is disabled while that tab is showing; for LEADERBOARD both groups are hidden
    /// and both buttons stay clickable.
    /// </summary>
    void RefreshMainContent()
    {
        summaryGrp.SetActive(mode == Mode.SUMMARY);
        statsGrp.SetActive(mode == Mode.STATS);
        
        statsBtn.interactable = mode != Mode.STATS;
        summaryBtn.interactable = mode != Mode.SUMMARY;
    }
    
    void RefreshSummary()
    {
        // The main menu button stays hidden while the summary is rebuilt and is shown again near
        // the end of this method.
        mainMenuBtn.gameObject.SetActive(false);
        
        bool        isWinner = false;
        // In team mode the result comes from the team's state, where a team still Active counts as
        // the winner; otherwise it comes from the player's own game-complete data.
        if (Game.instance.playerManager.isTeamMode)
            isWinner = (Player.me.team.gameplayState == Team.GameplayState.Active);
        else
            isWinner = Player.me.gameCompleteData.IsWinner();
        
        if (!isWinner)
        {
            // Find returns the first player flagged as winner, or null, in which case a plain
            // "lost" title is used instead of naming a winner.
            Player  winnerPlayer = Game.instance.playerManager.players.Find(_p => _p.gameCompleteData.IsWinner());
            titleLbl.text = (winnerPlayer != null) ? ReusableData.FormatString(LocalizationManager.GetTranslation("GameComplete_MP_PlayerWon"), winnerPlayer.name) : LocalizationManager.GetTranslation("GameComplete_MP_Lost");
        }
        else
            titleLbl.text = LocalizationManager.GetTranslation("GameComplete_MP_Won");
        
        // Default text, replaced below only for a winning, non-sandbox Coop1 game.
        summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Default");
        
        bool        isCoop1 = scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1;
        if (isWinner && isCoop1 && !Game.instance.isSandbox)
        {
            int                     victoryTick = Player.me.GetVictoryTick();
            ProjectRomeUser.me.GetBestTime(scenarioId, Game.instance.scenarioData.difficulty);
            VictoryMedalType        medalType   = VictoryMedalType._NONE;
            if (!Game.instance.scenarioData.IsMilitary())
            {
                // The medal depends on the scenario difficulty and the tick on which this player
                // won.
                medalType = Game.instance.scenarioData.GetVictoryMedalType(Game.instance.scenarioData.difficulty, victoryTick);
                switch (medalType)
                {
                    case VictoryMedalType.GOLD:     summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Gold");     break;
                    case VictoryMedalType.SILVER:   summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Silver");   break;
                    case VictoryMedalType.BRONZE:   summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Bronze");   break;
                    default:                        summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_NoMedal");  break;
                }
            }
            else
            {
				// Counts all players, so 3 players picks the plural text and 2 picks the singular
				// one.
				if (Game.instance.playerManager.players.Count > 2)
					summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_MilitaryPlural");
				else
					summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_MilitarySingle");
            }
        }
        
        mainMenuBtn.gameObject.SetActive(true);
        
        DrawVictoryConditionGroupRows();
        
        
        // These render objects stay on after the window is built and are switched off again in
        // FinaliseDestroy.
        GameRender.instance.botCamera.enabled = true;
        GameRender.instance.gameOverBot.SetState(isWinner, false);
        GameRender.instance.gameOverBot.SetColour(Player.me.colourId);
        GameRender.instance.botGrp.SetActive(true);
    }
    
    void RefreshStats()
    {
		// The stored sum over the count gives a ratio that is scaled to a percentage, so a ratio
		// of 0.756 becomes 75.6 and rounds to 76.
		averageProductivityLbl.text                 = Mathf.RoundToInt((Player.me.wholeGameGlobalProductivityValue / Player.me.wholeGameGlobalProductivityCount) * 100).ToString();
		// Shown with one decimal place, e.g. 12.34 displays as 12.3.
		maximumProductionRateLbl.text               = Player.me.highestGlobalResourceProductionRate.ToString("0.0");
        maximumBlockedRoadsLbl.text                 = Player.me.maxBlockedRoadsCount.ToString();
    }
    
    /// <summary>
    /// Each loop counts down from Count-1 to 0 (a count of 3 resets indices 2, 1, 0), and the list
    /// is then cleared so no list keeps a row the pool may hand out again.
    /// </summary>
    void ClearVictoryConditionGroupRows()
    {
        var     amt = cashMoneyBalanceRowUIs.Count;
        while (amt-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(cashMoneyBalanceRowUIs[amt]);
        cashMoneyBalanceRowUIs.Clear();
        
        amt = constructBuildingsRowUIs.Count;
        while (amt-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(constructBuildingsRowUIs[amt]);
        constructBuildingsRowUIs.Clear();
        
        amt = dominationRowUIs.Count;
        while (amt-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(dominationRowUIs[amt]);
        dominationRowUIs.Clear();
        
        amt = mostCashMoneyRowUIs.Count;
        while (amt-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(mostCashMoneyRowUIs[amt]);
        mostCashMoneyRowUIs.Clear();
        
        amt = mostVictoryPointsRowUIs.Count;
        while (amt-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(mostVictoryPointsRowUIs[amt]);
        mostVictoryPointsRowUIs.Clear();
        
        amt = hasFlorasRowUIs.Count;
        while (amt-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(hasFlorasRowUIs[amt]);
        hasFlorasRowUIs.Clear();
        
        amt = groupSepRowUIs.Count;
        while (amt-- > 0)
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(groupSepRowUIs[amt]);
        groupSepRowUIs.Clear();
    }
    
    /// <summary>
    /// Clearing first lets this method be called repeatedly without stacking duplicate rows in the
    /// holder.
    /// </summary>
    void DrawVictoryConditionGroupRows()
    {
        ClearVictoryConditionGroupRows();
        bool        first = true;
        foreach (ScenarioVictoryConditionGroup group in Game.instance.victoryData.victoryConditionGroups)
        {
            // A separator goes before every group except the first, so three groups get two
            // separators.
            if (!first)
            {
                GameScenarioVictoryGroupSepRowUI   groupSepRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryGroupSepRowUI>();
                groupSepRowUI.Activate(victoryConditionGroupRowHolderTfm, true);
                groupSepRowUIs.Add(groupSepRowUI);
            }
            first = false;
            
            foreach (ScenarioVictoryConditionInfo victoryConditionInfo in group.victoryConditionInfos)
            {
                // Each known condition type gets its matching pooled row, which is initialized
                // from the info cast to its concrete type and then activated under the holder
                // transform; any other type id adds no row.
                switch (victoryConditionInfo.typeId)
                {
                    case ScenarioVictoryID.Domination:
                        GameScenarioVictoryDominationRowUI dominationRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryDominationRowUI>();
                        dominationRowUI.Init(victoryConditionInfo as ScenarioVictoryDominationInfo);
                        dominationRowUI.Activate(victoryConditionGroupRowHolderTfm, true);
                        dominationRowUIs.Add(dominationRowUI);
                        break;
                        
                    case ScenarioVictoryID.Cash_Money_Balance:
                        GameScenarioVictoryCashMoneyBalanceRowUI cashMoneyBalanceRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryCashMoneyBalanceRowUI>();
                        cashMoneyBalanceRowUI.Init(victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo);
                        cashMoneyBalanceRowUI.Activate(victoryConditionGroupRowHolderTfm, true);
                        cashMoneyBalanceRowUIs.Add(cashMoneyBalanceRowUI);
                        break;
                        
                    case ScenarioVictoryID.Construct_Building:
                        GameScenarioVictoryConstructBuildingsRowUI constructBuildingsRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryConstructBuildingsRowUI>();
                        constructBuildingsRowUI.Init(victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo);
                        constructBuildingsRowUI.Activate(victoryConditionGroupRowHolderTfm, true);
                        constructBuildingsRowUIs.Add(constructBuildingsRowUI);
                        break;
                        
                    case ScenarioVictoryID.Most_Cash_Money:
                        GameScenarioVictoryMostCashMoneyRowUI mostCashMoneyRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostCashMoneyRowUI>();
                        // The extra true argument is passed only to the two "most" row types,
                        // Most_Cash_Money and Most_Victory_Points.
                        mostCashMoneyRowUI.Init(victoryConditionInfo as ScenarioVictoryMostCashMoneyInfo, true);
                        mostCashMoneyRowUI.Activate(victoryConditionGroupRowHolderTfm, true);
                        mostCashMoneyRowUIs.Add(mostCashMoneyRowUI);
                        break;
                        
                    case ScenarioVictoryID.Most_Victory_Points:
                        GameScenarioVictoryMostVictoryPointsRowUI mostVictoryPointsRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostVictoryPointsRowUI>();
                        mostVictoryPointsRowUI.Init(victoryConditionInfo as ScenarioVictoryMostVictoryPointsInfo, true);
                        mostVictoryPointsRowUI.Activate(victoryConditionGroupRowHolderTfm, true);
                        mostVictoryPointsRowUIs.Add(mostVictoryPointsRowUI);
                        break;
                        
                    // The Build_Large_Snowbots condition is shown with the HasFloras row type.
                    case ScenarioVictoryID.Build_Large_Snowbots:
                        GameScenarioVictoryHasFlorasRowUI hasFlorasRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryHasFlorasRowUI>();
                        hasFlorasRowUI.Init(victoryConditionInfo as ScenarioVictoryBuildLargeSnowbotsInfo);
                        hasFlorasRowUI.Activate(victoryConditionGroupRowHolderTfm, true);
                        hasFlorasRowUIs.Add(hasFlorasRowUI);
                        break;
                }
            }
        }
    }
    
    #endregion

    #region Overrides - Init

    /// <summary>
    /// There is no yield in this method, so everything above the return runs at once when it is
    /// called, before the base enumerator is handed back.
    /// </summary>
    protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
        DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);
        
        // Starts from _NO_SCENARIO so a game without scenario data does not keep the ID from an
        // earlier open.
        scenarioId = ScenarioID._NO_SCENARIO;
        if (Game.instance.scenarioData != null)
        {
            scenarioId      = Game.instance.scenarioData.scenarioId;
            // The numeric value of the scenario enum as a string, so a scenario whose value is 7
            // gives "7".
            mapId           = ((int)scenarioId).ToString();
        }
        
        // Only a Coop1, non-sandbox, non-military scenario that has a map id counts as
        // leaderboard-valid.
        isLeaderboardValid  = !string.IsNullOrEmpty(mapId) && !Game.instance.isSandbox && (scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1) && !Game.instance.scenarioData.IsMilitary();
        
        // The mode is set directly rather than through ChangeMainContentMode, because the summary
        // and stats refreshes follow straight after.
        mode = Mode.SUMMARY;
        RefreshMainContent();
        RefreshSummary();
        RefreshStats();
        
        
        return base.ProcessOpen(parameters);
    }

    /// <summary>
    /// Undoes the render state turned on in RefreshSummary and returns the pooled rows before the
    /// base teardown.
    /// </summary>
    public override void FinaliseDestroy()
    {
        GameRender.instance.botCamera.enabled = false;
        GameRender.instance.botGrp.SetActive(false);
        
        ClearVictoryConditionGroupRows();
        
        base.FinaliseDestroy();
    }
    
    #endregion

    #region Methods - Button Callbacks

    /// <summary>
    /// Game speed is set back to 1 and the in-game UI is restored before this window closes.
    /// </summary>
    public void ClickContinue()
    {
        CoreManager.instance.SetGameSpeed(1, false);
        GameUI.instance.RevertToGameUI();
        
        CloseSelf();
        AudioManager.instance.OnGameCompleteContinue();
    }
    
    /// <summary>
    /// The quit sound plays even when DoQuitMainMenu skips the quit.
    /// </summary>
    public void ClickMainMenu()
    {
        DoQuitMainMenu();
        AudioManager.instance.OnGameCompleteQuit();
    }
    
    public void ClickSummary()
    {
        ChangeMainContentMode(Mode.SUMMARY);
    }
    
    public void ClickStats()
    {
        ChangeMainContentMode(Mode.STATS);
    }

    /// <summary>
    /// Only hides both content groups, since no leaderboard panel is referenced here.
    /// </summary>
    public void ClickLeaderboard()
    {
        ChangeMainContentMode(Mode.LEADERBOARD);
    }
    
    #endregion
}
