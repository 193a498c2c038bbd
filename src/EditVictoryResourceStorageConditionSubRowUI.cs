/*
 * Sub-row that edits the item type and amount of a resource-storage condition. It shows the
 * amount, an icon and the type name. Held up and down buttons step the amount once at once, then
 * every frame after 0.5 s, through a coroutine on CoreManager. A step is 1, or 10 with Shift. The
 * click handlers step by 1, and the amount never falls below 1. Changing the type goes through the
 * resource selection window and the static EditVictoryConditionWindow field, then reopens the edit
 * window.
 */
using MiroRix.UI;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditVictoryResourceStorageConditionSubRowUI : AssetPoolItem {

    public event Action<ItemStack> onRemove = null;

    public TextMeshProUGUI amountLbl;
    public Image iconImg;
    public TextMeshProUGUI typeLbl;

    private ScenarioVictoryResourceStorageInfo resourceStorageInfo;
    /// <summary>
    /// This holds +1 or -1 while a button is held and 0 when idle; the repeat loop reads it.
    /// </summary>
    private int pressingDirection;
    private Coroutine pressingCoroutine = null;

    public void Init(ScenarioVictoryResourceStorageInfo resourceStorageInfo) {
        this.resourceStorageInfo = resourceStorageInfo;

        RefreshDetails();
    }

    public override void Deactivate() {
        onRemove = null;
        this.resourceStorageInfo = null;
        pressingDirection = 0;

        // The coroutine is hosted on CoreManager, so pooling this row does not stop it on its own.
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

        amountLbl.text = resourceStorageInfo.amount.ToString();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(resourceStorageInfo.itemTypeId);
        typeLbl.text = resourceStorageInfo.itemTypeId.ToName();

        RefreshActive();
    }

    //================================
    // Change Amount
    //================================

    void StartPressChange(int direction) {
        pressingDirection = direction;
        // This immediate step lets a single short press change the amount.
        ChangeAmount(direction);

        // Restarting rather than stacking keeps a single repeat coroutine alive.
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
        // A half-second wait before the per-frame repeat lets a click count as one step.
        yield return new WaitForSeconds(0.5f);

        while (true) {

            ChangeAmount(pressingDirection);

            yield return null;
        }

    }

    private void ChangeAmount(int amountChange) {

        // Example: amount 3, Shift held, up pressed: 3 + 10 = 13. Down without Shift from 1 gives
        // 0, which the next check resets to 1.
        resourceStorageInfo.amount += amountChange * (Input.GetKey(KeyCode.RightShift)|| Input.GetKey(KeyCode.LeftShift) ? 10 : 1);

        if (resourceStorageInfo.amount <= 0) {
            resourceStorageInfo.amount = 1;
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
        // A plain click adds 1 and ignores Shift.
        resourceStorageInfo.amount += 1;
        RefreshDetails();
    }

    public void ClickChangeAmountDown() {
        // The same floor of 1 applies as in ChangeAmount.
        resourceStorageInfo.amount -= 1;

        if (resourceStorageInfo.amount <= 0) {
            resourceStorageInfo.amount = 1;
        }

        RefreshDetails();
    }

    public void ClickChangeResourceType() {
        // The info is stored in the static field so the selection callback and the reopened edit
        // window can reach it.
        EditVictoryConditionWindow.scenarioVictoryConditionInfo = resourceStorageInfo;
        // The parameters are read while the edit window is still current, and passed back on
        // reopen.
        EditVictoryConditionWindowParams windowParams = ((EditVictoryConditionWindow)MiroRix.UI.WindowManager.instance.GetCurrentWindow()).param;
        MiroRix.UI.WindowManager.instance.OpenWindow<SelectResourceTypeWindow>(new SelectResourceTypeWindow.SelectResourceTypeWindowParams() {
            onSelectResource = (ItemID id) => {
                ((ScenarioVictoryResourceStorageInfo)EditVictoryConditionWindow.scenarioVictoryConditionInfo).itemTypeId = id;
            },
            closeFunc = () => {
                // The reopened edit window receives the same info that the selection callback
                // updated.
                MiroRix.UI.WindowManager.instance.OpenWindow<EditVictoryConditionWindow>(new EditVictoryConditionWindowParams {
                    scenarioVictoryConditionInfo = EditVictoryConditionWindow.scenarioVictoryConditionInfo,
                    timeLimitInMonths = windowParams.timeLimitInMonths,
                    victoryConditionGroups = windowParams.victoryConditionGroups,
                    timeLimitVictoryConditionGroups = windowParams.timeLimitVictoryConditionGroups
                });

                // The static is cleared after the reopen, since the new window's parameters
                // already hold the info.
                EditVictoryConditionWindow.scenarioVictoryConditionInfo = null;
            }
        });
    }
}
