/*
 * Lists the trains serving a station and draws its track routes on the floor. Init stores the
 * station, sets the add-train button state, builds the rows, draws the overlays and opens the
 * panel. Through Open in the base class, the listeners rebuild the rows on every dock or
 * departure, and rebuild both the rows and the overlays when a track connection is added or
 * removed. Refresh only updates the rows that already exist. Close returns the rows to the pool
 * and clears the overlays before the base close runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using I2.Loc;

public class EntityStationTrainsUI : EntitySubInfoUI
{
	private List<EntityStationTrainsRowUI> rows = new List<EntityStationTrainsRowUI>();
	/// <summary>
	/// Draw reuses this set so each train gets one row, even when it appears on several
	/// connections.
	/// </summary>
	private HashSet<Train> processedTrains = new HashSet<Train>();
	private List<Track> tracks = new List<Track>();

    /// <summary>
    /// Ids returned by the route overlay manager, kept so that ClearOverlays removes exactly the
    /// overlays drawn here.
    /// </summary>
    private List<int> routeOverlayIds = new List<int>();

	[Header("Docked Trains")]
	public Transform dockedRowHolder;
	public GameObject dockedEmptyGrp;
	public TextMeshProUGUI addTrainLbl;
	public Button addTrainBtn;

	// Passed in references
	private Building trainStation;

	public void Init(Building building)
	{
		trainStation = building;

		RefreshCreateButton();
		Draw();
		RefreshRouteOverlay();
		Open();
	}

	protected override void AddListeners()
	{
		trainStation.trainStationData.onTrainDocked += TrainStation_onTrainDocked;
		trainStation.trainStationData.onTrainDeparted += TrainStation_onTrainDeparted;
		
		trainStation.trainStationData.onTrackConnectionAdded += TrainStation_onSeaConnectionAdded;
		trainStation.trainStationData.onTrackConnectionRemoved += TrainStation_onSeaConnectionRemoved;
	}
	protected override void RemoveListeners()
	{
		// The guard is needed because Close nulls trainStation; Close calls base.Close first, so
		// this still unsubscribes.
		if (trainStation != null)
		{
			trainStation.trainStationData.onTrainDocked -= TrainStation_onTrainDocked;
			trainStation.trainStationData.onTrainDeparted -= TrainStation_onTrainDeparted;
			trainStation.trainStationData.onTrackConnectionAdded -= TrainStation_onSeaConnectionAdded;
			trainStation.trainStationData.onTrackConnectionRemoved -= TrainStation_onSeaConnectionRemoved;
		}
	}

	private void TrainStation_onTrainDocked(Train obj)
	{
		Draw();
	}
	private void TrainStation_onTrainDeparted(Train obj)
	{
		Draw();

	}
	private void TrainStation_onSeaConnectionRemoved(TrackConnection obj)
	{
		Draw();
		RefreshRouteOverlay();
	}
	private void TrainStation_onSeaConnectionAdded(TrackConnection obj)
	{
		Draw();
		RefreshRouteOverlay();
	}

	private void RefreshCreateButton()
	{
		bool valid = true;
		string description = "";
		// When creation is not allowed, the validity result supplies the reason shown in the label
		// and the button is disabled; when it is allowed, the label is hidden.
		if (!Game.instance.CanCreateTrain(trainStation, ref ReusableData.tempValidityResult))
		{
			valid = false;
			description = ReusableData.tempValidityResult.GetDescription();
		}

		addTrainLbl.gameObject.SetActive(!valid);
		addTrainLbl.text = description;

		addTrainBtn.interactable = valid;
	}

	private void DoAddTrain()
	{
		CreateTrainUserCommand createBoatUserCommand = new CreateTrainUserCommand(trainStation, 0, TrainID.STANDARD);
		Game.instance.RecordUserCommand(createBoatUserCommand, trainStation.ownerData.owner);

		// On success the panel switches to the new train and the command's reference is cleared;
		// otherwise the info panel closes.
		if (createBoatUserCommand.createdTrain != null)
		{
			GameUI.instance.SelectEntity(createBoatUserCommand.createdTrain, EntityInfo2PanelUI.Section._AUTO);
			createBoatUserCommand.createdTrain = null;
		}
		else
		{
			GameUI.instance.entityInfoPanel2UI.Close();
		}
	}

	private void Clear()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityStationTrainsRowUI>();
		rows.Clear();
	}

	private void Draw()
	{
		Clear();
		List<TrackConnection> connections = trainStation.trainStationData.GetTrackConnections();

		// The empty group is shown only when the station has no track connections.
		dockedEmptyGrp.SetActive(connections.Count == 0);

		processedTrains.Clear();
		foreach (TrackConnection c in connections)
		{
			// HashSet.Add returns false for a train already seen, so two connections served by the
			// same train give one row.
			if (processedTrains.Add(c.train))
			{
				EntityStationTrainsRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityStationTrainsRowUI>();
				row.Init(trainStation, c.train);
				row.Activate(dockedRowHolder, true);
				rows.Add(row);
			}
		}
	}

    private void ClearOverlays()
    {
        int i = routeOverlayIds.Count;
        while (i-- > 0)
        {
            GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayIds[i]);
        }
        routeOverlayIds.Clear();
    }

    private void RefreshRouteOverlay()
    {
        ClearOverlays();

        List<FloorTileLayer> floorLayers = ReusableData.GetLayerList();
        List<FloorTileLayerDirectionsItem> dirs = ReusableData.GetFloorTileLayerDirectionsItemList();

        // Each connection touching this station yields one overlay: OUT when this station is the
        // start, IN when it is the end. A connection naming neither station is skipped, because
        // both layers stay null.
        foreach (TrackConnection tc in trainStation.trainStationData.GetTrackConnections())
        {
            FloorTileLayer startLayer = null;
            FloorTileLayer endLayer = null;
            RouteOverlayRender.Type routerType = RouteOverlayRender.Type.HARBOUR_ROUTES_IN;

            if(tc.startStation == trainStation)
            {
                startLayer = tc.startStation.trainStationData.GetPlatform(0).platformStructures[0].occupierData.mainBaseLayer;
                endLayer = tc.endStation.trainStationData.GetPlatform(0).platformStructures[0].occupierData.mainBaseLayer;
				routerType = RouteOverlayRender.Type.HARBOUR_ROUTES_OUT;
			}
            else if (tc.endStation == trainStation)
            {
                startLayer = tc.endStation.trainStationData.GetPlatform(0).platformStructures[0].occupierData.mainBaseLayer;
                endLayer = tc.startStation.trainStationData.GetPlatform(0).platformStructures[0].occupierData.mainBaseLayer;
                routerType = RouteOverlayRender.Type.HARBOUR_ROUTES_IN;
			}

            if(startLayer != null && endLayer != null)
            {
                // The pooled lists are shared across connections, so they are emptied before each
                // route is built.
                floorLayers.Clear();
                dirs.Clear();

                // The route follows the tracks from this station's third platform track to the
                // other station; a station with fewer tracks draws no route.
                tracks.Clear();
                trainStation.trainStationData.GetTracks(tracks);
                if (tracks.Count > 2)
                {
                    Track startTrack = tracks[2];
                    tracks.Clear();
                    TrackPathfinder.CalculateFloorTileLayerTrackRoute(tracks, startTrack, (tc.startStation == trainStation ? tc.endStation : tc.startStation).trainStationData, 2);
                    foreach (Track track in tracks)
                    {
                        floorLayers.Add(track.GetEndLayer());
                    }
                }

                FloorTileLayer.ConvertListToDirections(floorLayers, dirs);

                // The returned id is stored so that ClearOverlays can remove this overlay later.
                routeOverlayIds.Add(GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(routerType, dirs, 1f));
			}
		}

		// Both lists came from ReusableData at the top of the method and go back here once every
		// connection is drawn.
		ReusableData.Release(dirs);
		ReusableData.Release(floorLayers);
	}

	public override void Refresh()
	{
		int i = rows.Count;
		while (i-- > 0)
		{
			rows[i].Refresh();
		}
	}

	public override void Close()
	{
		// Listeners are removed in base.Close while trainStation is still set, so the field is
		// nulled only afterwards.
		Clear();
		ClearOverlays();

		base.Close();

		trainStation = null;
	}
	
	public void ClickAddTrain()
	{
		DoAddTrain();
	}
}
