/*
 * Lets the player pick which buildings a source building exports to, using a side panel that also
 * drives entity selection on the map. Open gathers the valid targets from the source building,
 * sorts them by distance, switches input to entity selection and subscribes to input and
 * storage-rule events, and Close undoes all of it. The panel shows one of two views: one row per
 * building type that has valid targets, or, after a type row is clicked, one row per target
 * building of that type. Picking a target from a row or from the map records an add-export-rule
 * command, and any rule change redraws the current view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectExportBuildingSidePanelUI : DraggablePanel
{
    public TMPro.TextMeshProUGUI introLbl;
    public Button backBtn;
    public GameObject buildingListHeaderGrp;
    public TMPro.TextMeshProUGUI buildingListHeaderLbl;
    public Transform rowHolder;
    /// <summary>
    /// Rows shown in building-list mode. Hover events from the map are matched against these by
    /// reference.
    /// </summary>
    private List<EntityInfoSelectExportBuildingSidePanelRowUI> targetBuildingRows = new List<EntityInfoSelectExportBuildingSidePanelRowUI>();
    private List<BuildingsPanelBuildingTypeRowUI> buildingTypeRows = new List<BuildingsPanelBuildingTypeRowUI>();
    /// <summary>
    /// Chooses which of the two views DrawCurrentMode draws. Close resets it to BuildingTypeList,
    /// so each Open starts on the type list.
    /// </summary>
    private Mode mode;
    /// <summary>
    /// Type chosen by the last type-row click, and the filter DrawBuildingList uses.
    /// </summary>
    private BuildingID buildingTypeId = BuildingID.None;
    private Age age;
    /// <summary>
    /// Valid export targets, sorted nearest-first in Open. DrawBuildingList walks them in that
    /// order.
    /// </summary>
    private List<Entity> selectableEntities = new List<Entity>();
    /// <summary>
    /// The part of selectableEntities shown in building-list mode. It is handed to the input state
    /// so that only listed buildings can be picked on the map.
    /// </summary>
    private List<Entity> selectedSelectableEntities = new List<Entity>();
    /// <summary>
    /// Valid targets for each type and age. Open clears each list but keeps the keys, so a key left
    /// from an earlier Open can be present with an empty list. That is why DrawBuildingTypeList
    /// also checks Count.
    /// </summary>
    private Dictionary<BuildingAge, List<Building>> validBuildingAgeBuildingsDict = new Dictionary<BuildingAge, List<Building>>(BuildingAgeComparer.instance);
    private HashSet<BuildingAge> validBuildingAgeHash = new HashSet<BuildingAge>(BuildingAgeComparer.instance);
    private HashSet<BuildingAge> extraValidBuildingAgeHash = new HashSet<BuildingAge>(BuildingAgeComparer.instance);
    /// <summary>
    /// Scratch list reused for each type while building type rows, and cleared after each type.
    /// </summary>
    private List<Building> tempBuildings = new List<Building>();
    /// <summary>
    /// True between Open and Close. Close uses it to skip the input-mode switch when the panel was
    /// not open.
    /// </summary>
    private bool isOpen;

    private Building sourceBuilding;

    private enum Mode
    {
        BuildingTypeList,
        BuildingList,
    }

    /// <summary>
    /// Must run before any drawing, because the draw methods read sourceBuilding and the
    /// collections filled here.
    /// </summary>
    public void Open(Building sourceBuilding)
    {
        this.sourceBuilding = sourceBuilding;
        
        foreach (KeyValuePair<BuildingAge, List<Building>> keyValuePair in validBuildingAgeBuildingsDict)
        {
            keyValuePair.Value.Clear();
        }
        selectableEntities.Clear();
        validBuildingAgeHash.Clear();
        extraValidBuildingAgeHash.Clear();
        // GetValidExportBuildings fills all four collections. The extra type-age pairs are then
        // merged into the valid set, so the type list treats both kinds alike.
        sourceBuilding.GetValidExportBuildings(selectableEntities, validBuildingAgeHash, extraValidBuildingAgeHash, validBuildingAgeBuildingsDict);
        foreach (BuildingAge buildingAge in extraValidBuildingAgeHash)
        {
            validBuildingAgeHash.Add(buildingAge);
        }

        FloorIntVector2 sourceBuildingCoord = sourceBuilding.occupierData.mainBaseLayer.coord;
        // Sorts by distance from the source building's main coordinate; targets at distances 2, 9
        // and 4 end up ordered 2, 4, 9.
        selectableEntities.Sort((Entity b1, Entity b2) =>
        {
            float v1 = FloorIntVector2.VeryCheapDistance(b1.occupierData.mainBaseLayer.coord, sourceBuildingCoord);
            float v2 = FloorIntVector2.VeryCheapDistance(b2.occupierData.mainBaseLayer.coord, sourceBuildingCoord);
            return v1.CompareTo(v2);
        });

        // The input mode is switched before onInputModeUpdated is subscribed below, so this switch
        // cannot reach InputManager_onInputModeUpdated and close the panel straight away.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        DrawCurrentMode();
        gameObject.SetActive(true);

        InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged += InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected += InputSelectEntityState_onEntitySelected;

        if (sourceBuilding.outgoingStorageData != null)
        {
            // Removing before adding keeps a single subscription even if Open runs again without a
            // Close.
            sourceBuilding.outgoingStorageData.onExportBuildingsRulesChanged -= StorageDataOnonExportBuildingsRulesChanged;
            sourceBuilding.outgoingStorageData.onExportBuildingsRulesChanged += StorageDataOnonExportBuildingsRulesChanged;
        }

        if (sourceBuilding.temporaryStorageData != null)
        {
            sourceBuilding.temporaryStorageData.onExportBuildingsRulesChanged -= StorageDataOnonExportBuildingsRulesChanged;
            sourceBuilding.temporaryStorageData.onExportBuildingsRulesChanged += StorageDataOnonExportBuildingsRulesChanged;
        }
        isOpen = true;
    }

    /// <summary>
    /// Redraws the current view whenever either storage raises its export-rule change event.
    /// </summary>
    private void StorageDataOnonExportBuildingsRulesChanged(Building arg1, Building arg2) 
    {
        DrawCurrentMode();
    }
    
    private void InputSelectEntityState_onEntitySelected(Entity entity)
    {
        Debug.Log("---entity:" + entity);
        // A map pick that is not a Building reaches OnSelect as a null target, because of the as
        // cast.
        OnSelect(sourceBuilding, entity as Building);
    }

    private void InputSelectEntityState_onEntityHoverChanged(Entity entity, bool isOn)
    {
        // Matches rows by reference. In type-list mode this list is empty, so hover has no effect
        // there.
        foreach (EntityInfoSelectExportBuildingSidePanelRowUI rowUI in targetBuildingRows)
        {
            if (rowUI.targetBuilding == entity)
            {
                rowUI.ChangeHover(isOn);
            }
        }
    }

    /// <summary>
    /// Any input-mode change, including the user leaving entity selection, closes the panel.
    /// </summary>
    private void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode) =>
        Close();

    /// <summary>
    /// Removes every handler Open added and hides the panel. The storage handlers are removed first
    /// because they need sourceBuilding before it is cleared, and the null-conditionals cover a
    /// Close with no source building.
    /// </summary>
    public override void Close()
    {
        if (sourceBuilding?.outgoingStorageData != null)
            sourceBuilding.outgoingStorageData.onExportBuildingsRulesChanged -= StorageDataOnonExportBuildingsRulesChanged;
        
        if (sourceBuilding?.temporaryStorageData != null)
            sourceBuilding.temporaryStorageData.onExportBuildingsRulesChanged -= StorageDataOnonExportBuildingsRulesChanged;
        
        sourceBuilding = null;
        InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged -= InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected -= InputSelectEntityState_onEntitySelected;
        // Input goes back to plain selection only if this panel was open and entity selection is
        // still active; otherwise a mode set by something else would be replaced.
        if (isOpen && InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY)
        {
            InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
        }
    
        buildingTypeId = BuildingID.None;
        mode = Mode.BuildingTypeList;
        gameObject.SetActive(false);
        isOpen = false;
    }

    private void ClearRows()
    {
        // Returns every pooled row of both kinds to the pool, then drops the local references to
        // them.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<BuildingsPanelBuildingTypeRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectExportBuildingSidePanelRowUI>();
        buildingTypeRows.Clear();
        targetBuildingRows.Clear();
    }

    private void DrawCurrentMode()
    {
        if (mode == Mode.BuildingTypeList)
        {
            DrawBuildingTypeList();
        }
        else if (mode == Mode.BuildingList)
        {
            DrawBuildingList();
        }
    }

    /// <summary>
    /// Builds one row per type, in alphabetical order. A type gets a row when the player owns that
    /// type and at least one of its ages is in the valid set with a non-empty target list. The row
    /// is then given all the player's buildings of those ages, not only the valid targets.
    /// </summary>
    private void DrawBuildingTypeList()
    {
        ClearRows();
        backBtn.gameObject.SetActive(false);
        buildingListHeaderGrp.SetActive(false);

        List<BuildingID> allBuildingTypes = Game.instance.codex.GetAlphabeticalBuildingTypes();
        int buildingTypeCount = 0;
        foreach (BuildingID typeId in allBuildingTypes)
        {
            tempBuildings.Clear();
            foreach (Age age in Game.instance.codex.validAges)
            {
                BuildingAge buildingAge = new BuildingAge(typeId, age);
                if (Player.me.buildingsDict.ContainsKey(typeId) &&
                    validBuildingAgeHash.Contains(buildingAge) &&
                    validBuildingAgeBuildingsDict.ContainsKey(buildingAge) &&
                    validBuildingAgeBuildingsDict[buildingAge].Count > 0)
                {
                    if (Player.me.ageBuildingsDict.TryGetValue(age, out Dictionary<BuildingID, List<Building>> buildingTypeDict) &&
                        buildingTypeDict.TryGetValue(typeId, out List<Building> buildings))
                    {
                        foreach (Building building in buildings)
                        {
                            tempBuildings.Add(building);
                        }
                    }
                }
            }

            if (tempBuildings.Count > 0)
            {
                BuildingsPanelBuildingTypeRowUI newRow = ResourceSingleton<AssetPoolManager>.Instance.Get<BuildingsPanelBuildingTypeRowUI>();
                // Passes the age field from the last type-row click, not the loop's age.
                newRow.Init(typeId, this.age, tempBuildings, false);
                newRow.onClick += Row_onClick;
                newRow.Activate(rowHolder, true);
                buildingTypeRows.Add(newRow);
                buildingTypeCount++;
            }
        }

        tempBuildings.Clear();

        // With no type rows, the intro text uses the empty variant and names the source building
        // instead.
        if (buildingTypeCount > 0)
        {
            introLbl.text = LocalizationManager.GetTranslation("EntityInfoSelectExportBuildingIntro");
        }
        else
        {
            introLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityInfoSelectExportBuildingIntro_Empty"), sourceBuilding.GetName());
        }
        
        // Limits map selection to all valid targets and passes the current exports along with
        // them.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        (InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(selectableEntities, sourceBuilding.GetExportBuildings());
    }

    /// <summary>
    /// Switches to the building list for the clicked type. The age is stored, but DrawBuildingList
    /// does not filter by it.
    /// </summary>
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

    /// <summary>
    /// Lists the valid targets of the chosen type, nearest first, and limits map selection to them.
    /// </summary>
    private void DrawBuildingList()
    {
        ClearRows();
        backBtn.gameObject.SetActive(true);
        buildingListHeaderGrp.SetActive(true);
        int visibleBuildings = 0;

        HashSet<Building> exportBuildings = sourceBuilding.GetExportBuildings();
        HashSet<Building> preparedAdditionBuildings = sourceBuilding.GetPreparedAdditionExportBuildings();
        HashSet<Building> preparedRemovalBuildings = sourceBuilding.GetPreparedRemovalExportBuildings();
        
        int totalBuildingsOfSameType = selectableEntities.Count;
        int iteratedBuildingsOfSameType = 0;
        selectedSelectableEntities.Clear();
        foreach (Entity entity2 in selectableEntities)
        {
            Building building = entity2 as Building;
            if (building != null && building.typeId == buildingTypeId)
            {
                if (iteratedBuildingsOfSameType++ >= totalBuildingsOfSameType)
                    break;
                
                EntityInfoSelectExportBuildingSidePanelRowUI newRow = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectExportBuildingSidePanelRowUI>();
                // A target is selectable unless it is already an export. A pending addition also
                // makes it unselectable, and a pending removal makes an existing export selectable
                // again: an export with a pending removal ends true, and a non-export with a
                // pending addition ends false.
                bool isSelectable = exportBuildings == null || !exportBuildings.Contains(building);

                if (preparedAdditionBuildings != null)
                {
                    if (isSelectable && preparedAdditionBuildings.Contains(building))
                    {
                        isSelectable = false;
                    }
                }

                if (preparedRemovalBuildings != null && !isSelectable && preparedRemovalBuildings.Contains(building))
                {
                    isSelectable = true;
                }
                
                string isEnabledMessage = "";
                newRow.Init(this, sourceBuilding, entity2 as Building, isSelectable, isEnabledMessage);
                newRow.Activate(rowHolder, true);
                targetBuildingRows.Add(newRow);
                selectedSelectableEntities.Add(entity2 as Building);
                visibleBuildings++;
            }
        }

        // The header shows the plural type name and the row count, so three matching targets give
        // the plural name followed by (3).
        buildingListHeaderLbl.text = ReusableData.FormatString("{0} ({1})", Lexicon.GetPluralName(buildingTypeId), visibleBuildings);
        (InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(selectedSelectableEntities, exportBuildings);
    }

    /// <summary>
    /// Recomputes one row's selectable state with the same rules as DrawBuildingList, but reads
    /// them from the row's own source building.
    /// </summary>
    private void UpdateRowUI(EntityInfoSelectExportBuildingSidePanelRowUI rowUI)
    {
        Building targetBuilding = rowUI.targetBuilding;
        HashSet<Building> exportBuildings = rowUI.sourceBuilding.GetExportBuildings();
        bool isSelectable = exportBuildings == null || !exportBuildings.Contains(targetBuilding);
        HashSet<Building> preparedAdditionBuildings = rowUI.sourceBuilding.GetPreparedAdditionExportBuildings();
        HashSet<Building> preparedRemovalBuildings = rowUI.sourceBuilding.GetPreparedRemovalExportBuildings();
        if (preparedAdditionBuildings != null)
        {
            if (isSelectable && preparedAdditionBuildings.Contains(targetBuilding))
            {
                isSelectable = false;
            }
        }

        if (preparedRemovalBuildings != null && !isSelectable && preparedRemovalBuildings.Contains(targetBuilding))
        {
            isSelectable = true;
        }
        
        rowUI.UpdateState(isSelectable);
    }

    public void OnRowClicked(EntityInfoSelectExportBuildingSidePanelRowUI rowUI)
    {
        OnSelect(rowUI.sourceBuilding, rowUI.targetBuilding);
    }

    /// <summary>
    /// Records the add-rule command under the source building's owner. Holding either Shift key
    /// keeps the panel open so more targets can be picked.
    /// </summary>
    private void OnSelect(Building sourceBuilding, Building targetBuilding)
    {
        Game.instance.RecordUserCommand(new AddBuildingExportRuleUserCommand(sourceBuilding, targetBuilding), sourceBuilding.ownerData.owner);
        if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
        {
            Close();
        }
    }

    /// <summary>
    /// Uses the panel's source building rather than the row's. For rows built by DrawBuildingList
    /// the two are the same.
    /// </summary>
    public void OnRemoveRowClicked(EntityInfoSelectExportBuildingSidePanelRowUI rowUI)
    {
        Game.instance.RecordUserCommand(new RemoveBuildingExportRuleUserCommand(sourceBuilding, rowUI.targetBuilding), sourceBuilding.ownerData.owner);
    }

    public void ClickClose() =>
        Close();

    /// <summary>
    /// The back button returns to the type list.
    /// </summary>
    public void ClickBack() =>
        ReturnToBuildingList();
}
