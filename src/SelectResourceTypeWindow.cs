/*
 * Lists the resource types a user can pick from and reports the chosen ItemID through
 * onSelectResource before closing. Callers can hide specific items by passing
 * ignoreItemTypeIdHash.
 */
using System.Collections.Generic;
using System.Collections;
using MiroRix.UI;

public class SelectResourceTypeWindow : ProjectRomeWindow {
    public class SelectResourceTypeWindowParams : WindowParams {
        public System.Action<ItemID> onSelectResource;
        /// <summary>
        /// Items to leave out of the list. If this is null, nothing is skipped.
        /// </summary>
        public HashSet<ItemID> ignoreItemTypeIdHash;
    }

    public UnityEngine.Transform rowHolderTfm;

    private SelectResourceTypeWindowParams param;
    private void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<SelectResourceTypeRowUI>();
    }

    private void DrawRows() {

        ClearRows();

        // Outside a running game (main menu) a fresh Codex is built. Otherwise the game's codex is
        // used.
        Codex codex;
        if (CoreManager.instance.mode == CoreManager.Mode.MAIN_MENU) {
            codex = new Codex();
            codex.Init();
        } else {
            codex = Game.instance.codex;
        }

        foreach (var info in codex.GetAlphabeticalResources()) {
            // Only available items outside the NON_GAME category are listed, minus any named in
            // the ignore set.
            if (info.isAvailable && info.category != Item.Category.NON_GAME) {

                if (param.ignoreItemTypeIdHash != null) {
                    if (param.ignoreItemTypeIdHash.Contains(info.typeId)) {
                        continue;
                    }
                }

                SelectResourceTypeRowUI selectResourceTypeRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<SelectResourceTypeRowUI>();
                selectResourceTypeRowUI.Init(info.typeId);
                selectResourceTypeRowUI.Activate(rowHolderTfm, true);
                selectResourceTypeRowUI.onSelect += VictoryRowUIOnonSelect;
            }
        }
    }

    private void VictoryRowUIOnonSelect(ItemID itemTypeId) {
        // The callback is optional. The window closes either way.
        param.onSelectResource?.Invoke(itemTypeId);
        DoBack();
    }

    public override void FinaliseDestroy() {

        ClearRows();

        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters) {

        param = (SelectResourceTypeWindowParams)parameters;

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
