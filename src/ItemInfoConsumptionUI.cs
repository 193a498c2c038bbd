/*
 * Shows how an item, or a whole item category, is consumed: current and maximum global rates, one
 * pooled list per demand source type in the player's priority order, and a group of prioritised
 * buildings that consume it. Init must run before Open, because every draw and rate query checks
 * the stored item id first and falls back to the category, doing nothing when both are _NONE. Open
 * draws the lists and then subscribes to building and priority events. Each event, and each
 * reorder through MoveItemType, rebuilds the lists from scratch and ends in Refresh. Close returns
 * all pooled rows and unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using I2.Loc;

public class ItemInfoConsumptionUI : ItemInfoSubPanelUI
{
    public TextMeshProUGUI currentRateLbl;
    public TextMeshProUGUI maximumRateLbl;
    public TextMeshProUGUI descriptionLbl;
    [Header("Prioritised Buildings")]
    public GameObject prioritisedBuildingRowGrp;
    public Transform prioritisedBuildingRowHolder;
    [Header("Rows")]
    public Transform buildingListRowHolder;

    /// <summary>
    /// The id is checked first everywhere, so the category is used only while the id is _NONE.
    /// </summary>
    ItemID itemTypeId;
    Item.Category itemCategory;
    /// <summary>
    /// Filled by DrawConsumptionCategories with the non-null stats of prioritised buildings for
    /// this item or category; its count decides whether the prioritised group is shown.
    /// </summary>
    List<ItemConsumptionStat> prioritisedBuildingItemConsumptionStats = new List<ItemConsumptionStat>();
    List<ItemInfoConsumptionSourceTypeListUI> sourceTypeBuildingListRowUIs = new List<ItemInfoConsumptionSourceTypeListUI>();
    List<ItemDemandBase.SourceType> orderedItemDemandSourceTypes = new List<ItemDemandBase.SourceType>();
    List<ItemInfoConsumptionBuildingRowUI> prioritisedBuildingRows = new List<ItemInfoConsumptionBuildingRowUI>();
    List<ItemIconUI> consumptionIcons = new List<ItemIconUI>();
    ItemStatsMode itemStatsMode;

    private string descriptionNoneMsg = "No buildings re";
    private string descriptionPriorityMsg = "In priority order";

    /// <summary>
    /// Stores the selection and translates both description texts up front; when both id and
    /// category are _NONE, the none message keeps its field default.
    /// </summary>
    public void Init(ItemID itemTypeId, Item.Category itemCategory)
    {
        this.itemTypeId = itemTypeId;
        this.itemCategory = itemCategory;
        if (itemTypeId != ItemID._NONE)
        {
            descriptionNoneMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("NotRequiredYet"), itemTypeId.ToName());
        }
        else if (itemCategory != Item.Category._NONE)
        {
            descriptionNoneMsg = ReusableData.FormatString(LocalizationManager.GetTranslation("NotRequiredYet"), itemCategory.ToName());
        }
        descriptionPriorityMsg = LocalizationManager.GetTranslation("InPriorityOrder");
    }

    /// <summary>
    /// All five events only rebuild the lists; they are subscribed in Open and removed in Close, so
    /// events don't redraw a closed panel.
    /// </summary>
    void AddListeners()
    {
        GameEventAggregator.Listen<Building>(this, "meBuildingCreated", Me_onBuildingCreated);
        GameEventAggregator.Listen<Building>(this, "meBuildingDestroyed", Me_onBuildingDestroyed);
        GameEventAggregator.Listen<Building>(this, "meBuildingUpgraded", Me_onBuildingUpgraded);
        GameEventAggregator.Listen(this, "meItemConsumptionBuildingsChanged", Me_onItemConsumptionBuildingsChanged);
        GameEventAggregator.Listen(this, "meItemPrioritisedBuildingsChanged", Me_onItemPrioritisedBuildingsChanged);
    }
    void RemoveListeners()
    {
        GameEventAggregator.StopListening(this, "meBuildingCreated");
        GameEventAggregator.StopListening(this, "meBuildingDestroyed");
        GameEventAggregator.StopListening(this, "meBuildingUpgraded");
        GameEventAggregator.StopListening(this, "meItemConsumptionBuildingsChanged");
        GameEventAggregator.StopListening(this, "meItemPrioritisedBuildingsChanged");
    }


    void Me_onBuildingCreated(Building obj)
    {
        DrawConsumptionCategories();
    }
    void Me_onBuildingDestroyed(Building obj)
    {
        DrawConsumptionCategories();
    }
    void Me_onBuildingUpgraded(Building obj)
    {
        DrawConsumptionCategories();
    }
    void Me_onItemConsumptionBuildingsChanged()
    {
        DrawConsumptionCategories();
    }
    void Me_onItemPrioritisedBuildingsChanged()
    {
        DrawConsumptionCategories();
    }

    /// <summary>
    /// Returns any pooled consumption icons still held, walking from the end, and empties the list
    /// so Open starts with no stale icons.
    /// </summary>
    private void DrawMain()
    {
        int a = consumptionIcons.Count;
        while (a-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<ItemIconUI>(consumptionIcons[a]);
        }
        consumptionIcons.Clear();
    }

    /// <summary>
    /// Hands both row types back to the asset pool and drops the local references, so the lists
    /// match the screen before a redraw.
    /// </summary>
    void ClearConsumptionCategories()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ItemInfoConsumptionSourceTypeListUI>();
        sourceTypeBuildingListRowUIs.Clear();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ItemInfoConsumptionBuildingRowUI>();
        prioritisedBuildingRows.Clear();
    }
    void DrawConsumptionCategories()
    {
        ClearConsumptionCategories();

        // Fetches the source types in the player's priority order; if both id and category are
        // _NONE the previous list is kept, and a null result gives zero rows.
        if (itemTypeId != ItemID._NONE)
        {
            orderedItemDemandSourceTypes = Player.me.GetOrderedItemConsumptionSourceTypePrioritiesList(itemTypeId);
        }
        else if (itemCategory != Item.Category._NONE)
        {
            orderedItemDemandSourceTypes = Player.me.GetOrderedItemCategoryConsumptionPrioritiesList(itemCategory);
        }
        int c = orderedItemDemandSourceTypes != null ? orderedItemDemandSourceTypes.Count : 0;
        for (int sti = 0; sti < c; sti++)
        {            
            ItemInfoConsumptionSourceTypeListUI stt = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoConsumptionSourceTypeListUI>();
            // Each row gets this panel as its owner, its position, the total count, and whether
            // there is more than one source type.
            stt.Init(this, sti, itemTypeId, itemCategory, orderedItemDemandSourceTypes[sti], c, c > 1);
            stt.Activate(buildingListRowHolder);
            sourceTypeBuildingListRowUIs.Add(stt);
        }


        prioritisedBuildingItemConsumptionStats.Clear();
        // Only buildings in the player's prioritised dictionary are checked, and a building with
        // no stat for this item or category is skipped.
        foreach (KeyValuePair<BuildingID, Building> kv in Player.me.prioritisedBuildingDict)
        {
            if (itemTypeId != ItemID._NONE)
            {
                ItemConsumptionStat consumptionStat = kv.Value.GetItemConsumptionStat(itemTypeId);
                if (consumptionStat != null)
                {
                    prioritisedBuildingItemConsumptionStats.Add(consumptionStat);
                }
            }
            else if (itemCategory != Item.Category._NONE)
            {
                ItemConsumptionStat consumptionStat = kv.Value.GetItemConsumptionStat(itemCategory);
                if (consumptionStat != null)
                {
                    prioritisedBuildingItemConsumptionStats.Add(consumptionStat);
                }
            }
        }
        // The group is hidden when no prioritised building consumes the item, so no empty heading
        // shows.
        if (prioritisedBuildingItemConsumptionStats.Count > 0)
        {
            prioritisedBuildingRowGrp.SetActive(true);
            foreach (ItemConsumptionStat st in prioritisedBuildingItemConsumptionStats)
            {
                ItemInfoConsumptionBuildingRowUI stt = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoConsumptionBuildingRowUI>();
                stt.Init(st);
                stt.Activate(prioritisedBuildingRowHolder);
                prioritisedBuildingRows.Add(stt);
            }
        }
        else
        {
            prioritisedBuildingRowGrp.SetActive(false);
        }

        // Refresh runs last because the description and the row links depend on the rows just
        // created.
        Refresh();
    }

    /// <summary>
    /// Takes the source type and its new slot, records the change as a user command for the player,
    /// then redraws the lists at once.
    /// </summary>
    public void MoveItemType(ItemDemandBase.SourceType sourceType, int newIndex)
    {
        if (itemTypeId != ItemID._NONE)
        {
            Game.instance.RecordUserCommand(new ChangeItemDemandSourceTypePriorityUserCommand(itemTypeId, sourceType, newIndex), Player.me);
        }
        else if (itemCategory != Item.Category._NONE)
        {
            Game.instance.RecordUserCommand(new ChangeItemCategoryDemandSourceTypePriorityUserCommand(itemCategory, sourceType, newIndex), Player.me);
        }
        DrawConsumptionCategories();
    }


    public override void Open()
    {
        DrawMain();
        DrawConsumptionCategories();

        AddListeners();

        base.Open();
    }

    public override void Refresh()
    {
        float curRate = 0;
        float maxRate = 0;

        if (itemTypeId != ItemID._NONE)
        {
            Player.me.CalculateGlobalItemConsumptionScores(itemTypeId, out curRate, out maxRate, itemStatsMode);
        }
        else if (itemCategory != Item.Category._NONE)
        {
            Player.me.CalculateGlobalItemCategoryConsumptionScores(itemCategory, out curRate, out maxRate, itemStatsMode);
        }
        // Both rates show with one decimal, e.g. 2.345 shows as 2.3; they stay 0.0 when neither id
        // nor category is set.
        currentRateLbl.text = curRate.ToString("0.0");
        maximumRateLbl.text = maxRate.ToString("0.0");

        // With no source-type rows the not-required text shows; otherwise the priority-order hint
        // shows.
        descriptionLbl.text = sourceTypeBuildingListRowUIs.Count == 0 ? descriptionNoneMsg : descriptionPriorityMsg;

        // Walks the rows from last to first and links only the active ones. With rows 0-3 and row
        // 2 inactive, row 1 gets next 3 and row 3 gets prev 1, then row 0 gets next 1 and row 1
        // gets prev 0. Each row's Refresh runs before its active state is read.
        int a = sourceTypeBuildingListRowUIs.Count;
        int nextIndex = -1;
        while (a-- > 0)
        {
            sourceTypeBuildingListRowUIs[a].Refresh();
            if (sourceTypeBuildingListRowUIs[a].gameObject.activeSelf)
            {
                if (nextIndex != -1)
                {
                    sourceTypeBuildingListRowUIs[a].SetNextIndex(nextIndex);
                    sourceTypeBuildingListRowUIs[nextIndex].SetPrevIndex(a);
                }
                nextIndex = a;
            }
        }
    }

    public override void Close()
    {
        int a = consumptionIcons.Count;
        while (a-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<ItemIconUI>(consumptionIcons[a]);
        }
        consumptionIcons.Clear();

        ClearConsumptionCategories();
        prioritisedBuildingItemConsumptionStats.Clear();

        RemoveListeners();

        base.Close();
    }
}
