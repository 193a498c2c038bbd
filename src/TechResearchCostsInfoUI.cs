using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The costs and research time of one tech, as a list of pooled cost rows.
/// </summary>
public class TechResearchCostsInfoUI : BaseMonoBehaviour {

    #region Public Variables
    public Transform costsRowHolder;
    public TextMeshProUGUI timeLbl;
    public Color timeBonusCol;
    public Color timeDefaultCol;
    #endregion

    private List<TechResearchCostRowUI> costRows = new List<TechResearchCostRowUI>();

    public void Init(TechInfo techInfo) {
        timeLbl.color = Player.me.HasResearchSpeedBonus() ? timeBonusCol : timeDefaultCol;
        // A speed multiplier of 2 shows half as many game days.
        timeLbl.text = NumberExtensions.ToGameDaysFromSeconds(techInfo.researchTime / Player.me.GetResearchSpeedMultiplier()).ToString("0.0");

        DrawCosts(techInfo);
    }

    private void OnDisable() {
        ClearCostRows();
    }

    private void ClearCostRows() {
        int count = costRows.Count;
        while(count-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<TechResearchCostRowUI>(costRows[count]);
        }
        costRows.Clear();
    }

    /// <summary>
    /// Each cost's rate reduces to researchTime / multiplier / quantity, as in the overview rows.
    /// </summary>
    private void DrawCosts(TechInfo techInfo) {
        ClearCostRows();

        var totalCost = Cost.GetTotalAmount(techInfo.costs);
        foreach(var cost in techInfo.costs) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchCostRowUI>();
            row.Init(cost, techInfo.researchTime / totalCost / Player.me.GetResearchSpeedMultiplier() / (cost.quantity / (float)totalCost));
            row.Activate(costsRowHolder, true);
            costRows.Add(row);
        }
    }

}
