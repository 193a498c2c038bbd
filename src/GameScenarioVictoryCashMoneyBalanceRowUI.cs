/*
 * Shows the cash-balance goal as a block: a title from the goal's description, then one team row
 * per team or, when there are no teams, one row per player. Init activates the object, which fires
 * OnEnable and subscribes it to cash changes; every change then refreshes all rows. Rows come from
 * the asset pool and go back on Deactivate, before the base deactivation.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameScenarioVictoryCashMoneyBalanceRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;
	public Transform playerRowHolderTfm;

	List<GameScenarioVictoryCashMoneyBalanceRowEntryRowUI> rowUIs = new List<GameScenarioVictoryCashMoneyBalanceRowEntryRowUI>();
	List<GameScenarioVictoryCashMoneyBalanceRowEntryTeamRowUI> teamRowUIs = new List<GameScenarioVictoryCashMoneyBalanceRowEntryTeamRowUI>();
	
	ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo;

	public void Init(ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo)
	{
		this.victoryCashMoneyBalanceInfo = victoryCashMoneyBalanceInfo;

		this.titleLbl.text = victoryCashMoneyBalanceInfo.GetDescription(false, null);

		// If the object was inactive, this runs OnEnable now, and its refresh only reaches rows
		// already in the lists. DrawRows then builds the rows, and each row refreshes itself in
		// Init and Activate.
		base.gameObject.SetActive(true);

		this.DrawRows();
	}

	public override void Deactivate()
	{
		// Rows are returned before base.Deactivate, while the goal reference is still set.
		this.ClearRows();
		this.victoryCashMoneyBalanceInfo = null;

		base.Deactivate();
	}
	
	private void OnEnable()
	{
		GameEventAggregator.Listen(this, "meCashMoneyChanged", CashMoneyData_onCashChanged);
		// Refreshes at once so rows show current cash without waiting for the next change event.
		this.CashMoneyData_onCashChanged();
	}
	
	private void OnDisable()
	{
		GameEventAggregator.StopListening(this, "meCashMoneyChanged");
	}
	
	private void CashMoneyData_onCashChanged()
	{
		// DrawRows fills only one of the two lists, so one of these loops is always empty.
		foreach (var rowUI in this.rowUIs)
		{
			rowUI.Refresh();
		}
		foreach (var teamRowUI in this.teamRowUIs)
		{
			teamRowUI.Refresh();
		}
	}
	
	private void ClearRows()
	{
		var index = this.rowUIs.Count;
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this.rowUIs[index]);
		}
		this.rowUIs.Clear();
		
		
		index = this.teamRowUIs.Count;
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this.teamRowUIs[index]);
		}
		this.teamRowUIs.Clear();
	}
	
	private void DrawRows()
	{
		this.ClearRows();
		
		// Teams take priority: when any team exists, players appear only inside team rows.
		if (Game.instance.playerManager.teams.Count > 0)
		{
			foreach (var team in Game.instance.playerManager.teams)
			{
				var teamRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryCashMoneyBalanceRowEntryTeamRowUI>();
				teamRowUI.Init(this.victoryCashMoneyBalanceInfo, team);
				teamRowUI.Activate(this.playerRowHolderTfm, true);
				
				this.teamRowUIs.Add(teamRowUI);
			}
		}
		else
		{
			foreach (var player in Game.instance.playerManager.players)
			{
				var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryCashMoneyBalanceRowEntryRowUI>();
				rowUI.Init(this.victoryCashMoneyBalanceInfo, player);
				rowUI.Activate(this.playerRowHolderTfm, true);
				
				this.rowUIs.Add(rowUI);
			}
		}
	}
}
