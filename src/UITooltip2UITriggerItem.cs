/*
 * Shows a tooltip for an icon by reading the name of the texture or sprite on the same object, and
 * a click on it jumps to what that name points to. On pointer enter, the first four characters of
 * the name choose the kind (item, category, natural resource, tech or misc). The text from index 5
 * onward is parsed into the matching id, stored in one of five fields and passed to the shared
 * tooltip. OnPointerDown reads those fields back, so a click acts only on what the latest pointer
 * enter recorded.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITooltip2UITriggerItem : UITooltip2UITrigger, IPointerEnterHandler
{
    /// <summary>
    /// After each pointer enter, at most one of these five fields holds a value other than _NONE,
    /// and that one tells OnPointerDown what to select.
    /// </summary>
    private ItemID itemTypeId;
    private Item.Category itemCategory;
    private TechID techTypeId;
    private NaturalResourceID naturalResourceTypeId;
    private Game.MiscellaneousCategory miscellaneousCategory;

    public void OnPointerEnter(PointerEventData eventData)
    {
        string str = "";
        // Reset every field first so an id from an earlier hover cannot steer the next click.
        itemTypeId = ItemID._NONE;
        itemCategory = Item.Category._NONE;
        techTypeId = TechID._NONE;
        naturalResourceTypeId = NaturalResourceID._NONE;
        miscellaneousCategory = Game.MiscellaneousCategory._NONE;
        RawImage component = GetComponent<RawImage>();
        // A RawImage with a texture wins over an Image sprite; if neither is found, str stays
        // empty and no tooltip is shown.
        if (component != null && component.texture != null)
        {
            str = component.texture.name;
        }
        else
        {
            Image image2 = GetComponent<Image>();
            if (image2 != null)
            {
                str = image2.sprite.name;
            }
        }
        // Names of four or fewer characters are ignored. One character after the prefix is
        // skipped, so "item_12" gives prefix "item" and Substring(5) "12", which becomes ItemID
        // 12.
        if (str.Length > 4)
        {
            string str2 = str.Substring(0, 4);
            if (str2 != "item")
            {
                if (str2 != "cate")
                {
                    if (str2 == "natu")
                    {
                        // Natural resource and misc suffixes are numeric and go through int.Parse,
                        // while tech and category suffixes go through EnumUtil.ParseEnum.
                        naturalResourceTypeId = (NaturalResourceID) int.Parse(str.Substring(5));
                        GameUI.instance.uiTooltip2UI.Activate(this, naturalResourceTypeId);
                    }
                    else if (str2 == "tech")
                    {
                        techTypeId = EnumUtil.ParseEnum<TechID>(str.Substring(5));
                        GameUI.instance.uiTooltip2UI.Activate(this, techTypeId, "");
                    }
                    else if (str2 == "misc")
                    {
                        miscellaneousCategory = (Game.MiscellaneousCategory) int.Parse(str.Substring(5));
                        GameUI.instance.uiTooltip2UI.Activate(this, miscellaneousCategory);
                    }
                }
                else
                {
                    itemCategory = EnumUtil.ParseEnum<Item.Category>(str.Substring(5));
                    GameUI.instance.uiTooltip2UI.Activate(this, itemCategory, "");
                }
            }
            else
            {
                itemTypeId = (ItemID) int.Parse(str.Substring(5));
                GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, "");
            }
        }
    }

    /// <summary>
    /// Checks run in a fixed order (item, category, natural resource, trees, tech) and only the
    /// first match acts, and only if the base class accepts the click.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        if (ValidatePointerClick(eventData))
        {
            // The two _UNSPECIFIED item ids are kept out of resource selection.
            if (((itemTypeId != ItemID._NONE) && (itemTypeId != ItemID._UNSPECIFIED_NATURAL_RESOURCE)) && (itemTypeId != ItemID._UNSPECIFIED_TECH_RESEARCH))
            {
                GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectResource(itemTypeId);
            }
            else if (itemCategory != Item.Category._NONE)
            {
                GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectItemCategory(itemCategory);
            }
            else if (naturalResourceTypeId != NaturalResourceID._NONE)
            {
                // A natural resource has no grid entry of its own, so the codex maps it to its
                // item before it is selected.
                GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectResource(Game.instance.codex.GetItemByNaturalResourceId(naturalResourceTypeId));
            }
            else if (miscellaneousCategory == Game.MiscellaneousCategory.TREES)
            {
                // The TREES misc category selects the sapling item in the storage grid.
                GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectResource(ItemID.SAPLING);
            }
            else if ((miscellaneousCategory == Game.MiscellaneousCategory.TECH_RESEARCH) || (techTypeId != TechID._NONE))
            {
                GameUI.instance.OpenTechResearchOverviewPanel(null);
            }
        }
    }
}
