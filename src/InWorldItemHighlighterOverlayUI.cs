/*
 * Icon marking an item, with an optional selection circle, that follows the item's render each
 * update. Init must run before Activate, because Activate's first CustomUpdate reads itemRender.
 * Deactivate clears both references and unregisters from GameUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldItemHighlighterOverlayUI : InWorldOverlayUI
{
    public Image iconImg;
    public GameObject circleSelectedGrp;
    
    private Item item;
    private ItemRender itemRender;
    private bool isSelected;
    
    public void Init(Item item, ItemRender itemRender, bool isSelected)
    {
        this.item = item;
        this.itemRender = itemRender;
        this.isSelected = isSelected;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(item.typeId);
        
        circleSelectedGrp.SetActive(isSelected);
    }

    public override void Activate()
    {   
        GameUI.instance.AddActiveInWorldOverlay(this);
        base.Activate();
    }
    
    public override void Deactivate()
    {
        item = null;
        itemRender = null;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();

        // The base has already placed the overlay from the previous worldPos, so this new point,
        // lifted 0.3 above the render, takes effect on the next update.
        SetPosition(itemRender.transform.position + new Vector3(0,0.3f,0));
    }
}
