/*
 * Holds pooled rows, each describing one item-category demand. Draw and Close release all rows
 * back to the pool, and Refresh re-reads each row's description. Each row's button selects the
 * demand's sourcing building.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine.UI;

public class ItemCategoryDemandsPanel : CorePanelUI
{
	[Header("Header")]
	public Button closeBtn;
	public Text titleLbl;

	[Header("Content")]
	public Transform rowHolder;

	List<ItemID> orderedItemTypes = new List<ItemID>();

	List<ItemCategoryDemandsPanelRowUI> rows = new List<ItemCategoryDemandsPanelRowUI>();

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ItemCategoryDemandsPanelRowUI>();
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();
	}

	void Refresh()
	{
		int count = rows.Count;
		for (var i = 0; i < count; i++)
		{
			rows[i].Refresh();
		}
	}

	public override void Close()
	{
		// Releasing the rows is the only work this Close does.
		ClearRows();
	}
}

public class ItemCategoryDemandsPanelRowUI : AssetPoolItem
{
	[Header("Header")]
	public Button goBtn;

	public Text mainLbl;

	ItemCategoryDemand itemCategoryDemand;

	public void Init(ItemCategoryDemand itemCategoryDemand)
	{
		this.itemCategoryDemand = itemCategoryDemand;
		Refresh();
		gameObject.SetActive(true);
	}

	public override void Deactivate()
	{
		// Dropped before deactivation, so a row returned to the pool keeps no reference to its old
		// demand.
		this.itemCategoryDemand = null;
		base.Deactivate();
	}

	void OnEnable()
	{
		// Paired with OnDisable, so a pooled row that is enabled again gets one listener, not an
		// extra one each time.
		goBtn.onClick.AddListener(GoToBuilding);
	}

	void OnDisable()
	{
		goBtn.onClick.RemoveListener(GoToBuilding);
	}

	void GoToBuilding()
	{
		GameUI.instance.SelectEntity(itemCategoryDemand.sourcingBuilding, EntityInfo2PanelUI.Section._AUTO);
	}

	public void Refresh()
	{
		// Refresh assumes Init has stored a demand; after Deactivate the reference is null.
		mainLbl.text = itemCategoryDemand.GetDescription();
	}
}
