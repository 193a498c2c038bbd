/*
 * Side panel where the player picks item types and adds one transport rule of a fixed type for
 * each pick to a boat's or train's vehicle stop. Open moves the rule-update subscription to the
 * given stop, stores the vehicles and the mode, and sets the header. DrawItems then rebuilds the
 * pooled preset rows, one row per available resource and an extra _ALL_ITEMS row, and Refresh
 * rewrites the names label and the confirm button. The selection in selectedItemTypeIdHash
 * survives redraws: item rows toggle one type, and preset rows replace the whole set. ClickConfirm
 * either changes the stop directly or records one user command per type, depending on
 * isModifyingStops.
 */
using System.Collections.Generic;
using System.Text;

using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

using TMPro;



public class EntitySelectVehicleStopTransportRuleResourceTypeSidePanelUI : DraggablePanel {

	// Main Components
	[Header("Presets")]
	public Transform presetRowHolder;
	private List<EntityInfoItemSidePanelPresetRowUI> presetRows = new List<EntityInfoItemSidePanelPresetRowUI>();

	[Header("Items")]
	public Transform rowHolder;
	private List<EntityInfoItemSidePanelRowUI> itemRows = new List<EntityInfoItemSidePanelRowUI>();
	/// <summary>
	/// Maps each drawn resource row by type, so preset clicks can skip disabled types; the extra
	/// _ALL_ITEMS row is not in it.
	/// </summary>
	private Dictionary<ItemID, EntityInfoItemSidePanelRowUI> itemRowDict = new Dictionary<ItemID, EntityInfoItemSidePanelRowUI>(ItemIDComparer.instance);

	public TextMeshProUGUI headerLbl;
	public TextMeshProUGUI itemNameLbl;

	public TextMeshProUGUI confirmButtonLbl;
	public Button confirmBtn;

	// Vars
	TransportBoat boat = null;
	Train train = null;

	/// <summary>
	/// Chooses how ClickConfirm applies rules: true calls AddTransportRule on the stop itself, and
	/// false records a user command per type.
	/// </summary>
	bool isModifyingStops = false;

	VehicleStop vehicleStop;

	TransportRuleType transportRuleType;
	int currentAmount = 0;


