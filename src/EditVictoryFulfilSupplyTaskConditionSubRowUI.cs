/*
 * Sub-row that edits one item stack of a fulfil-supply-task condition. It shows the quantity, an
 * icon and the type name. Held up and down buttons step the quantity once at once, then every
 * frame after 0.5 s, through a coroutine on CoreManager. A step is 1, or 10 with Shift. The click
 * handlers step by exactly 1, and the quantity never drops below 1. Changing the type goes through
 * the resource selection window, which writes the chosen id into this stack. ClickRemove hands the
 * stack to the parent row's onRemove handler.
 */
using MiroRix.UI;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditVictoryFulfilSupplyTaskConditionSubRowUI : AssetPoolItem {

    public event Action<ItemStack> onRemove = null;

    public TextMeshProUGUI amountLbl;
    public Image iconImg;
    public TextMeshProUGUI typeLbl;

    private ScenarioVictoryFulfilSupplyTaskInfo fulfilSupplyTaskInfo;
    private ItemStack itemStack;
    /// <summary>
    /// This holds +1 or -1 while a button is held and 0 when idle.
    /// </summary>
    private int pressingDirection;
    private Coroutine pressingCoroutine = null;

    public void Init(ScenarioVictoryFulfilSupplyTaskInfo fulfilSupplyTaskInfo, ItemStack itemStack) {
        this.fulfilSupplyTaskInfo = fulfilSupplyTaskInfo;
        this.itemStack = itemStack;

        RefreshDetails();
    }

    public override void Deactivate() {
        onRemove = null;
        this.fulfilSupplyTaskInfo = null;
        pressingDirection = 0;

        // The repeat coroutine lives on CoreManager, so it must be stopped here or it would keep
        // changing the stack after the row is pooled.
        if (pressingCoroutine != null) {
            CoreManager.instance.StopCoroutine(pressingCoroutine);
        }
        pressingCoroutine = null;

        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    private void RefreshActive() {



    }

    private void RefreshDetails() {

        amountLbl.text = itemStack.quantity.ToString();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemStack.itemTypeId);
        typeLbl.text = itemStack.itemTypeId.ToName();

        RefreshActive();
    }

    //================================
    // Change Amount
    //================================

    void StartPressChange(int direction) {
        pressingDirection = direction;
        // The first step happens right away, so a short press changes the quantity by one step.
        ChangeAmount(direction);

        // A running repeat is stopped before a new one starts, so only one coroutine steps the
        // quantity.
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
        // After this half-second delay, the loop steps once per frame.
        yield return new WaitForSeconds(0.5f);

        while (true) {

            // The direction is read each frame, so StopPressChange setting it to 0 makes any
            // remaining step a no-op.
            ChangeAmount(pressingDirection);

            yield return null;
        }

    }

    private void ChangeAmount(int amountChange) {

        // Example: quantity 5, Shift held, down pressed: 5 + (-1 × 10) = -5, which is then clamped
        // to 1. Up without Shift gives 6.
        itemStack.quantity += amountChange * (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift) ? 10 : 1);

        if (itemStack.quantity <= 0) {
            itemStack.quantity = 1;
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

    public void ClickChangeAmountUp() {
        // A plain click always adds 1 and ignores Shift.
        itemStack.quantity += 1;
        RefreshDetails();
    }

    public void ClickChangeAmountDown() {
        // Example: quantity 1 becomes 0 and is then reset to 1, so the floor holds for clicks too.
        itemStack.quantity -= 1;

        if (itemStack.quantity <= 0) {
            itemStack.quantity = 1;
        }

        RefreshDetails();
    }

    public void ClickChangeResourceType() {
        // The whole condition info is parked in the static field so the reopened edit window can
        // be given it again.
        EditVictoryConditionWindow.scenarioVictoryConditionInfo = fulfilSupplyTaskInfo;
        // The current window's parameters are captured before the selection window takes over,
        // then reused on reopen.
        EditVictoryConditionWindowParams windowParams = ((EditVictoryConditionWindow)MiroRix.UI.WindowManager.instance.GetCurrentWindow()).param;
        MiroRix.UI.WindowManager.instance.OpenWindow<SelectResourceTypeWindow>(new SelectResourceTypeWindow.SelectResourceTypeWindowParams() {
            onSelectResource = (ItemID id) => {
                // The lambda reads this row's itemStack field when a resource is picked and
                // overwrites its type id.
                itemStack.itemTypeId = id;
            },
            closeFunc = () => {
                MiroRix.UI.WindowManager.instance.OpenWindow<EditVictoryConditionWindow>(new EditVictoryConditionWindowParams {
                    scenarioVictoryConditionInfo = EditVictoryConditionWindow.scenarioVictoryConditionInfo,
                    timeLimitInMonths = windowParams.timeLimitInMonths,
                    victoryConditionGroups = windowParams.victoryConditionGroups,
                    timeLimitVictoryConditionGroups = windowParams.timeLimitVictoryConditionGroups
                });

                // The static is cleared after the reopen, since the new window's parameters
                // already carry the info.
                EditVictoryConditionWindow.scenarioVictoryConditionInfo = null;
            }
        });
    }

    public void ClickRemove() {
        // The parent row removes the stack from the info and redraws; with no subscriber, nothing
        // happens.
        if (onRemove != null) onRemove(itemStack);
    }
}
