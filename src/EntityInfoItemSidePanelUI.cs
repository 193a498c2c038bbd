/*
 * A draggable side panel for adding storage rules to a building: the player picks item types and
 * an amount, then one rule command is recorded per picked type. Open swaps the rules-changed
 * subscription to the new storage, clears the selection, re-clamps the amount and redraws the
 * rows. Amount buttons work as press-and-hold: one step on press, then a coroutine keeps stepping
 * until release. An amount of 0 means any amount and is sent as -1. After confirming, the
 * selection is cleared and the rows are redrawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class EntityInfoItemSidePanelUI : DraggablePanel {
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
    int currentAmount;
    /// <summary>
    /// +1 or -1 while a button is held, 0 otherwise; the hold coroutine reads it every frame.
    /// </summary>
    int pressingDirection = 0;
    /// <summary>
    /// Started on CoreManager, so it keeps running after this panel is disabled unless it is
    /// stopped here or in Close.
    /// </summary>
    Coroutine pressingCoroutine;

    public void Open(BuildingStorageData buildingStorageData) {
        if (this.buildingStorageData != null) {
            // Unsubscribes from the previous storage so reopening on another building leaves no
            // handler behind.
            this.buildingStorageData.onRulesChanged -= BuildingStorageData_onRulesChanged;
        }
        this.buildingStorageData = buildingStorageData;

        buildingStorageData.onRulesChanged += BuildingStorageData_onRulesChanged;

        selectedItemTypeIdHash.Clear();

        // Must come after the storage is assigned, because the clamp reads its capacity.
        ChangeAmount(0);
        DrawItems();

        Refresh();

        gameObject.SetActive(true);
    }

    void BuildingStorageData_onRulesChanged() {
        // Redraws rows when rules change so items that gained a rule become disabled; those items
        // leave the selection, the rest survives through the hash set.
        selectedItemTypeIdHash.RemoveWhere(id => buildingStorageData.HasPreparedRule(id));
        DrawItems();
        Refresh();
    }

    public override void Close() {
        if (buildingStorageData != null) {
            buildingStorageData.onRulesChanged -= BuildingStorageData_onRulesChanged;
            buildingStorageData = null;
        }

        // The coroutine runs on another object, so deactivating this panel alone would not stop
        // the stepping.
        pressingDirection = 0;
        if (pressingCoroutine != null) {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }
        pressingCoroutine = null;

        gameObject.SetActive(false);
    }

    void ClearItems() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelRowUI>();
        itemRows.Clear();
    }

    void DrawItems() {
        ClearItems();

        foreach (var info in Game.instance.codex.GetAlphabeticalResources()) {
            // Unavailable resources and the NON_GAME and _NONE categories are skipped.
            if (!info.isAvailable || info.category == Item.Category.NON_GAME || info.category == Item.Category._NONE) {
                continue;
            }

            EntityInfoItemSidePanelRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();
            // Types that already have a prepared rule get a disabled row that cannot be toggled.
            rowUI.Init(info.typeId, !buildingStorageData.HasPreparedRule(info.typeId));
            rowUI.onClick += SubInfo_onClick;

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
        // Walking every item type alphabetically puts the header names in alphabetical order
        // regardless of click order.
        foreach (var itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes()) {
            if (selectedItemTypeIdHash.Contains(itemTypeId)) {
                if (nameBld.Length != 0) {
                    nameBld.Append(", ");
                }
                nameBld.Append(itemTypeId.ToName());
            }
        }
        itemNameLbl.text = nameBld.Length > 0 ? nameBld.ToString() : LocalizationManager.GetTranslation("EntityInfoItemSidePanelHeader");
        currentAmountLbl.text = currentAmount == 0 ? LocalizationManager.GetTranslation("AnyAmount").ToUpper() : currentAmount.ToString();
        // Zero or one selected type uses the singular button label, two or more the plural.
        confirmButtonLbl.text = selectedItemTypeIdHash.Count < 2 ? LocalizationManager.GetTranslation("EntityInfoItemSidePanelAddRule") : LocalizationManager.GetTranslation("EntityInfoItemSidePanelAddRules");

        // Confirm is clickable only with at least one type selected.
        confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
    }

    void ChangeAmount(int change) {
        currentAmount += change;
        if (currentAmount < 0) {
            currentAmount = 0;
        }
        // Example: capacity 20 and amount 18 with a Shift step of +10 gives 28, which is clamped
        // to 20; going down, the value stops at 0.
        if (currentAmount > buildingStorageData.capacity) {
            currentAmount = buildingStorageData.capacity;
        }

        Refresh();
    }

    void StartPressChange(int direction) {
        pressingDirection = direction;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
            // The first step happens on press; Shift makes it 10.
            ChangeAmount(direction * 10);
        } else {
            ChangeAmount(direction);
        }
        // Stops any running hold coroutine so two can never step at once.
        if (pressingCoroutine != null) {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }
        pressingCoroutine = CoreManager.instance.StartCoroutine(UpdatePressingCo());
    }

    void StopPressChange() {
        pressingDirection = 0;
        if (pressingCoroutine != null) {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }
        pressingCoroutine = null;
    }

    IEnumerator UpdatePressingCo() {
        // After a 0.5 s delay it steps once per frame, 10 at a time while Shift is held, until
        // stopped.
        yield return new WaitForSeconds(0.5f);

        while (true) {
            ChangeAmount(pressingDirection * (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10 : 1));
            yield return null;
        }
    }

    public void OnMouseDownChangeAmountUp() {
        StartPressChange(1);
    }

    public void OnMouseUpChangeAmountUp() {
        StopPressChange();
    }

    public void OnMouseDownChangeAmountDown() {
        StartPressChange(-1);
    }

    public void OnMouseUpChangeAmountDown() {
        StopPressChange();
    }

    public void ClickClose() {
        Close();
    }

    public void ClickConfirm() {
        foreach (var itemTypeId in selectedItemTypeIdHash) {
            // Amount 0 is sent as -1.
            Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(buildingStorageData.entity as Building, itemTypeId, currentAmount == 0 ? -1 : currentAmount), Player.me);
        }

        // Clearing and redrawing resets the row toggles for the next selection.
        selectedItemTypeIdHash.Clear();
        DrawItems();
        Refresh();
    }
}
