/*
 * Draws one tech in the category overview: the name, description, adjusted research time, pooled
 * cost and requirement rows, and the research status. Init runs Refresh once for the parts that do
 * not change, then CustomRefresh for the status, which the panel also calls again later.
 * Deactivate gives the nested rows back to the pool before the row itself goes back.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TechResearchOverviewTechsRowUI : AssetPoolItem {

    #region Public Variables
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;
    [Header("Requirements")]
    public GameObject requirementsGrp;
    public Transform requirementRowsTfm;
    public TextMeshProUGUI timeLbl;
    [Header("Costs")]
    public GameObject costsGrp;
    public Transform costsRowsTfm;
    [Header("Status")]
    public GameObject researchedGrp;
    public TextMeshProUGUI researchingLbl;
    public GameObject researchingGrp;
    #endregion

    private TechInfo techInfo;
    private List<TechResearchCostRowUI> costRows = new List<TechResearchCostRowUI>();
    private List<TechResearchRequirementRowUI> requirementRows = new List<TechResearchRequirementRowUI>();

    public void Init(TechInfo techInfo) {
        this.techInfo = techInfo;
        Refresh();
        CustomRefresh();
    }

    public override void Deactivate() {
        techInfo = null;
        ClearCostRows();
        ClearRequirementRows();
        base.Deactivate();
    }

    private void Refresh() {
        titleLbl.text = techInfo.GetName();
        descriptionLbl.text = techInfo.GetDescription().ParseGameText();

        // Research time is divided by the player's speed multiplier, so with a multiplier of 2 a
        // 600-second tech shows as 300.
        timeLbl.text = (techInfo.researchTime / Player.me.GetResearchSpeedMultiplier()).FormatGameTime();

        DrawCosts();
        DrawRequirements();
    }

    public void CustomRefresh() {
        var hasResearchedTech = Player.me.HasResearchedTech(techInfo.typeId);
        researchedGrp.SetActive(hasResearchedTech);

        var researchingTech = Player.me.IsResearchingTech(techInfo.typeId);
        // The researching group is hidden only when the tech is researched and not being
        // researched.
        researchingGrp.SetActive(researchingTech || !hasResearchedTech);

        if(researchingTech) {
            var building = Player.me.GetResearchingBuildingForTech(techInfo.typeId);
            // Progress is rounded up here, so 0.451 shows "46%".
            researchingLbl.text = "Researching at " + building.GetName() + "... " + Mathf.CeilToInt(building.techResearchData.GetActiveResearchProject().GetProgress() * 100f).ToString() + "%";
        }
        else {
            // When the tech is not being researched, the label names the age and type of the first
            // research building entry, so the list must have at least one element.
            researchingLbl.text = techInfo.researchBuildingAges[0].age.ToName() + " " + techInfo.researchBuildingAges[0].buildingTypeId.ToName();
        }
    }

    /// <summary>
    /// Rows are reset one by one, newest first, so only this row's own cost rows go back to the
    /// pool.
    /// </summary>
    private void ClearCostRows() {
        int count = costRows.Count;
        while(count-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<TechResearchCostRowUI>(costRows[count]);
        }
        costRows.Clear();
    }
    private void DrawCosts() {
        ClearCostRows();

        var costCount = techInfo.costs.Count;
        var totalCost = Cost.GetTotalAmount(techInfo.costs);
        for(int i = 0; i < costCount; i++) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchCostRowUI>();
            // The result equals researchTime ÷ multiplier ÷ quantity: researchTime 600, multiplier
            // 1, a total of 30 and a quantity of 10 give 60 seconds per item.
            row.Init(techInfo.costs[i], techInfo.researchTime / totalCost / Player.me.GetResearchSpeedMultiplier() / (techInfo.costs[i].quantity / (float)totalCost));
            row.Activate(costsRowsTfm, true);
            costRows.Add(row);
        }
    }

    private void ClearRequirementRows() {
        int count = requirementRows.Count;
        while(count-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<TechResearchRequirementRowUI>(requirementRows[count]);
        }
        requirementRows.Clear();
    }
    private void DrawRequirements() {
        ClearRequirementRows();

        var requirementCount = techInfo.requirements.Count;
        // Hides the whole requirements section when the tech has none.
        requirementsGrp.SetActive(requirementCount > 0);
        for(int i = 0; i < requirementCount; i++) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchRequirementRowUI>();
            row.Init(techInfo.requirements[i]);
            row.Activate(requirementRowsTfm, true);
            requirementRows.Add(row);
        }
    }

}
