/*
 * Displays one player's count of a flora type against the amount a victory condition requires, in
 * the player's colour and marked as human or AI. Init stores the condition and player, tints the
 * images and calls Refresh; Activate calls Refresh again. The team flag changes only what is
 * shown: solo rows show count over target and a completion mark, team rows show the bare count.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryHasFlorasRowEntryRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;

	public Image backgroundBarImg;

	public Image activePlayerImg;

	public Image inactivePlayerImg;

	public Image activeAIImg;

	public TextMeshProUGUI progressLbl;

	public SlicedFilledImage progressBarImg;

	public float progressImgOpacity;

	public GameObject completeGrp;

	public Image successImg;

	private ScenarioVictoryBuildLargeSnowbotsInfo _victoryBuildLargeSnowbotsInfo;

	private Player player;

	private bool isTeamMode;

	public void Init(ScenarioVictoryBuildLargeSnowbotsInfo victoryBuildLargeSnowbotsInfo, Player player, bool isTeamMode)
	{
		_victoryBuildLargeSnowbotsInfo = victoryBuildLargeSnowbotsInfo;
		this.player = player;
		this.isTeamMode = isTeamMode;
		titleLbl.text = player.name;
		Color color = player.colourId.ToColour1();
		progressBarImg.color = color * progressImgOpacity;
		activePlayerImg.color = color;
		inactivePlayerImg.color = color;
		activeAIImg.color = color;
		successImg.color = color;
		bool isAI = player.ai2 != null;
		activePlayerImg.gameObject.SetActive(!isAI);
		inactivePlayerImg.gameObject.SetActive(false);
		activeAIImg.gameObject.SetActive(isAI);
		base.gameObject.SetActive(value: true);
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
		_victoryBuildLargeSnowbotsInfo = null;
		player = null;
	}

	public void Refresh()
	{
		// A flora type missing from the dictionary counts as 0.
		int floraCount = player.floraAvailableCountDict.GetValueOrDefault(_victoryBuildLargeSnowbotsInfo.floraTypeId);
		bool isComplete = floraCount >= _victoryBuildLargeSnowbotsInfo.amount;
		if (isTeamMode)
		{
			// Team member rows never show completion; the team row reports it for the summed
			// count.
			completeGrp.SetActive(value: false);
			progressLbl.text = floraCount.ToString();
		}
		else
		{
			completeGrp.SetActive(isComplete);
			progressLbl.text = ReusableData.FormatString($"{{0}}/{{1}}", floraCount, _victoryBuildLargeSnowbotsInfo.amount);
		}
		// Example: 3 of a required 5 gives the label 3/5 and a fill of 0.6; 8 of 5 clamps the fill
		// to 1.
		float fill = Mathf.Min(floraCount / (float)_victoryBuildLargeSnowbotsInfo.amount, 1f);
		progressBarImg.fillAmount = fill;
	}
}
