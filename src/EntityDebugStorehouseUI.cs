/*
 * Debug panel for adding items to an entity. Init fills a dropdown with every item type in
 * alphabetical order and shows a building's due-for-flag-export list. ClickAddItem records a debug
 * add-item user command for the selected type. Refresh does nothing, so the export text reflects
 * the moment Init ran.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using TMPro;

public class EntityDebugStorehouseUI : EntitySubInfoUI {

	public Dropdown itemDrp;
	public TextMeshProUGUI dueForExportLbl;

	Entity entity;

	/// <summary>
	/// Kept in the same order as the dropdown options, so itemDrp.value indexes straight into it.
	/// </summary>
	List<ItemID> itemTypeIds;

	public void Init(Entity entity) {

		this.entity = entity;

		this.itemDrp.options.Clear();

		this.itemTypeIds = Game.instance.codex.GetAlphabeticalItemTypes();

		foreach (ItemID itemTypeId in this.itemTypeIds) {
			this.itemDrp.options.Add(new Dropdown.OptionData(itemTypeId.ToName()));
		}

		this.RefreshDueForExport();

		this.Open();
	}

	public override void Close() {
		base.Close ();

		this.entity = null;
		this.itemTypeIds = null;
	}

	void RefreshDueForExport() {

		// Only buildings have an export list; for other entities the label keeps its previous
		// text.
		if (this.entity.type == EntityInfo.Type.BUILDING) {

			string debugText = "";
			foreach (FlagItemExport flageItemExport in (this.entity as Building).dueForFlagExportItems) {
				// Each entry is preceded by a newline, so exports A and B give "\nA\nB", and no
				// exports give an empty string.
				debugText += "\n" + flageItemExport.ToString();
			}
			this.dueForExportLbl.text = debugText;
		}
	}

	public override void Refresh() {

	}

	public void ClickAddItem() {

		// Checks Building, then Boat, then Train. The first match records its command and returns,
		// and any other entity type records nothing.
		var building = this.entity as Building;
		if (building != null) {
			Game.instance.RecordUserCommand(new DebugAddItemUserCommand(building, this.itemTypeIds[this.itemDrp.value]), Player.me);
			return;
		}

		var boat = this.entity as Boat;
		if (boat != null) {
			Game.instance.RecordUserCommand(new DebugAddBoatItemUserCommand(boat, this.itemTypeIds[this.itemDrp.value]), Player.me);
			return;
		}

        var train = this.entity as Train;
		if (train != null) {
            Game.instance.RecordUserCommand(new DebugAddTrainItemUserCommand(train, this.itemTypeIds[this.itemDrp.value]), Player.me);
        }
    }

}
