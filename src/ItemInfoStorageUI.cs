/*
 * Fills an item or item category panel with the player's total amount, a history graph for the
 * last day or week, and groups of building lists. Init sets the item or category; Open then draws
 * the graph, builds the lists and subscribes to events, and Close returns the lists to the asset
 * pool and unsubscribes. Building created and destroyed events and storage-rule events rebuild
 * every list, while quantity-history events only redraw the graph. The lists are drawn in three
 * passes: storage buildings that hold the item or have a rule for it, space ports trading it, and
 * the building types that produce it.
 */
using System.Collections.Generic;
using ChartAndGraph;
using TMPro;
using I2.Loc;
using UnityEngine;

public class ItemInfoStorageUI : ItemInfoSubPanelUI
{

    [Header("Header")]
    public TextMeshProUGUI amountLbl;
    public TextMeshProUGUI changeLbl;

    [Header("Graph")]
    public GraphChartBase graph;
    public TextMeshProUGUI vertAxisTopLbl;
    public TextMeshProUGUI vertAxisMiddleLbl;
    public TextMeshProUGUI vertAxisBottomLbl;
    public TextMeshProUGUI horAxisLeftLbl;

    public Transform buildingListHolder;

    List<Building> storageBuildings = new List<Building>();

    /// <summary>
    /// Every list group this panel has activated, in drawing order, so that Refresh can update
    /// their amounts and Close can drop them.
    /// </summary>
    List<ItemInfoStorageBuildingTypeListUI> buildingListUIs = new List<ItemInfoStorageBuildingTypeListUI>();

    // ----------------------------------------------------------------------
    // NonSerialized
    // ----------------------------------------------------------------------
    private Dictionary<BuildingID, List<Building>> storageBuildingsDict = new Dictionary<BuildingID, List<Building>>(new BuildingIDComparer());
    /// <summary>
    /// Groups space ports by building type during DrawBuildings; both grouping dictionaries are
    /// emptied again at the end of that method, once their lists have been handed to list groups.
    /// </summary>
    private Dictionary<BuildingID, List<Building>> tradeTerminalBuildingsDict = new Dictionary<BuildingID, List<Building>>(new BuildingIDComparer());


    ItemID itemTypeId;
    Item.Category itemCategory;

    /// <summary>
    /// Starts on the last day; Open forces this mode, so the graph is drawn even when the mode has
    /// not changed.
    /// </summary>
    ItemStatsMode statsMode = ItemStatsMode.LAST_DAY;

    /// <summary>
    /// Building types and ages that produce the item, filled afresh on each DrawBuildings and used
    /// for the third pass of list groups.
    /// </summary>
    List<BuildingAge> buildingTypeAges = new List<BuildingAge>();

    public void Init(ItemID storageItemTypeId, Item.Category itemCategory)
    {
        this.itemTypeId = storageItemTypeId;
        this.itemCategory = itemCategory;
    }

    /// <summary>
    /// Called from Open after the first draw and paired with RemoveListeners in Close; the same
    /// four event names must appear in both methods.
    /// </summary>
    private void AddListeners()
    {
        GameEventAggregator.Listen<Building>(this, "meBuildingCreated", Me_onBuildingCreated);
        GameEventAggregator.Listen<Building>(this, "meBuildingDestroyed", Me_onBuildingDestroyed);
        GameEventAggregator.Listen(this, "meStorageRulesChanged", Me_onStorageRulesChanged);
        GameEventAggregator.Listen(this, "ME_ITEM_QUANTITY_HISTORY_CHANGED", Me_onQuantityHistoryChanged);
    }



    private void RemoveListeners()
    {
        GameEventAggregator.StopListening(this, "meBuildingCreated");
        GameEventAggregator.StopListening(this, "meBuildingDestroyed");
        GameEventAggregator.StopListening(this, "meStorageRulesChanged");
        GameEventAggregator.StopListening(this, "ME_ITEM_QUANTITY_HISTORY_CHANGED");
    }

