/*
 * Shows one pooled row per building type, in the local player's construction priority order, and
 * sends reorders as user commands. Draw always clears the pool before rebuilding, so activating,
 * refreshing and moving all produce a full fresh list. Rows go back through ClearRows on close and
 * when the game is uninitialised.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Panel listing the local player's building types in construction priority order, with rows that
/// move a type up or down.
/// </summary>
public class BuildingConstructionPriorityPanel : CorePanelUI {
    [Header("Content")]
    public Transform rowHolder;
    [Header("Help")]
    public Transform helpHolderTfm;

    private List<BuildingConstructionPriorityPanelRowUI> rows = new List<BuildingConstructionPriorityPanelRowUI>();
    private List<BuildingID> orderedBuildingTypes = new List<BuildingID>();

    public override void UnInitGame() {
        ClearRows();
        base.UnInitGame();
    }

    public override void Activate(float customRefreshDelay = -1f) {
        base.Activate(customRefreshDelay);
        Draw();
    }

    protected override void OpenHelp() {
        GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, Lexicon.HelpType.ConstructionPriorityPanel);
    }

    protected override void CloseHelp() {
        GameUI.instance.CloseTopLeftHelpPanel();
    }

    /// <summary>
    /// The index is clamped to 0 to 255 because the command carries it as a byte; for example, 300
    /// becomes 255 and -2 becomes 0. Draw then reads the player's priority list again.
    /// </summary>
    public void MoveItemType(BuildingID buildingTypeId, int newIndex) {
        Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(buildingTypeId, (byte)Mathf.Clamp(newIndex, 0, 255)), Player.me);
        Draw();
    }

    private void ClearRows() {
        // Resets every pooled row of this type. The rows list is cleared along with it so that it
        // holds no stale references.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<BuildingConstructionPriorityPanelRowUI>();
        rows.Clear();
    }

    private void Draw() {
        ClearRows();
        orderedBuildingTypes = Player.me.GetOrderedBuildingConstructionPrioritiesList();
        int max = orderedBuildingTypes.Count;
        for (int i = 0; i < max; ++i) {
            BuildingConstructionPriorityPanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<BuildingConstructionPriorityPanelRowUI>();
            row.Init(this);
            // Each row gets its index and the total count.
            row.CustomRefresh(orderedBuildingTypes[i], i, max);
            row.Activate(rowHolder, true);
            rows.Add(row);
        }
    }

    protected override void CustomRefresh() {
        Draw();
    }

    public override void Close() {
        ClearRows();
        base.Close();
    }
}
