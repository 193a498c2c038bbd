/*
 * Builds the map editor's water content palette. Activate collects the available water content
 * types and drops the DLC1 types unless the user owns DLC1 and the scenario enables it. It then
 * draws pooled palette items, with the current paint type preselected. Picking an item forwards
 * the type to the active input state, which must be an InputGodPaintWaterContentState.
 * ClickClearAllFish destroys every water content in the game.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorWaterContentPanelUI : BaseMonoBehaviour 
{
    public ToggleGroup mainToggleGrp;
    public Transform mainRowHolder;

    private List<WaterContentInfo> waterContentInfos = new List<WaterContentInfo>();
    private bool isExternalSet;

    public void Activate()
    {
        waterContentInfos.Clear();
        waterContentInfos.AddRange(Game.instance.codex.GetWaterContents());
        waterContentInfos.RemoveAll(_w => !_w.isAvailable);
        // Lobster, deep-sea rock fish and deep-sea lobster stay only when both conditions hold:
        // the user owns DLC1 and the scenario has it enabled.
        if (!(ProjectRomeUser.me.HasDLC1() && Game.instance.editorCurrentScenarioGame.scenarioData.isDLC1Enabled))
        {
            waterContentInfos.RemoveAll(info => info.typeId == WaterContentID.LOBSTER);
            waterContentInfos.RemoveAll(info => info.typeId == WaterContentID.DEEP_SEA_ROCK_FISH);
            waterContentInfos.RemoveAll(info => info.typeId == WaterContentID.DEEP_SEA_LOBSTER);
        }

        DrawRows();
        
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Subscriptions follow the panel's enabled state, so a hidden panel receives no paint-state
    /// events.
    /// </summary>
    private void OnEnable()
    {
        InputGodPaintWaterContentState.onTypeChanged += InputGodPaintStateOnTypeChanged;
        InputGodPaintWaterContentState.onFishCountChanged += InputGodPaintFishState_onFishCountChanged;
    }
    
    private void OnDisable()
    {
        InputGodPaintWaterContentState.onTypeChanged -= InputGodPaintStateOnTypeChanged;
        InputGodPaintWaterContentState.onFishCountChanged -= InputGodPaintFishState_onFishCountChanged;
    }

    private void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorWaterContentPaletteItemUI>();
    }

    private void DrawRows()
    {
        ClearRows();

        // The cast yields null if the current input state is another type, and dereferencing it
        // then throws.
        var selectedWaterContentTypeId = (InputManager.instance.currentInputState as InputGodPaintWaterContentState).currentWaterContentTypeId;

        foreach (var waterContentInfo in waterContentInfos)
        {   
            var itemUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorWaterContentPaletteItemUI>();
            // Putting every item in one toggle group keeps only a single water content selected at
            // a time.
            itemUI.mainTgl.group = mainToggleGrp;
            itemUI.Init(waterContentInfo.typeId, waterContentInfo.typeId == selectedWaterContentTypeId);
            itemUI.onSelect += OnSelectWaterContentItem;
            itemUI.Activate(mainRowHolder, true);
        }
    }

    private void OnSelectWaterContentItem(MapEditorWaterContentPaletteItemUI itemUI)
    {
        (InputManager.instance.currentInputState as InputGodPaintWaterContentState).ChangeWaterContent(itemUI.waterContentTypeId);
    }

    private void InputGodPaintStateOnTypeChanged(WaterContentID waterContentTypeID)
    {
        isExternalSet = true;
        isExternalSet = false;
    }

    private void InputGodPaintFishState_onFishCountChanged()
    {
    }

    /// <summary>
    /// Iterates from the end so each index stays valid even if destroying an entry removes it from
    /// the returned list.
    /// </summary>
    private void ClearAllFish()
    {
        List<WaterContent> waterContents = Game.instance.GetAllWaterContents();
        int index = waterContents.Count;
        while (index-- > 0)
        {
            Game.instance.DestroyWaterContent(waterContents[index]);
        }
    }

    public void ClickClearAllFish()
    {
        ClearAllFish();
    }
}
