/*
 * An advisor panel lists the local player's advice items as pooled toggle rows sorted by advice
 * type, and cycles through tips one at a time. Activate starts listening for advice changes and
 * Close stops. Each change rebuilds all the rows while the panel is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AdvisorPanelUI : CorePanelUI
{
	[Header("Advice")]
	public Transform rowHolder;

	public ToggleGroup adviceToggleGrp;

	[Header("Tips")]
	public TextMeshProUGUI tipBodyLbl;
	public TextMeshProUGUI tipCountCurrentLbl;
	public TextMeshProUGUI tipCountTotalLbl;

	List<AdviceItemRowUI> itemRows = new List<AdviceItemRowUI>();
	List<PlayerAdviceItem> tempList = new List<PlayerAdviceItem>();
	int currentTipIndex = 0;

	public override void Activate(float customRefreshDelay = -1)
	{
		base.Activate(customRefreshDelay);

		GameEventAggregator.Listen(this, "meAdviceChanged", OnAdviceChanged);
		DrawAdviceRows();
		RefreshTip();
		tipCountTotalLbl.text = EnumUtil.GetValueList<TipType>().Count.ToString();
	}

	public override void UnInitGame()
	{
		base.UnInitGame();
	}

	public override void Close()
	{
		GameEventAggregator.StopListening(this, "meAdviceChanged");
		base.Close();
	}

	void OnAdviceChanged()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}

		DrawAdviceRows();
	}

	void ClearAdviceRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<AdviceItemRowUI>();
		itemRows.Clear();
	}

	public void DrawAdviceRows()
	{
		ClearAdviceRows();

		tempList.Clear();

		var advice = Player.me.currentAdviceItems;

		// Copied into tempList so that sorting leaves the player's own collection in its order.
		foreach (var a in advice)
		{
			tempList.Add(a);
		}

		tempList.Sort(delegate (PlayerAdviceItem a1, PlayerAdviceItem a2)
		{
			// Ascending by the enum's integer value; List.Sort is not stable, so items of equal
			// type may come in any order.
			return ((int)a1.adviceType).CompareTo((int)a2.adviceType);
		});

		var total = tempList.Count;

		for (int i = 0; i < total; i++)
		{
			var item = ResourceSingleton<AssetPoolManager>.Instance.Get<AdviceItemRowUI>();
			item.Init(tempList[i], adviceToggleGrp);
			item.Activate(rowHolder);
			itemRows.Add(item);
		}
	}

	void AdvanceTip(int dir)
	{
		currentTipIndex += dir;

		var size = EnumUtil.GetValueList<TipType>().Count;

		// Wraps at both ends: with 10 tip types, stepping back from 0 gives 9, and stepping
		// forward from 9 gives 0.
		if (currentTipIndex < 0)
		{
			currentTipIndex = size - 1;
		}

		if (currentTipIndex >= size)
		{
			currentTipIndex = 0;
		}

		RefreshTip();
	}

	void RefreshTip()
	{
		tipBodyLbl.text = Lexicon.GetTip((TipType)currentTipIndex).ParseGameText();
		// Shown one-based, so index 0 displays as 1.
		tipCountCurrentLbl.text = (currentTipIndex + 1).ToString();
	}

	public void ClickNextTip()
	{
		AdvanceTip(1);
	}

	public void ClickPreviousTip()
	{
		AdvanceTip(-1);
	}

	public void ClickResetVictoryConditions()
	{
		Game.instance.victoryData.ReassignVictoryConditionsFromLatestScenarioGame();
	}
}
