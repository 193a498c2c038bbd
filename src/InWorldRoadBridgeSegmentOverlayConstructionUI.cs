/*
 * Construction badge for a road bridge. Init keeps the bridge, and Activate starts quick
 * refreshes. Each Refresh reads the bridge's progress into the fill images. Hovering shows an
 * "Under construction" tooltip, and a left click in select mode opens the bridge's construction
 * section.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldRoadBridgeSegmentOverlayConstructionUI : InWorldEntityOverlayBaseUI
{
    public Image bgFillImg;
    public Image fillImg;
    public Image fillInsideImg;
    public GameObject activeGrp;
    public GameObject pausedGrp;
    
    private RoadBridge roadBridge;

    public override void Init(Entity entity, int priority)
    {
        // roadBridge is null when the entity is not a RoadBridge, and Refresh reads it.
        roadBridge = entity as RoadBridge;
        
        base.Init(entity, priority);
    }
    
    public override void Activate()
    {
        base.Activate();

        StartRefresh(GameUI.RefreshType.QUICK);
    }

    public override void Deactivate()
    {
        roadBridge = null;
        
        base.Deactivate();
    }

    public override void Refresh()
    {   
        var progress = roadBridge.GetConstructionProgress();

        // The fill and the background split the bar: progress 0.3 gives fills of 0.3 and a
        // background of 0.7.
        fillImg.fillAmount = fillInsideImg.fillAmount = progress;
        bgFillImg.fillAmount = 1 - progress;

        // isPaused is set to false here, so the active group shows and the paused group stays
        // hidden.
        bool isPaused = false;
        activeGrp.SetActive(!isPaused);
        pausedGrp.SetActive(isPaused);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if(ValidatePointerInteraction(eventData) == false)
        {
            return;
        }
        
        GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Under construction"), "");

        base.OnPointerEnter(eventData);
    }
    
    public override void OnPointerDown(PointerEventData eventData)
    {
        if (ValidatePointerInteraction(eventData) == false)
        {
            return;
        }

        if (ValidatePointerClick(eventData) == false)
        {
            return;
        }
        
        GameUI.instance.SelectEntity(roadBridge, EntityInfo2PanelUI.Section.BUILDING_CONSTRUCTION);
        
        base.OnPointerDown(eventData);
    }
}
