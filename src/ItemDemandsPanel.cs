/*
 * Lists the player's item demands as pooled rows, one per entry in the order GetItemDemands
 * returns them. Activate forces a refresh delay of 1, and Draw and Close release the previous rows
 * to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine.UI;

public class ItemDemandsPanel : CorePanelUI
{
	[Header("Header")]
	public Button closeBtn;
	public Text titleLbl;

	[Header("Content")]
	public Transform rowHolder;

	public override void Activate(float customRefreshDelay = -1)
	{
		base.Activate(1);
	}

	List<ItemID> orderedItemTypes = new List<ItemID>();

	List<ItemDemandsPanelRowUI> rows = new List<ItemDemandsPanelRowUI>();

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ItemDemandsPanelRowUI>();
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();

		// Each entry is handed directly to a row's Init; no filtering or sorting happens here.
		var all = Player.me.GetItemDemands();

		int count = all.Count;
		for (var i = 0; i < count; i++)
		{
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemDemandsPanelRowUI>();
			row.Init(all[i]);
			row.Activate(rowHolder);
			rows.Add(row);
		}
	}

	public override void Close()
	{
		ClearRows();
	}
}
