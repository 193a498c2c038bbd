/*
 * A pooled row showing the demand icon for a building's current fuel category. Init reads the item
 * category of the current fuel type and sets up the icon against the building's incoming storage
 * with the Fuel source type. Activate subscribes to the building's demand added and removed
 * events, which refresh the icon's demands, and to the incoming storage's expected-item changes,
 * which refresh its en-route amount. Init must run before Activate, because Activate reaches
 * through the building.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingFuelConsumptionRowUI : AssetPoolItem
{
    #region FIELDS
    public TextMeshProUGUI namelbl;
    public TextMeshProUGUI remainingLbl;
    public Image widthBar;
    public ItemInDemandIconUI itemUI;
    public int maxWidth;
    #endregion

    private Building building;
    private BuildingFuelConsumptionData fuelConsumptionData;
    private Item.Category itemCategory;

    #region Init
    public void Init(Building building, BuildingFuelConsumptionData fuelConsumptionData)
    {
        this.building = building;
        this.fuelConsumptionData = fuelConsumptionData;

        // The category is read once here. EntityBuildingFuelConsumptionUI rebuilds the row when
        // the fuel data reports an upgrade.
        itemCategory = fuelConsumptionData.GetCurrentFuelType().itemCategory;

        itemUI.Init(building, building.incomingStorageData, ItemDemandBase.SourceType.Fuel, itemCategory);
    }

    public override void Activate()
    {
        building.onItemDemandAdded += Building_onItemDemandAdded;
        building.onItemDemandRemoved += Building_onItemDemandRemoved;

        building.incomingStorageData.onExpectItemChanged += EntityBuildingConstructionRowUI_onExpectItemChanged;

        base.Activate();
    }

    public override void Deactivate()
    {
        // Handlers are removed through the building before it is set to null. Otherwise the
        // building's events would still reference this pooled row.
        building.onItemDemandAdded -= Building_onItemDemandAdded;
        building.onItemDemandRemoved -= Building_onItemDemandRemoved;

        building.incomingStorageData.onExpectItemChanged -= EntityBuildingConstructionRowUI_onExpectItemChanged;

        building = null;
        fuelConsumptionData = null;

        itemUI.UnInit();

        base.Deactivate();
    }
    #endregion

    #region Event Handlers
    private void Building_onItemDemandRemoved(ItemDemand obj)
    {
        itemUI.RefreshDemands();
    }

    private void Building_onItemDemandAdded(ItemDemand obj)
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
    }
    #endregion
}
