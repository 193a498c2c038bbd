/*
 * Summarises a team's combined count of one flora type for a victory condition and lists one
 * pooled player row per member beneath it. Each Refresh returns the old member rows to the pool,
 * builds new ones in team mode, and sums every member's count of the condition's flora type. That
 * sum drives the label, the bar fill and the completion group. Init and Activate both end in
 * Refresh, and Deactivate drops the references and pools the member rows.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryHasFlorasRowEntryTeamRowUI : AssetPoolItem
{
	public Image backgroundImg;

	public Image teamIconImg;

	public TextMeshProUGUI titleLbl;

	public TextMeshProUGUI progressLbl;

	public GameObject progressGrp;

	public SlicedFilledImage progressBar;

	private float maxWidth;

	public GameObject completeGrp;

	public Transform playerHolderTfm;

	private ScenarioVictoryBuildLargeSnowbotsInfo _victoryBuildLargeSnowbotsInfo;

	private Team team;

	private List<GameScenarioVictoryHasFlorasRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryHasFlorasRowEntryRowUI>();

	public void Init(ScenarioVictoryBuildLargeSnowbotsInfo victoryBuildLargeSnowbotsInfo, Team team)
	{
		_victoryBuildLargeSnowbotsInfo = victoryBuildLargeSnowbotsInfo;
		this.team = team;
		titleLbl.text = team.name;
		Color color = team.colourId.ToColour1();
		teamIconImg.color = color;
		// The team colour is scaled by 0.4 on all channels, alpha included, for a dimmer
		// background.
		backgroundImg.color = color * 0.4f;
		progressBar.color = color;
		Refresh();
	}

	public override void Activate()
	{
		base.Activate();
		Refresh();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		_victoryBuildLargeSnowbotsInfo = null;
		team = null;
		// ClearPlayerRows runs after the references are nulled, but it uses only the list.
		ClearPlayerRows();
	}

	private void ClearPlayerRows()
	{
		for (int i = playerEntryRowUIs.Count; i-- > 0; ResourceSingleton<AssetPoolManager>.Instance.ResetItem(playerEntryRowUIs[i]))
		{
		}
		playerEntryRowUIs.Clear();
	}

	public void Refresh()
	{
		ClearPlayerRows();
		// Declared as a float so the division below is floating-point; the label formats it with
		// the current culture.
		float floraCount = 0f;
		foreach (Player player in team.players)
		{
			floraCount += player.floraAvailableCountDict.GetValueOrDefault(_victoryBuildLargeSnowbotsInfo.floraTypeId, 0);
			GameScenarioVictoryHasFlorasRowEntryRowUI gameScenarioVictoryHasFlorasRowEntryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryHasFlorasRowEntryRowUI>();
			gameScenarioVictoryHasFlorasRowEntryRowUI.Init(_victoryBuildLargeSnowbotsInfo, player, isTeamMode: true);
			gameScenarioVictoryHasFlorasRowEntryRowUI.Activate(playerHolderTfm);
			playerEntryRowUIs.Add(gameScenarioVictoryHasFlorasRowEntryRowUI);
		}
		// Example: members holding 2 and 1 of a required 5 give 3, a fill of 0.6 and no
		// completion.
		float fillAmount = floraCount / _victoryBuildLargeSnowbotsInfo.amount;
		bool isComplete = floraCount >= _victoryBuildLargeSnowbotsInfo.amount;
		completeGrp.SetActive(isComplete);
		progressLbl.text = floraCount.ToString(CultureInfo.CurrentCulture);
		progressBar.fillAmount = fillAmount;
	}
}
