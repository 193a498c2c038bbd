/*
 * Overlay that tracks a building render's overlay position, registered with GameUI while active.
 * Init must set the render before Activate, whose first CustomUpdate reads it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldReligousHighlighterOverlayUI : InWorldOverlayUI
{
    private BuildingRender buildingRender;
    
    public void Init(BuildingRender buildingRender)
    {
        this.buildingRender = buildingRender;
    }

    public override void Activate()
    {   
        GameUI.instance.AddActiveInWorldOverlay(this);
        base.Activate();
    }
    
    public override void Deactivate()
    {
        buildingRender = null;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();

        // Read after the base has placed the overlay, so the new point takes effect on the next
        // update.
        SetPosition(buildingRender.GetInWorldOverlayPosition());
    }
}
