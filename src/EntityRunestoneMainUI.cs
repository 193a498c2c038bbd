/*
 * Shows a runestone's victory-point progress. Init stores the runestone and measures the usable
 * bar width. Refresh sets the status text and scales the bar to that width times the point
 * progress. Close drops the runestone, so Refresh must not run again until the next Init.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityRunestoneMainUI : EntitySubInfoUI {
    public Image progressBar;
    public TextMeshProUGUI progressLbl;
    public TextMeshProUGUI progressPercentLbl;
    public GameObject progressGrp;
    List<EntityBuildingGenericItemProgressRowUI> rows = new List<EntityBuildingGenericItemProgressRowUI>();

    Runestone runestone;
    float maxBarWidth;

    #region Main
    public void Init(Runestone runestone) {
        this.runestone = runestone;
        // The bar's full width is its parent's width minus padding on both sides, e.g. a parent
        // 212 wide gives 200.
        maxBarWidth = (progressBar.rectTransform.parent as RectTransform).sizeDelta.x - (2.0f * 6.0f); // 2.0f * 6.0f is the space padding

        Open();
    }

    public override void Refresh() {
        float progress = 0.0f;
        // With no controlling player, progress stays 0, so the bar shrinks to zero width and only
        // the unclaimed text shows.
        if (runestone.controllingPlayer == null) {
            progressPercentLbl.text = "";
            progressLbl.text = LocalizationManager.GetTranslation("Runestone_Unclaimed");
        } else {
            progress = runestone.GetPointProgress();
            progressBar.color = ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY;

            // A progress of 0.456 rounds to "46%"; a negative value leaves the label blank.
            progressPercentLbl.text = progress < 0.0f ? "" : Mathf.RoundToInt(progress * 100).ToString() + "%";
            int pointsPerCycle = runestone.GetInfo().pointsPerCycle;
            progressLbl.text = pointsPerCycle == 1 ? LocalizationManager.GetTranslation("Runestone_GeneratingVictoryPoint") : LocalizationManager.GetTranslation("Runestone_GeneratingVictoryPoints").FormatString(pointsPerCycle);
        }
        Vector2 sizeDelta = progressBar.rectTransform.sizeDelta;
        // Width scales linearly with progress, e.g. 0.45 of a 200-wide bar gives 90.
        sizeDelta.x = maxBarWidth * progress;
        progressBar.rectTransform.sizeDelta = sizeDelta;
    }

    public override void Close() {
        base.Close();
        runestone = null;
    }
    #endregion
}
