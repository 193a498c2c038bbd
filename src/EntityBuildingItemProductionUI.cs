/*
 * Lists a building's production input requirements as rows and titles the panel after its output.
 * Init stores the building, activates the GameObject and draws one row per requirement whose item
 * is not _NONE. Refresh sets the title and refreshes each row, and Close clears the rows and sets
 * the building to null.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingItemProductionUI : EntitySubInfoUI
{
    #region FIELDS
    public Transform rowHolder;
    public Text titleLbl;
    #endregion

    private List<EntityBuildingItemProductionRowUI> rows = new List<EntityBuildingItemProductionRowUI>();

    private Building building;

    #region Init
    public void Init(Building building)
    {
        this.building = building;

        gameObject.SetActive(true);

        Draw();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }
    #endregion

    #region Draw
    private void ClearRows()
    {
        // The pool resets every EntityBuildingItemProductionRowUI by type rather than one by one
        // from the list, and the local list is then emptied.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingItemProductionRowUI>();
        rows.Clear();
    }

    private void Draw()
    {
        ClearRows();

        List<BuildingProductionRequirement> itemRequirements = building.productionData.GetInfo().itemRequirements;
        for (int i = 0; i < itemRequirements.Count; i++)
        {
            // Requirements with item _NONE get no row.
            if (itemRequirements[i].itemTypeId != ItemID._NONE)
            {
                EntityBuildingItemProductionRowUI newRow = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingItemProductionRowUI>();
                newRow.Init(building, itemRequirements[i]);
                newRow.Activate(rowHolder);
                rows.Add(newRow);
            }
        }
    }

    public override void Refresh()
    {
        List<ItemStackGroup> itemStackGroupList = building.productionData.GetInfo().itemStackGroupsProduced;
        // With exactly one produced group, the title uses its first stack's item name followed by
        // " PRODUCTION", which needs that group to hold at least one stack. With zero or several
        // groups, the title is just "PRODUCTION".
        if (itemStackGroupList.Count == 1)
        {
            titleLbl.text = itemStackGroupList[0].stacks[0].itemTypeId.ToName() + " PRODUCTION";
        }
        else
        {
            titleLbl.text = "PRODUCTION";
        }

        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].Refresh();
        }
    }
    #endregion


    #region Close
    public override void Close()
    {
        ClearRows();

        base.Close();

        building = null;
    }
    #endregion
}
