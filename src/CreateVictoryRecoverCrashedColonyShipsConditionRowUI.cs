/*
 * Pooled "create" row for the recover-crashed-colony-ship victory condition. Init stores the
 * condition list and an optional existing info, and hides the add button and title when the list
 * already holds this type. GenVictoryCondition creates a new, empty info of this type.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateVictoryRecoverCrashedColonyShipsConditionRowUI : CreateVictoryConditionRowUI {

    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryRecoverCrashedColonyShipInfo crashedColonyShipInfo = null) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.scenarioVictoryConditionInfo = crashedColonyShipInfo;

        // An empty list gives false, so both the add button and the title are shown.
        bool alreadyExists = victoryConditionInfos.Exists(_cond => _cond.typeId == ScenarioVictoryID.Recover_Crashed_Colony_Ship);
        SetAddActive(!alreadyExists);
        SetTitleActive(!alreadyExists);
    }

    public override void Deactivate() {
        this.victoryConditionInfos = null;
        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    private void RefreshActive() {

        // Unlike Init, this re-check toggles only the add button and leaves the title as Init set
        // it.
        bool alreadyExists = victoryConditionInfos.Exists(_cond => _cond.typeId == ScenarioVictoryID.Recover_Crashed_Colony_Ship);

        SetAddActive(!alreadyExists);

    }

    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryRecoverCrashedColonyShipInfo();
    }
}
