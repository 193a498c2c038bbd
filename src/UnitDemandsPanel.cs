/*
 * Lists the local player's unit demands as pooled rows under rowHolder. The rows are rebuilt from
 * scratch each time the panel's custom refresh runs and are returned to the pool on close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;

public class UnitDemandsPanel : CorePanelUI {
    [Header("Header")]
    public Button closeBtn;
    public Text titleLbl;
    [Header("Content")]
    public Transform rowHolder;

    private List<UnitDemandsPanelRowUI> rows = new List<UnitDemandsPanelRowUI>();

    public override void Activate(float customRefreshDelay = -1) {
        // Any delay passed in is ignored, and the base is always given 1.
        base.Activate(1);
    }

    private void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<UnitDemandsPanelRowUI>();
        rows.Clear();
    }

    private void Draw() {
        ClearRows();
        var list = Player.me.GetUnitDemands();
        int max = list.Count;
        for (int i = 0; i < max; ++i) {
            UnitDemandsPanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<UnitDemandsPanelRowUI>();
            row.Init(list[i]);
            // The rows are only parented here; Activate is not called on them, unlike the
            // transport priority rows.
            row.transform.SetParent(rowHolder);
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
