/*
 * A pooled row showing one item group preset's icon. Click raises onClick with the row. Deactivate
 * drops all listeners so a reused row does not call its previous panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoItemSidePanelPresetRowUI : AssetPoolItem {
    public Button mainBtn;
    public Image iconImg;

    public ItemGroupPreset itemGroupPreset { get; private set; }

    public event Action<EntityInfoItemSidePanelPresetRowUI> onClick;

    public void Init(ItemGroupPreset itemGroupPreset) {
        this.itemGroupPreset = itemGroupPreset;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemGroupPreset.type);
    }

    public override void Deactivate() {
        onClick = null;

        base.Deactivate();
    }

    public void Click() {
        onClick?.Invoke(this);
    }
}
