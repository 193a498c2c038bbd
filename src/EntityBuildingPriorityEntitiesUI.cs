/*
 * Edits the list of entities a fishing station or church gives priority to, using the
 * SELECT_ENTITY input mode. OnEditPriorities builds the set of entities the player may pick and
 * passes it to the selection state together with the current priorities. Each pick, removal or
 * clear records a user command, then redraws the rows, refreshes the texts and rebuilds the
 * candidate set. A change to the building's current priority index only moves the highlight
 * between rows.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

public class EntityBuildingPriorityEntitiesUI : EntitySubInfoUI
{
	public TextMeshProUGUI descriptionLbl;
	public Transform entityRowHolderTfm;
	public GameObject addGrp;
	public TextMeshProUGUI addDescriptionLbl;
	public GameObject clearGrp;

	private Building building;
	private List<EntityBuildingPriorityEntitiesRowUI> priorityEntityRowUIs = new List<EntityBuildingPriorityEntitiesRowUI>();
    
	public void Init(Building building)
	{
		this.building = building;
		DrawPriorityEntityRows();
		RefreshState();
		OnEditPriorities();
		Open();
	}

	protected override void AddListeners()
	{
		InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
		InputSelectEntityState.onEntitySelected += InputSelectEntityStateOnonEntitySelected;
		building.priorityEntitiesData.onIndexChanged += PriorityEntitiesDataOnonIndexChanged;
	}

	protected override void RemoveListeners()
	{
		InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
		InputSelectEntityState.onEntitySelected -= InputSelectEntityStateOnonEntitySelected;
		if (building != null)
		{
			building.priorityEntitiesData.onIndexChanged -= PriorityEntitiesDataOnonIndexChanged;
		}
	}

	private void InputManager_onInputModeUpdated(InputManager.InputMode newMode, InputManager.InputMode prevMode)
	{
	}

	private void InputSelectEntityStateOnonEntitySelected(Entity entity)
	{
		// Picking an entity that is already a priority does nothing, so no duplicate add command
		// is recorded.
		if (building.priorityEntitiesData.priorityEntitiesHash.Contains(entity))
		{
			return;
		}
		else
		{
			// The add command is recorded for the local player with a single-entity list. The
			// rows, texts and candidate set are then all rebuilt from the building's data.
			Game.instance.RecordUserCommand(new AddBuildingPriorityEntitiesUserCommand(building, new List<Entity> {entity}, false), Player.me);
			RefreshState();
			DrawPriorityEntityRows();
			OnEditPriorities();
		}
	}
	
	private void PriorityEntitiesDataOnonIndexChanged(int obj)
	{
		RefreshPriorityEntityCurrentIndex();
	}

	private void ClearPriorityEntityRows()
	{
		int rows = priorityEntityRowUIs.Count;
		// Each row goes back to the pool, from last to first, before the list is emptied, so Draw
		// never stacks new rows on top of old ones.
		while (rows-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<EntityBuildingPriorityEntitiesRowUI>(priorityEntityRowUIs[rows]);
		}
		priorityEntityRowUIs.Clear();
	}

	private void DrawPriorityEntityRows()
	{
		ClearPriorityEntityRows();
		// Rows are created in the same order as the building's priority list. This lets a row's
		// position match the current-priority index.
		foreach (Entity entities in building.priorityEntitiesData.priorityEntities)
		{
			EntityBuildingPriorityEntitiesRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingPriorityEntitiesRowUI>();
			row.Init(entities);
			row.onClick += RowUIOnonClick;
			row.onRemove += RowUIOnonRemove;
			row.Activate(entityRowHolderTfm);
			priorityEntityRowUIs.Add(row);
		}
		// The highlight is reapplied after every redraw because new rows start unselected.
		RefreshPriorityEntityCurrentIndex();
	}

	private void RowUIOnonClick(EntityBuildingPriorityEntitiesRowUI rowUI)
	{
		// Centres the camera on the ground location under the entity's main base layer.
		CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(rowUI.entity.occupierData.mainBaseLayer), 0.35f);
	}
	
	private void RefreshPriorityEntityCurrentIndex()
	{
		int numUIs = priorityEntityRowUIs.Count;
		for (int i = 0; i < numUIs; i++)
		{
			// Only the row whose position equals the building's current index is marked. With
			// index 2 and three rows, the third row is marked. An index outside the list marks
			// none.
			priorityEntityRowUIs[i].SetCurrentIndex(i == building.priorityEntitiesData.currentPriorityEntityIndex);
		}
	}
	
	private void RowUIOnonRemove(EntityBuildingPriorityEntitiesRowUI rowUI)
	{
		// Unlike add and clear, the remove command is recorded for the building's owner rather
		// than Player.me.
		Game.instance.RecordUserCommand(new RemoveBuildingPriorityEntitiesUserCommand(building, new List<Entity>{rowUI.entity}) ,building.ownerData.owner);
		DrawPriorityEntityRows();
		RefreshState();
		OnEditPriorities();
	}

	private void OnEditPriorities()
	{
		// Ensure input mode is set for selecting entities...
		InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
		InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
		List<Entity> inputList = ReusableData.GetEntityList();
		// Fishing stations may pick from every water content whose fish provider is Deep. Churches
		// may pick every other non-church building of the owner, plus the owner's active
		// runestones. Any other building type passes an empty candidate list.
		if (building.typeId.IsFishingStation())
		{
			List<WaterContent> allWaterContents = Game.instance.GetAllWaterContents();
			int waterContentCount = allWaterContents.Count;
			for (int i = 0; i < waterContentCount; i++)
			{
				WaterContent waterContent = allWaterContents[i];
				if (waterContent.GetInfo<WaterContentInfo>().GetCompInfo<WaterContentFishProviderDataInfo>(EntityDataComponent.TypeID.WaterContent_Fish_Provider).locationType == WaterContentFishProviderDataInfo.LocationType.Deep)
				{
					inputList.Add(waterContent);
				}
			}
		}
		else if (building.typeId.IsChurch())
		{
			List<Building> allBuildings = building.ownerData.owner.buildings;
			int numBuildings = allBuildings.Count;
			for (int i = 0; i < numBuildings; i++)
			{
				Building checkBuilding = allBuildings[i];
				// Excluding this building and every other church means a church can never
				// prioritise a church.
				if (checkBuilding != building && !checkBuilding.typeId.IsChurch())
				{
					inputList.Add(checkBuilding);
				}
			}
			
			List<Runestone> runestones = building.ownerData.owner.victoryPointData.activeRunestones;
			int numRunestones = runestones.Count;
			for (int i = 0; i < numRunestones; i++)
			{
				inputList.Add(runestones[i]);
			}
		}
		
		// The candidates are passed along with the current priority set so the selection state has
		// both.
		InputManager.instance.GetInputState<InputSelectEntityState>(InputManager.InputMode.SELECT_ENTITY).SetEntities(inputList,
																													 building
																														 .priorityEntitiesData
																														 .priorityEntitiesHash);
		// Release any unused list resources
		ReusableData.Release(inputList);
	}

	/// <summary>
	/// The description is emptied first, so a missing description translation leaves a blank label
	/// instead of stale text.
	/// </summary>
	private void RefreshState()
	{
		descriptionLbl.text = "";
		if (building.typeId.IsFishingStation())
		{
			parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation("EntityBuildingPriorityEntitiesFishingStationHeader"));
			string desc;
			if (LocalizationManager.TryGetTranslation("EntityBuildingPriorityEntitiesFishingStationDesc", out desc))
			{
				descriptionLbl.text = desc.ParseGameText();
			}
			addDescriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityEntitiesFishingStationAddMessage");
		}
		else if (building.typeId.IsChurch())
		{
			parentPanel.SetSubHeaderTitle(LocalizationManager.GetTranslation("EntityBuildingPriorityEntitiesChurchHeader"));
			string desc;
			if (LocalizationManager.TryGetTranslation("EntityBuildingPriorityEntitiesChurchDesc", out desc))
			{
				descriptionLbl.text = desc.ParseGameText();
			}
			addDescriptionLbl.text = LocalizationManager.GetTranslation("EntityBuildingPriorityEntitiesChurchAddMessage");
		}
		// Exactly one of the two groups is visible: the add hint while the list is empty, and the
		// clear control once it has at least one entry.
		addGrp.gameObject.SetActive((building.priorityEntitiesData.priorityEntities.Count == 0));
		clearGrp.gameObject.SetActive((building.priorityEntitiesData.priorityEntities.Count > 0));
	}

	public override void Refresh()
	{
	}

	public override void Close()
	{
		// The mode is reset only if it is still SELECT_ENTITY, so a mode entered elsewhere in the
		// meantime is kept.
		if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY)
		{
			InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
		}
		base.Close();
		building = null;
	}

	public void ClickAddPriorityEntity()
	{

	}
	
	public void ClickClearPriorityEntities()
	{
		// After the clear command the rows are redrawn from the building's data, and the candidate
		// set is rebuilt.
		Game.instance.RecordUserCommand(new ClearAllBuildingPriorityEntitiesUserCommand(building), Player.me);
		InputManager.InputMode inputMode = InputManager.instance.currentInputState.inputMode;

		DrawPriorityEntityRows();
		RefreshState();
		OnEditPriorities();
	}
}
