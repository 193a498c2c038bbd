/*
 * Shows one player's progress toward the cash-balance goal as a pooled row. Init stores the goal
 * and player, tints the icons with the player's colour and picks the human or AI icon; Refresh
 * then redraws the amount, bar and success mark. Init must run before Activate, because Activate
 * calls Refresh, which reads both stored references.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryCashMoneyBalanceRowEntryRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;
	public Image activePlayerImg, inactivePlayerImg, activeAIImg;
	public TextMeshProUGUI progressLbl;
	public SlicedFilledImage progressBar;
	public float progressImgOpacity;
	public GameObject successGrp;
	public Image successImg;

	ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo;
	Player player;
	
	public void Init(ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo, Player player)
	{
	  this.victoryCashMoneyBalanceInfo = victoryCashMoneyBalanceInfo;
	  this.player = player;
	
	  this.titleLbl.text = ReusableData.FormatString("{0}", player.name);
	  // A Unity colour times a float scales all four channels, so the opacity factor also lowers
	  // alpha.
	  this.progressBar.color = player.colourId.ToColour1() * progressImgOpacity;
	  this.activePlayerImg.color = player.colourId.ToColour1();
	  this.inactivePlayerImg.color = player.colourId.ToColour1();
	  this.activeAIImg.color = player.colourId.ToColour1();
	  this.successImg.color = player.colourId.ToColour1();
	
	  // A player with an ai2 gets the AI icon. The inactive icon is always hidden here.
	  var isAI = player.ai2 != null;
	  this.activePlayerImg.gameObject.SetActive(!isAI);
	  this.inactivePlayerImg.gameObject.SetActive(false);
	  this.activeAIImg.gameObject.SetActive(isAI);
	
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
		// Cleared so a pooled row holds no references once it is returned.
		this.victoryCashMoneyBalanceInfo = null;
		this.player = null;
	}

	public void Refresh()
	{
		float amount = this.player.cashMoneyData.GetAmount();
		// The ratio is capped at 1. With a target of 1000, a balance of 750 gives 0.75, and 1500
		// gives 1, which also turns on the success group.
		var progressPercent = Mathf.Min(amount / this.victoryCashMoneyBalanceInfo.targetAmount, 1f);

		this.progressLbl.text = amount.ToCashMoneyDisplay();
		this.progressBar.fillAmount = progressPercent;
		this.successGrp.SetActive(progressPercent >= 1f);
	}
}
