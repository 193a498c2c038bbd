/*
 * Static marker for a building set to force export: it has no refresh registration and an empty
 * Refresh. Hovering shows a fixed English tooltip, and a left click in select mode opens the panel
 * at its _AUTO section.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldEntityOverlayForceExportUI : InWorldEntityOverlayBaseUI
{
    Building building;

    public override void Init(Entity entity, int priority)
    {
        building = entity as Building;
        base.Init(entity, priority);
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        building = null;
        base.Deactivate();
    }

    public override void Refresh()
    {
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        // This text is passed as is, not through LocalizationManager like the other overlays.
        GameUI.instance.uiTooltip2UI.Activate(this,
            "Exports to storehouses regardless of rules", "");

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        if (!ValidatePointerClick(eventData)) return;

        GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section._AUTO);
        base.OnPointerDown(eventData);
    }
}
