/*
 * Shows one flora victory condition with a row per team when teams exist, otherwise a row per
 * player. Init sets the title and builds the rows. While the object is enabled, a tree-planted
 * event re-reads counts. Refresh walks only the per-player list, so in team mode the event leaves
 * team rows as they are; those update through their own Init or Activate. Deactivate pools every
 * row and clears the condition.
 */
using TMPro;
using UnityEngine;

public class GameScenarioVictoryHasFlorasRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;

	public Transform playerRowHolderTfm;

	private ScenarioVictoryBuildLargeSnowbotsInfo _victoryBuildLargeSnowbotsInfo;

	private System.Collections.Generic.List<GameScenarioVictoryHasFlorasRowEntryRowUI> rowUIs = new System.Collections.Generic.List<GameScenarioVictoryHasFlorasRowEntryRowUI>();

	private System.Collections.Generic.List<GameScenarioVictoryHasFlorasRowEntryTeamRowUI> teamRowUIs = new System.Collections.Generic.List<GameScenarioVictoryHasFlorasRowEntryTeamRowUI>();

	public void Init(ScenarioVictoryBuildLargeSnowbotsInfo victoryBuildLargeSnowbotsInfo)
	{
		_victoryBuildLargeSnowbotsInfo = victoryBuildLargeSnowbotsInfo;
		titleLbl.text = victoryBuildLargeSnowbotsInfo.GetDescription();
		base.gameObject.SetActive(value: true);
		DrawRows();
	}

	public override void Deactivate()
	{
		ClearRows();
		_victoryBuildLargeSnowbotsInfo = null;
		base.Deactivate();
	}

	private void OnEnable()
	{
		GameEventAggregator.Listen(this, "meTreePlanted", Player_onTreePlanted);
		// Init activates the object before DrawRows, so a call made here from that activation
		// finds rowUIs empty and does nothing; the rows DrawRows creates refresh themselves in
		// their Init.
		Refresh();
	}

	private void OnDisable()
	{
		GameEventAggregator.StopListening(this, "meTreePlanted");
	}

	private void Player_onTreePlanted()
	{
		Refresh();
	}

	private void Refresh()
	{
		foreach (GameScenarioVictoryHasFlorasRowEntryRowUI rowUI in rowUIs)
		{
			rowUI.Refresh();
		}
	}

	private void ClearRows()
	{
		// Per-player rows are pooled first, then team rows, each from its last index to its first.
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
		// Team mode is fixed by whether any teams exist when DrawRows runs, and only Init calls
		// DrawRows here.
		if (Game.instance.playerManager.teams.Count > 0)
		{
			foreach (Team team in Game.instance.playerManager.teams)
			{
				GameScenarioVictoryHasFlorasRowEntryTeamRowUI gameScenarioVictoryHasFlorasRowEntryTeamRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryHasFlorasRowEntryTeamRowUI>();
				gameScenarioVictoryHasFlorasRowEntryTeamRowUI.Init(_victoryBuildLargeSnowbotsInfo, team);
				gameScenarioVictoryHasFlorasRowEntryTeamRowUI.Activate(playerRowHolderTfm);
				teamRowUIs.Add(gameScenarioVictoryHasFlorasRowEntryTeamRowUI);
			}
			return;
		}
		foreach (Player player in Game.instance.playerManager.players)
		{
			GameScenarioVictoryHasFlorasRowEntryRowUI gameScenarioVictoryHasFlorasRowEntryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryHasFlorasRowEntryRowUI>();
			gameScenarioVictoryHasFlorasRowEntryRowUI.Init(_victoryBuildLargeSnowbotsInfo, player, isTeamMode: false);
			gameScenarioVictoryHasFlorasRowEntryRowUI.Activate(playerRowHolderTfm);
			rowUIs.Add(gameScenarioVictoryHasFlorasRowEntryRowUI);
		}
	}
}
