/*
 * Lets the player pick target buildings for a source building's export rules, in a side panel tied
 * to an entity-pick input mode. Open asks the source building for valid targets, sorts them
 * nearest first and shows a list of building types that have any; clicking a type switches to a
 * list of that type's buildings, and Back returns. Picking a target, from a row or in the world,
 * records an add-export command. The panel subscribes to input events while open and closes itself
 * when the input mode changes. Close unsubscribes and restores plain selection.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using TMPro;
using UnityEngine.UI;

public class EntityInfoSelectChurchTargetSidePanelUI : DraggablePanel
{
	/// <summary>
	/// Which list is drawn; Close resets it to BuildingTypeList, so each Open starts at the type
	/// list.
	/// </summary>
	private enum Mode
	{
		BuildingTypeList,
		BuildingList
	}

	public TextMeshProUGUI introLbl;

	public Button backBtn;

	public GameObject buildingListHeaderGrp;

	public TextMeshProUGUI buildingListHeaderLbl;

	public Transform rowHolder;

	private List<EntityInfoSelectChurchTargetSidePanelRowUI> targetBuildingRows = new List<EntityInfoSelectChurchTargetSidePanelRowUI>();

	private List<BuildingsPanelBuildingTypeRowUI> buildingTypeRows = new List<BuildingsPanelBuildingTypeRowUI>();

	/// <summary>
	/// Type chosen in the type list; DrawBuildingList keeps only selectable entities with this
	/// typeId.
	/// </summary>
	private BuildingID buildingTypeId = BuildingID.None;

	private List<Entity> selectableEntities = new List<Entity>();

	/// <summary>
	/// Subset of selectableEntities shown in the building list, handed to the input state so only
	/// those can be picked in the world.
	/// </summary>
	private List<Entity> selectedSelectableEntities = new List<Entity>();

	/// <summary>
	/// Filled by GetValidExportBuildings on each Open; the lists are cleared in place there rather
	/// than the dictionary being rebuilt.
	/// </summary>
	private Dictionary<BuildingAge, List<Building>> validBuildingAgeBuildingsDict = new Dictionary<BuildingAge, List<Building>>(BuildingAgeComparer.instance);

	private HashSet<BuildingAge> validBuildingAgeHash = new HashSet<BuildingAge>(BuildingAgeComparer.instance);

	private HashSet<BuildingAge> extraValidBuildingAgeHash = new HashSet<BuildingAge>(BuildingAgeComparer.instance);

	private List<Building> tempBuildings = new List<Building>();

	private Mode mode;

	private Age age;

	private Building sourceBuilding;

	private bool isOpen;

	/// <summary>
	/// Clears the shared buffers before GetValidExportBuildings refills them, so nothing from an
	/// earlier source building survives.
	/// </summary>
	public void Open(Building sourceBuilding)
	{
		this.sourceBuilding = sourceBuilding;
		foreach (KeyValuePair<BuildingAge, List<Building>> ageBuildings in validBuildingAgeBuildingsDict)
		{
			ageBuildings.Value.Clear();
		}
		selectableEntities.Clear();
		validBuildingAgeHash.Clear();
		extraValidBuildingAgeHash.Clear();
		sourceBuilding.GetValidExportBuildings(selectableEntities, validBuildingAgeHash, extraValidBuildingAgeHash, validBuildingAgeBuildingsDict);
		// Extra valid building ages are merged in, so DrawBuildingTypeList treats them the same as
		// the main valid ages.
		foreach (BuildingAge extraValidBuildingAge in extraValidBuildingAgeHash) {
			validBuildingAgeHash.Add(extraValidBuildingAge);
		}
		FloorIntVector2 sourceBuildingCoord = sourceBuilding.occupierData.mainBaseLayer.coord;
		// Nearest first: a target two cells away is listed before one at ten, using the cheap
		// distance to the source's main coord.
		selectableEntities.Sort(delegate(Entity b1, Entity b2)
		{
			float distance1 = FloorIntVector2.VeryCheapDistance(b1.occupierData.mainBaseLayer.coord, sourceBuildingCoord);
			float distance2 = FloorIntVector2.VeryCheapDistance(b2.occupierData.mainBaseLayer.coord, sourceBuildingCoord);
			return distance1.CompareTo(distance2);
		});
		InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
		DrawCurrentMode();
		base.gameObject.SetActive(true);
		// Subscribing after the mode switch and first draw means that switch cannot trigger this
		// panel's own Close.
		InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
		InputSelectEntityState.onEntityHoverChanged += InputSelectEntityState_onEntityHoverChanged;
		InputSelectEntityState.onEntitySelected += InputSelectEntityState_onEntitySelected;
		isOpen = true;
	}

	private void InputSelectEntityState_onEntitySelected(Entity entity)
	{
        // A selected entity that is not a Building reaches OnSelect as null.
        var e = entity?.ToString();
        Debug.Log("---entity:" + e);
        OnSelect(sourceBuilding, entity as Building);
	}

	private void InputSelectEntityState_onEntityHoverChanged(Entity entity, bool isOn)
	{
		foreach (EntityInfoSelectChurchTargetSidePanelRowUI targetBuildingRow in targetBuildingRows)
		{
			if (targetBuildingRow.targetBuilding == entity)
			{
				targetBuildingRow.ChangeHover(isOn);
			}
		}
	}

	/// <summary>
	/// Any input mode change, including leaving entity selection, closes the panel.
	/// </summary>
	private void InputManager_onInputModeUpdated(InputManager.InputMode newMode, InputManager.InputMode prevMode)
	{
		Close();
	}

	/// <summary>
	/// Handlers are removed before the switch to SELECT, so that switch does not call Close again.
	/// </summary>
	public override void Close()
	{
		sourceBuilding = null;
		InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
		InputSelectEntityState.onEntityHoverChanged -= InputSelectEntityState_onEntityHoverChanged;
		InputSelectEntityState.onEntitySelected -= InputSelectEntityState_onEntitySelected;
		// isOpen keeps a Close on an already closed panel from changing the input mode.
		if (isOpen && InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY)
		{
			InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
		}
		buildingTypeId = BuildingID.None;
		mode = Mode.BuildingTypeList;
		base.gameObject.SetActive(false);
		isOpen = false;
	}

	/// <summary>
	/// Returns every pooled row of both kinds, then forgets the references to them.
	/// </summary>
	private void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<BuildingsPanelBuildingTypeRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectChurchTargetSidePanelRowUI>();
		buildingTypeRows.Clear();
		targetBuildingRows.Clear();
	}

	private void DrawCurrentMode()
	{
		switch (mode)
		{
		default:
			DrawBuildingTypeList();
			break;
		case Mode.BuildingList:
			DrawBuildingList();
			break;
		}
	}

	/// <summary>
	/// A type gets a row only if the player owns that type and some valid age has valid targets;
	/// the row then gets all the player's buildings of that type in those ages.
	/// </summary>
	private void DrawBuildingTypeList()
	{
		ClearRows();
		backBtn.gameObject.SetActive(false);
		buildingListHeaderGrp.SetActive(false);
		List<BuildingID> alphabeticalBuildingTypes = Game.instance.codex.GetAlphabeticalBuildingTypes();
		int rowCount = 0;
		foreach (BuildingID buildingType in alphabeticalBuildingTypes)
		{
			tempBuildings.Clear();
			foreach (Age validAge in Game.instance.codex.validAges)
			{
				BuildingAge key = new BuildingAge(buildingType, validAge);
				if (Player.me.buildingsDict.ContainsKey(buildingType) && validBuildingAgeHash.Contains(key) && validBuildingAgeBuildingsDict.ContainsKey(key) && validBuildingAgeBuildingsDict[key].Count > 0 && Player.me.ageBuildingsDict.TryGetValue(validAge, out var buildingsByType) && buildingsByType.TryGetValue(buildingType, out var buildings))
				{
					foreach (Building building in buildings)
					{
						tempBuildings.Add(building);
					}
				}
			}
			if (tempBuildings.Count <= 0)
			{
				continue;
			}
			BuildingsPanelBuildingTypeRowUI buildingsPanelBuildingTypeRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<BuildingsPanelBuildingTypeRowUI>();
			// Passes the age field, which holds the last type row clicked and otherwise its
			// default.
			buildingsPanelBuildingTypeRowUI.Init(buildingType, age, tempBuildings, false);
			buildingsPanelBuildingTypeRowUI.onClick += Row_onClick;
			buildingsPanelBuildingTypeRowUI.Activate(rowHolder, true);
			buildingTypeRows.Add(buildingsPanelBuildingTypeRowUI);
			rowCount++;
		}
		tempBuildings.Clear();
		// When no type qualifies, the intro text names the source building instead.
		if (rowCount > 0)
		{
			introLbl.text = LocalizationManager.GetTranslation("EntityInfoSelectExportBuildingIntro");
		}
		else
		{
			introLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityInfoSelectExportBuildingIntro_Empty"), sourceBuilding.GetName());
		}
		InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
		(InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(selectableEntities, sourceBuilding.GetExportBuildings());
	}

	private void Row_onClick(BuildingID buildingTypeId, Age age)
	{
		mode = Mode.BuildingList;
		this.buildingTypeId = buildingTypeId;
		this.age = age;
		DrawCurrentMode();
	}

	private void ReturnToBuildingList()
	{
		mode = Mode.BuildingTypeList;
		DrawCurrentMode();
	}

	private void DrawBuildingList()
	{
		ClearRows();
		backBtn.gameObject.SetActive(true);
		buildingListHeaderGrp.SetActive(true);
		int rowCount = 0;
		// Rows stay in the distance order set by Open.
		HashSet<Building> exportBuildings = sourceBuilding.GetExportBuildings();
		int count = selectableEntities.Count;
		int matchCount = 0;
		selectedSelectableEntities.Clear();
		foreach (Entity selectableEntity in selectableEntities)
		{
			if ((selectableEntity as Building).typeId != buildingTypeId)
			{
				continue;
			}
			if (matchCount++ >= count)
			{
				break;
			}
			EntityInfoSelectChurchTargetSidePanelRowUI entityInfoSelectChurchTargetSidePanelRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectChurchTargetSidePanelRowUI>();
			// A row is enabled unless the building is already an export target; with no export
			// set, every row is enabled.
			bool isEnabled = exportBuildings == null || !exportBuildings.Contains(selectableEntity as Building);
			string isEnabledMessage = "";
			entityInfoSelectChurchTargetSidePanelRowUI.Init(this, sourceBuilding, selectableEntity as Building, isEnabled, isEnabledMessage);
			entityInfoSelectChurchTargetSidePanelRowUI.Activate(rowHolder, true);
			targetBuildingRows.Add(entityInfoSelectChurchTargetSidePanelRowUI);
			selectedSelectableEntities.Add(selectableEntity as Building);
			rowCount++;
		}
		// The header reads as the plural type name followed by the row count, like "{name} (3)".
		buildingListHeaderLbl.text = ReusableData.FormatString("{0} ({1})", Lexicon.GetPluralName(buildingTypeId), rowCount);
		(InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(selectedSelectableEntities, exportBuildings);
	}

	public void OnRowClicked(EntityInfoSelectChurchTargetSidePanelRowUI rowUI)
	{
		OnSelect(rowUI.sourceBuilding, rowUI.targetBuilding);
		// The row turns disabled straight away, even if Shift keeps the panel open.
		rowUI.UpdateState(isEnabled: false);
	}

	private void OnSelect(Building sourceBuilding, Building targetBuilding)
	{
		Game.instance.RecordUserCommand(new AddBuildingExportRuleUserCommand(sourceBuilding, targetBuilding), sourceBuilding.ownerData.owner);
		// Holding either Shift key keeps the panel open so several targets can be added in a row.
		if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
		{
			Close();
		}
	}

	public void OnRemoveRowClicked(EntityInfoSelectChurchTargetSidePanelRowUI rowUI)
	{
		// Uses the panel's sourceBuilding, not the row's.
		Game.instance.RecordUserCommand(new RemoveBuildingExportRuleUserCommand(sourceBuilding, rowUI.targetBuilding), sourceBuilding.ownerData.owner);
		rowUI.UpdateState(isEnabled: true);
	}

	public void ClickClose()
	{
		Close();
	}

	public void ClickBack()
	{
		ReturnToBuildingList();
	}
}
