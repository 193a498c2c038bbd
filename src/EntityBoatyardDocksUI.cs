/*
 * Shows and drives the first dock of a boatyard building. Init switches the listened building,
 * draws the boat and buttons, sizes the progress bar and opens the panel. A change to the dock's
 * state or selection repeats Draw and Refresh. The build and cancel buttons do not change the dock
 * themselves; they record user commands for Player.me, and the panel changes only when the dock
 * data raises its events.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boatyard's dock section: the boat type chosen for the dock, its costs, and the build or
/// cancel button with the construction progress while a boat is being built.
/// </summary>
public class EntityBoatyardDocksUI : EntitySubInfoUI
{
	[Header("Boat")]
	public Image boatIconImg;
	public TextMeshProUGUI boatNameLbl;
	public BoatyardConstructionInfoUI constructionInfoUI;
	public Button changeBoatBtn;

	[Header("State")]
	public TextMeshProUGUI stateLbl;
	public Image progressBar;
	/// <summary>
	/// Pixel width of a full progress bar; Refresh scales it by the progress value.
	/// </summary>
	public int maxWidth;
	public Button buildBtn;
	public Button cancelBtn;

	private Building building;

	public void Init(Building building)
	{
		// The subscriptions belong to the previous boatyard until Open moves them.
		RemoveListeners();

		this.building = building;

		Draw();
		Refresh();
		Open();
	}

	protected override void AddListeners()
	{
		if (building != null)
		{
			building.boatyardDocksData.onDockChangeState += BoatyardDocksData_onChange;
			building.boatyardDocksData.onDockChangeSelection += BoatyardDocksData_onChange;
		}
	}

	protected override void RemoveListeners()
	{
		if (building != null)
		{
			building.boatyardDocksData.onDockChangeState -= BoatyardDocksData_onChange;
			building.boatyardDocksData.onDockChangeSelection -= BoatyardDocksData_onChange;
		}
	}

	private void BoatyardDocksData_onChange()
	{
		Draw();
		Refresh();
	}

	/// <summary>
	/// Only dock 0 is shown, the dock the boat type panel changes.
	/// </summary>
	private BoatYardDock GetDock()
	{
		// Returns null when the boatyard has no docks, which turns Draw, Refresh and both click
		// handlers into no-ops.
		return building.boatyardDocksData.docks.Count > 0 ? building.boatyardDocksData.docks[0] : null;
	}

	private void Draw()
	{
		BoatYardDock dock = GetDock();
		if (dock == null)
		{
			return;
		}

		// An idle dock shows the type the player has picked. A busy dock shows the type being
		// built, and falls back to the picked type when that is None.
		BoatID boatTypeId = dock.state == BoatYardDock.State.IDLE ? dock.selectedBoatTypeId : dock.boatTypeIdToBuild;
		if (boatTypeId == BoatID.None)
		{
			boatTypeId = dock.selectedBoatTypeId;
		}

		boatIconImg.sprite = IconManager.instance.GetSpriteIcon(boatTypeId);
		boatNameLbl.text = boatTypeId.ToName();
		constructionInfoUI.Init(boatTypeId.ToInfo());

		bool isMine = building.ownerData.owner == Player.me;
		bool isIdle = dock.state == BoatYardDock.State.IDLE;
		// Only the owner may change the boat, and only while the dock is idle.
		changeBoatBtn.interactable = isMine && isIdle;
		buildBtn.gameObject.SetActive(isIdle);
		// The build button is visible whenever the dock is idle, but it is disabled while the
		// boatyard building itself is still under construction.
		buildBtn.interactable = isMine && !building.IsUnderConstruction();
		// Cancel replaces build for any non-idle dock.
		cancelBtn.gameObject.SetActive(!isIdle);
		cancelBtn.interactable = isMine;
	}

	public override void Refresh()
	{
		BoatYardDock dock = GetDock();
		if (dock == null)
		{
			return;
		}

		float progress = 0f;
		switch (dock.state)
		{
		case BoatYardDock.State.IDLE:
			stateLbl.text = LocalizationManager.GetTranslation("UnitState_Idle");
			break;
		case BoatYardDock.State.CONSTRUCTING:
			stateLbl.text = LocalizationManager.GetTranslation("Under construction");
			// Clamped so the bar never exceeds maxWidth. For example, progress 0.4 with maxWidth
			// 200 gives a width of 80.
			progress = Mathf.Clamp01(dock.GetInterimProgress());
			break;
		default:
			// Any other state is labelled as construction and drawn with a full bar.
			stateLbl.text = LocalizationManager.GetTranslation("Under construction");
			progress = 1f;
			break;
		}

		// Only the width changes; the bar keeps its current height.
		progressBar.rectTransform.sizeDelta = new Vector2(maxWidth * progress, progressBar.rectTransform.sizeDelta.y);
	}

	public override void Close()
	{
		base.Close();
		// Cleared so the next Init's RemoveListeners does not unsubscribe from this boatyard
		// again.
		building = null;
	}

	public void ClickChangeBoat()
	{
		GameUI.instance.entityInfoPanel2UI.OpenSelectBoatSidePanel(building);
	}

	public void ClickBuild()
	{
		BoatYardDock dock = GetDock();
		if (dock == null)
		{
			return;
		}
		// Always builds the dock's selected type, which is also the type Draw shows while the dock
		// is idle.
		Game.instance.RecordUserCommand(new StartBoatConstructionUserCommand(building, dock.dockIndex, dock.selectedBoatTypeId, false), Player.me);
	}

	public void ClickCancel()
	{
		BoatYardDock dock = GetDock();
		if (dock == null)
		{
			return;
		}
		Game.instance.RecordUserCommand(new CancelBoatConstructionUserCommand(building, dock.dockIndex), Player.me);
	}
}
