/*
 * Lists one building type's buildings for an item as pooled rows, under a title with the count, or
 * shows an empty-state message when there are none. Init stores the data, sets the title and
 * builds the rows. Refresh updates the existing rows, and Deactivate returns them to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BuildingPanelRowUI : AssetPoolItem {
    public Transform rowHolder;
    public TextMeshProUGUI titleLbl;

    public GameObject emptyGrp;
    public TextMeshProUGUI emptyLbl;

    List<ItemInfoProductionBuildingTypeRowUI> buildingRows = new List<ItemInfoProductionBuildingTypeRowUI>();

    ItemID itemTypeId;
    BuildingID buildingTypeId;
    List<Building> buildings;

    public void Init(ItemID itemTypeId, BuildingID buildingTypeId, List<Building> buildings) {
        this.itemTypeId = itemTypeId;
        this.buildingTypeId = buildingTypeId;
        this.buildings = buildings;

        // The title is the plural name plus the count, so three buildings give "<plural> (3)".
        titleLbl.text = buildingTypeId.ToInfo().GetPluralName() + " (" + buildings.Count.ToString() + ")";

        DrawBuildings();
    }

    /// <summary>
    /// Asks the pool manager to reset pooled items of the row type, then drops the local
    /// references.
    /// </summary>
    void ClearBuildings() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ItemInfoProductionBuildingTypeRowUI>();

        buildingRows.Clear();
    }

    void DrawBuildings() {
        ClearBuildings();

        int count = buildings.Count;

        if(count > 0) {
            emptyGrp.SetActive(false);
        }
        else {
            emptyLbl.text = "You haven't built any " + buildingTypeId.ToInfo().GetPluralName() + " yet!";
            emptyGrp.SetActive(true);
        }

        for (int i = 0; i < count; i++) {
            ItemInfoProductionBuildingTypeRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemInfoProductionBuildingTypeRowUI>();

            row.Init(buildings[i], itemTypeId, Item.Category._NONE);
            row.Activate(rowHolder, true);

            buildingRows.Add(row);
        }
    }

    public void Refresh() {
        int count = buildingRows.Count;

        while (count-- > 0)
            buildingRows[count].Refresh();
    }

    public override void Deactivate() {
        ClearBuildings();

        // This is the list passed to Init, so clearing it also empties the caller's list.
        buildings.Clear();

        base.Deactivate();
    }
}
