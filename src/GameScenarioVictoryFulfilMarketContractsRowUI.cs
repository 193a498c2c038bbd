/*
 * Shows one supply-task victory condition with a row per team, or, when there are no teams, one
 * row for every pairing of player and item stack. Init sets the title from the condition's
 * description and builds the rows. While the object is enabled, a trade-terminal supply event
 * makes Refresh update every row in both lists in place. Enabling also refreshes at once, so rows
 * show current values after being hidden. Deactivate pools all rows and drops the info.
 */
using TMPro;
using UnityEngine;

public class GameScenarioVictoryFulfilMarketContractsRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;

	public Transform playerRowHolderTfm;

	/// <summary>
	/// Passed whole to team rows; player rows instead receive single item stacks taken from it.
	/// </summary>
	private ScenarioVictoryFulfilSupplyTaskInfo fulfilMarketContractsBuildingsInfo;

	private System.Collections.Generic.List<GameScenarioVictoryFulfilMarketContractsRowEntryRowUI> rowUIs = new System.Collections.Generic.List<GameScenarioVictoryFulfilMarketContractsRowEntryRowUI>();

	private System.Collections.Generic.List<GameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI> teamRowUIs = new System.Collections.Generic.List<GameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI>();

	public void Init(ScenarioVictoryFulfilSupplyTaskInfo fulfilMarketContractsBuildingsInfo)
	{
		this.fulfilMarketContractsBuildingsInfo = fulfilMarketContractsBuildingsInfo;
		titleLbl.text = fulfilMarketContractsBuildingsInfo.GetDescription();
		// Activating before DrawRows means the OnEnable refresh this may trigger runs over the
		// old, already cleared lists; the new rows refresh themselves in their own Init.
		base.gameObject.SetActive(value: true);
		DrawRows();
	}

	public override void Deactivate()
	{
		ClearRows();
		fulfilMarketContractsBuildingsInfo = null;
		base.Deactivate();
	}

	private void OnEnable()
	{
		GameEventAggregator.Listen(this, "meTradeTerminalResourceSupplied", Player_onTradeTerminalResourceSupplied);
		// Refreshing on enable picks up supply events that fired while the listener was off.
		Player_onTradeTerminalResourceSupplied();
	}

	private void OnDisable()
	{
		GameEventAggregator.StopListening(this, "meTradeTerminalResourceSupplied");
	}

	private void Player_onTradeTerminalResourceSupplied()
	{
		Refresh();
	}

	private void Refresh()
	{
		foreach (GameScenarioVictoryFulfilMarketContractsRowEntryRowUI rowUI in rowUIs)
		{
			rowUI.Refresh();
		}
		// Team rows are refreshed here too, and each team row rebuilds its own member rows when it
		// does.
		foreach (GameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI teamRowUI in teamRowUIs)
		{
			teamRowUI.Refresh();
		}
	}

	private void ClearRows()
	{
		// Each list is pooled from its last index to its first by the loop header, then emptied so
		// no pooled item stays referenced.
		for (int i = rowUIs.Count; i-- > 0; ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rowUIs[i]))
		{
		}
		rowUIs.Clear();
		for (int i = teamRowUIs.Count; i-- > 0; ResourceSingleton<AssetPoolManager>.Instance.ResetItem(teamRowUIs[i]))
		{
		}
		teamRowUIs.Clear();
	}

	private void DrawRows()
	{
		ClearRows();
		if (Game.instance.playerManager.teams.Count > 0)
		{
			foreach (Team team in Game.instance.playerManager.teams)
			{
				GameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI gameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI>();
				gameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI.Init(fulfilMarketContractsBuildingsInfo, team);
				gameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI.Activate(playerRowHolderTfm);
				teamRowUIs.Add(gameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI);
			}
			return;
		}
		foreach (Player player in Game.instance.playerManager.players)
		{
			// Rows are created player by player and, within each player, stack by stack; three
			// players and two stacks give six rows in that order.
			foreach (ItemStack itemStack in fulfilMarketContractsBuildingsInfo.itemStacks)
			{
				GameScenarioVictoryFulfilMarketContractsRowEntryRowUI gameScenarioVictoryFulfilMarketContractsRowEntryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryFulfilMarketContractsRowEntryRowUI>();
				gameScenarioVictoryFulfilMarketContractsRowEntryRowUI.Init(itemStack, player, isTeamMode: false);
				gameScenarioVictoryFulfilMarketContractsRowEntryRowUI.Activate(playerRowHolderTfm);
				rowUIs.Add(gameScenarioVictoryFulfilMarketContractsRowEntryRowUI);
			}
		}
	}
}
