/*
 * Pooled "create" row for the most-cash-money victory condition. Init stores the scenario's
 * condition list and an optional existing info, then hides the add button and title once a
 * condition of this type is in the list. GenVictoryCondition fills the base field with a new,
 * empty info of this type.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateVictoryMostCashMoneyConditionRowUI : CreateVictoryConditionRowUI {

    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryMostCashMoneyInfo dominationInfo = null) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.scenarioVictoryConditionInfo = dominationInfo;

        // The check goes by typeId only, so one condition of this type is enough to hide both
        // parts.
        bool alreadyExists = victoryConditionInfos.Exists(_cond => _cond.typeId == ScenarioVictoryID.Most_Cash_Money);
        SetAddActive(!alreadyExists);
        SetTitleActive(!alreadyExists);
    }

    public override void Deactivate() {
        this.victoryConditionInfos = null;
        base.Deactivate();
    }

    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryMostCashMoneyInfo();
    }
}
