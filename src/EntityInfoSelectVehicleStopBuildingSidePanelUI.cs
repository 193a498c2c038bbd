/*
 * Side panel that lets the player add stops to a boat's or train's route, by clicking a listed
 * port or station or by picking one in the world. Open sets the header and empty text and draws a
 * row for each owned port or station. It switches input to entity selection, hands that state the
 * selectable buildings, and subscribes to input-mode, hover, selection and construction-complete
 * events. World hover and selection are matched to rows by building, and selecting adds the stop
 * while the panel stays open. Any later input-mode change closes the panel, and Close undoes the
 * subscriptions and restores normal selection.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using I2.Loc;

public class EntityInfoSelectVehicleStopBuildingSidePanelUI : DraggablePanel {
    public TextMeshProUGUI headerLbl;
    public GameObject emptyGrp;
    public TextMeshProUGUI emptyLbl;

    public Transform rowHolder;

    List<EntityInfoSelectVehicleStopBuildingSidePanelRowUI> targetBuildingRows = new List<EntityInfoSelectVehicleStopBuildingSidePanelRowUI>();
    List<Entity> selectableEntities = new List<Entity>();

    TransportBoat boat;
    Train train;

    /// <summary>
    /// True between Open and Close; it guards the input-mode reset in Close.
    /// </summary>
    bool isOn;

    public void Open(TransportBoat boat, Train train) {
        this.boat = boat;
        this.train = train;

        if(boat != null) {
            headerLbl.text = LocalizationManager.GetTranslation("EntityInfoSelectVehicleStopBoatHeader");
            emptyLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NoBuildingsYet"), Lexicon.GetPluralName(BuildingID.Harbour));
        }
        else if(train != null) {
            headerLbl.text = LocalizationManager.GetTranslation("EntityInfoSelectVehicleStopTrainHeader");
            emptyLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NoBuildingsYet"), Lexicon.GetPluralName(BuildingID.Small_Train_Station));
        }

        DrawTargetBuildings();
        Refresh();

        // The switch happens before onInputModeUpdated is subscribed, so it doesn't close the
        // panel at once; UpdateSelectableEntities needs this mode to be active.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        UpdateSelectableEntities();

        base.gameObject.SetActive(true);

        InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged += InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected += InputSelectEntityState_onEntitySelected;

        GameEventAggregator.Listen(this, "meBuildingConstructionComplete", Me_OnBuildingConstructionComplete);

        isOn = true;
    }

    /// <summary>
    /// Only buildings that have a row can be added. The first matching row wins, and selecting
    /// doesn't close the panel.
    /// </summary>
    private void InputSelectEntityState_onEntitySelected(Entity entity) {
        foreach(var rowUI in targetBuildingRows) {
            if(rowUI.targetBuilding == entity) {
                OnSelect(rowUI.boat, rowUI.train, rowUI.targetBuilding);
                return;
            }
        }
    }

    /// <summary>
    /// Every row for the hovered building updates its look, showing the hover groups when isOn is
    /// true.
    /// </summary>
    private void InputSelectEntityState_onEntityHoverChanged(Entity entity, bool isOn) {
        foreach(var rowUI in targetBuildingRows) {
            if(rowUI.targetBuilding == entity) {
                rowUI.ChangeHover(isOn);
            }
        }
    }

    /// <summary>
    /// Any input-mode change while the panel is open closes it. Close unsubscribes before switching
    /// back, so its own switch doesn't come back here.
    /// </summary>
    private void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode) {
        Close();
    }

    /// <summary>
    /// A finished port or station becomes both selectable in the world and listed as a row; the
    /// rows are redrawn from scratch.
    /// </summary>
    void Me_OnBuildingConstructionComplete() {
        UpdateSelectableEntities();
        DrawTargetBuildings();
    }

    void UpdateSelectableEntities() {
        selectableEntities.Clear();
        if(boat != null) {
            foreach(var port in boat.ownerData.owner.ports) {

                // Luggers can only pick large harbours in the world, while other boats can pick
                // any port.
                if(boat.typeId == BoatID.Lugger) {
                    if(port.typeId == BuildingID.Harbour_Large) {
                        selectableEntities.Add(port);
                    }
                }
                else {
                    selectableEntities.Add(port);
                } 
            }
        }
        else if(train != null) {
            foreach(var trainStation in train.ownerData.owner.trainStations) {
                selectableEntities.Add(trainStation);
            }
        }

        // Entities are only handed over while the select-entity state is active, since the cast
        // needs that state.
        if(InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY) {
            ((InputSelectEntityState)(InputManager.instance.currentInputState)).SetEntities(selectableEntities);
        }
    }

    public override void Close() {
        boat = null;
        train = null;

        // Handlers are removed before the input mode is switched back, so that switch can't run
        // Close again.
        InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;

        InputSelectEntityState.onEntityHoverChanged -= InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected -= InputSelectEntityState_onEntitySelected;

        GameEventAggregator.StopListening(this, "meBuildingConstructionComplete");

        // isOn keeps a Close on a closed panel from changing the input mode; if the mode was
        // already changed elsewhere, it is left alone.
        if(isOn && InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY) {
            InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
        }

        // Tells the vehicle-stops view that this picker has closed.
        GameUI.instance.entityInfoPanel2UI.transportVehicleStopsUI.OnSelectVehicleStopSidePanelClosed();

        base.gameObject.SetActive(false);
        isOn = false;
    }

    void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectVehicleStopBuildingSidePanelRowUI>();
        targetBuildingRows.Clear();
    }

    void DrawTargetBuildings() {
        ClearRows();
        // A pooled list from ReusableData, handed back with Release at the end.
        var buildings = ReusableData.GetBuildingList();

        if(boat != null) {
            foreach(var port in boat.ownerData.owner.ports) {
                buildings.Add(port);
            }
        }
        else if(train != null) {
            foreach(var trainStation in train.ownerData.owner.trainStations) {
                buildings.Add(trainStation);
            }
        }

        // With no ports or stations, the empty message shows and no rows are made.
        emptyGrp.SetActive(buildings.Count == 0);

        foreach(var building in buildings) {
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectVehicleStopBuildingSidePanelRowUI>();

            var isEnabled = true;
            var message = "";

            // The checks run in order and the first failure sets the message: a full port, then a
            // full station, then a port that rejects this boat type. For a train at a station with
            // room, the row stays enabled.
            if(building.portData != null && building.portData.IsAtMaximumConnections()) {
                isEnabled = false;
                message = ReusableData.FormatString(LocalizationManager.GetTranslation("VehicleStopMaximumStops"), building.GetName());
            }
            else if(building.trainStationData != null && building.trainStationData.IsAtMaximumConnections()) {
                isEnabled = false;
                message = ReusableData.FormatString(LocalizationManager.GetTranslation("VehicleStopMaximumStops"), building.GetName());
            }
            else if(building.portData != null && !building.portData.DoesAcceptBoat(boat.typeId)) {
                isEnabled = false;
                message = ReusableData.FormatString(LocalizationManager.GetTranslation("HarbourStopBoatTooBig"), boat.GetName());
            }

            rowUI.Init(this, boat, train, building, isEnabled, message);
            rowUI.Activate(rowHolder);
            targetBuildingRows.Add(rowUI);
        }

        // Released only after all rows are built, since the loop reads from it.
        ReusableData.Release(buildings);
    }

    void Refresh() {
        var rowCount = targetBuildingRows.Count;
        // Refreshes from the last row to the first.
        while(rowCount-- > 0) {
            targetBuildingRows[rowCount].Refresh();
        }
    }

    public void OnRowClicked(EntityInfoSelectVehicleStopBuildingSidePanelRowUI rowUI) {
        OnSelect(rowUI.boat, rowUI.train, rowUI.targetBuilding);
    }

    /// <summary>
    /// Adds the building as a stop on the vehicle; boat is checked first if both are set.
    /// </summary>
    void OnSelect(TransportBoat boat, Train train, Building targetBuilding) {
        if(boat != null) {
            boat.AddModifyingVehicleStop(targetBuilding);
        }
        else if(train != null) {
            train.AddModifyingVehicleStop(targetBuilding);
        }
    }

    public void ClickClose() {
        Close();
    }
}
