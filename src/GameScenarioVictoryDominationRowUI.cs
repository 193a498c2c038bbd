/*
 * Shows one domination victory condition as a titled list of pooled rows: one team row per team
 * when the player manager has any teams, otherwise one row per player. Init stores the condition
 * info, sets the title from its description and builds the rows. While the object is enabled, a
 * gameplay-state event triggers updates. Deactivate returns every row to the pool and drops the
 * info, so Init must run again before reuse.
 */
using TMPro;
using UnityEngine;

public class GameScenarioVictoryDominationRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;

	public Transform playerRowHolderTfm;

	/// <summary>
	/// Set by Init and handed to every row that DrawRows creates; null after Deactivate.
	/// </summary>
	private ScenarioVictoryDominationInfo victoryDominationInfo;

	/// <summary>
	/// After DrawRows, only one of these two lists holds rows, chosen by whether teams exist; the
	/// other stays empty.
	/// </summary>
	private System.Collections.Generic.List<GameScenarioVictoryDominationRowEntryRowUI> rowUIs = new System.Collections.Generic.List<GameScenarioVictoryDominationRowEntryRowUI>();

	private System.Collections.Generic.List<GameScenarioVictoryDominationRowEntryTeamRowUI> teamRowUIs = new System.Collections.Generic.List<GameScenarioVictoryDominationRowEntryTeamRowUI>();

	public void Init(ScenarioVictoryDominationInfo victoryDominationInfo)
	{
		this.victoryDominationInfo = victoryDominationInfo;
		titleLbl.text = victoryDominationInfo.GetDescription();
		base.gameObject.SetActive(value: true);
		DrawRows();
	}

	public override void Deactivate()
	{
		ClearRows();
		victoryDominationInfo = null;
		base.Deactivate();
	}

	private void OnEnable()
	{
		GameEventAggregator.Listen(this, "PLAYER_GAMEPLAY_STATE_CHANGED", OnGameplayStateChanged);
	}

	private void OnDisable()
	{
		GameEventAggregator.StopListening(this, "PLAYER_GAMEPLAY_STATE_CHANGED");
	}

	/// <summary>
	/// Per-player rows are refreshed in place; in team mode the team rows are drawn again.
	/// </summary>
	private void OnGameplayStateChanged()
	{
		// A non-empty team list is how this handler detects team mode, since DrawRows fills only
		// one of the lists.
		if (teamRowUIs.Count > 0)
		{
			DrawRows();
			return;
		}
		foreach (GameScenarioVictoryDominationRowEntryRowUI rowUI in rowUIs)
		{
			rowUI.RefreshState();
		}
	}

	private void ClearRows()
	{
		// The for header does all the work: i-- > 0 tests and then decrements, and the increment
		// clause resets teamRowUIs[i], so items go back to the pool from last to first. With two
		// rows it resets index 1 and then 0; with none it does nothing.
		for (int i = teamRowUIs.Count; i-- > 0; ResourceSingleton<AssetPoolManager>.Instance.ResetItem(teamRowUIs[i]))
		{
		}
		teamRowUIs.Clear();
		for (int i = rowUIs.Count; i-- > 0; ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rowUIs[i]))
		{
		}
		rowUIs.Clear();
	}

	private void DrawRows()
	{
		// Clearing first lets DrawRows run again, as the state-change handler does, without
		// stacking duplicate rows.
		ClearRows();
		if (Game.instance.playerManager.teams.Count > 0)
		{
			foreach (Team team in Game.instance.playerManager.teams)
			{
				GameScenarioVictoryDominationRowEntryTeamRowUI gameScenarioVictoryDominationRowEntryTeamRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryDominationRowEntryTeamRowUI>();
				gameScenarioVictoryDominationRowEntryTeamRowUI.Init(victoryDominationInfo, team);
				gameScenarioVictoryDominationRowEntryTeamRowUI.Activate(playerRowHolderTfm);
				teamRowUIs.Add(gameScenarioVictoryDominationRowEntryTeamRowUI);
			}
			return;
		}
		foreach (Player player in Game.instance.playerManager.players)
		{
			GameScenarioVictoryDominationRowEntryRowUI gameScenarioVictoryDominationRowEntryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryDominationRowEntryRowUI>();
			gameScenarioVictoryDominationRowEntryRowUI.Init(victoryDominationInfo, player);
			gameScenarioVictoryDominationRowEntryRowUI.Activate(playerRowHolderTfm);
			rowUIs.Add(gameScenarioVictoryDominationRowEntryRowUI);
		}
	}
}
