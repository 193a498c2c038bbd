/*
 * One row in the train route station picker, showing the station name and its number of track
 * connections, or an error message in place of the count when the row is disabled. Clicking the
 * row body centres the camera on the station. The add button passes the row to the owning panel,
 * which adds the station to the train's route; the panel also switches the hover groups.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EntityInfoSelectRouteTrainStationSidePanelRowUI : AssetPoolItem {
    public GameObject[] defaultGrps;
    public GameObject[] hoverGrps;
    [Space]
    public Image iconImg;
    public TextMeshProUGUI mainLbl;

    public GameObject subErrorGrp;
    public TextMeshProUGUI subErrorLbl;
    public GameObject subStopsGrp;
    public TextMeshProUGUI subStopsValueLbl;

    public Button selectBtn;

    private EntityInfoSelectRouteTrainStationSidePanelUI sidePanelUI;
    public Train sourceTrain { get; private set; }
    public Building targetTrainStation { get; private set; }
    
    private bool isToggled;
    private bool isEnabled;
    private string isEnabledMessage;
    
    public void Init(EntityInfoSelectRouteTrainStationSidePanelUI sidePanelUI, Train sourceTrain, Building targetTrainStation, bool isEnabled, string isEnabledMessage){
        this.sidePanelUI = sidePanelUI;
        this.sourceTrain = sourceTrain;
        this.targetTrainStation = targetTrainStation;

        mainLbl.text = this.targetTrainStation.GetName();
        selectBtn.interactable = isEnabled;
        this.isEnabled = isEnabled;
        this.isEnabledMessage = isEnabledMessage;
        
        // An enabled row shows the stops group and hides the error group; a disabled row does the
        // reverse and shows isEnabledMessage.
        if (isEnabled){
            subErrorGrp.SetActive(false);
            subStopsGrp.SetActive(true);
        }else{
            subErrorLbl.text = isEnabledMessage;
            subErrorGrp.SetActive(true);
            subStopsGrp.SetActive(false);
        }
        
        Refresh();
    }

    /// <summary>
    /// Resets the state and hover look so a pooled row reused for another station starts fresh.
    /// </summary>
    public override void Deactivate(){
        isToggled = false;
        sidePanelUI = null;
        sourceTrain = null;
        targetTrainStation = null;
        ChangeHover(false);
        base.Deactivate();
    }

    public void ChangeHover(bool isHover){
        foreach (GameObject defaultGrp in defaultGrps){
            defaultGrp.SetActive(!isHover);
        }
        foreach (GameObject hoverGrp in hoverGrps){
            hoverGrp.SetActive(isHover);
        }
    }

    public void Refresh(){
        // Reads the station's track connections again on every refresh.
        subStopsValueLbl.text = targetTrainStation.trainStationData.GetTrackConnections().Count.ToString();
    }
    
    public void Click(){
        CameraManager.instance.CentreOnFloorPosition(targetTrainStation, 0.35f);
    }
    
    public void ClickAdd(){
        sidePanelUI.OnRowClicked(this);
    }
}
