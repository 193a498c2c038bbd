/*
 * Shows a team's combined count toward the build-N-buildings goal, with one pooled player row per
 * member in team mode. Refresh returns the previous player rows to the pool. For each player it
 * then counts finished buildings of the goal's type and age, adds that to the team total and
 * creates that player's row. Init sets the header colours and must come before Activate, since
 * both refresh from the stored team and goal.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryConstructBuildingsRowEntryTeamRowUI : AssetPoolItem
{
	public Image backgroundImg;
	public Image teamIconImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI progressLbl;
	public GameObject progressGrp;
	public SlicedFilledImage progressBar;
	float maxWidth;
	public GameObject completeGrp;
	public Transform playerHolderTfm;

	List<GameScenarioVictoryConstructBuildingsRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryConstructBuildingsRowEntryRowUI>();

	ScenarioVictoryConstructBuildingsInfo victoryConstructBuildingsInfo;
	Team team;

	public void Init(ScenarioVictoryConstructBuildingsInfo victoryConstructBuildingsInfo, Team team)
	{
		this.victoryConstructBuildingsInfo = victoryConstructBuildingsInfo;
		this.team = team;
	
		this.titleLbl.text = team.name;
		var color = team.colourId.ToColour1();

		this.teamIconImg.color = color;
		this.backgroundImg.color = color * 0.4f;
		this.progressBar.color = color;
		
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
		this.victoryConstructBuildingsInfo = null;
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
		// Rows are rebuilt on every refresh, so membership changes show up too.
		this.ClearPlayerRows();
		
		var totalCount = 0f;
		
		foreach(var player in this.team.players)
		{
			var playerAmount = 0;
			if (player.buildingsDict.TryGetValue(this.victoryConstructBuildingsInfo.buildingTypeId, out var buildings))
			{
				foreach (var building in buildings)
				{
					// Buildings still under construction fall into this empty branch and are not
					// counted; only the player rows show their progress.
					if (building.IsUnderConstruction())
					{
					}
					else if (!building.IsUnderDeconstruction() && !building.isDestroyed)
					{
						// _NONE means LEVEL_1 here, the same rule as in the player row.
						var ageToCheck = this.victoryConstructBuildingsInfo.buildingAge;
						if (ageToCheck == Age._NONE)
						{
							ageToCheck = Age.LEVEL_1;
						}
					
						if (building.age == ageToCheck)
						{
							playerAmount++;
						}
					}
				}
			}
			totalCount += playerAmount;
			
			var playerRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryConstructBuildingsRowEntryRowUI>();
			// true puts the player row in team mode, so it shows only its raw count and no
			// completion mark.
			playerRowUI.Init(this.victoryConstructBuildingsInfo, player, true);
			playerRowUI.Activate(this.playerHolderTfm, true);

			this.playerEntryRowUIs.Add(playerRowUI);
		}
		
		// A target of 5 with members owning 2 and 3 finished buildings gives 5, so the team is
		// complete and the fill is 1. The label shows the float total, here "5".
		var progressPercent = totalCount / this.victoryConstructBuildingsInfo.amount;
		var complete = totalCount >= this.victoryConstructBuildingsInfo.amount;
		
		this.completeGrp.SetActive(complete);
		this.progressLbl.text = totalCount.ToString();
		this.progressBar.fillAmount = progressPercent;
	}
}
