/*
 * Lets the player pick which expedition type a harbour runs. Open builds one row per supported
 * expedition type found in the codex and refreshes them; clicking a row changes the harbour's
 * selected type and closes the panel. Close returns the rows to the pool, which also removes their
 * research listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class EntityInfoSelectExpeditionTypeUI : DraggablePanel
{
	public Transform rowHolder;

	private List<EntityInfoSelectExpeditionTypeRowUI> boatRows = new List<EntityInfoSelectExpeditionTypeRowUI>();

	private Building harbour;

	private List<PortExpeditionId> sortedExpeditionTypes = new List<PortExpeditionId>();

	public void Open(Building harbour)
	{
		this.harbour = harbour;
		DrawRows();
		Refresh();
		base.gameObject.SetActive(true);
	}

	public override void Close()
	{
		// Clearing rows here makes each pooled row deactivate and drop its subscription to the
		// owner's research events.
		ClearRows();
		harbour = null;
		base.gameObject.SetActive(false);
	}

	private void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectExpeditionTypeRowUI>();
		boatRows.Clear();
	}

	private void DrawRows()
	{
		ClearRows();
		sortedExpeditionTypes.Clear();
		// Supported ids missing from the codex are skipped; the rest keep the order of the
		// supported list.
		foreach (PortExpeditionId supportedExpeditionId in harbour.portExpeditionData.GetInfo().supportedExpeditionIds)
		{
			if (Game.instance.codex.portExpeditionsInfo.expeditionDict.ContainsKey(supportedExpeditionId))
			{
				sortedExpeditionTypes.Add(supportedExpeditionId);
			}
		}
		foreach (PortExpeditionId sortedExpeditionType in sortedExpeditionTypes)
		{
			EntityInfoSelectExpeditionTypeRowUI entityInfoSelectExpeditionTypeRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectExpeditionTypeRowUI>();
			entityInfoSelectExpeditionTypeRowUI.Init(this, harbour, sortedExpeditionType);
			entityInfoSelectExpeditionTypeRowUI.Activate(rowHolder, true);
			boatRows.Add(entityInfoSelectExpeditionTypeRowUI);
		}
	}

	private void Refresh()
	{
		int rowIndex = boatRows.Count;
		while (rowIndex-- > 0)
		{
			boatRows[rowIndex].Refresh();
		}
	}

	/// <summary>
	/// Changes the type first, then closes; Close clears harbour, so the order matters.
	/// </summary>
	private void Confirm(PortExpeditionId portExpeditionId)
	{
		harbour.portExpeditionData.ChangeSelectedExpeditionType(portExpeditionId);
		Close();
	}

	public void OnRowClicked(EntityInfoSelectExpeditionTypeRowUI rowUI)
	{
		Confirm(rowUI.ExpeditionId);
	}

	public void ClickClose()
	{
		Close();
	}
}
