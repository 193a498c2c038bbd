/*
 * Lists the local player's item quantities, skipping zero entries, sorted largest first. Each
 * row's bar is scaled against the largest quantity. Rows here are instantiated and destroyed
 * rather than pooled, and every Draw and UnInitGame destroys the previous rows.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using System;
using System.Linq;
using UnityEngine.UI;

public class GlobalInventoryPanel : CorePanelUI
{
	[Header("Prefabs")]
	public GlobalInventoryPanelRowUI itemTypeRowUIPfb;

	[Header("Header")]
	public Button helpBtn;
	public Button closeBtn;
	public Text titleLbl;

	[Header("Content")]
	public GameObject noItemsGrp;
	public Transform rowHolder;

	Coroutine refreshCo;

	public override void UnInitGame()
	{
		ClearRows();
		base.UnInitGame();
	}

	void OnEnable()
	{
		helpBtn.onClick.AddListener(DoHelp);
	}

	void OnDisable()
	{
		helpBtn.onClick.RemoveListener(DoHelp);
	}

	void DoHelp()
	{
		var title = "";
		var description = "";
		Lexicon.GetHelp(Lexicon.HelpType.GLOBAL_INVENTORY, out title, out description);
	}

	public override void Activate(float customRefreshDelay = -1)
	{
		// The refresh delay passed in by the caller is ignored, and 1 is always used.
		base.Activate(1);
	}



	List<ItemID> orderedItemTypes = new List<ItemID>();

	List<GlobalInventoryPanelRowUI> rows = new List<GlobalInventoryPanelRowUI>();

	void ClearRows()
	{
		for (int i = rows.Count - 1; i >= 0; i--)
		{
			Destroy(rows[i].gameObject);
		}
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();

		var all = Player.me.itemQuantityDict.ToList();


		// remove empty entries
		for (int i = all.Count - 1; i >= 0; i--)
		{
			// Zero entries are removed before the emptiness check, so a player whose items are all
			// at 0 sees the no-items group.
			if (all[i].Value == 0)
				all.RemoveAt(i);
		}

		noItemsGrp.SetActive(all.Count == 0);

		if (all.Count == 0)
			return;

		// order
		all.Sort(delegate (KeyValuePair<ItemID, int> pair1, KeyValuePair<ItemID, int> pair2)
		{
			// pair2 is compared to pair1, which sorts quantities in descending order.
			return pair2.Value.CompareTo(pair1.Value);
		});

		// show
		int count = all.Count;

		// After the sort, the first entry holds the largest quantity, which becomes the
		// denominator for every bar.
		var most = all[0].Value;
		for (var i = 0; i < count; i++)
		{
			var row = this.CustomInstantiate(itemTypeRowUIPfb, false);
			var pair = all[i];
			row.Init();
			row.CustomRefresh(pair.Key, pair.Value, most);
			row.transform.SetParent(rowHolder);
			rows.Add(row);
		}
	}

	void Refresh()
	{
	}
}

/// <summary>
/// A row showing one item's name and quantity, with a bar whose width is a fraction of barWidth.
/// </summary>
public class GlobalInventoryPanelRowUI : AssetPoolItem
{
	float barWidth = 290;

	public RawImage widthBar;
	public Text titleLbl;
	public Text quantityLbl;

	ItemID itemTypeId;
	int quantity;

	// Use this for initialization
	public void Init()
	{
		gameObject.SetActive(true);
	}

	public void Refresh()
	{
		titleLbl.text = itemTypeId.ToName();
		quantityLbl.text = quantity.ToString();
	}

	public void CustomRefresh(ItemID itemTypeId, int quantity, int most)
	{
		this.itemTypeId = itemTypeId;
		this.quantity = quantity;
		var s = widthBar.rectTransform.sizeDelta;
		// Example: quantity 100 against a largest quantity of 400 gives 290 × 0.25 = 72.5.
		s.x = barWidth * (quantity / (float)most);
		widthBar.rectTransform.sizeDelta = s;

		Refresh();
	}
}
