/*
 * Draws one candidate stop building in the vehicle-stop picker, for either a boat or a train. Init
 * fills in the name and icon, enables or disables the add button, and swaps between an error
 * message and a stop-count group. Refresh then counts how many distinct boats or trains already
 * connect to the building. The panel switches the hover look through ChangeHover, Click centres
 * the camera on the building, and ClickAdd reports the row back to the panel. Deactivate clears
 * every reference and resets the hover before pooling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityInfoSelectVehicleStopBuildingSidePanelRowUI : AssetPoolItem {
    public GameObject[] defaultGrps;
    public GameObject[] hoverGrps;
    public Image iconImg;
    public TextMeshProUGUI mainLbl;
    public GameObject subErrorGrp;
    public TextMeshProUGUI subErrorLbl;
    public GameObject subStopsGrp;
    public TextMeshProUGUI subStopsLbl;
    public TextMeshProUGUI subStopsValueLbl;
    public Button selectBtn;

    /// <summary>
    /// Init and Refresh check boat before train, so if both were set the boat path would win.
    /// </summary>
    public TransportBoat boat { get; private set; }
    public Train train { get; private set; }
    public Building targetBuilding { get; private set; }
    EntityInfoSelectVehicleStopBuildingSidePanelUI sidePanelUI;
    string isEnabledMessage;
    bool isToggled;
    bool isEnabled;

    //  To re-use the sets.
    HashSet<TransportBoat> usedBoatHash = new HashSet<TransportBoat>();
    /// <summary>
    /// The sets count each vehicle once, even if it has several connections to the building.
    /// </summary>
    HashSet<Train> usedTrainHash = new HashSet<Train>();

    /// <summary>
    /// isEnabledMessage is only shown when isEnabled is false; the stop-count caption depends on
    /// which vehicle is set.
    /// </summary>
    public void Init(EntityInfoSelectVehicleStopBuildingSidePanelUI sidePanelUI, TransportBoat boat, Train train, Building targetBuilding, bool isEnabled, string isEnabledMessage) {
        this.sidePanelUI = sidePanelUI;
        this.boat = boat;
        this.train = train;
        this.targetBuilding = targetBuilding;

        mainLbl.text = targetBuilding.GetName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(targetBuilding.typeId, targetBuilding.age);

        selectBtn.interactable = isEnabled;
        this.isEnabled = isEnabled;
        this.isEnabledMessage = isEnabledMessage;
        if(isEnabled) {
            subErrorGrp.SetActive(false);
            subStopsGrp.SetActive(true);
        }
        else {
            subErrorLbl.text = isEnabledMessage;
            subErrorGrp.SetActive(true);
            subStopsGrp.SetActive(false);
        }

        // If neither boat nor train is set, subStopsLbl keeps the text it already had.
        if(boat != null) {
            subStopsLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntitySidePanelBoatsStopping");
            
        }
        else if(train != null) {
            subStopsLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntitySidePanelTrainsStopping");
        }

        this.Refresh();
    }

    public override void Deactivate() {
        isToggled = false;
        sidePanelUI = null;
        boat = null;
        train = null;
        targetBuilding = null;
        // Emptied so that a pooled row holds no vehicles.
        usedBoatHash.Clear();
        usedTrainHash.Clear();

        ChangeHover(false);

        base.Deactivate();
    }

    /// <summary>
    /// The default and hover groups are always set to opposite states.
    /// </summary>
    public void ChangeHover(bool isHover) {
        foreach(var go in defaultGrps) {
            go.SetActive(!isHover);
        }

        foreach(var go in hoverGrps) {
            go.SetActive(isHover);
        }
    }

    public void Refresh() {
        if(boat != null) {
            usedBoatHash.Clear();
            // Several connections served by one boat add a single entry, so connections from boats
            // A, A and B show 2.
            foreach(var seaConnection in targetBuilding.portData.GetSeaConnections()) {
                usedBoatHash.Add(seaConnection.boat);
            }

            subStopsValueLbl.text = usedBoatHash.Count.ToString();

            // Emptied after counting so no boat references outlive the call.
            usedBoatHash.Clear();
        }
        else if(train != null) {
            usedTrainHash.Clear();
            foreach(var trackConnection in targetBuilding.trainStationData.GetTrackConnections()) {
                usedTrainHash.Add(trackConnection.train);
            }

            subStopsValueLbl.text = usedTrainHash.Count.ToString();

            usedTrainHash.Clear();
        }

        
    }

    public void Click() {
        // Moves the camera to the building but doesn't add it as a stop; adding goes through
        // ClickAdd.
        CameraManager.instance.CentreOnFloorPosition(targetBuilding, 0.35f);
    }

    public void ClickAdd() {
        sidePanelUI.OnRowClicked(this);
    }
}
