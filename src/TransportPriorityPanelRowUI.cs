/*
 * Shows one item type in the transport priority list, with buttons that move it to the top, up
 * one, down one or to the bottom. CustomRefresh stores the item, its position and the row count
 * before redrawing. Each click passes a target index back to the panel that was set by Init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;

public class TransportPriorityPanelRowUI : AssetPoolItem {
    [Header("Header")]
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public Button allUpBtn;
    public Button upBtn;
    public Button downBtn;
    public Button allDownBtn;

    private ItemID itemTypeId;
    private int index;
    private int max;

    private TransportPriorityPanel panel;

    public void Init(TransportPriorityPanel panel) {
        this.panel = panel;
    }

    public override void Deactivate() {
        panel = null;
        base.Deactivate();
    }

    public void Refresh() {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
        titleLbl.text = itemTypeId.ToName();
        // The up buttons hide on the first row and the down buttons hide on the last. For example,
        // with max 3, index 0 shows only the down buttons and index 2 shows only the up buttons.
        allUpBtn.gameObject.SetActive(index > 0);
        upBtn.gameObject.SetActive(index > 0);
        allDownBtn.gameObject.SetActive(index < max - 1);
        downBtn.gameObject.SetActive(index < max - 1);
    }

    public void CustomRefresh(ItemID itemTypeId, int index, int max) {
        this.itemTypeId = itemTypeId;
        this.index = index;
        this.max = max;
        Refresh();
    }

    public void ClickMoveAllUp() {
        panel.MoveItemType(itemTypeId, 0);
    }

    public void ClickMoveUp() {
        panel.MoveItemType(itemTypeId, index - 1);
    }

    public void ClickMoveDown() {
        panel.MoveItemType(itemTypeId, index + 1);
    }

    public void ClickMoveAllDown() {
        panel.MoveItemType(itemTypeId, byte.MaxValue);
    }
}
