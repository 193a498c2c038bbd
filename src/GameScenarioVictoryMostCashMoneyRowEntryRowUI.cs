/*
 * Shows one player's cash as a bar measured against the current leader, tinted with the player's
 * colour and marked as human or AI. Refresh finds the leading amount, by summed team totals when
 * the player manager is in team mode or by single players otherwise. It then divides the player's
 * own cash by that amount. The same row is used on its own and nested under team rows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryMostCashMoneyRowEntryRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;

	public Image activePlayerImg;

	public Image inactivePlayerImg;

	public Image activeAIImg;

	public TextMeshProUGUI progressLbl;

	public SlicedFilledImage progressBar;

	public float progressImgOpacity;

	private ScenarioVictoryMostCashMoneyInfo victoryMostCashMoneyInfo;

	private Player player;

	public void Init(ScenarioVictoryMostCashMoneyInfo victoryMostCashMoneyInfo, Player player)
	{
		this.victoryMostCashMoneyInfo = victoryMostCashMoneyInfo;
		this.player = player;
		titleLbl.text = ReusableData.FormatString($"{{0}}", player.name);
		progressBar.color = player.colourId.ToColour1() * progressImgOpacity;
		activePlayerImg.color = player.colourId.ToColour1();
		inactivePlayerImg.color = player.colourId.ToColour1();
		activeAIImg.color = player.colourId.ToColour1();
		bool isAI = player.ai2 != null;
		activePlayerImg.gameObject.SetActive(!isAI);
		inactivePlayerImg.gameObject.SetActive(false);
		activeAIImg.gameObject.SetActive(isAI);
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
		victoryMostCashMoneyInfo = null;
		player = null;
	}

	public void Refresh()
	{
		// The leader amount starts at 0, so if nobody has a positive amount the fill falls to 0
		// instead of dividing by zero.
		float leaderAmount = 0f;
		if (Game.instance.playerManager.isTeamMode)
		{
			foreach (Team team in Game.instance.playerManager.teams)
			{
				float teamTotal = 0f;
				// This local shadows the field only inside the loop; the own amount below reads
				// the field.
				foreach (Player player in team.players)
				{
					teamTotal += player.cashMoneyData.GetAmount();
				}
				if (teamTotal > leaderAmount)
				{
					leaderAmount = teamTotal;
				}
			}
		}
		else
		{
			foreach (Player otherPlayer in Game.instance.playerManager.players)
			{
				float amount = otherPlayer.cashMoneyData.GetAmount();
				if (amount > leaderAmount)
				{
					leaderAmount = amount;
				}
			}
		}
		float ownAmount = player.cashMoneyData.GetAmount();
		// Example: team totals of 100 and 60 with this player holding 30 give a fill of 0.3; in
		// solo mode, 30 against a leader holding 120 gives 0.25.
		float fill = ((leaderAmount > 0f) ? Mathf.Min(ownAmount / leaderAmount, 1f) : 0f);
		progressLbl.text = ownAmount.ToCashMoneyDisplay();
		progressBar.fillAmount = fill;
	}
}
