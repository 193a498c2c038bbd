/*
 * Panel listing the player's buildings in two modes. The first has one row per building type the
 * player owns; after a row is clicked, the second has one row per building of that type, with
 * optional filters by level. The mode field decides what DrawCurrentMode builds, and every draw
 * first returns all rows to the pool. Building created and destroyed events redraw the current
 * mode, CustomRefresh updates the rows already shown, and each mode's scroll position is restored
 * one frame after switching.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingsPanelUI : CorePanelUI {
    enum Mode {
        BuildingTypeList,
        BuildingList
    }

    public ScrollRect scrollRect;
    public Scrollbar scrollBar;
    public Transform rowHolder;
    public Button backBtn;

    public GameObject buildingListHeaderGrp;
    public TextMeshProUGUI buildingListHeaderLbl;

    public GameObject levelToggleGrp;

    public Color disabledToggleCol;
    public Toggle level1Tgl;
    public TextMeshProUGUI level1ToggleLbl;
    public TextMeshProUGUI level1ToggleCountLbl;
    public Toggle level2Tgl;
    public TextMeshProUGUI level2ToggleLbl;
    public TextMeshProUGUI level2ToggleCountLbl;
    public Toggle level3Tgl;
    public TextMeshProUGUI level3ToggleLbl;
    public TextMeshProUGUI level3ToggleCountLbl;

    [Header("Help")]
    public Transform helpHolderTfm;

    Mode mode;
    /// <summary>
    /// The type shown in BuildingList mode, set by Row_onClick before that mode is drawn.
    /// </summary>
    BuildingID buildingTypeId = BuildingID.None;
    Age age;

    List<BuildingsPanelBuildingTypeRowUI> buildingTypeRows = new List<BuildingsPanelBuildingTypeRowUI>();
    List<BuildingsPanelBuildingRowUI> buildingRows = new List<BuildingsPanelBuildingRowUI>();

    /// <summary>
    /// For each building type, the ages the user has switched off; a missing entry means nothing is
    /// hidden. Nothing here clears it, so a type's filters stay set after leaving and reopening its
    /// list.
    /// </summary>
    Dictionary<BuildingID, HashSet<Age>> hiddenBuildingAgeDict = new Dictionary<BuildingID, HashSet<Age>>(BuildingIDComparer.instance);

    /// <summary>
    /// Vertical normalized positions, where 1 is the top of a ScrollRect. One value is kept for the
    /// type list, and one is shared by every building list.
    /// </summary>
    float lastTypeListScrollPos = 1;
    float lastBuildingListScrollPos = 1;

    /// <summary>
    /// True while DrawBuildingList sets toggle states in code. Setting Toggle.isOn raises its
    /// value-changed callback, and the Click handlers return early on this flag so no filter change
    /// or redraw follows.
    /// </summary>
    bool isSettingToggles;

    public override void Activate(float customRefreshDelay = -1) {
        // Passes a fixed 0.5 to the base class instead of customRefreshDelay.
        base.Activate(0.5f);

        DrawCurrentMode();
    }

    public override void UnInitGame()
    {
        ClearRows();

        base.UnInitGame();
    }

    protected override void OpenHelp() {
        GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.BuildingsPanel);
    }

    protected override void CloseHelp() {
        GameUI.instance.CloseTopLeftHelpPanel();
    }

    void OnEnable() {
        GameEventAggregator.Listen<Building>(this, "meBuildingCreated", Me_onBuildingCreated);
        GameEventAggregator.Listen<Building>(this, "meBuildingDestroyed", Me_onBuildingDestroyed);
    }

    void OnDisable() {
        GameEventAggregator.StopListening(this, "meBuildingCreated");
        GameEventAggregator.StopListening(this, "meBuildingDestroyed");
    }

    void Me_onBuildingCreated(Building building) {
        DrawCurrentMode();
    }

    void Me_onBuildingDestroyed(Building building) {
        DrawCurrentMode();
    }

    void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<BuildingsPanelBuildingTypeRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<BuildingsPanelBuildingRowUI>();

        buildingTypeRows.Clear();
        buildingRows.Clear();
    }

    void DrawCurrentMode() {
        if (mode == Mode.BuildingTypeList) {
            DrawBuildingTypeList();
        }
        else if (mode == Mode.BuildingList) {
            DrawBuildingList();
        }
    }

    void DrawBuildingTypeList() {
        ClearRows();

        backBtn.gameObject.SetActive(false);

        buildingListHeaderGrp.SetActive(false);
        levelToggleGrp.SetActive(false);

        // Walks types alphabetically and adds a row only when the player has at least one building
        // of that type, skipping empty or missing entries.
        List<BuildingID> buildingTypeIds = Game.instance.codex.GetAlphabeticalBuildingTypes();
        foreach (BuildingID buildingTypeId in buildingTypeIds) {
            List<Building> buildings;

            if (Player.me.buildingsDict.TryGetValue(buildingTypeId, out buildings) && buildings.Count > 0) {
                var activeRow = ResourceSingleton<AssetPoolManager>.Instance.Get<BuildingsPanelBuildingTypeRowUI>();

                activeRow.Init(buildingTypeId, Age._NONE, Player.me.buildingsDict[buildingTypeId], true);
                activeRow.onClick += Row_onClick;
                activeRow.Activate(rowHolder, true);

                buildingTypeRows.Add(activeRow);
            }
        }
    }

    void Row_onClick(BuildingID buildingTypeId, Age age) {
        // Saves the type list's scroll position before the rows are replaced, then restores
        // whatever position the building list last had.
        lastTypeListScrollPos = scrollRect.verticalNormalizedPosition;

        mode = Mode.BuildingList;
        this.buildingTypeId = buildingTypeId;
        DrawCurrentMode();

        StartCoroutine(DelayedScrollCo(lastBuildingListScrollPos));
    }

    void ReturnToBuildingList() {
        lastBuildingListScrollPos = scrollRect.verticalNormalizedPosition;

        mode = Mode.BuildingTypeList;
        DrawCurrentMode();

        StartCoroutine(DelayedScrollCo(lastTypeListScrollPos));
    }

    /// <summary>
    /// Sets the scroll position one frame after the redraw that started it.
    /// </summary>
    IEnumerator DelayedScrollCo(float scrollPos) {
        yield return null;

        scrollRect.verticalNormalizedPosition = scrollPos;
    }

    void DrawBuildingList() {
        ClearRows();

        backBtn.gameObject.SetActive(true);

        buildingListHeaderGrp.SetActive(true);

        // Uses the indexer, so the current type must have an entry in buildingsDict; type rows are
        // only created for types that have buildings.
        List<Building> buildings = Player.me.buildingsDict[buildingTypeId];
        BuildingInfo info = buildingTypeId.ToInfo();

        // Level toggles appear only for types that have a level-two age.
        bool shouldShowAgeToggles = info.HasAge(Age.LEVEL_2);

        List<Building> ageBuildings = null;

        if (shouldShowAgeToggles) {
            isSettingToggles = true;

            HashSet<Age> hiddenAges;
            level1Tgl.isOn = !hiddenBuildingAgeDict.TryGetValue(buildingTypeId, out hiddenAges) || !hiddenAges.Contains(Age.LEVEL_1);
            level2Tgl.isOn = !hiddenBuildingAgeDict.TryGetValue(buildingTypeId, out hiddenAges) || !hiddenAges.Contains(Age.LEVEL_2);
            level3Tgl.isOn = !hiddenBuildingAgeDict.TryGetValue(buildingTypeId, out hiddenAges) || !hiddenAges.Contains(Age.LEVEL_3);

            isSettingToggles = false;

            // Level 3 shows only if the type has that age and the player owns at least one such
            // building. Level 2 shows only if the player owns one, and level 1 stays visible
            // whenever the group is shown. Each count label falls back to "0" when the player has
            // no entry for that age.
            levelToggleGrp.gameObject.SetActive(true);
            level3Tgl.gameObject.SetActive(false);
            if (info.HasAge(Age.LEVEL_3)) {
                level3Tgl.gameObject.SetActive(buildingTypeId.ToInfo().HasAge(Age.LEVEL_3));
                Player.me.ageBuildingsDict[Age.LEVEL_3].TryGetValue(buildingTypeId, out ageBuildings);
                if (ageBuildings != null && ageBuildings.Count > 0) {
                    level3Tgl.gameObject.SetActive(true);
                }
                else {
                    level3Tgl.gameObject.SetActive(false);
                }
                level3ToggleCountLbl.text = ageBuildings != null ? ageBuildings.Count.ToString() : "0";
            }
            ageBuildings = null;
            Player.me.ageBuildingsDict[Age.LEVEL_2].TryGetValue(buildingTypeId, out ageBuildings);
            if (ageBuildings != null && ageBuildings.Count > 0) {
                level2Tgl.gameObject.SetActive(true);
            }
            else {
                level2Tgl.gameObject.SetActive(false);
            }
            level2ToggleCountLbl.text = ageBuildings != null ? ageBuildings.Count.ToString() : "0";

            ageBuildings = null;
            Player.me.ageBuildingsDict[Age.LEVEL_1].TryGetValue(buildingTypeId, out ageBuildings);
            level1ToggleCountLbl.text = ageBuildings != null ? ageBuildings.Count.ToString() : "0";
        }
        else {
            levelToggleGrp.gameObject.SetActive(false);
        }


        // The header counts every building of the type, including those hidden by the level
        // filters.
        buildingListHeaderLbl.text = ReusableData.FormatString("{0} ({1})", Lexicon.GetPluralName(buildingTypeId), buildings.Count);

        foreach (Building building in buildings) {
            HashSet<Age> hiddenAges;
            // A building gets a row unless its type has a hidden set that contains its age.
            if (!hiddenBuildingAgeDict.TryGetValue(building.typeId, out hiddenAges) || !hiddenAges.Contains(building.age)) {
                var row = ResourceSingleton<AssetPoolManager>.Instance.Get<BuildingsPanelBuildingRowUI>();
                row.Init(building);
                row.Activate(rowHolder, true);

                buildingRows.Add(row);
            }
        }
    }

    /// <summary>
    /// Refreshes whichever rows exist; after ClearRows and a redraw, one of the two lists is empty.
    /// </summary>
    protected override void CustomRefresh() {
        base.CustomRefresh();

        foreach (BuildingsPanelBuildingTypeRowUI row in buildingTypeRows) {
            row.Refresh();
        }

        foreach (BuildingsPanelBuildingRowUI row in buildingRows) {
            row.Refresh();
        }
    }

    public override void Close() {
        // OnDisable also stops listening; stopping here ends the redraws as soon as the panel
        // closes.
        GameEventAggregator.StopListening(this, "meBuildingCreated");
        GameEventAggregator.StopListening(this, "meBuildingDestroyed");

        ClearRows();

        base.Close();
    }

    /// <summary>
    /// Creates the hidden set for the current type on first use, adds or removes the age to match
    /// the toggle, then redraws the building list. For example, turning level 2 off adds LEVEL_2,
    /// and that type's level-two buildings drop out of the list.
    /// </summary>
    void ToggleBuildingAgeVis(bool isOn, Age age) {
        HashSet<Age> hidden;
        if (!hiddenBuildingAgeDict.TryGetValue(buildingTypeId, out hidden)) {
            hiddenBuildingAgeDict[buildingTypeId] = hidden = new HashSet<Age>(AgeComparer.instance);
        }

        if (!isOn) {
            hidden.Add(age);
        }

        if (isOn) {
            hidden.Remove(age);
        }

        DrawBuildingList();
    }

    public void ClickBack() {
        ReturnToBuildingList();
    }

    public void ClickToggleLevel1(bool isOn) {
        if (isSettingToggles) {
            return;
        }
        ToggleBuildingAgeVis(isOn, Age.LEVEL_1);
    }

    public void ClickToggleLevel2(bool isOn) {
        if (isSettingToggles) {
            return;
        }
        ToggleBuildingAgeVis(isOn, Age.LEVEL_2);
    }

    public void ClickToggleLevel3(bool isOn) {
        if (isSettingToggles) {
            return;
        }
        ToggleBuildingAgeVis(isOn, Age.LEVEL_3);
    }
}
