/*
 * Lists the victory condition types offered by the caller and returns the chosen one through
 * confirmFunc before closing. A type that may appear only once is shown disabled if the caller's
 * existing conditions already include it.
 */
using System.Collections.Generic;
using System.Collections;

using MiroRix.UI;

public class SelectVictoryConditionTypeWindow : ProjectRomeWindow {
    public class SelectVictoryConditionTypeWindowParam : WindowParams {
        public List<ScenarioVictoryConditionInfo> existingVictoryConditionInfos;
        /// <summary>
        /// The types to list, in the order the rows are drawn.
        /// </summary>
        public List<ScenarioVictoryID> availableVictoryIds;
        public System.Action<ScenarioVictoryID> confirmFunc;
    }

    public UnityEngine.Transform rowHolderTfm;

    private SelectVictoryConditionTypeWindowParam param;
    private void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SelectVictoryConditionTypeRowUI>();
    }

    private void DrawRows() {

        ClearRows();

        // Only Domination and Cash_Money_Balance can be disabled here, and only when a condition
        // of the same type is already in existingVictoryConditionInfos. Every other type is always
        // enabled, and a null existing list enables all of them. For example, existing
        // [Domination] with available [Domination, Cash_Money_Balance] gives Domination disabled
        // and Cash_Money_Balance enabled.
        foreach (var victoryId in param.availableVictoryIds) {
            bool isEnabled = true;
            if (victoryId == ScenarioVictoryID.Domination) {
                if (param.existingVictoryConditionInfos != null) {
                    if (param.existingVictoryConditionInfos.Exists(cond => cond.typeId == ScenarioVictoryID.Domination)) {
                        isEnabled = false;
                    }
                }
            } else if (victoryId == ScenarioVictoryID.Cash_Money_Balance) {
                if (param.existingVictoryConditionInfos != null) {
                    if (param.existingVictoryConditionInfos.Exists(cond => cond.typeId == ScenarioVictoryID.Cash_Money_Balance)) {
                        isEnabled = false;
                    }
                }
            }

            SelectVictoryConditionTypeRowUI selectVictoryConditionTypeRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<SelectVictoryConditionTypeRowUI>();
            // The enabled flag goes to the row, which is still added to the list even when it is
            // disabled.
            selectVictoryConditionTypeRowUI.Init(victoryId, isEnabled);
            selectVictoryConditionTypeRowUI.Activate(rowHolderTfm, true);
            selectVictoryConditionTypeRowUI.onSelect += VictoryRowUIOnonSelect;
        }
    }

    private void VictoryRowUIOnonSelect(ScenarioVictoryID scenarioVictoryID) {
        param.confirmFunc?.Invoke(scenarioVictoryID);
        DoBack();
    }

    public override void FinaliseDestroy() {

        ClearRows();

        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters) {

        param = (SelectVictoryConditionTypeWindowParam)parameters;

        DrawRows();

        return base.ProcessOpen(parameters);
    }

    #region Actions
    protected override void OnRightClick() {
        DoBack();
    }

    private void DoBack() {
        CloseSelf();
    }
    #endregion

    #region UI Callbacks

    public void ClickClose() {
        DoBack();
    }
    #endregion
}
