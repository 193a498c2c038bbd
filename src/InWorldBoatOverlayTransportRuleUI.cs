/*
 * Icon for a single transport rule on a boat. It shows the item's sprite plus one of four marker
 * images chosen by the rule type. Hovering shows a localized tooltip describing the rule, and a
 * left click in select mode selects the boat on its FLAG_RULES section. Init must run before hover
 * or click, since both read the fields it sets.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InWorldBoatOverlayTransportRuleUI : InWorldEntityOverlayBaseUI
{
    private TransportBoat boat;
    private ItemID itemTypeId;
    private TransportRuleType transportRuleType;

    public Image iconImg;
    public GameObject blacklistFullImg, blacklistStorageImg, whitelistFullImg, whitelistStorageImg;
    
    public void Init(Entity entity, int priority, ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        this.boat = entity as TransportBoat;
        this.itemTypeId = itemTypeId;
        this.transportRuleType = transportRuleType;

        this.iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        // Each marker is tied to one rule type, so at most one marker is active; a rule type
        // outside these four leaves all markers hidden.
        this.blacklistFullImg.SetActive(transportRuleType == TransportRuleType.BLACKLIST_FULL);
        this.blacklistStorageImg.SetActive(transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
        this.whitelistFullImg.SetActive(transportRuleType == TransportRuleType.WHITELIST_FULL);
        this.whitelistStorageImg.SetActive(transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE);

        base.Init(entity, priority);
    }

    // UI stuffs:
    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {

        // Only the boat reference is dropped; the item ID and rule type keep their values until
        // the next Init.
        this.boat = null;
        base.Deactivate();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData))
        {
            return;
        }

        // The tooltip title is the item name. The body is a localized template, chosen by the rule
        // type, filled with the same name and parsed as game text. Each pair of types shares a
        // branch, and the ternary picks that type's key.
        switch (transportRuleType)
        {
            case TransportRuleType.BLACKLIST_FULL:
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                GameUI.instance.uiTooltip2UI.Activate(this, this.itemTypeId.ToName(), ReusableData.FormatString(LocalizationManager.GetTranslation(transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE ? "BlacklistRuleExceptStorage" : "BlacklistRuleFull"), this.itemTypeId.ToName()).ParseGameText());
                break;
            case TransportRuleType.WHITELIST_FULL:
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                GameUI.instance.uiTooltip2UI.Activate(this, this.itemTypeId.ToName(), ReusableData.FormatString(LocalizationManager.GetTranslation(transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE ? "WhitelistRuleStorageOnly" : "WhitelistRuleFull"), this.itemTypeId.ToName()).ParseGameText());
                break;
        }

        base.OnPointerEnter(eventData);
    }


    #region Input ==================================
    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData))
        {
            return;
        }

        if (!ValidatePointerClick(eventData))
        {
            return;
        }

        GameUI.instance.SelectEntity(boat, EntityInfo2PanelUI.Section.FLAG_RULES);
        base.OnPointerDown(eventData);
    }
    #endregion

}
