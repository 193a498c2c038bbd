/*
 * Side panel for adding a stop to a train's route, listing every train station the train's owner
 * has and also letting the player pick one in the world. Open draws the rows, switches input to
 * SELECT_ENTITY with the finished stations as selectable entities, and subscribes to input mode,
 * hover and selection events. A row's add button and a world selection both go through OnSelect,
 * which calls AddModifyingVehicleStop on the train and closes the panel. Any later input mode
 * change also closes the panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectRouteTrainStationSidePanelUI : DraggablePanel {
    public GameObject emptyGrp;
    public TextMeshProUGUI emptyLbl;
    public Transform rowHolder;
    
    private List<EntityInfoSelectRouteTrainStationSidePanelRowUI> targetBuildingRows = new List<EntityInfoSelectRouteTrainStationSidePanelRowUI>();
    private List<Entity> selectableEntities = new List<Entity>();
    private Train sourceTrain;
    
    public void Open(Train sourceTrain){
        this.sourceTrain = sourceTrain;

        emptyLbl.text = "You haven't built any <bd>Train Stations</bd> yet!";
        DrawTargetBuildings();
        Refresh();

        // The switch must come before UpdateSelectableEntities, whose cast expects an
        // InputSelectEntityState. It must also come before the onInputModeUpdated subscription, so
        // that only later mode changes reach the handler that closes the panel.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        UpdateSelectableEntities();
        gameObject.SetActive(true);
        InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged += InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected += InputSelectEntityState_onEntitySelected;
    }

    private void InputSelectEntityState_onEntitySelected(Entity entity){
        // Only an entity that has a row is acted on, and the train is taken from that row; any
        // other selection is ignored.
        foreach (EntityInfoSelectRouteTrainStationSidePanelRowUI row in targetBuildingRows){
            if(row.targetTrainStation == entity){
                OnSelect(row.sourceTrain, row.targetTrainStation);
                return;
            }
        }
    }

    private void InputSelectEntityState_onEntityHoverChanged(Entity entity, bool isOn){
        foreach (EntityInfoSelectRouteTrainStationSidePanelRowUI row in targetBuildingRows){
            if(row.targetTrainStation == entity){
                row.ChangeHover(isOn);
            }
        }
    }

    private void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode){
        Close();
    }

    private void UpdateSelectableEntities(){
        selectableEntities.Clear();
        foreach (Building trainStation in sourceTrain.ownerData.owner.trainStations){
            // Stations still under construction get a row but cannot be selected in the world.
            if (!trainStation.IsUnderConstruction()){
                selectableEntities.Add(trainStation);
            }
        }
        (InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(selectableEntities);
    }

    public override void Close(){
        this.sourceTrain = null;
        // Unsubscribing before switching back to SELECT keeps that switch from reaching
        // InputManager_onInputModeUpdated and calling Close again.
        InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged -= InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected -= InputSelectEntityState_onEntitySelected;
        if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY){
            InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
        }
        gameObject.SetActive(false);
    }

    private void ClearRows(){
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectRouteTrainStationSidePanelRowUI>();
        targetBuildingRows.Clear();
    }
    
    private void DrawTargetBuildings(){
        ClearRows();
        emptyGrp.SetActive(sourceTrain.ownerData.owner.trainStations.Count == 0);
        foreach (Building trainStation in sourceTrain.ownerData.owner.trainStations){
            EntityInfoSelectRouteTrainStationSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectRouteTrainStationSidePanelRowUI>();
            bool isEnabled = true;
            string isEnabledMessage = "";
            row.Init(this, sourceTrain, trainStation, isEnabled, isEnabledMessage);
            row.Activate(rowHolder);
            targetBuildingRows.Add(row);
        }
    }
    
    private void Refresh(){
        int count = targetBuildingRows.Count;
        while (count-- > 0){
            targetBuildingRows[count].Refresh();
        }
    }
    
    public void OnRowClicked(EntityInfoSelectRouteTrainStationSidePanelRowUI rowUI){
        OnSelect(rowUI.sourceTrain, rowUI.targetTrainStation);
    }
    
    private void OnSelect(Train train, Building targetStation){
        train.AddModifyingVehicleStop(targetStation);
        Close();
    }
    
    public void ClickClose(){
        Close();
    }
}
