/*
 * Victory-condition row for fulfilling a supply task. Add is always enabled, and each Add creates
 * a new ScenarioVictoryFulfilSupplyTaskInfo through the base class's GenVictoryCondition hook
 * before onAdd fires.
 */
using System.Collections.Generic;
using I2.Loc;

public class CreateVictoryFulfilSupplyTaskConditionRowUI : CreateVictoryConditionRowUI {
    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public event System.Action<ScenarioVictoryConditionInfo> onSelect;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos) {
        this.victoryConditionInfos = victoryConditionInfos;
        RefreshActive();
    }

    public override void Deactivate() {
        onSelect = null;
        base.Deactivate();
    }

    private void RefreshActive() {
        SetAddActive(true);
    }

    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryFulfilSupplyTaskInfo();
    }
}
