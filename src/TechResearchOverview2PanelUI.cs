using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tech tree: one column per age for the chosen tech category, the player's research buildings
/// as selectable rows, and a tooltip for the hovered tech. Choosing a tech while an idle building
/// is selected starts its research there.
/// </summary>
public class TechResearchOverview2PanelUI : CorePanelUI {

    #region Public variables
    [Header("Header")]
    public TextMeshProUGUI techCategoryTitleLbl;
    [Header("Tree")]
    public List<TechResearchOverview2TechGroupMainPanelUI> techGroupPanels = new List<TechResearchOverview2TechGroupMainPanelUI>();
    public Transform techItemHolderTfm;
    public Transform linesHolderTfm;
    public float gridCellSize = 20f;
    public float gridLineThickness = 4f;
    public TechResearchOverview2TechTooltipUI techTooltipUI;
    [Header("Workshops")]
    public Transform workshopRowHolderTfm;
    public ToggleGroup workshopToggleGroup;
    public GameObject noWorkshopsGrp;
    #endregion

    /// <summary>
    /// The order the categories are offered in; a mod may replace it.
    /// </summary>
    private static List<TechCategory> techCategoryOrder;

    private List<TechCategory> categories = new List<TechCategory>();
    private int categoryIndex;
    private HashSet<TechID> lockedTechHash = new HashSet<TechID>(TechIDComparer.instance);
    private Building selectedBuilding;
    private TechID selectedTechTypeId = TechID._NONE;

    private List<TechResearchOverview2WorkshopRowUI> workshopRows = new List<TechResearchOverview2WorkshopRowUI>();
    private List<Building> workshops = new List<Building>();
    private List<TechInfo> matchedTechs = new List<TechInfo>();

    public static void SetTechCategoryOrder(List<TechCategory> techCategoryOrderIds) {
        techCategoryOrder = new List<TechCategory>(techCategoryOrderIds);
    }

    public override void InitGame() {
        base.InitGame();
        foreach(var groupPanel in techGroupPanels) {
            groupPanel.InitGame(this);
        }
        lockedTechHash.Clear();
        selectedBuilding = null;
        selectedTechTypeId = TechID._NONE;
        CalculateCategories();
    }

    public override void UnInitGame() {
        base.UnInitGame();
        foreach(var groupPanel in techGroupPanels) {
            groupPanel.UnInitGame();
        }
        ClearWorkshopRows();
        selectedBuilding = null;
    }

    /// <summary>
    /// Collects the categories that have any available tech, in the mod's order when one is set
    /// and in the enum's order otherwise. The current category is kept when it is still offered.
    /// </summary>
    public void CalculateCategories() {
        var prevCategory = categories.Count > 0 ? categories[categoryIndex] : TechCategory._NONE;
        categories.Clear();

        var order = techCategoryOrder ?? new List<TechCategory>(EnumUtil.GetValues<TechCategory>());
        foreach(var category in order) {
            if(category == TechCategory._NONE || categories.Contains(category)) {
                continue;
            }
            matchedTechs.Clear();
            Game.instance.codex.GetAvailableTechsByCategory(category, ref matchedTechs);
            if(matchedTechs.Count > 0) {
                categories.Add(category);
            }
        }
        matchedTechs.Clear();

        categoryIndex = Mathf.Max(0, categories.IndexOf(prevCategory));
    }

    /// <summary>
    /// The building whose research the panel opens on; null opens it with no building chosen.
    /// </summary>
    public void SetBuilding(Building building) {
        selectedBuilding = building;
    }

    public override void Activate(float customRefreshDelay = -1f) {
        if(categories.Count == 0) {
            CalculateCategories();
        }
        DrawWorkshops();
        DrawTechs();
        base.Activate(1f);
    }

    public override void Close() {
        if(techTooltipUI != null) {
            techTooltipUI.gameObject.SetActive(false);
        }
        ClearWorkshopRows();
        base.Close();
    }

    /// <summary>
    /// Locked techs are shown as locked in the tree; the set is copied.
    /// </summary>
    public void FilterTechs(HashSet<TechID> lockedTechsHash) {
        lockedTechHash.Clear();
        lockedTechHash.UnionWith(lockedTechsHash);

        if(isOpen) {
            DrawTechs();
        }
    }

    public bool IsTechLocked(TechID techTypeId) {
        return lockedTechHash.Contains(techTypeId);
    }

