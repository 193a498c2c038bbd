/*
 * Victory-condition row for a cash balance goal; Add is offered only while the given list lacks a
 * Cash_Money_Balance condition.
 */
using System.Collections.Generic;
using I2.Loc;

public class CreateVictoryCashMoneyBalanceConditionRowUI : CreateVictoryConditionRowUI {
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

    /// <summary>
    /// Checked once, in Init; later changes to the list do not update the button.
    /// </summary>
    private void RefreshActive() {
        var isActive = victoryConditionInfos.Exists(_cond => _cond.typeId == ScenarioVictoryID.Cash_Money_Balance);
        SetAddActive(!isActive);
    }

    /// <summary>
    /// Called by the base class on Add just before onAdd, so each click hands out a new info
    /// object.
    /// </summary>
    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryCashMoneyBalanceInfo();
    }
}
