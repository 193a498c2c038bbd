/*
 * Shows a team's combined progress on a supply task and nests one pooled player row per member
 * under it. Refresh rebuilds those member rows from scratch every time. It sums each member's
 * supplied count for the task's first item stack only, then sets the team label, completion group
 * and bar. Init, Activate and the owning row's refresh all go through Refresh, and Deactivate
 * returns the nested rows to the pool.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryFulfilMarketContractsRowEntryTeamRowUI : AssetPoolItem
{
	public Image backgroundImg;

	public SlicedFilledImage progressImg;

	public Image teamIconImg;

	public TextMeshProUGUI titleLbl;

	public TextMeshProUGUI progressLbl;

	public GameObject completeGrp;

	public Transform playerHolderTfm;

	private ScenarioVictoryFulfilSupplyTaskInfo victoryFulfilMarketContractsInfo;

	private Team team;

	private List<GameScenarioVictoryFulfilMarketContractsRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryFulfilMarketContractsRowEntryRowUI>();

	public void Init(ScenarioVictoryFulfilSupplyTaskInfo victoryFulfilMarketContractsInfo, Team team)
	{
		this.victoryFulfilMarketContractsInfo = victoryFulfilMarketContractsInfo;
		this.team = team;
		titleLbl.text = team.name;
		Color color = team.colourId.ToColour1();
		teamIconImg.color = color;
		// The team colour is scaled by 0.4 on every channel, alpha included, so the background is
		// darker and more transparent than the icon.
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
		victoryFulfilMarketContractsInfo = null;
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
		// Teams track only the first stack, so Refresh needs the info set by Init and at least one
		// entry in itemStacks.
		ItemStack itemStack = victoryFulfilMarketContractsInfo.itemStacks[0];
		int teamSupplied = 0;
		foreach (Player player in team.players)
		{
			player.tradeTerminalItemSuppliedDict.TryGetValue(itemStack.itemTypeId, out var supplied);
			teamSupplied += supplied;
			GameScenarioVictoryFulfilMarketContractsRowEntryRowUI gameScenarioVictoryFulfilMarketContractsRowEntryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryFulfilMarketContractsRowEntryRowUI>();
			gameScenarioVictoryFulfilMarketContractsRowEntryRowUI.Init(itemStack, player, isTeamMode: true);
			gameScenarioVictoryFulfilMarketContractsRowEntryRowUI.Activate(playerHolderTfm);
			playerEntryRowUIs.Add(gameScenarioVictoryFulfilMarketContractsRowEntryRowUI);
		}
		float fill = teamSupplied / (float)itemStack.quantity;
		bool isComplete = teamSupplied >= itemStack.quantity;
		completeGrp.SetActive(isComplete);
		progressLbl.text = teamSupplied.ToString();
		// Example: members who supplied 2 and 3 toward a quantity of 10 give a label of 5 and a
		// fill of 0.5. Once the sum reaches 10, the complete group is shown and the bar keeps the
		// fill it last had.
		if (!isComplete)
		{
			progressImg.fillAmount = fill;
		}
	}
}
