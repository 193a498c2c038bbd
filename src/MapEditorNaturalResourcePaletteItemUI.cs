/*
 * A pooled palette entry for one natural resource that shows its icon and codex name and calls
 * onSelect with itself only when its toggle turns on, never on turning off.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorNaturalResourcePaletteItemUI : AssetPoolItem
{
	public NaturalResourceID naturalResourceTypeId { get; private set; }

	public Action<MapEditorNaturalResourcePaletteItemUI> onSelect;

	public Toggle mainTgl;
	public Image iconImg;
	public TextMeshProUGUI nameLbl;

	public void Init(NaturalResourceID naturalResourceTypeId, bool isSelected)
	{
		this.naturalResourceTypeId = naturalResourceTypeId;
		// Because onSelect is null during Init, this initial assignment cannot report a selection
		// even if the toggle raises its change event.
		mainTgl.isOn = isSelected;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(naturalResourceTypeId);
		nameLbl.text = Game.instance.codex.GetItemByNaturalResourceId(naturalResourceTypeId).ToName();
	}

	public override void Deactivate()
	{
		// Dropping the handler keeps a pooled entry from calling back into a panel that no longer
		// owns it.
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
