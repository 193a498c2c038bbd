/*
 * One rule icon inside a flag marker. It shows the item's sprite with a badge for the rule kind,
 * explains the rule in a tooltip on hover, and opens the flag's rules section on click.
 * InWorldFlagOverlayHolderUI.GetOverlays takes it from the pool and calls Init, the holder's
 * Redraw activates it, and Deactivate drops the flag reference before it goes back to the pool.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldFlagOverlayTransportRuleUI : InWorldEntityOverlayBaseUI
{
    public Image iconImg;
    public GameObject blacklistFullImg;
    public GameObject blacklistStorageImg;
    public GameObject whitelistFullImg;
    public GameObject whitelistStorageImg;
    
    private Flag flag;
    private ItemID itemTypeId;
    private TransportRuleType transportRuleType;

    public void Init(Entity entity, int priority, ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        // flag becomes null when the entity is not a Flag.
        flag = entity as Flag;
        this.itemTypeId = itemTypeId;
        this.transportRuleType = transportRuleType;
        
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
        
        // At most one badge is active: the one matching the rule kind.
        blacklistFullImg.SetActive(transportRuleType == TransportRuleType.BLACKLIST_FULL);
        blacklistStorageImg.SetActive(transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
        whitelistFullImg.SetActive(transportRuleType == TransportRuleType.WHITELIST_FULL);
        whitelistStorageImg.SetActive(transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE);
        
        base.Init(entity, priority);
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        flag = null;
        
        base.Deactivate();
    }
    
    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (ValidatePointerInteraction(eventData) == false)
        {
            return;
        }
        
        // The item name is the tooltip title. The body is the translated rule template with the
        // item name filled in, and the ternary picks the key within each pair of rule kinds. Any
        // other rule kind shows no tooltip but still reaches base.OnPointerEnter.
        switch(transportRuleType)
        {
            case TransportRuleType.BLACKLIST_FULL:
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId.ToName(), ReusableData.FormatString(LocalizationManager.GetTranslation(transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE ? "BlacklistRuleExceptStorage" : "BlacklistRuleFull"), itemTypeId.ToName()).ParseGameText());
                break;
            case TransportRuleType.WHITELIST_FULL:
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId.ToName(), ReusableData.FormatString(LocalizationManager.GetTranslation(transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE ? "WhitelistRuleStorageOnly" : "WhitelistRuleFull"), itemTypeId.ToName()).ParseGameText());
                break;
        }

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (ValidatePointerInteraction(eventData) == false)
        {
            return;
        }

        if (ValidatePointerClick(eventData) == false)
        {
            return;
        }
    
        // Clicking an icon opens the flag at its rules section, whereas a click on the holder uses
        // the _AUTO section.
        GameUI.instance.SelectEntity(flag, EntityInfo2PanelUI.Section.FLAG_RULES);
        
        base.OnPointerDown(eventData);
    }
}
