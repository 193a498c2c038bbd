/*
 * Represents one water content type as a pooled palette entry: it shows the type's icon and name,
 * and reports itself through onSelect when its toggle turns on.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorWaterContentPaletteItemUI : AssetPoolItem
{
    public Action<MapEditorWaterContentPaletteItemUI> onSelect;

    public Toggle mainTgl;
    public Image iconImg;
    public TextMeshProUGUI nameLbl;

    public WaterContentID waterContentTypeId { get; private set; }

    /// <summary>
    /// When the panel builds its rows, Init runs before onSelect is attached, so setting isOn here
    /// reaches no handler.
    /// </summary>
    public void Init(WaterContentID waterContentTypeId, bool isSelected)
    {
        this.waterContentTypeId = waterContentTypeId;

        mainTgl.isOn = isSelected;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(waterContentTypeId);
        nameLbl.text = waterContentTypeId.ToName();
    }

    /// <summary>
    /// The callback is dropped before pooling so a reused item does not call earlier subscribers.
    /// </summary>
    public override void Deactivate()
    {
        onSelect = null;

        base.Deactivate();
    }

    public void OnToggle(bool isOn)
    {
        if (isOn && onSelect != null)
        {
            onSelect(this);
        }
    }
}
