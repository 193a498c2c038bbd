using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The colony's cash income: the income rate over the last month, and the lowest and highest rates
/// among the daily snapshots of that month.
/// </summary>
public class ColonyStatsPanelCashMoneyIncomeUI : CorePanelUI
{
    public TextMeshProUGUI currentIncomeRateLbl;
    public TextMeshProUGUI lowestIncomeRateLbl;
    public TextMeshProUGUI highestIncomeRateLbl;
    public GameObject emptyGrp;

    public void Open()
    {
        Refresh();
        gameObject.SetActive(true);
    }

    public void Refresh()
    {
        PlayerCashMoneyData cashMoneyData = Player.me.cashMoneyData;
        Queue<float> history = cashMoneyData.incomeRateDayHistories;

        emptyGrp.SetActive(history.Count == 0);
        currentIncomeRateLbl.text = cashMoneyData.currentIncomeRateOverLastMonth.ToCashMoneyDisplay();

        float lowest = 0f;
        float highest = 0f;
        bool isFirst = true;
        foreach (float rate in history)
        {
            lowest = isFirst ? rate : Mathf.Min(lowest, rate);
            highest = isFirst ? rate : Mathf.Max(highest, rate);
            isFirst = false;
        }

        lowestIncomeRateLbl.text = lowest.ToCashMoneyDisplay();
        highestIncomeRateLbl.text = highest.ToCashMoneyDisplay();
    }
}
