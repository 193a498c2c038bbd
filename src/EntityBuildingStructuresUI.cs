/*
 * Shows how many structures of one type a building has prepared against its allowance, and lets
 * the player place more by hand or automatically. Only the first entry of the building's structure
 * allowances is ever read. Init caches the building and structure type, works out the bar width
 * and description, refreshes, switches input into structure mode and opens the section. After
 * that, Refresh reruns whenever the building's structures change or input enters structure mode.
 * Leaving structure mode while this section is shown moves the panel to the production section.
 * ClickAutoAddStructures collects free tiles for the field type and sends them as one create
 * command.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingStructuresUI : EntitySubInfoUI
{
	public void Init(Building building)
	{
		this.building = building;
		// The full-bar width is the parent's width minus a 10-unit margin. For example, a parent
		// 210 wide gives a 200-wide bar at 100%.
		this.maxBarWidth = (this.progressImg.rectTransform.parent as RectTransform).sizeDelta.x - 10f;
		BuildingStructureAllowanceDataInfo buildingStructureAllowanceDataInfo = building.structuresData.GetInfo().structureAllowances[0];
		this.structureTypeId = buildingStructureAllowanceDataInfo.structureTypeId;
		this.titleLbl.text = Lexicon.GetPluralName(buildingStructureAllowanceDataInfo.structureTypeId);
		// The auto-add button is visible only for Sheep_Field and Orchard_Field allowances and
		// stays hidden for every other type.
		this.autoBtn.gameObject.SetActive(buildingStructureAllowanceDataInfo.structureTypeId == StructureID.Sheep_Field || buildingStructureAllowanceDataInfo.structureTypeId == StructureID.Orchard_Field);
		Structure.Category category = buildingStructureAllowanceDataInfo.structureTypeId.ToInfo().category;
		if (category == Structure.Category.Fixed_Field || category == Structure.Category.Custom_Field)
		{
			// The structure type's name fills both placeholders of the translated farm-field
			// description.
			this.description = ReusableData.FormatString<string, string>(LocalizationManager.GetTranslation("EntityStructuresFarmFieldDesc", true, 0, true, false, null, null), buildingStructureAllowanceDataInfo.structureTypeId.ToName(), buildingStructureAllowanceDataInfo.structureTypeId.ToName());
		}
		else
		{
			this.description = "";
		}
		// The parsed description is cached here, and Refresh shows it only while structure editing
		// is active.
		this.description = this.description.ParseGameText();
		// Refresh runs before the switch to structure mode, so it first reads the mode that was
		// active before editing began.
		this.Refresh();
		this.OnEditStructures();
		this.Open();
	}

	protected override void AddListeners()
	{
		// This subscribes on the building that Init stored, so it depends on a building being set.
		this.building.structuresData.onStructuresChanged += this.StructuresDataOnonStructuresChanged;
		InputManager.onInputModeUpdated += this.InputManager_onInputModeUpdated;
	}

	protected override void RemoveListeners()
	{
		// The guard lets listener removal run after the building has been cleared; in that case
		// only the input-mode handler is removed.
		if (this.building != null && this.building.structuresData != null)
		{
			this.building.structuresData.onStructuresChanged -= this.StructuresDataOnonStructuresChanged;
		}
		InputManager.onInputModeUpdated -= this.InputManager_onInputModeUpdated;
	}

	private void StructuresDataOnonStructuresChanged()
	{
		this.Refresh();
	}

	private void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode)
	{
		// Entering structure mode refreshes the labels. Any other mode while this section is
		// current navigates to the production section, so leaving edit mode also leaves this view.
		if (mode == InputManager.InputMode.STRUCTURE)
		{
			this.Refresh();
			return;
		}
		if (GameUI.instance.entityInfoPanel2UI.currentSection == EntityInfo2PanelUI.Section.BUILDING_STRUCTURES)
		{
			GameUI.instance.entityInfoPanel2UI.GoToSection(EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
		}
	}

	private void OnEditStructures()
	{
		InputManager.instance.SwitchInputMode(InputManager.InputMode.STRUCTURE);
		// If the first switch did not leave input in structure mode, it is attempted once more.
		// The current state is then used as an InputStructureState and told which structure type
		// to place for this building.
		if (InputManager.instance.currentInputState.inputMode != InputManager.InputMode.STRUCTURE)
		{
			InputManager.instance.SwitchInputMode(InputManager.InputMode.STRUCTURE);
		}
		(InputManager.instance.currentInputState as InputStructureState).ChangeStructure(this.structureTypeId, this.building);
	}

	public override void Refresh()
	{
		BuildingStructureAllowanceDataInfo buildingStructureAllowanceDataInfo = this.building.structuresData.GetInfo().structureAllowances[0];
		// While editing, the button reads "finish" and the description shows; otherwise the button
		// reads "change" and the description is blank.
		bool isEditing = InputManager.instance.currentInputState.inputMode == InputManager.InputMode.STRUCTURE;
		int preparedStructuresCount = this.building.structuresData.GetPreparedStructuresCount();
		if (buildingStructureAllowanceDataInfo.amount > 0)
		{
			// With a positive allowance the label reads as prepared over allowed, for example
			// "3/4". Otherwise it shows only the prepared count.
			this.infoLbl.text = ReusableData.FormatString<int, int>("{0}/{1}", preparedStructuresCount, buildingStructureAllowanceDataInfo.amount);
		}
		else
		{
			this.infoLbl.text = preparedStructuresCount.ToString();
		}
		// With an amount of zero or less the bar stays empty. For example 3 of 4 prepared with a
		// 200-unit bar gives 150.
		this.progressImg.rectTransform.sizeDelta = new Vector2((buildingStructureAllowanceDataInfo.amount > 0) ? (preparedStructuresCount / (float)buildingStructureAllowanceDataInfo.amount * this.maxBarWidth) : 0f, this.progressImg.rectTransform.sizeDelta.y);
		this.editButtonLbl.text = (isEditing ? LocalizationManager.GetTranslation("EntityStructuresEditingFinish", true, 0, true, false, null, null) : LocalizationManager.GetTranslation("EntityStructuresEditingChange", true, 0, true, false, null, null));
		// Auto-add is disabled once the building reports that it is at its structure limit.
		this.autoBtn.interactable = !this.building.structuresData.IsAtStructureLimit();
		this.descriptionLbl.text = (isEditing ? this.description : this.emptyStr);
	}

	public override void Close()
	{
		// Structure mode is left while the building is still assigned, before the base close runs
		// and the building reference is dropped.
		if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.STRUCTURE)
		{
			InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
		}
		base.Close();
		this.building = null;
	}

	public void ClickEditStructures()
	{
		// Clicking the edit button toggles the mode: it returns to selection when editing and
		// starts editing otherwise.
		if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.STRUCTURE)
		{
			InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
			return;
		}
		this.OnEditStructures();
	}

	public void ClickAutoAddStructures()
	{
		List<FloorTileLayer> layers = new List<FloorTileLayer>();
		BuildingStructuresDataInfo info = this.building.structuresData.GetInfo();
		StructureID structureTypeId = info.structureAllowances[0].structureTypeId;
		// Up to this many tiles are searched for. For example, an allowance of 4 with 1 prepared
		// gives 3 searches. With zero or fewer remaining, no search runs and the command is still
		// recorded with an empty list. Types other than the three handled below also send an empty
		// list.
		int remaining = info.structureAllowances[0].amount - this.building.structuresData.GetPreparedStructuresCount();
		FloorTileLayer layer = null;
		// usedCoords collects the coordinates chosen earlier in this click and is handed to each
		// later search.
		HashSet<FloorIntVector2> usedCoords = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
		if (structureTypeId == StructureID.Sheep_Field)
		{
			// The post-decrement compares first and then decrements, so the loop runs exactly
			// `remaining` times when that value is positive, unless a search comes back empty
			// first.
			while (remaining-- > 0)
			{
				layer = null;
				HashSet<FloorIntVector2> reservedCoords = null;
				// Coordinates reserved by the owner's AI are passed on only when the owner has an
				// AI; otherwise null is passed.
				if (this.building.ownerData.owner.ai != null)
				{
					reservedCoords = this.building.ownerData.owner.ai.GetReservedCoords();
				}
				HashSet<TerrainCategory> terrainCategories = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance);
				terrainCategories.Clear();
				// The allowed terrain categories come from the IsTerrainCategory requirement on
				// the sheep field's first base offset. If there is no such requirement, an empty
				// set is passed.
				Requirement requirement = StructureID.Sheep_Field.ToInfo().baseOffsets[0].requirements.Find((Requirement _req) => _req.type == Requirement.Type.IsTerrainCategory);
				if (requirement != null)
				{
					foreach (int categoryId in requirement.matchIdHash)
					{
						terrainCategories.Add((TerrainCategory)categoryId);
					}
				}
				// The search starts from the main base layer of the building's entry structure,
				// with a limit of 20.
				FloorTileLayerPathfinder.CalculateNearestEmptySheepFieldLayer(this.building.ownerData.owner, this.building, this.building.structuresData.entryStructure.occupierData.mainBaseLayer, terrainCategories, 20, ref layer, reservedCoords, usedCoords);
				// A null layer means no further spot was found, so the remaining searches are
				// skipped.
				if (layer == null)
				{
					break;
				}
				usedCoords.Add(layer.coord);
				layers.Add(layer);
			}
		}
		else if (structureTypeId == StructureID.Cow_Field)
		{
			while (remaining-- > 0)
			{
				layer = null;
				HashSet<FloorIntVector2> reservedCoords2 = null;
				if (this.building.ownerData.owner.ai != null)
				{
					reservedCoords2 = this.building.ownerData.owner.ai.GetReservedCoords(this.building.typeId);
				}
				FloorTileLayerPathfinder.CalculateNearestEmptyCowFieldLayer(this.building.ownerData.owner, this.building, this.building.structuresData.entryStructure.occupierData.mainBaseLayer, 20, ref layer, reservedCoords2, usedCoords);
				if (layer == null)
				{
					break;
				}
				usedCoords.Add(layer.coord);
				layers.Add(layer);
			}
		}
		else if (structureTypeId == StructureID.Orchard_Field)
		{
			// The orchard info and the building's main entrance layer are read once, before the
			// loop, and each search uses a limit of 30.
			StructureInfo structureInfo = StructureID.Orchard_Field.ToInfo();
			FloorTileLayer mainEntranceLayer = this.building.occupierData.GetMainEntranceLayer();
			while (remaining-- > 0)
			{
				layer = null;
				HashSet<FloorIntVector2> reservedCoords3 = null;
				if (this.building.ownerData.owner.ai != null)
				{
					reservedCoords3 = this.building.ownerData.owner.ai.GetReservedCoords(this.building.typeId);
				}
				FloorTileLayerPathfinder.TryBuildOrchardFieldClosestTo(this.building.ownerData.owner, this.building, StructureID.Orchard_Field, mainEntranceLayer, 30, ref layer, reservedCoords3, usedCoords);
				if (layer == null)
				{
					break;
				}
				// For orchards, every tile of the footprint (the layer coordinate plus each base
				// offset) is marked as used. The sheep and cow branches mark only the chosen
				// layer's coordinate.
				foreach (BuildingBaseOffset buildingBaseOffset in structureInfo.baseOffsets)
				{
					usedCoords.Add(layer.coord + buildingBaseOffset.coord);
				}
				layers.Add(layer);
			}
		}
		Debug.LogFormat("layers: {0}", new object[]
		{
			layers.PrintCoordList<FloorTileLayer>()
		});
		// All the chosen layers go out in a single command, recorded under the building's owner.
		Game.instance.RecordUserCommand(new CreateStructureUserCommand(this.building, structureTypeId, 0, layers), this.building.ownerData.owner);
	}

	public TextMeshProUGUI titleLbl;

	public TextMeshProUGUI infoLbl;

	public Image progressImg;

	public Button editBtn;

	public TextMeshProUGUI editButtonLbl;

	public Button autoBtn;

	public TextMeshProUGUI descriptionLbl;

	/// <summary>
	/// Set in Init from the progress bar's parent width, this is the bar width at full progress.
	/// </summary>
	private float maxBarWidth;

	private Building building;

	/// <summary>
	/// This is cached from the first allowance in Init and used when entering structure placement.
	/// </summary>
	private StructureID structureTypeId;

	private string description;

	private string emptyStr = "";
}
