/*
 * Hosts a single fuel consumption row for a building and rebuilds it when the building's fuel data
 * reports an upgrade. Init stores the building before activating the GameObject, because OnEnable
 * subscribes through building.fuelConsumptionData and would throw on a null building. Refresh
 * passes through to the row, and Close returns the row to the pool and sets the building to null.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingFuelConsumptionUI : EntitySubInfoUI
{
    #region FIELDS
    public TextMeshProUGUI titleLbl;
    public Transform rowHolder;
    #endregion

    private List<EntityBuildingFuelConsumptionRowUI> rows = new List<EntityBuildingFuelConsumptionRowUI>();

    private Building building;

    #region Init
    public void Init(Building building)
    {
        this.building = building;
        Draw();
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        building.fuelConsumptionData.onUpgraded += Building_onUpgraded;
    }

    private void OnDisable()
    {
        building.fuelConsumptionData.onUpgraded -= Building_onUpgraded;
    }
    #endregion

    #region Event Handlers
    private void Building_onUpgraded(BuildingFuelConsumptionData data)
    {
        Draw();
    }
    #endregion

    #region Draw
    private void ClearRows()
    {
        int length = rows.Count;
        // Each row is returned to the pool, walking from the back, and the list is then emptied.
        while (length-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rows[length]);
        }
        rows.Clear();
    }

    private void Draw()
    {
        // Clearing first means repeated Draw calls, such as one per upgrade, never leave more than
        // one row.
        ClearRows();

        EntityBuildingFuelConsumptionRowUI newRow = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingFuelConsumptionRowUI>();
        newRow.Init(building, building.fuelConsumptionData);
        newRow.Activate(rowHolder);
        rows.Add(newRow);
    }

    public override void Refresh()
    {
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
