/*
 * A pooled, toggleable palette entry for one colour range. Its two icon halves show the range's
 * min and max colours, and switching its toggle on reports the item through onSelect.
 */
using UnityEngine;
using TMPro;
using System;
using I2.Loc;
using UnityEngine.UI;

public class MapEditorColourRangePaletteItemUI : AssetPoolItem
{
    public Action<MapEditorColourRangePaletteItemUI> onSelect;

    // Assigned via prefab
    public Toggle mainTgl;
    public Image iconHalf1Img;
    public Image iconHalf2Img;
    public TextMeshProUGUI nameLbl;

    public ColourRange colourRange { get; private set; }
    

    /*
     * METHODS
     */
    public void Init(ColourRange colourRange, bool isSelected)
    {
        this.colourRange = colourRange;
        
        mainTgl.isOn = isSelected;
        iconHalf1Img.color = colourRange.minCol;
        iconHalf2Img.color = colourRange.maxCol;
        nameLbl.text = Lexicon.GetName(colourRange.id);
    }

    public override void Deactivate()
    {
        // Owners add handlers with += on each draw, so clearing here stops a reused pooled item
        // from calling an earlier owner.
        onSelect = null;

        base.Deactivate();
    }

    /*
     * EVENTS
     */
    public void OnToggle(bool isOn)
    {
        // Switch-off events from a toggle group are ignored, so only the newly selected item
        // reports.
        if (isOn)
        {
            onSelect?.Invoke(this);
        }
    }
}
