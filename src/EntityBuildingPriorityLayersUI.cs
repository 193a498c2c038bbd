/*
 * Lets the player mark floor layers a building should work on first, such as for surface mines,
 * road improvers, tree planters and lumberjack huts, using the BUILDING_LAYER_PRIORITY input mode.
 * Opening the panel enters that mode and binds the building to the input state. The texts show the
 * header and description for the building type, and the button and count text follow the current
 * mode. Leaving the mode while this section is showing sends the info panel back to the production
 * section.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using System.Collections.Generic;

public class EntityBuildingPriorityLayersUI : EntitySubInfoUI
{
	public TextMeshProUGUI descriptionLbl;
	public Button editPrioritiesBtn;
	public TextMeshProUGUI editButtonLbl;
	public TextMeshProUGUI editingDescriptionLbl;
	public Button clearPrioritiesBtn;

	private Building building;
    
	public void Init(Building building)
	{
		this.building = building;
		Refresh();
		OnEditPriorities();
		// Opening this panel for a lumberjack hut is reported to the local player object.
		if (building.typeId == BuildingID.Lumberjack_Hut)
		{
			Player.me.RegisterCheckedPriorityLumberjack();
		}
		Open();
	}

	protected override void AddListeners()
	{
		InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
	}

	protected override void RemoveListeners()
	{
		InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
	}

	private void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode)
	{
		// Any switch into layer-priority mode refreshes the texts. Any other mode, while this
		// section is current, moves the panel to production. So finishing the edit also leaves the
		// section.
		if (mode == InputManager.InputMode.BUILDING_LAYER_PRIORITY)
		{
			Refresh();
		}
		else if (GameUI.instance.entityInfoPanel2UI.currentSection == EntityInfo2PanelUI.Section.BUILDING_PRIORITY_LAYERS)
		{
			GameUI.instance.entityInfoPanel2UI.GoToSection(EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
		}
	}

	private void OnEditPriorities()
	{
		// Ensure input mode is set for selecting priority layers...
		InputManager.instance.SwitchInputMode(InputManager.InputMode.BUILDING_LAYER_PRIORITY);
		InputManager.instance.SwitchInputMode(InputManager.InputMode.BUILDING_LAYER_PRIORITY);
		// The input state is given the building so tile picks are applied to it.
		InputManager.instance.GetInputState<InputBuildingLayerPriorityState>(InputManager.InputMode.BUILDING_LAYER_PRIORITY).SetBuilding(building);
	}

	public override void Refresh()
	{
		List<FloorTileLayer> preparedLayers = building.priorityLayersData.GetPreparedLayers();
		if (building.typeId.IsSurfaceMine())
		{
			parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation("EntityBuildingPriorityLayersSurfaceMineHeader"));
			descriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityLayersSurfaceMineDesc").ParseGameText();
		}
		else if (building.typeId.IsRoadImprover())
		{
			parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation("EntityBuildingPriorityLayersRoadImproverHeader"));
			descriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityLayersRoadImproverDesc").ParseGameText();
		}
		else if(building.typeId.IsTreePlanter())
		{
			// A large snowbot builder counts as a tree planter but gets its own texts, so it is
			// checked inside that branch.
			if (building.typeId == BuildingID.LargeSnowbotBuilder)
			{
				parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation("EntityBuildingPriorityLayersSnowbotBuilderHeader"));
				descriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityLayersSnowbotBuilderDesc").ParseGameText();
			}
			else
			{
				parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation("EntityBuildingPriorityLayersForestryHeader"));
				descriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityLayersForestryDesc").ParseGameText();
			}
		}
		else if (building.typeId.IsTreeChopper())
		{
			parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation("EntityBuildingPriorityLayersLumberjackHutHeader"));
			descriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityLayersLumberjackHutDesc").ParseGameText();
		}
		else
		{
			// Building types without a named branch use keys built from their numeric id. Id 12,
			// for example, gives "EntityBuildingPriorityLayers_12_Header".
			parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation(ReusableData.FormatString("EntityBuildingPriorityLayers_{0}_Header", (int)building.typeId)));
			descriptionLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("EntityBuildingPriorityLayers_{0}_Desc", (int)building.typeId)).ParseGameText();
		}

		if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILDING_LAYER_PRIORITY)
		{
			editButtonLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityLayersFinishAction");
			editingDescriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityLayersDesc").ParseGameText();
		}
		else
		{
			editingDescriptionLbl.text = "";
			// Outside edit mode the button text takes the prepared layer count as its placeholder
			// value.
			editButtonLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityBuildingPriorityLayersChangeAction"), preparedLayers.Count);
		}
		editingDescriptionLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityBuildingPriorityLayersCount"), preparedLayers.Count);
		// The clear button is shown only when at least one layer is prepared.
		clearPrioritiesBtn.gameObject.SetActive((preparedLayers.Count > 0));
	}

	public override void Close()
	{
		// Like the entity panel, this returns to SELECT only if its own mode is still active.
		if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILDING_LAYER_PRIORITY)
		{
			InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
		}
		base.Close();
		building = null;
	}

	public void ClickEditPriorityTiles()
	{
		// The button toggles the mode. Switching to SELECT also fires the mode listener, which
		// moves the panel to the production section.
		if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILDING_LAYER_PRIORITY)
		{
			InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
		}
		else
		{
			OnEditPriorities();
		}
	}

	public void ClickClearPriorityTiles()
	{
		Game.instance.RecordUserCommand(new ClearAllBuildingPriorityLayersUserCommand(building), Player.me);
		if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.BUILDING_LAYER_PRIORITY)
		{
			((InputBuildingLayerPriorityState) InputManager.instance.currentInputState).ClearHighlightOverlays();
		}
		Refresh();
	}
}
