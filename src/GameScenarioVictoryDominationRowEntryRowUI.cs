/*
 * Shows one status row for the domination goal, set up either for a player or for a team.
 * RefreshState greys the title once the player or team is defeated and hides the ship marker if
 * the player conceded. It tints the ship with the vanquishing player's colour, or with the row's
 * own colour when there is none.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryDominationRowEntryRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;
	public Image activePlayerImg, inactivePlayerImg, activeAIImg;
	public GameObject statusShipGrp;
	public Image statusShipImg;

	ScenarioVictoryDominationInfo victoryDominationInfo;
	Player player;
	Team team;
	
	public void Init(ScenarioVictoryDominationInfo victoryDominationInfo, Player player)
	{
		this.victoryDominationInfo = victoryDominationInfo;
		this.player = player;
		
		var color = player.colourId.ToColour1();
		this.activePlayerImg.color = color;
		this.inactivePlayerImg.color = color;
		this.activeAIImg.color = color;
		this.statusShipImg.color = color;

		// A player with an ai2 gets the AI icon, and the inactive icon is always hidden.
		var isAI = player.ai2 != null;
		this.activePlayerImg.gameObject.SetActive(!isAI);
		this.inactivePlayerImg.gameObject.SetActive(false);
		this.activeAIImg.gameObject.SetActive(isAI);

		this.titleLbl.text = player.name;
	
		this.RefreshState();
	}
	
	/// <summary>
	/// The team form sets no ship colour and does not change which icon is shown.
	/// </summary>
	public void Init(ScenarioVictoryDominationInfo victoryDominationInfo, Team team)
	{
	  this.victoryDominationInfo = victoryDominationInfo;
	  this.team = team;
	
	  this.titleLbl.text = team.name;

	  this.activePlayerImg.color = team.colourId.ToColour1();
	  this.inactivePlayerImg.color = team.colourId.ToColour1();
	  this.activeAIImg.color = team.colourId.ToColour1();
	  this.RefreshState();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		this.victoryDominationInfo = null;
		// Both player and team are cleared because RefreshState picks its branch by whether team
		// is null. The player Init never resets team, so a pooled row reused for a player depends
		// on this.
		this.player = null;
		this.team = null;
	}

	public void RefreshState()
	{
		// The team branch checks the team's defeat state for the title but the player's concession
		// and vanquisher for the ship.
		if (this.team != null)
		{
			this.titleLbl.color = team.gameplayState == Team.GameplayState.Defeated ? Color.gray : Color.white;
			this.statusShipGrp.SetActive(!player.didConcede);

			this.statusShipImg.color = player.vanquisherPlayer != null ? player.vanquisherPlayer.colourId.ToColour1() : team.colourId.ToColour1();
		}
		else
		{
			this.titleLbl.color = player.gameplayState == Player.GameplayState.Defeated ? Color.gray : Color.white;
			this.statusShipGrp.SetActive(!player.didConcede);

			this.statusShipImg.color = player.vanquisherPlayer != null ? player.vanquisherPlayer.colourId.ToColour1() : player.colourId.ToColour1();
		}
	}
}
