/*
 * The natural-resource painting palette. It draws one pooled toggle entry for each resource in the
 * codex inside a single toggle group, and pre-selects the one matching
 * InputGodPaintNaturalResourcesState. It then sends the user's choice back to that state. Activate
 * and the handlers cast the current input state to that type, so they assume that painting mode is
 * active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorNaturalResourcesPanelUI : BaseMonoBehaviour
{
	public Transform itemHolder;
	public ToggleGroup toggleGrp;

	List<NaturalResourceInfo> naturalResources;
	bool isExternalSet = false;

	public void Activate()
	{		
		// Cached list used both to draw entries and, in OnTypeChanged, to turn an index into a
		// resource id.
		naturalResources = Game.instance.codex.GetNaturalResources();

		DrawItems();

		this.gameObject.SetActive(true);
	}

	private void OnEnable()
	{
		InputGodPaintNaturalResourcesState.onNaturalResourceTypeChanged += InputGodPaintNaturalResourcesState_onFloraTypeChanged;
	}

	private void OnDisable()
	{
		InputGodPaintNaturalResourcesState.onNaturalResourceTypeChanged -= InputGodPaintNaturalResourcesState_onFloraTypeChanged;
	}


	void ClearItems()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorNaturalResourcePaletteItemUI>();
	}

	void DrawItems()
	{
		ClearItems();

		NaturalResourceID naturalResourceTypeId = (InputManager.instance.currentInputState as InputGodPaintNaturalResourcesState).currentNaturalResourceTypeId;

		foreach (NaturalResourceInfo naturalResourceInfo in naturalResources)
		{
			MapEditorNaturalResourcePaletteItemUI itemUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorNaturalResourcePaletteItemUI>();
			itemUI.mainTgl.group = toggleGrp;
			// Init before subscribing, so the starting toggle value does not trigger OnSelectItem.
			itemUI.Init(naturalResourceInfo.typeId, naturalResourceInfo.typeId == naturalResourceTypeId);
			itemUI.onSelect += OnSelectItem;
			itemUI.Activate(itemHolder, true);
		}
	}

	void OnSelectItem(MapEditorNaturalResourcePaletteItemUI itemUI)
	{
		(InputManager.instance.currentInputState as InputGodPaintNaturalResourcesState).ChangeNaturalResource(itemUI.naturalResourceTypeId);		
	}
	
	void InputGodPaintNaturalResourcesState_onFloraTypeChanged(NaturalResourceID natRes)
	{
		isExternalSet = true;
		isExternalSet = false;
	}

	/// <summary>
	/// value is an index into naturalResources, so it must be below its count; nothing is sent
	/// while isExternalSet is true.
	/// </summary>
	public void OnTypeChanged(int value)
	{
		if (!isExternalSet)
		{
			(InputManager.instance.currentInputState as InputGodPaintNaturalResourcesState).ChangeNaturalResource(naturalResources[value].typeId);
		}
	}
}
