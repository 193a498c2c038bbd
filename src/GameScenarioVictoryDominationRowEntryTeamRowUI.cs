/*
 * Shows a team header for the domination goal, with one pooled player row per team member beneath
 * it. Init sets the name, shows the defeated group when the team is defeated and tints the icon
 * and background. Refresh returns the old player rows to the pool and builds new ones.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryDominationRowEntryTeamRowUI : AssetPoolItem
{
	public Image backgroundImg;
	public Image teamIconImg;
	public TextMeshProUGUI titleLbl;
	public GameObject defeatedGrp;
	public Transform playerHolderTfm;

	List<GameScenarioVictoryDominationRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryDominationRowEntryRowUI>();
	
	ScenarioVictoryDominationInfo victoryDominationInfo;
	Team team;

	public void Init(ScenarioVictoryDominationInfo victoryDominationInfo, Team team)
	{
		this.victoryDominationInfo = victoryDominationInfo;
		this.team = team;
	
		this.titleLbl.text = team.name;
		
		var defeated = team.gameplayState == Team.GameplayState.Defeated;
		defeatedGrp.gameObject.SetActive(defeated);
		
		var color = team.colourId.ToColour1();
		teamIconImg.color = color;
		// A defeated team gets a background at 40% of its colour, alpha included; other teams get
		// the full colour.
		backgroundImg.color = color * (defeated ? 0.4f : 1f);
		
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
		this.victoryDominationInfo = null;
		this.team = null;
		
		// Player rows go back to the pool on deactivation as well, so none stay attached to a
		// returned team row.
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
		// Rows are recreated on every refresh, so each one shows its player's current defeat and
		// concession state.
		this.ClearPlayerRows();
		
		foreach(var player in this.team.players)
		{
			var playerRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryDominationRowEntryRowUI>();
			playerRowUI.Init(this.victoryDominationInfo, player);
			playerRowUI.Activate(this.playerHolderTfm, true);

			this.playerEntryRowUIs.Add(playerRowUI);
		}
	}
}
