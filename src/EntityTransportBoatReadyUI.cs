/*
 * Shows the sub-panel for a transport boat that is under construction or ready for a task. Route
 * creation is disabled while the owner has fewer than two ports, and buttons open the expedition
 * port picker or start stop editing. Completing construction refreshes the panel, and becoming a
 * colony ship moves the info panel to the colony ship section.
 */
using System;
using TMPro;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

public class EntityTransportBoatReadyUI : EntitySubInfoUI
{    
  
    public GameObject underConstructionGrp;
    public GameObject readyGrp;
    public GameObject notEnoughPortsGrp;
    public Button createRouteBtn;

    TransportBoat boat;
  

    public void Init(TransportBoat boat){
        this.boat = boat;

        Open();
    }

    protected override void AddListeners()
    {
        boat.onChangeColonyShipState += Boat_onChangeColonyShipState;
        boat.onConstructionComplete += Boat_onConstructionComplete;
        
    }

    protected override void RemoveListeners()
    {
        if(boat != null){
            boat.onChangeColonyShipState -= Boat_onChangeColonyShipState;
            boat.onConstructionComplete -= Boat_onConstructionComplete;
        }
        
    }

    void Boat_onChangeColonyShipState(bool isColonyShip)
    {
        // Only a switch to colony ship changes section; a false value is ignored.
        if(isColonyShip == true){
            GameUI.instance.entityInfoPanel2UI.GoToSection( EntityInfo2PanelUI.Section.TRANSPORT_BOAT_COLONY_SHIP );
        }
    }

    void Boat_onConstructionComplete()
    {
        Refresh();
    }

    public override void Refresh()
    {
        // The construction and ready groups are mutually exclusive on the boat's state.
        underConstructionGrp.SetActive(boat.state == Boat.State.UNDER_CONSTRUCTION);
        readyGrp.SetActive(boat.state != Boat.State.UNDER_CONSTRUCTION);

        // A route needs at least two ports, so an owner with 0 or 1 ports gets a disabled button
        // and a warning.
        bool notEnoughPorts = boat.ownerData.owner.ports.Count <= 1;
        createRouteBtn.interactable = ( notEnoughPorts == false );
        notEnoughPortsGrp.SetActive( notEnoughPorts );

    }

    public override void Close()
    {
        base.Close();

        // The boat is cleared after base.Close; RemoveListeners skips the boat's events when it is
        // null.
        boat = null;
    }

    public void ClickAssignExpedition(){
        GameUI.instance.entityInfoPanel2UI.OpenSelectExpeditionPortSidePanel(boat);
    }

    public void ClickCreateRoute(){
        boat.StartModifyingVehicleStops();
    }
}
