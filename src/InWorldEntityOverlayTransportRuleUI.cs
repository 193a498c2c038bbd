/*
 * Shows an item icon that marks a transport rule on an entity, with one of four rule-type images
 * and an optional incoming or outgoing indicator group. All visuals are set once in Init from the
 * rule's type and direction, and there is no periodic refresh. Hovering builds a blacklist or
 * whitelist tooltip for the item, and clicking selects the entity's flag rules section. The entity
 * is kept as a plain Entity and is not cast to Building, unlike the building overlays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class InWorldEntityOverlayTransportRuleUI : InWorldEntityOverlayBaseUI {
    public Image iconImg;
    public GameObject blacklistFullImg;
    public GameObject blacklistStorageImg;
    public GameObject whitelistFullImg;
    public GameObject whitelistStorageImg;
    public GameObject outgoingIndicatorGrp;
    public GameObject incomingIndicatorGrp;

    /// <summary>
    /// Only entity is cleared in Deactivate. The item, type and direction keep their last values
    /// until the next Init.
    /// </summary>
    Entity entity;
    ItemID itemTypeId;
    TransportRuleType transportRuleType;
    TransportRuleDirection transportRuleDirection;

    public void Init(Entity entity, int priority, ItemID itemTypeId, TransportRuleType transportRuleType, TransportRuleDirection transportRuleDirection) {
        this.entity = entity;
        this.itemTypeId = itemTypeId;
        this.transportRuleType = transportRuleType;
        this.transportRuleDirection = transportRuleDirection;

        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        // Each image is enabled only when the type equals its value, so at most one shows. A type
        // matching none of the four leaves all of them hidden.
        blacklistFullImg.SetActive(transportRuleType == TransportRuleType.BLACKLIST_FULL);
        blacklistStorageImg.SetActive(transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
        whitelistFullImg.SetActive(transportRuleType == TransportRuleType.WHITELIST_FULL);
        whitelistStorageImg.SetActive(transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE);

        // _Unset hides both indicators. Any other direction enables only the matching group, so a
        // direction that is neither Outgoing nor Incoming also leaves both hidden.
        if (transportRuleDirection != TransportRuleDirection._Unset) {
            outgoingIndicatorGrp.SetActive(transportRuleDirection == TransportRuleDirection.Outgoing);
            incomingIndicatorGrp.SetActive(transportRuleDirection == TransportRuleDirection.Incoming);
        } else {
            outgoingIndicatorGrp.SetActive(false);
            incomingIndicatorGrp.SetActive(false);
        }

        base.Init(entity, priority);
    }

    public override void Activate() {
        base.Activate();
    }

    public override void Deactivate() {
        this.entity = null;

        base.Deactivate();
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        if (!ValidatePointerInteraction(eventData)) {
            return;
        }

        // flow stays empty for directions other than Outgoing and Incoming, so the formatted text
        // then has nothing in that slot.
        string flow = "";
        switch (transportRuleDirection) {
            case TransportRuleDirection.Outgoing:
                flow = "TransportRuleForExport".Loc();
                break;
            case TransportRuleDirection.Incoming:
                flow = "TransportRuleForImport".Loc();
                break;
        }
        switch (transportRuleType) {
            // Both blacklist types share one text, and only BLACKLIST_EXCEPTSTORAGE adds a space
            // and the except-storage phrase as the third argument. A type not listed in either
            // case shows no tooltip, but the base pointer-enter handler still runs.
            case TransportRuleType.BLACKLIST_FULL:
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                GameUI.instance.uiTooltip2UI.Activate(
                    this,
                    itemTypeId.ToName(),
                    "TransportRuleBlacklist".Loc().FormatString(
                        flow,
                        itemTypeId.ToName(),
                        transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE ? " " + "TransportRuleExceptStorage".Loc() : ""
                    ).ParseGameText()
                );
                break;
            // Both whitelist types share one text, and only WHITELIST_ONLY_STORAGE adds a space
            // and the only-storage phrase as the third argument.
            case TransportRuleType.WHITELIST_FULL:
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                GameUI.instance.uiTooltip2UI.Activate(
                    this,
                    itemTypeId.ToName(),
                    "TransportRuleWhitelist".Loc().FormatString(
                        flow,
                        itemTypeId.ToName(),
                        transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE ? " " + "TransportRuleOnlyStorage".Loc() : ""
                    ).ParseGameText()
                );
                break;
        }
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData) {
        if (!ValidatePointerInteraction(eventData)) {
            return;
        }
        if (!ValidatePointerClick(eventData)) {
            return;
        }

        GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section.FLAG_RULES);
        base.OnPointerDown(eventData);
    }
}
