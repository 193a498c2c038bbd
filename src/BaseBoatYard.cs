/*
 * Legacy boatyard save data that moves any loaded docks and production state into a
 * BuildingBoatyardDocksData component after loading. Serialise and Deserialise keep the same field
 * order (docks, state, then the base building). OnPostDeserialise then hands the docks over and
 * empties the local list.
 */
using System;
using System.Collections.Generic;

public class BaseBoatYard : Building
{
	public enum ProductionState
	{
		IDLE,
		WORKING
	}

	private ProductionState zzz_productionState;

	private List<BoatYardDock> zzz_docks = new List<BoatYardDock>();

	public event Action zzz_onDockChangeState;

	public event Action zzz_onDockChangeSelection;

	/// <summary>
	/// Runs after Deserialise. A non-empty dock list means old-format data, so the docks and state
	/// are copied into a new data component.
	/// </summary>
	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		if (zzz_docks.Count > 0)
		{
			CreateDataComponent(new BuildingBoatyardDocksData());
			// The local enum is mapped to the component's own enum: IDLE maps to IDLE, and any
			// other value maps to WORKING.
			boatyardDocksData.OnBackwardsCompabitilityCreation(this, (zzz_productionState == ProductionState.IDLE) ? BuildingBoatyardDocksData.ProductionState.IDLE : BuildingBoatyardDocksData.ProductionState.WORKING, zzz_docks);
			// Clearing the list means the next Serialise writes an empty list, so the conversion
			// does not run again on a later load.
			zzz_docks.Clear();
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList(zzz_docks, buffer, offset);
		offset = DataEncoder.Encode(zzz_productionState, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList<BoatYardDock>(out zzz_docks, buffer, offset);
		// Bundles older than 273 hold no state value. The field then keeps its default, which is
		// IDLE, the first enum member.
		if (Game.instance.currentBundleVersion >= 273)
		{
			offset = DataEncoder.Decode(out zzz_productionState, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
