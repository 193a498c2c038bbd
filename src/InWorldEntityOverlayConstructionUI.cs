/*
 * Shows a building's construction progress, refreshed on the QUICK schedule, as fill bars plus an
 * active or paused indicator. Hovering shows an "Under construction" tooltip, and a left click in
 * select mode opens the construction section.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldEntityOverlayConstructionUI : InWorldEntityOverlayBaseUI
{
    public Image bgFillImg;
    public Image fillImg;
    public Image fillInsideImg;
    public GameObject activeGrp;
    public GameObject pausedGrp;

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
        var progress = building.constructionData.GetProgress();
        fillImg.fillAmount = fillInsideImg.fillAmount = progress;
        // The background fills the unbuilt part: progress 0.25 leaves 0.75.
        bgFillImg.fillAmount = 1 - progress;

        var isPaused = building.constructionData.IsPaused();
        // Exactly one of the two groups is visible at any time.
        activeGrp.SetActive(!isPaused);
        pausedGrp.SetActive(isPaused);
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

        GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_CONSTRUCTION);
        base.OnPointerDown(eventData);
    }
}
