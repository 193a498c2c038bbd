/*
 * Runs the construction panel. It moves the panel between no mode, Build, Sculpt and Remove, opens
 * and closes the grids and info panels for each mode, and routes construction hotkeys and jump
 * requests to the building grid. Mode changes come from two sources: the mode toggle callbacks,
 * and InputManager's input-mode event, which is subscribed only while the component is enabled.
 * Both paths end in ChangeMode or a direct reset, and then RefreshMode redraws the visible state.
 * Category entry icons are pooled and indexed by category. A baseline of placeable building ages
 * is compared against later updates to drive the "new" badges. InitGame must run before anything
 * else, because it fills the toggle map, the icons and that baseline.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionPanelUI : BaseMonoBehaviour {
	/// <summary>
	/// RefreshCategoryToggleNotifications casts a building's numeric category straight to this
	/// enum, so each member's number is what ties it to building categories; the gaps in the
	/// numbering are significant and must be kept.
	/// </summary>
	public enum BuildCategory {
		Residential = 0,
		FoodWater = 1,
		Production = 2,
		Collection = 3,
		Military = 5,
		Transport = 6,
		Storage = 7,
		Research = 8,
		Misc = 9,
		RoadBridges = 13,
		FoodWater2 = 14,
		Path = 30,
		Tracks = 31
	}

	/// <summary>
	/// Only Build, Sculpt and Remove get toggles in modeToggleDict, so ForceToMode, Prompt and
	/// Unprompt must be given one of those three or the dictionary lookup throws.
	/// </summary>
	public enum Mode {
		None,
		Build,
		Sculpt,
		Remove,
		PlaceSignal,
		BuildTunnel
	}

	/// <summary>
	/// Written by ChangeMode and by the input handler's fallback branch, which resets it to None
	/// without going through ChangeMode.
	/// </summary>
	public Mode currentMode { get; private set; }

	public ConstructionBuildingGridUI buildingGridUI;
	public GameObject buildingCategoriesUI;
	public SculptModeGridUI sculptModeGridUI;
	public RemoveModeGridUI removeModeGridUI;
	public ConstructionInfoPanelUI constructionInfoPanelUI;
	public MiscInfoPanelUI miscInfoPanelUI;
	public TrackConstructionPanel2UI trackConstructionPanel2UI;

	public GameObject featureCircleGrp;
	public ToggleGroup categoryToggleGroup;
	public RectTransform categoryEntryHolderTfm;
	public RectTransform menuTfm;
	public TextMeshProUGUI modeLbl;
	public Sprite buildSpr;
	public Sprite sculptSpr;
	public Sprite removeSpr;
	public Image modeImg;
	public GameObject indentGrp;

	[Header("Mode Toggles")]
	public ToggleGroup modeToggleGrp;
	public Toggle buildModeTgl;
	public Toggle sculptModeTgl;
	public Toggle removeModeTgl;
	/// <summary>
	/// Kept alongside buildCategoryEntryDict: the list keeps spawn order for showing, hiding and
	/// releasing entries, while the dictionary serves lookups by category.
	/// ClearBuildingCategoryIcons empties both together.
	/// </summary>
	List<ConstructionPanelBuildCategoryEntryUI> buildCategoryEntryUIs = new List<ConstructionPanelBuildCategoryEntryUI>();
	/// <summary>
	/// Add throws if the category spec lists the same category twice, so the spec must hold unique
	/// categories.
	/// </summary>
	Dictionary<BuildCategory, ConstructionPanelBuildCategoryEntryUI> buildCategoryEntryDict = new Dictionary<BuildCategory, ConstructionPanelBuildCategoryEntryUI>(BuildCategoryComparer.instance);
	Dictionary<Mode, Toggle> modeToggleDict = new Dictionary<Mode, Toggle>();

	public bool areHotkeysDisabled { get; private set; }

	/// <summary>
	/// Reset to Age._NONE for every BuildingID value on each InitGame.
	/// </summary>
	Dictionary<BuildingID, Age> lastSelectedAgeInBuilding = new Dictionary<BuildingID, Age>();
	/// <summary>
	/// Every building age already known to be placeable. OnUpdatedValidBuildingAges reports only
	/// ages missing from this set as new unlocks.
	/// </summary>
	Dictionary<BuildingID, HashSet<Age>> lastValidBuildingAges = new Dictionary<BuildingID, HashSet<Age>>(BuildingIDComparer.instance);
	/// <summary>
	/// Unlocked ages the player has not viewed yet. Keys are removed once their set empties, so any
	/// key that is present means a badge is pending.
	/// </summary>
	public Dictionary<BuildingID, HashSet<Age>> newlyUnlockedValidBuildingAges = new Dictionary<BuildingID, HashSet<Age>>(BuildingIDComparer.instance);

	/// <summary>
	/// The order matters. Sub-panels are initialised and closed first, then the toggle map is
	/// filled, then icons are drawn, and then the placeable-age baseline is captured before any
	/// update arrives, so buildings available at start never count as newly unlocked.
	/// </summary>
	public void InitGame() {
		buildingGridUI.InitGame(this);
		sculptModeGridUI.Init(this);
		removeModeGridUI.Init(this);
		constructionInfoPanelUI.InitGame();
		constructionInfoPanelUI.Close();
		miscInfoPanelUI.Close();
		trackConstructionPanel2UI.Close();

		modeToggleDict[Mode.Build] = buildModeTgl;
		modeToggleDict[Mode.Sculpt] = sculptModeTgl;
		modeToggleDict[Mode.Remove] = removeModeTgl;

		// Set directly rather than through ChangeMode, so starting up does not ask InputManager to
		// switch to SELECT.
		currentMode = Mode.None;
		DrawBuildingCategoryIcons();

		foreach (var buildingTypeId in EnumUtil.GetValues<BuildingID>()) {
			lastSelectedAgeInBuilding[buildingTypeId] = Age._NONE;
		}

		InitValidBuildingsSeen();

		RefreshMode();
	}
	/// <summary>
	/// Returns pooled icons and empties both age-tracking maps, so the next InitGame rebuilds the
	/// baseline from scratch instead of treating every building as already seen.
	/// </summary>
	public void UnInitGame() {
		buildingGridUI.UnInitGame();
		constructionInfoPanelUI.UnInitGame();
		ClearBuildingCategoryIcons();
		TurnAllModeTogglesOff();
		lastValidBuildingAges.Clear();
		newlyUnlockedValidBuildingAges.Clear();
	}

	/// <summary>
	/// The subscription lives only while the component is enabled, so a disabled panel ignores
	/// input-mode changes.
	/// </summary>
	void OnEnable() {
		InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
	}

	void OnDisable() {
		InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
	}

	/// <summary>
	/// Ignores both parameters and reads the live input state instead. Road, track, bridge, path,
	/// signal and tunnel input all map to Build. Any unlisted input mode, such as SELECT, falls to
	/// the default branch. That branch sets the mode to None before turning the toggles off, so a
	/// CheckModeToggles reached from a toggle callback finds the mode already None and its
	/// ChangeMode call returns at once.
	/// </summary>
	void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode) {
		switch (InputManager.instance.currentInputState.inputMode) {
			case InputManager.InputMode.BUILD:
				ChangeMode(Mode.Build);
				break;
			case InputManager.InputMode.SCULPT_RESET:
			case InputManager.InputMode.SCULPT_SIDE_MATCH:
			case InputManager.InputMode.SCULPT_WHOLE:
			case InputManager.InputMode.SCULPT_CORNER:
				ChangeMode(Mode.Sculpt);
				break;
			case InputManager.InputMode.ROAD:
			case InputManager.InputMode.TRACK:
			case InputManager.InputMode.ROAD_BRIDGE:
			case InputManager.InputMode.PATH:
			case InputManager.InputMode.PLACE_SIGNAL:
			case InputManager.InputMode.TRAIN_TUNNEL:
				ChangeMode(Mode.Build);
				break;
			case InputManager.InputMode.REMOVE:
			case InputManager.InputMode.DECONSTRUCT:
				ChangeMode(Mode.Remove);
				break;
			default:
				currentMode = Mode.None;
				TurnAllModeTogglesOff();
				RefreshMode();
				break;
		}
	}

	/// <summary>
	/// Redrawing the icons also resets the Path entry to selected before the grid reloads.
	/// </summary>
	public void Reload() {
		DrawBuildingCategoryIcons();
		buildingGridUI.Reload();
	}

	/// <summary>
	/// Each entry goes back to the asset pool, and then both collections are cleared together so
	/// that list and dictionary never disagree.
	/// </summary>
	void ClearBuildingCategoryIcons() {
		for (int i = buildCategoryEntryUIs.Count - 1; i >= 0; i--) {
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(buildCategoryEntryUIs[i]);
		}
		buildCategoryEntryUIs.Clear();
		buildCategoryEntryDict.Clear();
	}

	/// <summary>
	/// Entries appear in the order of the global spec's category list, and each one forwards clicks
	/// to RowUIOnonClick. The spec must include Path, because the indexer after the loop throws
	/// without it. That toggle is switched on without notify, so drawing the icons does not fire a
	/// category selection.
	/// </summary>
	void DrawBuildingCategoryIcons() {
		ClearBuildingCategoryIcons();

		foreach (BuildCategory buildCategoryId in ResourceSingleton<UISettingsManager>.Instance.globalBuildCategorySpec.buildCategoryIds) {
			ConstructionPanelBuildCategoryEntryUI ui = ResourceSingleton<AssetPoolManager>.Instance.Get<ConstructionPanelBuildCategoryEntryUI>();
			ui.Init(buildCategoryId, categoryToggleGroup);
			ui.onClick += RowUIOnonClick;
			ui.Activate(categoryEntryHolderTfm, true);
			buildCategoryEntryUIs.Add(ui);
			buildCategoryEntryDict.Add(buildCategoryId, ui);
		}

		buildCategoryEntryDict[BuildCategory.Path].mainTgl.SetIsOnWithoutNotify(true);
	}
	/// <summary>
	/// The result comes only from whether TryGetValue produced a non-null entry; a missing category
	/// gives false and null.
	/// </summary>
	public bool TryGetEntryUI(BuildCategory buildCategory, out ConstructionPanelBuildCategoryEntryUI entryUI) {
		buildCategoryEntryDict.TryGetValue(buildCategory, out entryUI);
		return entryUI != null;
	}

	/// <summary>
	/// Category clicks only change the grid's selected category; the mode is left as it is.
	/// </summary>
	void RowUIOnonClick(BuildCategory obj) {
		buildingGridUI.SelectCategory(obj);
	}

	/// <summary>
	/// Visibility here also gates hotkeys, because ReceiveHotkey ignores a category hotkey whose
	/// entry is inactive.
	/// </summary>
	public void ShowAllCategoryEntries() {
		foreach (var entryUI in buildCategoryEntryUIs) {
			entryUI.gameObject.SetActive(true);
		}
	}

	public void HideAllCategoryEntries() {
		foreach (var entryUI in buildCategoryEntryUIs) {
			entryUI.gameObject.SetActive(false);
		}
	}

	public void ShowCategoryEntry(BuildCategory buildCategory) {
		if (buildCategoryEntryDict.TryGetValue(buildCategory, out var entryUI)) {
			entryUI.gameObject.SetActive(true);
		}
	}
	public void HideCategoryEntry(BuildCategory buildCategory) {
		if (buildCategoryEntryDict.TryGetValue(buildCategory, out var entryUI)) {
			entryUI.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Asking for the current mode does nothing, not even a refresh. None asks InputManager to
	/// return to SELECT. Build, PlaceSignal and BuildTunnel all open the building grid, and Sculpt
	/// and Remove open their own grids. RefreshMode then brings the rest of the panel into line.
	/// </summary>
	void ChangeMode(Mode newMode) {
		if (newMode == currentMode) { return; }

		currentMode = newMode;
		switch (currentMode) {
			case Mode.None:
				InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
				break;
			case Mode.Build:
				buildingGridUI.Open();
				break;
			case Mode.Sculpt:
				sculptModeGridUI.Open();
				break;
			case Mode.Remove:
				removeModeGridUI.Open();
				break;
			case Mode.PlaceSignal:
				buildingGridUI.Open();
				break;
			case Mode.BuildTunnel:
				buildingGridUI.Open();
				break;
		}
		RefreshMode();
	}

	/// <summary>
	/// Outside Build, the info panel, track panel, category bar and building grid are closed. The
	/// misc panel survives only in Sculpt or Remove. The menu moves between two fixed heights
	/// depending on whether any mode is active. The icon is swapped only for Build, Sculpt and
	/// Remove; any other mode keeps the previous sprite.
	/// </summary>
	void RefreshMode() {
		Debug.Log("RefreshMode - currentMode:" + currentMode.ToString());
		if (currentMode != Mode.Build) {
			constructionInfoPanelUI.Close();
			trackConstructionPanel2UI.Close();
			buildingCategoriesUI.gameObject.SetActive(false);
			buildingGridUI.Close();
		} else {
			buildingGridUI.gameObject.SetActive(true);
			buildingCategoriesUI.gameObject.SetActive(true);
		}

		if (currentMode != Mode.Sculpt && currentMode != Mode.Remove) {
			miscInfoPanelUI.Close();
		}

		featureCircleGrp.SetActive(currentMode != Mode.None);
		indentGrp.SetActive(currentMode != Mode.None);

		Vector2 v = menuTfm.anchoredPosition;
		v.y = currentMode == Mode.None ? 6 : 128;
		menuTfm.anchoredPosition = v;

		sculptModeGridUI.gameObject.SetActive(currentMode == Mode.Sculpt);
		removeModeGridUI.gameObject.SetActive(currentMode == Mode.Remove);

		modeLbl.text = Lexicon.GetName(currentMode);
		switch (currentMode) {
			case Mode.Build:
				modeImg.sprite = buildSpr;
				modeImg.SetNativeSize();
				break;
			case Mode.Sculpt:
				modeImg.sprite = sculptSpr;
				modeImg.SetNativeSize();
				break;
			case Mode.Remove:
				modeImg.sprite = removeSpr;
				modeImg.SetNativeSize();
				break;
		}
	}


	/// <summary>
	/// Fills the baseline from the codex's buildable list, adding each age in a building's age
	/// components that the local player can place. For example, a building with ages A and B where
	/// only A is placeable records just {A}.
	/// </summary>
	void InitValidBuildingsSeen() {
		var availableBuildingsRelic = new List<BuildingInfo>();
		Game.instance.codex.GetAvailableBuildingsToBuild(Player.me, availableBuildingsRelic);

		//init the list of building ages that are available for player to place
		foreach (var ava in availableBuildingsRelic) {
			foreach (var age in ava.ageComponentsDict) {
				if (Player.me.CanPlaceBuildingAtAge(ava.typeId, age.Key)) {
					if (!lastValidBuildingAges.ContainsKey(ava.typeId)) {
						lastValidBuildingAges[ava.typeId] = new HashSet<Age>();
					}
					if (!lastValidBuildingAges[ava.typeId].Contains(age.Key)) {
						lastValidBuildingAges[ava.typeId].Add(age.Key);
					}

				}
			}
		}
	}
	/// <summary>
	/// Adds each pair missing from the baseline and reports it through OnBuildingUnlocked. Known
	/// pairs are skipped, and ages absent from the list are never removed. For example, with
	/// baseline X:{A} and input [X/A, X/B], only X/B is reported.
	/// </summary>
	public void OnUpdatedValidBuildingAges(List<BuildingAge> validBuildingAges) {
		foreach (var buildingAge in validBuildingAges) {
			if (!lastValidBuildingAges.ContainsKey(buildingAge.buildingTypeId)) {
				lastValidBuildingAges[buildingAge.buildingTypeId] = new HashSet<Age> { buildingAge.age };
				OnBuildingUnlocked(buildingAge);
			} else if (!lastValidBuildingAges[buildingAge.buildingTypeId].Contains(buildingAge.age)) {
				lastValidBuildingAges[buildingAge.buildingTypeId].Add(buildingAge.age);
				OnBuildingUnlocked(buildingAge);
			}
		}
	}

	/// <summary>
	/// Clears one pending age. The building's entry is dropped once its set empties, which keeps a
	/// key from lingering with no ages and lighting a badge. Badges on both categories and grid
	/// icons are refreshed even when nothing was removed.
	/// </summary>
	public void OnValidBuildingSeen(BuildingID buildingTypeId, Age buildingAge) {
		if (newlyUnlockedValidBuildingAges.ContainsKey(buildingTypeId)) {
			if (newlyUnlockedValidBuildingAges[buildingTypeId].Remove(buildingAge)) {
				if (newlyUnlockedValidBuildingAges[buildingTypeId].Count == 0) {
					newlyUnlockedValidBuildingAges.Remove(buildingTypeId);
				}
			}
		}
		RefreshAllIconNotifications();
	}

	void RefreshAllIconNotifications() {
		RefreshCategoryToggleNotifications();
		buildingGridUI.RefreshAllIconNotifications();
	}

	/// <summary>
	/// Clears every badge, then relights the category of each building that still has pending ages.
	/// A building whose category has no drawn entry is skipped silently.
	/// </summary>
	void RefreshCategoryToggleNotifications() {
		foreach (var entryUI in buildCategoryEntryUIs) {
			entryUI.SetNewVisible(false);
		}

		foreach (var kv in newlyUnlockedValidBuildingAges) {
			BuildingID buildingTypeId = kv.Key;
			BuildCategory buildingCategory = (BuildCategory)buildingTypeId.ToInfo().category;

			if (buildCategoryEntryDict.TryGetValue(buildingCategory, out ConstructionPanelBuildCategoryEntryUI entryUI)) {
				entryUI.SetNewVisible(true);
			}
		}
	}

	/// <summary>
	/// The HashSet makes a repeated unlock harmless. Only category badges are refreshed here; grid
	/// icons are left until OnValidBuildingSeen.
	/// </summary>
	public void OnBuildingUnlocked(BuildingAge buildingAge) {
		if (!newlyUnlockedValidBuildingAges.ContainsKey(buildingAge.buildingTypeId)) {
			newlyUnlockedValidBuildingAges[buildingAge.buildingTypeId] = new HashSet<Age> { buildingAge.age };
		} else {
			newlyUnlockedValidBuildingAges[buildingAge.buildingTypeId].Add(buildingAge.age);
		}

		RefreshCategoryToggleNotifications();
	}

	/// <summary>
	/// The misc and track panels always close first. In Build, the info panel opens only when the
	/// grid has a current entity, and the preset age is passed only for buildings; other entity
	/// types get Age._NONE. Sculpt and Remove open the misc panel for the active input sub-mode,
	/// and unlisted sub-modes open nothing.
	/// </summary>
	public void OnIconSelected(ConstructionEntityIconUI iconUI = null, Age presetAge = Age._NONE) {
		miscInfoPanelUI.Close();
		trackConstructionPanel2UI.Close();

		if (currentMode == Mode.Build) {
			if (buildingGridUI.currentEntityInfo != null) {
				if (buildingGridUI.currentEntityInfo.type == EntityInfo.Type.BUILDING) {

					constructionInfoPanelUI.Open(iconUI, buildingGridUI.currentEntityInfo, presetAge);

				} else {
					constructionInfoPanelUI.Open(iconUI, buildingGridUI.currentEntityInfo, Age._NONE);
				}
			}

		} else if (currentMode == Mode.Sculpt) {
			switch (InputManager.instance.currentInputState.inputMode) {
				case InputManager.InputMode.SCULPT_RESET:
					miscInfoPanelUI.Open(MiscInfoPanelUI.Mode.Sculpt_Reset);
					break;
				case InputManager.InputMode.SCULPT_SIDE_MATCH:
					miscInfoPanelUI.Open(MiscInfoPanelUI.Mode.Sculpt_Side_Match);
					break;
				case InputManager.InputMode.SCULPT_WHOLE:
					miscInfoPanelUI.Open(MiscInfoPanelUI.Mode.Sculpt_Whole);
					break;
				case InputManager.InputMode.SCULPT_CORNER:
					miscInfoPanelUI.Open(MiscInfoPanelUI.Mode.Sculpt_Corner);
					break;
				case InputManager.InputMode.GOD_PAINT_DETAIL:
				case InputManager.InputMode.SELECT_ENTITY:
					//do nothing
					break;
			}
		} else if (currentMode == Mode.Remove) {
			if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.REMOVE) {
				miscInfoPanelUI.Open(MiscInfoPanelUI.Mode.Remove);
			} else if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.DECONSTRUCT) {
				miscInfoPanelUI.Open(MiscInfoPanelUI.Mode.Deconstruct);
			}
		}
	}

	/// <summary>
	/// Closes the other two panels so that the track panel is the only one shown.
	/// </summary>
	public void OnTrackIconSelected() {
		constructionInfoPanelUI.Close();
		miscInfoPanelUI.Close();
		trackConstructionPanel2UI.Open();
	}

	/// <summary>
	/// Obeys GameUI's hotkey flag, not this panel's own areHotkeysDisabled. A category hotkey
	/// returns before switching mode when its entry is missing or hidden. Both food hotkeys check
	/// the FoodWater entry, and neither checks FoodWater2.
	/// </summary>
	public void ReceiveHotkey(HotKeyID hotkeyId) {
		if (GameUI.instance.areHotkeysDisabled) { return; } //follow game ui

		switch (hotkeyId) {
			case HotKeyID.ConstructionBuild:
				// Uses ChangeMode directly, so the build toggle itself is not switched on by this
				// hotkey.
				if (currentMode != Mode.Build) { ChangeMode(Mode.Build); }
				break;
			case HotKeyID.ConstructionBuildRoads:
				// ForceToMode only turns the toggle on, and the mode change comes from that
				// toggle's callback. If Build is already active, it just moves to the land-route
				// tab and selects the player's current road type.
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToLandRoutes();
				buildingGridUI.ForceSelect(Player.me.GetCurrentRoadTypeId());
				break;
			case HotKeyID.ConstructionBuildPaths:
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToLandRoutes();
				buildingGridUI.ForceSelect(Player.me.GetCurrentPathTypeId());
				break;
			case HotKeyID.ConstructionBuildCatResidential:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Residential, out var residentialEntryUI) || !residentialEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Residential);
				break;
			case HotKeyID.ConstructionBuildCatFood1:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.FoodWater, out var foodWater1EntryUI) || !foodWater1EntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Food_Production1);
				break;
			case HotKeyID.ConstructionBuildCatFood2:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.FoodWater, out var foodWater2EntryUI) || !foodWater2EntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Food_Production2);
				break;
			case HotKeyID.ConstructionBuildCatProduction:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Production, out var ProductionEntryUI) || !ProductionEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Item_Production);
				break;
			case HotKeyID.ConstructionBuildCatResourceCollection:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Collection, out var collectionEntryUI) || !collectionEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Resource_Collection);
				break;
			case HotKeyID.ConstructionBuildCatMilitary:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Military, out var militaryEntryUI) || !militaryEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Military);
				break;
			case HotKeyID.ConstructionBuildCatTransport:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Transport, out var transportEntryUI) || !transportEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Transport);
				break;
			case HotKeyID.ConstructionBuildCatStorage:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Storage, out var storageEntryUI) || !storageEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Storage);
				break;
			case HotKeyID.ConstructionBuildCatResearch:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Research, out var researchEntryUI) || !researchEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Research);
				break;
			case HotKeyID.ConstructionBuildCatSpecial:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Misc, out var specialEntryUI) || !specialEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToCategory(Building.Category.Special);
				break;
			case HotKeyID.SelectionTrack:
				if (!buildCategoryEntryDict.TryGetValue(BuildCategory.Tracks, out var trackEntryUI) || !trackEntryUI.gameObject.activeSelf) { return; }
				ForceToMode(Mode.Build);
				buildingGridUI.ForceToTracks();
				break;

			case HotKeyID.ConstructionChangeLevel:
				constructionInfoPanelUI.AdvanceToNextAvailableSection();
				break;

			// The first press enters Sculpt through its toggle; each later press while already
			// sculpting cycles the sculpt sub-mode.
			case HotKeyID.ConstructionSculpt:
				if (currentMode != Mode.Sculpt) {
					sculptModeTgl.isOn = true;
				} else {
					sculptModeGridUI.CycleMode();
				}
				break;
			// The toggle is set even when Remove is already on, and then the remove sub-mode is
			// chosen explicitly, so this key also switches from dismantle back to plain remove.
			case HotKeyID.ConstructionRemove:
				removeModeTgl.isOn = true;
				removeModeGridUI.ForceSelect(InputRemoveState.RemoveMode.DEFAULT);
				break;
			case HotKeyID.ConstructionDismantle:
				removeModeTgl.isOn = true;
				removeModeGridUI.ForceSelect(InputRemoveState.RemoveMode.DECONSTRUCT);
				break;
			// These keys are handled elsewhere and are deliberately ignored here.
			case HotKeyID.ConstructionFlip:
			case HotKeyID.ConstructionHeightAdjust:
			case HotKeyID.ConstructionRotate:
			case HotKeyID.RemoveSkipWarning:
			case HotKeyID.SelectionUpgrade:
			case HotKeyID.SelectionTogglePrioritisation:
			case HotKeyID.SelectionCopySettings:
			case HotKeyID.SelectionPasteSettings:
			case HotKeyID.ToggleMap:
			case HotKeyID.ToggleTechPanel:
			case HotKeyID.ToggleScreenshotMode:
			case HotKeyID.TogglePostcardCapture:
				//do nothing
				break;
		}
	}

	/// <summary>
	/// A route that is neither a path nor a road only opens the land-route tab, with nothing
	/// selected.
	/// </summary>
	public void JumpToLandRoute(LandRouteID landRouteTypeId) {
		ForceToMode(Mode.Build);
		buildingGridUI.ForceToLandRoutes();

		// Selects the player's current path or road type rather than the exact route that was passed in.
		if (landRouteTypeId.IsPath()) {
			buildingGridUI.ForceSelect(Player.me.GetCurrentPathTypeId());
		} else if (landRouteTypeId.IsRoad()) {
			buildingGridUI.ForceSelect(Player.me.GetCurrentRoadTypeId());
		}
	}

	/// <summary>
	/// The category comes from the building's own info, so the grid shows the right tab before the
	/// exact building and age are selected.
	/// </summary>
	public void JumpToBuild(BuildingID buildingTypeId, Age age) {
		ForceToMode(Mode.Build);
		buildingGridUI.ForceToCategory(buildingTypeId.ToInfo().category);
		buildingGridUI.ForceSelect(buildingTypeId, age);
	}

	public void JumpToRoadBridge(RoadBridgeID roadBridgeTypeId) {
		ForceToMode(Mode.Build);
		buildingGridUI.ForceToCategory(Building.Category.Road_Bridge_Construction);
		buildingGridUI.ForceSelect(roadBridgeTypeId);
	}

	/// <summary>
	/// Works only by switching the toggle on and letting its callback change the mode. The toggle
	/// group presumably turns the previous toggle off.
	/// </summary>
	public void ForceToMode(Mode newMode) {
		if (currentMode == newMode) { return; }

		modeToggleDict[newMode].isOn = true;
	}

	/// <summary>
	/// Acts only when no mode toggle is on. If input is not yet SELECT, it requests SELECT and
	/// leaves the reset to None to the input handler. Otherwise it changes to None directly, and
	/// ChangeMode(None) requests SELECT as well.
	/// </summary>
	void CheckModeToggles() {
		if (!modeToggleGrp.AnyTogglesOn()) {
			if (InputManager.instance.currentInputState.inputMode != InputManager.InputMode.SELECT) {
				InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
			} else {
				ChangeMode(Mode.None);
			}
		}
	}

	/// <summary>
	/// Each assignment can fire that toggle's callback when its value actually changes.
	/// </summary>
	void TurnAllModeTogglesOff() {
		buildModeTgl.isOn = false;
		sculptModeTgl.isOn = false;
		removeModeTgl.isOn = false;
	}

	/// <summary>
	/// Requires an Animator on the toggle. Unprompt sets a separate "Normal" flag rather than
	/// clearing "Prompt", so the animator controller decides how the two interact.
	/// </summary>
	public void Prompt(Mode mode) {
		modeToggleDict[mode].GetComponent<Animator>().SetBool("Prompt", true);
	}

	public void Unprompt(Mode mode) {
		modeToggleDict[mode].GetComponent<Animator>().SetBool("Normal", true);
	}

	/// <summary>
	/// These helpers do nothing when the category has no drawn entry.
	/// </summary>
	public void PromptPathCategoryIcon() {
		if (buildCategoryEntryDict.TryGetValue(BuildCategory.Path, out var entryUI)) {
			entryUI.Prompt();
		}
	}

	public void PromptResidentialCategoryIcon() {
		if (buildCategoryEntryDict.TryGetValue(BuildCategory.Residential, out var entryUI)) {
			entryUI.Prompt();
		}
	}

	public void PromptFoodCategoryIcon() {
		if (buildCategoryEntryDict.TryGetValue(BuildCategory.FoodWater, out var entryUI)) {
			entryUI.Prompt();
		}
	}

	public void PromptCollectionCategoryIcon() {
		if (buildCategoryEntryDict.TryGetValue(BuildCategory.Collection, out var entryUI)) {
			entryUI.Prompt();
		}
	}

	// TOGGLE CALLBACKS

	public void ClickChangeModeBuild(bool isOn) {
		//construction
		if (isOn) {
			// Build mode is entered directly, and any prompt on the build toggle is cleared.
			ChangeMode(Mode.Build);
			Unprompt(Mode.Build);

			// In that tutorial scenario the build toggle locks while on, so the player cannot
			// leave Build by clicking it. It unlocks whenever it turns off.
			if(Game.instance.tutorialManager2 != null && Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_A) {
				buildModeTgl.interactable = false;
			}
		} else {
			buildModeTgl.interactable = true;
			CheckModeToggles();
		}
	}

	public void ClickChangeModeSculpt(bool isOn) {
		if (isOn) {
			// Sculpt is entered by switching input to SCULPT_RESET; the input-mode handler then
			// maps it to Sculpt. This differs from Build and Remove, which call ChangeMode
			// directly.
			InputManager.instance.SwitchInputMode(InputManager.InputMode.SCULPT_RESET);
		} else {
			CheckModeToggles();
		}
	}

	public void ClickChangeModeRemove(bool isOn) {
		if (isOn) {
			ChangeMode(Mode.Remove);
		} else {
			CheckModeToggles();
		}
	}

}

/// <summary>
/// Compares categories by value and hashes them by their number. The dictionary of category entries
/// is keyed with this comparer.
/// </summary>
public class BuildCategoryComparer : IEqualityComparer<ConstructionPanelUI.BuildCategory> {
	/// <summary>
	/// A single shared instance, passed to the category dictionary's constructor.
	/// </summary>
	public static BuildCategoryComparer instance = new BuildCategoryComparer();
	public bool Equals(ConstructionPanelUI.BuildCategory x, ConstructionPanelUI.BuildCategory y) {
		return x == y;
	}

	public int GetHashCode(ConstructionPanelUI.BuildCategory x) {
		return (int)x;
	}
}
