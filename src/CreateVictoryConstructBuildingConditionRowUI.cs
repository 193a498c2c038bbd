/*
 * Victory-condition row for a building-construction goal whose Add button is always enabled, since
 * RefreshActive ignores the existing conditions.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;

public class CreateVictoryConstructBuildingConditionRowUI : CreateVictoryConditionRowUI {
    public TextMeshProUGUI amountLbl;
    public TextMeshProUGUI typeLbl;
    public TextMeshProUGUI ageLbl;

    private ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo;
    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public event System.Action<ScenarioVictoryConditionInfo> onSelect;

    /// <summary>
    /// A null constructBuildingsInfo is replaced by a new default instance, so the field is
    /// non-null after Init.
    /// </summary>
    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos, ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo = null) {
        this.victoryConditionInfos = victoryConditionInfos;
        this.constructBuildingsInfo = constructBuildingsInfo;

        if (this.constructBuildingsInfo == null) {
            this.constructBuildingsInfo = new ScenarioVictoryConstructBuildingsInfo();
        }

        RefreshActive();
    }

    public override void Deactivate() {
        onSelect = null;
        victoryConditionInfos = null;
        constructBuildingsInfo = null;
        base.Deactivate();
    }

    private void RefreshActive() {
        SetAddActive(true);
    }

    /// <summary>
    /// Each Add produces a fresh condition of one Monument_Small, independent of
    /// constructBuildingsInfo.
    /// </summary>
    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryConstructBuildingsInfo {
            amount = 1,
            buildingTypeId = BuildingID.Monument_Small
        };
    }
}
