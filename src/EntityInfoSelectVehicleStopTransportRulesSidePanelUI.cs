/*
 * Side panel that shows and edits the transport rules of one stop on a boat's or train's route.
 * Open fills in the intro and section texts, subscribes to the stop's rules-updated event, and
 * draws four sections: full bans, bans except storage, full allows and storage-only allows. Each
 * section's rows come from the stop's item lists, sorted by display name, with the section's add
 * button kept after them. Any rule update redraws everything. The add buttons open the
 * resource-type picker for their rule type, and Close unsubscribes, closes that picker and hides
 * the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class EntityInfoSelectVehicleStopTransportRulesSidePanelUI : DraggablePanel {
    public TextMeshProUGUI descriptionLbl;

    [Header("Full Ban Rules")]
    public Transform banFullRowHolder;
    public TextMeshProUGUI banFullMessageLbl;
    public Button banFullAddRuleBtn;

    [Header("Ban Except Storage Rules")]
    public Transform banExceptStorageRowHolder;
    public TextMeshProUGUI banExceptStorageMessageLbl;
    public Button banExceptStorageAddRuleBtn;

    [Header("Allowed Rules")]
    public Transform allowedFullRowHolder;
    public TextMeshProUGUI allowedFullStorageMessageLbl;
    public Button allowedFullAddRuleBtn;

    [Header("Allowed Only Storage Rules")]
    public Transform allowedOnlyStorageRowHolder;
    public TextMeshProUGUI allowedOnlyStorageMessageLbl;
    public Button allowedOnlyStorageAddRuleBtn;

    TransportBoat boat;
    Train train;
    /// <summary>
    /// Passed on unchanged to the resource-type picker.
    /// </summary>
    bool isModifyingRoute;
    VehicleStop vehicleStop;

    List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI> banFullRows = new List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
    List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI> banExceptStorageRows = new List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
    List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI> allowedFullRows = new List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
    List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI> allowedOnlyStorageRows = new List<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();

    List<ItemID> orderItemTypeIds = new List<ItemID>();

    public void Open(TransportBoat boat, Train train, bool isModifyingRoute, VehicleStop vehicleStop) {
        this.boat = boat;
        this.train = train;
        this.isModifyingRoute = isModifyingRoute;
        this.vehicleStop = vehicleStop;
        // Must be paired with Close, which removes this handler.
        this.vehicleStop.onTransportRulesUpdated += VehicleStop_onTransportRulesUpdated;

        if(boat != null) {
            // The [vh] and [bd] markers in the template become the vehicle and building names
            // before game-text parsing.
            descriptionLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesIntro").Replace("[vh]", boat.GetName()).Replace("[bd]", vehicleStop.building.GetName()).ParseGameText();
        }
        else if(train != null) {
            descriptionLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesIntro").Replace("[vh]", train.GetName()).Replace("[bd]", vehicleStop.building.GetName()).ParseGameText();
        }

        banFullMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesBlacklistDesc");
        banExceptStorageMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesBlacklistExcStorageDesc");
        allowedFullStorageMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesWhitelistDesc");
        allowedOnlyStorageMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesWhitelistStorageOnlyDesc");

        Draw();

        base.gameObject.SetActive(true);
    }

    private void VehicleStop_onTransportRulesUpdated(VehicleStop obj) {
        Draw();
    }

    private void Building_onTransportRulesUpdated(Building obj) {
        Draw();
    }

    /// <summary>
    /// The picker gets the same vehicle, stop and route flag, plus the chosen rule type.
    /// </summary>
    void OnAddRule(TransportRuleType transportRuleType) {
        GameUI.instance.entityInfoPanel2UI.OpenSelectVehicleStopTransportRuleResourceTypeSidePanel(boat, train, isModifyingRoute, vehicleStop, transportRuleType);
    }

    void ClearRules() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
        banFullRows.Clear();
        banExceptStorageRows.Clear();
        allowedFullRows.Clear();
        allowedOnlyStorageRows.Clear();
    }

    /// <summary>
    /// Rebuilds every section from scratch. ResetItems first returns the pooled rule rows, so rows
    /// from earlier draws don't pile up.
    /// </summary>
    void Draw() {
        ClearRules();

        // contains records whether any ban rule exists and containsOnly whether any allow rule
        // exists; together they decide which add buttons stay visible at the end.
        var contains = false;
        var containsOnly = false;

        // One scratch list is reused for every section, so it is cleared before each fill.
        orderItemTypeIds.Clear();

        foreach (var itemTypeId in vehicleStop.bannedFullItemTypeIds) {
            orderItemTypeIds.Add(itemTypeId);
        }

        // Items are ordered by display name through string comparison, so the row order doesn't
        // depend on the order of the stop's collection.
        orderItemTypeIds.Sort((ItemID item1, ItemID item2) => { return item1.ToName().CompareTo(item2.ToName()); });

        foreach (var itemTypeId in orderItemTypeIds) {
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
            rowUI.Init(boat, train, vehicleStop, itemTypeId, TransportRuleType.BLACKLIST_FULL);
            rowUI.Activate(banFullRowHolder);
            banFullRows.Add(rowUI);
            contains = true;
        }
        // Moves the add button to the end of its parent's children, after any rows just placed
        // under the same parent.
        banFullAddRuleBtn.transform.SetAsLastSibling();

        orderItemTypeIds.Clear();

        foreach (var itemTypeId in vehicleStop.bannedExceptStorageItemTypeIds) {
            orderItemTypeIds.Add(itemTypeId);
        }

        orderItemTypeIds.Sort((ItemID item1, ItemID item2) => { return item1.ToName().CompareTo(item2.ToName()); });

        foreach(var itemTypeId in orderItemTypeIds) {
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
            rowUI.Init(boat, train, vehicleStop, itemTypeId, TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
            rowUI.Activate(banExceptStorageRowHolder);
            banExceptStorageRows.Add(rowUI);
            contains = true;
        }
        banExceptStorageAddRuleBtn.transform.SetAsLastSibling();

        // The allow lists are checked for null before use, while the ban lists are read directly.
        if (vehicleStop.allowedFullItemTypeIds != null) {
            orderItemTypeIds.Clear();

            foreach (var itemTypeId in vehicleStop.allowedFullItemTypeIds) {
                orderItemTypeIds.Add(itemTypeId);
            }

            orderItemTypeIds.Sort((ItemID item1, ItemID item2) => { return item1.ToName().CompareTo(item2.ToName()); });

            foreach (var itemTypeId in orderItemTypeIds) {
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
                rowUI.Init(boat, train, vehicleStop, itemTypeId, TransportRuleType.WHITELIST_FULL);
                rowUI.Activate(allowedFullRowHolder);
                allowedFullRows.Add(rowUI);
                containsOnly = true;
            }
        }
        allowedFullAddRuleBtn.transform.SetAsLastSibling();

        if (vehicleStop.allowedOnlyStorageItemTypeIds != null) {
            orderItemTypeIds.Clear();

            foreach (var itemTypeId in vehicleStop.allowedOnlyStorageItemTypeIds) {
                orderItemTypeIds.Add(itemTypeId);
            }

            orderItemTypeIds.Sort((ItemID item1, ItemID item2) => { return item1.ToName().CompareTo(item2.ToName()); });

            foreach (var itemTypeId in orderItemTypeIds) {
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectVehicleStopTransportRulesSidePanelRowUI>();
                rowUI.Init(boat, train, vehicleStop, itemTypeId, TransportRuleType.WHITELIST_ONLY_STORAGE);
                rowUI.Activate(allowedOnlyStorageRowHolder);
                allowedOnlyStorageRows.Add(rowUI);
                containsOnly = true;
            }
        }
        allowedOnlyStorageAddRuleBtn.transform.SetAsLastSibling();

        // Bans and allows are offered one kind at a time: any allow rule hides both ban add
        // buttons, and any ban rule hides both allow add buttons. With one full ban and no allows,
        // the ban buttons stay and the allow buttons hide; with neither kind, all four show.
        banFullAddRuleBtn.gameObject.SetActive(!containsOnly);
        banExceptStorageAddRuleBtn.gameObject.SetActive(!containsOnly);
        allowedFullAddRuleBtn.gameObject.SetActive(!contains);
        allowedOnlyStorageAddRuleBtn.gameObject.SetActive(!contains);
    }

    /// <summary>
    /// The null check keeps a second Close from failing after vehicleStop has been cleared.
    /// </summary>
    public override void Close() {
        if(vehicleStop != null) {
            vehicleStop.onTransportRulesUpdated -= VehicleStop_onTransportRulesUpdated;
        }

        boat = null;
        train = null;
        vehicleStop = null;

        // The resource-type picker works on this stop, so it is closed along with this panel.
        GameUI.instance.entityInfoPanel2UI.CloseSelectVehicleStopTransportRuleResourceTypeSidePanel();

        base.gameObject.SetActive(false);
    }

    public void ClickAddBanFullRule() {
        OnAddRule(TransportRuleType.BLACKLIST_FULL);
    }

    public void ClickAddBanExceptStorageRule() {
        OnAddRule(TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
    }

    public void ClickAddAllowedFullRule() {
        OnAddRule(TransportRuleType.WHITELIST_FULL);
    }

    public void ClickAddAllowedOnlyStorageRule() {
        OnAddRule(TransportRuleType.WHITELIST_ONLY_STORAGE);
    }

    public void ClickClose() {
        Close();
    }
}
