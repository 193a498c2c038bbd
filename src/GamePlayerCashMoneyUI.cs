/*
 * Shows the local player's cash in a label, refreshed on the "meCashMoneyChanged" event between
 * InitGame and UnInitGame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class GamePlayerCashMoneyUI : BaseMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI currentAmountLbl;

    public void InitGame()
    {
        GameEventAggregator.Listen(this, "meCashMoneyChanged", CashMoneyData_onCashChanged);
        // Refreshes at once so the label is correct before the first change event arrives.
        Refresh();
    }

    public void UnInitGame()
    {
        GameEventAggregator.StopListening(this, "meCashMoneyChanged");
    }

    void CashMoneyData_onCashChanged()
    {
        Refresh();
    }

    void Refresh()
    {
        currentAmountLbl.text = Player.me.cashMoneyData.GetAmount().ToCashMoneyDisplay();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        
    }
}
