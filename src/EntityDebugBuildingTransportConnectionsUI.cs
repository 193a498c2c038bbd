/*
 * Lists the bound building's flag transport connections as pooled debug rows. Each outgoing
 * connection gets a row, then each incoming one, all in one holder. Rows are rebuilt only by Draw,
 * which Init calls, and Refresh does nothing, so the list shows the connections as they were at
 * the last Draw. Close returns the rows before unbinding the building.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class EntityDebugBuildingTransportConnectionsUI : EntitySubInfoUI
{
	public Text amountLbl;
	public Transform rowHolder;

	List<EntityDebugBuildingTransportConnectionsRowUI> rows = new List<EntityDebugBuildingTransportConnectionsRowUI>();
	Building building;

	public void Init(Building building)
	{
		this.building = building;

		Draw();
		gameObject.SetActive(true);
	}
	void OnEnable()
	{
	}
	void OnDisable()
	{
	}

	void Flag_onTransportConnectionsUpdated(Flag obj)
	{
		Draw();
	}

	void Clear()
	{
		// Resets every pooled item of this row type through the pool manager, not only the ones in
		// rows, and then empties the list.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityDebugBuildingTransportConnectionsRowUI>();
		rows.Clear();
	}

	void Draw()
	{
		Clear();

		// Outgoing rows are added before incoming ones, and each row records its own direction for
		// its marker.
		for (int i = 0; i < building.flag.outgoingTransportConnections.Count; i++)
		{
			EntityDebugBuildingTransportConnectionsRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityDebugBuildingTransportConnectionsRowUI>();
			rowUI.Init(building.flag.outgoingTransportConnections[i], EntityDebugBuildingTransportConnectionsRowUI.Type.Outgoing);
			rowUI.Activate(rowHolder);
			rows.Add(rowUI);
		}

		for (int i = 0; i < building.flag.incomingTransportConnections.Count; i++)
		{
			EntityDebugBuildingTransportConnectionsRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityDebugBuildingTransportConnectionsRowUI>();
			rowUI.Init(building.flag.incomingTransportConnections[i], EntityDebugBuildingTransportConnectionsRowUI.Type.Incoming);
			rowUI.Activate(rowHolder);
			rows.Add(rowUI);
		}
	}

	public override void Refresh()
	{

	}

	public override void Close()
	{
		Clear();

		base.Close();

		building = null;
	}
}
