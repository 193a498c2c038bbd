/*
 * Tracks progress toward a cash target for a scenario victory. Init stores the target info, sets
 * the title, measures the bar's parent width and refreshes. A cash-change listener that is live
 * while the object is enabled refreshes again on each change. Refresh shows either a bar with the
 * current amount or the complete group once cash reaches the target.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioPanelCashMoneyBalanceUI : BaseMonoBehaviour
{
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI progressLbl;
    public GameObject progressGrp;
    public Image progressBar;
    /// <summary>
    /// Width of the bar's parent, read in Init; Refresh treats it as the full bar length.
    /// </summary>
    float maxWidth;
    public GameObject completeGrp;

    ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo;

    public void Init(ScenarioVictoryCashMoneyBalanceInfo victoryCashMoneyBalanceInfo)
    {
        this.victoryCashMoneyBalanceInfo = victoryCashMoneyBalanceInfo;

        titleLbl.text = victoryCashMoneyBalanceInfo.GetDescription();

        maxWidth = (progressBar.rectTransform.parent as RectTransform).sizeDelta.x;

        // Activating the object runs OnEnable, so listening starts here if the object was
        // inactive.
        gameObject.SetActive(true);

        Refresh();
    }

    public void UnInitGame()
    {
        victoryCashMoneyBalanceInfo = null;
    }

    /// <summary>
    /// Listens while enabled; cash changes are ignored while no target is set.
    /// </summary>
    void OnEnable()
    {
        GameEventAggregator.Listen(this, "meCashMoneyChanged", CashMoneyData_onCashChanged);
    }

    void OnDisable()
    {
        GameEventAggregator.StopListening(this, "meCashMoneyChanged");
    }

    void CashMoneyData_onCashChanged()
    {
        if (victoryCashMoneyBalanceInfo == null)
            return;
        Refresh();
    }

    public void Refresh()
    {
        // The float cast makes this a fractional division, so 250 of 1000 gives 0.25.
        float percentComplete = (float)Player.me.cashMoneyData.GetAmount() / victoryCashMoneyBalanceInfo.targetAmount;

        bool isComplete = Player.me.cashMoneyData.GetAmount() >= victoryCashMoneyBalanceInfo.targetAmount;
        progressGrp.SetActive(!isComplete);
        completeGrp.SetActive(isComplete);
        progressLbl.text = Player.me.cashMoneyData.GetAmount().ToCashMoneyDisplay();

        if (!isComplete)
        {
            Vector2 newSize = progressBar.rectTransform.offsetMax;
            // A negative offsetMax.x pulls the right edge in: with maxWidth 400 and 0.25, -400 +
            // 100 = -300, which leaves 100 px of bar.
            newSize.x = -maxWidth + (maxWidth * percentComplete);
            progressBar.rectTransform.offsetMax = newSize;
        }
    }
}
