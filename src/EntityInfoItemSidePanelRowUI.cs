/*
 * A pooled, clickable row for one item type with three visual states: disabled, selected and
 * unselected. A panel sets it up with Init, listens to onClick and decides the selection itself,
 * then pushes the result back with SetToggled. Deactivate clears the listeners and the toggle so
 * the pooled row starts fresh.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoItemSidePanelRowUI : AssetPoolItem {
    public Button mainBtn;
    public Image iconImg;

    public GameObject unselectedGrp;
    public GameObject selectedGrp;
    public GameObject disabledGrp;

    public ItemID itemTypeId { get; private set; }
    public bool isEnabled { get; private set; }
    bool isToggled;
    bool isSettingToggles;

    public event Action<EntityInfoItemSidePanelRowUI> onClick;

    public void Init(ItemID itemTypeId, bool isEnabled) {
        this.itemTypeId = itemTypeId;
        this.isEnabled = isEnabled;
        mainBtn.interactable = isEnabled;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        Refresh();
    }

    public override void Deactivate() {
        onClick = null;
        isToggled = false;

        base.Deactivate();
    }

    public void SetToggled(bool isToggled) {
        // A disabled row ignores toggling and always shows the disabled group.
        if (!isEnabled) {
            return;
        }

        this.isToggled = isToggled;
        Refresh();
    }

    void Refresh() {
        // Exactly one of the three groups is active for any combination of the two flags.
        disabledGrp.SetActive(!isEnabled);
        selectedGrp.SetActive(isEnabled && isToggled);
        unselectedGrp.SetActive(isEnabled && !isToggled);
    }

    public void Click() {
        onClick?.Invoke(this);
    }
}
