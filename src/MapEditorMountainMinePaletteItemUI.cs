/*
 * A pooled palette entry for one natural resource in mountain-mine painting that shows its icon
 * and codex name and reports itself through onSelect when its toggle turns on.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorMountainMinePaletteItemUI : AssetPoolItem
{
	public NaturalResourceID naturalResourceTypeId { get; private set; }

	public Action<MapEditorMountainMinePaletteItemUI> onSelect;

	public Toggle mainTgl;
	public Image iconImg;
	public TextMeshProUGUI nameLbl;

	public void Init(NaturalResourceID naturalResourceTypeId, bool isSelected)
	{
		this.naturalResourceTypeId = naturalResourceTypeId;
		// Setting isOn here can raise the toggle callback, but onSelect is still null at this
		// point (cleared on Deactivate, subscribed after Init), so no selection is reported.
		mainTgl.isOn = isSelected;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(naturalResourceTypeId);
		nameLbl.text = Game.instance.codex.GetItemByNaturalResourceId(naturalResourceTypeId).ToName();
	}

	public override void Deactivate()
	{
		// Cleared so a reused pooled item does not call a handler left by its previous owner.
		onSelect = null;
		base.Deactivate();
	}

	public void OnToggle(bool isOn)
	{
		if (isOn)
		{
			if(onSelect != null)
			{
				onSelect(this);
			}
		}
	}
}
