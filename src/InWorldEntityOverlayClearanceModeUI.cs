/*
 * Static clearance-mode marker for a building: it shows a localized tooltip on hover, and a left
 * click in select mode opens the production section.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldEntityOverlayClearanceModeUI : InWorldEntityOverlayBaseUI
{
    Building building;

    public override void Init(Entity entity, int priority)
    {
        building = entity as Building;
        base.Init(entity, priority);
    }

    public override void Activate()
    {
        // Does not call StartRefresh, so the marker is never refreshed and Deactivate unregisters
        // with the default refresh type.
        base.Activate();
    }

    public override void Deactivate()
    {
        building = null;
        base.Deactivate();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        GameUI.instance.uiTooltip2UI.Activate(this,
            LocalizationManager.GetTranslation("OverlayProductionUI_ClearanceMode"), "");

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        if (!ValidatePointerClick(eventData)) return;

        GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
        base.OnPointerDown(eventData);
    }
}
