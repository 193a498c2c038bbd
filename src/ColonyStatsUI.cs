/*
 * Top-bar strip of colony stats: productivity, resource journey time and blocked roads, plus cash
 * and victory points when they apply. InitGame ties each refresh method to a named game event,
 * paints the current values once, and then widens the strip by the extra width of each optional
 * group it shows. Pointer-enter handlers light hover groups and show a shared tooltip owned by
 * this component, which OnPointerExit and OnDisable release. Click handlers open the matching
 * stats-panel mode or the market panel, or step the camera through units stuck on blocked roads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;

public class ColonyStatsUI : BaseMonoBehaviour {
    public TextMeshProUGUI productivityValueLbl;
    public GameObject productivityDefaultBackgroundGrp;
    public GameObject productivityAlertBackgroundGrp;
    public GameObject productivityWarningBackgroundGrp;

    public TextMeshProUGUI resourceRateValueLbl;

    public TextMeshProUGUI blockedRoadsValueLbl;
    public GameObject blockedRoadsDefaultBackgroundGrp;
    public GameObject blockedRoadsWarningBackgroundGrp;

    public TextMeshProUGUI journeyTimeValueLbl;

    [Header("Hovers")]
    public GameObject productivityHoverGrp;
    public GameObject blockedRoadsHoverGrp;
    public GameObject journeyTimeHoverGrp;
    public GameObject moneyIncomeHoverGrp;
    public GameObject moneyAmountHoverGrp;

    [Header("Money")]
    public GameObject incomeRateGrp;
    public GameObject cashIncomePositiveGrp;
    public TextMeshProUGUI cashIncomeRateValueLbl;

    public GameObject currentCashGrp;
    public TextMeshProUGUI currentCashValueLbl;

    [Header("Victory Points")]
    public GameObject victoryPointsGrp;
    public TextMeshProUGUI currentVictoryPointsLbl;

    [Header("Settings")]
    public float defaultWidth;
    [FormerlySerializedAs("moneyExtra")]
    public float moneyExtraWidth;
    [FormerlySerializedAs("victoryPointExtra")]
    public float victoryPointExtraWidth;

    public void InitGame() {
        GameEventAggregator.Listen(this, "meColonyStatsProductivityChanged", RefreshProductivity);
        GameEventAggregator.Listen(this, "meColonyStatsGlobalProductionItemJourneyTimeChanged", OnJourneyTimesChanged);
        GameEventAggregator.Listen(this, "meBlockedRoadsChanged", RefreshBlockedRoads);
        GameEventAggregator.Listen(this, "meCashMoneyIncomeRate", RefreshCashMoneyIncomeRate);
        GameEventAggregator.Listen(this, "meCashMoneyChanged", RefreshCurrentCashMoney);
        GameEventAggregator.Listen(this, "meVictoryPointsChanged", RefreshVictoryPoints);

        // The listeners run only when their events fire, so the current values are painted here
        // once.
        RefreshProductivity();
        RefreshBlockedRoads();
        RefreshJourneyTimes();

        float width = defaultWidth;
        if (Game.instance.isMarketEnabled) {
            incomeRateGrp.SetActive(true);
            currentCashGrp.SetActive(true);
            width += moneyExtraWidth;
            RefreshCashMoneyIncomeRate();
            RefreshCurrentCashMoney();
        } else {
            incomeRateGrp.SetActive(false);
            currentCashGrp.SetActive(false);
        }

        victoryPointsGrp.SetActive(false);
        List<Flora> runestones;
        // Victory points show only on maps with small or large runestones. The second lookup runs
        // only if the first finds none, and the returned list itself is not used.
        if (Game.instance.TryGetFlorasById(FloraID.Small_Runestone, out runestones) || Game.instance.TryGetFlorasById(FloraID.Large_Runestone, out runestones)) {
            victoryPointsGrp.SetActive(true);
            width += victoryPointExtraWidth;
            RefreshVictoryPoints();
        }

        // Applies the accumulated width along the horizontal axis, keeping the current anchors.
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    private void OnJourneyTimesChanged() {
        RefreshJourneyTimes();
    }

    private void RefreshProductivity() {
        // Converts the fraction to a percentage; for example, 0.345 becomes 35, which lights the
        // alert background. Exactly one background is active: above 50 default, 21 to 50 alert, 20
        // or less warning.
        int productivity = Mathf.RoundToInt(Player.me.globalProductivity * 100f);
        productivityValueLbl.text = productivity.ToString();
        productivityDefaultBackgroundGrp.SetActive(productivity > 50);
        productivityAlertBackgroundGrp.SetActive(productivity <= 50 && productivity > 20);
        productivityWarningBackgroundGrp.SetActive(productivity <= 20);
    }   

    private void RefreshBlockedRoads() {
        blockedRoadsValueLbl.text = Player.me.blockedRoadsCount.ToString();
        blockedRoadsDefaultBackgroundGrp.SetActive(Player.me.blockedRoadsCount == 0);
        blockedRoadsWarningBackgroundGrp.SetActive(Player.me.blockedRoadsCount > 0);
    }

    private void RefreshJourneyTimes() {
        // Shown as a rounded percentage; for example, a factor of 1.27 displays as "127".
        journeyTimeValueLbl.text = Mathf.RoundToInt(Player.me.globalProductionItemJourneyTimeFactor * 100).ToString();
    }

    private void RefreshCashMoneyIncomeRate() {
        // The positive group appears only for a rate above zero, so a zero or negative rate leaves
        // it hidden. The format "0.#" shows 12.34 as "12.3" and 5 as "5".
        cashIncomePositiveGrp.SetActive(Player.me.cashMoneyData.currentIncomeRateOverLastMonth > 0);
        cashIncomeRateValueLbl.text = Player.me.cashMoneyData.currentIncomeRateOverLastMonth.ToString("0.#");
    }

    private void RefreshCurrentCashMoney() {
        currentCashValueLbl.text = Player.me.cashMoneyData.GetAmount().ToCashMoneyDisplay();
    }

    private void RefreshVictoryPoints() {
        currentVictoryPointsLbl.text = Player.me.victoryPointData.GetAmount().ToString();
    }

    /// <summary>
    /// Hashes of the blocked-road units already visited since the last wrap-around, so
    /// ClickBlockedRoads steps to a new unit on each click.
    /// </summary>
    private HashSet<int> visitedBlockedRoads = new HashSet<int>();

    /// <summary>
    /// Releases the tooltip if the strip is hidden while the pointer is still over it.
    /// </summary>
    private void OnDisable() {
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }

    public void OnPointerEnterProductivity() {
        productivityHoverGrp.SetActive(true);
        GameUI.instance.uiTooltip2UI.Activate(this, I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipProductivityTitle"), I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipProductivityDesc"));
    }

    public void OnPointerEnterResourceProduction() {
        GameUI.instance.uiTooltip2UI.Activate(this, I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipResourceProductionTitle"), I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipResourceProductionDesc"));
    }

    public void OnPointerEnterBlockedRoads() {
        // The hover highlight appears only when there is at least one blocked road.
        blockedRoadsHoverGrp.SetActive(Player.me.blockedRoadsCount > 0);
        GameUI.instance.uiTooltip2UI.Activate(this, I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipBlockedRoadsTitle"), I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipBlockedRoadsDesc"));
    }

    public void OnPointerEnterJourneyTime() {
        journeyTimeHoverGrp.SetActive(true);
        GameUI.instance.uiTooltip2UI.Activate(this, I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipResourceDeliveryTitle"), I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipResourceDeliveryDesc"));
    }

    public void OnPointerEnterCashIncomeRate() {
        moneyIncomeHoverGrp.SetActive(true);
        GameUI.instance.uiTooltip2UI.Activate(this, I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipIncomeRateTitle"), I2.Loc.LocalizationManager.GetTranslation("ColonyStatsTooltipIncomeRateDesc"));
    }

    public void OnPointerEnterCurrentCash() {
        moneyAmountHoverGrp.SetActive(true);
        GameUI.instance.uiTooltip2UI.Activate(this, I2.Loc.LocalizationManager.GetTranslation("TooltipMoney"), I2.Loc.LocalizationManager.GetTranslation("TooltipMoneyDesc"));
    }

    public void OnPointerEnterCurrentVictoryPoints() {
        GameUI.instance.uiTooltip2UI.Activate(this, I2.Loc.LocalizationManager.GetTranslation("TooltipVictoryPoints"), I2.Loc.LocalizationManager.GetTranslation("TooltipVictoryPointsDesc"));
    }

    public void OnPointerExit() {
        productivityHoverGrp.SetActive(false);
        blockedRoadsHoverGrp.SetActive(false);
        journeyTimeHoverGrp.SetActive(false);
        moneyIncomeHoverGrp.SetActive(false);
        moneyAmountHoverGrp.SetActive(false);
        GameUI.instance.uiTooltip2UI.Deactivate(this);        
    }

    /// <summary>
    /// Each click centres the camera on the first listed unit not yet visited. A hash is marked
    /// visited even when its unit no longer resolves. For example, with units A and B, clicks go A,
    /// then B; on the third click the first loop finds nothing new, so the set is cleared and A is
    /// chosen again.
    /// </summary>
    public void ClickBlockedRoads() {
        foreach (int unitUIdHash in Player.me.blockedRoadsUnitUIdsHash) {
            if (visitedBlockedRoads.Add(unitUIdHash)) {
                Unit unit = Game.instance.GetEntityByUId<Unit>(unitUIdHash);
                if (unit != null) {
                    CameraManager.instance.CentreOnFloorPosition(unit, 0.35f);
                    return;
                }
            }
        }

        // Every listed unit has been visited or failed to resolve, so the cycle starts over from
        // the first; if none resolves, the camera does not move.
        visitedBlockedRoads.Clear();

        foreach (int unitUIdHash in Player.me.blockedRoadsUnitUIdsHash) {
            if (visitedBlockedRoads.Add(unitUIdHash)) {
                Unit unit = Game.instance.GetEntityByUId<Unit>(unitUIdHash);
                if (unit != null) {
                    CameraManager.instance.CentreOnFloorPosition(unit, 0.35f);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Clicks on the strip open the colony stats panel directly in the matching mode.
    /// </summary>
    public void ClickProductivity() {
        GameUI.instance.ClickOpenColonyStatsPanel(ColonyStatsPanelUI.Mode.Productivity);
    }

    public void ClickJourneyTime() {
        GameUI.instance.ClickOpenColonyStatsPanel(ColonyStatsPanelUI.Mode.ProductionItemJourneyTimes);
    }

    public void ClickCashMoneyIncome() {
        GameUI.instance.ClickOpenColonyStatsPanel(ColonyStatsPanelUI.Mode.CashMoneyIncome);
    }

    /// <summary>
    /// The current-cash figure opens the market panel rather than a stats mode.
    /// </summary>
    public void ClickCashMoneyAmount() {
        GameUI.instance.ClickOpenMarketPanel();
    }
}
