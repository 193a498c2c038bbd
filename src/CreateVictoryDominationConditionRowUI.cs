/*
 * Victory-condition row for domination, addable only while no Domination condition is in the list.
 */
using System.Collections.Generic;
using I2.Loc;

public class CreateVictoryDominationConditionRowUI : CreateVictoryConditionRowUI {
    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryDominationInfo dominationInfo = null) {
        this.victoryConditionInfos = victoryConditionInfos;

        // The passed info, possibly null, is what onConfirm sends until an Add replaces it with a
        // new ScenarioVictoryDominationInfo.
        scenarioVictoryConditionInfo = dominationInfo;
        var isDomActive = victoryConditionInfos.Exists(_cond => _cond.typeId == ScenarioVictoryID.Domination);

        SetAddActive(!isDomActive);
        SetTitleActive(!isDomActive);
    }

    public override void Deactivate() {
        victoryConditionInfos = null;
        base.Deactivate();
    }

    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryDominationInfo();
    }
}
