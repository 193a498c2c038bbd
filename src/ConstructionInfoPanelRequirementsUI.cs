/*
 * Builds a list of requirement rows from the asset pool, replacing any rows left from an earlier
 * Init.
 */
using static Game;
using System.Collections.Generic;
using UnityEngine;

public class ConstructionInfoPanelRequirementsUI : BaseMonoBehaviour
{
    public Transform rowHolder; 
    
    private List<ConstructionInfoPanelRequirementsRowUI> rows = new List<ConstructionInfoPanelRequirementsRowUI>();
    private List<Requirement> requirements = new List<Requirement>();

    public void Init(List<Requirement> requirements)
    {
        // The list is held by reference, and rows are drawn from it once here, so later changes to
        // it are not shown until Init runs again.
        this.requirements = requirements;
        DrawRows();
        gameObject.SetActive(true);
    }
    
    private void ClearRows()
    {
        var c = rows.Count;
        // Returns each current row to the pool, last first, then empties the list so DrawRows
        // starts from zero.
        while (c-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rows[c]);
        }
        rows.Clear();
    }

    private void DrawRows()
    {
        ClearRows();
        var c = requirements.Count;
        for (var i = 0; i < c; i++)
        {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionInfoPanelRequirementsRowUI>();
            // Init fills the row before Activate is called with rowHolder.
            row.Init(requirements[i]);
            row.Activate(rowHolder, true);
            rows.Add(row);
        }
    }
}
