/*
 * Builds one pooled row per item from the player's first-production ticks, sorts the rows oldest
 * first and scales each bar against the latest tick. Rows go back to the pool on every redraw and
 * on Close.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists when each resource was first produced, earliest first, with each bar relative to the
/// latest first production.
/// </summary>
public class ColonyStatsPanelFirstResourceProductionUI : CorePanelUI
{
    public GameObject emptyGrp;
    public Transform rowHolderTfm;

    /// <summary>
    /// Rows taken from the pool. They stay owned here until ClearRows hands them back.
    /// </summary>
    List<ColonyStatsPanelResourceProductionTotalsRowUI> rowUIs = new List<ColonyStatsPanelResourceProductionTotalsRowUI>();
    List<ItemStack> itemStacks = new List<ItemStack>();

    public void Open()
    {
        DrawRows();
        gameObject.SetActive(true);
    }

    public override void Close()
    {
        ClearRows();
        base.Close();
    }

    void ClearRows()
    {
        int index = rowUIs.Count;
        while (index-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rowUIs[index]);
        }
        rowUIs.Clear();
    }

    /// <summary>
    /// Each stack's quantity holds the tick of first production, not an amount.
    /// </summary>
    void DrawRows()
    {
        ClearRows();

        int latestTick = 0;
        itemStacks.Clear();
        foreach (KeyValuePair<ItemID, int> kvp in Player.me.itemFirstProducedTickDict)
        {
            itemStacks.Add(new ItemStack() { itemTypeId = kvp.Key, quantity = kvp.Value });
            latestTick = Mathf.Max(latestTick, kvp.Value);
        }

        // Sorts ascending by tick, so the item produced earliest is drawn first.
        itemStacks.Sort((ItemStack stack1, ItemStack stack2) => stack1.quantity.CompareTo(stack2.quantity));

        foreach (ItemStack stack in itemStacks)
        {
            ColonyStatsPanelResourceProductionTotalsRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ColonyStatsPanelResourceProductionTotalsRowUI>();
            rowUI.Init(stack.itemTypeId);
            // Each bar is its tick as a fraction of the latest tick: ticks 100 and 400 give bars
            // of 0.25 and 1. If every tick is 0, latestTick stays 0 and every bar is set to 1
            // rather than dividing by zero.
            rowUI.Refresh(stack.quantity, latestTick > 0 ? stack.quantity / (float)latestTick : 1f);
            // Replaces whatever label Refresh set with the tick shown as game time.
            rowUI.amountLbl.text = stack.quantity.FormatGameTime();
            rowUI.Activate(rowHolderTfm);
            rowUIs.Add(rowUI);
        }
        itemStacks.Clear();

        emptyGrp.SetActive(rowUIs.Count == 0);
    }
}
