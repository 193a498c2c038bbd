/*
 * Shows a building's deconstruction progress as fill bars refreshed on the QUICK schedule.
 * Hovering shows a localized tooltip, and a left click in select mode opens the deconstruction
 * section.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldEntityOverlayDeconstructionUI : InWorldEntityOverlayBaseUI
{
    public Image bgFillImg;
    public Image fillImg;
    public Image fillInsideImg;

    Building building;

    public override void Init(Entity entity, int priority)
    {
        building = entity as Building;
        base.Init(entity, priority);
    }

    public override void Activate()
    {
        base.Activate();
        StartRefresh(GameUI.RefreshType.QUICK);
    }

    public override void Deactivate()
    {
        building = null;
        base.Deactivate();
    }

    public override void Refresh()
    {
        // Without deconstruction data the update is skipped and the bars keep their previous fill.
        if (building.deconstructionData == null) return;

        var progress = building.deconstructionData.GetProgress();
        fillImg.fillAmount = fillInsideImg.fillAmount = progress;
        // The background covers what is left: progress 0.6 gives 0.4.
        bgFillImg.fillAmount = 1 - progress;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        GameUI.instance.uiTooltip2UI.Activate(this,
            LocalizationManager.GetTranslation("EntPanelHead_26"), "");

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        if (!ValidatePointerClick(eventData)) return;

        GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_DECONSTRUCTION);
        base.OnPointerDown(eventData);
    }
}
