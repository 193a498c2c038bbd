/*
 * Colony statistics panel that shows one of six sub-panels at a time, chosen by a Mode value.
 * Modes change through toggle callbacks or through SetMode, which also switches on the matching
 * toggle. Both paths end in RefreshMode, which hides every sub-panel and header group and then
 * opens the one for the current mode with its localized sub-header. CustomRefresh forwards
 * periodic refreshes to the current mode's sub-panel. ClickCopyData puts research history,
 * production totals or first-production ticks on the system clipboard as tab-separated lines.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MiroRix.UI;

public class ColonyStatsPanelUI : CorePanelUI {
    /// <summary>
    /// Values 0 to 5 are the six views; _None (255) means no view has been chosen yet.
    /// </summary>
    public enum Mode {
        Productivity,
        ProductionItemJourneyTimes,
        CashMoneyIncome,
        ResearchHistory,
        ResourceProductionTotals,
        FirstResourceProduction,
        _None = 255
    }

    [Header("Toggles")]
    public Toggle productivityTgl;
    public Toggle journeyTimesTgl;
    public Toggle cashMoneyTgl;
    public Toggle researchHistoryTgl;

    [Header("SubPanel")]
    public TMPro.TextMeshProUGUI subHeaderLbl;
    public GameObject headerHelpGrp;
    public GameObject headerCopyGrp;

    [Header("Panels")]
    public ColonyStatsPanelProductivityUI productivityUI;
    public ColonyStatsPanelProductionItemJourneyTimeUI productionItemJourneyTimesUI;
    public ColonyStatsPanelCashMoneyIncomeUI cashMoneyIncomeUI;
    public ColonyStatsPanelResearchHistoryUI researchHistoryUI;
    public ColonyStatsPanelResourceProductionTotalsUI resourceProductionTotalsUI;
    public ColonyStatsPanelFirstResourceProductionUI firstResourceProductionUI;

    [Header("Help")]
    public Transform helpHolderTfm;

    /// <summary>
    /// Starts as _None, so the first Activate switches on the productivity toggle; while mode stays
    /// _None, RefreshMode leaves every sub-panel hidden.
    /// </summary>
    private Mode mode = Mode._None;
    private ItemStatsMode graphStatsMode = ItemStatsMode.LAST_MONTH;

    private List<float> dataQueue1 = new List<float>();
    private List<float> dataQueue2 = new List<float>();

    /// <summary>
    /// Only the productivity, journey-time and research-history sub-panels receive InitGame here,
    /// and this happens before base.InitGame runs.
    /// </summary>
    public override void InitGame() {
        productivityUI.InitGame();
        productionItemJourneyTimesUI.InitGame();
        researchHistoryUI.InitGame();
        // The cash income toggle appears only when the market is enabled.
        cashMoneyTgl.gameObject.SetActive(Game.instance.isMarketEnabled);
        base.InitGame();
    }

    /// <summary>
    /// The base is always activated with a delay of 1f, whatever customRefreshDelay is passed in.
    /// </summary>
    public override void Activate(float customRefreshDelay = -1f) {
        if (mode == ColonyStatsPanelUI.Mode._None) {
            productivityTgl.isOn = true;
        }

        // Rebuilds the view for whatever mode is current after the toggle change above.
        RefreshMode();
        base.Activate(1f);        
    }

    /// <summary>
    /// Only the first three modes have help pages; the header help group is likewise shown only for
    /// those modes, so the other modes do nothing here.
    /// </summary>
    protected override void OpenHelp() {
        switch (mode) {
            case ColonyStatsPanelUI.Mode.Productivity:
                GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.ColonyStatsPanel_GlobalProductivity);
                break;
            case ColonyStatsPanelUI.Mode.ProductionItemJourneyTimes:
                GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.ColonyStatsPanel_ResourceJourneyTimes);
                break;
            case ColonyStatsPanelUI.Mode.CashMoneyIncome:
                GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.ColonyStatsPanel_ColonyIncome);
                break;
        }
    }

    protected override void CloseHelp() {
        GameUI.instance.CloseTopLeftHelpPanel();
    }

    /// <summary>
    /// Only the productivity and journey-time sub-panels receive UnInitGame before the base class.
    /// </summary>
    public override void UnInitGame() {
        productivityUI.UnInitGame();
        productionItemJourneyTimesUI.UnInitGame();
        base.UnInitGame();
    }

    /// <summary>
    /// Switches on the toggle for the requested mode so the toggle row matches. The explicit
    /// ChangeMode still applies the mode if the toggle was already on, because setting isOn to its
    /// current value raises no change event. The last two modes have no toggle here and are set
    /// only by ChangeMode.
    /// </summary>
    public void SetMode(Mode mode) {
        if (mode == Mode.Productivity) {
            productivityTgl.isOn = true;
        }

        if (mode == Mode.ProductionItemJourneyTimes) {
            journeyTimesTgl.isOn = true;
        }

        if (mode == Mode.CashMoneyIncome) {
            cashMoneyTgl.isOn = true;
        }

        if (mode == Mode.ResearchHistory) {
            researchHistoryTgl.isOn = true;
        }

        ChangeMode(mode);
    }    

    /// <summary>
    /// Makes no same-mode check, so passing the current mode reopens its sub-panel.
    /// </summary>
    public void ChangeMode(Mode mode) {
        this.mode = mode;
        RefreshMode();
    }

    /// <summary>
    /// Hides every sub-panel and both header groups first, so at most one view is visible
    /// afterwards; with _None, nothing is reopened and the sub-header text is left unchanged.
    /// </summary>
    private void RefreshMode() {
        productivityUI.gameObject.SetActive(false);
        productionItemJourneyTimesUI.gameObject.SetActive(false);
        cashMoneyIncomeUI.gameObject.SetActive(false);
        researchHistoryUI.gameObject.SetActive(false);
        resourceProductionTotalsUI.gameObject.SetActive(false);
        firstResourceProductionUI.gameObject.SetActive(false);

        headerHelpGrp.SetActive(false);
        headerCopyGrp.SetActive(false);

        switch (mode) {
            case ColonyStatsPanelUI.Mode.Productivity:
                headerHelpGrp.SetActive(true);
                productivityUI.Open();
                subHeaderLbl.text = I2.Loc.LocalizationManager.GetTranslation("ColonyStatisticsProductivityHeader");
                break;
            case ColonyStatsPanelUI.Mode.ProductionItemJourneyTimes:
                headerHelpGrp.SetActive(true);
                productionItemJourneyTimesUI.Open();
                subHeaderLbl.text = I2.Loc.LocalizationManager.GetTranslation("ColonyStatisticsLateResourcesHeader");
                break;
            case ColonyStatsPanelUI.Mode.CashMoneyIncome:
                headerHelpGrp.SetActive(true);
                cashMoneyIncomeUI.Open();
                subHeaderLbl.text = I2.Loc.LocalizationManager.GetTranslation("ColonyStatisticsMoneyIncomeHeader");
                break;
            case ColonyStatsPanelUI.Mode.ResearchHistory:                
                // The copy button appears only for the three modes that CopyCurrentModeData
                // handles, and only while the user's tick display setting is on.
                headerCopyGrp.SetActive(ProjectRomeUser.me.isTickDisplayed);
                researchHistoryUI.Open();
                subHeaderLbl.text = I2.Loc.LocalizationManager.GetTranslation("ColonyStatisticsResearchHistoryHeader");
                break;
            case ColonyStatsPanelUI.Mode.ResourceProductionTotals:
                headerCopyGrp.SetActive(ProjectRomeUser.me.isTickDisplayed);
                resourceProductionTotalsUI.Open();
                subHeaderLbl.text = I2.Loc.LocalizationManager.GetTranslation("ColonyStatisticsResourceProductionTotalsHeader");
                break;
            case ColonyStatsPanelUI.Mode.FirstResourceProduction:
                headerCopyGrp.SetActive(ProjectRomeUser.me.isTickDisplayed);
                firstResourceProductionUI.Open();
                subHeaderLbl.text = I2.Loc.LocalizationManager.GetTranslation("ColonyStatisticsFirstResourceProductionHeader");
                break;

        }
    }

    /// <summary>
    /// Each handled mode writes one line per entry, with tab-separated fields and a trailing
    /// newline. Any other mode copies nothing and shows no toast.
    /// </summary>
    private void CopyCurrentModeData() {
        bool doCopy = false;
        switch (mode) {
            case ColonyStatsPanelUI.Mode.ResearchHistory:
                StringBuilder researchUnlockSb = new StringBuilder();
                foreach(PlayerResearchStatsEntry stat in Player.me.researchStatEntries) {
                    string name = stat.techId.ToName();
                    int completeTick = stat.completeResearchTick;
                    // Research time in ticks; for example, a start tick of 1200 and a complete
                    // tick of 1500 give the line "name\t1500\t300".
                    int duration = stat.completeResearchTick - stat.startResearchTick;
                    researchUnlockSb.AppendFormat("{0}\t{1}\t{2}\n", name, completeTick, duration);
                }
                GUIUtility.systemCopyBuffer = researchUnlockSb.ToString();
                doCopy = true;
                break;
            case ColonyStatsPanelUI.Mode.ResourceProductionTotals:
                StringBuilder productionTotalSb = new StringBuilder();
                // ItemStack serves only as an item/number pair here, so the dictionary entries can
                // be sorted.
                List<ItemStack> productionTotals = new List<ItemStack>();
                productionTotals.Clear();
                foreach (KeyValuePair<ItemID, int> kvp in Player.me.itemTotalProducedDict) {
                    productionTotals.Add(new ItemStack() { itemTypeId = kvp.Key, quantity = kvp.Value });
                }
                // The comparison is reversed (stack2 against stack1), so the largest totals come
                // first; for example, 40, 250 and 90 become 250, 90, 40.
                productionTotals.Sort((ItemStack stack1, ItemStack stack2) => { return stack2.quantity.CompareTo(stack1.quantity); });
                foreach(ItemStack stack in productionTotals) {
                    productionTotalSb.AppendFormat("{0}\t{1}\n", stack.itemTypeId.ToName(), stack.quantity);
                }
                GUIUtility.systemCopyBuffer = productionTotalSb.ToString();
                doCopy = true;
            break;
            case ColonyStatsPanelUI.Mode.FirstResourceProduction:
                StringBuilder firstProductionSb = new StringBuilder();
                // Here quantity holds the tick at which the item was first produced, not an
                // amount.
                List<ItemStack> productionFirsts = new List<ItemStack>();
                foreach (KeyValuePair<ItemID, int> kvp in Player.me.itemFirstProducedTickDict) {
                    productionFirsts.Add(new ItemStack() { itemTypeId = kvp.Key, quantity = kvp.Value });
                }
                // Ascending by tick, so the earliest-produced item is listed first; List.Sort is
                // not stable, so items with equal ticks may come out in any order.
                productionFirsts.Sort((ItemStack resource1, ItemStack resource2) => { return resource1.quantity.CompareTo(resource2.quantity); });
                foreach (ItemStack stack in productionFirsts) {
                    firstProductionSb.AppendFormat("{0}\t{1}\n", stack.itemTypeId.ToName(), stack.quantity);
                }
                GUIUtility.systemCopyBuffer = firstProductionSb.ToString();
                doCopy = true;
            break;
        }
        // A short toast confirms the copy and closes itself after 0.7f.
        if(doCopy) {
            WindowManager.instance.OpenWindowOverlay<ToastWindow>(new ToastWindowParams() {
                message = I2.Loc.LocalizationManager.GetTranslation("CopiedToClipboard"),
                autoCloseTimer = 0.7f
            });
        }
    }

    /// <summary>
    /// FirstResourceProduction has no case here, so that view is filled only when it is opened.
    /// </summary>
    protected override void CustomRefresh() {
        switch (mode) {
            case ColonyStatsPanelUI.Mode.Productivity:
                productivityUI.Refresh();
                break;
            case ColonyStatsPanelUI.Mode.ProductionItemJourneyTimes:
                productionItemJourneyTimesUI.Refresh();
                break;
            case ColonyStatsPanelUI.Mode.CashMoneyIncome:
                cashMoneyIncomeUI.Refresh();
                break;
            case ColonyStatsPanelUI.Mode.ResearchHistory:
                researchHistoryUI.Refresh();
                break;
            case ColonyStatsPanelUI.Mode.ResourceProductionTotals:
                resourceProductionTotalsUI.Refresh();
                break;
        }
    }

    /// <summary>
    /// Closes all six sub-panels whatever the current mode is, then closes the base panel.
    /// </summary>
    public override void Close() {
        productivityUI.Close();
        productionItemJourneyTimesUI.Close();
        cashMoneyIncomeUI.Close();
        researchHistoryUI.Close();
        resourceProductionTotalsUI.Close();
        firstResourceProductionUI.Close();
        base.Close();
    }

    /// <summary>
    /// The toggle handlers act only on the "on" event, so the "off" event from the toggle being
    /// switched away from does not change the mode.
    /// </summary>
    public void ClickProductivityMode(bool isOn) {
        if (isOn) {
            ChangeMode(Mode.Productivity);
        }
    }

    public void ClickProductionItemJourneyTimeMode(bool isOn) {
        if (isOn) {
            ChangeMode(Mode.ProductionItemJourneyTimes);
        }
    }

    public void ClickCashMoneyIncomeMode(bool isOn) {
        if (isOn) {
            ChangeMode(Mode.CashMoneyIncome);
        }
    }

    public void ClickResearchHistoryMode(bool isOn) {
        if (isOn) {
            ChangeMode(Mode.ResearchHistory);
        }
    }

    public void ClickResourceProductionTotals(bool isOn) {
        if(isOn) {
            ChangeMode(Mode.ResourceProductionTotals);
        }
    }

    public void ClickFirstResourceProduction(bool isOn) {
        if (isOn) {
            ChangeMode(Mode.FirstResourceProduction);
        }
    }

    public void ClickCopyData() {
        CopyCurrentModeData();
    }
}
