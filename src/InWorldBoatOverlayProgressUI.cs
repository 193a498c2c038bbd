/*
 * Progress icon for a transport boat that shows one of four state icons and fills bars with the
 * boat's progress. Refresh works out the state in a fixed order. It swaps the visible icon and the
 * tooltip only when the state changes, then updates the fills on every call. Activate starts a
 * quick refresh cycle through the base class. Hovering shows the state tooltip and a valid click
 * selects the boat.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldBoatOverlayProgressUI : InWorldEntityOverlayBaseUI
{
    public Image fillImg;
    public Image fillInsideImg;
    public Image fillNegImg;

    public Image loadingIconImg;
    public Image travelIconImg;
    public Image queueIconImg;
    public Image unassignedIconImg;

    /// <summary>
    /// Starting at _None means the first Refresh after construction sees a change and turns on a
    /// state icon.
    /// </summary>
    private BoatState boatState = BoatState._None;

    private enum BoatState
    {
        /// <summary>
        /// _None is 255, outside the four real states, so it never matches any of them.
        /// </summary>
        Travel, Queue, Loading, Unassigned, _None = 255
    }

    private TransportBoat boat;
    
    public override void Init(Entity entity, int priority)
    {
        // The cast gives null unless the entity is a TransportBoat, and Refresh reads boat fields
        // directly, so the entity must be a TransportBoat.
        this.boat = entity as TransportBoat;

        base.Init(entity, priority);
    }

    public override void Activate()
    {
        base.Activate();
        StartRefresh(GameUI.RefreshType.QUICK);
    }

    public override void Deactivate()
    {
        this.boat = null;
        base.Deactivate();
    }

    public TMPro.TextMeshProUGUI amountLbl;

    public override void Refresh()
    { 
        // The previous state is kept so the icon swap below runs only on a change.
        BoatState curBoatState = this.boatState;
        // The checks run in order: docked, then in motion, then queued stops, otherwise
        // unassigned. For example, a docked boat that also has stops counts as Loading.
        if (boat.dockedPort != null)
        {
            this.boatState = BoatState.Loading;
        }
        else if (boat.state == Boat.State.IN_MOTION)
        {
            this.boatState = BoatState.Travel;
        }
        else if (boat.vehicleStops.Count > 0)
        {
            this.boatState = BoatState.Queue;
        }
        else
        { 
            this.boatState = BoatState.Unassigned;
        }

        // All four icons are hidden first, then only the current one is shown, so exactly one
        // stays visible.
        if(boatState != curBoatState)
        {
            loadingIconImg.gameObject.SetActive(false);
            travelIconImg.gameObject.SetActive(false);
            queueIconImg.gameObject.SetActive(false);
            unassignedIconImg.gameObject.SetActive(false);
            switch (boatState)
            { 
                case BoatState.Travel:
                    travelIconImg.gameObject.SetActive(true);
                    break;
                case BoatState.Loading:
                    loadingIconImg.gameObject.SetActive(true);
                    break;
                case BoatState.Queue:
                    queueIconImg.gameObject.SetActive(true);
                    break;
                case BoatState.Unassigned:
                    unassignedIconImg.gameObject.SetActive(true);
                    break;
            }
            UpdateTooltip();
        }

        
        var progress = boat.GetProgress();
        // Example: a progress of 0.3 sets both fills to 0.3 and the negative fill to 0.7.
        fillImg.fillAmount = fillInsideImg.fillAmount = progress;
        fillNegImg.fillAmount = 1 - progress;
    }

    private void UpdateTooltip()
    {
        switch (this.boatState)
        {
            case BoatState.Travel:
                // The travel tooltip names the target port when there is one and falls back to the
                // plain moving text otherwise.
                GameUI.instance.uiTooltip2UI.Activate(this, boat.targetPort != null ? ReusableData.FormatString(LocalizationManager.GetTranslation("BoatStateMovingTo"), boat.targetPort.GetName()) : LocalizationManager.GetTranslation("BoatStateMoving"));
                break;
            case BoatState.Loading:
                GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("VehicleStateLoadingResources"));
                break;
            case BoatState.Queue:
                GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("BoatStateQueueing"));
                break;
            case BoatState.Unassigned:
                GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("VehicleStateIdle"));
                break;
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData))
        {
            return;
        }

        // The tooltip is rebuilt for the current state before the base hover handling runs.
        UpdateTooltip();
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData))
        {
            return;
        }

        if (!ValidatePointerClick(eventData))
        {
            return;
        }

        // A valid click selects the boat and opens its BUILDING_MILITARY section.
        GameUI.instance.SelectEntity(boat, EntityInfo2PanelUI.Section.BUILDING_MILITARY);
        base.OnPointerDown(eventData);
    }

}
