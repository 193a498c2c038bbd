/*
 * Lists a flag's transport connections with one pooled row each. Init takes the building's flag,
 * or the entity itself if it is a flag, or null for anything else, and then draws and opens the
 * panel. Both the flag's update event and Refresh rebuild every row.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// The transport connections of a building's flag (or of a flag itself): outgoing ones first, then
/// incoming ones, redrawn whenever the flag's connections change.
/// </summary>
public class EntityBuildingTransportConnectionsUI : EntitySubInfoUI
{
	public TextMeshProUGUI amountLbl;
	public Transform rowHolder;
	public GameObject emptyGrp;

	List<EntityDebugBuildingTransportConnectionsRowUI> rows = new List<EntityDebugBuildingTransportConnectionsRowUI>();
	Flag flag;

	public void Init(Entity entity)
	{
		// The subscription belongs to the previous flag until Open moves it.
		RemoveListeners();

		Building building = entity as Building;
		// For an entity that is neither a building nor a flag, flag stays null and Draw shows only
		// the empty state.
		flag = building != null ? building.flag : entity as Flag;

		Draw();
		Open();
	}

	protected override void AddListeners()
	{
		if (flag != null)
		{
			flag.onTransportConnectionsUpdated += Flag_onTransportConnectionsUpdated;
		}
	}

	protected override void RemoveListeners()
	{
		if (flag != null)
		{
			flag.onTransportConnectionsUpdated -= Flag_onTransportConnectionsUpdated;
		}
	}

	void Flag_onTransportConnectionsUpdated(Flag obj)
	{
		Draw();
	}

	void Clear()
	{
		// Pooled rows are returned last to first, and the list is cleared so Draw starts from
		// zero.
		int index = rows.Count;
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rows[index]);
		}
		rows.Clear();
	}

	void Draw()
	{
		Clear();

		if (flag != null)
		{
			for (int i = 0; i < flag.outgoingTransportConnections.Count; i++)
			{
				AddRow(flag.outgoingTransportConnections[i], EntityDebugBuildingTransportConnectionsRowUI.Type.Outgoing);
			}

			for (int i = 0; i < flag.incomingTransportConnections.Count; i++)
			{
				AddRow(flag.incomingTransportConnections[i], EntityDebugBuildingTransportConnectionsRowUI.Type.Incoming);
			}
		}

		// The label and the empty group are optional. The count is outgoing plus incoming rows, so
		// 2 outgoing and 3 incoming show 5.
		if (amountLbl != null) amountLbl.text = rows.Count.ToString();
		if (emptyGrp != null) emptyGrp.SetActive(rows.Count == 0);
	}

	void AddRow(TransportConnection transportConnection, EntityDebugBuildingTransportConnectionsRowUI.Type type)
	{
		EntityDebugBuildingTransportConnectionsRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityDebugBuildingTransportConnectionsRowUI>();
		rowUI.Init(transportConnection, type);
		rowUI.Activate(rowHolder);
		rows.Add(rowUI);
	}

	public override void Refresh()
	{
		Draw();
	}

	public override void Close()
	{
		Clear();

		base.Close();

		// Cleared so the next Init does not unsubscribe from this flag again.
		flag = null;
	}
}
