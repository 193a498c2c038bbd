/*
 * Shows and edits the ordered stop list of either a boat or a train, whichever Init receives, with
 * the boat branch checked first in every method. Init binds the vehicle, builds pooled rows,
 * switches between the idle and modifying button groups, and draws the route on the map. While the
 * vehicle is in modifying mode, rows and overlay come from its modifyingVehicleStops and
 * RefreshValidity decides whether the confirm button is usable. Otherwise they come from
 * vehicleStops. The click handlers only record user commands or open other panels, and the panel
 * redraws through the handlers wired in AddListeners when the vehicle raises its change events.
 * Close releases rows and overlays, then unbinds both vehicles and clears isOpen.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using System;
using I2.Loc;

public class EntityTransportVehicleStopsUI : EntitySubInfoUI
{
	[Header("Stuck Train")]
	public GameObject stuckVehicleGrp;

	[Header("Description")]
	public TextMeshProUGUI descriptionLbl;

	[Header("Vehicle Stops")]
	public GameObject emptyGrp;
	public Transform rowHolder;

	[Header("Modify")]
	public GameObject startModifyGrp;
	public TextMeshProUGUI modifyButtonLbl;
	public Button clearRouteBtn;

	[Header("Modifying")]
	public GameObject modifyingGrp;
	public TextMeshProUGUI modifyingValidityLbl;
	public TextMeshProUGUI addVehicleStopButtonLbl;
	public Button addVehicleStopBtn;
	public Button confirmPortCallsBtn;

	TransportBoat boat;
	Train train;

	List<EntityTransportVehicleStopsRowUI> rows = new List<EntityTransportVehicleStopsRowUI>();
	List<Track> tempTracks = new List<Track>();

	/// <summary>
	/// Guards the panel. Init ignores calls while it is true, and Draw and RefreshState return at
	/// once while it is false. Close and UnInitGame reset it.
	/// </summary>
	bool isOpen = false;


	public void Init(TransportBoat boat, Train train)
	{
		// A second Init while the panel is open is ignored, even for a different vehicle, so Close
		// must run before rebinding.
		if (isOpen)
			return;

		// Set before Draw and RefreshState, because both of them do nothing while isOpen is false.
		isOpen = true;

		this.boat = boat;
		this.train = train;

		Refresh();
		Draw();

		RefreshState();

		// If both a boat and a train are passed, the boat's texts win, matching the boat-first
		// branching everywhere else.
		if (boat != null)
		{
			descriptionLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityTransportVehicleStopsBoatIntro"), boat.GetName());
			addVehicleStopButtonLbl.text = LocalizationManager.GetTranslation("EntityTransportVehicleStopsBoatAction");
		}
		else if (train != null)
		{
			descriptionLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityTransportVehicleStopsTrainIntro"), train.GetName());
			addVehicleStopButtonLbl.text = LocalizationManager.GetTranslation("EntityTransportVehicleStopsTrainAction");
		}

		ShowActiveRouteOverlay();

		RefreshStuckAlert();

		addVehicleStopBtn.gameObject.SetActive(true);

		Open();
	}

	/// <summary>
	/// Each vehicle type gets its own handler set: boats also track construction completion, trains
	/// also track their stuck flag, and both listen for new buildings. RemoveListeners must stay an
	/// exact mirror of this, or handlers on a vehicle outlive the panel.
	/// </summary>
	protected override void AddListeners()
	{
		if (boat != null)
		{
			boat.onModifyingVehicleStopsChanged += Boat_onModifyingSeaConnectionsChanged;
			boat.onTempVehicleStopAdded += Boat_onTempSeaConnectionAdded;
			boat.onTempVehicleStopRemoved += Boat_onTempSeaConnectionRemoved;
			boat.onTempVehicleStopsChanged += Boat_onTempSeaConnectionsChanged;
			boat.onVehicleStopsCleared += Boat_onVehicleStopsCleared;
			boat.onConstructionComplete += Boat_onConstructionComplete;
		}
		else if (train != null)
		{
			train.onModifyingVehicleStopsChanged += Train_onModifyingSeaConnectionsChanged;
			train.onTempVehicleStopAdded += Train_onTempSeaConnectionAdded;
			train.onTempVehicleStopRemoved += Train_onTempSeaConnectionRemoved;
			train.onTempVehicleStopsChanged += Train_onTempSeaConnectionsChanged;
			train.onVehicleStopsCleared += Train_onVehicleStopsCleared;
			train.onStuckChanged += Train_onStuckChanged;

		}

		// Any building creation reaches the handler, but only harbours lead to a row refresh.
		GameEventAggregator.Listen<Building>(this, "meBuildingCreated", Instance_onBuildingCreated);
	}

	protected override void RemoveListeners()
	{
		if (boat != null)
		{
			boat.onModifyingVehicleStopsChanged -= Boat_onModifyingSeaConnectionsChanged;
			boat.onTempVehicleStopAdded -= Boat_onTempSeaConnectionAdded;
			boat.onTempVehicleStopRemoved -= Boat_onTempSeaConnectionRemoved;
			boat.onTempVehicleStopsChanged -= Boat_onTempSeaConnectionsChanged;
			boat.onVehicleStopsCleared -= Boat_onVehicleStopsCleared;
			boat.onConstructionComplete -= Boat_onConstructionComplete;
		}
		else if (train != null)
		{
			train.onModifyingVehicleStopsChanged -= Train_onModifyingSeaConnectionsChanged;
			train.onTempVehicleStopAdded -= Train_onTempSeaConnectionAdded;
			train.onTempVehicleStopRemoved -= Train_onTempSeaConnectionRemoved;
			train.onTempVehicleStopsChanged -= Train_onTempSeaConnectionsChanged;
			train.onVehicleStopsCleared -= Train_onVehicleStopsCleared;
			train.onStuckChanged -= Train_onStuckChanged;
		}

		GameEventAggregator.StopListening(this, "meBuildingCreated");
	}

	void Boat_onModifyingSeaConnectionsChanged(bool obj)
	{
		Draw();
		RefreshState();
	}

	void Boat_onTempSeaConnectionAdded(TransportBoat arg1, VehicleStop arg2)
	{
		// The boat-added handler is the only one that passes true, so only a newly added boat stop
		// triggers the scroll call.
		Draw(true);
		RefreshValidity();
	}

	void Boat_onTempSeaConnectionRemoved(TransportBoat arg1, VehicleStop arg2)
	{
		Draw();
		RefreshValidity();
	}

	void Boat_onTempSeaConnectionsChanged(TransportBoat arg1)
	{
		Draw();
		RefreshValidity();
	}

	void Boat_onConstructionComplete()
	{
		Refresh();
	}

	void Boat_onVehicleStopsCleared(TransportBoat obj)
	{
		Draw();
	}

	void Train_onModifyingSeaConnectionsChanged(bool obj)
	{
		Draw();
		RefreshState();
	}

	void Train_onTempSeaConnectionAdded(Train arg1, VehicleStop arg2)
	{
		Draw();
		RefreshValidity();
	}

	void Train_onTempSeaConnectionRemoved(Train arg1, VehicleStop arg2)
	{
		Draw();
		RefreshValidity();
	}

	void Train_onTempSeaConnectionsChanged(Train arg1)
	{
		Draw();
		RefreshValidity();
	}

	void Train_onVehicleStopsCleared(Train obj)
	{
		Draw();
	}

	void Train_onStuckChanged(bool isStuck)
	{
		RefreshStuckAlert();
	}

	/// <summary>
	/// Non-harbour buildings are ignored; a new harbour refreshes the existing rows without
	/// rebuilding them.
	/// </summary>
	void Instance_onBuildingCreated(Building building)
	{
		if (building.IsHarbour())
		{
			Refresh();
			return;
		}
	}

	/// <summary>
	/// Boats never show the stuck alert; for a train it follows train.isStuck.
	/// </summary>
	void RefreshStuckAlert()
	{
		if (boat != null)
		{
			stuckVehicleGrp.SetActive(false);
		}
		else if (train != null)
		{
			stuckVehicleGrp.SetActive(train != null && train.isStuck);
		}
	}

	/// <summary>
	/// Hands every pooled row of this type back through the pool manager, then drops this panel's
	/// references to them.
	/// </summary>
	void Clear()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityTransportVehicleStopsRowUI>();
		rows.Clear();
	}

	/// <summary>
	/// Rebuilds all rows from scratch. Clear runs before the isOpen check, so a closed panel is
	/// left with no rows. Each stop gets a row with its index, the total count and an is-last flag.
	/// When there are two or more stops, an extra row for stop 0 is appended with the trailing flag
	/// set, to show the loop back to the start. Example: stops A,B,C give rows A(0), B(1), C(2,
	/// last), then A again.
	/// </summary>
	void Draw(bool isAutoScrollToEnd = false)
	{
		Clear();

		if (!isOpen)
			return;

		List<VehicleStop> vehicleStops = null;
		bool isModifying = false;

		if (boat != null)
		{
			// The mode flag is read once here and passed to every stop row, so the rows and the
			// list choice always agree.
			isModifying = boat.isModifyingVehicleStops;

			if (boat.isModifyingVehicleStops)
				vehicleStops = boat.modifyingVehicleStops;
			else
				vehicleStops = boat.vehicleStops;
		}
		else if (train != null)
		{
			isModifying = train.isModifyingVehicleStops;
            if (train.isModifyingVehicleStops)
                vehicleStops = train.modifyingVehicleStops;
            else
                vehicleStops = train.vehicleStops;
        }
		
        int i = vehicleStops.Count;

        // The empty group is shown only when the chosen list has no stops.
        emptyGrp.SetActive(i == 0);
			

		for (var j = 0; j < i; j++)
		{
			var vehicleStop = vehicleStops[j];
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityTransportVehicleStopsRowUI>();
			row.Init(boat, train, vehicleStop, j, i, j == i-1);
			row.SetModifying(isModifying);
			row.Activate(rowHolder);
			rows.Add(row);
		}

		// A single stop has nowhere to return to, so the closing row needs at least two stops.
		if (i>1)
		{
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityTransportVehicleStopsRowUI>();
			row.Init(boat, train, vehicleStops[0], 0, i, false, true);
			row.Activate(rowHolder);
			rows.Add(row);
		}

		if (isAutoScrollToEnd)
		{
			GameUI.instance.entityInfoPanel2UI.ScrollToPosition(0);
		}
	}

	/// <summary>
	/// Switches between the modifying group (with validity check and overlay of the pending list)
	/// and the start-modify group (with overlay of the committed list).
	/// </summary>
	void RefreshState()
	{
		if (!isOpen)
			return;

		if (boat != null)
		{
			if (boat.isModifyingVehicleStops)
			{
				modifyingGrp.SetActive(true);
				startModifyGrp.SetActive(false);
				
				RefreshValidity();
				ShowModifyingRouteOverlay();
			}
			else
			{
				modifyingGrp.SetActive(false);
				startModifyGrp.SetActive(true);

				ShowActiveRouteOverlay();
			}

			// The button label and the clear button depend on the committed list, not the pending
			// one. A non-empty route reads as "change" and can be cleared; an empty route reads as
			// "set".
			modifyButtonLbl.text = (boat.vehicleStops.Count > 0 ? LocalizationManager.GetTranslation("EntityTransportVehicleStopsChangeRoute") : LocalizationManager.GetTranslation("EntityTransportVehicleStopsSetRoute"));
			clearRouteBtn.gameObject.SetActive(boat.vehicleStops.Count > 0);
		}
		else if (train != null)
		{
			if (train.isModifyingVehicleStops)
			{
				modifyingGrp.SetActive(true);
				startModifyGrp.SetActive(false);
				
				RefreshValidity();
				ShowModifyingRouteOverlay();
			}
			else
			{
				modifyingGrp.SetActive(false);
				startModifyGrp.SetActive(true);

				ShowActiveRouteOverlay();
			}

			modifyButtonLbl.text = (train.vehicleStops.Count > 0 ? LocalizationManager.GetTranslation("EntityTransportVehicleStopsChangeRoute") : LocalizationManager.GetTranslation("EntityTransportVehicleStopsSetRoute"));
			clearRouteBtn.gameObject.SetActive(train.vehicleStops.Count > 0);
		}
	}

	/// <summary>
	/// Validates the pending list against three rules, checked in order, where only the first
	/// failure writes its message. The list needs at least two stops, no two neighbouring stops may
	/// share a building, and the first and last stop may not share a building because the route
	/// wraps around. Example: A,A,B fails the neighbour rule, and A,B,A fails the start/end rule.
	/// The label is shown and the confirm button disabled only when a rule fails.
	/// </summary>
	void RefreshValidity()
	{
		bool isValid = true;

		List<VehicleStop> vehicleStops = null;

		if (boat != null)
			vehicleStops = boat.modifyingVehicleStops;
		else if (train != null)
			vehicleStops = train.modifyingVehicleStops;

        if (vehicleStops.Count < 2)
        {
            modifyingValidityLbl.text = LocalizationManager.GetTranslation("EntityTransportVehicleStopsMinimum");
            isValid = false;
        }

        if (isValid)
		{
			VehicleStop prev = null;
			foreach (var connection in vehicleStops)
			{
				if (prev != null && connection.building == prev.building)
				{
					modifyingValidityLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityTransportVehicleStopsInvalidSequence"), connection.building.GetName());
					isValid = false;
					break;
				}

				prev = connection;
			}
		}

		if (isValid)
		{
            // Reached only with two or more stops, so both indices exist. With exactly two stops
            // this also catches the pair A,A.
            if (vehicleStops[0].building == vehicleStops[vehicleStops.Count-1].building)
            {
				if (boat != null)
					modifyingValidityLbl.text = LocalizationManager.GetTranslation("EntityTransportVehicleStopsInvalidBoatStartEnd");
				else if (train != null)
					modifyingValidityLbl.text = LocalizationManager.GetTranslation("EntityTransportVehicleStopsInvalidTrainStartEnd");
                isValid = false;
            }
        }

		// The message label is shown only for an invalid list, and the confirm button is usable
		// only for a valid one.
		modifyingValidityLbl.gameObject.SetActive(!isValid);
		confirmPortCallsBtn.interactable = isValid;

		// The pending route overlay is redrawn after every validity check, so it tracks each added
		// or removed stop.
		ShowModifyingRouteOverlay();
	}

	void ShowActiveRouteOverlay()
	{
		if (boat != null)
		{
			ShowRouteOverlay(boat.vehicleStops);
		}
		else if (train != null)
		{
			ShowRouteOverlay(train.vehicleStops);
        }

	}

	void ShowModifyingRouteOverlay()
	{
		if (boat != null)
		{
			ShowRouteOverlay(boat.modifyingVehicleStops);
		}
		else if (train != null)
		{
			ShowRouteOverlay(train.modifyingVehicleStops);
		}
	}

	/// <summary>
	/// Holds the IDs returned by DrawOverlay, so ClearRouteOverlays can remove exactly the overlays
	/// this panel drew.
	/// </summary>
	List<int> routeOverlayIds = new List<int>();
	void ClearRouteOverlays()
	{
		for (int i = routeOverlayIds.Count - 1; i >= 0; i--)
		{
			GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayIds[i]);
		}

		routeOverlayIds.Clear();
	}

	/// <summary>
	/// Draws one leg per stop, from stop j to stop j+1, with the last leg wrapping to stop 0. With
	/// exactly two stops, the wrap leg is skipped and the single leg is drawn with the RETURN type,
	/// so A,B draws only A→B. Every call first removes the previously drawn overlays.
	/// </summary>
	void ShowRouteOverlay(List<VehicleStop> vehicleStops)
	{
		ClearRouteOverlays();

		int i = vehicleStops.Count;
		for (int j = 0; j < i; j++)
        {
			if (i == 2 && j == i-1)
				continue;

	    	var vs = vehicleStops[j];

		    var building = vs.building;
		    var destinationBuilding = j == i - 1 ? vehicleStops[0].building : vehicleStops[j+1].building;

			var layers = ReusableData.GetLayerList();
		    var skipSeaDirectionItems = ReusableData.GetFloorTileLayerDirectionsItemList();

		    // A harbour leg routes over sea between the two docking layers. The leg is dropped if
		    // either end has none, which includes a destination without pier data.
		    if (building.typeId.IsHarbour())
		    {
		        var srcDockingLayer = building?.pierData?.GetVisualDockingLayer();
		        var dstDockingLayer = destinationBuilding?.pierData?.GetVisualDockingLayer();
		        if (srcDockingLayer == null || dstDockingLayer == null)
			        continue;
			     
		        FloorTileLayerPathfinder.CalculateFloorTileLayerHarbourSeaRoute(srcDockingLayer, dstDockingLayer, FloorData.defaultBoatHeight, layers);
			}
		    else if (building.trainStationData != null)
		    {
			    ReusableData.tempTracks.Clear();
			    building.trainStationData.GetTracks(ReusableData.tempTracks);
			    // The path starts from the station's third track when it has more than two tracks;
			    // otherwise the start track is null.
			    var firstTrack = ReusableData.tempTracks.Count <= 2 ? null : ReusableData.tempTracks[2];
			    tempTracks.Clear();
			    TrackPathfinder.CalculateFloorTileLayerTrackRoute(tempTracks, firstTrack, destinationBuilding.trainStationData, 2);
			    // Only the end layer of each track on the computed path is added to the layer
			    // list.
			    foreach (var track in tempTracks)
			    {
				    layers.Add(track.GetEndLayer());
			    }
			}

		    FloorTileLayer.ConvertListToDirections(layers, skipSeaDirectionItems);

		    // Only a bound boat turns the directions into a drawn overlay and records its ID. For
		    // a train, the path is built and then released without being drawn.
		    if (boat != null)
		    {
			    var overlayId = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(i == 2 ? RouteOverlayRender.Type.ACTIVE_BOAT_ROUTE_RETURN : RouteOverlayRender.Type.ACTIVE_BOAT_ROUTE_DIRECTION, skipSeaDirectionItems);
			    routeOverlayIds.Add(overlayId);
        }

		    ReusableData.Release(layers);
	    ReusableData.Release(skipSeaDirectionItems);
	    }
	}

	/// <summary>
	/// Forwards to each row currently held; rows are not rebuilt here.
	/// </summary>
	public override void Refresh()
	{
		for (var j = 0; j < rows.Count; j++)
		{
			rows[j].Refresh();
		}
	}

	// Close panel
	public override void Close()
	{
		// Rows and overlays are cleared while the vehicle references are still set. Only then are
		// the vehicles unbound and isOpen reset, so a later Init can bind again.
		Clear();
		ClearRouteOverlays();
		base.Close();
		boat = null;
		train = null;
		isOpen = false;
	}

	public override void UnInitGame()
	{
		base.UnInitGame();
		// Only isOpen is reset here; the bound vehicle, rows and overlay IDs are left as they are.
		isOpen = false;
	}

	/// <summary>
	/// Records the clear command for the bound vehicle, then reactivates the info panel on that
	/// same vehicle with the automatic section.
	/// </summary>
	void DoClearAllVehicleStops()
	{
		if (boat != null)
		{
			Game.instance.RecordUserCommand(new ClearPortCallsUserCommand(boat), Player.me);


			GameUI.instance.entityInfoPanel2UI.Activate(boat, EntityInfo2PanelUI.Section._AUTO);
		}
		else if (train != null)
		{
			Game.instance.RecordUserCommand(new ClearTrainStopsUserCommand(train), Player.me);

			GameUI.instance.entityInfoPanel2UI.Activate(train, EntityInfo2PanelUI.Section._AUTO);
		}
	}

	public void OnSelectVehicleStopSidePanelClosed()
	{
		// Restores the add button that ClickAddVehicleStop hid while the side panel was open.
		addVehicleStopBtn.gameObject.SetActive(true);
	}

	/// <summary>
	/// Records a command to enter modifying mode. The panel changes nothing itself and redraws
	/// through its modifying-changed handler when the vehicle raises that event.
	/// </summary>
	public void ClickModifySeaConnection()
	{
		if (boat != null)
		{
			Game.instance.RecordUserCommand(new ChangeVehicleStopsModificationStateUserCommand(boat.uid, true), Player.me);
		}
		else if (train != null)
		{
			Game.instance.RecordUserCommand(new ChangeVehicleStopsModificationStateUserCommand(train.uid, true), Player.me);
		}
	}
	
	public void ClickAddVehicleStop()
    {
		// Both references are passed as they are; the add button stays hidden until
		// OnSelectVehicleStopSidePanelClosed runs.
		GameUI.instance.entityInfoPanel2UI.OpenSelectVehicleStopBuildingSidePanel(boat, train);
		addVehicleStopBtn.gameObject.SetActive(false);
	}

	public void ClickConfirmModifications()
	{
		if (boat != null)
		{
			// Submits the pending list exactly as it stands. The side panel is closed whichever
			// vehicle is bound.
			Game.instance.RecordUserCommand(new ConfirmBoatModifiedVehicleStops2UserCommand(boat, boat.modifyingVehicleStops), Player.me);
		}
		else if (train != null)
		{
			Game.instance.RecordUserCommand(new ConfirmTrainModifiedVehicleStops2UserCommand(train, train.modifyingVehicleStops), Player.me);
		}

		GameUI.instance.entityInfoPanel2UI.CloseSelectVehicleStopBuildingSidePanel();
	}

	public void ClickCancelModifications()
	{
		if (boat != null)
		{
			// Leaving modifying mode is recorded with false, the same command used to enter it
			// with true.
			Game.instance.RecordUserCommand(new ChangeVehicleStopsModificationStateUserCommand(boat.uid, false), Player.me);
		}
		else if (train != null)
		{
			Game.instance.RecordUserCommand(new ChangeVehicleStopsModificationStateUserCommand(train.uid, false), Player.me);

		}

		GameUI.instance.entityInfoPanel2UI.CloseSelectVehicleStopBuildingSidePanel();
	}

	/// <summary>
	/// Only asks for confirmation; clearing happens solely in the alert's callback.
	/// </summary>
	public void ClickClearSeaConnections()
	{
		if (boat != null)
		{
			GameUI.instance.alertPanelUI.Init(ReusableData.FormatString(LocalizationManager.GetTranslation("BoatClearRoute"), boat.GetName()),
			() =>
			{
				DoClearAllVehicleStops();
			});
		}
		else if (train != null)
		{
			GameUI.instance.alertPanelUI.Init(ReusableData.FormatString(LocalizationManager.GetTranslation("TrainClearRoute"), train.GetName()),
			() =>
			{
				DoClearAllVehicleStops();
			});
		}
	}
}
