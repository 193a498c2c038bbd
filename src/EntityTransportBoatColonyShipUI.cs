/*
 * Drives the colony ship panel for a transport boat. Until the boat is ready to sail it shows a
 * provisions-loading group. After that it shows navigation, the build-harbour action and, once a
 * target port exists, the new harbour's progress. The panel also switches the InputManager between
 * boat navigation, single-building placement and select mode, and redraws a route overlay whenever
 * the boat's layer or route changes. The isClosing flag makes the input-mode handler and Refresh
 * ignore the mode switches that Close itself performs.
 */
using System;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

public class EntityTransportBoatColonyShipUI : EntitySubInfoUI
{
    /// <summary>
    /// Full width of the new-harbour progress bar; for example, a progress of 0.4 gives a width of
    /// 116.
    /// </summary>
    float maxBarWidth = 290;
    
    [Header("Loading")]
    public GameObject loadingGrp;
    public TextMeshProUGUI loadingDescriptionLbl;
    public Button loadingCancelBtn;

    [Header("Navigation")]
    public GameObject navigationGrp;

    [Header("Build Harbour")]
    public GameObject buildHarbourGrp;
    public TextMeshProUGUI buildHarbourDescriptionLbl;
    public Button buildHarbourBtn;
    public TextMeshProUGUI buildHarbourButtonLbl;

    [Header("New Harbour Placed")]
    public GameObject newHarbourPlacedGrp;
    public GameObject newHarbourNoRouteWarningGrp;
    public GameObject newHarbourDescriptionGrp;
    public GameObject newHarbourProgressGrp;
    public Image progressImg;
    public TextMeshProUGUI progressTxt;

   

    [Header("Cancel")]
    public GameObject cancelGrp;

    TransportBoat boat;
    /// <summary>
    /// Captured at Init from the boat's expedition target and used when entering harbour placement.
    /// </summary>
    BuildingID targetBuildingId;
    /// <summary>
    /// True only while Close runs, so handlers triggered by Close's own mode switches return early.
    /// </summary>
    bool isClosing;

    /// <summary>
    /// The handle returned by DrawOverlay, so ClearOverlay removes only this panel's route.
    /// </summary>
    int routeOverlayId;

    public void Init(TransportBoat boat){
        this.boat = boat;

        targetBuildingId = boat.expeditionTargetBuildingId;

        // The route is drawn before Open, and isClosing is reset so the panel reacts again after a
        // previous Close.
        RefreshRouteOverlay();

        isClosing = false;
        Open();
    }

    protected override void AddListeners()
    {
        InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
        boat.onChangeColonyShipState += Boat_onChangeColonyShipState;

        boat.onColonyShipTargetPortAssigned += BoatOnonColonyShipTargetPortAssigned;

        boat.boatLocomotorData.onNewLayer += BoatLocomotorData_onNewLayer;
        boat.boatLocomotorData.onNewRoute += BoatLocomotorData_onNewRoute;
    }

    

    protected override void RemoveListeners()
    {
        InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;

        // The static InputManager event is always unsubscribed, while the boat's events are
        // unsubscribed only when a boat is still set.
        if(boat != null){
            boat.onChangeColonyShipState -= Boat_onChangeColonyShipState;
            boat.onColonyShipTargetPortAssigned -= BoatOnonColonyShipTargetPortAssigned;

            boat.boatLocomotorData.onNewLayer -= BoatLocomotorData_onNewLayer;
            boat.boatLocomotorData.onNewRoute -= BoatLocomotorData_onNewRoute;

        }

        
    }

