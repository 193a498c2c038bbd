/*
 * Shows a team's combined cash toward the cash-balance goal, with one pooled player row per team
 * member beneath it. Refresh returns the old player rows to the pool and creates one per player
 * while summing their cash. It then sets the total label, completion group and bar. Init tints the
 * header with the team colour and must come before Activate, which refreshes from the stored team.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryCashMoneyBalanceRowEntryTeamRowUI : AssetPoolItem
{
	public Image backgroundImg;
	public SlicedFilledImage progressImg;
	public Image teamIconImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI progressLbl;
	public GameObject completeGrp;
	public Transform playerHolderTfm;

    List<GameScenarioVictoryCashMoneyBalanceRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryCashMoneyBalanceRowEntryRowUI>();

	ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo;
	Team team;

	public void Init(ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo, Team team)
	{
		this.victoryCashMoneyBalanceInfo = victoryCashMoneyBalanceInfo;
		this.team = team;
	
		this.titleLbl.text = team.name;
		var color = team.colourId.ToColour1();

		this.teamIconImg.color = color;
		// The background is the team colour at 40% of every channel, alpha included.
		this.backgroundImg.color = color * 0.4f;
		this.progressImg.color = color;

		this.Refresh();
	}
	
	public override void Activate()
	{
		base.Activate();
		
		this.Refresh();
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		this.victoryCashMoneyBalanceInfo = null;
		this.team = null;
		
		this.ClearPlayerRows();
	}
	
	private void ClearPlayerRows()
	{
		var index = this.playerEntryRowUIs.Count;
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this.playerEntryRowUIs[index]);
		}
		this.playerEntryRowUIs.Clear();
	}
	
	public void Refresh()
	{
		// Rows are rebuilt rather than updated, so each refresh also picks up changes in team
		// membership.
		this.ClearPlayerRows();
		
		var totalAmount = 0f;
		
		foreach(var player in this.team.players)
		{
			totalAmount += player.cashMoneyData.GetAmount();
			
			var playerRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryCashMoneyBalanceRowEntryRowUI>();
			playerRowUI.Init(this.victoryCashMoneyBalanceInfo, player);
			playerRowUI.Activate(this.playerHolderTfm, true);

			this.playerEntryRowUIs.Add(playerRowUI);
		}
		
		// Players with 300 and 500 against a target of 1000 give 0.8, which is not complete.
		var progressPercent = totalAmount / this.victoryCashMoneyBalanceInfo.targetAmount;
		var complete = totalAmount >= this.victoryCashMoneyBalanceInfo.targetAmount;
		
		this.completeGrp.SetActive(complete);
		this.progressLbl.text = totalAmount.ToCashMoneyDisplay();
		
		// Once the goal is complete the fill keeps its last value and the complete group is shown
		// instead.
		if (!complete)
		{
			this.progressImg.fillAmount = progressPercent;
		}
	}
}
