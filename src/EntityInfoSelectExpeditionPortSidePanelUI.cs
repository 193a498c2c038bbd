/*
 * Lists every port owned by the boat's owner so the boat can be assigned to one port's expedition.
 * Open draws one row per port, refreshes their status and redraws whenever the player's buildings
 * are created or destroyed, until Close stops listening. Clicking an enabled row records the
 * assignment command and closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class EntityInfoSelectExpeditionPortSidePanelUI : DraggablePanel
{
	public GameObject emptyGrp;

	public TextMeshProUGUI emptyLbl;

	public Transform rowHolder;

	private List<EntityInfoSelectExpeditionPortSidePanelRowUI> targetBuildingRows = new List<EntityInfoSelectExpeditionPortSidePanelRowUI>();

	private TransportBoat sourceBoat;

	public void Open(TransportBoat sourceBoat)
	{
		this.sourceBoat = sourceBoat;
		emptyLbl.text = StringExt.ParseGameText("You haven't built any <bd>Harbours</bd> yet!");
		// Rows are drawn before CustomRefresh so there is something to refresh.
		DrawTargetBuildings();
		CustomRefresh();
		GameEventAggregator.Listen(this, "meBuildingCreated", DrawTargetBuildings);
		GameEventAggregator.Listen(this, "meBuildingDestroyed", DrawTargetBuildings);
		base.gameObject.SetActive(true);
	}

	public override void Close()
	{
		sourceBoat = null;
		GameEventAggregator.StopListening(this, "meBuildingCreated");
		GameEventAggregator.StopListening(this, "meBuildingDestroyed");
		base.gameObject.SetActive(false);
	}

	private void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectExpeditionPortSidePanelRowUI>();
		targetBuildingRows.Clear();
	}

	private void DrawTargetBuildings()
	{
		ClearRows();
		// The empty message shows only when the owner has no ports.
		emptyGrp.SetActive(sourceBoat.ownerData.owner.ports.Count == 0);
		foreach (Building port in sourceBoat.ownerData.owner.ports)
		{
			EntityInfoSelectExpeditionPortSidePanelRowUI entityInfoSelectExpeditionPortSidePanelRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectExpeditionPortSidePanelRowUI>();
			entityInfoSelectExpeditionPortSidePanelRowUI.Init(this, sourceBoat, port);
			entityInfoSelectExpeditionPortSidePanelRowUI.Activate(rowHolder, true);
			targetBuildingRows.Add(entityInfoSelectExpeditionPortSidePanelRowUI);
		}
	}

	/// <summary>
	/// Re-reads each row's status, walking from the last row to the first.
	/// </summary>
	public override void CustomRefresh()
	{
		int i = targetBuildingRows.Count;
		while (i-- > 0)
		{
			targetBuildingRows[i].Refresh();
		}
	}

	public void OnRowClicked(EntityInfoSelectExpeditionPortSidePanelRowUI rowUI)
	{
		// The command is recorded for Player.me with 0 as its second argument, then the panel
		// closes.
		Game.instance.RecordUserCommand(new AssignHarbourExpeditionShipUserCommand(rowUI.targetPort, 0, rowUI.sourceBoat), Player.me);
		Close();
	}

	public void ClickClose()
	{
		Close();
	}
}
