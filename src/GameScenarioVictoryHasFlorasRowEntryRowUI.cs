using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row for one player's count of the required flora. Team mode shows only the count; alone it shows
/// "count/amount" and the completion marker.
/// </summary>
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
		// A player with ai2 set shows the AI icon; the inactive icon is always hidden.
		bool flag = player.ai2 != null;
		activePlayerImg.gameObject.SetActive(!flag);
		inactivePlayerImg.gameObject.SetActive(false);
		activeAIImg.gameObject.SetActive(flag);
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
		// A flora type the player has none of counts as 0.
		int num = player.floraAvailableCountDict.GetValueOrDefault(_victoryBuildLargeSnowbotsInfo.floraTypeId);
		bool flag = num >= _victoryBuildLargeSnowbotsInfo.amount;
		if (isTeamMode)
		{
			completeGrp.SetActive(value: false);
			progressLbl.text = num.ToString();
		}
		else
		{
			completeGrp.SetActive(flag);
			progressLbl.text = ReusableData.FormatString($"{{0}}/{{1}}", num, _victoryBuildLargeSnowbotsInfo.amount);
		}
		// Capped at 1, e.g. 12 owned against a target of 8 gives a full bar.
		float num2 = Mathf.Min(num / (float)_victoryBuildLargeSnowbotsInfo.amount, 1f);
		progressBarImg.fillAmount = num2;
	}
}
