/*
 * Shows one titled group of building rows for a single building type, listing how much of an item
 * or item category each building holds. A parent calls Init with the buildings to show, then
 * Activate. Init draws the rows, and Activate subscribes to building created,
 * construction-complete and destroyed events, each of which rebuilds every row from the same list.
 * Deactivate drops the list, hands the rows back to the asset pool and unsubscribes. Refresh
 * updates the existing rows in place without rebuilding them.
 */
using TMPro;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ItemInfoStorageBuildingTypeListUI : AssetPoolItem
{

    public Transform rowHolder;
    public TextMeshProUGUI titleLbl;
    public GameObject emptyGrp;
    public TextMeshProUGUI emptyLbl;

    ItemID itemTypeId;
    Item.Category itemCategory;
    BuildingID buildingTypeId;

    /// <summary>
    /// Kept by reference, not copied, so later redraws read whatever the caller's list holds at
    /// that time.
    /// </summary>
    List<Building> buildings;

    private List<ItemInfoStorageBuildingTypeRowUI> buildingRows = new List<ItemInfoStorageBuildingTypeRowUI>();


    public void Init(ItemID itemTypeId, Item.Category itemCategory, BuildingID buildingTypeId, List<Building> buildings, Age buildingAge = Age.LEVEL_1)
    {
        this.itemTypeId = itemTypeId;
        this.itemCategory = itemCategory;
        this.buildingTypeId = buildingTypeId;
        this.buildings = buildings;

        // Building types with more than one age put the age's short form in front, giving age,
        // plural name, then the count in brackets; the count is taken from buildings.Count at Init
        // only, and later redraws do not change it.
        if (buildingTypeId.ToInfo().ageComponentsDict.Count > 1)
        {
            titleLbl.text = ReusableData.FormatString("{2} {0} ({1})", buildingTypeId.ToInfo().GetPluralName(), buildings.Count, buildingAge.ToShort());
        }
        else
        {
            titleLbl.text = ReusableData.FormatString("{0} ({1})", buildingTypeId.ToInfo().GetPluralName(), buildings.Count);
        }

        DrawBuildings();
    }

    public override void Activate()
    {
        GameEventAggregator.Listen<Building>(this, "meBuildingCreated", Me_onBuildingCreated);
        GameEventAggregator.Listen<Building>(this, "meBuildingConstructionComplete", Me_onBuildingConstructionCompleted);
        GameEventAggregator.Listen<Building>(this, "meBuildingDestroyed", Me_onBuildingDestroyed);

        base.Activate();
    }

    public override void Deactivate()
    {
        buildings = null;
        ClearRows();
        GameEventAggregator.StopListening(this, "meBuildingCreated");
        GameEventAggregator.StopListening(this, "meBuildingConstructionComplete");
        GameEventAggregator.StopListening(this, "meBuildingDestroyed");

        base.Deactivate();
    }

    void Me_onBuildingCreated(Building obj)
    {
        DrawBuildings();
    }

    void Me_onBuildingConstructionCompleted(Building obj)
    {
        DrawBuildings();
    }

    void Me_onBuildingDestroyed(Building obj)
    {
        DrawBuildings();
    }

    private void ClearRows()
    {
        int i = buildingRows.Count;

        // Walks backwards while handing each row back to the pool; the list itself is cleared only
        // after every row has been reset.
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(buildingRows[i]);
        }

        buildingRows.Clear();
    }

    private void DrawBuildings()
    {
        // Every redraw starts from an empty row list, so repeated events never leave duplicate
        // rows.
        ClearRows();
        int j = buildings.Count;

        if (j > 0)
        {
            emptyGrp.SetActive(false);
        }
        else
        {
            // The translated text takes the plural type name as its only format argument.
            emptyLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NoBuildingsYet", true), buildingTypeId.ToInfo().GetPluralName());
            emptyGrp.SetActive(true);
        }

        for (int i = 0; i < j; i++)
        {
            ItemInfoStorageBuildingTypeRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoStorageBuildingTypeRowUI>();

            rowUI.Init(buildings[i], itemTypeId, itemCategory);
            rowUI.Activate(rowHolder);
            buildingRows.Add(rowUI);
        }
    }

    public void Refresh()
    {
        int i = buildingRows.Count;

        while (i-- > 0)
        {
            buildingRows[i].Refresh();
        }
    }
}
