/*
 * Reads the name of the texture or sprite on the same object and shows the matching tooltip on
 * hover, like the item trigger, but derives from BaseMonoBehaviour and has no click handling. The
 * name's first four characters pick the kind and the text from index 5 onward is parsed into its
 * id, so "natu_3" gives NaturalResourceID 3. Pointer exit and OnDisable hide the tooltip for this
 * object.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITooltip2UITriggerItemRolloverOnly : BaseMonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        string str = "";
        // Every id field is reset first, so after this method runs at most one holds a value other
        // than _NONE.
        itemTypeId = ItemID._NONE;
        itemCategory = Item.Category._NONE;
        techTypeId = TechID._NONE;
        naturalResourceTypeId = NaturalResourceID._NONE;
        miscellaneousCategory = Game.MiscellaneousCategory._NONE;
        RawImage component = GetComponent<RawImage>();
        // The RawImage texture name is tried first and the Image sprite name second; with neither,
        // str stays empty and the length check below skips everything.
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
        if (str.Length > 4)
        {
            string str2 = str.Substring(0, 4);
            if (str2 != "item")
            {
                if (str2 != "cate")
                {
                    if (str2 == "natu")
                    {
                        // Numeric suffixes for natural resource, item and misc go through
                        // int.Parse; tech and category suffixes are parsed by name with
                        // EnumUtil.ParseEnum.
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

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        // Hides the tooltip on leave.
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }

    protected virtual void OnDisable()
    {
        // The tooltip reference is checked before Deactivate is called while this object is being
        // disabled.
        if (GameUI.instance.uiTooltip2UI != null)
        {
            GameUI.instance.uiTooltip2UI.Deactivate(this);
        }
    }

    private ItemID itemTypeId;
    private Item.Category itemCategory;
    private TechID techTypeId;
    private NaturalResourceID naturalResourceTypeId;
    private Game.MiscellaneousCategory miscellaneousCategory;
}
