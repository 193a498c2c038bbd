/*
 * One row of a construction priority list, showing a building type's name and arrow buttons that
 * ask the owning panel to move that type. Init must set the panel before any click, and
 * CustomRefresh supplies the type, its position and the list length, which decide which arrows
 * appear.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingConstructionPriorityPanelRowUI : AssetPoolItem {
    [Header("Header")]
    public TextMeshProUGUI titleLbl;
    public Button allUpBtn;
    public Button upBtn;
    public Button downBtn;
    public Button allDownBtn;


    BuildingID buildingTypeId;
    int index;
    int max;

    BuildingConstructionPriorityPanel panel;


    public void Init(BuildingConstructionPriorityPanel panel) {
        this.panel = panel;
    }

    public override void Deactivate() {
        panel = null;

        base.Deactivate();
    }

    /// <summary>
    /// Up arrows show only below the top row and down arrows only above the last one. With max 3,
    /// index 0 hides both up buttons and index 2 hides both down buttons.
    /// </summary>
    public void Refresh() {
        titleLbl.text = buildingTypeId.ToName();
        allUpBtn.gameObject.SetActive(index > 0);
        upBtn.gameObject.SetActive(index > 0);
        allDownBtn.gameObject.SetActive(index < max - 1);
        downBtn.gameObject.SetActive(index < max - 1);
    }

    public void CustomRefresh(BuildingID buildingTypeId, int index, int max) {
        this.buildingTypeId = buildingTypeId;
        this.index = index;
        this.max = max;

        Refresh();
    }

    public void ClickMoveAllUp() {
        panel.MoveItemType(buildingTypeId, 0);
    }

    public void ClickMoveUp() {
        panel.MoveItemType(buildingTypeId, index - 1);
    }

    public void ClickMoveDown() {
        panel.MoveItemType(buildingTypeId, index + 1);
    }

    public void ClickMoveAllDown() {
        panel.MoveItemType(buildingTypeId, 255);
    }
}
