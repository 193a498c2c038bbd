using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row for one player's cash, with the bar measured against the richest player or, in team mode,
/// the richest team.
/// </summary>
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
		bool flag = player.ai2 != null;
		activePlayerImg.gameObject.SetActive(!flag);
		inactivePlayerImg.gameObject.SetActive(false);
		activeAIImg.gameObject.SetActive(flag);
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
		float num = 0f;
		// In team mode the reference is the largest team total, so a member's bar shows their
		// share of the leading team's cash.
		if (Game.instance.playerManager.isTeamMode)
		{
			foreach (Team team in Game.instance.playerManager.teams)
			{
				float num2 = 0f;
				foreach (Player player in team.players)
				{
					num2 += player.cashMoneyData.GetAmount();
				}
				if (num2 > num)
				{
					num = num2;
				}
			}
		}
		else
		{
			foreach (Player player2 in Game.instance.playerManager.players)
			{
				float amount = player2.cashMoneyData.GetAmount();
				if (amount > num)
				{
					num = amount;
				}
			}
		}
		float amount2 = player.cashMoneyData.GetAmount();
		// With no positive leader the bar stays empty instead of dividing by zero; e.g. 300
		// against a leader of 600 fills half.
		float num3 = ((num > 0f) ? Mathf.Min(amount2 / num, 1f) : 0f);
		progressLbl.text = amount2.ToCashMoneyDisplay();
		progressBar.fillAmount = num3;
	}
}
