/*
 * Icon over a mountain mine showing its natural resource, kept above the mine render each update,
 * with a tooltip naming the deposit while hovered. Init must set the render before Activate, whose
 * first CustomUpdate reads it. The class handles pointer enter and exit itself, and Deactivate
 * unregisters from GameUI and closes the tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldMountainMineHighlighterOverlayUI : InWorldOverlayUI, IPointerEnterHandler, IPointerExitHandler
{
    public Image iconImg;
    
    private MountainNaturalResourceMineRender mountainNaturalResourceMineRender;

    public void Init(MountainNaturalResourceMineRender mountainNaturalResourceMineRender)
    {
        this.mountainNaturalResourceMineRender = mountainNaturalResourceMineRender;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(mountainNaturalResourceMineRender.mountainNaturalResourceMine.naturalResourceTypeId);
    }

    public override void Activate()
    {   
        GameUI.instance.AddActiveInWorldOverlay(this);
        base.Activate();
    }
    
    public override void Deactivate()
    {
        mountainNaturalResourceMineRender = null;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        // The tooltip is closed here as well, so it does not remain when the overlay is pooled
        // while the pointer is still over it.
        GameUI.instance.uiTooltip2UI.Deactivate(this);
        base.Deactivate();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();

        // Applied after the base placement, so the point two units above the render takes effect
        // on the next update.
        SetPosition(mountainNaturalResourceMineRender.transform.position + new Vector3(0,2f,0));
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Only a title is given: the deposit text with the resource name filled in. The body is
        // empty.
        GameUI.instance.uiTooltip2UI.Activate(this, ReusableData.FormatString("Available underground {0} deposit", mountainNaturalResourceMineRender.mountainNaturalResourceMine.naturalResourceTypeId.ToName().ToNaturalResource()), "");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }
}
