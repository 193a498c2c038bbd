/*
 * Lists a unit's lifetime item counts as pooled rows, sorted largest first, with each bar scaled
 * against the largest count. Refresh sums all counts and redraws only when the sum is higher than
 * the total recorded at the last draw. Init resets that total to 0, so the first Refresh with any
 * positive count draws.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EntityUnitLifetimeStatsUI : EntitySubInfoUI
{
	public Transform lifetimeStatRowHolderTfm;
	public GameObject lifetimeStatsEmptyGrp;

	List<EntityProductionStatsLifetimeResourceRowUI> lifetimeResourceRowUIs = new List<EntityProductionStatsLifetimeResourceRowUI>();

	Unit unit;
	int lastLifetimeStatsDrawTotal;

	public void Init(Unit unit)
	{
		this.unit = unit;
		this.lastLifetimeStatsDrawTotal = 0;
		Open();
	}

	public override void Refresh()
	{
		CheckLifetimeProductionRefresh();
	}

	void CheckLifetimeProductionRefresh()
	{
		int total = 0;
		foreach (var pair in unit.lifetimeStatsData.itemStatDict)
		{
			total += pair.Value;
		} 

		// Example: a last drawn total of 10 and a current total of 12 redraw; a total that stays
		// at 10 or drops does not.
		if (total > lastLifetimeStatsDrawTotal)
		{
			DrawLifetimeStats();
		}
	}

	void ClearLifetimeStats()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityProductionStatsLifetimeResourceRowUI>();
		lifetimeResourceRowUIs.Clear();
	}

	void DrawLifetimeStats()
	{
		ClearLifetimeStats();

		var sortedItemStats = new List<ItemStack>();
		int most = 0;
		// Recomputed during the draw, so the next comparison uses the totals actually shown.
		lastLifetimeStatsDrawTotal = 0;

		foreach (var pair in unit.lifetimeStatsData.itemStatDict)
		{
			sortedItemStats.Add(new ItemStack()
			{
				itemTypeId = pair.Key,
				quantity = pair.Value
			});

			if(pair.Value > most)
			{
				most = pair.Value;
			}

			lastLifetimeStatsDrawTotal += pair.Value;
		}

		sortedItemStats.Sort(OrderItemStacks);

		// most stays 0 when there are no entries or every count is 0, and in that case the empty
		// group is shown.
		lifetimeStatsEmptyGrp.SetActive(most == 0);

		foreach (var itemStack in sortedItemStats)
		{
			var resourceRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityProductionStatsLifetimeResourceRowUI>();
			// Each bar fraction is the quantity over the largest count: counts 30 and 60 give 0.5
			// and 1.0.
			resourceRowUI.Init(itemStack, itemStack.quantity / (float)most);
			resourceRowUI.Activate(lifetimeStatRowHolderTfm);
			lifetimeResourceRowUIs.Add(resourceRowUI);
		}
	}

	/// <summary>
	/// Sorts by quantity, largest first. Equal quantities compare as equal, so their order is
	/// not fixed.
	/// </summary>
	int OrderItemStacks(ItemStack x, ItemStack y)
	{
		if(x.quantity == y.quantity)
		{
			return 0;
		}

		if(x.quantity > y.quantity)
		{
			return -1;
		}

		return 1;
	}

	public override void Close()
	{
		// Pooled rows are released on close, so a later Init starts from an empty list.
		base.Close();
		unit = null;
		ClearLifetimeStats();
	}
}
