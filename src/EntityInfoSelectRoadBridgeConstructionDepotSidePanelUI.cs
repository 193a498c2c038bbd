/*
 * Side panel for assigning a road bridge to one of its owner's construction depots, picked either
 * from the row list or by clicking a depot in the world. Open builds the rows, puts input into
 * SELECT_ENTITY mode with the free depots as selectable entities, and subscribes to building
 * created/destroyed events and to world hover and selection events. Both paths end in OnSelect,
 * which records an AssignRoadBridgeConstructionDepotUserCommand and closes the panel. Close
 * removes every subscription and returns input to SELECT mode.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EntityInfoSelectRoadBridgeConstructionDepotSidePanelUI : DraggablePanel {
    public GameObject emptyGrp;
    public TextMeshProUGUI emptyLbl;
    public Transform rowHolder;

    private List<EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI> targetBuildingRows = new List<EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI>();
    private List<Entity> selectableEntities = new List<Entity>();
    private RoadBridge sourceRoadBridge;
    /// <summary>
    /// Lets Close switch the input mode back only when this panel was actually opened.
    /// </summary>
    private bool isOpen;

    public void Open(RoadBridge sourceRoadBridge){
        this.sourceRoadBridge = sourceRoadBridge;
        
        // Uses the parsed translation when one exists; otherwise uses the text that
        // TryGetTranslation returned.
        emptyLbl.text = LocalizationManager.TryGetTranslation("No_ConstructionDepots_Yet", out string emptyText) ? emptyText.ParseGameText() : emptyText;
        DrawTargetBuildings();
        CustomRefresh();
        // When a building is created or destroyed, the whole row list and the world-selectable set
        // are redrawn.
        GameEventAggregator.Listen(this, "meBuildingCreated", DrawTargetBuildings);
        GameEventAggregator.Listen(this, "meBuildingDestroyed", DrawTargetBuildings);
        InputSelectEntityState.onEntityHoverChanged += InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected += InputSelectEntityState_onEntitySelected;
        gameObject.SetActive(true);
        isOpen = true;
    }

    public override void Close(){
        this.sourceRoadBridge = null;
        GameEventAggregator.StopListening(this, "meBuildingCreated");
        GameEventAggregator.StopListening(this, "meBuildingDestroyed");
        InputSelectEntityState.onEntityHoverChanged -= InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected -= InputSelectEntityState_onEntitySelected;
        
        if (isOpen && InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY){
            InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
        }
        isOpen = false;
        gameObject.SetActive(false);
    }

    private void InputSelectEntityState_onEntitySelected(Entity entity){
        Debug.Log("---entity:" + entity);
        OnSelect(entity as Building);
    }

    /// <summary>
    /// Hovering a listed depot in the world highlights its row.
    /// </summary>
    private void InputSelectEntityState_onEntityHoverChanged(Entity entity, bool isOn){
        foreach (EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI row in targetBuildingRows){
            if(row.targetConstructionDepot == entity){
                row.ChangeHover(isOn);
            }
        }
    }

    private void ClearRows(){
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI>();
        targetBuildingRows.Clear();
    }
    
    private void DrawTargetBuildings(){
        ClearRows();
        selectableEntities.Clear();
        // The list comes from ReusableData and is handed back with Release once the rows are
        // built.
        List<Building> buildings = ReusableData.GetBuildingList();
        sourceRoadBridge.ownerData.owner.GetBuildingsByType(BuildingID.RoadBridge_ConstructionDepot, buildings);
        emptyGrp.SetActive(buildings.Count == 0);
        foreach (Building building in buildings){
            EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI>();
            row.Init(this, sourceRoadBridge, building);
            row.Activate(rowHolder);
            targetBuildingRows.Add(row);
            var data = building.productionData as BuildingProductionRoadBridgeConstructionDepotData;
            // Every depot gets a row, but only depots with no target road bridge become selectable
            // in the world; an assigned depot shows a disabled row instead.
            if (data.targetRoadBridge == null){
                selectableEntities.Add(building);
            }
        }
        ReusableData.Release(buildings);
        // The mode switch must come before the cast below, which expects the current input state
        // to be an InputSelectEntityState.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        (InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(selectableEntities);
    }

    public override void CustomRefresh(){
        int count = targetBuildingRows.Count;
        while (count-- > 0){
            targetBuildingRows[count].Refresh();
        }
    }

    public void OnRowClicked(EntityInfoSelectRoadBridgeConstructionDepotSidePanelRowUI rowUI){
        OnSelect(rowUI.targetConstructionDepot);
    }

    private void OnSelect(Building constructionDepot){
        Game.instance.RecordUserCommand(new AssignRoadBridgeConstructionDepotUserCommand(sourceRoadBridge, constructionDepot), Player.me);
        Close();
    }

    public void ClickClose(){
        Close();
    }
}
