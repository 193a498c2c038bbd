/*
 * Lists progress toward one resource-storage victory condition. When the game has teams it uses
 * one pooled row per team, otherwise one per player. Init stores the condition, shows its
 * description as the title, enables the object and builds the rows. Deactivate returns every row
 * to the pool before the base deactivation. While enabled, the object listens for the
 * storage-changed event and refreshes the per-player rows each time it fires, and also once as
 * soon as it is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class GameScenarioVictoryResourceStorageRowUI : AssetPoolItem
{
	List<GameScenarioVictoryResourceStorageRowEntryRowUI> rowUIs = new List<GameScenarioVictoryResourceStorageRowEntryRowUI>();
	List<GameScenarioVictoryResourceStorageRowEntryTeamRowUI> teamRowUIs = new List<GameScenarioVictoryResourceStorageRowEntryTeamRowUI>();
	public TextMeshProUGUI titleLbl;
	public Transform playerRowHolderTfm;

	ScenarioVictoryResourceStorageInfo resourceStorageInfo;

    public void Init(ScenarioVictoryResourceStorageInfo resourceStorageInfo)
    {
		this.resourceStorageInfo = resourceStorageInfo;

		titleLbl.text = resourceStorageInfo.GetDescription();

		// If the object was inactive, enabling it runs OnEnable, so that first refresh happens
		// before DrawRows has built any rows.
		gameObject.SetActive(true);

		DrawRows();
    }

	public override void Deactivate()
	{
		ClearRows();

		resourceStorageInfo = null;

		base.Deactivate();
	}

	void OnEnable()
	{
		GameEventAggregator.Listen(this, "meStorageChanged", Player_onStorageChanged);
		Player_onStorageChanged();
	}

	void OnDisable() {
		GameEventAggregator.StopListening(this, "meStorageChanged");
	}

	void Player_onStorageChanged()
	{
		Refresh();
	}

	void Refresh()
	{
		// Only per-player rows are refreshed here; team rows are kept in a separate list.
		foreach (var rowUI in rowUIs) {
			rowUI.Refresh();
		}
	}

	void ClearRows()
	{
		int i = rowUIs.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<GameScenarioVictoryResourceStorageRowEntryRowUI>(rowUIs[i]);
		}
		rowUIs.Clear();

		i = teamRowUIs.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<GameScenarioVictoryResourceStorageRowEntryTeamRowUI>(teamRowUIs[i]);
		}
		teamRowUIs.Clear();
	}

	void DrawRows()
	{
		ClearRows();

		if (Game.instance.playerManager.teams.Count > 0)
		{
			foreach (var team in Game.instance.playerManager.teams)
			{
				var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryResourceStorageRowEntryTeamRowUI>();
				rowUI.Init(resourceStorageInfo, team);
				rowUI.Activate(playerRowHolderTfm);
				teamRowUIs.Add(rowUI);
			}
		}
		else
		{
			foreach (var player in Game.instance.playerManager.players)
			{
				// Every player's row gets the same target stack: the condition's item type and its
				// required amount.
				ItemStack itemStack = new ItemStack() { itemTypeId = resourceStorageInfo.itemTypeId, quantity = resourceStorageInfo.amount };
				var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryResourceStorageRowEntryRowUI>();
				rowUI.Init(itemStack, player, false);
				rowUI.Activate(playerRowHolderTfm);
				rowUIs.Add(rowUI);
			}
		}

	}
}
