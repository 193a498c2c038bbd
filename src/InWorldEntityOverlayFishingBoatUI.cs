/*
 * Shows what a fishing boat is doing and how far along it is, refreshed every half second. Refresh
 * first hides every state icon, then lights at most one, taken from the first match in this order:
 * fishing (with the catch item's icon), unloading, queueing, returning to the harbour dock,
 * heading out to water, or having no route. The progress bars are updated in every state. A
 * tooltip appears only while the boat is fishing, and a left click in select mode opens the boat's
 * summary.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldEntityOverlayFishingBoatUI : InWorldEntityOverlayBaseUI
{
    public Image fillImg;
    public Image fillInsideImg;
    public Image fillNegImg;
    public Image unloadingIconImg;
    public Image travelToIconImg;
    public Image travelFromIconImg;
    public Image queueIconImg;
    public Image noRouteIconImg;
    public Image iconImg;

    FishingBoat fishingBoat;

    public override void Init(Entity entity, int priority)
    {
        fishingBoat = entity as FishingBoat;
        base.Init(entity, priority);
    }

    public override void Activate()
    {
        base.Activate();
        StartRefresh(GameUI.RefreshType.HALF_SECOND);
    }

    public override void Deactivate()
    {
        fishingBoat = null;
        base.Deactivate();
    }

    public override void Refresh()
    {
        // Resetting every icon first means only one stays lit after the boat's state changes.
        unloadingIconImg.gameObject.SetActive(false);
        iconImg.gameObject.SetActive(false);
        queueIconImg.gameObject.SetActive(false);
        travelToIconImg.gameObject.SetActive(false);
        travelFromIconImg.gameObject.SetActive(false);
        noRouteIconImg.gameObject.SetActive(false);

        if (fishingBoat.IsFishing())
        {
            iconImg.gameObject.SetActive(true);
            // The icon is the first resource from the target water's fish provider, so that list
            // must hold at least one entry.
            iconImg.sprite = IconManager.instance.GetSpriteIcon(fishingBoat.targetWaterContent.fishProviderData.GetInfo().resourcesGenerated[0].itemTypeId);
        }
        else if (fishingBoat.IsUnloading())
        {
            unloadingIconImg.gameObject.SetActive(true);
        }
        else if (fishingBoat.IsQueueing())
        {
            queueIconImg.gameObject.SetActive(true);
        }
        else if (fishingBoat.targetMode == FishingBoat.TargetMode.Harbour_Dock)
        {
            travelFromIconImg.gameObject.SetActive(true);
        }
        else if (fishingBoat.targetMode == FishingBoat.TargetMode.WaterContent_Dock
            || fishingBoat.targetMode == FishingBoat.TargetMode.WaterContent_Queue
            || fishingBoat.targetMode == FishingBoat.TargetMode.WaterContent_PreQueue)
        {
            travelToIconImg.gameObject.SetActive(true);
        }
        else if (fishingBoat.targetMode == FishingBoat.TargetMode.Harbour_NoRoute)
        {
            noRouteIconImg.gameObject.SetActive(true);
        }

        var progress = fishingBoat.GetProgress();
        fillImg.fillAmount = fillInsideImg.fillAmount = progress;
        fillNegImg.fillAmount = 1 - progress;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        // Outside fishing no tooltip is shown, but the base handler still runs.
        if (fishingBoat.IsFishing())
        {
            GameUI.instance.uiTooltip2UI.Activate(this,
            LocalizationManager.GetTranslation("FishingBoat_ActivityOverlayTooltipTitle"),
            LocalizationManager.GetTranslation("FishingBoat_ActivityOverlayTooltipBody").FormatString(
                fishingBoat.workerUnits[0].GetName(), fishingBoat.GetTargetCatchItemTypeId().ToName()));
        }

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData)) return;
        if (!ValidatePointerClick(eventData)) return;

        GameUI.instance.SelectEntity(fishingBoat, EntityInfo2PanelUI.Section.SUMMARY);
        base.OnPointerDown(eventData);
    }
}
