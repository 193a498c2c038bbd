/*
 * Shows the high-score table for a frontier, a custom map or a built-in scenario, chosen from the
 * RankingsWindowParams passed on open. ProcessOpen stores the params, sets the title and score
 * header, then calls RefreshRankings. RefreshRankings picks a leaderboard id and either draws
 * pooled entry rows from cached scores or shows a loading state and fetches. ProcessClose returns
 * the rows to the pool and clears the params, which stops a late fetch callback from redrawing.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankingsWindow : ProjectRomeWindow
{
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI headerScoreLbl;

	[Header("Rankings")]
	public TextMeshProUGUI rankingsMyRankingRankLbl; // #
	public TextMeshProUGUI rankingsMyRankingNameLbl;
	public TextMeshProUGUI rankingsMyRankingScoreLbl;
	public GameObject rankingsMyRankingVictoryPointGrp;

	public GameObject rankingsLoadingGrp;
	public ScrollRect mainContentScr;
	public Transform rankingsHolderTfm;

	private RankingsWindowParams param;

	#region Life Cycle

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

	#endregion

	void DevTools_onToggled(bool isOn)
	{

	}

	#region Functions

	void ClearRankings()
	{
		// Called before every redraw and on close so pooled rows do not pile up.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayScenario3WindowRankingEntryUI>();
	}

	/// <summary>
	/// If scores for the id are not cached, this shows the loading state, asks for a fetch, and
	/// runs again from its own callback once the response has cached them.
	/// </summary>
	void RefreshRankings()
	{
		Debug.Log("RefreshRankings()");

		ClearRankings();

		rankingsLoadingGrp.SetActive(false);

		mainContentScr.verticalNormalizedPosition = 1;

		HighScoreEntry[] scores;
		string id = "";
		string victoryPointModeId = "";
		// A frontier id takes priority over a custom map id, which takes priority over the
		// scenario. For a scenario, the fetch id is the enum's numeric value while the
		// victory-point id is its name, so the two strings differ.
		if (!string.IsNullOrEmpty(param.frontierId))
		{
			id = CustomEnumExt.ToFrontierRankingsId(param.frontierId);
			victoryPointModeId = param.frontierId;
		}
		else if (param.customMapId > 0)
		{
			id = param.customMapId.ToString();
			victoryPointModeId = param.customMapId.ToString();
		}
		else
		{
			id = ((int)param.scenarioId).ToString();
			victoryPointModeId = param.scenarioId.ToString();
		}

		if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(id))
		{
			scores = ResourceSingleton<HighScoreManager>.Instance.GetScoresByScenario(id);
		}
		else
		{
			rankingsLoadingGrp.SetActive(true);
			rankingsMyRankingNameLbl.text = "";
			rankingsMyRankingRankLbl.text = "";
			rankingsMyRankingScoreLbl.text = "";
			rankingsMyRankingVictoryPointGrp.SetActive(false);
			// The callback runs again only while the same request is still shown and the scores
			// are now cached; otherwise the loading state is hidden and no further fetch goes out.
			RankingsWindowParams requested = param;
			ResourceSingleton<HighScoreManager>.Instance.FetchScores(id, resp =>
			{
				if (param != requested)
					return;
				if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(id))
					RefreshRankings();
				else
					rankingsLoadingGrp.SetActive(false);
			}).Send();
			return;
		}

		// Each row's rank is its position in the cached array plus one, so the display relies on
		// that array's order.
		int a = 0;
		foreach (HighScoreEntry score in scores)
		{
			PlayScenario3WindowRankingEntryUI playScenario3WindowRankingEntryUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayScenario3WindowRankingEntryUI>();
			playScenario3WindowRankingEntryUI.Init(a + 1, score, param.frontierScoreMode, victoryPointModeId);
			playScenario3WindowRankingEntryUI.Activate(rankingsHolderTfm, true);
			a++;
		}

		// A null own score shows an empty rank and a dash.
		HighScoreEntry myScore = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(id);
		rankingsMyRankingNameLbl.text = ProjectRomeUser.me.name;
		rankingsMyRankingVictoryPointGrp.SetActive(false);
		if (myScore == null)
		{
			rankingsMyRankingRankLbl.text = "";
			rankingsMyRankingScoreLbl.text = "-";
		}
		else
		{
			int scoreInt = 0;
			// A score string that fails to parse counts as 0.
			int.TryParse(myScore.Score, out scoreInt);

			// Mode 0 treats the score as game time. Modes 1 and 2 store it inverted and show
			// int.MaxValue minus it; for example, a stored 2147000000 shows 483647. Mode 1 adds a
			// $ prefix and, for frontier_202506, first adds 302400, giving 181247. Any other mode
			// leaves the score label as it was.
			if (param.frontierScoreMode == 0)
			{
				rankingsMyRankingScoreLbl.text = scoreInt.FormatGameTime();
			}
			else if (param.frontierScoreMode == 1)
			{
				if (param.frontierId == "frontier_202506")
				{
					scoreInt += 302400;
				}

				rankingsMyRankingScoreLbl.text = "${0}".FormatString((int.MaxValue - scoreInt).ToString());
			}
			else if (param.frontierScoreMode == 2)
			{
				rankingsMyRankingScoreLbl.text = (int.MaxValue - scoreInt).ToString();
				rankingsMyRankingVictoryPointGrp.SetActive(true);
			}

			rankingsMyRankingRankLbl.text = myScore.Rank.ToString();

		}
	}
	#endregion

	protected override System.Collections.IEnumerator ProcessClose()
	{
		ClearRankings();
		// With param null, a fetch still in flight fails its identity check and returns without
		// redrawing.
		param = null;
		return base.ProcessClose();
	}

	protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
	{
		DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);

		// The parameters must be RankingsWindowParams, because any other type leaves param null.
		param = parameters as RankingsWindowParams;

		// A preset title takes priority over the frontier title; with neither, the title keeps its
		// previous text.
		if (!string.IsNullOrEmpty(param.presetTitle))
		{
			titleLbl.text = param.presetTitle;
		}
		else if (!string.IsNullOrEmpty(param.frontierId))
		{
			titleLbl.text = param.frontierId.ToFrontierTitle();
		}
		if(param.frontierScoreMode == 0)
		{
			headerScoreLbl.text = I2.Loc.LocalizationManager.GetTranslation("CampaignWindow_RankingsTime");
		}
		else
		{
			headerScoreLbl.text = I2.Loc.LocalizationManager.GetTranslation("CampaignWindow_RankingsScore");
		}
		RefreshRankings();

		return base.ProcessOpen(parameters);
	}

	protected override void OnRightClick()
	{
		DoClose();
	}

	private void DoClose()
	{
		// During gameplay the window just closes; elsewhere it returns by opening FrontiersWindow.
		if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY)
			CloseSelf();
		else
			WindowManager.instance.OpenWindow<FrontiersWindow>();
	}

	#region Clicks

	public void ClickClose()
	{
		DoClose();
	}

	#endregion
}

public class RankingsWindowParams : WindowParams
{
	/// <summary>
	/// An empty frontierId and a customMapId of 0 both mean "not set", so selection falls through
	/// to scenarioId.
	/// </summary>
	public string frontierId = null;
	public int frontierScoreMode;
	public ulong customMapId = 0;
	public ScenarioID scenarioId;
	public string presetTitle = "";
}
