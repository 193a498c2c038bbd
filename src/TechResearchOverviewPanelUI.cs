/*
 * Lists the techs available in one category as pooled rows. A category toggle changes the category
 * and redraws. Activate redraws before the base panel starts, and CustomRefresh updates the status
 * of the existing rows without rebuilding them.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TechResearchOverviewPanelUI : CorePanelUI {

    #region Public Variables
    [Header("Header")]
    public UnityEngine.UI.Button helpBtn;
    public UnityEngine.UI.Button closeBtn;
    [Header("Content")]
    public TextMeshProUGUI techCategoryTitleLbl;
    public Transform rowHolder;
    #endregion

    /// <summary>
    /// Until a toggle picks a category this holds the enum's default value, so the first Activate
    /// lists that category.
    /// </summary>
    private TechCategory currentTechCategory;
    private List<TechResearchOverviewTechsRowUI> techRows = new List<TechResearchOverviewTechsRowUI>();

    private List<TechInfo> matchedTechInfos = new List<TechInfo>();

    /// <summary>
    /// The base panel always receives 1f, whatever delay is passed.
    /// </summary>
    public override void Activate(float customRefreshDelay = -1f) {
        RefreshTechs();
        base.Activate(1f);
    }

    private void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<TechResearchOverviewTechsRowUI>();
        techRows.Clear();
    }
    /// <summary>
    /// Rows are handed back to the pool before the matched list is refilled, and one row is drawn
    /// per match.
    /// </summary>
    private void DrawTechs() {
        ClearRows();
        
        matchedTechInfos.Clear();
        Game.instance.codex.GetAvailableTechsByCategory(currentTechCategory, ref matchedTechInfos);

        var techCount = matchedTechInfos.Count;
        for(int i = 0; i < techCount; i++) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchOverviewTechsRowUI>();

            row.Init(matchedTechInfos[i]);
            row.Activate(rowHolder, true);
            techRows.Add(row);
        }
    }

    private void ChangeTechCategory(TechCategory newCategory) {
        currentTechCategory = newCategory;
        RefreshTechs();
    }

    private void RefreshTechs() {
        techCategoryTitleLbl.text = currentTechCategory.ToString();
        DrawTechs();
    }

    /// <summary>
    /// Refreshes only progress and status; rows are rebuilt only when the category changes or on
    /// Activate.
    /// </summary>
    protected override void CustomRefresh() {
        int count = techRows.Count;
        while(count-- > 0) {
            techRows[count].CustomRefresh();
        }
    }

    public void CustomClose() {
        base.Close();
    }

    /// <summary>
    /// Each handler acts only when isOn is true, so in a toggle group the off event of the old
    /// toggle does not cause a second redraw.
    /// </summary>
    public void ToggleConstructionCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.CONSTRUCTION); }
    }
    public void ToggleForestryCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.FORESTRY); }
    }
    public void ToggleMiningCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.MINING); }
    }
    public void ToggleSeafaringCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.TRANSPORTATION); }
    }
    public void ToggleMilitaryAttackCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.MILITARY); }
    }
    public void ToggleScientificCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.SCIENTIFIC); }
    }
    public void ToggleResidentialCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.RESIDENTIAL); }
    }
    public void ToggleLandRoutesCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.LAND_ROUTES); }
    }
    public void ToggleTradeCat(bool isOn) {
        if(isOn) { ChangeTechCategory(TechCategory.TRADE); }
    }

}
