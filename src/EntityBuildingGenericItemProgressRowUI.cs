/*
 * A pooled row showing progress of one running cost toward its required quantity, plus a second
 * bar for the amount already arrived or on its way. Init stores the building, storage, source type
 * and cost, looks up the matching item demand, sets up the icon and draws once. Activate
 * subscribes to the building's demand events, the demand's amount changes and the storage's
 * expected-item changes, and Deactivate undoes each of them before clearing the fields. The event
 * handlers only update the icon; the bars change when Refresh runs, from Init or from the owning
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityBuildingGenericItemProgressRowUI : AssetPoolItem
{
    #region FIELDS
    public TextMeshProUGUI nameLbl;
    public TextMeshProUGUI progressLbl;

    public Image widthBar;
    public Image arrivedWidthBar;

    public ItemInDemandIconUI itemUI;

    public float maxWidth;
    #endregion

    private Building building;
    private BuildingStorageData storageData;
    private RunningCost runningCost;
    private ItemDemandBase.SourceType sourceType;
    /// <summary>
    /// This is the building's demand for this row's item and source type. It can be null, and it is
    /// swapped as matching demands are added or removed.
    /// </summary>
    private ItemDemand itemDemand;

    #region Init
    public void Init(Building building, BuildingStorageData storageData, ItemDemandBase.SourceType sourceType, RunningCost runningCost)
    {
        this.building = building;
        this.storageData = storageData;
        this.sourceType = sourceType;
        this.runningCost = runningCost;

        // A null building makes this lookup return null, and every later subscription is guarded
        // for that.
        itemDemand = building?.GetItemDemand(runningCost.cost.itemTypeId, sourceType);

        itemUI.Init(building, storageData, sourceType, runningCost.cost.itemTypeId);

        nameLbl.text = runningCost.cost.itemTypeId.ToName();

        Refresh();
    }

    public override void Activate()
    {
        if(building != null)
        {
            building.onItemDemandAdded += Building_onItemDemandAdded;
        }

        if (building != null)
        {
            building.onItemDemandRemoved += Building_onItemDemandRemoved;
        }

        if(itemDemand != null)
        {
            itemDemand.onAmountChanged += ItemDemand_onAmountChanged;
        }
        
        if(storageData != null)
        {
            storageData.onExpectItemChanged += EntityBuildingConstructionRowUI_onExpectItemChanged;
        }

        base.Activate();
    }

    public override void Deactivate()
    {
        if (building != null)
        {
            building.onItemDemandAdded -= Building_onItemDemandAdded;
        }

        if (building != null)
        {
            building.onItemDemandRemoved -= Building_onItemDemandRemoved;
        }

        if (itemDemand != null)
        {
            itemDemand.onAmountChanged -= ItemDemand_onAmountChanged;
        }

        if (storageData != null)
        {
            storageData.onExpectItemChanged -= EntityBuildingConstructionRowUI_onExpectItemChanged;
        }

        itemDemand = null;
        building = null;
        storageData = null;
        runningCost = null;

        itemUI.UnInit();

        base.Deactivate();
    }
    #endregion

    #region Event Handlers
    private void Building_onItemDemandAdded(ItemDemand newItemDemand)
    {
        // Only a demand matching this row's item and source type replaces the tracked one;
        // others just trigger an icon refresh.
        if (newItemDemand.itemTypeId != runningCost.cost.itemTypeId || newItemDemand.sourceType != sourceType)
        {
            itemUI.RefreshDemands();
            return;
        }
        // The old demand is unsubscribed before the new one is adopted, so a replaced demand no
        // longer refreshes the icon.
        if (itemDemand != null)
        {
            itemDemand.onAmountChanged -= ItemDemand_onAmountChanged;
        }
        itemDemand = newItemDemand;
        itemDemand.onAmountChanged += ItemDemand_onAmountChanged;
        itemUI.RefreshDemands();
    }

    private void Building_onItemDemandRemoved(ItemDemand doomedItemDemand)
    {
        // Removing a demand matters here only if it is the tracked one. The icon refreshes in
        // either case.
        if(itemDemand == doomedItemDemand)
        {
            if (itemDemand != null)
            {
                itemDemand.onAmountChanged -= ItemDemand_onAmountChanged;
            }
            itemDemand = null;
        }
        itemUI.RefreshDemands();
    }

    private void ItemDemand_onAmountChanged(ItemDemandBase obj)
    {
        itemUI.RefreshDemands();
    }

    private void EntityBuildingConstructionRowUI_onExpectItemChanged(EntityStorageData _, Item __, EntityStorageData.ExpectChangeType ___)
    {
        itemUI.RefreshEnRoute();
    }
    #endregion

    #region Draw
    public void Refresh()
    {
        // For example, 30 delivered of 120 gives a ratio of 0.25, so the bar is a quarter of
        // maxWidth.
        float ratio = runningCost.currentAmount / (float)runningCost.cost.quantity;
        float ratioArrived = 0;

        // For Construction and Upgrade, the arrived ratio adds this storage's stored amount and
        // the construction storage's destined and stored amounts to the delivered amount. For
        // example, (30 + 10 + 20 + 0) / 120 gives 0.5. Other source types, apart from
        // Boat_Construction, leave this at 0, so the arrived bar collapses.
        if (sourceType == ItemDemandBase.SourceType.Construction ||
            sourceType == ItemDemandBase.SourceType.Upgrade)
        {
            ratioArrived = (runningCost.currentAmount + storageData.GetStoredAmountOfItem(runningCost.cost.itemTypeId) + storageData.building.constructionStorageData.GetDestinedAmountOfItem(runningCost.cost.itemTypeId) + storageData.building.constructionStorageData.GetStoredAmountOfItem(runningCost.cost.itemTypeId)) / (float)runningCost.cost.quantity;
        }
        else if (sourceType == ItemDemandBase.SourceType.Boat_Construction)
        {
            // Boat_Construction uses the same sum but reads the production incoming storage in
            // place of the construction storage.
            ratioArrived = (runningCost.currentAmount + storageData.GetStoredAmountOfItem(runningCost.cost.itemTypeId) + storageData.building.productionIncomingStorageData.GetDestinedAmountOfItem(runningCost.cost.itemTypeId) + storageData.building.productionIncomingStorageData.GetStoredAmountOfItem(runningCost.cost.itemTypeId)) / (float)runningCost.cost.quantity;
        }

        // The label shows delivered over required, for example "30/120".
        progressLbl.text = runningCost.currentAmount.ToString() + "/" + runningCost.cost.quantity.ToString();

        widthBar.rectTransform.sizeDelta = new Vector2(maxWidth * ratio, widthBar.rectTransform.sizeDelta.y);
        arrivedWidthBar.rectTransform.sizeDelta = new Vector2(maxWidth * ratioArrived, arrivedWidthBar.rectTransform.sizeDelta.y);
        // The bar colour changes to FULL_SUPPLY once the delivered ratio reaches 1. Neither ratio
        // is capped here.
        widthBar.color = ratio < 1 ? ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY : ResourceSingleton<GameColours>.Instance.FULL_SUPPLY;
    }
    #endregion
}