    void Me_onBuildingCreated(Building obj)
    {
        RefreshBuildingList();
    }

    void Me_onBuildingDestroyed(Building obj)
    {
        RefreshBuildingList();
    }

    void Me_onStorageRulesChanged()
    {
        RefreshBuildingList();
    }

    void Me_onQuantityHistoryChanged()
    {
        RefreshGraph();
    }

    /// <summary>
    /// Re-reads the player's storage buildings, then rebuilds every list group through
    /// DrawBuildings.
    /// </summary>
    void RefreshBuildingList()
    {
        storageBuildings.Clear();

        Player.me.GetStorageBuildings(storageBuildings);

        DrawBuildings();

    }

    private void ClearBuildings()
    {
        // Resets the pooled list groups by type rather than one by one from buildingListUIs, then
        // forgets the tracked references.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ItemInfoStorageBuildingTypeListUI>();

        buildingListUIs.Clear();
    }

    private void DrawBuildings()
    {
        // Old groups are cleared first, so each redraw starts with no list groups attached to
        // buildingListHolder.
        ClearBuildings();

        storageBuildingsDict.Clear();
        tradeTerminalBuildingsDict.Clear();
        buildingTypeAges.Clear();

        if (itemTypeId != ItemID._NONE)
        {
            // In item mode, the producers of that item are collected; in category mode, the
            // producers of every item in the category are appended to the same list.
            Game.instance.codex.GetBuildingTypesByItemProduction(itemTypeId, buildingTypeAges);
        }
        else if (itemCategory != Item.Category._NONE)
        {
            List<ItemID> itemsFilteredByCategory = Game.instance.codex.GetItemsByCategory(itemCategory);

            int j = itemsFilteredByCategory.Count;

            while (j-- > 0)
            {
                Game.instance.codex.GetBuildingTypesByItemProduction(itemsFilteredByCategory[j], buildingTypeAges);
            }
        }

        int i = Player.me.buildingStorageDatas.Count;

        while (i-- > 0)
        {
            BuildingStorageData building = Player.me.buildingStorageDatas[i];

            Building actualBuilding = (Building)building.entity;

            // A storage building counts when it has a prepared rule for the item or currently
            // holds any of it; for example, a building with no rule but 3 units is listed.
            if (itemTypeId != ItemID._NONE)
            {
                if (building.HasPreparedRule(itemTypeId) || building.GetAmountOfItem(itemTypeId) > 0)
                {
                    if (storageBuildingsDict.TryGetValue(actualBuilding.typeId, out List<Building> buildingsOfType))
                    {
                        buildingsOfType.Add(actualBuilding);
                    }
                    else
                    {
                        storageBuildingsDict.Add(actualBuilding.typeId, new List<Building>() { actualBuilding });
                    }
                }
            }
            else if (itemCategory != Item.Category._NONE)
            {
                List<ItemID> itemsFilteredByCategory = Game.instance.codex.GetItemsByCategory(itemCategory);

                // Stops at the first item in the category that matches, so each storage entry adds
                // its building at most once.
                foreach (ItemID i2 in itemsFilteredByCategory)
                {
                    if (building.HasPreparedRule(i2) || building.GetAmountOfItem(i2) > 0)
                    {
                        if (storageBuildingsDict.TryGetValue(actualBuilding.typeId, out List<Building> buildingsOfType))
                        {
                            buildingsOfType.Add(actualBuilding);
                        }
                        else
                        {
                            storageBuildingsDict.Add(actualBuilding.typeId, new List<Building>() { actualBuilding });
                        }
                        break;
                    }
                }
            }
        }


        // First pass: one list group for each storage building type found.
        foreach (KeyValuePair<BuildingID, List<Building>> kvp in storageBuildingsDict)
        {
            ItemInfoStorageBuildingTypeListUI buildingListUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoStorageBuildingTypeListUI>();

            buildingListUI.Init(itemTypeId, itemCategory, kvp.Key, kvp.Value);
            buildingListUI.Activate(buildingListHolder);
            buildingListUIs.Add(buildingListUI);
        }


        if (Player.me.buildingsDict.TryGetValue(BuildingID.Space_Port, out List<Building> spacePortBuildingsList))
        {
            i = spacePortBuildingsList.Count;

            while (i-- > 0)
            {
                Building building = spacePortBuildingsList[i];

                // Space ports are matched only in item mode, so with a category set no trade
                // terminal lists are drawn. A port counts when it has a purchase order for the
                // item or holds some of it in outgoing storage.
                if (itemTypeId != ItemID._NONE)
                {
                    if (building.tradeTerminalData.HasPurchaseOrder(itemTypeId) || building.outgoingStorageData.GetAmountOfItem(itemTypeId) > 0)
                    {
                        if (tradeTerminalBuildingsDict.TryGetValue(building.typeId, out List<Building> buildingsOfType))
                        {
                            buildingsOfType.Add(building);
                        }
                        else
                        {
                            tradeTerminalBuildingsDict.Add(building.typeId, new List<Building>() { building });
                        }
                    }
                }
            }
        }

        // Large space ports go through the same test into the same dictionary, keyed by their own
        // type, so they get a separate group.
        if (Player.me.buildingsDict.TryGetValue(BuildingID.Space_Port_Large, out List<Building> spacePortLargeBuildingsList))
        {
            i = spacePortLargeBuildingsList.Count;

            while (i-- > 0)
            {
                Building building = spacePortLargeBuildingsList[i];

                if (itemTypeId != ItemID._NONE)
                {
                    if (building.tradeTerminalData.HasPurchaseOrder(itemTypeId) || building.outgoingStorageData.GetAmountOfItem(itemTypeId) > 0)
                    {
                        if (tradeTerminalBuildingsDict.TryGetValue(building.typeId, out List<Building> buildingsOfType))
                        {
                            buildingsOfType.Add(building);
                        }
                        else
                        {
                            tradeTerminalBuildingsDict.Add(building.typeId, new List<Building>() { building });
                        }
                    }
                }
            }
        }
        // Second pass: one list group for each space port type found.
        foreach (KeyValuePair<BuildingID, List<Building>> kvp in tradeTerminalBuildingsDict)
        {
            ItemInfoStorageBuildingTypeListUI buildingListUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoStorageBuildingTypeListUI>();

            buildingListUI.Init(itemTypeId, itemCategory, kvp.Key, kvp.Value);
            buildingListUI.Activate(buildingListHolder);
            buildingListUIs.Add(buildingListUI);
        }


        // draw the building types that produce the item
        foreach (BuildingAge ba in buildingTypeAges)
        {
            ItemInfoStorageBuildingTypeListUI buildingListUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoStorageBuildingTypeListUI>();

            // Surface mines are kept only when their target natural resource matches the item's
            // resource, or in category mode any item's resource, so mines gathering other
            // resources are left out.
            if (ba.buildingTypeId == BuildingID.Surface_Mine)
            {
                List<Building> subList = ReusableData.GetBuildingList();

                // Only the mines of the age being drawn are taken here, from the per-age
                // dictionary.
                foreach (Building mine in Player.me.ageBuildingsDict[ba.age][ba.buildingTypeId])
                {
                    bool addToList = false;

                    if (itemTypeId != ItemID._NONE)
                    {
                        if (((BuildingProductionResourceCollectorData)mine.productionData).targetNaturalResourceTypeId == Game.instance.codex.GetNaturalResourceByItemTypeId(itemTypeId))
                        {
                            addToList = true;
                        }
                    }
                    else if (itemCategory != Item.Category._NONE)
                    {
                        List<ItemID> itemsFilteredByCategory = Game.instance.codex.GetItemsByCategory(itemCategory);

                        foreach (ItemID i2 in itemsFilteredByCategory)
                        {
                            if (((BuildingProductionResourceCollectorData)mine.productionData).targetNaturalResourceTypeId == Game.instance.codex.GetNaturalResourceByItemTypeId(i2))
                            {
                                addToList = true;
                                break;
                            }
                        }
                    }

                    if (addToList)
                    {
                        subList.Add(mine);
                    }
                }

                buildingListUI.Init(itemTypeId, itemCategory, ba.buildingTypeId, new List<Building>(subList));
                // The sub-list goes back to ReusableData right after Init; the list UI keeps its
                // own copy.
                ReusableData.Release(subList);
            }
            else if (ba.buildingTypeId == BuildingID.Shaft_Mine)
            {
                // Shaft mines get the same resource filter, but over all shaft mines from
                // buildingsDict rather than those of one age.
                List<Building> subList = ReusableData.GetBuildingList();

                foreach (Building mine in Player.me.buildingsDict[ba.buildingTypeId])
                {
                    bool addToList = false;

                    if (itemTypeId != ItemID._NONE)
                    {
                        if (((BuildingProductionMountainMineData)mine.productionData).targetNaturalResourceTypeId == Game.instance.codex.GetNaturalResourceByItemTypeId(itemTypeId))
                        {
                            addToList = true;
                        }
                    }
                    else if (itemCategory != Item.Category._NONE)
                    {
                        List<ItemID> itemsFilteredByCategory = Game.instance.codex.GetItemsByCategory(itemCategory);

                        foreach (ItemID i2 in itemsFilteredByCategory)
                        {
                            if (((BuildingProductionMountainMineData)mine.productionData).targetNaturalResourceTypeId == Game.instance.codex.GetNaturalResourceByItemTypeId(i2))
                            {
                                addToList = true;
                                break;
                            }
                        }
                    }

                    if (addToList)
                    {
                        subList.Add(mine);
                    }
                }

                buildingListUI.Init(itemTypeId, itemCategory, ba.buildingTypeId, new List<Building>(subList));
                ReusableData.Release(subList);
            }
            else
            {
                // Other producer types pass the player's per-age list without copying it, so that
                // group's later redraws read the list's current contents.
                buildingListUI.Init(itemTypeId, itemCategory, ba.buildingTypeId, Player.me.ageBuildingsDict[ba.age][ba.buildingTypeId]);
            }

            buildingListUI.Activate(buildingListHolder);
            buildingListUIs.Add(buildingListUI);
        }

        // Only the grouping dictionaries are emptied; the lists they held stay with the list
        // groups that received them.
        storageBuildingsDict.Clear();
        tradeTerminalBuildingsDict.Clear();
    }

