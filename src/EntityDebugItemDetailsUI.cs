/*
 * Shows a debug panel for one Item. Init stores the item and opens the panel. Refresh copies the
 * item's creator, source, destination, transport connections, storage locations and assigned unit
 * into labels, and it also runs whenever the item raises onDestinationChanged, so the labels
 * follow route changes. The Click methods move the camera to the source or destination building,
 * destroy the item, or force an alert on the Flag holding it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityDebugItemDetailsUI : EntitySubInfoUI {

	public Button creatorBuildingGoBtn;
	public Button destinationBuildingGoBtn;
	public Text creatorVerbLbl;
	public Text creatorLbl;
	public Text sourceLbl;
	public Text destinationLbl;
	public Text destinationBuildingLbl;
	public Text nextConnectionLbl;
	public Text nextAfterConnectionLbl;
	public Text assignedUnitLbl;

	public TextMeshProUGUI debugCurrentStorageLocationLbl;
	public TextMeshProUGUI debugNextStorageLocationLbl;
	public TextMeshProUGUI debugDestinationStorageLocationLbl;

	/// <summary>
	/// Item being shown. Init sets it and Close clears it, so the other methods assume it is
	/// non-null while the panel is open.
	/// </summary>
	Item item;



	public void Init(Item item) {

		this.item = item;

		this.Open();
	}
		
	protected override void AddListeners() {
		// Dereferences item without a check, so Init must have set it before this hook runs.
		this.item.onDestinationChanged += Item_onDestinationChanged;
	}

	protected override void RemoveListeners() {
		// Close clears item, so this guard turns unsubscribing on a cleared panel into a no-op.
		if (this.item != null) {
			this.item.onDestinationChanged -= Item_onDestinationChanged;
		}
	}

	void Item_onDestinationChanged(Building newDestination) {
		this.Refresh ();
	}

	public override void Refresh() {

		// With no creator unit the verb falls back to "Created", giving "Created by:"; otherwise
		// Lexicon supplies a past-tense verb for the item type.
		this.creatorVerbLbl.text = (this.item.creatorUnit != null ? Lexicon.GetItemCreationPastTense(this.item.typeId) : "Created")+" by:";
		this.creatorLbl.text = (this.item.creatorUnit != null ? this.item.creatorUnit.GetName() : "-");
		this.sourceLbl.text = (this.item.sourceBuilding != null ? this.item.sourceBuilding.GetName() : "-");
		// Header combines zzz_estimatedTickToDestination and isFinalDestination; for example, 12
		// and true give "DEST[12](isF:True):".
		this.destinationLbl.text = "DEST["+this.item.zzz_estimatedTickToDestination.ToString()+"](isF:"+this.item.isFinalDestination.ToString()+"):";
		this.destinationBuildingLbl.text = (this.item.destinationBuilding != null ? this.item.destinationBuilding.GetName() : "-");

		this.nextConnectionLbl.text = (this.item.nextTransportConnection != null ? this.item.nextTransportConnection.ToString() : "-");
		this.nextAfterConnectionLbl.text = (this.item.nextAfterTransportConnection != null ? this.item.nextAfterTransportConnection.ToString() : "-");
		// Each go button is shown only when there is a building to centre on, which matches the
		// null checks in ClickCreatorBuilding and ClickDestination.
		this.creatorBuildingGoBtn.gameObject.SetActive(this.item.sourceBuilding != null);
		this.destinationBuildingGoBtn.gameObject.SetActive(this.item.destinationBuilding != null);

		this.debugCurrentStorageLocationLbl.text = (this.item.currentStorageLocation != null ? this.item.currentStorageLocation.ToString() : "-");
		this.debugNextStorageLocationLbl.text = (this.item.nextStorageLocation != null ? this.item.nextStorageLocation.ToString() : "-");
		this.debugDestinationStorageLocationLbl.text = (this.item.destinationStorageLocation != null ? this.item.destinationStorageLocation.ToString() : "-");


		// assignedUnitLbl may be unassigned, in which case this line is skipped.
		if (this.assignedUnitLbl != null) {
			this.assignedUnitLbl.text = (this.item.assignedUnit != null ? this.item.assignedUnit.ToString() : "-");
		}
	}

	public override void Close() {
		// base.Close runs before item is cleared, so anything it triggers still sees the item.
		base.Close ();
		this.item = null;
	}

	public void ClickCreatorBuilding() {
		if (this.item.sourceBuilding != null) {
			// Centres on sourceBuilding, the same building whose presence controls the creator go
			// button.
			CameraManager.instance.CentreOnFloorPosition(this.item.sourceBuilding.GetRender().transform.position, 0.35f);
		}
	}

	public void ClickDestination() {
		if (this.item.destinationBuilding != null) {
			CameraManager.instance.CentreOnFloorPosition(this.item.destinationBuilding.GetRender().transform.position, 0.35f);
		}
	}

	public void ClickDestroy() {
		Game.instance.DestroyItem(Player.me, this.item, true);
	}

	public void ClickForceAlert() {
		// Acts only when the entity owning the item's current storage block is a Flag; any other
		// holder leaves this click doing nothing.
		if (this.item.currentStorageLocation.storageBlock.entityStorage.entity is Flag) {
			(this.item.currentStorageLocation.storageBlock.entityStorage.entity as Flag).ForceAlert(this.item);
		}
	}

}
