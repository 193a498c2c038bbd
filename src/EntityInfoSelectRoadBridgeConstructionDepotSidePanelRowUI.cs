/*
 * One row in the road bridge construction depot picker, showing a depot's name and icon and
 * passing clicks to the owning panel. When the depot already has a road bridge assigned, the
 * select button is disabled and a note is shown. The panel switches the hover groups when that
 * depot is hovered in the world.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI : AssetPoolItem {
    public GameObject[] defaultGrps;
    public GameObject[] hoverGrps;
    public Image iconImg;
    public TextMeshProUGUI mainLbl;
    public TextMeshProUGUI subLbl;
    public Button selectBtn;

    private EntityInfoSelectRoadBridgeConstructionDepotSidePanelUI sidePanelUI;
    public RoadBridge sourceRoadBridge { get; private set; }
    public Building targetConstructionDepot { get; private set; }
    private bool isToggled;
    
    public void Init(EntityInfoSelectRoadBridgeConstructionDepotSidePanelUI sidePanelUI, RoadBridge sourceRoadBridge, Building targetConstructionDepot){
        this.sidePanelUI = sidePanelUI;
        this.sourceRoadBridge = sourceRoadBridge;
        this.targetConstructionDepot = targetConstructionDepot;

        mainLbl.text = targetConstructionDepot.GetName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(targetConstructionDepot);
        
        Refresh();
    }
    
    /// <summary>
    /// Resets the references and the hover look so a pooled row reused for another depot starts in
    /// its default state.
    /// </summary>
    public override void Deactivate(){
        isToggled = false;
        sidePanelUI = null;
        sourceRoadBridge = null;
        targetConstructionDepot = null;
        ChangeHover(false);
        base.Deactivate();
    }

    public void Refresh(){
        selectBtn.interactable = true;
        // On each Refresh the button starts interactable and the sub-label hidden; both flip only
        // when the depot's production data already targets a road bridge.
        var data = targetConstructionDepot.productionData as BuildingProductionRoadBridgeConstructionDepotData;
        subLbl.gameObject.SetActive(false);
        if (data.targetRoadBridge != null){
            subLbl.text = "RoadBridgeSelectConstructionYardAlreadyAssigned".Translate();
            subLbl.gameObject.SetActive(true);
            selectBtn.interactable = false;
        }
    }

    public void ChangeHover(bool isHover){
        foreach (GameObject defaultGrp in defaultGrps){
            defaultGrp.SetActive(!isHover);
        }
        foreach (GameObject hoverGrp in hoverGrps){
            hoverGrp.SetActive(isHover);
        }
    }
    
    public void Click(){
        sidePanelUI.OnRowClicked(this);
    }
}
