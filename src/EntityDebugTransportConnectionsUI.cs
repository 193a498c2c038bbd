/*
 * Lists the transport connections of a Flag or a Building as pooled rows, outgoing first and then
 * incoming, with an "outgoing:incoming" count label. For buildings it also prints two uid
 * dictionaries to the debug labels. Draw rebuilds everything and reruns whenever the watched
 * entity raises onTransportConnectionsUpdated, while Refresh does nothing. Close clears the rows
 * before base.Close and drops the entity references after it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using TMPro;

public class EntityDebugTransportConnectionsUI : EntitySubInfoUI {

	public TextMeshProUGUI amountLbl;
	public TextMeshProUGUI debug1Lbl;
	public TextMeshProUGUI debug2Lbl;
	public Transform rowHolder;

	/// <summary>
	/// Init sets at most one of these fields, and the listener hooks and Draw branch on which one
	/// is non-null.
	/// </summary>
	Flag flag;
	Building building;

	List<EntityDebugBuildingTransportConnectionsRowUI> rows = new List<EntityDebugBuildingTransportConnectionsRowUI>();


	/// <summary>
	/// Set from the watched entity during Draw and reset to null by Clear.
	/// </summary>
	List<TransportConnection> outgoingTransportConnections;
	List<TransportConnection> incomingTransportConnections;


	public void Init(Entity entity) {

		// Flag is tested first; an entity that is neither a Flag nor a Building leaves both fields
		// unset.
		if (entity is Flag) {
			this.flag = entity as Flag;
		} else if (entity is Building) {
			this.building = entity as Building;
		}

		this.Draw ();

		this.Open ();
	}

	protected override void AddListeners() {
		if (this.flag != null) {
			this.flag.onTransportConnectionsUpdated += Flag_onTransportConnectionsUpdated;
		}
		if (this.building != null) {
			this.building.onTransportConnectionsUpdated += Building_onTransportConnectionsUpdated;;
		}
	}

	protected override void RemoveListeners() {
		if (this.flag != null) {
			this.flag.onTransportConnectionsUpdated -= Flag_onTransportConnectionsUpdated;
		}
		if (this.building != null) {
			this.building.onTransportConnectionsUpdated -= Building_onTransportConnectionsUpdated;;
		}
	}

	void Flag_onTransportConnectionsUpdated (Flag obj)
	{
		this.Draw ();
	}

	void Building_onTransportConnectionsUpdated (Building obj)
	{
		this.Draw ();
	}

	void Clear() {

		// Resets the pooled rows of this type, then forgets the local row list and the connection
		// lists, so Draw starts from nothing.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityDebugBuildingTransportConnectionsRowUI> ();
		this.rows.Clear ();
		this.outgoingTransportConnections = null;
		this.incomingTransportConnections = null;
	}

	void Draw() {
		this.Clear ();

		if (this.flag != null) {
			this.outgoingTransportConnections = this.flag.outgoingTransportConnections;
			this.incomingTransportConnections = this.flag.incomingTransportConnections;
		}
		if (this.building != null) {
			// The debug labels are written only for buildings, so for a flag they keep whatever
			// text they had.
			this.debug1Lbl.text = this.building.transportConnectionEntityUidDict.PrintInlineList ();
			this.debug2Lbl.text = this.building.transportConnectionUidDict.PrintInlineList ();
			this.outgoingTransportConnections = this.building.outgoingTransportConnections;
			this.incomingTransportConnections = this.building.incomingTransportConnections;
		}




		// Shows the counts as outgoing:incoming; for example, 3 outgoing and 2 incoming give
		// "3:2".
		this.amountLbl.text = this.outgoingTransportConnections.Count.ToString() + ":" +this.incomingTransportConnections.Count.ToString();
			

		// Outgoing rows are added before incoming ones, and each row is tagged with its direction
		// type.
		for (int c = 0; c < this.outgoingTransportConnections.Count; c++) {
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityDebugBuildingTransportConnectionsRowUI> ();
			row.Init (this.outgoingTransportConnections[c], EntityDebugBuildingTransportConnectionsRowUI.Type.Outgoing);
			row.Activate (this.rowHolder, true);
			this.rows.Add (row);
		}
		for (int i = 0; i < this.incomingTransportConnections.Count; i++) {
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityDebugBuildingTransportConnectionsRowUI> ();
			row.Init (this.incomingTransportConnections[i], EntityDebugBuildingTransportConnectionsRowUI.Type.Incoming);
			row.Activate (this.rowHolder, true);
			this.rows.Add (row);
		}
	}
		
	public override void Refresh() {
	}

	public override void Close() {
		// Rows are cleared first and the references are nulled after base.Close, so anything
		// base.Close triggers still sees the flag or building.
		this.Clear ();
		base.Close ();
		this.flag = null;
		this.building = null;
	}

}