    public override void Open()
    {
        // Forced, so the axis label and the graph are drawn on every open, even when statsMode
        // already matches.
        ChangeStatsMode(statsMode, true);

        RefreshBuildingList();

        // Listeners are added only after the first draw; this panel does not handle events that
        // arrive before that point.
        AddListeners();

        base.Open();
    }

    // --------------------------------------------------------------------------
    void ChangeStatsMode(ItemStatsMode statsMode, bool isForce = false)
    {
        // The same mode without force does nothing, so re-selecting the active mode does not
        // redraw the graph.
        if (this.statsMode == statsMode && isForce == false)
        {
            return;
        }

        this.statsMode = statsMode;

        // The mode changes only the axis start label here; the data itself is chosen in
        // RefreshGraph.
        switch (statsMode)
        {
            case ItemStatsMode.LAST_DAY:
                horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Day", true);
                break;
            case ItemStatsMode.LAST_WEEK:
                horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Week", true);
                break;
            case ItemStatsMode.LAST_MONTH:
                horAxisLeftLbl.text = LocalizationManager.GetTranslation("GraphStartTime_Month", true);
                break;
        }
        // force a refresh here
        RefreshGraph();
    }

    // --------------------------------------------------------------------------
    public override void Refresh()
    {
        // header fields

        int quantity = 0;

        // TryGetValue leaves quantity at 0 when the item or category has no entry, so an item with
        // no recorded amount shows 0.
        if (itemTypeId != ItemID._NONE)
        {
            Player.me.itemQuantityDict.TryGetValue(itemTypeId, out quantity);
        }
        else if (itemCategory != Item.Category._NONE)
        {
            Player.me.itemCategoryQuantityDict.TryGetValue(itemCategory, out quantity);
        }

        amountLbl.text = quantity.ToString();

        // Only updates the amounts on the existing groups; it does not rebuild them.
        int j = buildingListUIs.Count;

        while (j-- > 0)
        {
            buildingListUIs[j].Refresh();
        }
    }

