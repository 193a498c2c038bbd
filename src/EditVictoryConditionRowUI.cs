/*
 * Base for pooled rows that edit a victory condition. It holds the info being edited and passes it
 * to onConfirm subscribers when the confirm button is clicked. Deactivate drops subscribers and
 * the info before the item goes back to the pool.
 */
using System;
using TMPro;
using UnityEngine;

public class EditVictoryConditionRowUI : AssetPoolItem {

    public event Action<ScenarioVictoryConditionInfo> onConfirm = null;

    public GameObject infoConfirmButtonGrp;
    public GameObject infoConfirmDisabledGrp;


    protected ScenarioVictoryConditionInfo scenarioVictoryConditionInfo;

    public override void Deactivate() {

        onConfirm = null;
        // Clearing the info means a reused row cannot confirm the condition of its previous use.
        this.scenarioVictoryConditionInfo = null;

        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    void DoConfirm() {
        // With no subscribers, a confirm click does nothing.
        if (onConfirm != null) onConfirm(scenarioVictoryConditionInfo);
    }

    //================================
    // OnClicks
    //================================

    public void ClickConfirm() {
        DoConfirm();
    }
}
