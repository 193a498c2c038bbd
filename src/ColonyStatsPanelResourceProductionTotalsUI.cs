/*
 * A panel listing every item type in the player's itemTotalProducedDict, ordered by total amount
 * produced. Each type gets one pooled row with a bar scaled to the largest total. DrawRows resets
 * the pooled rows, copies the dictionary into reusable ItemStack entries, sorts them and builds
 * the rows. The panel draws only when opened.
 */
using System.Collections.Generic;
using ChartAndGraph;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class ColonyStatsPanelResourceProductionTotalsUI : CorePanelUI
{
    public GameObject emptyGrp;
    public Transform rowHolderTfm;

    bool isOpen = false;

    List<ColonyStatsPanelResourceProductionTotalsRowUI> rowUIs = new List<ColonyStatsPanelResourceProductionTotalsRowUI>();

    public override void InitGame()
    {
        base.InitGame();
    }

    public void Open()
    {
        DrawRows();
        Refresh();
        gameObject.SetActive(true);

        isOpen = true;
    }

    public override void Close()
    {
        base.Close();
        isOpen = false;
    }
    
    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ColonyStatsPanelResourceProductionTotalsRowUI>();
        rowUIs.Clear();
    }

    /// <summary>
    /// This list is reused across draws and cleared at the start of each one.
    /// </summary>
    List<ItemStack> itemStacks = new List<ItemStack>();
    void DrawRows()
    {
        ClearRows();

        int maxAmountInList = 0;
        itemStacks.Clear();
        foreach (KeyValuePair<ItemID,int> itemKvp in Player.me.itemTotalProducedDict)
        {
            itemStacks.Add(new ItemStack() { itemTypeId = itemKvp.Key, quantity = itemKvp.Value });
            maxAmountInList = Mathf.Max(maxAmountInList, itemKvp.Value);
        }

        // Sorts in ascending order of quantity, so the smallest total comes first and the largest
        // comes last.
        itemStacks.Sort(delegate (ItemStack stack1, ItemStack stack2)
        {
            return stack1.quantity.CompareTo(stack2.quantity);
        });

        foreach (ItemStack stack in itemStacks)
        {
            ColonyStatsPanelResourceProductionTotalsRowUI itemArrivalRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ColonyStatsPanelResourceProductionTotalsRowUI>();
            itemArrivalRowUI.Init(stack.itemTypeId);
            // The share is quantity divided by the largest total: 50 against a maximum of 200
            // fills a quarter of the bar, and the row with the largest total fills it completely.
            itemArrivalRowUI.Refresh(stack.quantity, (stack.quantity / (float)maxAmountInList));
            itemArrivalRowUI.Activate(rowHolderTfm);
            rowUIs.Add(itemArrivalRowUI);
        }

        emptyGrp.SetActive(rowUIs.Count == 0);
    }

    public void Refresh()
    {
    }
}
