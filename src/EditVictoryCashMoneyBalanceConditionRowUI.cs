/*
 * Edit row for the cash-money-balance target. Pressing up or down changes the target by one step
 * at once. After 0.5 s, a coroutine hosted on CoreManager repeats the step every frame until the
 * button is released. A step is 10, or 100 while either Shift key is held, and the target never
 * drops below 1. Every change rewrites the label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EditVictoryCashMoneyBalanceConditionRowUI : EditVictoryConditionRowUI {

    public event Action<ScenarioVictoryConditionInfo> onSelect = null;

    public TextMeshProUGUI amountLbl;

    private ScenarioVictoryCashMoneyBalanceInfo cashMoneyBalanceInfo;
    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;
    private Coroutine pressingCoroutine = null;
    /// <summary>
    /// This holds +1 or -1 while a button is held and 0 when idle; the repeat coroutine reads it
    /// each frame.
    /// </summary>
    private int pressingDirection = 0;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryCashMoneyBalanceInfo cashMoneyBalanceInfo) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.cashMoneyBalanceInfo = cashMoneyBalanceInfo;

        RefreshDetails();
    }

    public override void Deactivate() {
        onSelect = null;
        this.cashMoneyBalanceInfo = null;
        // The coroutine runs on CoreManager, not on this row, so it would keep changing the info
        // after the row is pooled unless it is stopped here.
        StopPressChange();
        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    private void RefreshDetails() {

        // This label shows the value held in the shared info object, so it stays in sync with
        // every change.
        amountLbl.text = cashMoneyBalanceInfo.targetAmount.ToString();

        RefreshActive();
    }

    private void RefreshActive() {

        bool alreadyExists = victoryConditionInfos.Exists(_cond => _cond.typeId == ScenarioVictoryID.Cash_Money_Balance);

    }

    //================================
    // Change Amount
    //================================

    void StartPressChange(int direction) {
        pressingDirection = direction;
        // The first step is applied on mouse-down, so a quick click still changes the value once.
        ChangeAmount(direction);

        // Any repeat already running is stopped first, so two coroutines never step the value at
        // the same time.
        if (pressingCoroutine != null) {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }
        pressingCoroutine = CoreManager.instance.StartCoroutine(UpdatePressingCo());

    }

    void StopPressChange() {
        pressingDirection = 0;

        if (pressingCoroutine != null) {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }

        pressingCoroutine = null;
    }

    IEnumerator UpdatePressingCo() {
        // This delay separates a single click from press-and-hold; the per-frame repeat starts
        // only after it.
        yield return new WaitForSeconds(0.5f);

        while (true) {

            ChangeAmount(pressingDirection);

            yield return null;
        }

    }

    private void ChangeAmount(int amountChange) {

        // Example: target 25, Shift held, down pressed: 25 + (-1 × 100) = -75, which is then
        // clamped to 1. Without Shift, up gives 25 + 10 = 35.
        cashMoneyBalanceInfo.targetAmount += amountChange * (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift) ? 100 : 10);

        // This keeps the target at 1 or more.
        if (cashMoneyBalanceInfo.targetAmount <= 0) {
            cashMoneyBalanceInfo.targetAmount = 1;
        }

        RefreshDetails();
    }

    //================================
    // OnClicks
    //================================

    public void OnMouseDownChangeAmountUp() {
        StartPressChange(1);
    }
    public void OnMouseUpChangeAmountUp() {
        StopPressChange();
    }

    public void OnMouseDownChangeAmountDown() {
        StartPressChange(-1);
    }
    public void OnMouseUpChangeAmountDown() {
        StopPressChange();
    }
}
