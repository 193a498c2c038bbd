/*
 * Edit row for a resource-storage condition. It always draws exactly one pooled sub-row, bound to
 * the whole resourceStorageInfo, which holds a single item type and amount. The sub-row's remove
 * event and the add click both just rebuild that one sub-row.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditVictoryResourceStorageConditionRowUI : EditVictoryConditionRowUI {

    public event Action<ScenarioVictoryConditionInfo> onSelect = null;

    public Transform subRowHolderTfm;

    private ScenarioVictoryResourceStorageInfo resourceStorageInfo;
    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    private List<EditVictoryResourceStorageConditionSubRowUI> subRowUIs = new List<EditVictoryResourceStorageConditionSubRowUI>();
    int ITEM_STACK_LIMIT = 3;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryResourceStorageInfo resourceStorageInfo) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.resourceStorageInfo = resourceStorageInfo;

        // The row has no list of stacks; the sub-row reads and writes the info's itemTypeId and
        // amount directly.
        DrawSubRows();
    }

    public override void Deactivate() {
        onSelect = null;
        this.victoryConditionInfos = null;
        this.resourceStorageInfo = null;

        ClearSubRows();

        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    private void ClearSubRows() {
        // The loop walks backwards, returning each sub-row to the pool, then empties the list.
        int i = subRowUIs.Count;
        while (i-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(subRowUIs[i]);
        }
        subRowUIs.Clear();
    }

    private void DrawSubRows() {
        // Clearing first keeps at most one sub-row in the holder after each draw.
        ClearSubRows();

        EditVictoryResourceStorageConditionSubRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EditVictoryResourceStorageConditionSubRowUI>();
        rowUI.Init(resourceStorageInfo);
        rowUI.onRemove += RowUIOnonRemove;

        rowUI.Activate(subRowHolderTfm, true);
        subRowUIs.Add(rowUI);
    }

    private void RowUIOnonRemove(ItemStack obj) {
        // The info is not changed here; the single sub-row is rebuilt from it.
        DrawSubRows();
    }

    //================================
    // OnClicks
    //================================

    public void ClickAddResource() {
        // This only redraws the single sub-row, so the count stays at one.
        DrawSubRows();
    }
}
