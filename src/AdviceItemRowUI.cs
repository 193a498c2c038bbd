/*
 * A pooled, expandable row for one advice item. Init subscribes to the item's updates and fills
 * the title and description from Lexicon text, with <amount> replaced. While the toggle is on, one
 * child row is drawn per affected entity. Deactivate unsubscribes and returns the child rows to
 * the pool, so a reused row starts collapsed.
 */
using System.Text;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class AdviceItemRowUI : AssetPoolItem
{
	[Header("Header")]
	public TextMeshProUGUI titleLbl;
	public Toggle mainTgl;

	[Header("Details")]
	public GameObject extraDetailsGrp;
	public TextMeshProUGUI extraDetailsLbl;
	public Transform rowHolder;

	[Header("audio")]
	[SoundGroup]
	public string expandClickSFX;

	PlayerAdviceItem playerAdviceItem;
	StringBuilder strBld = new StringBuilder();

	bool isExpanded = false;
	List<AdviceItemExtraRowUI> extraRows = new List<AdviceItemExtraRowUI>();

	public void Init(PlayerAdviceItem adviceItem, ToggleGroup toggleGrp)
	{
		playerAdviceItem = adviceItem;
		// Removed again in Deactivate, so a pooled row stops reacting to an item it no longer
		// shows.
		playerAdviceItem.onUpdated += PlayerAdviceItem_onUpdated;
		mainTgl.group = toggleGrp;
		Refresh();
		RefreshExtra();
	}

	public override void Deactivate()
	{
		playerAdviceItem.onUpdated -= PlayerAdviceItem_onUpdated;
		playerAdviceItem = null;
		mainTgl.isOn = false;
		isExpanded = false;
		ClearExtraRows();
		base.Deactivate();
	}

	void PlayerAdviceItem_onUpdated(PlayerAdviceItem obj)
	{
		Refresh();
		// Redraws the extra rows only when expanded, and clears them otherwise.
		RefreshExtra();
	}

	public void Refresh()
	{
		string title = Lexicon.GetTitle(playerAdviceItem.adviceType);
		string description = Lexicon.GetDescription(playerAdviceItem.adviceType);

		// With targetCount 5, "<amount>" becomes "5" here, leaving none for the entity count below
		// to replace. Only BUILDING_UNCONNECTED fetches its title again, so there the entity count
		// fills the title.
		if (playerAdviceItem.targetCount > -1)
		{
			title = title.Replace("<amount>", playerAdviceItem.targetCount.ToString());
			description = description.Replace("<amount>", playerAdviceItem.targetCount.ToString());
		}

		if (playerAdviceItem.entities != null)
		{
			var total = playerAdviceItem.entities.Count;

			if (playerAdviceItem.adviceType == AdviceType.BUILDING_UNCONNECTED)
			{
				// Picks singular or plural wording from the entity count; for example, a count of
				// 1 uses the _Single text.
				title = Lexicon.GetTitle(playerAdviceItem.adviceType, total == 1 ? "_Single" : "_Plural");
			}

			title = title.Replace("<amount>", total.ToString());
			description = description.Replace("<amount>", total.ToString());
		}

		titleLbl.text = title.ParseGameText();
		extraDetailsLbl.text = description.ParseGameText();
	}

	void RefreshExtra()
	{
		extraDetailsGrp.SetActive(isExpanded);

		if (isExpanded)
		{
			DrawExtraRows();
		}
		else
		{
			ClearExtraRows();
		}
	}

	void ClearExtraRows()
	{
		var count = extraRows.Count;

		// Walks down from the last index, handing each row back to the pool before the list is
		// emptied.
		while (count-->0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(extraRows[count]);
		}

		extraRows.Clear();
	}

	void DrawExtraRows()
	{
		// Clearing first stops rows piling up when an update redraws a row that is already
		// expanded.
		ClearExtraRows();

		// A null entities list draws no rows, as in Refresh.
		var count = playerAdviceItem.entities != null ? playerAdviceItem.entities.Count : 0;

		for (int i = 0; i < count; i++)
		{
			var extraRow = ResourceSingleton<AssetPoolManager>.Instance.Get<AdviceItemExtraRowUI>();
			extraRow.Init(playerAdviceItem.entities[i]);
			extraRow.Activate(rowHolder);
			extraRows.Add(extraRow);
		}
	}

	public void ClickExpand(bool isOn)
	{
		MasterAudio.PlaySoundAndForget(expandClickSFX);
		isExpanded = isOn;
		RefreshExtra();
	}
}
