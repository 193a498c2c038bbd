/*
 * Side panel for picking item types to add to one building's transport rule, for a given rule type
 * and direction. Open subscribes to the building's rule-update event, sets the header, then calls
 * DrawItems and Refresh. DrawItems rebuilds the preset rows and item rows from the asset pool, and
 * Refresh updates the summary text and confirm button from the shared selection set. Item and
 * preset clicks change that set, and then the rows and summary are redrawn. ClickConfirm records
 * one add-rule command per selected id. Close removes the event subscription.
 */
using System.Collections.Generic;
using System;
using System.Text;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntitySelectBuildingTransportRuleSidePanelUI : DraggablePanel {
    [Header("Presets")]
    public Transform presetRowHolder;
    /// <summary>
    /// Preset rows currently drawn, rebuilt on each DrawItems.
    /// </summary>
    List<EntityInfoItemSidePanelPresetRowUI> presetRows = new List<EntityInfoItemSidePanelPresetRowUI>();

    [Header("Items")]
    public Transform rowHolder;
    List<EntityInfoItemSidePanelRowUI> itemRows = new List<EntityInfoItemSidePanelRowUI>();
    /// <summary>
    /// Maps each drawn item row by type id, so a preset click can check that an item has a row and
    /// whether that row is enabled.
    /// </summary>
    Dictionary<ItemID, EntityInfoItemSidePanelRowUI> itemRowDict = new Dictionary<ItemID, EntityInfoItemSidePanelRowUI>(ItemIDComparer.instance);

    public TextMeshProUGUI headerLbl;
    public TextMeshProUGUI itemNameLbl;
    public TextMeshProUGUI confirmButtonLbl;
    public Button confirmBtn;

    Building building;
    TransportRuleType transportRuleType;
    TransportRuleDirection transportRuleDirection;

    int currentAmount;

    /// <summary>
    /// The current selection, kept across redraws. It may hold the _ALL_ITEMS id, which stands for
    /// every item. It is emptied by a preset click that matches the current selection, by
    /// confirming, and otherwise only by item clicks; Open does not clear it.
    /// </summary>
    HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);

    /// <summary>
    /// List order sets the order of the preset rows; the ALL preset is left out for WHITELIST_FULL
    /// rules.
    /// </summary>
    List<ItemGroupPreset> itemGroupPresets = new List<ItemGroupPreset>() {
        ItemGroupPreset.residenceLevel1,
        ItemGroupPreset.residenceLevel2,
        ItemGroupPreset.residenceLevel3,
        ItemGroupPreset.fuel,
        ItemGroupPreset.all,
    };

    /// <summary>
    /// Reused by Refresh on every call to build the selected-names text.
    /// </summary>
    StringBuilder nameBld = new StringBuilder();

    #region Main
    /// <summary>
    /// The handler is removed from the previous building first, so a panel reopened for another
    /// building stops redrawing on the old building's updates. A null building is accepted: nothing
    /// is subscribed, and every item row is drawn with its rule flag false.
    /// </summary>
    public void Open(Building building, TransportRuleType transportRuleType, TransportRuleDirection transportRuleDirection) {
        if (this.building != null) {
            this.building.onTransportRulesUpdated -= Building_onTransportRulesUpdated;
        }
        this.building = building;
        if (building != null) {
            building.onTransportRulesUpdated += Building_onTransportRulesUpdated;
        }

        this.transportRuleType = transportRuleType;
        this.transportRuleDirection = transportRuleDirection;

        // Any other rule type keeps whatever header text was set before.
        switch (transportRuleType) {
            case TransportRuleType.BLACKLIST_FULL:
                headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesBlacklistHeader");
                break;
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesBlacklistExcStorageHeader");
                break;
            case TransportRuleType.WHITELIST_FULL:
                headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesWhitelistHeader");
                break;
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesWhitelistStorageOnlyHeader");
                break;
            default: break;
        }

        DrawItems();
        Refresh();

        gameObject.SetActive(true);
    }

    void Flag_onTransportRulesUpdated(Flag flag) {
        DrawItems();
    }

    /// <summary>
    /// Redraws whenever the building's rules change, so the per-item rule flags follow the new rule
    /// sets.
    /// </summary>
    void Building_onTransportRulesUpdated(Building building) {
        DrawItems();
    }

    public override void Close() {
        if(building != null) {
            building.onTransportRulesUpdated -= Building_onTransportRulesUpdated;
            building = null;
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns every pooled row of both types before the lists and map are emptied, so DrawItems
    /// always starts from zero rows.
    /// </summary>
    void ClearItems() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelPresetRowUI>();

        presetRows.Clear();
        itemRows.Clear();
        itemRowDict.Clear();
    }

    /// <summary>
    /// Fully rebuilds both row lists on every call. An item row's toggle comes only from the
    /// selection set, so calling this is also how selection changes reach the rows.
    /// </summary>
    void DrawItems() {

        ClearItems();

        foreach (ItemGroupPreset itemGroupPreset in itemGroupPresets) {
            if (transportRuleType == TransportRuleType.WHITELIST_FULL && itemGroupPreset.type == ItemGroupPreset.Type.ALL) {
                continue;
            }

            EntityInfoItemSidePanelPresetRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelPresetRowUI>();
            row.Init(itemGroupPreset);
            row.onClick += SubInfo0_onClick;
            row.Activate(presetRowHolder);

            presetRows.Add(row);
        }

        // Set only when a building is present; with no building it stays false for every row.
        bool isItemOnRule = false;
        foreach (ResourceInfo resource in Game.instance.codex.GetAlphabeticalResources()) {
            // Skips unavailable resources and those in the NON_GAME or _NONE categories, so they
            // never get a row and cannot be picked through a preset.
            if (resource.isAvailable == false || resource.category == Item.Category.NON_GAME || resource.category == Item.Category._NONE) {
                continue;
            }

            EntityInfoItemSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();

            if (building != null) {
                // The flag is true only when the item is in no banned set and no allowed set for
                // this direction, and no _ALL_ITEMS wildcard covers it. Allowed sets may be null
                // and then count as empty. Banned sets are read directly, so they must exist. For
                // the storage-related rule types, an _ALL_ITEMS entry in the except-storage ban or
                // the only-storage allow set also makes it false. The other types ignore those two
                // wildcards: e.g. for BLACKLIST_FULL, an _ALL_ITEMS entry only in
                // outgoingBannedExceptStorageItemTypeIds still leaves the flag true.
                if (transportRuleDirection == TransportRuleDirection.Outgoing) {
                    if (transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE || transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE) {
                        isItemOnRule = building.outgoingBannedFullItemTypeIds.Contains(resource.typeId) == false
                            && building.outgoingBannedExceptStorageItemTypeIds.Contains(resource.typeId) == false
                            && building.outgoingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false
                            && building.outgoingBannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS) == false
                            && (building.outgoingAllowedFullItemTypeIds == null || building.outgoingAllowedFullItemTypeIds.Contains(resource.typeId) == false)
                            && (building.outgoingAllowedOnlyStorageItemTypeIds == null || building.outgoingAllowedOnlyStorageItemTypeIds.Contains(resource.typeId) == false)
                            && (building.outgoingAllowedFullItemTypeIds == null || building.outgoingAllowedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false)
                            && (building.outgoingAllowedOnlyStorageItemTypeIds == null || building.outgoingAllowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS) == false);
                    } else {
                        isItemOnRule = building.outgoingBannedFullItemTypeIds.Contains(resource.typeId) == false
                            && building.outgoingBannedExceptStorageItemTypeIds.Contains(resource.typeId) == false
                            && building.outgoingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false
                            && (building.outgoingAllowedFullItemTypeIds == null || building.outgoingAllowedFullItemTypeIds.Contains(resource.typeId) == false)
                            && (building.outgoingAllowedOnlyStorageItemTypeIds == null || building.outgoingAllowedOnlyStorageItemTypeIds.Contains(resource.typeId) == false)
                            && (building.outgoingAllowedFullItemTypeIds == null || building.outgoingAllowedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false);
                    }
                } else if (transportRuleDirection == TransportRuleDirection.Incoming) {
                    // Same test as the outgoing branch, applied to the building's incoming sets.
                    if (transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE || transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE) {
                        isItemOnRule = building.incomingBannedFullItemTypeIds.Contains(resource.typeId) == false
                            && building.incomingBannedExceptStorageItemTypeIds.Contains(resource.typeId) == false
                            && building.incomingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false
                            && building.incomingBannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS) == false
                            && (building.incomingAllowedFullItemTypeIds == null || building.incomingAllowedFullItemTypeIds.Contains(resource.typeId) == false)
                            && (building.incomingAllowedOnlyStorageItemTypeIds == null || building.incomingAllowedOnlyStorageItemTypeIds.Contains(resource.typeId) == false)
                            && (building.incomingAllowedFullItemTypeIds == null || building.incomingAllowedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false)
                            && (building.incomingAllowedOnlyStorageItemTypeIds == null || building.incomingAllowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS) == false);
                    } else {
                        isItemOnRule = building.incomingBannedFullItemTypeIds.Contains(resource.typeId) == false
                            && building.incomingBannedExceptStorageItemTypeIds.Contains(resource.typeId) == false
                            && building.incomingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false
                            && (building.incomingAllowedFullItemTypeIds == null || building.incomingAllowedFullItemTypeIds.Contains(resource.typeId) == false)
                            && (building.incomingAllowedOnlyStorageItemTypeIds == null || building.incomingAllowedOnlyStorageItemTypeIds.Contains(resource.typeId) == false)
                            && (building.incomingAllowedFullItemTypeIds == null || building.incomingAllowedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) == false);
                    }
                }
            }

            row.Init(resource.typeId, isItemOnRule);
            row.onClick += SubInfo_onClick;
            // A selected _ALL_ITEMS id toggles on every drawn row, even though no row has that id.
            if (selectedItemTypeIdHash.Contains(resource.typeId) || selectedItemTypeIdHash.Contains(ItemID._ALL_ITEMS)) {
                row.SetToggled(true);
            }
            row.Activate(rowHolder);
            
            itemRows.Add(row);
            // Indexer assignment, so a repeated type id keeps the last row instead of throwing.
            itemRowDict[resource.typeId] = row;

        }
    }

    /// <summary>
    /// Toggles one item in or out of the selection. If _ALL_ITEMS is selected, clicking an item
    /// adds that item alongside it and does not remove the wildcard.
    /// </summary>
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

    /// <summary>
    /// A preset acts as a toggle. If the selection already equals the preset, the selection is
    /// emptied; otherwise it is replaced by the preset. itemTypeIds[0] requires every preset to
    /// have at least one id.
    /// </summary>
    void SubInfo0_onClick(EntityInfoItemSidePanelPresetRowUI rowUI) {
        bool wasCurrentStateMatchingThePreset;
        if(rowUI.itemGroupPreset.itemTypeIds[0] == ItemID._ALL_ITEMS) {
            // All item presets is just _ALL_ITEMS
            wasCurrentStateMatchingThePreset = selectedItemTypeIdHash.Contains(ItemID._ALL_ITEMS);
        } else {
            // An exact match needs the same count and every preset id present; e.g. preset {A,B}
            // matches selection {A,B} but not {A} or {A,B,C}.
            wasCurrentStateMatchingThePreset = selectedItemTypeIdHash.Count == rowUI.itemGroupPreset.itemTypeIds.Count;
            if (wasCurrentStateMatchingThePreset) {
                foreach (ItemID itemTypeId in rowUI.itemGroupPreset.itemTypeIds) {
                    if (!selectedItemTypeIdHash.Contains(itemTypeId)) {
                        wasCurrentStateMatchingThePreset = false;
                        break;
                    }
                }
            }
        }

        selectedItemTypeIdHash.Clear();
        if (!wasCurrentStateMatchingThePreset) {
            if (rowUI.itemGroupPreset.itemTypeIds[0] == ItemID._ALL_ITEMS) {
                // All item presets is just _ALL_ITEMS
                selectedItemTypeIdHash.Add(ItemID._ALL_ITEMS);
            } else {
                foreach (ItemID itemTypeId in rowUI.itemGroupPreset.itemTypeIds) {
                    // Only ids that have a drawn, enabled row are added; ids skipped in DrawItems
                    // or on disabled rows are left out.
                    if (itemRowDict.ContainsKey(itemTypeId) && itemRowDict[itemTypeId].isEnabled) {
                        selectedItemTypeIdHash.Add(itemTypeId);
                    }
                }
            }
        } 

        // Redraw is needed because DrawItems never turns a row's toggle off; a fresh set of rows
        // reflects the replaced selection.
        DrawItems();

        Refresh();
    }

    /// <summary>
    /// Sets the summary label: the all-items name when _ALL_ITEMS is selected, otherwise the
    /// selected names joined by ", ", or a prompt when nothing is selected. It then sets the
    /// confirm label and whether the button is enabled.
    /// </summary>
    void Refresh() {
        nameBld.Clear();
        if (selectedItemTypeIdHash.Contains(ItemID._ALL_ITEMS)) {
            nameBld.Append(LocalizationManager.GetTranslation("Item_255_Name"));
        } else {
            // Walks the codex's alphabetical list instead of the hash set, so the names appear in
            // a stable alphabetical order whatever order they were clicked in.
            foreach (ItemID itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes()) {
                if (selectedItemTypeIdHash.Contains(itemTypeId)) {
                    if (nameBld.Length > 0) {
                        nameBld.Append(", ");
                    }
                    nameBld.Append(itemTypeId.ToName());
                }
            }
        }
        itemNameLbl.text = nameBld.Length > 0 ? nameBld.ToString() : LocalizationManager.GetTranslation("EntityInfoSelectResources");

        switch (transportRuleType) {
            case TransportRuleType.BLACKLIST_FULL:
                // The plural text is used for two or more ids, or for _ALL_ITEMS even when it is
                // the only id.
                confirmButtonLbl.text = (selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains(ItemID._ALL_ITEMS)) ? LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistConfirm"); ;
                break;
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                confirmButtonLbl.text = (selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains(ItemID._ALL_ITEMS)) ? LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistExcStorageConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistExcStorageConfirm");
                break;
            case TransportRuleType.WHITELIST_FULL:
                confirmButtonLbl.text = (selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains(ItemID._ALL_ITEMS)) ? LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistConfirm");
                break;
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                confirmButtonLbl.text = (selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains(ItemID._ALL_ITEMS)) ? LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistStorageOnlyConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistStorageOnlyConfirm");
                break;
        }

        // Confirm is only clickable with at least one selected id.
        confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
    }
    #endregion

    #region Buttons
    public void ClickClose() {
        Close();
    }

    public void ClickConfirm() {
        // One command per id, sent in the hash set's enumeration order; a selected _ALL_ITEMS id
        // goes out as a single command carrying that id.
        foreach (ItemID itemTypeId in selectedItemTypeIdHash) {
            Game.instance.RecordUserCommand(new AddBuildingTransportRuleUserCommand(building, itemTypeId, transportRuleType, transportRuleDirection), Player.me);
        }

        // Clears before redrawing, so rows pick up rule changes already applied and no row still
        // shows the dropped selection.
        selectedItemTypeIdHash.Clear();
        DrawItems();
        Refresh();
    }
    #endregion
}
