/*
 * Summarises a team's combined cash against the richest team and lists each member as a nested
 * cash row. Refresh pools the old member rows and scans every team in the player manager for the
 * highest total. It then sums this team's members, creating a fresh row for each. The fill is this
 * team's total over that leader total, and the label shows the team total formatted as cash.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryMostCashMoneyRowEntryTeamRowUI : AssetPoolItem
{
	public Image backgroundImg;

	public SlicedFilledImage progressImg;

	public Image teamIconImg;

	public TextMeshProUGUI titleLbl;

	public TextMeshProUGUI progressLbl;

	public GameObject progressGrp;

	private float maxWidth;

	public Transform playerHolderTfm;

	private ScenarioVictoryMostCashMoneyInfo victoryMostCashMoneyInfo;

	private Team team;

	private List<GameScenarioVictoryMostCashMoneyRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryMostCashMoneyRowEntryRowUI>();

	public void Init(ScenarioVictoryMostCashMoneyInfo victoryMostCashMoneyInfo, Team team)
	{
		this.victoryMostCashMoneyInfo = victoryMostCashMoneyInfo;
		this.team = team;
		titleLbl.text = team.name;
		Color color = team.colourId.ToColour1();
		teamIconImg.color = color;
		// The team colour is scaled by 0.4 on all channels, alpha included, for a dimmer
		// background.
		backgroundImg.color = color * 0.4f;
		progressImg.color = color;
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
		victoryMostCashMoneyInfo = null;
		team = null;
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
		float leaderTotal = 0f;
		// This loop variable hides the team field inside the loop; the member loop below uses the
		// field.
		foreach (Team team in Game.instance.playerManager.teams)
		{
			float teamTotal = 0f;
			foreach (Player player in team.players)
			{
				teamTotal += player.cashMoneyData.GetAmount();
			}
			if (teamTotal > leaderTotal)
			{
				leaderTotal = teamTotal;
			}
		}
		float ownTotal = 0f;
		foreach (Player member in team.players)
		{
			ownTotal += member.cashMoneyData.GetAmount();
			GameScenarioVictoryMostCashMoneyRowEntryRowUI gameScenarioVictoryMostCashMoneyRowEntryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostCashMoneyRowEntryRowUI>();
			gameScenarioVictoryMostCashMoneyRowEntryRowUI.Init(victoryMostCashMoneyInfo, member);
			gameScenarioVictoryMostCashMoneyRowEntryRowUI.Activate(playerHolderTfm);
			playerEntryRowUIs.Add(gameScenarioVictoryMostCashMoneyRowEntryRowUI);
		}
		// Example: teams holding 100 and 60 give this 60-team a fill of 0.6 and the leader a fill
		// of 1; if no team total is above 0, the fill is 0.
		float fill = ((leaderTotal > 0f) ? (ownTotal / leaderTotal) : 0f);
		progressLbl.text = ownTotal.ToCashMoneyDisplay();
		progressImg.fillAmount = fill;
	}
}
