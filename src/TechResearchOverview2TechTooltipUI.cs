/*
 * Fills and places the hover tooltip for one tech. Init swaps between the locked and main content,
 * sets the name, description and research time, rebuilds the pooled cost and requirement rows,
 * shows the repeat counter for repeatable techs, and moves the tooltip next to the hovered item.
 * The cost and requirement rows are rebuilt on every Init, so each hover shows only the current
 * tech's data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TechResearchOverview2TechTooltipUI : BaseMonoBehaviour {
    #region Public variables
    public RectTransform mainTfm;
    [Header("Main")]
    public GameObject mainContentGrp;
    public GameObject lockedContentGrp;
    public RectTransform targetHolder;

    [Header("Start Research")]
    public TextMeshProUGUI lockedTitleLbl;
    [Header("Start Research")]
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;
    [Header("Costs")]
    public Transform costsRowHolder;
    public TextMeshProUGUI timeLbl;
    public Color timeBonusCol;
    public Color timeDefaultCol;
    [FormerlySerializedAs("recurringGrp")] [Header("Recurring")]
    public GameObject repeatableGrp;
    public TextMeshProUGUI repeatableCurrentLbl;
    public TextMeshProUGUI repeatableTotalLbl;
    [Header("Requirements")]
    public Transform requirementsRowHolder;
    #endregion

    private TechID techTypeId = TechID._NONE;
    private TechInfo techInfo;

    private List<TechResearchOverview2TechTooltipCostRowUI> costRows = new List<TechResearchOverview2TechTooltipCostRowUI>();
    private List<TechResearchOverview2TechTooltipRequirementRowUI> requirementRows = new List<TechResearchOverview2TechTooltipRequirementRowUI>();

    /// <summary>
    /// Both titles are filled, so the name shows in whichever content group isLocked makes visible.
    /// </summary>
    public void Init(TechID techTypeId, bool isLocked, Vector2 mouseWorldPos, TechResearchOverview2TechGroupMainPanelTechItemUI itemUI) {
        mainContentGrp.SetActive(!isLocked);
        lockedContentGrp.SetActive(isLocked);

        this.techTypeId = techTypeId;
        this.techInfo = techTypeId.ToInfo();
        lockedTitleLbl.text = techInfo.GetName();
        titleLbl.text = techInfo.GetName();
        descriptionLbl.text = techInfo.GetDescription().ParseGameText();
        
        if(Player.me.HasResearchSpeedBonus()) {
            timeLbl.color = timeBonusCol;
        }
        else {
            timeLbl.color = timeDefaultCol;
        }
        // Research time is divided by the player's speed multiplier before the conversion to game
        // days, so 600 seconds with a multiplier of 2 shows the game-day value of 300 seconds.
        timeLbl.text = NumberExtensions.ToGameDaysFromSeconds(techInfo.researchTime / Player.me.GetResearchSpeedMultiplier()).ToString("0.0");

        DrawCosts();
        DrawRequirements();

        // The group is hidden first, so a tooltip reused for a tech that cannot be repeated does
        // not keep the last counter.
        repeatableGrp.SetActive(false);
        if(techInfo.repeatAmount > 0) {
            repeatableGrp.SetActive(true);
            repeatableCurrentLbl.text = Player.me.GetRepeatableResearchAmount(techTypeId).ToString();
            repeatableTotalLbl.text = techInfo.repeatAmount.ToString();
        }

        var worldPos = (Vector2)CameraManager.instance.cam.ScreenToViewportPoint(Input.mousePosition);
        var newAnchoredPos = new Vector2(worldPos.x * this.targetHolder.rect.width, worldPos.y * this.targetHolder.rect.height * 0.5f);
        this.mainTfm.anchoredPosition = newAnchoredPos;
        var prevParent = mainTfm.parent;
        // Reparents under the item's parent so the item's anchoredPosition can be used in the same
        // space, then shifts it 35 right and 150 down.
        this.mainTfm.SetParent(itemUI.transform.parent);
        newAnchoredPos = itemUI.mainTfm.anchoredPosition;
        newAnchoredPos.x += 35f;
        newAnchoredPos.y -= 150f;
        this.mainTfm.anchoredPosition = newAnchoredPos;
        // worldPositionStays keeps the position on screen while the tooltip goes back to its
        // original parent.
        this.mainTfm.SetParent(prevParent, true);

        this.gameObject.SetActive(true);

        gameObject.SetActive(true);
    }

    private void ClearCostRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<TechResearchOverview2TechTooltipCostRowUI>();
        costRows.Clear();
    }
    private void DrawCosts() {
        ClearCostRows();

        var techInfo = techTypeId.ToInfo();
        var totalCost = Cost.GetTotalAmount(techInfo.costs);
        foreach(var costInfo in techInfo.costs) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchOverview2TechTooltipCostRowUI>();
            // The expression reduces to researchTime ÷ multiplier ÷ quantity: with researchTime
            // 600, multiplier 1, a total of 30 and a quantity of 10, the result is
            // 600/30/1/(10/30) = 60 seconds per item.
            row.Init(costInfo, techInfo.researchTime / totalCost / Player.me.GetResearchSpeedMultiplier() / (costInfo.quantity / (float)totalCost));
            row.Activate(costsRowHolder, true);
            costRows.Add(row);
        }
    }

    private void ClearRequirements() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<TechResearchOverview2TechTooltipRequirementRowUI>();
        requirementRows.Clear();
    }
    /// <summary>
    /// One pooled row per requirement, in the order the tech lists them.
    /// </summary>
    private void DrawRequirements() {
        ClearRequirements();
        var requirements = techTypeId.ToInfo().requirements;
        foreach(var requirement in requirements) {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechResearchOverview2TechTooltipRequirementRowUI>();
            row.Init(requirement);
            row.Activate(requirementsRowHolder, true);
            requirementRows.Add(row);
         }
    }

    private void RefreshRepeatable() {
    }

    public void CustomRefresh() {
        for(int i = costRows.Count - 1; i >= 0; i--) {
        }
    }

}
