/*
 * Side panel where the player picks item types and adds one transport rule of a fixed type for
 * each pick to a flag. Open moves the rule-update subscriptions to the given flag and building and
 * sets the header for the rule type. DrawItems then rebuilds the pooled preset and item rows, and
 * Refresh rewrites the names label and the confirm button. The selection lives in
 * selectedItemTypeIdHash and survives every redraw: item-row clicks toggle one type, and preset
 * clicks replace the whole set. Rule-update events only redraw rows, and ClickConfirm records one
 * user command per selected type before clearing the selection.
 */
using System.Collections.Generic;
using System.Text;

using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntitySelectFlagTransportRuleSidePanelUI : DraggablePanel {

	// Main Components
	[Header("Presets")]
	public Transform presetRowHolder;
	/// <summary>
	/// Preset rows currently drawn; emptied by ClearItems on each redraw.
	/// </summary>
	private List<EntityInfoItemSidePanelPresetRowUI> presetRows = new List<EntityInfoItemSidePanelPresetRowUI>();

	[Header("Items")]
	public Transform rowHolder;
	private List<EntityInfoItemSidePanelRowUI> itemRows = new List<EntityInfoItemSidePanelRowUI>();
	/// <summary>
	/// Maps each item type to its drawn row, so preset clicks can skip types whose row is disabled;
	/// rebuilt by every DrawItems.
	/// </summary>
	private Dictionary<ItemID, EntityInfoItemSidePanelRowUI> itemRowDict = new Dictionary<ItemID, EntityInfoItemSidePanelRowUI>(ItemIDComparer.instance);

	public TextMeshProUGUI headerLbl;
	public TextMeshProUGUI itemNameLbl;

	public TextMeshProUGUI confirmButtonLbl;
	public Button confirmBtn;

	// Vars
	private Flag flag;
	private Building building;

	private TransportRuleType transportRuleType;
	private int currentAmount = 0;


	/// <summary>
	/// Item types picked by the player. The set is kept across DrawItems, and holding _ALL_ITEMS
	/// shows every row toggled and names the selection as all items.
	/// </summary>
	HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);

	/// <summary>
	/// Preset groups drawn as rows in this order; the all-items preset is left out when the rule
	/// type is WHITELIST_FULL.
	/// </summary>
	List<ItemGroupPreset> itemGroupPresets = new List<ItemGroupPreset>{
		ItemGroupPreset.residenceLevel1,
		ItemGroupPreset.residenceLevel2,
		ItemGroupPreset.residenceLevel3,
		ItemGroupPreset.fuel,
		ItemGroupPreset.all
	};




	#region Super Methods

	/// <summary>
	/// Either argument may be null. When both a flag and a building are given, DrawItems takes its
	/// enabled states from the flag.
	/// </summary>
	public void Open( Flag flag, Building building, TransportRuleType transportRuleType  ) { 

		// Unsubscribes from the previous flag before replacing it, so a reopened panel is not
		// redrawn by a flag it no longer shows.
		if( this.flag != null) {
			this.flag.onTransportRulesUpdated -= Flag_onTransportRulesUpdated;
		}

		this.flag = flag;

		if(flag != null) {
			flag.onTransportRulesUpdated += Flag_onTransportRulesUpdated;
		}

		if(this.building != null) {
			this.building.onTransportRulesUpdated -= Building_onTransportRulesUpdated;
		}

		this.building = building;

		if(building != null) {
			building.onTransportRulesUpdated += Building_onTransportRulesUpdated;
		}

		this.transportRuleType = transportRuleType;

		// Rule types outside these four cases leave the header text unchanged.
		switch(transportRuleType) {
			case TransportRuleType.BLACKLIST_FULL: headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesBlacklistHeader" ); break;
			case TransportRuleType.BLACKLIST_EXCEPTSTORAGE: headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesBlacklistExcStorageHeader" ); break;
			case TransportRuleType.WHITELIST_FULL: headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesWhitelistHeader" ); break;
			case TransportRuleType.WHITELIST_ONLY_STORAGE: headerLbl.text = LocalizationManager.GetTranslation("EntityInfoVehicleStopTransportRulesWhitelistStorageOnlyHeader" ); break;
		}

		DrawItems();
		Refresh();

		gameObject.SetActive( true );
	}

	/// <summary>
	/// A rule change only rebuilds the rows, which recomputes each row's enabled state and keeps
	/// the current selection.
	/// </summary>
	private void Flag_onTransportRulesUpdated(Flag flag) {
		DrawItems();
	}

	private void Building_onTransportRulesUpdated(Building building) {
		DrawItems();
	}

	/// <summary>
	/// Drops both subscriptions and references, so a later Open finds nothing to unsubscribe. The
	/// selection is not cleared and shows again on the next Open.
	/// </summary>
	public override void Close() {

		if(this.flag != null) {
			flag.onTransportRulesUpdated -= Flag_onTransportRulesUpdated;
			flag = null;
		}
		if(this.building != null) {
			building.onTransportRulesUpdated -= Building_onTransportRulesUpdated;
			building = null;
		}

		gameObject.SetActive( false );
	}

	#endregion



	#region Sub Methods

	/// <summary>
	/// Resets both pooled row types through the pool manager, then empties the local lists and
	/// lookup so they track only rows from the next draw.
	/// </summary>
	private void ClearItems() {

		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelPresetRowUI>();


		presetRows.Clear();
		itemRows.Clear();
		itemRowDict.Clear();
	}

	/// <summary>
	/// Rebuilds every row: preset rows first, then one row per available in-game resource in the
	/// codex's alphabetical order. Each row is enabled from the current rules and toggled from the
	/// current selection. isEnabled stays false when neither a flag nor a building is set, so every
	/// item row is then drawn disabled.
	/// </summary>
	private void DrawItems() {

		ClearItems();

		// Presets
		foreach(ItemGroupPreset itemGroup in itemGroupPresets) {

			// Exclude banned transport rules
			if(transportRuleType == TransportRuleType.WHITELIST_FULL && itemGroup.type == ItemGroupPreset.Type.ALL) {
				continue;
			}

			EntityInfoItemSidePanelPresetRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelPresetRowUI>();
			rowUI.Init(itemGroup);
			rowUI.onClick += SubInfo0_onClick;
			rowUI.Activate( presetRowHolder );
			presetRows.Add( rowUI );
		}

		bool isEnabled = false;
		foreach(ResourceInfo res in Game.instance.codex.GetAlphabeticalResources()) {

			// Resources that are unavailable or in the NON_GAME or _NONE categories get no row, so
			// they are absent from itemRowDict and presets cannot select them.
			if(!res.isAvailable || res.category == Item.Category.NON_GAME || res.category == Item.Category._NONE ) {
				continue;
			}

			EntityInfoItemSidePanelRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();

			if(flag != null) {
				// For the storage-limited rule types, a type is disabled if it or _ALL_ITEMS is in
				// any of the flag's four lists; a null allowed list counts as empty. For example,
				// _ALL_ITEMS in bannedExceptStorageItemTypeIds disables every row here.
				if(transportRuleType == TransportRuleType.BLACKLIST_EXCEPTSTORAGE || transportRuleType == TransportRuleType.WHITELIST_ONLY_STORAGE) {
					isEnabled = !flag.bannedFullItemTypeIds.Contains( res.typeId )
							&& !flag.bannedExceptStorageItemTypeIds.Contains( res.typeId )
							&& !flag.bannedFullItemTypeIds.Contains( ItemID._ALL_ITEMS)
							&& !flag.bannedExceptStorageItemTypeIds.Contains( ItemID._ALL_ITEMS)
							&& ( flag.allowedFullItemTypeIds == null || !flag.allowedFullItemTypeIds.Contains( res.typeId ) )
							&& ( flag.allowedOnlyStorageItemTypeIds == null || !flag.allowedOnlyStorageItemTypeIds.Contains( res.typeId ) )
							&& ( flag.allowedFullItemTypeIds == null || !flag.allowedFullItemTypeIds.Contains( ItemID._ALL_ITEMS) )
							&& ( flag.allowedOnlyStorageItemTypeIds == null || !flag.allowedOnlyStorageItemTypeIds.Contains( ItemID._ALL_ITEMS) );
				} else {
					// For the full rule types, _ALL_ITEMS counts only in the banned-full and
					// allowed-full lists. So _ALL_ITEMS in bannedExceptStorageItemTypeIds leaves a
					// row enabled unless its own type is listed.
					isEnabled = !flag.bannedFullItemTypeIds.Contains( res.typeId )
							&& !flag.bannedExceptStorageItemTypeIds.Contains( res.typeId )
							&& !flag.bannedFullItemTypeIds.Contains( ItemID._ALL_ITEMS)
							&& ( flag.allowedFullItemTypeIds == null || !flag.allowedFullItemTypeIds.Contains( res.typeId ) )
							&& ( flag.allowedOnlyStorageItemTypeIds == null || !flag.allowedOnlyStorageItemTypeIds.Contains( res.typeId ) )
							&& ( flag.allowedFullItemTypeIds == null || !flag.allowedFullItemTypeIds.Contains( ItemID._ALL_ITEMS) );
				}
			} else if(building != null) {
				// Without a flag, the building's outgoing lists decide. The same four-list check
				// applies to the type and to _ALL_ITEMS, whatever the rule type.
				isEnabled = !building.outgoingBannedFullItemTypeIds.Contains( res.typeId )
							&& !building.outgoingBannedExceptStorageItemTypeIds.Contains( res.typeId )
							&& !building.outgoingBannedFullItemTypeIds.Contains( ItemID._ALL_ITEMS)
							&& !building.outgoingBannedExceptStorageItemTypeIds.Contains( ItemID._ALL_ITEMS)
							&& ( building.outgoingAllowedFullItemTypeIds == null || !building.outgoingAllowedFullItemTypeIds.Contains( res.typeId ) )
							&& ( building.outgoingAllowedOnlyStorageItemTypeIds == null || !building.outgoingAllowedOnlyStorageItemTypeIds.Contains( res.typeId ) )
							&& ( building.outgoingAllowedFullItemTypeIds == null || !building.outgoingAllowedFullItemTypeIds.Contains( ItemID._ALL_ITEMS) )
							&& ( building.outgoingAllowedOnlyStorageItemTypeIds == null || !building.outgoingAllowedOnlyStorageItemTypeIds.Contains( ItemID._ALL_ITEMS) );
			}

			rowUI.Init(res.typeId, isEnabled );
			rowUI.onClick += SubInfo_onClick;

			// A row is shown toggled when its own type is selected or when _ALL_ITEMS is selected.
			if(selectedItemTypeIdHash.Contains( res.typeId ) || selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS)) {
				rowUI.SetToggled( true );
			}

			rowUI.Activate( rowHolder );
			itemRows.Add( rowUI );
			itemRowDict[res.typeId] = rowUI;
		}
	}

	/// <summary>
	/// Toggles one type in the selection and flips only that row, then refreshes the labels without
	/// redrawing the other rows.
	/// </summary>
	private void SubInfo_onClick(EntityInfoItemSidePanelRowUI rowUI) {

		if(selectedItemTypeIdHash.Contains( rowUI.itemTypeId )) {
			selectedItemTypeIdHash.Remove( rowUI.itemTypeId );
			rowUI.SetToggled( false );
		} else {
			selectedItemTypeIdHash.Add( rowUI.itemTypeId );
			rowUI.SetToggled( true );
		}

		Refresh();
	}

	/// <summary>
	/// Works as a toggle against an exact match: a selection that already equals the preset is
	/// cleared, and any other selection is replaced by the preset. For preset {A, B}, the selection
	/// {A, B} becomes empty, while {A} or {A, B, C} becomes the enabled members of {A, B}.
	/// itemTypeIds[0] is read, so each preset needs at least one id.
	/// </summary>
	private void SubInfo0_onClick(EntityInfoItemSidePanelPresetRowUI rowUI) {

		// Determine wether preset was already selected
		bool wasAlreadySelected = false;

		// A preset whose first id is _ALL_ITEMS counts as selected whenever _ALL_ITEMS is in the
		// selection, whatever else is there.
		if(rowUI.itemGroupPreset.itemTypeIds[0] == ItemID._ALL_ITEMS) {
			// '_ALL_' category
			wasAlreadySelected = selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS );

		} else {
			// Equal counts plus every preset id being present means the two sets are equal.
			wasAlreadySelected = selectedItemTypeIdHash.Count == rowUI.itemGroupPreset.itemTypeIds.Count;

			if(wasAlreadySelected) {
				foreach(ItemID itemTypeId in rowUI.itemGroupPreset.itemTypeIds) {
					if(!selectedItemTypeIdHash.Contains( itemTypeId ) ) {
						wasAlreadySelected = false;
						break;
					}
				}
			}
		}

		// The selection is cleared in both cases, so a preset click never merges with the earlier
		// selection.
		selectedItemTypeIdHash.Clear();

		if(!wasAlreadySelected) {

			if(rowUI.itemGroupPreset.itemTypeIds[0] == ItemID._ALL_ITEMS) {
				selectedItemTypeIdHash.Add( ItemID._ALL_ITEMS );
			} else {
				foreach(ItemID itemTypeId in rowUI.itemGroupPreset.itemTypeIds) {
					// Only ids with a drawn, enabled row are added. Types with no row, or disabled
					// by the current rules, stay unselected.
					if(itemRowDict.ContainsKey( itemTypeId ) && itemRowDict[itemTypeId].isEnabled) {
						selectedItemTypeIdHash.Add( itemTypeId );
					}
				}
			}
		}

		// The redraw makes every row's toggled state match the new selection.
		DrawItems();
		Refresh();
	}
	#endregion



	#region Data Handling


	/// <summary>
	/// Reused across Refresh calls and cleared at the start of each.
	/// </summary>
	StringBuilder nameBld = new StringBuilder();
	/// <summary>
	/// Rebuilds the selected-names label and the confirm button from the selection. Names follow
	/// the codex's alphabetical item order, joined by ", ". With _ALL_ITEMS selected only the
	/// all-items name is shown, and an empty selection shows the prompt text instead.
	/// </summary>
	private void Refresh() {

		// Name
		nameBld.Clear();

		if( selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS ) ) {
			nameBld.Append( LocalizationManager.GetTranslation("Item_255_Name") );
		} else {
			foreach(ItemID itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes()) {
				if(selectedItemTypeIdHash.Contains( itemTypeId )) {

					if(nameBld.Length != 0) {
						nameBld.Append(", ");
					}

					nameBld.Append( itemTypeId.ToName() );
				}
			}
		}
		
		itemNameLbl.text = nameBld.Length > 0 ? nameBld.ToString() : LocalizationManager.GetTranslation("EntityInfoSelectResources");

		// Confirm
		switch(transportRuleType) {
			case TransportRuleType.BLACKLIST_FULL: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS ) ? LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistConfirm"); break;
			case TransportRuleType.BLACKLIST_EXCEPTSTORAGE: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS ) ? LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistExcStorageConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistExcStorageConfirm"); break;
			case TransportRuleType.WHITELIST_FULL: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS ) ? LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistConfirm"); break;
			case TransportRuleType.WHITELIST_ONLY_STORAGE: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 || selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS ) ? LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistStorageOnlyConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistStorageOnlyConfirm"); break;
		}

		// Confirm is clickable only when at least one type is selected.
		confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
	}

	#endregion


	#region Interaction
	public void ClickClose() {
		Close();
	}

	/// <summary>
	/// Sends one command per selected type. The selection is cleared before the rows are redrawn,
	/// so no redrawn row still shows as toggled.
	/// </summary>
	public void ClickConfirm() {
		// Each command carries the flag and one type; a selection of {_ALL_ITEMS} sends a single
		// command carrying _ALL_ITEMS itself.
		foreach(ItemID itemTypeId in selectedItemTypeIdHash) {
			Game.instance.RecordUserCommand( new AddFlagTransportRuleUserCommand( flag, itemTypeId, transportRuleType ), Player.me );
		}

		selectedItemTypeIdHash.Clear();
		DrawItems();
		Refresh();
	}


	#endregion
}