	/// <summary>
	/// Item types picked by the player; kept across DrawItems and cleared by ClickConfirm.
	/// </summary>
	HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);

	/// <summary>
	/// All five presets are drawn for every rule type, including the all-items preset.
	/// </summary>
	List<ItemGroupPreset> itemGroupPresets = new List<ItemGroupPreset>(){
		ItemGroupPreset.residenceLevel1,
		ItemGroupPreset.residenceLevel2,
		ItemGroupPreset.residenceLevel3,
		ItemGroupPreset.fuel,
		ItemGroupPreset.all
	};




	#region Super Methods

	public void Open(TransportBoat boat, Train train, bool isModifyingStops, VehicleStop vehicleStop, TransportRuleType transportRuleType ) {
		
		this.boat = boat;
		this.train = train;

		this.isModifyingStops = isModifyingStops;

		// Unsubscribes the previous stop first, so only the stop on show triggers redraws.
		if(this.vehicleStop != null) {
			this.vehicleStop.onTransportRulesUpdated -= VehicleStop_onTransportRulesUpdated;
		}

		this.vehicleStop = vehicleStop;

		if(vehicleStop != null) {
			vehicleStop.onTransportRulesUpdated += VehicleStop_onTransportRulesUpdated;
		}

		this.transportRuleType = transportRuleType;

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
	/// Rebuilds the rows so enabled states follow the stop's new rules; the selection and labels
	/// are left as they are.
	/// </summary>
	private void VehicleStop_onTransportRulesUpdated(VehicleStop vehicleStop) {
		DrawItems();
	}

	/// <summary>
	/// Clears the stop subscription and the vehicle references. The selection is kept and shows
	/// again on the next Open.
	/// </summary>
	public override void Close() {

		if(this.vehicleStop != null) {
			vehicleStop.onTransportRulesUpdated -= VehicleStop_onTransportRulesUpdated;
			vehicleStop = null;
		}

		this.boat = null;
		this.train = null;
		
		gameObject.SetActive( false );
	}

	#endregion



	#region Sub Methods

	private void ClearItems() {

		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoItemSidePanelPresetRowUI>();


		presetRows.Clear();
		itemRows.Clear();
		itemRowDict.Clear();
	}

	/// <summary>
	/// Enabled state here depends only on the stop's two banned lists; allowed lists are not
	/// checked. Without a stop, isEnabled is never assigned, so every row is drawn disabled.
	/// </summary>
	private void DrawItems() {

		ClearItems();

		// Presets
		foreach(ItemGroupPreset itemGroup in itemGroupPresets) {
			EntityInfoItemSidePanelPresetRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelPresetRowUI>();
			rowUI.Init(itemGroup);
			rowUI.onClick += SubInfo0_onClick;
			rowUI.Activate( presetRowHolder );
			presetRows.Add( rowUI );
		}

		bool isEnabled = false;
		foreach(ResourceInfo res in Game.instance.codex.GetAlphabeticalResources()) {

			if(!res.isAvailable || res.category == Item.Category.NON_GAME || res.category == Item.Category._NONE ) {
				continue;
			}

			EntityInfoItemSidePanelRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();

			if(vehicleStop != null) {
				// A type is disabled when it or _ALL_ITEMS is in either banned list. For example,
				// _ALL_ITEMS in bannedFullItemTypeIds disables every resource row.
				isEnabled = !vehicleStop.bannedFullItemTypeIds.Contains( res.typeId )
						&& !vehicleStop.bannedExceptStorageItemTypeIds.Contains( res.typeId )
						&& !vehicleStop.bannedFullItemTypeIds.Contains( ItemID._ALL_ITEMS)
						&& !vehicleStop.bannedExceptStorageItemTypeIds.Contains( ItemID._ALL_ITEMS);
			}

			rowUI.Init(res.typeId, isEnabled );
			rowUI.onClick += SubInfo_onClick;

			if(selectedItemTypeIdHash.Contains( res.typeId ) || selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS)) {
				rowUI.SetToggled( true );
			}

			rowUI.Activate( rowHolder );
			itemRows.Add( rowUI );
			itemRowDict[res.typeId] = rowUI;
		}

		// '_ALL_' category
		if(transportRuleType != TransportRuleType.WHITELIST_FULL) {
			EntityInfoItemSidePanelRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();

			if(vehicleStop != null) {
				isEnabled = !vehicleStop.bannedFullItemTypeIds.Contains( ItemID._ALL_ITEMS )
					&& !vehicleStop.bannedExceptStorageItemTypeIds.Contains( ItemID._ALL_ITEMS );
			}

			rowUI.Init(ItemID._ALL_ITEMS, isEnabled );
			rowUI.onClick += SubInfo_onClick;

			if(selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS)) {
				rowUI.SetToggled( true );
			}

			rowUI.Activate( rowHolder );
			itemRows.Add( rowUI );
		}
	}

	/// <summary>
	/// Toggles one type, which may be _ALL_ITEMS from the extra row, and flips only that row before
	/// refreshing the labels.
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
	/// Clears the selection if it already equals the preset, and otherwise replaces it with the
	/// preset. For preset {A, B}, the selection {A, B} becomes empty, while {A} becomes the enabled
	/// members of {A, B}. The all-items preset selects only _ALL_ITEMS. itemTypeIds[0] is read, so
	/// each preset needs at least one id.
	/// </summary>
	private void SubInfo0_onClick(EntityInfoItemSidePanelPresetRowUI rowUI) {

		// Determine wether preset was already selected
		bool wasAlreadySelected = false;

		if(rowUI.itemGroupPreset.itemTypeIds[0] == ItemID._ALL_ITEMS) {
			// '_ALL_' category
			wasAlreadySelected = selectedItemTypeIdHash.Contains( ItemID._ALL_ITEMS );

		} else {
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

		selectedItemTypeIdHash.Clear();

		if(!wasAlreadySelected) {

			if(rowUI.itemGroupPreset.itemTypeIds[0] == ItemID._ALL_ITEMS) {
				selectedItemTypeIdHash.Add( ItemID._ALL_ITEMS );
			} else {
				foreach(ItemID itemTypeId in rowUI.itemGroupPreset.itemTypeIds) {
					// Only types with a drawn, enabled row are added; disabled or missing types
					// stay unselected.
					if(itemRowDict.ContainsKey( itemTypeId ) && itemRowDict[itemTypeId].isEnabled) {
						selectedItemTypeIdHash.Add( itemTypeId );
					}
				}
			}
		}

		// The redraw makes every row show the new selection.
		DrawItems();
		Refresh();
	}
	#endregion



	#region Data Handling


	StringBuilder nameBld = new StringBuilder();
	/// <summary>
	/// Names the selected types in the codex's alphabetical order, joined by ", ", or shows the
	/// prompt text when nothing matches.
	/// </summary>
	private void Refresh() {

		// Name
		nameBld.Clear();
		
		foreach(ItemID itemTypeId in Game.instance.codex.GetAlphabeticalItemTypes()) {
			if(selectedItemTypeIdHash.Contains( itemTypeId )) {

				if(nameBld.Length != 0) {
					nameBld.Append(", ");
				}

				nameBld.Append( itemTypeId.ToName() );
			}
		}
		itemNameLbl.text = nameBld.Length > 0 ? nameBld.ToString() : LocalizationManager.GetTranslation("EntityInfoSelectResources");

		// Confirm
		switch(transportRuleType) {
			case TransportRuleType.BLACKLIST_FULL: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 ? LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistConfirm"); break;
			case TransportRuleType.BLACKLIST_EXCEPTSTORAGE: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 ? LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistExcStorageConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleBlacklistExcStorageConfirm"); break;
			case TransportRuleType.WHITELIST_FULL: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 ? LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistConfirm"); break;
			case TransportRuleType.WHITELIST_ONLY_STORAGE: confirmButtonLbl.text = selectedItemTypeIdHash.Count > 1 ? LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistStorageOnlyConfirmPlural") : LocalizationManager.GetTranslation("EntitySidePanelRuleWhitelistStorageOnlyConfirm"); break;
		}

		// Confirm is clickable only with a non-empty selection.
		confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
	}

	#endregion


	#region Interaction
	public void ClickClose() {
		Close();
	}

	public void ClickConfirm() {

		// The direct path calls a method on vehicleStop, so it needs a stop. The command path
		// passes the boat, train and stop unchanged into each
		// AddVehicleStopTransportRuleUserCommand.
		if(isModifyingStops) {
			foreach(ItemID itemTypeId in selectedItemTypeIdHash) {
				vehicleStop.AddTransportRule( itemTypeId, transportRuleType );
			}
		} else {
			foreach(ItemID itemTypeId in selectedItemTypeIdHash) {
				Game.instance.RecordUserCommand( new AddVehicleStopTransportRuleUserCommand( boat, train, vehicleStop, itemTypeId, transportRuleType ), Player.me );
			}
		}

		// The selection is cleared before the rows are redrawn, so no row still shows as selected.
		selectedItemTypeIdHash.Clear();
		DrawItems();
		Refresh();
	}


	#endregion
}
