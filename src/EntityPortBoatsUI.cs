/*
 * Lists the boats serving a port's sea connections as pooled rows and draws each connection's sea
 * route as an overlay. Init stores the port, builds the rows, draws the overlays and opens the
 * panel. Dock and departure events rebuild the rows, connection changes rebuild both rows and
 * overlays, and the dev-tools toggle refreshes the existing rows. Close returns the rows to the
 * pool, removes the overlays by their cached ids and drops the port.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using TMPro;


public class EntityPortBoatsUI : EntitySubInfoUI
{
	[Header("Docked Boats")]
	public Transform dockedRowHolder;
	public GameObject dockedEmptyGrp;

	//Data
	private Building port;
	
	/// <summary>
	/// Rows currently shown; Refresh walks this list.
	/// </summary>
	private List<EntityPortBoatsRowUI> rows = new List<EntityPortBoatsRowUI>();
	/// <summary>
	/// Keeps Draw from adding a second row for a boat shared by several connections.
	/// </summary>
	private HashSet<TransportBoat> usedBoatHash = new HashSet<TransportBoat>();

	/// <summary>
	/// Overlay ids returned by DrawOverlay, kept so only this panel's overlays are cleared.
	/// </summary>
	private List<int> routeOverlayIds = new List<int>();

	

	//Listeners /////////////////////////////
	protected override void AddListeners()
	{
		// Requires port to have been set by Init first.
		port.portData.onBoatDocked += Port_onBoatDocked;
		port.portData.onBoatDeparted += Port_onBoatDeparted;
		port.portData.onSeaConnectionAdded += Port_onSeaConnectionAdded;
		port.portData.onSeaConnectionRemoved += Port_onSeaConnectionRemoved;

		DevTools.onToggled += DevTools_onToggled;
	}

	protected override void RemoveListeners()
	{
		// port is null after Close, so port events are skipped then, but the static DevTools event
		// is still removed.
		if(port != null)
		{
			port.portData.onBoatDocked -= Port_onBoatDocked;
			port.portData.onBoatDeparted -= Port_onBoatDeparted;
			port.portData.onSeaConnectionAdded -= Port_onSeaConnectionAdded;
			port.portData.onSeaConnectionRemoved -= Port_onSeaConnectionRemoved;

			
		}

		DevTools.onToggled -= DevTools_onToggled;
	}

	private void Port_onBoatDocked(Boat obj)
	{
		Draw();
	}

	private void Port_onBoatDeparted(Boat obj)
	{
		Draw();
	}

	private void Port_onSeaConnectionRemoved(SeaConnection obj)
	{
		Draw();
		RefreshRouteOverlay();
	}

	private void Port_onSeaConnectionAdded(SeaConnection obj)
	{
		Draw();
		RefreshRouteOverlay();
	}

	private void DevTools_onToggled(bool obj)
	{
		Refresh();
	}

	/////////////////////////////////////////////
	private void DoAddBoat()
	{
		// Does nothing once any boat is docked at the pier.
		if(port.pierData.dockedBoats.Count > 0)
        {

			return;
        }

		CreateTestTransportBoatUserCommand command = new CreateTestTransportBoatUserCommand(port);
		Game.instance.RecordUserCommand(command, port.ownerData.owner);
	}

	/////////////////////
	private void Clear()
	{
		// Resets every pooled row of this type, then forgets the local list.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityPortBoatsRowUI>();
		rows.Clear();
	}

	private void Draw()
	{
		Clear();
		List<SeaConnection> seaConnections = port.portData.GetSeaConnections();
		// The empty group shows only when the port has no sea connections.
		dockedEmptyGrp.SetActive(seaConnections.Count == 0);


		usedBoatHash.Clear();
		for(int i = 0; i < seaConnections.Count; i++)
		{
			SeaConnection seaConnection = seaConnections[i];
			
			//Skip boats already taken into account
			if(!usedBoatHash.Add(seaConnection.boat))
            {
				continue;
            }
			
			EntityPortBoatsRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityPortBoatsRowUI>();
			row.Init(port, seaConnection.boat);
			row.Activate(dockedRowHolder);
			rows.Add(row);
		}

	}

	private void ClearOverlays()
    {
		//Clear Routes
		int i = routeOverlayIds.Count;
		while(i-->0)
        {
			GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayIds[i]);
        }
		routeOverlayIds.Clear();
	}

	private void RefreshRouteOverlay()
	{
		ClearOverlays();

		List<FloorTileLayer> reusableLayerList = ReusableData.GetLayerList();
		List<FloorTileLayerDirectionsItem> reusableDirectionList = ReusableData.GetFloorTileLayerDirectionsItemList();

		//Setup Routes
		List<SeaConnection> seaConnections = port.portData.GetSeaConnections();

		for(int i = 0; i < seaConnections.Count; i++)
		{
			SeaConnection seaConnection = seaConnections[i];

			FloorTileLayer startDockingLayer = null;
			FloorTileLayer endDockingLayer = null;
			RouteOverlayRender.Type renderType = RouteOverlayRender.Type.HARBOUR_ROUTES_IN;

			// Connections starting here are drawn outward and connections ending here inward, both
			// starting from this port's docking layer; a connection touching neither end is
			// skipped because both layers stay null.
			if(seaConnection.startPort == port)
			{
				startDockingLayer = seaConnection.startPort.pierData.GetVisualDockingLayer();
				endDockingLayer = seaConnection.endPort.pierData.GetVisualDockingLayer();
				renderType = RouteOverlayRender.Type.HARBOUR_ROUTES_OUT;
			}
			else if(seaConnection.endPort == port)
			{
				startDockingLayer = seaConnection.endPort.pierData.GetVisualDockingLayer();
				endDockingLayer = seaConnection.startPort.pierData.GetVisualDockingLayer();
				renderType = RouteOverlayRender.Type.HARBOUR_ROUTES_IN;
			}


			if(startDockingLayer != null && endDockingLayer != null)
            {
				reusableLayerList.Clear();
				// The pathfinder fills the layer list, which is then turned into directions for
				// the overlay; both pooled lists are cleared before each reuse and released at the
				// end.
				FloorTileLayerPathfinder.CalculateFloorTileLayerHarbourSeaRoute(startDockingLayer, endDockingLayer, FloorData.defaultBoatHeight, reusableLayerList);
				reusableDirectionList.Clear();
				FloorTileLayer.ConvertListToDirections(reusableLayerList, reusableDirectionList);

				//Cache for removes
				routeOverlayIds.Add(GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(renderType, reusableDirectionList));
			}
		}

		ReusableData.Release(reusableDirectionList);
		ReusableData.Release(reusableLayerList);
	}

	public override void Close()
	{
		// Rows and overlays are cleared while port is still set, before it is dropped.
		Clear();
		ClearOverlays();

		base.Close();
		port = null;

		usedBoatHash.Clear();
	}

	public void Init(Building building)
	{
		port = building;
		Draw();

		RefreshRouteOverlay();

		Open();
	}

	public override void Refresh()
	{
		int i = rows.Count;
		while(i-->0)
		{
			rows[i].Refresh();
		}
	}
}
