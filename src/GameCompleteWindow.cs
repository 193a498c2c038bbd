/*
 * Builds the end-of-game window. It shows a summary, a stats panel and a leaderboard panel, one at
 * a time. On open, ProcessOpen works out the scenario id and a leaderboard map id from the current
 * game, then fills the summary, stats and visibility in that order. The summary takes one of four
 * branches: official scenarios, workshop maps, frontier events, or any other map. The leaderboard
 * is fetched on demand and rebuilt from the score cache once the server replies. A username popup
 * may be opened after the window finishes opening, and it calls back into the high-score refresh
 * when it closes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;
using I2.Loc;

using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Window shown when a game is won. It also drives the 3D bot shown on game over, which is switched
/// on in RefreshSummary and off again in FinaliseDestroy.
/// </summary>
public class GameCompleteWindow : ProjectRomeWindow
{
	[Header("Summary")]
	public GameObject summaryGrp;
	public TextMeshProUGUI summaryLbl;

	public TextMeshProUGUI scoreTypeLbl;

	public GameObject newBestGrp;
	public TextMeshProUGUI thisTimeLbl;
	public GameObject thisTimeVictoryPointGrp;

	public GameObject bestTimeGrp;
	public TextMeshProUGUI bestTimeLbl;
	public GameObject bestTimeVictoryPointGrp;

	public GameObject goldMedalGrp;
	public GameObject silverMedalGrp;
	public GameObject bronzeMedalGrp;

	public GameObject rankingGrp;

	public TextMeshProUGUI rankingLbl;

	public GameObject unlockedColourSchemeGrp;
	public GameObject unlockedColourSchemeTipGrp;
	public Image unlockedColourRingImg;
	public Image unlockedIconHalf1Img;
	public Image unlockedIconHalf2Img;

	[Header("Stats")]
	public GameObject statsGrp;
	public TextMeshProUGUI averageProductivityLbl;
	public TextMeshProUGUI maximumProductionRateLbl;
	public TextMeshProUGUI maximumBlockedRoadsLbl;
	public TextMeshProUGUI botPopulationLbl;
	public TextMeshProUGUI totalResourcesProducedLbl;


	[Header("Buttons")]
	public Button statsBtn;
	public Button summaryBtn;
	public Button continueBtn;
	public Button leaderboardBtn;
	public Button mainMenuBtn;
	public Button scenariosBtn;
	public Button scenarioBrowserBtn;
	public Button backToMapEditorBtn;

	public GameObject workshopButtonsGrp;
	public GameObject workshopVotesGrp;
	public GameObject workshopVotedUpGrp;
	public GameObject workshopVotedDownGrp;


	[Header("Rankings")]
	public GameObject rankingsGrp;
	public GameObject rankingsMyRankingGrp;
	public TextMeshProUGUI rankingsMyRankingRankLbl;
	public TextMeshProUGUI rankingsMyRankingNameLbl;
	public TextMeshProUGUI rankingsMyRankingScoreLbl;
	public GameObject rankingsMyRankingVictoryPointGrp;
	public GameObject rankingsLoadingGrp;
	public ScrollRect mainContentScr;
	public Transform rankingsHolderTfm;

	enum Mode
	{
		SUMMARY,
		STATS,
		LEADERBOARD
	}

	/// <summary>
	/// Which of the three panels is visible. ProcessOpen resets it to SUMMARY, and the panel
	/// buttons change it through ChangeMainContentMode.
	/// </summary>
	Mode mode;

	/// <summary>
	/// Set by RefreshSummary when a name must be asked for before a rank can be shown.
	/// OnOpenComplete reads it to decide whether to open the username window.
	/// </summary>
	bool showUsernamePopup;

	/// <summary>
	/// Key used for every high-score lookup, chosen in ProcessOpen. It is the official scenario id
	/// as an integer string, else the workshop file id, else the frontier rankings id.
	/// </summary>
	string mapId;
	/// <summary>
	/// Stored but only used in ProcessOpen to show or hide the leaderboard button.
	/// </summary>
	bool isLeaderboardValid;

	/// <summary>
	/// _NO_SCENARIO when the game has no scenario data. Later checks rely on this to avoid touching
	/// scenarioData.
	/// </summary>
	ScenarioID scenarioId;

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

	void Refresh()
	{
	}

	/// <summary>
	/// Chooses the scenario menu to return to from the scenario's game type. DLC1 and co-op have
	/// their own menus; every other type falls back to the campaign menu.
	/// </summary>
	void DoQuitScenarios()
	{
		if (scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_DLC1)
		{
			CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToDLC1ScenariosMenu);
		}
		else if (scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1)
		{
			CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMultiplayerCoop1ScenariosMenu);
		}
		else
		{
			CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToCampaignScenariosMenu);
		}
	}

	void DoQuitMainMenu()
	{
		CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
	}

	void DoQuitCustomMaps()
	{
		CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToCustomMaps);
 	}

	/// <summary>
	/// Storing the mode before refreshing matters, because RefreshMainContent reads the field
	/// rather than taking a parameter.
	/// </summary>
	void ChangeMainContentMode(Mode mode)
	{
		this.mode = mode;
		RefreshMainContent();
	}

	/// <summary>
	/// The three panels are mutually exclusive. The button for the current panel is made
	/// non-interactive so it can't be re-selected. Entering LEADERBOARD triggers a fetch or rebuild
	/// of the rankings each time.
	/// </summary>
	void RefreshMainContent()
	{
		summaryGrp.SetActive(mode == Mode.SUMMARY);
		statsGrp.SetActive(mode == Mode.STATS);
		rankingsGrp.SetActive(mode == Mode.LEADERBOARD);

		statsBtn.interactable = mode != Mode.STATS;
		summaryBtn.interactable = mode != Mode.SUMMARY;
		leaderboardBtn.interactable = mode != Mode.LEADERBOARD;

		if (mode == Mode.LEADERBOARD)
		{
			RefreshRankings(mapId);
		}
	}

	/// <summary>
	/// Each optional widget is hidden first so that the branch below only has to reveal what
	/// applies. Hidden widgets include buttons, workshop controls, the unlocked colour, new-best
	/// and medals.
	/// </summary>
	void RefreshSummary()
	{
		continueBtn.gameObject.SetActive(false);
		mainMenuBtn.gameObject.SetActive(false);
		scenariosBtn.gameObject.SetActive(false);
		scenarioBrowserBtn.gameObject.SetActive(false);
		backToMapEditorBtn.gameObject.SetActive(false);

		workshopButtonsGrp.SetActive(false);

		unlockedColourSchemeGrp.SetActive(false);

		newBestGrp.SetActive(false);

		goldMedalGrp.SetActive(false);
		silverMedalGrp.SetActive(false);
		bronzeMedalGrp.SetActive(false);
		thisTimeVictoryPointGrp.SetActive(false);
		// victoryTick is the finish time used by time-ranked modes. victoryScore is used by
		// score-ranked frontier modes.
		int victoryTick = Player.me.GetVictoryTick();
		int victoryScore = Player.me.GetVictoryScore();
		PlayerColourId playerColourForScenario = Player.me.colourId;
		// Stays false unless a DLC1 economic scenario assigns the winner's colour below. It is
		// passed to the game-over bot.
		bool isPlayerColourAssigned = false;

		// Official scenario branch: core, DLC1 or co-op, outside sandbox. The medal comes from
		// finish time, and rank is shown only when a username exists or isn't required.
		if ((scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core ||
				scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_DLC1 ||
				scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1) &&
			!Game.instance.isSandbox)
		{
			bool isNewBest = false;
			int currentBestScoreTime = ProjectRomeUser.me.GetBestTime(scenarioId, Game.instance.scenarioData.difficulty);

			VictoryMedalType medalType = VictoryMedalType._NONE;

			// Military scenarios get no medal, so medalType stays _NONE and all three medal groups
			// end up hidden.
			if (!Game.instance.scenarioData.IsMilitary())
			{
				medalType = Game.instance.scenarioData.GetVictoryMedalType(Game.instance.scenarioData.difficulty, victoryTick);

				switch(medalType)
				{
					case VictoryMedalType.GOLD:
						summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Gold");
						break;
					case VictoryMedalType.SILVER:
						summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Silver");
						break;
					case VictoryMedalType.BRONZE:
						summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Bronze");
						break;
					default:
						summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_NoMedal");
						break;
				}
			}
			else
			{
				if (Game.instance.playerManager.players.Count > 2)
				{
					summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_MilitaryPlural");
				}
				else
				{
					summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_MilitarySingle");
				}
			}

			goldMedalGrp.SetActive(medalType == VictoryMedalType.GOLD);
			silverMedalGrp.SetActive(medalType == VictoryMedalType.SILVER);
			bronzeMedalGrp.SetActive(medalType == VictoryMedalType.BRONZE);

			// If the scenario has no entry, playerColourId keeps its default value. That default
			// is then used both for the unlocked icon and for the bot colour below.
			ProjectRomeUser.scenarioPlayerColourDict.TryGetValue(scenarioId, out PlayerColourId playerColourId);

			// The second icon half is the primary colour moved 10% toward black. A missing
			// dictionary entry leaves a colour at its default.
			if (ProjectRomeUser.me.wasLastScenarioCompletedNewColour)
			{
				unlockedColourSchemeGrp.SetActive(true);
				unlockedColourSchemeTipGrp.SetActive(scenarioId == ScenarioID.SCENARIO_DLC1_A);

				Color playerColour;
				ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(playerColourId, out playerColour);

				Color colorVariation;
				ResourceSingleton<GlobalAssetManager>.Instance.playerColourSecondaryColDict.TryGetValue(playerColourId, out colorVariation);

				unlockedIconHalf1Img.color = playerColour;
				unlockedIconHalf2Img.color = Color.Lerp(playerColour, Color.black, 0.1f);
				unlockedColourRingImg.color = colorVariation;
			}

			if (scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_DLC1 &&
				ResourceSingleton<ScenarioManager>.Instance.IsEconomicScenario(scenarioId))
			{
				// For economic scenarios, the winning player is coloured after they win
				playerColourForScenario = playerColourId;
				isPlayerColourAssigned = true;
			}
			Debug.Log(ReusableData.FormatString(
				"Mission Complete! {0}:{1} Time:{2}, best:{3}, medal:{4}", 
				scenarioId.ToString(), 
				Game.instance.scenarioData.difficulty.ToString(), 
				victoryTick,
				currentBestScoreTime,
				medalType.ToString()));

			// A best of zero or less means no stored best, so any finish counts as new. A lower
			// tick beats the stored time. Example: best 5000, victoryTick 4200 gives new best. The
			// user flag can also force it; that flag is cleared near the end of this method.
			if (currentBestScoreTime <= 0 || victoryTick < currentBestScoreTime || ProjectRomeUser.me.GetIsNewBestScore())
			{
				isNewBest = true;
			}

			scoreTypeLbl.text = LocalizationManager.GetTranslation("CampaignWindow_RankingsTime");

			newBestGrp.SetActive(isNewBest);
			thisTimeLbl.text = victoryTick.FormatGameTimeRoundedWordy();
			bestTimeGrp.SetActive(!isNewBest);

			// The best-time group is only visible when this run didn't beat it, so its label is
			// only filled in that case.
			if (!isNewBest)
			{
				bestTimeLbl.text = currentBestScoreTime.FormatGameTimeRoundedWordy();
			}

			// On builds that aren't Steam, a player without a valid name is asked for
			// one before a score is shown. The rank is filled in later through the popup's
			// closeFunc.
			if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType != ProjectRomeSettings.PlatformType.Steam &&
				!Game.instance.scenarioData.IsMilitary() && // military never prompts
				!Game.instance.isSandbox && // Finally, is it a map we're allowed to set a high score on ?
				!ProjectRomeUser.me.HasValidName())
			{
				showUsernamePopup = true;
				rankingGrp.SetActive(false);
			}
			else
			{
				RefreshHighScore(mapId);
			}

			scenariosBtn.gameObject.SetActive(true);
		}
		else if (Game.instance.publishedFileId > 0 && ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam  && !Game.instance.isSandbox)
		{
			if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetailExists(Game.instance.publishedFileId, out Steamworks.SteamUGCDetails_t steamUGCDetails_t))
			{
				// Missing translations are switched to return empty so that TryGetTranslation can
				// detect an absent workshop string. The setting is set back to Fallback
				// afterwards.
				LocalizationManager.Sources[0].OnMissingTranslation = LanguageSourceData.MissingTranslationAction.Empty;

				if (LocalizationManager.TryGetTranslation("GameComplete_Workshop", out string translationFound) && !string.IsNullOrEmpty(translationFound))
				{
					// The localized template receives the item title and the owner's persona name,
					// looked up from the owner's Steam id.
					summaryLbl.text = ReusableData.FormatString(
						LocalizationManager.GetTranslation("GameComplete_Workshop"),
						steamUGCDetails_t.m_rgchTitle,
						Steamworks.SteamFriends.GetFriendPersonaName(new Steamworks.CSteamID(steamUGCDetails_t.m_ulSteamIDOwner)));
				}
				else
				{
					summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Default");
				}

				LocalizationManager.Sources[0].OnMissingTranslation = LanguageSourceData.MissingTranslationAction.Fallback;
			}
			else
			{
				summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Default");
			}

			bool isNewBest = false;
			int currentBestScoreTime = ProjectRomeUser.me.GetBestTime(Game.instance.publishedFileId.ToString(), Game.instance.scenarioData.difficulty);

			// Same time rule as the official branch, but without the forced new-best flag.
			if (currentBestScoreTime <= 0 || victoryTick < currentBestScoreTime)
			{
				isNewBest = true;
			}

			newBestGrp.SetActive(isNewBest);
			thisTimeLbl.text = victoryTick.FormatGameTimeRoundedWordy();
			bestTimeGrp.SetActive(!isNewBest);

			if (!isNewBest)
			{
				bestTimeLbl.text = currentBestScoreTime.FormatGameTimeRoundedWordy();
			}

			thisTimeLbl.text = victoryTick.FormatGameTimeRoundedWordy();

			rankingGrp.SetActive(true);

			RefreshHighScore(Game.instance.publishedFileId.ToString());

			scenarioBrowserBtn.gameObject.SetActive(true);
			workshopButtonsGrp.SetActive(true);
			workshopVotesGrp.SetActive(true);
			workshopVotedUpGrp.SetActive(false);
			workshopVotedDownGrp.SetActive(false);
		}
		else if (!string.IsNullOrEmpty(Game.instance.activeFrontierId) && !Game.instance.isSandbox)
		{
			// set the correct type of score for commendation in the rankings
			if (Game.instance.frontierScoreMode == 1)
				scoreTypeLbl.text = LocalizationManager.GetTranslation("CampaignWindow_RankingsScore");


			// This runs after ProcessOpen has set the leaderboard button's visibility, so for
			// frontiers it overrides that choice with whether the frontier is still active.
			leaderboardBtn.gameObject.SetActive(CustomEnumExt.IsActiveFrontier(Game.instance.activeFrontierId));

			summaryLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("GameComplete_Frontier"), CustomEnumExt.ToFrontierTitle(Game.instance.activeFrontierId));

			bool isNewBest = false;
			int currentBestScoreTime = 0;

			string myScore = ProjectRomeUser.me.prevFrontierScore;

			Debug.LogFormat("____ myScore: {0}", myScore);

			// prevFrontierScore is parsed with int.Parse, so it must be a plain integer string
			// whenever it is not empty.
			if (!string.IsNullOrEmpty(myScore))
				currentBestScoreTime = int.Parse(myScore);


            Debug.LogFormat("____ currentBestScoreTime: {0}, victoryTick: {1}", currentBestScoreTime, victoryTick);

			if (Game.instance.frontierScoreMode == 0)
			{
				if (currentBestScoreTime <= 0 || victoryTick < currentBestScoreTime)
				{
					isNewBest = true;
				}
			}
				
			else if (Game.instance.frontierScoreMode == 1 || Game.instance.frontierScoreMode == 2)
			{
				// Example: stored 2147483547 means a best score of 2147483647 minus 2147483547,
				// which is 100. A victoryScore of 150 is greater than 100, so it is a new best.
				if (currentBestScoreTime <= 0 || victoryScore > int.MaxValue - currentBestScoreTime)
				{
					isNewBest = true;
				}
			}

			newBestGrp.SetActive(isNewBest);
			bestTimeGrp.SetActive(!isNewBest);

			if (!isNewBest)
			{
				// For score modes the stored value is converted back to the real score for
				// display.
				if (Game.instance.frontierScoreMode == 0)
					bestTimeLbl.text = currentBestScoreTime.FormatGameTimeRoundedWordy();
				else
					bestTimeLbl.text = (int.MaxValue - currentBestScoreTime).ToString();
			}

			if (Game.instance.frontierScoreMode == 0)
				thisTimeLbl.text = victoryTick.FormatGameTimeRoundedWordy();

			else if (Game.instance.victoryData.victoryMeasurements.Exists(_vm => _vm.typeId == ScenarioVictoryMeasurementId.CashMoney))
			{
				// A fixed amount is subtracted from the cash score before display for this one
				// frontier id only.
				if (Game.instance.activeFrontierId == "frontier_202506")
				{
					victoryScore -= 302400;
				}

				thisTimeLbl.text = ReusableData.FormatString("${0}", victoryScore.ToString());
			}

			else if (Game.instance.victoryData.victoryMeasurements.Exists(_vm => _vm.typeId == ScenarioVictoryMeasurementId.VictoryPoints))
			{
				thisTimeLbl.text = ReusableData.FormatString("{0}", victoryScore.ToString());
				thisTimeVictoryPointGrp.SetActive(true);
			}

			// The ranking group is shown here, but RefreshHighScore may hide it again when there
			// is no new entry for this player.
			rankingGrp.SetActive(true);

			RefreshHighScore(CustomEnumExt.ToFrontierRankingsId(Game.instance.activeFrontierId));

			scenarioBrowserBtn.gameObject.SetActive(false);
			workshopButtonsGrp.SetActive(false);

			mainMenuBtn.gameObject.SetActive(true);
		}
		else
		{
			Debug.LogFormat("non-steam custom map");

			rankingGrp.SetActive(false);

			summaryLbl.text = LocalizationManager.GetTranslation("GameComplete_Default");

			goldMedalGrp.SetActive(false);
			silverMedalGrp.SetActive(false);
			bronzeMedalGrp.SetActive(false);
			
			mainMenuBtn.gameObject.SetActive(true);

			backToMapEditorBtn.gameObject.SetActive(Game.instance.isScenarioTest);
		}

		// Continuing play is offered only in games that are not networked.
		continueBtn.gameObject.SetActive(Game.instance.networkMode != Game.NetworkMode.NETWORKED);

		// Clears the forced new-best flag read in the official branch, so it affects only one
		// summary.
		ProjectRomeUser.me.ClearIsNewBestScore();

		// Turns on the game-over bot camera and model. FinaliseDestroy turns them off again when
		// the window is destroyed.
		GameRender.instance.botCamera.enabled = true;
		GameRender.instance.gameOverBot.SetState(true, isPlayerColourAssigned);
		GameRender.instance.gameOverBot.SetColour(playerColourForScenario);
		GameRender.instance.botGrp.SetActive(true);
	}

	/// <summary>
	/// Shows a rank only for a score entry flagged as new. The flag is then cleared, so a later
	/// call for the same map hides the rank group. With no entry, the group is hidden.
	/// </summary>
	void RefreshHighScore(string mapId) // called from Process Open, or after the Username change popup
	{
		HighScoreEntry myScore = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(mapId);
		Debug.Log("---myScore:" + myScore);
		if (myScore != null)
			Debug.Log("---myScore.isNew:" + myScore.isNew);

		if (myScore != null && myScore.isNew)
		{
			rankingGrp.SetActive(true);
			rankingLbl.text = myScore.Rank.ToString();
			myScore.isNew = false;
		}
		else
		{
			rankingGrp.SetActive(false);
		}
	}

	void RefreshStats()
	{
		// Average productivity is the accumulated value divided by its sample count, scaled by 100
		// and rounded. For example, 45 over 60 samples gives 75.
		averageProductivityLbl.text = (Mathf.RoundToInt((Player.me.wholeGameGlobalProductivityValue / Player.me.wholeGameGlobalProductivityCount) * 100)).ToString();
		maximumProductionRateLbl.text = Player.me.highestGlobalResourceProductionRate.ToString("0.0");
		maximumBlockedRoadsLbl.text = Player.me.maxBlockedRoadsCount.ToString();
	}

	/// <summary>
	/// Shows or hides the rankings panel directly, refreshing the list first when showing it.
	/// </summary>
	void ToggleRankings(bool isOn)
	{
		if (isOn)
		{
			RefreshRankings(mapId);
		}

		rankingsGrp.SetActive(isOn);
	}

	/// <summary>
	/// Returns every pooled ranking row, so the list can be rebuilt from scratch and nothing is
	/// left over when the window closes.
	/// </summary>
	void ClearRankings()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayScenario3WindowRankingEntryUI>();
	}

	/// <summary>
	/// Rebuilds the leaderboard list for one map id. Old rows are returned to the pool and the
	/// scroll view is reset to the top before any new rows are added.
	/// </summary>
	void RefreshRankings(string mapId)
	{
		Debug.LogFormat("RefreshRankings() - mapId: {0}", mapId);
		ClearRankings();

		rankingsLoadingGrp.SetActive(false);

		mainContentScr.verticalNormalizedPosition = 1f;

		HighScoreEntry[] scores;
		// If fresh scores aren't cached, this shows a loading state and requests them. The
		// callback runs this method again once they are cached, which then takes the cached
		// branch; otherwise it hides the loading state. The return stops stale rows from being built.
		if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(mapId))
		{
			scores = ResourceSingleton<HighScoreManager>.Instance.GetScoresByScenario(mapId);
		}
		else
		{
			rankingsLoadingGrp.SetActive(true);

			// The player's own row is blanked while loading, so values from another map aren't
			// shown.
			rankingsMyRankingNameLbl.text = "";
			rankingsMyRankingRankLbl.text = "";
			rankingsMyRankingScoreLbl.text = "";

			ResourceSingleton<HighScoreManager>.Instance.FetchScores(mapId, (ServerResponse resp) =>
			{
				if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(mapId))
					RefreshRankings(mapId);
				else
					rankingsLoadingGrp.SetActive(false);
			}).Send();

			return;
		}

		// Row format code passed to each entry: 2 for victory points, 1 for cash, 0 for time.
		// Victory points take priority if both measurements exist.
		int victoryType = 0;
		if (Game.instance.victoryData.victoryMeasurements.Exists(_mv => _mv.typeId == ScenarioVictoryMeasurementId.VictoryPoints))
		{
			victoryType = 2;
		}
		else if (Game.instance.victoryData.victoryMeasurements.Exists(_mv => _mv.typeId == ScenarioVictoryMeasurementId.CashMoney))
		{
			victoryType = 1;
		}

		// show the winners, ranked
		int ranking = 0;
		// Rows are numbered from 1 in the order the cache returns them. Pooled items are parented
		// under rankingsHolderTfm.
		foreach (HighScoreEntry hs in scores)
		{
			PlayScenario3WindowRankingEntryUI rankingGrp = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayScenario3WindowRankingEntryUI>();
			rankingGrp.Init(ranking + 1, hs, victoryType, mapId);
			rankingGrp.Activate(rankingsHolderTfm, true);

			ranking++;
		}

		HighScoreEntry myScore = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(mapId);

		rankingsMyRankingNameLbl.text = ProjectRomeUser.me.name;

		rankingsMyRankingVictoryPointGrp.SetActive(false);

		if (myScore == null)
		{
			rankingsMyRankingRankLbl.text = "";
			rankingsMyRankingScoreLbl.text = "-";
		}
		else
		{
			// If the score string doesn't parse, myScoreInt stays 0.
			int.TryParse(myScore.Score, out int myScoreInt);
			if (Game.instance.frontierScoreMode == 0)
				rankingsMyRankingScoreLbl.text = myScoreInt.FormatGameTime();

			else if (Game.instance.frontierScoreMode == 1)
			{
				// mapId here is the rankings id, not the frontier id. The same frontier's fixed
				// amount is added before inverting, mirroring the subtraction done in the summary.
				if (mapId == "frontier_frontier_202506")
				{
					myScoreInt = myScoreInt + 302400;
				}
				rankingsMyRankingScoreLbl.text = ReusableData.FormatString("${0}", (int.MaxValue - myScoreInt).ToString());
			}
				

			else if (Game.instance.frontierScoreMode == 2)
			{
				rankingsMyRankingScoreLbl.text = (int.MaxValue - myScoreInt).ToString();
				rankingsMyRankingVictoryPointGrp.SetActive(true);
			}

			rankingsMyRankingRankLbl.text = myScore.Rank.ToString();
		}
	}

	/// <summary>
	/// Rows are returned to the pool before the base close runs.
	/// </summary>
	protected override IEnumerator ProcessClose()
	{
		ClearRankings();
		return base.ProcessClose();
	}

	/// <summary>
	/// The order matters here. scenarioId and mapId must be set before RefreshMainContent and
	/// RefreshSummary read them. RefreshSummary must run after the leaderboard button is set,
	/// because the frontier branch overrides that setting.
	/// </summary>
	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		// Calls the dev-tools handler with the current state, just as the subscription would do on
		// a later toggle.
		DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);

		scenarioId = ScenarioID._NO_SCENARIO;

		if (Game.instance.scenarioData != null)
		{
			scenarioId = Game.instance.scenarioData.scenarioId;
		}

		// Reserved placeholder ids are excluded, so only real scenario ids become a numeric mapId.
		if ((scenarioId != ScenarioID._NO_SCENARIO &&
			scenarioId != ScenarioID._UNASSIGNED &&
			scenarioId != ScenarioID._WORK_IN_PROGRESS &&
			scenarioId != ScenarioID._RANDOM)) // official scenario id
		{
			mapId = ((int)scenarioId).ToString();
		}
		else if (Game.instance.publishedFileId > 0) // workshop map
		{
			mapId = Game.instance.publishedFileId.ToString();
		}
		else if (!string.IsNullOrEmpty(Game.instance.activeFrontierId)) // Galaxy-POC leaderboard
		{
			mapId = CustomEnumExt.ToFrontierRankingsId(Game.instance.activeFrontierId);
		}

		// Checking scenarioId first avoids calling IsMilitary when there is no scenario data,
		// since scenarioId stays _NO_SCENARIO in that case.
		isLeaderboardValid = !string.IsNullOrEmpty(mapId) && !Game.instance.isSandbox && scenarioId != ScenarioID._NO_SCENARIO && !Game.instance.scenarioData.IsMilitary();

		leaderboardBtn.gameObject.SetActive(isLeaderboardValid);

		mode = Mode.SUMMARY;
		RefreshMainContent();

		RefreshSummary();

		RefreshStats();

		return base.ProcessOpen(parameters);
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();

		// The popup opens only once the window has finished opening. Its closeFunc re-runs
		// RefreshHighScore with the window's mapId, so the rank appears after a name is set and
		// the score is submitted.
		if (showUsernamePopup)
		{
			WindowManager.instance.OpenWindowOverlay<SetUsernameWindow>(new SetUsernameWindowParams()
			{
				scenarioId = scenarioId,
				newTime = Game.instance.gameTick,
				shouldSubmitScore = true,
				sourceType = SetUsernameWindow.SourceType.GameComplete,
				closeFunc = () => { RefreshHighScore(mapId); }
			});
		}
	}

	public override void FinaliseDestroy()
	{
		GameRender.instance.botCamera.enabled = false;
		GameRender.instance.botGrp.SetActive(false);

		base.FinaliseDestroy();
	}

	/// <summary>
	/// Resets game speed to normal, restores the in-game UI and closes this window, so play can
	/// continue past victory.
	/// </summary>
	public void ClickContinue()
	{
		CoreManager.instance.SetGameSpeed(1, false);

		GameUI.instance.RevertToGameUI();
 		CloseSelf();

		AudioManager.instance.OnGameCompleteContinue();
	}

	public void ClickScenarios()
	{
		DoQuitScenarios();

		AudioManager.instance.OnGameCompleteQuit();
	}

	public void ClickMainMenu()
	{
		DoQuitMainMenu();

		AudioManager.instance.OnGameCompleteQuit();
	}

	public void ClickCustomMaps()
	{
		DoQuitCustomMaps();

		AudioManager.instance.OnGameCompleteQuit();
	}

	public void ClickReturnToMapEditor()
	{
		CoreManager.instance.ReturnFromTestScenario();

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

	public void ClickLeaderboard()
	{
		ChangeMainContentMode(Mode.LEADERBOARD);
	}

	public void ClickOpenMapInSteamOverlay()
	{
		Steamworks.SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + Game.instance.publishedFileId.ToString(), Steamworks.EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
	}

	/// <summary>
	/// Records the vote through the workshop manager, then replaces the vote buttons with the
	/// matching "voted" state. ClickVoteDown does the same for a down vote.
	/// </summary>
	public void ClickVoteUp()
	{
		ResourceSingleton<WorkshopManager>.Instance.SetUserItemVote(Game.instance.publishedFileId, true);

		workshopVotesGrp.SetActive(false);
		workshopVotedUpGrp.SetActive(true);
		workshopVotedDownGrp.SetActive(false);
	}

	public void ClickVoteDown()
	{
		ResourceSingleton<WorkshopManager>.Instance.SetUserItemVote(Game.instance.publishedFileId, false);

		workshopVotesGrp.SetActive(false);
		workshopVotedUpGrp.SetActive(false);
		workshopVotedDownGrp.SetActive(true);
	}
}
