/*
 * A palette panel for painting mountain mines. It fills one toggle group with a pooled entry for
 * each natural resource from the codex, and another with an entry for each rock colour range. The
 * entries that match the current input state start selected. Selections are forwarded to
 * InputGodPaintMountainMineState. Every cast assumes the current input state is that type, so
 * Activate must only run while that painting mode is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorMountainMinesPanelUI : BaseMonoBehaviour
{
	public Transform natResItemHolder;
	public ToggleGroup natResToggleGrp;

	public Transform envItemHolder;
	public ToggleGroup envToggleGrp;

	List<NaturalResourceInfo> naturalResources;
	bool isExternalSet = false;

	public void Activate()
	{
		// Cached so OnTypeChanged can map a list index back to a resource id; the index must stay
		// within this list.
		naturalResources = Game.instance.codex.GetNaturalResources();

		DrawNatResItems();
		DrawEnvItems();

		this.gameObject.SetActive(true);
	}

	private void OnEnable()
	{
		InputGodPaintMountainMineState.onNaturalResourceTypeIdChanged += InputGodPaintNaturalResourcesState_onFloraTypeChanged;
	}

	private void OnDisable()
	{
		InputGodPaintMountainMineState.onNaturalResourceTypeIdChanged -= InputGodPaintNaturalResourcesState_onFloraTypeChanged;
	}


	void ClearNatResItems()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorMountainMinePaletteItemUI>();
	}

	void DrawNatResItems()
	{
		ClearNatResItems();

		// Read once before the loop so each entry can be marked selected when its type matches the
		// state's current resource.
		NaturalResourceID naturalResourceTypeId = (InputManager.instance.currentInputState as InputGodPaintMountainMineState).currentNaturalResourceTypeId;

		foreach (NaturalResourceInfo resourceInfo in naturalResources)
		{
			MapEditorMountainMinePaletteItemUI itemUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorMountainMinePaletteItemUI>();
			itemUI.mainTgl.group = natResToggleGrp;
			// Init runs before subscribing, so setting the initial toggle state cannot call
			// OnSelectNatResItem and write back to the input state.
			itemUI.Init(resourceInfo.typeId, resourceInfo.typeId == naturalResourceTypeId);
			itemUI.onSelect += OnSelectNatResItem;
			itemUI.Activate(natResItemHolder, true);
		}
	}

	void OnSelectNatResItem(MapEditorMountainMinePaletteItemUI itemUI)
	{
		(InputManager.instance.currentInputState as InputGodPaintMountainMineState).ChangeNaturalResource(itemUI.naturalResourceTypeId);
	}

	void ClearEnvItems()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorColourRangePaletteItemUI>();
	}

	void DrawEnvItems()
	{
		ClearEnvItems();

		// The current colour range is compared with each entry's range to decide which environment
		// toggle starts on.
		ColourRange colourRange = (InputManager.instance.currentInputState as InputGodPaintMountainMineState).currentColour1Range;
		foreach (KeyValuePair<ColourRangeID, ColourRange> rocksColour in ResourceSingleton<GameColours>.Instance.rocksColourDict)
		{
			MapEditorColourRangePaletteItemUI itemUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorColourRangePaletteItemUI>();
			itemUI.mainTgl.group = envToggleGrp;
			itemUI.Init(rocksColour.Value, colourRange == rocksColour.Value);
			itemUI.onSelect += OnSelectEnvItem;
			itemUI.Activate(envItemHolder, true);
		}
	}

	void OnSelectEnvItem(MapEditorColourRangePaletteItemUI itemUI)
	{
		(InputManager.instance.currentInputState as InputGodPaintMountainMineState).ChangeColourRange1(itemUI.colourRange.id);
	}

	void InputGodPaintNaturalResourcesState_onFloraTypeChanged(NaturalResourceID natRes)
	{
		isExternalSet = true;
		isExternalSet = false;
	}

	/// <summary>
	/// value indexes the cached list; for example, 2 selects the third resource returned by the
	/// codex. Calls are ignored while isExternalSet is true.
	/// </summary>
	public void OnTypeChanged(int value)
	{
		if (!isExternalSet)
		{
			(InputManager.instance.currentInputState as InputGodPaintMountainMineState).ChangeNaturalResource(naturalResources[value].typeId);
		}
	}
}
