/*
 * Shows the build-N-buildings goal as a block: a title from the goal's description, then one team
 * row per team or, when there are no teams, one player row per player, all from the asset pool.
 * While enabled it listens for building creation, construction completion, stage completion,
 * destruction and the start of deconstruction. Each of these events only refreshes every row, so
 * counts and bars follow the buildings. Init activates the object before drawing rows, and
 * Deactivate returns rows to the pool before the base deactivation.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameScenarioVictoryConstructBuildingsRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;
	public Transform playerRowHolderTfm;

	List<GameScenarioVictoryConstructBuildingsRowEntryRowUI> rowUIs = new List<GameScenarioVictoryConstructBuildingsRowEntryRowUI>();
	List<GameScenarioVictoryConstructBuildingsRowEntryTeamRowUI> teamRowUIs = new List<GameScenarioVictoryConstructBuildingsRowEntryTeamRowUI>();
	
	ScenarioVictoryConstructBuildingsInfo victoryConstructBuildingsInfo;

	public void Init(ScenarioVictoryConstructBuildingsInfo victoryConstructBuildingsInfo)
	{
		this.victoryConstructBuildingsInfo = victoryConstructBuildingsInfo;
		
		this.titleLbl.text = victoryConstructBuildingsInfo.GetDescription(false, null);

		// Activating here runs OnEnable, which subscribes to the events before the rows exist.
		base.gameObject.SetActive(true);
		
		this.DrawRows();
	}

	public override void Deactivate()
	{
		this.ClearRows();
		this.victoryConstructBuildingsInfo = null;

		base.Deactivate();
	}
	
	private void OnEnable()
	{
		GameEventAggregator.Listen<Building>(this, "meBuildingCreated", this.Player_onBuildingCreated);
		// Stage completion goes to the same handler as full completion, and every handler only
		// calls Refresh. OnDisable stops the same five event names.
		GameEventAggregator.Listen<Building>(this, "meBuildingConstructionComplete", this.Player_onBuildingConstructionCompleted);
		GameEventAggregator.Listen<Building>(this, "meBuildingConstructionStageComplete", this.Player_onBuildingConstructionCompleted);
		GameEventAggregator.Listen<Building>(this, "meBuildingDestroyed", this.Player_onBuildingDestroyed);
		GameEventAggregator.Listen<Building>(this, "meBuildingDeconstructionStarted", this.Player_onBuildingDeconstructionStarted);

		// This refresh only reaches rows already drawn. On activation from Init the lists are
		// still empty, because Deactivate cleared them, and DrawRows follows.
		this.Refresh();
	}
	
	private void OnDisable()
	{
		GameEventAggregator.StopListening(this, "meBuildingCreated");
		GameEventAggregator.StopListening(this, "meBuildingConstructionComplete");
		GameEventAggregator.StopListening(this, "meBuildingConstructionStageComplete");
		GameEventAggregator.StopListening(this, "meBuildingDestroyed");
		GameEventAggregator.StopListening(this, "meBuildingDeconstructionStarted");
	}
	
	/// <summary>
	/// Any building event refreshes every row, whatever the building's owner or type.
	/// </summary>
	private void Player_onBuildingCreated(Building obj)
	{
		this.Refresh();
	}
	
	private void Player_onBuildingConstructionCompleted(Building obj)
	{
		this.Refresh();
	}
	
	private void Player_onBuildingDestroyed(Building obj)
	{
		this.Refresh();
	}
	
	private void Player_onBuildingDeconstructionStarted(Building obj)
	{
		this.Refresh();
	}
	
	private void Refresh()
	{
		// Team rows rebuild their player rows on each refresh, so a building event also recreates
		// those.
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
		
		// Teams take priority. The standalone player rows below get false, so they show
		// "count/target" and their own completion mark.
		if (Game.instance.playerManager.teams.Count > 0)
		{
			foreach (var team in Game.instance.playerManager.teams)
			{
				var teamRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryConstructBuildingsRowEntryTeamRowUI>();
				teamRowUI.Init(this.victoryConstructBuildingsInfo, team);
				teamRowUI.Activate(this.playerRowHolderTfm, true);
				
				this.teamRowUIs.Add(teamRowUI);
			}
		}
		else
		{
			foreach (var player in Game.instance.playerManager.players)
			{
				var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryConstructBuildingsRowEntryRowUI>();
				rowUI.Init(this.victoryConstructBuildingsInfo, player, false);
				rowUI.Activate(this.playerRowHolderTfm, true);
				
				this.rowUIs.Add(rowUI);
			}
		}
	}
}
