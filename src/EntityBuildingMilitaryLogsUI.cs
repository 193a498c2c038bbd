/*
 * Lists a building's military interaction log as pooled rows, newest first. Init stores the
 * building, builds the rows and opens the panel. Any log change rebuilds the whole list through
 * the subscribed handler, while Refresh only updates the rows that already exist, such as their
 * age text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using I2.Loc;


using TMPro;

using UnityEngine;
using UnityEngine.UI;
public class EntityBuildingMilitaryLogsUI : EntitySubInfoUI
{
    [Header("Last Arrivals")]
    public Transform rowHolder;

    private Building building;

    private List<EntityBuildingMilitaryLogsRowUI> rows = new List<EntityBuildingMilitaryLogsRowUI>();

    public void Init(Building building)
    {
        this.building = building;

        DrawLogs();

        Open();
    }

    protected override void AddListeners()
    {
        building.militaryData.onInteractionLogsChanged += MilitaryData_onInteractionLogsChanged;
    }

    protected override void RemoveListeners()
    {
        if (building != null)
        {
            building.militaryData.onInteractionLogsChanged -= MilitaryData_onInteractionLogsChanged;
        }
    }

    private void MilitaryData_onInteractionLogsChanged()
    {
        DrawLogs();
    }

    private void ClearRows()
    {
        // Returns pooled rows of this type to the pool, then forgets them so Refresh never touches
        // a recycled row.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingMilitaryLogsRowUI>();

        rows.Clear();
    }

    private void DrawLogs()
    {
        ClearRows();

        // Walks the log from its last stored entry to its first, so the newest entry becomes the
        // top row.
        foreach (BuildingMilitaryInteractionLogEntry logEntry in building.militaryData.interactionLogs.Reverse())
        {
            EntityBuildingMilitaryLogsRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingMilitaryLogsRowUI>();

            // The row is filled before Activate places it under rowHolder.
            rowUI.Init(logEntry);

            rowUI.Activate(rowHolder);

            rows.Add(rowUI);
        }
    }

    public override void Refresh()
    {
        int i = rows.Count;
        while (i-- > 0)
        {
            rows[i].Refresh();
        }
    }

    public override void Close()
    {
        // Rows are released first, and building is cleared only after base.Close, so anything
        // base.Close runs can still reach it.
        ClearRows();

        base.Close();

        building = null;
    }
}
