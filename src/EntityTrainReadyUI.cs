/*
 * Shows whether a train is still under construction or ready, and lets the player start creating a
 * route only when the owner has at least two train stations.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityTrainReadyUI : EntitySubInfoUI
{
	public GameObject underConstructionGrp;

	public GameObject readyGrp;

	public GameObject notEnoughTrainStationsGrp;

	public Button createRouteBtn;

	private Train train;

	public void Init(Train train)
	{
		this.train = train;
		Open();
	}

	private void Boat_onChangeColonyShipState(bool isColonyShip)
	{
		if (isColonyShip)
		{
			GameUI.instance.entityInfoPanel2UI.GoToSection(EntityInfo2PanelUI.Section.TRANSPORT_BOAT_COLONY_SHIP);
		}
	}

	private void Boat_onConstructionComplete()
	{
		Refresh();
	}

	public override void Refresh()
	{
		underConstructionGrp.SetActive(train.state == Train.State.UNDER_CONSTRUCTION);
		readyGrp.SetActive(train.state != Train.State.UNDER_CONSTRUCTION);
		// With one station or none there is nothing to route between, so the button is disabled
		// and the warning group shown.
		bool notEnoughStations = train.ownerData.owner.trainStations.Count <= 1;
		createRouteBtn.interactable = !notEnoughStations;
		notEnoughTrainStationsGrp.SetActive(notEnoughStations);
	}

	public override void Close()
	{
		base.Close();
		train = null;
	}

	public void ClickCreateRoute()
	{
		// Hands route creation to the train by starting its stop-modification mode.
		train.StartModifyingVehicleStops();
	}
}
