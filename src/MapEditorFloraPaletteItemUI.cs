/*
 * A pooled, toggleable palette entry for one flora type. It shows the type's icon and name and
 * reports itself through onSelect when switched on.
 */
using UnityEngine;
using TMPro;
using System;
using I2.Loc;
using UnityEngine.UI;

public class MapEditorFloraPaletteItemUI : AssetPoolItem
{
    public Action<MapEditorFloraPaletteItemUI> onSelect;

    // Assigned via prefab
    public Toggle mainTgl;
    public Image iconImg;
    public TextMeshProUGUI nameLbl;

    public FloraID floraTypeId { get; private set; }
    

    /*
     * METHODS
     */
    public void Init(FloraID floraTypeId, bool isSelected)
    {
        this.floraTypeId = floraTypeId;
        
        mainTgl.isOn = isSelected;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(floraTypeId);
        nameLbl.text = floraTypeId.ToName();
    }

    public override void Deactivate()
    {
        // Clearing here stops handlers from stacking when the pool hands this item to a new owner.
        onSelect = null;

        base.Deactivate();
    }

    /*
     * EVENTS
     */
    public void OnToggle(bool isOn)
    {
        // Only switching on reports, so the entry a toggle group switches off stays silent.
        if (isOn)
        {
            onSelect?.Invoke(this);
        }
    }
}
