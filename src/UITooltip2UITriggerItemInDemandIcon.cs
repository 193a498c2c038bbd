/*
 * Shows a tooltip for a demand icon, worded from the icon's urgent-demand and en-route counts, and
 * selects the icon's item or category in the storage grid on click. The tooltip subject is the
 * first value that is not _NONE among item type, category, natural resource, animal and misc
 * category. Only the item and category subjects carry the built text.
 */
using I2.Loc;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemInDemandIcon : UITooltip2UITrigger, IPointerEnterHandler
{
    public ItemInDemandIconUI itemIDemandIconUI;

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Refresh(null);
    }

    /// <summary>
    /// Refresh is virtual and takes an optional builder, so a subclass can pass one that already
    /// holds text and have these lines appended after it.
    /// </summary>
    protected virtual void Refresh(StringBuilder str = null)
    {
        if (str == null)
        {
            str = new StringBuilder();
        }
        if (this.itemIDemandIconUI.urgentDemandCount > 0)
        {
            // The subject name is the item type when one is set, otherwise the category, and the
            // same rule is used in the en-route line.
            str.AppendFormat(LocalizationManager.GetTranslation("Tooltip_ResourceDemand", true, 0, true, false, null, null), (this.itemIDemandIconUI.itemTypeId == ItemID._NONE) ? CustomEnumExt.ToName(this.itemIDemandIconUI.itemCategory) : CustomEnumExt.ToName(this.itemIDemandIconUI.itemTypeId));
        }
        if (this.itemIDemandIconUI.enRouteCount > 0)
        {
            // A line break is added only when text is already there, so an en-route line on its
            // own has no blank line above it.
            if (str.Length > 0)
            {
                str.AppendLine();
            }
            str.AppendFormat(LocalizationManager.GetTranslation("Tooltip_ResourceEnRoute", true, 0, true, false, null, null), this.itemIDemandIconUI.enRouteCount, (this.itemIDemandIconUI.itemTypeId == ItemID._NONE) ? CustomEnumExt.ToName(this.itemIDemandIconUI.itemCategory) : CustomEnumExt.ToName(this.itemIDemandIconUI.itemTypeId));
        }
        // The built text is only shown for the item and category cases. Natural resource, animal
        // and misc subjects show their default tooltip, and if everything is _NONE no tooltip is
        // activated.
        if (this.itemIDemandIconUI.itemTypeId != ItemID._NONE)
        {
            GameUI.instance.uiTooltip2UI.Activate(this, this.itemIDemandIconUI.itemTypeId, str.ToString().ParseGameText());
        }
        else if (this.itemIDemandIconUI.itemCategory != Item.Category._NONE)
        {
            GameUI.instance.uiTooltip2UI.Activate(this, this.itemIDemandIconUI.itemCategory, str.ToString().ParseGameText());
        }
        else if (this.itemIDemandIconUI.naturalResourceId != NaturalResourceID._NONE)
        {
            GameUI.instance.uiTooltip2UI.Activate(this, this.itemIDemandIconUI.naturalResourceId);
        }
        else if (this.itemIDemandIconUI.animalId != AnimalID._NONE)
        {
            GameUI.instance.uiTooltip2UI.Activate(this, this.itemIDemandIconUI.animalId);
        }
        else if (this.itemIDemandIconUI.miscCategoryId != Game.MiscellaneousCategory._NONE)
        {
            GameUI.instance.uiTooltip2UI.Activate(this, this.itemIDemandIconUI.miscCategoryId);
        }
    }

    /// <summary>
    /// A click does something only for an item type or a category; the other subject kinds have no
    /// grid selection here.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        if (this.itemIDemandIconUI.itemTypeId != ItemID._NONE)
        {
            GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectResource(this.itemIDemandIconUI.itemTypeId);
        }
        else if (this.itemIDemandIconUI.itemCategory != Item.Category._NONE)
        {
            GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectItemCategory(this.itemIDemandIconUI.itemCategory);
        }
    }
}
