/*
 * Shows one pooled row per entry in Techs.availableTechs inside rowHolder and wires the header's
 * help and close buttons. Activate and Close both go through ClearRows, so every draw starts from
 * an empty row list and closing hands the rows back to the asset pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TechPanel : CorePanelUI {

    #region Public Variables
    [Header("Header")]
    public Button helpBtn;
    public Button closeBtn;
    public Text titleLbl;
    [Header("Content")]
    public Transform rowHolder;
    #endregion

    private List<TechPanelRowUI> rows = new List<TechPanelRowUI>();

    Coroutine refreshCo;

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so each enable leaves exactly one handler
    /// per button.
    /// </summary>
    void OnEnable() {
        helpBtn.onClick.AddListener(DoHelp);
        closeBtn.onClick.AddListener(Close);
    }

    void OnDisable() {
        helpBtn.onClick.RemoveListener(DoHelp);
        closeBtn.onClick.RemoveListener(Close);
    }

    void DoHelp() {
        string title = "";
        string text = "";
        Lexicon.GetHelp(Lexicon.HelpType.TECH_PANEL, out title, out text);
    }

    /// <summary>
    /// The customRefreshDelay argument is not used; the base panel is always given 1f, after the
    /// rows are drawn.
    /// </summary>
    public override void Activate(float customRefreshDelay = -1f) {
        Draw();
        base.Activate(1f);
    }

    /// <summary>
    /// Returns rows through the pool manager's ResetItems for this row type, then drops the local
    /// references.
    /// </summary>
    void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<TechPanelRowUI>();
        rows.Clear();
    }
    private void Draw() {
        ClearRows();
        int count = Techs.availableTechs.Count;
        for(int i = 0; i < count; i++) {
            TechPanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<TechPanelRowUI>();
            TechInfo info = Techs.availableTechs[i];
            row.Init(info);
            row.Activate(rowHolder, true);
            rows.Add(row);
        }
    }

    protected override void CustomRefresh() {
        int count = rows.Count;
        for(int i = 0; i < count; i++) {
        }
    }

    public override void Close() {
        ClearRows();
        base.Close();
    }

}
