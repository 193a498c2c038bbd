/*
 * Lets the user pick a building type, and where a building has several ages, a specific age, for a
 * construct-buildings victory condition. The choice is written into the params object that opened
 * the window, and then the window closes.
 */
using System.Collections;
using UnityEngine;
using MiroRix.UI;

public class SelectBuildingTypeWindowParams : WindowParams {
    public ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo;

    public SelectBuildingTypeWindowParams() {
    }
}

public class SelectBuildingTypeWindow : ProjectRomeWindow {
    public Transform rowHolderTfm;

    private SelectBuildingTypeWindowParams param;
    private void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SelectBuildingTypeRowUI>();
    }

    private void DrawRows() {

        ClearRows();

        // The main menu has no running Game, so a fresh Codex is built and initialised there. In
        // other modes the game's own codex is used.
        Codex codex;
        if (CoreManager.instance.mode == CoreManager.Mode.MAIN_MENU) {
            codex = new Codex();
            codex.Init();
        } else {
            codex = Game.instance.codex;
        }

        foreach (var info in codex.GetAlphabeticalBuildings()) {
            // Only available buildings are listed, and the None id is always skipped.
            if (info.isAvailable && info.typeId != BuildingID.None) {
                foreach (var kvp in info.ageComponentsDict) {
                    SelectBuildingTypeRowUI selectBuildingTypeRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<SelectBuildingTypeRowUI>();

                    // A building with several age entries gets one row per age, each tagged with
                    // its key. A building with a single entry gets one row with Age._NONE. For
                    // example, three entries give three age-specific rows, while one entry gives a
                    // single row with no age.
                    if (info.ageComponentsDict.Count > 1) {
                        selectBuildingTypeRowUI.Init(new BuildingAge(info.typeId, kvp.Key));
                    } else {
                        selectBuildingTypeRowUI.Init(new BuildingAge(info.typeId, Age._NONE));
                    }
                    selectBuildingTypeRowUI.Activate(rowHolderTfm, true);
                    selectBuildingTypeRowUI.onSelect += VictoryRowUIOnonSelect;
                }
            }
        }
    }

    private void VictoryRowUIOnonSelect(BuildingAge buildingAge) {
        // The selection is stored directly in the params' constructBuildingsInfo rather than
        // returned through a callback.
        param.constructBuildingsInfo.buildingTypeId = buildingAge.buildingTypeId;
        param.constructBuildingsInfo.buildingAge = buildingAge.age;
        DoBack();
    }

    public override void FinaliseDestroy() {

        ClearRows();

        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters) {

        param = (SelectBuildingTypeWindowParams)parameters;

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