    void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode)
    {
        // The checks run in order. A close in progress is ignored, entering BUILD_SINGLE is
        // ignored, and leaving BUILD_SINGLE with no target port returns to navigation for this
        // boat. Entering navigation refreshes, and any other mode without a target port closes the
        // info panel.
        if(isClosing){
            return;
        }

        if(mode == InputManager.InputMode.BUILD_SINGLE){
            return;
        }
        if(prevMode == InputManager.InputMode.BUILD_SINGLE && boat.colonyShipTargetPort == null){
            InputManager.instance.SwitchInputMode( InputManager.InputMode.BOAT_NAVIGATION );
            // ChangeBoat is only called when the switch actually produced a navigation state.
            if(InputManager.instance.currentInputState is InputBoatNavigationState){
                (InputManager.instance.currentInputState as InputBoatNavigationState).ChangeBoat( boat );
            }
            Refresh();
            return;
        }

        if(mode == InputManager.InputMode.BOAT_NAVIGATION){
            Refresh();
            return;
        }

        if(boat.colonyShipTargetPort == null){
            GameUI.instance.entityInfoPanel2UI.Close();
        }
    }

    void Boat_onChangeColonyShipState(bool obj)
    {
        Refresh();
    }

    void BoatOnonColonyShipTargetPortAssigned()
    {
        // Once a target port is assigned, input goes back to select mode.
        InputManager.instance.RevertToSelectMode();
    }

    void BoatLocomotorData_onNewLayer(FloorTileLayer obj)
    {
        RefreshRouteOverlay();
    }

    void BoatLocomotorData_onNewRoute()
    {
        RefreshRouteOverlay();
    }

    void EnterBuildHarbourMode()
    {
        // Starts single-building placement for the expedition's building type, tied to this boat
        // at Age.LEVEL_1.
        InputManager.instance.SwitchInputMode( InputManager.InputMode.BUILD_SINGLE );
        (InputManager.instance.currentInputState as InputBuildSingleState).SetSingleBuilding( targetBuildingId, boat, Age.LEVEL_1 );
    }

    public override void Refresh()
    {
        // Does nothing while closing or after the boat has been cleared.
        if(isClosing || boat == null){
            return;
        }

        // There are three layouts. A boat that is not a colony ship hides every group, an unready
        // colony ship shows only loading, and a ready one shows navigation, build and cancel.
        if(boat.isColonyShip){
            
            if(boat.isColonyShipReadyToSail){

                loadingGrp.SetActive(false);
                navigationGrp.SetActive(true);
                buildHarbourGrp.SetActive(true);
                cancelGrp.SetActive(true);

                newHarbourPlacedGrp.SetActive( false );

                // With no target port, the description names the home port when there is one. With
                // a target port, navigation is swapped for the placed-harbour group.
                if(boat.colonyShipTargetPort == null){
                    if(boat.colonyShipHomePort != null){
                        buildHarbourDescriptionLbl.text = ReusableData.FormatString( LocalizationManager.GetTranslation("TransportBoatColonyShip_BuildHarbourDesc1"), boat.colonyShipHomePort.GetName() );
                    } else {
                        buildHarbourDescriptionLbl.text = LocalizationManager.GetTranslation("TransportBoatColonyShip_BuildHarbourDesc2");
                    }
                } else {
                    navigationGrp.SetActive(false);
                    newHarbourPlacedGrp.SetActive( true );

                    // An idle boat shows the no-route warning in place of the progress and
                    // description.
                    bool isNotIdle = boat.state != Boat.State.IDLE;

                    newHarbourProgressGrp.SetActive( isNotIdle );
                    newHarbourDescriptionGrp.SetActive( isNotIdle );
                    newHarbourNoRouteWarningGrp.SetActive( !isNotIdle );
                    if(isNotIdle){
                        float progress = boat.GetProgress();
                        Vector2 size = progressImg.rectTransform.sizeDelta;
                        // The width is maxBarWidth * progress. For example, 0.4 gives 116 and the
                        // text "40%", while a negative progress leaves the text empty.
                        size.x = maxBarWidth * progress;
                        progressImg.rectTransform.sizeDelta = size;
                        progressImg.color = ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY;
                        
                        progressTxt.text = (progress >= 0f ) ? Mathf.RoundToInt( progress * 100f ).ToString()   + "%" : "";
                    }


                    if(boat.colonyShipHomePort != null){
                        buildHarbourDescriptionLbl.text = ReusableData.FormatString( LocalizationManager.GetTranslation("TransportBoatColonyShip_BuildHarbourDesc3"), boat.colonyShipHomePort.GetName() );
                    } else {
                        buildHarbourDescriptionLbl.text = LocalizationManager.GetTranslation("TransportBoatColonyShip_BuildHarbourDesc4");
                    }
                }

                // The build button is available only while no target port has been assigned.
                buildHarbourBtn.gameObject.SetActive( boat.colonyShipTargetPort == null );

                // The label switches to cancel text in BUILDING_LAYER_PRIORITY mode. Otherwise it
                // names the building the expedition will build.
                if(InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILDING_LAYER_PRIORITY){
                    buildHarbourButtonLbl.text = LocalizationManager.GetTranslation("TransportBoatColonyShip_BuildHarbourCancel");
                } else {
                    buildHarbourButtonLbl.text = ReusableData.FormatString( LocalizationManager.GetTranslation("TransportBoatExpedition_Build"), CustomEnumExt.ToName(boat.expeditionTargetBuildingId) );
                }

                // Enter navigation mode...
                if(boat.colonyShipTargetPort == null){
                    // Refresh itself enters navigation for this boat, but not while already
                    // navigating or placing the harbour, so it does not override placement.
                    if(InputManager.instance.currentInputState.inputMode != InputManager.InputMode.BOAT_NAVIGATION && InputManager.instance.currentInputState.inputMode != InputManager.InputMode.BUILD_SINGLE){
                        InputManager.instance.SwitchInputMode(InputManager.InputMode.BOAT_NAVIGATION);
                        (InputManager.instance.currentInputState as InputBoatNavigationState).ChangeBoat( boat );
                    }
                }
                return;
            } else {
                loadingGrp.SetActive(true);
                navigationGrp.SetActive(false);
                buildHarbourGrp.SetActive(false);
                cancelGrp.SetActive(false);
                newHarbourPlacedGrp.SetActive( false );

                if(boat.IsDocked()){
                    
                    // While docked, this shows the item count in the home port's expedition
                    // storage and hides cancel. While moving, it names the target port, or
                    // "[unknown]", and shows cancel.
                    loadingDescriptionLbl.text = ReusableData.FormatString( LocalizationManager.GetTranslation("TransportBoatColonyShip_ProvisionsLoading"), boat.colonyShipHomePort.harbourExpeditionStorageData.GetStoredItemCount() );
                    

                    loadingCancelBtn.gameObject.SetActive(false); 
                } else {
                    loadingDescriptionLbl.text = ReusableData.FormatString( LocalizationManager.GetTranslation("TransportBoatColonyShip_ProvisionsCollecting"), boat.targetPort != null ? boat.targetPort.GetName() : "[unknown]"
                    );

                    loadingCancelBtn.gameObject.SetActive(true); 
                    
                }
            }
        } else {
            loadingGrp.SetActive(false);
            navigationGrp.SetActive(false);
            buildHarbourGrp.SetActive(false);
            cancelGrp.SetActive(false);
            newHarbourPlacedGrp.SetActive( false );
        }

    }

    public override void Close()
    {
        Debug.Log("EntityTransportBoatColonyShipUI.Close() - InputManager.instance.currentInputState.inputMode:" + InputManager.instance.currentInputState.inputMode.ToString());
        // Set before the mode switches below so InputManager_onInputModeUpdated ignores them, and
        // reset at the end so the panel can be reused.
        isClosing = true;
        if(InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BOAT_NAVIGATION){
            InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
        } else 
        if(InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILD_SINGLE){
            InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
        } 

        base.Close();

        // The overlay is cleared after the boat is released; it uses only the stored
        // routeOverlayId.
        boat = null;

        ClearOverlay();

        isClosing = false;
    }   

    void ClearOverlay(){
        // Clear Preview...
        GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayId);
    }

    void RefreshRouteOverlay()
    {
        
        // The old overlay is always cleared first, so a stale route never stays on screen.
        ClearOverlay();

        FloorTileLayer fromLayer = boat.boatLocomotorData.currentLayer;
        FloorTileLayer toLayer = boat.boatLocomotorData.GetFinalTargetFloorTileLayer();

        // Nothing is drawn when the boat is already on its final target layer.
        if(fromLayer == toLayer){
            return;
        }

        List<FloorTileLayerDirectionsItem> directions = ReusableData.GetFloorTileLayerDirectionsItemList();

        // Converts the queue of remaining layer sub-sequences into directions, passing the next
        // layer when one is set.
        FloorTileLayer.ConvertQueueToDirections(boat.boatLocomotorData.floorTileLayerSubSequenceQueue, directions, (boat.boatLocomotorData.nextLayerSub != null) ? boat.boatLocomotorData.nextLayerSub.layer : null);

        // Colony ships use the navigation overlay style, and other boats use the active-route
        // style.
        routeOverlayId = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(boat.isColonyShip ? RouteOverlayRender.Type.BOAT_NAVIGATION : RouteOverlayRender.Type.ACTIVE_BOAT_ROUTE_DIRECTION, directions, 1f);


        ReusableData.Release(directions);
    }

    public void ClickBuildHarbour(){
        EnterBuildHarbourMode();
    }

    public void ClickCancelNewHarbour(){
        // Cancelling goes through a recorded user command for the local player rather than
        // changing the boat directly.
        Game.instance.RecordUserCommand(
            new CancelBoatExpeditionNewHarbourUserCommand(boat),
            Player.me
        );
    }

    public void ClickCancelExpedition(){

        // The cancel command is recorded only from the confirmation callback.
        GameUI.instance.alertPanelUI.Init(
            LocalizationManager.GetTranslation("CancelExpeditionConfirm"), 
            ()=>{
                Game.instance.RecordUserCommand(
                    new CancelExpeditionUserCommand(boat),
                    Player.me
                );
            }, null);
    }
}
