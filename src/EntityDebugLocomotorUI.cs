/*
 * Debug panel for an EntityLocomotorData: Init stores it and opens the panel, and Refresh prints
 * its pos2 and the coordinate of its current layer. Close clears the reference, so Refresh must
 * run only between Init and Close.
 */
using UnityEngine;
using TMPro;

public class EntityDebugLocomotorUI : EntitySubInfoUI {

	public TextMeshProUGUI posLbl;
	public TextMeshProUGUI layerLbl;

	EntityLocomotorData locomotorData;



	public void Init(EntityLocomotorData locomotorData) {

		this.locomotorData = locomotorData;

		this.Open();
	}
		
	public override void Close() {
		base.Close ();
		this.locomotorData = null;
	}

	public override void Refresh() {

		this.posLbl.text = this.locomotorData.pos2.ToString();
		this.layerLbl.text = this.locomotorData.currentLayer.coord.ToString ();
	}

}
