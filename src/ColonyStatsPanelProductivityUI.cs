/*
 * A panel showing the colony's current global productivity as a rounded percentage and two fill
 * images, plus a line graph of the last 7 or 30 productivity history values, chosen with the week
 * and month toggles. Open turns the week toggle on while the mode is still _NONE. The toggle click
 * handlers call ChangeGraphStatsMode, which updates the axis label and refreshes. Each refresh
 * rebuilds the graph inside one StartBatch and EndBatch pair.
 */
using System.Collections.Generic;
using ChartAndGraph;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class ColonyStatsPanelProductivityUI : CorePanelUI
{
    [Header("Toggles")]
    public Toggle lastWeekTgl;
    public Toggle lastMonthTgl;

    [Header("Graph")]
    public GraphChartBase graph;
    public TextMeshProUGUI vertAxisTopLbl;
    public TextMeshProUGUI vertAxisMiddleLbl;
    public TextMeshProUGUI vertAxisBottomLbl;
    public TextMeshProUGUI horAxisLeftLbl;

    [Header("Productivity")]
    public TextMeshProUGUI currentProductivityLbl;
    public Image productivityCircleFillImg1;
    public Image productivityCircleFillImg2;

    /// <summary>
    /// Stays _NONE until a toggle handler sets a mode. While the mode is _NONE, RefreshGraph adds
    /// no points.
    /// </summary>
    ItemStatsMode graphStatsMode = ItemStatsMode._NONE;
    List<float> dataQueue1 = new List<float>();
    List<float> dataQueue2 = new List<float>();

    public void Open()
    {
        if(graphStatsMode == ItemStatsMode._NONE)
            lastWeekTgl.isOn = true;
            
        Refresh();
        gameObject.SetActive(true);
    }

    void ChangeGraphStatsMode(ItemStatsMode newItemStatsMode)
    {
        graphStatsMode = newItemStatsMode;
        RefreshGraphStatsMode();
        Refresh();
    }

    void RefreshGraphStatsMode()
    {
        if (graphStatsMode == ItemStatsMode.LAST_WEEK)
            horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Week");
        else if (graphStatsMode == ItemStatsMode.LAST_MONTH)
            horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Month");
    }


    public void Refresh()
    {
        currentProductivityLbl.text = Mathf.RoundToInt(Player.me.globalProductivity * 100).ToString();
        // globalProductivity is used directly as the fill amount, and for the label it is
        // multiplied by 100 and rounded: 0.834 shows as 83.
        productivityCircleFillImg1.fillAmount = productivityCircleFillImg2.fillAmount = Player.me.globalProductivity;

        RefreshGraph();
    }

    void RefreshGraph()
    {
        graph.DataSource.StartBatch();
        
        graph.DataSource.AutomaticVerticallView = false;
        graph.DataSource.VerticalViewOrigin = 0;

        graph.DataSource.ClearCategory("Data1");
        graph.DataSource.ClearCategory("Data2");
        float verticalViewSize = 0;

        // Both queues are emptied so each refresh starts from no data.
        dataQueue1.Clear();
        dataQueue2.Clear();

        if(graphStatsMode == ItemStatsMode.LAST_WEEK)
        {
            int i = Player.me.globalProductivityHistory.Count;
            int lastinindex = i - 7;
            if (lastinindex < 0)
                lastinindex = 0;
            // Values are collected newest first, and the Reverse below puts them oldest first, so
            // the latest value sits at the right end of the graph.
            while (i-- > lastinindex)
                dataQueue1.Add(Player.me.globalProductivityHistory[i]);
        }
        else if (graphStatsMode == ItemStatsMode.LAST_MONTH)
        {
            int i = Player.me.globalProductivityHistory.Count;
            int lastinindex = i - 30;
            if (lastinindex < 0)
                lastinindex = 0;
            while (i-- > lastinindex)
                dataQueue1.Add(Player.me.globalProductivityHistory[i]);
        }

        dataQueue1.Reverse();

        int count = 0;
        int startIndex = 0;

        if (graphStatsMode == ItemStatsMode.LAST_WEEK)
        {
            // With 4 history values in week mode, count is 3: zero points go at x 0, 1 and 2, and
            // the values go at x 3 to 6. With a full history, count is 0 and no padding is added.
            count = 7 - dataQueue1.Count;
        }
        else if (graphStatsMode == ItemStatsMode.LAST_MONTH)
        {
            count = 30 - dataQueue1.Count;
        }

        for (int i = 0; i < count; i++, startIndex++)
            graph.DataSource.AddPointToCategory("Data1", startIndex, 0, -1);

        //draw points 
        startIndex = count;
        foreach (float data in dataQueue1)
        {
            graph.DataSource.AddPointToCategory("Data1", startIndex, data, -1);
            startIndex++;
        }

        // The vertical range is fixed at 1 from origin 0, the same scale the fill images use.
        verticalViewSize = 1;
        graph.DataSource.VerticalViewSize = verticalViewSize;

        graph.DataSource.EndBatch();
    }

    /// <summary>
    /// Calls with isOn false are ignored, so only a toggle that is turning on changes the mode.
    /// </summary>
    public void ClickViewModeGraphLastWeek(bool isOn)
    {
        if(isOn)
            ChangeGraphStatsMode(ItemStatsMode.LAST_WEEK);
    }
    public void ClickViewModeGraphLastMonth(bool isOn)
    {
        if (isOn)
            ChangeGraphStatsMode(ItemStatsMode.LAST_MONTH);
    }

}
