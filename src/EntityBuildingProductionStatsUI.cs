/*
 * Shows a building's production panel. It plots per-item production-rate histories for a chosen
 * period (day, week or month) on a chart, shows a productivity fill and percentage, and lists
 * lifetime item totals as pooled rows sorted by quantity. Init must run first, because it stores
 * the building and forces the first draw. Each Refresh then redraws the graph and productivity,
 * but rebuilds the lifetime list only when the summed lifetime total has grown since the last
 * draw. The toggle handlers change the period through ChangeStatsMode, which relabels the axis
 * start and refreshes, and Close drops the building and returns the rows to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ChartAndGraph;
using I2.Loc;

public class EntityBuildingProductionStatsUI : EntitySubInfoUI
{
#pragma warning disable 0649


	[Header("View Mode")]



	public Toggle lastDayTgl;
	public Toggle lastWeekTgl;
	public Toggle lastMonthTgl;


	[Header("GraphAnimation")]


	public GraphChartBase graph;
    public TextMeshProUGUI vertAxisTopLbl;
    public TextMeshProUGUI vertAxisMiddleLbl;
    public TextMeshProUGUI vertAxisBottomLbl;
    public TextMeshProUGUI horAxisLeftLbl;


    [Header("Productivity")]


    public Image productivityFillImg1;
    public Image productivityFillImg2;
    public TextMeshProUGUI productivityLbl;
    public TextMeshProUGUI averageProductionRateLbl;


    [Header("Lifetime Production")]
	public GameObject lifetimeStatsEmptyGrp;
	public Transform lifetimeStatRowHolderTfm;


#pragma warning restore 0649


	List<EntityProductionStatsLifetimeResourceRowUI> lifetimeResourceRowUIs = new List<EntityProductionStatsLifetimeResourceRowUI>();
	ItemStatsMode statsMode = ItemStatsMode.LAST_DAY;
	Building building;
	/// <summary>
	/// Sum of all lifetime item quantities at the last lifetime draw, compared against the current
	/// sum to decide whether to rebuild the rows.
	/// </summary>
	int lastLifetimeStatsDrawTotal = 0;

	public void Init(Building building)
    {
		this.building = building;

		//Set initial tgl states
		lastDayTgl.isOn = statsMode == ItemStatsMode.LAST_DAY;
		lastWeekTgl.isOn = statsMode == ItemStatsMode.LAST_WEEK;
		lastMonthTgl.isOn = statsMode == ItemStatsMode.LAST_MONTH;


		//Force usage of toggle states to initialise display
		ChangeStatsMode(statsMode, true);


		// Reset after the forced draw, so the next Refresh rebuilds the lifetime list whenever any
		// lifetime total is above zero.
		lastLifetimeStatsDrawTotal = 0;

		Open();
	}

    void ChangeStatsMode(ItemStatsMode statsMode, bool isForce = false)
	{
		// isForce lets Init redraw even when the requested mode equals the current one.
		if (this.statsMode == statsMode && !isForce) return;

		this.statsMode = statsMode;

		switch (statsMode)
		{
			case ItemStatsMode.LAST_DAY:
				horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Day");
				break;

			case ItemStatsMode.LAST_WEEK:
				horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Week");
				break;

			case ItemStatsMode.LAST_MONTH:
				horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Month");
				break;
		}

		//Draw product production graph.
		Refresh();
	}

	void RefreshGraph()
    {
		var graphData = (ScrollableChartData)graph.DataSource;
		// All clears and point additions happen between StartBatch and EndBatch, so the chart
		// applies them together.
		graphData.StartBatch();

		for (int i = 1; i <= 2; i++)
			graph.DataSource.ClearCategory("Data" + i);

		// itemCount is the 1-based suffix of the chart category, and each history entry fills the
		// next category. maxProduction is shared across entries, so each category's MaxY is the
		// running maximum so far.
		int itemCount = 1;
		float maxProduction = 1.0f;

		if (statsMode == ItemStatsMode.LAST_DAY)
		{
			foreach (var kp in building.productionData.optimalItemProductionRateDayHistories)
			{
				int dataIndex = 0;
				// Pads the front with zeros so every series spans the full record count with the
				// newest values on the right. For example, with 24 records per day and 10 stored
				// values, indices 0–13 get zero and the data fills 14–23.
				int noRecordDataCount = Game.instance.codex.playerInfo.buildingProductionRecordsPerDay - kp.Value.Count;
				for (; dataIndex < noRecordDataCount; dataIndex++) graph.DataSource.AddPointToCategory("Data" + itemCount, dataIndex, 0);
				foreach (var data in kp.Value)
				{
					graph.DataSource.AddPointToCategory("Data" + itemCount, dataIndex, data);
					if (data > maxProduction) maxProduction = data;
					dataIndex++;
				}

				graph.DataSource.GetCategory("Data" + itemCount).MaxY = maxProduction;
				graph.DataSource.GetCategory("Data" + itemCount).MinY = 0.0;

				itemCount++;
			}

			//Manually apply max production from history if there's no production found.
			if (Mathf.Approximately(maxProduction, 0.0f))
			{
				for (int i = 1; i < itemCount; i++)
				{
					var category = graph.DataSource.GetCategory("Data" + i);
					if (category != null) category.MaxY = maxProduction = building.productionData.lastPositiveProductivityRate;
				}				
            }
        }
		else if (statsMode == ItemStatsMode.LAST_WEEK)
		{
			foreach (var kp in building.productionData.optimalItemProductionRateWeekHistories)
			{
				int dataIndex = 0;
				// Week view always spans 7 points; 3 stored values give zeros at 0–3 and data at
				// 4–6.
				int noRecordDataCount = 7 - kp.Value.Count;
				for (; dataIndex < noRecordDataCount; dataIndex++) graph.DataSource.AddPointToCategory("Data" + itemCount, dataIndex, 0);
				foreach (var data in kp.Value)
				{
					graph.DataSource.AddPointToCategory("Data" + itemCount, dataIndex, data);
					if (data > maxProduction) maxProduction = data;
					dataIndex++;
				}

				graph.DataSource.GetCategory("Data" + itemCount).MaxY = maxProduction;
				graph.DataSource.GetCategory("Data" + itemCount).MinY = 0.0;

				itemCount++;
			}
		}
		else if (statsMode == ItemStatsMode.LAST_MONTH)
		{
			foreach (var kp in building.productionData.optimalItemProductionRateMonthHistories)
			{
				int dataIndex = 0;
				// Month view always spans 28 points, padded the same way.
				int noRecordDataCount = 28 - kp.Value.Count;
				for (; dataIndex < noRecordDataCount; dataIndex++) graph.DataSource.AddPointToCategory("Data" + itemCount, dataIndex, 0);
				foreach (var data in kp.Value)
				{
					graph.DataSource.AddPointToCategory("Data" + itemCount, dataIndex, data);
					if (data > maxProduction) maxProduction = data;
					dataIndex++;
				}

				graph.DataSource.GetCategory("Data" + itemCount).MaxY = maxProduction;
				graph.DataSource.GetCategory("Data" + itemCount).MinY = 0.0;

				itemCount++;
			}
		}

		// Top and middle labels show the shared maximum and half of it to one decimal; for
		// example, 6 gives "6.0" and "3.0".
		vertAxisTopLbl.text = maxProduction.ToString("0.0");
		vertAxisMiddleLbl.text = (maxProduction / 2).ToString("0.0");

		graphData.EndBatch();
	}

	void CheckLifetimeProductionRefresh()
	{
		var total = 0;
		foreach(var it in building.buildingLifetimeStatsData.itemStats)
        {
			total += it.Value;
        }

		//If we have more items than the last time we drew our stats, draw
		if (total > lastLifetimeStatsDrawTotal)
			DrawLifetimeStats();
	}

	void ClearLifetimeStats()
    {
		//Clear existing
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityProductionStatsLifetimeResourceRowUI>();
		lifetimeResourceRowUIs.Clear();
	}

	void DrawLifetimeStats()
    {
		ClearLifetimeStats();

        //Create items
        List<ItemStack> items = new List<ItemStack>();
		var maxCount = 0;
		// The total is rebuilt here while the rows are created, so it matches what is on screen.
		lastLifetimeStatsDrawTotal = 0;
		foreach (var it in building.buildingLifetimeStatsData.itemStats)
		{
			items.Add(new ItemStack { itemTypeId = it.Key, quantity = it.Value });
			if (it.Value > maxCount) maxCount = it.Value;

			lastLifetimeStatsDrawTotal += it.Value;
		}

		items.Sort(OrderItemStacks);

		// The empty group is shown only when no item has a positive count.
		lifetimeStatsEmptyGrp.SetActive(maxCount == 0);

		Debug.LogFormat("lifetimeStats: {0}", items.PrintList());

		foreach (var item in items)
		{
			var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityProductionStatsLifetimeResourceRowUI>();
			// Each row's bar is its quantity relative to the largest; 50 against a maximum of 200
			// gives 0.25.
			rowUI.Init(item, item.quantity / (float)maxCount);
			rowUI.Activate(lifetimeStatRowHolderTfm);

			lifetimeResourceRowUIs.Add(rowUI);
		}
	}

	int OrderItemStacks(ItemStack x, ItemStack y)
    {
		// Arguments are reversed so the sort runs from largest to smallest quantity.
		return y.quantity.CompareTo(x.quantity);
	}

    public override void Close()
    {
        base.Close();

		building = null;
		// Returns the pooled rows so a later Init starts with an empty list.
		ClearLifetimeStats();
	}

    public override void Refresh()
	{
		//Refresh resource production stats
		RefreshGraph();

		//Calculate efficiency
		var efficiency = building.productionData.GetProductivityFactor(statsMode);

		// Both fill images show the same factor, and the label shows it as a whole percent; 0.834
		// displays "83".
		productivityFillImg1.fillAmount = productivityFillImg2.fillAmount = efficiency;
		productivityLbl.text = Mathf.RoundToInt(efficiency*100.0f).ToString();

		//Refresh lifetime production
		CheckLifetimeProductionRefresh();
	}

	/// <summary>
	/// Each handler ignores the off event, so only the toggle being switched on changes the mode.
	/// </summary>
	public void ClickViewModeLastMonth(bool isOn)
	{
		if (isOn) ChangeStatsMode(ItemStatsMode.LAST_MONTH);
	}

	public void ClickViewModeLastWeek(bool isOn)
    {
		if (isOn) ChangeStatsMode(ItemStatsMode.LAST_WEEK);
	}

	public void ClickViewModeLastDay(bool isOn)
    {
		if (isOn) ChangeStatsMode(ItemStatsMode.LAST_DAY);
	}
}
