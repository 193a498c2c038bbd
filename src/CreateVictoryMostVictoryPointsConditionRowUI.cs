/*
 * Pooled "create" row for the most-victory-points victory condition. Init keeps the condition list
 * and an optional existing info, then shows the add button and title only while no condition with
 * this typeId is in the list. GenVictoryCondition supplies a new, empty info of this type.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateVictoryMostVictoryPointsConditionRowUI : CreateVictoryConditionRowUI {

    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryMostVictoryPointsInfo dominationInfo = null) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.scenarioVictoryConditionInfo = dominationInfo;

        // This reads the list once, at Init; the result is not updated until Init is called again.
        bool alreadyExists = victoryConditionInfos.Exists(_cond => _cond.typeId == ScenarioVictoryID.Most_Victory_Points);
        SetAddActive(!alreadyExists);
        SetTitleActive(!alreadyExists);
    }

    public override void Deactivate() {
        this.victoryConditionInfos = null;
        base.Deactivate();
    }

    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryMostVictoryPointsInfo();
    }
}
