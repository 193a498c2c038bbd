/*
 * Lists the flora types in the Special category and reports the one picked through the params'
 * onConfirm callback. The window then closes.
 */
using MiroRix.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelectEntityTypeWindowParams : WindowParams {
    public System.Action<EntityInfo.Type, int> onConfirm;
}

public class SelectEntityTypeWindow : ProjectRomeWindow {
    public Transform rowHolderTfm;

    private SelectEntityTypeWindowParams param;
    private void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SelectEntityTypeRowUI>();
    }

    private void DrawRows() {

        ClearRows();

        // A new Codex is always built and initialised here, whatever mode the game is in.
        Codex codex = new Codex();
        codex.Init();

        foreach (var info in codex.GetFloras()) {
            if (info.category == Flora.Category.Special) {
                SelectEntityTypeRowUI selectEntityTypeRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<SelectEntityTypeRowUI>();
                // The row carries both the entity kind and its type id as an int, and selection
                // passes the two back unchanged.
                selectEntityTypeRowUI.Init(info.type, (int)info.typeId);
                selectEntityTypeRowUI.Activate(rowHolderTfm, true);
                selectEntityTypeRowUI.onSelect += VictoryRowUIOnonSelect;
            }
        }
    }

    private void VictoryRowUIOnonSelect(EntityInfo.Type entityType, int entityTypeId) {
        // A missing onConfirm is skipped, and the window still closes.
        param.onConfirm?.Invoke(entityType, entityTypeId);
        DoBack();
    }

    public override void FinaliseDestroy() {

        ClearRows();

        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters) {

        param = (SelectEntityTypeWindowParams)parameters;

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
