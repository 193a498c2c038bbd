/*
 * Shows the productivity of a building's active research project as a graph and a percentage
 * gauge, over the last day, the last week or the whole project. Init stores the building,
 * refreshes, sets the toggles to the current mode and opens. The toggle handlers act only on the
 * toggle being switched on. ChangeStatsMode refreshes only when the mode actually changes. The
 * mode field is not reset in Close, so a reopened panel keeps the last chosen mode.
 */
using System.Runtime.CompilerServices;
using ChartAndGraph;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingTechResearchStatsUI : EntitySubInfoUI
{
	public void Init(Building building)
	{
		this.building = building;
		this.Refresh();
		// Toggles are synced after Refresh. If setting isOn invokes a click handler, it passes the
		// current mode, so ChangeStatsMode returns without refreshing again.
		this.lastDayTgl.isOn = (this.statsMode == ItemStatsMode.LAST_DAY);
		this.lastWeekTgl.isOn = (this.statsMode == ItemStatsMode.LAST_WEEK);
		this.currentProjectTgl.isOn = (this.statsMode == ItemStatsMode.RESEARCH_PROJECT);
		this.Open();
	}

	private void ChangeStatsMode(ItemStatsMode statsMode)
	{
		if (this.statsMode == statsMode)
		{
			return;
		}
		this.statsMode = statsMode;
		this.Refresh();
	}

	private void RefreshGraph(BuildingTechResearchProject activeProject)
	{
		this.graph.DataSource.StartBatch();
		// The vertical range is fixed from 0 to 1, so factors are plotted as fractions of full
		// productivity.
		this.graph.DataSource.AutomaticVerticallView = false;
		this.graph.DataSource.VerticalViewOrigin = 0.0;
		this.graph.DataSource.VerticalViewSize = 1.0;
		this.graph.DataSource.ClearCategory("Data1");
		if (this.statsMode == ItemStatsMode.LAST_DAY)
		{
			int index = 0;
			// The series is padded on the left with zeros up to the per-day record count. For
			// example, with 24 records per day and 10 histories, indices 0 to 13 are zero and 14
			// to 23 hold the data. When the history is longer, the padding count is negative and
			// nothing is padded.
			int missingCount = Game.instance.codex.playerInfo.buildingProductionRecordsPerDay - activeProject.productivityFactorDayHistories.Count;
			for (index = 0; index < missingCount; index++)
			{
				this.graph.DataSource.AddPointToCategory("Data1", index, 0.0, -1.0);
			}
			foreach (float factor in activeProject.productivityFactorDayHistories)
			{
				this.graph.DataSource.AddPointToCategory("Data1", index, (double)factor, -1.0);
				index++;
			}
		}
		else if (this.statsMode == ItemStatsMode.LAST_WEEK)
		{
			int index = 0;
			// The week view pads to a fixed 28 slots in the same way.
			int missingCount = 28 - activeProject.productivityFactorWeekHistories.Count;
			for (index = 0; index < missingCount; index++)
			{
				this.graph.DataSource.AddPointToCategory("Data1", index, 0.0, -1.0);
			}
			foreach (float factor in activeProject.productivityFactorWeekHistories)
			{
				this.graph.DataSource.AddPointToCategory("Data1", index, (double)factor, -1.0);
				index++;
			}
		}
		else if (this.statsMode == ItemStatsMode.RESEARCH_PROJECT)
		{
			int index = 0;
			// The whole-project view plots the full history with no padding, so its length grows
			// with the project.
			foreach (float factor in activeProject.productivityFactorAllTimeHistories)
			{
				this.graph.DataSource.AddPointToCategory("Data1", index, (double)factor, -1.0);
				index++;
			}
		}
		this.graph.DataSource.EndBatch();
	}

	public override void Close()
	{
		base.Close();
		this.building = null;
	}

	public override void Refresh()
	{
		BuildingTechResearchProject activeResearchProject = this.building.techResearchData.GetActiveResearchProject();
		if (activeResearchProject != null)
		{
			this.activeGrp.SetActive(true);
			this.inactiveGrp.SetActive(false);
			this.RefreshGraph(activeResearchProject);
			// This stays at 1 only if the mode matches none of the three cases.
			float productivity = 1f;
			if (this.statsMode == ItemStatsMode.LAST_DAY)
			{
				productivity = activeResearchProject.lastDayProductivityFactor;
			}
			else if (this.statsMode == ItemStatsMode.LAST_WEEK)
			{
				productivity = activeResearchProject.lastWeekProductivityFactor;
			}
			else if (this.statsMode == ItemStatsMode.RESEARCH_PROJECT)
			{
				productivity = activeResearchProject.totalProductivityFactor;
			}
			// Both fill images get the same value, and the label shows it as a rounded percentage,
			// for example 0.876 becomes 88.
			this.productivityFillImg1.fillAmount = (this.productivityFillImg2.fillAmount = productivity);
			this.productivityLbl.text = Mathf.RoundToInt(productivity * 100f).ToString();
			switch (this.statsMode)
			{
			case ItemStatsMode.LAST_DAY:
				this.horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Day", true, 0, true, false, null, null);
				return;
			case ItemStatsMode.LAST_WEEK:
				this.horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Week", true, 0, true, false, null, null);
				return;
			case ItemStatsMode.RESEARCH_PROJECT:
				// The left axis label shows the whole days since the research started, rounded
				// down; for example, 3.7 days shows 3.
				this.horAxisLeftLbl.text = ReusableData.FormatString<int>(LocalizationManager.GetTranslation("DaysAgoAlt", true, 0, true, false, null, null), Mathf.FloorToInt((Game.instance.gameTick - activeResearchProject.startResearchTick).ToGameDays()));
				break;
			default:
				return;
			}
		}
		else
		{
			this.activeGrp.SetActive(false);
			this.inactiveGrp.SetActive(true);
		}
	}

	public void ClickViewModeResearchProject(bool isOn)
	{
		if (isOn)
		{
			this.ChangeStatsMode(ItemStatsMode.RESEARCH_PROJECT);
		}
	}

	public void ClickViewModeLastDay(bool isOn)
	{
		if (isOn)
		{
			this.ChangeStatsMode(ItemStatsMode.LAST_DAY);
		}
	}

	public void ClickViewModeLastWeek(bool isOn)
	{
		if (isOn)
		{
			this.ChangeStatsMode(ItemStatsMode.LAST_WEEK);
		}
	}

	[Header("Main")]
	public GameObject activeGrp;

	public GameObject inactiveGrp;

	[Header("View Mode")]
	public Toggle lastDayTgl;

	public Toggle lastWeekTgl;

	public Toggle currentProjectTgl;

	[Header("GraphAnimation")]
	public GraphChartBase graph;

	public TextMeshProUGUI horAxisLeftLbl;

	[Header("Productivity")]
	public Image productivityFillImg1;

	public Image productivityFillImg2;

	public TextMeshProUGUI productivityLbl;

	public TextMeshProUGUI averageProductionRateLbl;

	private Building building;

	private ItemStatsMode statsMode = ItemStatsMode.LAST_DAY;
}
