/*
 * Edit row for a construct-building condition. It shows the amount, the building type and the
 * building age, which is hidden when the age is _NONE. The up and down clicks change the amount by
 * 1, with a floor of 1. The change-building click opens the building-type selection window. It
 * parks the info in the static EditVictoryConditionWindow.scenarioVictoryConditionInfo, and the
 * close callback reopens the edit window with that info and the saved parameters.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EditVictoryConstructBuildingConditionRowUI : EditVictoryConditionRowUI {

    public event Action<ScenarioVictoryConditionInfo> onSelect = null;

    public TextMeshProUGUI amountLbl;
    public TextMeshProUGUI typeLbl;
    public TextMeshProUGUI ageLbl;

    private ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo;
    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.constructBuildingsInfo = constructBuildingsInfo;

        // Each Init writes the bound info to the Unity log.
        Debug.LogFormat("constructBuildingsInfo: {0}", constructBuildingsInfo);

        RefreshDetails();
    }

    public override void Deactivate() {
        onSelect = null;
        this.victoryConditionInfos = null;
        this.constructBuildingsInfo = null;
        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    private void RefreshActive() {

        // The && short-circuits, so the casts run only on entries whose typeId is
        // Construct_Building.
        bool alreadyExists = victoryConditionInfos.Exists(_cond =>
                   _cond.typeId == ScenarioVictoryID.Construct_Building
           && ((ScenarioVictoryConstructBuildingsInfo)_cond).buildingAge == constructBuildingsInfo.buildingAge
           && ((ScenarioVictoryConstructBuildingsInfo)_cond).buildingTypeId == constructBuildingsInfo.buildingTypeId
        );

    }

    private void RefreshDetails() {

        amountLbl.text = constructBuildingsInfo.amount.ToString();

        bool isNoAge = constructBuildingsInfo.buildingAge == Age._NONE;
        // With no age set, the age label is hidden rather than showing an empty value.
        ageLbl.gameObject.SetActive(!isNoAge);

        // The text is still written while the label is hidden, so it is correct when a later age
        // makes it visible.
        ageLbl.text = string.Format("({0})", constructBuildingsInfo.buildingAge.ToName());
        typeLbl.text = constructBuildingsInfo.buildingTypeId.ToName();

        RefreshActive();
    }

    //================================
    // OnClicks
    //================================

    public void ClickChangeAmountUp() {
        constructBuildingsInfo.amount += 1;
        RefreshDetails();
    }

    public void ClickChangeAmountDown() {
        // Example: amount 1, down clicked: it becomes 0, which is at or below 0, so it is reset to
        // 1.
        constructBuildingsInfo.amount -= 1;

        if (constructBuildingsInfo.amount <= 0) {
            constructBuildingsInfo.amount = 1;
        }

        RefreshDetails();
    }

    public void ClickChangeBuilding() {
        // The info is put in the static field so the close callback can hand it to the reopened
        // edit window.
        EditVictoryConditionWindow.scenarioVictoryConditionInfo = constructBuildingsInfo;
        // The parameters are read while the edit window is still the current window, before the
        // selection window is opened. They are then reused when the edit window is reopened.
        EditVictoryConditionWindowParams windowParams = ((EditVictoryConditionWindow)MiroRix.UI.WindowManager.instance.GetCurrentWindow()).param;
        MiroRix.UI.WindowManager.instance.OpenWindow<SelectBuildingTypeWindow>(new SelectBuildingTypeWindowParams() {
            constructBuildingsInfo = constructBuildingsInfo,
            closeFunc = () => {
                MiroRix.UI.WindowManager.instance.OpenWindow<EditVictoryConditionWindow>(new EditVictoryConditionWindowParams {
                    scenarioVictoryConditionInfo = EditVictoryConditionWindow.scenarioVictoryConditionInfo,
                    timeLimitInMonths = windowParams.timeLimitInMonths,
                    victoryConditionGroups = windowParams.victoryConditionGroups,
                    timeLimitVictoryConditionGroups = windowParams.timeLimitVictoryConditionGroups
                });

                // The static is cleared only after the reopen, whose parameters already hold the
                // info.
                EditVictoryConditionWindow.scenarioVictoryConditionInfo = null;
            }
        });
    }
}
