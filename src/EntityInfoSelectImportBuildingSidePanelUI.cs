/*
 * Side panel that lets the player pick buildings for a source building to import from, either by
 * clicking rows or by clicking buildings in the world through the SELECT_ENTITY input mode. Open
 * gathers the valid candidates, sorts them by distance, switches the input mode and subscribes to
 * input and storage-rule events, and Close removes each subscription and resets state. The panel
 * has two views, a list of building types and a list of buildings of one chosen type, and
 * DrawCurrentMode rebuilds whichever view is active. Each pick records an
 * AddBuildingImportRuleUserCommand, and the panel then closes unless Shift is held.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class EntityInfoSelectImportBuildingSidePanelUI : DraggablePanel
{
    public TextMeshProUGUI introLbl;

    public Button backBtn;
    public GameObject buildingListHeaderGrp;
    public TextMeshProUGUI buildingListHeaderLbl;

    public Transform rowHolder;

    /// <summary>
    /// Pooled rows of the building-list view; the hover handler also scans them to highlight the
    /// row of the hovered building.
    /// </summary>
    private List<EntityInfoSelectImportBuildingSidePanelRowUI> targetBuildingRows =
        new List<EntityInfoSelectImportBuildingSidePanelRowUI>();

    private List<BuildingsPanelBuildingTypeRowUI> buildingTypeRows = new List<BuildingsPanelBuildingTypeRowUI>();

    private Mode mode;
    private BuildingID buildingTypeId = BuildingID.None;
    private Age age;

    private Building sourceBuilding;
    private EntityStorageData.StorageType storageType;
    /// <summary>
    /// Candidates filled by GetValidImportBuildings in Open and sorted nearest first; the
    /// building-list view filters this list by type, so its rows keep distance order.
    /// </summary>
    private List<Entity> selectableEntities = new List<Entity>();
    /// <summary>
    /// The subset shown in the building-list view, handed to the select-entity input state so that
    /// only those buildings can be picked in the world.
    /// </summary>
    private List<Entity> selectedSelectableEntities = new List<Entity>();

    private List<BuildingAge> validBuildingAges = new List<BuildingAge>();

    /// <summary>
    /// Keyed with BuildingAgeComparer.instance, so key lookups go through that comparer; the lists
    /// are reused across Open calls and only emptied.
    /// </summary>
    private Dictionary<BuildingAge, List<Building>> validBuildingAgeBuildingsDict =
        new Dictionary<BuildingAge, List<Building>>(BuildingAgeComparer.instance);

    private HashSet<BuildingAge> validBuildingAgeHash =
        new HashSet<BuildingAge>(BuildingAgeComparer.instance);

    /// <summary>
    /// Scratch list reused for each building type in DrawBuildingTypeList and emptied after use.
    /// </summary>
    private List<Building> tempBuildings = new List<Building>();

    /// <summary>
    /// True between Open and Close; lets Close restore the SELECT input mode only when this panel
    /// had switched away from it.
    /// </summary>
    private bool isOn;

    private enum Mode
    {
        BuildingTypeList,
        BuildingList
    }

    public void Open(Building sourceBuilding, EntityStorageData.StorageType storageType)
    {
        this.sourceBuilding = sourceBuilding;
        this.storageType = storageType;

        // Empties each list but keeps the keys and list instances for GetValidImportBuildings to
        // refill.
        foreach (var kvp in this.validBuildingAgeBuildingsDict)
        {
            kvp.Value.Clear();
        }

        this.validBuildingAges.Clear();
        this.validBuildingAgeHash.Clear();
        selectableEntities.Clear();
        sourceBuilding.GetValidImportBuildings(selectableEntities, storageType, this.validBuildingAgeHash,
            this.validBuildingAgeBuildingsDict);
        FloorIntVector2 sourceBuildingCoord = sourceBuilding.occupierData.mainBaseLayer.coord;
        // Nearest first by VeryCheapDistance from the source's main base coordinate; for example,
        // candidates at distances 5, 2 and 9 end up ordered 2, 5, 9.
        selectableEntities.Sort((b1, b2) =>
        {
            float d1 = FloorIntVector2.VeryCheapDistance(b1.occupierData.mainBaseLayer.coord, sourceBuildingCoord);
            float d2 = FloorIntVector2.VeryCheapDistance(b2.occupierData.mainBaseLayer.coord, sourceBuildingCoord);
            return d1.CompareTo(d2);
        });

        // Switches to SELECT_ENTITY before subscribing to onInputModeUpdated below; if this switch
        // raises that event, subscribing first would close the panel straight away.
        InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT_ENTITY);
        DrawCurrentMode();
        Refresh();
        gameObject.SetActive(true);

        InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged += InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected += InputSelectEntityState_onEntitySelected;
        
        if (sourceBuilding.incomingStorageData != null)
        {
            // Removing before adding keeps a single subscription if Open runs again without a
            // Close in between.
            sourceBuilding.incomingStorageData.onImportBuildingsRulesChanged -=
                StorageDataOnonImportBuildingsRulesChanged;
            sourceBuilding.incomingStorageData.onImportBuildingsRulesChanged +=
                StorageDataOnonImportBuildingsRulesChanged;
        }

        if (sourceBuilding.temporaryStorageData != null)
        {
            sourceBuilding.temporaryStorageData.onImportBuildingsRulesChanged -=
                StorageDataOnonImportBuildingsRulesChanged;
            sourceBuilding.temporaryStorageData.onImportBuildingsRulesChanged +=
                StorageDataOnonImportBuildingsRulesChanged;
        }

        isOn = true;
    }

    /// <summary>
    /// Import rules changed elsewhere, so the active view is rebuilt to keep checked states in
    /// step; both building arguments are ignored.
    /// </summary>
    private void StorageDataOnonImportBuildingsRulesChanged(Building arg1, Building arg2)
    {
        DrawCurrentMode();
    }

    private void InputSelectEntityState_onEntitySelected(Entity entity)
    {
        // A world click takes the same add path as a row click; entities that are not buildings
        // arrive as null.
        OnSelect(sourceBuilding, entity as Building);
    }

    /// <summary>
    /// Loops over every row without stopping at the first match, so each row for the hovered
    /// building follows the hover state.
    /// </summary>
    private void InputSelectEntityState_onEntityHoverChanged(Entity entity, bool isOn)
    {
        int c = targetBuildingRows.Count;
        while (c-- > 0)
        {
            EntityInfoSelectImportBuildingSidePanelRowUI r = targetBuildingRows[c];
            if (r.targetBuilding == entity)
            {
                r.ChangeHover(isOn);
            }
        }
    }

    /// <summary>
    /// Any input mode change, including leaving SELECT_ENTITY by other means, closes the panel.
    /// </summary>
    private void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode)
    {
        Close();
    }

    public override void Close()
    {
        // Null-conditional because Close can run before Open or twice; after the first run
        // sourceBuilding is null.
        if (sourceBuilding?.incomingStorageData != null)
        {
            sourceBuilding.incomingStorageData.onImportBuildingsRulesChanged -=
                StorageDataOnonImportBuildingsRulesChanged;
        }

        if (sourceBuilding?.temporaryStorageData != null)
        {
            sourceBuilding.temporaryStorageData.onImportBuildingsRulesChanged -=
                StorageDataOnonImportBuildingsRulesChanged;
        }

        sourceBuilding = null;
        // Input handlers are removed before the mode is switched back, so that switch cannot
        // re-enter Close through onInputModeUpdated.
        InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
        InputSelectEntityState.onEntityHoverChanged -= InputSelectEntityState_onEntityHoverChanged;
        InputSelectEntityState.onEntitySelected -= InputSelectEntityState_onEntitySelected;

        if (isOn)
        {
            // Returns to SELECT only while the mode is still SELECT_ENTITY, leaving alone any mode
            // that another system has switched to.
            if (InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT_ENTITY)
            {
                InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
            }
        }

        // Reset so that the next Open starts on the building-type view.
        this.buildingTypeId = BuildingID.None;
        this.mode = Mode.BuildingTypeList;
        this.tempBuildings.Clear();
        gameObject.SetActive(false);
        isOn = false;
    }

    /// <summary>
    /// Returns every pooled row of both row types to the pool, then drops the local references.
    /// </summary>
    private void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<BuildingsPanelBuildingTypeRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectImportBuildingSidePanelRowUI>();

        buildingTypeRows.Clear();
        targetBuildingRows.Clear();
    }

    private void DrawCurrentMode()
    {
        switch (mode)
        {
            case Mode.BuildingTypeList:
                DrawBuildingTypeList();
                break;
            case Mode.BuildingList:
                DrawBuildingList();
                break;
        }
    }

    private void DrawBuildingTypeList()
    {
        ClearRows();
        backBtn.gameObject.SetActive(false);
        buildingListHeaderGrp.SetActive(false);

        // Walks the types alphabetically. For each type it gathers, across all valid ages, the
        // player's buildings of that type and age, but only for type-age pairs that also have at
        // least one valid import candidate. A row is made when anything was gathered.
        var sortedTypes = Game.instance.codex.GetAlphabeticalBuildingTypes();
        int foundEntries = 0;
        int c = sortedTypes.Count;
        for (int i = 0; i < c; i++)
        {
            BuildingID buildingType = sortedTypes[i];
            tempBuildings.Clear();
            int c2 = Game.instance.codex.validAges.Count;
            for (int i2 = 0; i2 < c2; i2++)
            {
                Age validAge = Game.instance.codex.validAges[i2];
                BuildingAge buildingAge = new BuildingAge(buildingType, validAge);
                if (Player.me.buildingsDict.ContainsKey(buildingType) &&
                    validBuildingAgeHash.Contains(new BuildingAge(buildingType, validAge)) &&
                    validBuildingAgeBuildingsDict.ContainsKey(buildingAge) &&
                    validBuildingAgeBuildingsDict[buildingAge].Count > 0 &&
                    Player.me.ageBuildingsDict.TryGetValue(validAge, out Dictionary<BuildingID, List<Building>> buildingsByType) &&
                    buildingsByType.TryGetValue(buildingType, out List<Building> buildings))
                {
                    int c3 = buildings.Count;
                    for (int i3 = 0; i3 < c3; i3++)
                    {
                        Building building = buildings[i3];
                        tempBuildings.Add(building);
                    }
                }
            }

            if (tempBuildings.Count > 0)
            {
                BuildingsPanelBuildingTypeRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<BuildingsPanelBuildingTypeRowUI>();
                row.Init(buildingType, age, tempBuildings, false);
                row.onClick += Row_onClick;
                row.Activate(rowHolder);
                buildingTypeRows.Add(row);
                foundEntries++;
            }
        }

        tempBuildings.Clear();

        // The intro text depends only on whether any type row was made; the empty variant names
        // the source building.
        if (foundEntries > 0)
        {
            introLbl.text = LocalizationManager.GetTranslation("EntityInfoSelectExportBuildingIntro");
        }
        else
        {
            introLbl.text = ReusableData.FormatString(
                LocalizationManager.GetTranslation("EntityInfoSelectImportBuildingIntro_Empty"),
                sourceBuilding.GetName());
        }

        // Maps the storage kind to a demand source: Construction_Incoming becomes Construction,
        // Temporary becomes Storage, and anything else stays None.
        ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.None;
        if (storageType == EntityStorageData.StorageType.Construction_Incoming)
        {
            sourceType = ItemDemandBase.SourceType.Construction;
        }

        if (storageType == EntityStorageData.StorageType.Temporary)
        {
            sourceType = ItemDemandBase.SourceType.Storage;
        }
        
        (InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(this.selectableEntities,
            sourceBuilding.GetImportBuildings(sourceType));
    }

    /// <summary>
    /// Clicking a type row switches to the building-list view for that type and age.
    /// </summary>
    private void Row_onClick(BuildingID buildingTypeId, Age age)
    {
        mode = Mode.BuildingList;
        this.buildingTypeId = buildingTypeId;
        this.age = age;
        DrawBuildingList();
    }

    /// <summary>
    /// Back button target: sets the building-type view and redraws it.
    /// </summary>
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
        ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.None;
        if (storageType == EntityStorageData.StorageType.Construction_Incoming)
        {
            sourceType = ItemDemandBase.SourceType.Construction;
        }

        if (storageType == EntityStorageData.StorageType.Temporary)
        {
            sourceType = ItemDemandBase.SourceType.Storage;
        }

        // Fetches the current import set plus the prepared addition and removal sets; any of them
        // may be null, which the checks below allow for.
        HashSet<Building> sourceImportBuildings =
            sourceBuilding.GetImportBuildings(sourceType);
        HashSet<Building> sourceAdditionImportBuildings =
            sourceBuilding.GetPreparedAdditionImportBuildings(sourceType);
        HashSet<Building> sourceRemovalImportBuildings =
            sourceBuilding.GetPreparedRemovalImportBuildings(sourceType);
        int foundEntries = 0;
        int c = this.selectableEntities.Count;
        int allInstances = 0;

        selectedSelectableEntities.Clear();
        
        int c2 = this.selectableEntities.Count;
        for (int i2 = 0; i2 < c2; i2++)
        {
            Building building = selectableEntities[i2] as Building;
            if (building != null && building.typeId == buildingTypeId)
            {
                if (allInstances++ >= c)
                {
                    break;
                }

                var row =
                    ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectImportBuildingSidePanelRowUI>();
                // isChecked starts true when the building is not yet an import source. A prepared
                // addition turns it false, and a prepared removal of an existing source turns it
                // true again. Example: an imported building with a prepared removal starts false,
                // stays false past the addition check, then becomes true.
                bool isChecked = sourceImportBuildings == null || !sourceImportBuildings.Contains(building);
                if (sourceAdditionImportBuildings != null)
                {
                    if (isChecked && sourceAdditionImportBuildings.Contains(building))
                    {
                        isChecked = false;
                    }
                }

                if (sourceRemovalImportBuildings != null && !isChecked && sourceRemovalImportBuildings.Contains(building))
                {
                    isChecked = true;
                }

                string iconStr = "";
                row.Init(this, sourceBuilding, building, sourceType, isChecked, iconStr);
                row.Activate(rowHolder);
                targetBuildingRows.Add(row);
                selectedSelectableEntities.Add(building);
                foundEntries++;
            }
        }

        // The header shows the plural type name and the row count; for example, three matching
        // candidates give the name followed by "(3)".
        buildingListHeaderLbl.text = ReusableData.FormatString("{0} ({1})", Lexicon.GetPluralName(buildingTypeId),
            foundEntries);
        
        (InputManager.instance.currentInputState as InputSelectEntityState).SetEntities(selectedSelectableEntities,
            sourceImportBuildings);
    }

    private void Refresh()
    {
    }

    /// <summary>
    /// Recomputes one row's checked state with the same rules as DrawBuildingList, using the row's
    /// own source building and source type; rows without a target are skipped.
    /// </summary>
    private void UpdateRowUI(EntityInfoSelectImportBuildingSidePanelRowUI rowUI)
    {
        if (rowUI.targetBuilding == null) return;
        Building target = rowUI.targetBuilding;

        HashSet<Building> sourceImportBuildings = rowUI.sourceBuilding.GetImportBuildings(rowUI.sourceType);
        bool isChecked = sourceImportBuildings == null || !sourceImportBuildings.Contains(target);

        HashSet<Building> sourceAdditionImportBuildings =
            rowUI.sourceBuilding.GetPreparedAdditionImportBuildings(rowUI.sourceType);
        HashSet<Building> sourceRemovalImportBuildings =
            rowUI.sourceBuilding.GetPreparedRemovalImportBuildings(rowUI.sourceType);
        if (sourceAdditionImportBuildings != null)
        {
            if (isChecked && sourceAdditionImportBuildings.Contains(target))
            {
                isChecked = false;
            }
        }

        if (sourceRemovalImportBuildings != null && !isChecked && sourceRemovalImportBuildings.Contains(target))
        {
            isChecked = true;
        }

        rowUI.UpdateState(isChecked);
    }

    /// <summary>
    /// Records the add, then updates the row; when Shift is not held, DoAdd has already closed the
    /// panel by that point.
    /// </summary>
    public void OnRowClicked(EntityInfoSelectImportBuildingSidePanelRowUI rowUI)
    {
        DoAdd(rowUI.sourceBuilding, rowUI.targetBuilding);
        UpdateRowUI(rowUI);
    }

    private void OnSelect(Building sourceBuilding, Building targetBuilding)
    {
        DoAdd(sourceBuilding, targetBuilding);
    }

    /// <summary>
    /// The rule change goes through a recorded user command under the source owner rather than
    /// being applied here; holding either Shift key keeps the panel open for several picks.
    /// </summary>
    private void DoAdd(Building sourceBuilding, Building targetBuilding)
    {
        Game.instance.RecordUserCommand(
            new AddBuildingImportRuleUserCommand(sourceBuilding, targetBuilding, storageType),
            sourceBuilding.ownerData.owner);

        if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
        {
            Close();
        }
    }

    /// <summary>
    /// The remove command uses the panel's sourceBuilding rather than the row's, then that row is
    /// recomputed.
    /// </summary>
    public void OnRemoveRowClicked(EntityInfoSelectImportBuildingSidePanelRowUI rowUI)
    {
        Game.instance.RecordUserCommand(
            new RemoveBuildingImportRuleUserCommand(sourceBuilding, rowUI.targetBuilding, storageType),
            sourceBuilding.ownerData.owner);
        UpdateRowUI(rowUI);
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
