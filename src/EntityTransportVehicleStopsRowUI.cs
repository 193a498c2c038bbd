/*
 * Init stores the vehicle, stop and row position, then Refresh draws the row from them.
 * SetModifying switches between route editing and rules editing and redraws. The click handlers
 * pass the stop to the boat when one is set, otherwise to the train. Deactivate clears the
 * references, so Refresh on a pooled row does nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One stop on a boat's or train's route: its number, the stop's building and whether the vehicle
/// is heading there. While the route is being modified the stop can be moved or removed; otherwise
/// its transport rules can be edited. The loop-back row repeats the first stop and has no buttons.
/// </summary>
public class EntityTransportVehicleStopsRowUI : AssetPoolItem
{
	public TextMeshProUGUI indexLbl;
	public TextMeshProUGUI nameLbl;
	public Image iconImg;
	public GameObject currentStopGrp;
	public GameObject loopBackGrp;
	public GameObject lineGrp;

	[Header("Modify")]
	public GameObject modifyGrp;
	public Button moveUpBtn;
	public Button moveDownBtn;
	public Button removeBtn;
	public Button rulesBtn;

	TransportBoat boat;
	Train train;
	VehicleStop vehicleStop;
	/// <summary>
	/// Zero-based position of this stop in the route; with count it decides which move buttons are
	/// enabled.
	/// </summary>
	int index;
	int count;
	bool isLast;
	bool isLoopBack;
	bool isModifying;

	/// <summary>
	/// A reused pooled row always starts out of modify mode, since isModifying is reset here.
	/// </summary>
	public void Init(TransportBoat boat, Train train, VehicleStop vehicleStop, int index, int count, bool isLast, bool isLoopBack = false)
	{
		this.boat = boat;
		this.train = train;
		this.vehicleStop = vehicleStop;
		this.index = index;
		this.count = count;
		this.isLast = isLast;
		this.isLoopBack = isLoopBack;
		this.isModifying = false;

		Refresh();
	}

	/// <summary>
	/// Dropping vehicleStop makes any later Refresh return early instead of reading a stale stop.
	/// </summary>
	public override void Deactivate()
	{
		boat = null;
		train = null;
		vehicleStop = null;
		base.Deactivate();
	}

	public void SetModifying(bool isModifying)
	{
		this.isModifying = isModifying;
		Refresh();
	}

	public void Refresh()
	{
		if (vehicleStop == null)
		{
			return;
		}

		// Stops are numbered from 1.
		indexLbl.text = (index + 1).ToString();
		nameLbl.text = vehicleStop.building != null ? vehicleStop.building.GetName() : "";
		if (vehicleStop.building != null)
		{
			iconImg.sprite = IconManager.instance.GetSpriteIcon(vehicleStop.building);
		}

		// The boat is checked first, then the train; with neither set, no row counts as the
		// current stop.
		VehicleStop currentStop = boat != null ? boat.currentVehicleStop : train != null ? train.currentVehicleStop : null;
		currentStopGrp.SetActive(!isLoopBack && !isModifying && currentStop == vehicleStop);
		loopBackGrp.SetActive(isLoopBack);
		lineGrp.SetActive(!isLast && !isLoopBack);

		modifyGrp.SetActive(isModifying && !isLoopBack);
		moveUpBtn.interactable = index > 0;
		// For example, with a count of 3, the row at index 0 cannot move up and the row at index 2
		// cannot move down.
		moveDownBtn.interactable = index < count - 1;
		rulesBtn.gameObject.SetActive(!isLoopBack);
	}

	public void ClickMoveUp()
	{
		// A step of -1 moves the stop one place toward the start of the route, and 1 toward the
		// end.
		if (boat != null) boat.MoveModifyingVehicleStop(vehicleStop, -1);
		else if (train != null) train.MoveModifyingVehicleStop(vehicleStop, -1);
	}

	public void ClickMoveDown()
	{
		if (boat != null) boat.MoveModifyingVehicleStop(vehicleStop, 1);
		else if (train != null) train.MoveModifyingVehicleStop(vehicleStop, 1);
	}

	public void ClickRemove()
	{
		if (boat != null) boat.RemoveModifyingVehicleStop(vehicleStop);
		else if (train != null) train.RemoveModifyingVehicleStop(vehicleStop);
	}

	public void ClickRules()
	{
		GameUI.instance.entityInfoPanel2UI.OpenSelectVehicleStopTransportRulesSidePanel(boat, train, isModifying, vehicleStop);
	}

	public void ClickGoTo()
	{
		// A stop without a building has no position to centre the camera on.
		if (vehicleStop == null || vehicleStop.building == null)
		{
			return;
		}
		CameraManager.instance.CentreOnFloorPosition(vehicleStop.building, 0.35f);
	}
}
