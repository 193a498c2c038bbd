/*
 * Shows boat-building progress at a boatyard's first dock as paired fill bars, refreshed every
 * half second. Hovering shows an "Under construction" tooltip, and a left click in select mode
 * opens the building's construction section.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldEntityOverlayBoatConstructionUI : InWorldEntityOverlayBaseUI
{
    public Image negFillImg;
    public Image fillImg;
    public Image fillInsideImg;

    Building boatyard;

    public override void Init(Entity entity, int priority)
    {
        boatyard = entity as Building;
        base.Init(entity, priority);
    }

    public override void Activate()
    {
        base.Activate();
        StartRefresh(GameUI.RefreshType.HALF_SECOND);
    }

    public override void Deactivate()
    {
        boatyard = null;
        base.Deactivate();
    }

    public override void Refresh()
    {
        // Only the first dock is read, so the list must hold at least one dock.
        var dock = boatyard.boatyardDocksData.docks[0];

        var progress = dock.GetProgress();

        // A working dock whose boat is already idle counts as finished, so a raw progress of 0.97
        // is shown as 1.
        if (dock.IsWorking() && dock.occupyingBoat.state == Boat.State.IDLE)
        {
            progress = 1;
        }

        fillImg.fillAmount = fillInsideImg.fillAmount = progress;
        // The negative bar fills the remainder: progress 0.3 gives 0.7.
        negFillImg.fillAmount = 1 - progress;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        GameUI.instance.uiTooltip2UI.Activate(this,
            LocalizationManager.GetTranslation("Under construction"), "");

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        if (!ValidatePointerClick(eventData)) return;

        GameUI.instance.SelectEntity(boatyard, EntityInfo2PanelUI.Section.BUILDING_CONSTRUCTION);
        base.OnPointerDown(eventData);
    }
}