    private void DrawTechs() {
        if(categories.Count == 0) {
            techCategoryTitleLbl.text = "";
            return;
        }

        var category = categories[categoryIndex];
        techCategoryTitleLbl.text = category.ToString();

        for(int i = 0; i < techGroupPanels.Count; i++) {
            techGroupPanels[i].Init(techGroupPanels[i].age, i, category, selectedTechTypeId, lockedTechHash);
        }
    }

    #region Workshops

    private void ClearWorkshopRows() {
        int a = workshopRows.Count;
        while(a-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<TechResearchOverview2WorkshopRowUI>(workshopRows[a]);
        }
        workshopRows.Clear();
    }

    private void DrawWorkshops() {
        ClearWorkshopRows();

        workshops.Clear();
        foreach(var buildingTypeId in Game.instance.codex.researchBuildings) {
            if(Player.me.buildingsDict.TryGetValue(buildingTypeId, out var buildings)) {
                workshops.AddRange(buildings);
            }
        }

        // A building that is gone or no longer idle is not kept as the selection.
        if(selectedBuilding != null && (!workshops.Contains(selectedBuilding) || !IsIdle(selectedBuilding))) {
            selectedBuilding = null;
        }

        foreach(var building in workshops) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchOverview2WorkshopRowUI>();
            row.Activate(workshopRowHolderTfm, true);
            row.Init(this, workshopToggleGroup, building, building.techResearchData.GetActiveResearchProject() != null, IsIdle(building), building == selectedBuilding);
            workshopRows.Add(row);
        }

        if(noWorkshopsGrp != null) {
            noWorkshopsGrp.SetActive(workshops.Count == 0);
        }
        workshops.Clear();
    }

    private static bool IsIdle(Building building) {
        return !building.IsUnderConstruction() && building.techResearchData.GetActiveResearchProject() == null;
    }

    public void SelectWorkshop(Building building) {
        selectedBuilding = building;
    }

    public void UnselectWorkshop(Building building) {
        if(selectedBuilding == building) {
            selectedBuilding = null;
        }
    }

    #endregion

    #region Techs

    /// <summary>
    /// Selecting a tech marks it in every column; with an idle building selected that can research
    /// it, the research is started there.
    /// </summary>
    public void SelectTech(TechID techTypeId) {
        selectedTechTypeId = techTypeId;
        foreach(var groupPanel in techGroupPanels) {
            groupPanel.OnSelectTech(techTypeId);
        }

        if(selectedBuilding == null || !IsIdle(selectedBuilding) || lockedTechHash.Contains(techTypeId)) {
            return;
        }

        var techInfo = techTypeId.ToInfo();
        if(Player.me.HasResearchedTech(techTypeId) || Player.me.IsResearchingTech(techTypeId) || !Player.me.CanResearchTech(techTypeId)) {
            return;
        }
        if(!techInfo.researchBuildingAges.Exists(_b => _b.buildingTypeId == selectedBuilding.typeId && _b.age <= selectedBuilding.age)) {
            return;
        }

        Game.instance.RecordUserCommand(new StartTechResearchUserCommand(selectedBuilding, techTypeId), Player.me);
        selectedBuilding = null;
        selectedTechTypeId = TechID._NONE;
    }

    public void UnselectTech(TechID techTypeId) {
        if(selectedTechTypeId == techTypeId) {
            selectedTechTypeId = TechID._NONE;
        }
    }

    public void ShowTooltip(TechID techTypeId, bool isLocked, TechResearchOverview2TechGroupMainPanelTechItemUI itemUI) {
        if(techTooltipUI == null) {
            return;
        }
        techTooltipUI.Init(techTypeId, isLocked, Input.mousePosition, itemUI);
    }

    public void HideTooltip() {
        if(techTooltipUI != null) {
            techTooltipUI.gameObject.SetActive(false);
        }
    }

    #endregion

    protected override void CustomRefresh() {
        foreach(var groupPanel in techGroupPanels) {
            groupPanel.CustomRefresh();
        }
        foreach(var row in workshopRows) {
            row.CustomRefresh();
        }
    }

    #region Input Events

    public void ClickNextCategory() {
        if(categories.Count == 0) {
            return;
        }
        categoryIndex = (categoryIndex + 1) % categories.Count;
        DrawTechs();
    }

    public void ClickPreviousCategory() {
        if(categories.Count == 0) {
            return;
        }
        categoryIndex = (categoryIndex + categories.Count - 1) % categories.Count;
        DrawTechs();
    }

    public void ClickClose() {
        Close();
    }

    #endregion
}
