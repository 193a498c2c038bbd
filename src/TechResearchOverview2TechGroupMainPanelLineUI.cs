using UnityEngine;

/// <summary>
/// One connecting line of the research grid, placed and sized in grid cells; a line of no height
/// (or no width) is drawn at the line thickness.
/// </summary>
public class TechResearchOverview2TechGroupMainPanelLineUI : AssetPoolItem {

    #region Public variables
    public RectTransform mainTfm;
    public float cellSize = 20f;
    public float thickness = 4f;
    #endregion

    public void Init(TechGridLine gridLine) {
        mainTfm.anchoredPosition = new Vector2(gridLine.x * cellSize, gridLine.y * cellSize);
        mainTfm.sizeDelta = new Vector2(Mathf.Max(gridLine.width * cellSize, thickness), Mathf.Max(gridLine.height * cellSize, thickness));
    }
}
