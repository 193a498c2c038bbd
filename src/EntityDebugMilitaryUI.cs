/*
 * Debug panel for a Building's militaryData. Refresh shows its attack state, repair state and
 * current hit points, and ClickTakeHit applies a test hit. Init activates the game object directly
 * instead of calling Open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityDebugMilitaryUI : EntitySubInfoUI {

	public TextMeshProUGUI attackStateLbl;
	public TextMeshProUGUI repairStateLbl;
	public TextMeshProUGUI hitPointsLbl;

	Building building;



	public void Init(Building building) {

		this.building = building;

		this.gameObject.SetActive (true);
	}

	public override void Close() {
		base.Close ();
		this.building = null;
	}

	public override void Refresh() {

		this.attackStateLbl.text = this.building.militaryData.attackState.ToString();
		this.repairStateLbl.text = this.building.militaryData.repairState.ToString ();
		this.hitPointsLbl.text = this.building.militaryData.GetCurrentHitPoints ().ToString ();
	}

	public void ClickTakeHit() {

		// Uses fixed arguments (null, true, 40) and does not call Refresh, so the hit-point label
		// changes only when Refresh next runs.
		this.building.militaryData.TakeHit (null, true, 40);
	}

}
