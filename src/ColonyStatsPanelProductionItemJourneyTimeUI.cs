/*
 * A panel listing the player's recent item delivery records, filtered by the on-time, warning and
 * alert bands of journeyTimeFactor. The selected record is drawn as a coloured route overlay on
 * the floor. A cache of maxCount pooled rows is built on the first draw and then reused: DrawRows
 * fills the rows in record order, hides the unused ones and finds the selection again. Open
 * redraws and marks the panel open, and the journey-time-changed game event only redraws while the
 * panel is open. Clicking a row toggles its selection, centres the camera on the journey and keeps
 * the overlay id so the overlay can be cleared later.
 */
using System.Collections.Generic;
using ChartAndGraph;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class ColonyStatsPanelProductionItemJourneyTimeUI : CorePanelUI
{
    [Header("Graph")]
    public GraphChartBase graph;
    public TextMeshProUGUI vertAxisTopLbl;
    public TextMeshProUGUI vertAxisMiddleLbl;
    public TextMeshProUGUI vertAxisBottomLbl;
    public TextMeshProUGUI horAxisLeftLbl;

    [Header("Item Records")]
    public GameObject emptyGrp;
    public GameObject noFiltersGrp;
    public Transform rowHolder;

    ItemStatsMode graphStatsMode = ItemStatsMode.LAST_WEEK;
    List<float> dataQueue1 = new List<float>();
    List<float> dataQueue2 = new List<float>();

    /// <summary>
    /// This value is both the number of rows DrawRowCache builds and the cap on rows shown, so
    /// passing records beyond the thirtieth are not displayed.
    /// </summary>
    int maxCount = 30;

    //track data for recent records
    List<ColonyStatsPanelProductionItemJourneyTimeRowUI> itemArrivalRecordRows = new List<ColonyStatsPanelProductionItemJourneyTimeRowUI>();

    /// <summary>
    /// Holds the id returned by DrawOverlay for the current route, and -1 before any overlay has
    /// been drawn.
    /// </summary>
    int routeOverlayId = -1;

    /// <summary>
    /// By default the panel shows warning and alert records and hides on-time ones.
    /// </summary>
    bool isWarningsFilterOn = true;
    bool isAlertsFilterOn = true;
    bool isOnTimeFilterOn = false;

    /// <summary>
    /// The selection is tracked by record reference, so it survives redraws that put the record
    /// into a different row.
    /// </summary>
    BuildingItemArrivalRecord selectedItemArrivalRecord;
    ColonyStatsPanelProductionItemJourneyTimeRowUI selectedItemArrivalRecordRowUI;

    bool isOpen = false;

    public override void InitGame()
    {
        GameEventAggregator.Listen(this, "meColonyStatsGlobalProductionItemJourneyTimeChanged", OnItemsUpdated);
        base.InitGame();
    }

    public void Open()
    {
        DrawRows();
        Refresh();
        gameObject.SetActive(true);

        isOpen = true;
    }

    /// <summary>
    /// Close clears the selected record and the overlay. The old row's highlight is removed by the
    /// next DrawRows, which calls ClearSelected when it cannot find the selected record.
    /// </summary>
    public override void Close()
    {
        base.Close();

        isOpen = false;
        selectedItemArrivalRecord = null;

        GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayId);
    }

    void ChangeGraphStatsMode(ItemStatsMode newItemStatsMode)
    {
        graphStatsMode = newItemStatsMode;
        Refresh();
    }

    /// <summary>
    /// Updates that arrive while the panel is closed are ignored; Open redraws anyway.
    /// </summary>
    void OnItemsUpdated()
    {
        if (!isOpen )
            return;

        DrawRows();
    }

    /// <summary>
    /// Builds maxCount pooled rows, parents them under rowHolder, subscribes the panel to each
    /// row's click and hides them. DrawRows indexes into this list up to maxCount, so the list must
    /// hold that many rows.
    /// </summary>
    void DrawRowCache()
    {
        int tempMaxCount = maxCount;
        while(tempMaxCount-- > 0)
        {
            ColonyStatsPanelProductionItemJourneyTimeRowUI itemRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ColonyStatsPanelProductionItemJourneyTimeRowUI>();
            itemRowUI.onClick += ItemRow_onClick;
            itemRowUI.Activate(rowHolder);
            itemRowUI.gameObject.SetActive(false);
            itemArrivalRecordRows.Add(itemRowUI);
        }
    }

    void ClearRows()
    {
    }

    void DrawRows()
    {
        ClearRows();

        // The cache is built lazily, only on the first draw.
        if (itemArrivalRecordRows.Count == 0)
            DrawRowCache();

        int tempMaxCount = maxCount;
        int i = 0;
        int drawnCount = 0;

        bool isSelectedInList = false;

        noFiltersGrp.SetActive(false);

        // With all three filters off, no record can pass, so the no-filters group is shown.
        if (!isWarningsFilterOn && !isAlertsFilterOn && !isOnTimeFilterOn)
        {
            emptyGrp.SetActive(false);
            noFiltersGrp.SetActive(true);
        }
        
        foreach (BuildingItemArrivalRecord itemArrivalRecord in Player.me.recentBuildingItemArrivalRecords)
        {
            bool showRecord = false;

            // The warning and alert filters each select a band of the factor: warning alone keeps
            // (0.75, 1], alert alone keeps values above 1, and both together keep values above
            // 0.75. The on-time filter adds records at or below 0.75. For example, with only on
            // time on, a factor of 0.6 passes and 0.9 does not.
            if (isWarningsFilterOn && !isAlertsFilterOn)
            {
                showRecord = itemArrivalRecord.journeyTimeFactor > 0.75f && itemArrivalRecord.journeyTimeFactor <= 1f;
            }
            else if (isAlertsFilterOn && !isWarningsFilterOn)
            {
                showRecord = itemArrivalRecord.journeyTimeFactor > 1f;
            }
            else if (isAlertsFilterOn && isWarningsFilterOn)
            {
                showRecord = itemArrivalRecord.journeyTimeFactor > 0.75f;
            }

            if (isOnTimeFilterOn && !showRecord)
            {
                showRecord = itemArrivalRecord.journeyTimeFactor <= 0.75f;
            }

            if (showRecord ) 
            {
                // i counts the rows used so far, so passing records fill rows 0, 1, 2 and so on in
                // record order.
                ColonyStatsPanelProductionItemJourneyTimeRowUI rowUI = itemArrivalRecordRows[i];
                rowUI.Init(itemArrivalRecord);
                rowUI.gameObject.SetActive(true);

                // The reference comparison re-highlights the selected record in whichever row it
                // now occupies.
                if (selectedItemArrivalRecord == itemArrivalRecord)
                {
                    selectedItemArrivalRecordRowUI = rowUI;
                    rowUI.ChangedSelected(true);
                    isSelectedInList = true;
                }

                ++i;
                ++drawnCount;

                if (i >= tempMaxCount)
                    break;
            }
        }

        // Hides the cached rows that were not filled in this draw, starting right after the last
        // filled one.
        for (; i < tempMaxCount; ++i)
        {
            itemArrivalRecordRows[i].gameObject.SetActive(false);
        }

        emptyGrp.SetActive(drawnCount == 0);

        // If the selected record was filtered out or is no longer in the list, the selection and
        // its overlay are dropped.
        if (!isSelectedInList)
            ClearSelected();
        }

    /// <summary>
    /// Clears the overlay, unhighlights the remembered row and forgets both the row and the record.
    /// </summary>
    void ClearSelected()
    {
        if (routeOverlayId > -1)
            GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayId);

        if(selectedItemArrivalRecordRowUI != null)
        {
            selectedItemArrivalRecordRowUI.ChangedSelected(false);
            selectedItemArrivalRecordRowUI = null;
        }

        selectedItemArrivalRecord = null;
    }

    /// <summary>
    /// Clicking the selected row again deselects it. Otherwise the previous selection is cleared
    /// first, so only one row is highlighted and only one overlay is drawn at a time.
    /// </summary>
    void ItemRow_onClick(ColonyStatsPanelProductionItemJourneyTimeRowUI rowUI)
    {
        if(rowUI.itemArrivalRecord == selectedItemArrivalRecord )
        {
            ClearSelected();
            rowUI.ChangedSelected(false);
            return;
        }

        ClearSelected();

        // The camera centres on the last entry of journeyLayerRefs. This step is skipped when the
        // journey has no coordinates.
        if(rowUI.itemArrivalRecord.journeyLayerRefs.Count > 0)
        {
            FloorIntVector2 startFloorPosition = rowUI.itemArrivalRecord.journeyLayerRefs[rowUI.itemArrivalRecord.journeyLayerRefs.Count - 1].coord;
            CameraManager.instance.CentreOnFloorPosition(startFloorPosition);
        }

        selectedItemArrivalRecordRowUI = rowUI;
        selectedItemArrivalRecord = rowUI.itemArrivalRecord;

        rowUI.ChangedSelected(true);

        DrawRouteOverlay(rowUI.itemArrivalRecord);
    }


    /// <summary>
    /// Converts the journey's layer refs into direction items, using a list borrowed from
    /// ReusableData and released once DrawOverlay has been called. The route is coloured with the
    /// row's bands: above 1 is alert, above 0.75 is warning, and anything else is all good.
    /// </summary>
    void DrawRouteOverlay(BuildingItemArrivalRecord itemArrivalRecord)
    {
        if (routeOverlayId > -1)
            GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayId);

        List<FloorTileLayerDirectionsItem> indicatorItems = ReusableData.GetFloorTileLayerDirectionsItemList();

        FloorTileLayer.ConvertListToDirections(itemArrivalRecord.journeyLayerRefs, indicatorItems);

        RouteOverlayRender.Type routeOverlayType = RouteOverlayRender.Type.ITEM_ROUTE_ALL_GOOD;

        if (itemArrivalRecord.journeyTimeFactor > 1)
        {
            routeOverlayType = RouteOverlayRender.Type.ITEM_ROUTE_ALL_ALERT;
        }
        else if (itemArrivalRecord.journeyTimeFactor > 0.75f)
        {
            routeOverlayType = RouteOverlayRender.Type.ITEM_ROUTE_ALL_WARNING;
        }

        routeOverlayId = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(routeOverlayType, indicatorItems, 1f);

        ReusableData.Release(indicatorItems);
    }

    public void Refresh()
    {
    }

    /// <summary>
    /// Fills category Data1 with up to the last 7 or 30 values of globalProductivityHistory. Zero
    /// points are added at the start so the series covers 7 or 30 x positions.
    /// </summary>
    void RefreshGraph()
    {
        graph.DataSource.StartBatch();
        
        graph.DataSource.AutomaticVerticallView = false;
        graph.DataSource.VerticalViewOrigin = 0;

        graph.DataSource.ClearCategory("Data1");
        graph.DataSource.ClearCategory("Data2");

        graph.DataSource.ClearCategory("Data3");
        graph.DataSource.ClearCategory("Data4");

        float verticalViewSize = 0;

        if(graphStatsMode == ItemStatsMode.LAST_WEEK)
        {
            // Walks backwards from the end of the history, so the newest value is queued first.
            int i = Player.me.globalProductivityHistory.Count;
            int lastinindex = i - 7;
            if (lastinindex < 0)
                lastinindex = 0;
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

        int count = 0;
        int startIndex = 0;

        if (graphStatsMode == ItemStatsMode.LAST_WEEK)
        {
            // If dataQueue1 holds 4 values in week mode, count is 3: zero points go at x 0 to 2
            // and the data starts at x 3.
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
            if (data > verticalViewSize)
                verticalViewSize = data;

            graph.DataSource.AddPointToCategory("Data1", startIndex, data, -1);
            startIndex++;
        }

        // Rounds the peak up to the next multiple of 5. A peak of 12 becomes 12 + (5 - 2) = 15,
        // and an exact multiple such as 10 gains a full 5, also giving 15.
        verticalViewSize = verticalViewSize + (5 - (verticalViewSize % 5));
        graph.DataSource.VerticalViewSize = verticalViewSize;

        vertAxisTopLbl.text = verticalViewSize.ToString();
        // The middle label shows half the view size, rounded; for 15 that is 7.5, which rounds to
        // 8.
        vertAxisMiddleLbl.text = Mathf.RoundToInt(verticalViewSize / 2).ToString();

        graph.DataSource.EndBatch();
    }


    /// <summary>
    /// Each filter change redraws the rows at once, and the selection is dropped if the selected
    /// record no longer passes.
    /// </summary>
    void ChangeOnTimeFilter(bool isOn)
    {
        isOnTimeFilterOn = isOn;
        DrawRows();
    }

    void ChangeWarningFilter(bool isOn)
    {
        isWarningsFilterOn = isOn;
        DrawRows();
    }

    void ChangeAlertsFilter(bool isOn)
    {
        isAlertsFilterOn = isOn;
        DrawRows();
    }

    public void ClickOnTimeFilter(bool isOn) { ChangeOnTimeFilter(isOn); }

    public void ClickWarningsFilter(bool isOn) { ChangeWarningFilter(isOn); }

    public void ClickAlertsFilter(bool isOn) { ChangeAlertsFilter(isOn); }
}
