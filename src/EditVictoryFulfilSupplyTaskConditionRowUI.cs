/*
 * Edit row for a fulfil-supply-task condition. It draws one pooled sub-row for each item stack in
 * the info under subRowHolderTfm. Removing a sub-row, or clicking add, changes the itemStacks list
 * and then redraws every sub-row from it. Init adds a default stack of 50 LOGS when the list is
 * empty. When the list holds exactly 3 stacks, the add button is hidden and the limit group is
 * shown.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditVictoryFulfilSupplyTaskConditionRowUI : EditVictoryConditionRowUI {

    public event Action<ScenarioVictoryConditionInfo> onSelect = null;

    public Transform subRowHolderTfm;
    public GameObject limitReachedGrp;
    public Button addResourceBtn;


    private ScenarioVictoryFulfilSupplyTaskInfo fulfilSupplyTaskInfo;
    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    private List<EditVictoryFulfilSupplyTaskConditionSubRowUI> subRowUIs = new List<EditVictoryFulfilSupplyTaskConditionSubRowUI>();
    int ITEM_STACK_LIMIT = 3;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryFulfilSupplyTaskInfo fulfilSupplyTaskInfo) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.fulfilSupplyTaskInfo = fulfilSupplyTaskInfo;

        // This seed means a newly created condition always opens with at least one sub-row.
        if (fulfilSupplyTaskInfo.itemStacks.Count == 0) {
            fulfilSupplyTaskInfo.itemStacks.Add(new ItemStack() {
                itemTypeId = ItemID.LOGS,
                quantity = 50
            });
        }


        DrawSubRows();
    }

    public override void Deactivate() {
        onSelect = null;
        this.victoryConditionInfos = null;
        this.fulfilSupplyTaskInfo = null;

        ClearSubRows();

        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    private void ClearSubRows() {
        int i = subRowUIs.Count;
        // The loop walks backwards and hands each sub-row back to the pool before the list is
        // emptied.
        while (i-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(subRowUIs[i]);
        }
        subRowUIs.Clear();
    }

    private void DrawSubRows() {
        // Clearing first makes each redraw start from nothing, so sub-rows are never duplicated.
        ClearSubRows();

        foreach (ItemStack itemStack in fulfilSupplyTaskInfo.itemStacks) {
            EditVictoryFulfilSupplyTaskConditionSubRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EditVictoryFulfilSupplyTaskConditionSubRowUI>();
            rowUI.Init(fulfilSupplyTaskInfo, itemStack);
            // The sub-row's Deactivate sets onRemove to null, so a pooled row does not collect
            // stale handlers across redraws.
            rowUI.onRemove += RowUIOnonRemove;

            rowUI.Activate(subRowHolderTfm, true);
            subRowUIs.Add(rowUI);
        }

        // Example: with 2 stacks the add button is shown; ClickAddResource makes 3, which hides
        // the button and shows limitReachedGrp.
        bool limitReached = fulfilSupplyTaskInfo.itemStacks.Count == ITEM_STACK_LIMIT;
        limitReachedGrp.SetActive(limitReached);

        addResourceBtn.gameObject.SetActive(!limitReached);
    }

    private void RowUIOnonRemove(ItemStack obj) {
        // The stack is removed from the info itself, and the redraw then reflects the shorter
        // list.
        fulfilSupplyTaskInfo.itemStacks.Remove(obj);
        DrawSubRows();
    }

    //================================
    // OnClicks
    //================================

    public void ClickAddResource() {
        fulfilSupplyTaskInfo.itemStacks.Add(new ItemStack() {
            itemTypeId = ItemID.LOGS,
            quantity = 50
        });
        DrawSubRows();
    }
}
