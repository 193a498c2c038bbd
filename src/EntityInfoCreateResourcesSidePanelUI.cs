/*
 * A draggable side panel where the player picks resource types and an amount, then creates that
 * resource in a building's storage. Open stores the storage data, clears the selection, re-clamps
 * the amount and redraws pooled rows from the alphabetical resource list. Row clicks toggle
 * membership in a hash set, and Refresh rebuilds the labels from that set. Confirm records one
 * create-resource command per selected type. An amount of 0 stands for the maximum and is sent as
 * -1. The selection and amount are kept after confirming.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class EntityInfoCreateResourcesSidePanelUI : DraggablePanel {
    [Header("Items")]
    public Transform rowHolder;
    public TextMeshProUGUI itemNameLbl;
    public TextMeshProUGUI currentAmountLbl;
    public TextMeshProUGUI confirmButtonLbl;
    public Button confirmBtn;

    List<EntityInfoItemSidePanelRowUI> itemRows = new List<EntityInfoItemSidePanelRowUI>();
    BuildingStorageData buildingStorageData;
    HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);
    StringBuilder nameBld = new System.Text.StringBuilder();
    /// <summary>
    /// Not reset on Open, so the last amount carries over; Open's ChangeAmount(0) clamps it to the
    /// new building's capacity.
    /// </summary>
    int currentAmount;

    public void Open(BuildingStorageData buildingStorageData) {
        // Must be assigned before ChangeAmount, which reads capacity and, through Refresh, calls
        // HasRoom.
        this.buildingStorageData = buildingStorageData;

        selectedItemTypeIdHash.Clear();

        ChangeAmount(0);
        DrawItems();

        Refresh();

        gameObject.SetActive(true);
    }

    public override void Close() {
        buildingStorageData = null;
        gameObject.SetActive(false);
    }

    void ClearItems() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelRowUI>();
        itemRows.Clear();
    }

    void DrawItems() {
        ClearItems();

        foreach (var info in Game.instance.codex.GetAlphabeticalResources()) {
            // Unavailable resources and the NON_GAME and _NONE categories get no row.
            if (!info.isAvailable || info.category == Item.Category.NON_GAME || info.category == Item.Category._NONE) {
                continue;
            }

            EntityInfoItemSidePanelRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();
            // A type that already has a prepared rule in this storage gets a disabled row.
            rowUI.Init(info.typeId, !buildingStorageData.HasPreparedRule(info.typeId));
            rowUI.onClick += SubInfo_onClick;

            // Re-applies the toggle for types already in the selection, since pooled rows come
            // back untoggled.
            if (selectedItemTypeIdHash.Contains(info.typeId)) {
                rowUI.SetToggled(true);
            }

            rowUI.Activate(rowHolder, true);
            itemRows.Add(rowUI);
        }
    }

    void SubInfo_onClick(EntityInfoItemSidePanelRowUI rowUI) {
        if (selectedItemTypeIdHash.Contains(rowUI.itemTypeId)) {
            selectedItemTypeIdHash.Remove(rowUI.itemTypeId);
            rowUI.SetToggled(false);
        } else {
            selectedItemTypeIdHash.Add(rowUI.itemTypeId);
            rowUI.SetToggled(true);
        }

        Refresh();
    }

    void Refresh() {
        nameBld.Clear();
        // Walking every item type alphabetically makes the joined names alphabetical whatever the
        // click order, for example "Iron, Wood".
        foreach (var itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes()) {
            if (selectedItemTypeIdHash.Contains(itemTypeId)) {
                if (nameBld.Length != 0) {
                    nameBld.Append(", ");
                }
                nameBld.Append(itemTypeId.ToName());
            }
        }
        itemNameLbl.text = nameBld.Length > 0 ? nameBld.ToString() : LocalizationManager.GetTranslation("EntityInfoSelectResources");
        // Zero shows the localized maximum label instead of a number.
        currentAmountLbl.text = currentAmount == 0 ? LocalizationManager.GetTranslation("MaximumShort").ToUpper() : currentAmount.ToString();
        confirmButtonLbl.text = LocalizationManager.GetTranslation("FreeResourceCreationCreateResources");

        // Confirm depends only on whether the storage has room, not on whether anything is
        // selected.
        confirmBtn.interactable = buildingStorageData.HasRoom();
    }

    void ChangeAmount(int change) {
        currentAmount += change;
        if (currentAmount < 0) {
            currentAmount = 0;
        }
        // Example: capacity 50, amount 45, Shift-increment of 10 gives 55, which is clamped to 50.
        if (currentAmount > buildingStorageData.capacity) {
            currentAmount = buildingStorageData.capacity;
        }

        Refresh();
    }

    public void ClickClose() {
        Close();
    }

    public void ClickConfirm() {
        foreach (var itemTypeId in selectedItemTypeIdHash) {
            // With nothing selected the loop records no command; amount 0 is sent as -1.
            Game.instance.RecordUserCommand(new CreateResourceUserCommand(buildingStorageData.entity as Building, itemTypeId, currentAmount == 0 ? -1 : currentAmount), Player.me);
        }

        Refresh();
    }

    public void ClickIncAmount() {
        // Holding either Shift key steps by 10 instead of 1.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
            ChangeAmount(10);
            return;
        }

        ChangeAmount(1);
    }

    public void ClickDecAmount() {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
            ChangeAmount(-10);
            return;
        }

        ChangeAmount(-1);
    }
}