    private void RefreshGraph()
    {
        // All point changes happen inside one batch, closed by EndBatch at the end, with a fixed
        // zero origin in place of automatic vertical scaling.
        graph.DataSource.StartBatch();
        graph.DataSource.AutomaticVerticallView = false;
        graph.DataSource.VerticalViewOrigin = 0;
        graph.DataSource.ClearCategory("Data1");

        int highest = 0;

        Queue<int> values = null;

        // Day and week modes pick their history queue; any other mode, or an item with no history,
        // leaves values null and the graph empty.
        if (statsMode == ItemStatsMode.LAST_DAY)
        {
            if (itemTypeId != ItemID._NONE)
            {
                Player.me.itemQuantityDayHistoryDict.TryGetValue(itemTypeId, out values);
            }
            else if (itemCategory != Item.Category._NONE)
            {
                Player.me.itemCategoryQuantityDayHistoryDict.TryGetValue(itemCategory, out values);
            }
        }
        else if (statsMode == ItemStatsMode.LAST_WEEK)
        {
            if (itemTypeId != ItemID._NONE)
            {
                Player.me.itemQuantityWeekHistoryDict.TryGetValue(itemTypeId, out values);
            }
            else if (itemCategory != Item.Category._NONE)
            {
                Player.me.itemCategoryQuantityWeekHistoryDict.TryGetValue(itemCategory, out values);
            }
        }

        // j is the number of zero points padded on the left, so the plotted points always span the
        // full record count.
        int i, j = 0;

        //  might have the previously saved values, and might not

        if (values != null)
        {
            // For example, if playerItemQuantityRecordsPerDay were 24 with 10 recorded values, 14
            // zero points fill x 0 to 13 and the values take x 14 to 23. If there are more values
            // than records, j is negative and no padding is added.
            if (statsMode == ItemStatsMode.LAST_DAY)
            {
                j = Game.instance.codex.playerInfo.playerItemQuantityRecordsPerDay - values.Count;
            }
            else if (statsMode == ItemStatsMode.LAST_WEEK)
            {
                j = 28 - values.Count;
            }
        }

        for (i = 0; i < j; i++)
        {
            graph.DataSource.AddPointToCategory("Data1", i, 0);
        }

        if (values != null)
        {
            // Values are plotted in queue order from the head, continuing x from where the padding
            // stopped, while the largest value is tracked for the scale.
            foreach (int v in values)
            {
                if (v > highest)
                {
                    highest = v;
                }

                graph.DataSource.AddPointToCategory("Data1", i, v);
                i++;
            }
        }

        // The view height equals the largest value, so the top point reaches the top of the graph;
        // the middle label shows half of it rounded, so 7 gives 4.
        graph.DataSource.VerticalViewSize = highest;

        vertAxisTopLbl.text = highest.ToString();
        vertAxisMiddleLbl.text = Mathf.RoundToInt(highest / 2f).ToString();

        graph.DataSource.EndBatch();
    }

    public override void Close()
    {
        // Close undoes Open: the list groups go back to the pool first, then the listeners are
        // removed.
        ClearBuildings();

        RemoveListeners();

        base.Close();
    }

    public void ClickViewModeLastDay(bool isOn)
    {
        // Calls with isOn false do nothing; only an on call changes the mode.
        if (isOn)
        {
            ChangeStatsMode(ItemStatsMode.LAST_DAY);
        }
    }

    public void ClickViewModeLastWeek(bool isOn)
    {
        if (isOn)
        {
            ChangeStatsMode(ItemStatsMode.LAST_WEEK);
        }
    }

}
