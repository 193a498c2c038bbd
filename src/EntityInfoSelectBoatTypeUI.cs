/*
 * A draggable panel listing a boatyard's supported boat types as pooled rows, in the order the
 * boatyard's info gives them. Open builds the rows and refreshes their state before showing the
 * panel. Clicking a row writes that boat type to the boatyard's first dock and closes the panel.
 * Close returns all rows to the pool and drops the boatyard reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityInfoSelectBoatTypeUI : DraggablePanel
{
	private List<EntityInfoSelectBoatTypeRowUI> boatRows = new List<EntityInfoSelectBoatTypeRowUI>();
	public Transform rowHolder;
	private Building boatyard;
	private List<BoatID> sortedBoatTypes = new List<BoatID>();

	public void Open(Building boatyard)
	{
		this.boatyard = boatyard;
		DrawTrees();
		Refresh();
		gameObject.SetActive(value: true);
	}

	public override void Close()
	{
		ClearRows();
		boatyard = null;
		gameObject.SetActive(value: false);
	}

	private void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectBoatTypeRowUI>();
		boatRows.Clear();
	}

	/// <summary>
	/// The supported types are copied into sortedBoatTypes first, so the row loop iterates this
	/// panel's own list rather than the info's collection.
	/// </summary>
	private void DrawTrees()
	{
		ClearRows();
		sortedBoatTypes.Clear();
		foreach (BoatID supportedBoatType in boatyard.boatyardDocksData.GetInfo().supportedBoatTypes)
		{
			sortedBoatTypes.Add(supportedBoatType);
		}
		foreach (BoatID sortedBoatType in sortedBoatTypes)
		{
			EntityInfoSelectBoatTypeRowUI entityInfoSelectBoatTypeRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectBoatTypeRowUI>();
			entityInfoSelectBoatTypeRowUI.Init(this, boatyard, sortedBoatType);
			entityInfoSelectBoatTypeRowUI.Activate(rowHolder);
			boatRows.Add(entityInfoSelectBoatTypeRowUI);
		}
	}

	private void Refresh()
	{
		int i = boatRows.Count;
		// Walks the rows from last to first. Each row re-reads buildability and the dock's current
		// selection.
		while (i-- > 0)
		{
			boatRows[i].Refresh();
		}
	}

	private void Confirm(BoatID boatTypeId)
	{
		// Only the first dock's selection is changed. Closing right after means the rows are not
		// refreshed to show the new choice.
		boatyard.boatyardDocksData.docks[0].ChangeSelectedBoatTypeId(boatTypeId);
		Close();
	}

	public void OnRowClicked(EntityInfoSelectBoatTypeRowUI rowUI)
	{
		Confirm(rowUI.boatTypeId);
	}

	public void ClickClose()
	{
		Close();
	}
}
