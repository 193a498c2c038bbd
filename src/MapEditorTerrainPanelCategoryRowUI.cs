/*
 * Builds a pooled row of terrain items for one category from the codex terrain list, marking the
 * terrain chosen in the paint input state. Item clicks are forwarded as terrain ids, and
 * UpdateSelected re-marks the selection without rebuilding.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// One terrain category in the terrain paint panel, with an item per terrain type of that
/// category; clicking an item raises onItemSelected.
/// </summary>
public class MapEditorTerrainPanelCategoryRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;
	public Transform itemHolderTfm;

	public event Action<TerrainId> onItemSelected;

	private List<MapEditorTerrainTypeItemUI> itemUIs = new List<MapEditorTerrainTypeItemUI>();

	public void Init(TerrainCategory category)
	{
		titleLbl.text = Lexicon.GetName(category);

		ClearItems();

		// Outside the terrain paint state the default id is used, so an item is marked only if its
		// id equals that default.
		TerrainId currentTerrainId = InputManager.instance.currentInputState is InputGodPaintTerrainState paintState
			? paintState.currentTerrainId
			: default(TerrainId);

		// Items follow codex order, and terrains of other categories are skipped.
		foreach (TerrainDataInfo terrainDataInfo in Game.instance.codex.terrainInfo.terrains)
		{
			if (terrainDataInfo.terrainCategory != category)
				continue;

			MapEditorTerrainTypeItemUI itemUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorTerrainTypeItemUI>();
			itemUI.Init(terrainDataInfo.terrainId, terrainDataInfo.terrainId == currentTerrainId);
			// Assigned rather than added, so a reused pooled item calls only this row's handler.
			itemUI.onSelect = ItemUI_onSelect;
			itemUI.Activate(itemHolderTfm, true);
			itemUIs.Add(itemUI);
		}
	}

	public override void Deactivate()
	{
		// Subscribers are dropped before the row returns to the pool, so a reused row does not
		// notify old listeners.
		onItemSelected = null;
		ClearItems();
		base.Deactivate();
	}

	private void ClearItems()
	{
		int i = itemUIs.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(itemUIs[i]);
		}
		itemUIs.Clear();
	}

	public void UpdateSelected(TerrainId terrainId)
	{
		foreach (MapEditorTerrainTypeItemUI itemUI in itemUIs)
			itemUI.SetSelected(itemUI.terrainId == terrainId);
	}

	private void ItemUI_onSelect(MapEditorTerrainTypeItemUI itemUI)
	{
		onItemSelected?.Invoke(itemUI.terrainId);
	}
}
