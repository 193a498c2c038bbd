/*
 * Lists the local player's item types in transport priority order, one pooled row each, and lets
 * rows move an item by recording a priority-change command. Draw fetches the order and rebuilds
 * every row, while Refresh only re-labels the existing rows from the order cached at the last
 * Draw. Rows return to the pool when the panel closes and when the game is uninitialised.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;

public class TransportPriorityPanel : CorePanelUI {
    [Header("Content")]
    public Transform rowHolder;
    [Header("Help")]
    public Transform helpHolderTfm;

    private List<TransportPriorityPanelRowUI> rows = new List<TransportPriorityPanelRowUI>();
    private List<ItemID> orderedItemTypes = new List<ItemID>();

    public override void UnInitGame() {
        ClearRows();
        base.UnInitGame();
    }

    protected override void OpenHelp() {
        GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.TransportPriorityPanel);
    }

    protected override void CloseHelp() {
        GameUI.instance.CloseTopLeftHelpPanel();
    }

    public void MoveItemType(ItemID itemTypeId, int newIndex) {
        // The byte cast keeps indices from 0 to 255; the move-all-down button sends byte.MaxValue,
        // which is 255.
        Game.instance.RecordUserCommand(new ChangeItemTransportPriorityUserCommand {
            itemId = itemTypeId,
            newIndex = (byte)newIndex
        }, Player.me);
        // Refresh re-labels rows from orderedItemTypes as fetched at the last Draw; it does not
        // fetch the order again.
        Refresh();
    }

    private void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<TransportPriorityPanelRowUI>();
        rows.Clear();
    }

    private void Draw() {
        ClearRows();
        orderedItemTypes = Player.me.GetOrderedItemTransportPrioritiesList();
        int max = orderedItemTypes.Count;
        for (int i = 0; i < max; ++i) {
            TransportPriorityPanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<TransportPriorityPanelRowUI>();
            row.Init(this);
            row.CustomRefresh(orderedItemTypes[i], i, max);
            row.Activate(rowHolder, true);
            rows.Add(row);
        }
    }

    private void Refresh() {
        int max = rows.Count;
        for (int i = 0; i < max; ++i) {
            rows[i].CustomRefresh(orderedItemTypes[i], i, max);
        }
    }

    public void Toggle() {
        if (isOpen) {
            GameUI.instance.CloseTopLeftPanel();
        } else {
            GameUI.instance.OpenTopLeftPanel(this);
        }
    }

    protected override void CustomRefresh() {
        Draw();
    }

    public override void Close() {
        ClearRows();
        base.Close();
    }
}
