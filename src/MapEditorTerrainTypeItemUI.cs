/*
 * Pooled list item that shows one terrain's localized name, its colour from the global colour
 * table and a selected marker, and reports clicks through onSelect with itself as the argument.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

public class MapEditorTerrainTypeItemUI : AssetPoolItem
{
	//Declarations
	public Action<MapEditorTerrainTypeItemUI> onSelect;
	public Image iconImg;
	public TextMeshProUGUI nameLbl;
	public GameObject selectedGrp;

	//Properties...
	public TerrainId terrainId
	{
		get; private set;
	}

	//Methods
	public void Init(TerrainId terrainId, bool isSelected)
	{
		this.terrainId = terrainId;
		nameLbl.text = Lexicon.GetName(terrainId);

		Color colourRGB;
		// With no table entry, the icon keeps the colour it already had.
		if (ResourceSingleton<GlobalAssetManager>.Instance.terrainColourDict.TryGetValue(terrainId, out colourRGB))
			iconImg.color = colourRGB;

		SetSelected(isSelected);
	}

	public override void Deactivate()
	{
		// Cleared before going back to the pool, so a reused item cannot call a previous owner's
		// handler.
		onSelect = null;
		base.Deactivate();
	}

	public void SetSelected(bool isSelected)
	{
		selectedGrp.SetActive(isSelected);
	}

	//Signals
	public void Click()
	{
		if (onSelect != null)
			onSelect(this);
	}
}
