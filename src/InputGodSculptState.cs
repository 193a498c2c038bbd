using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map editor brush that raises the ground under the pointer while the left button is held, or
/// lowers it while Shift is held. Every land corner within the brush radius moves one step per
/// stroke; the flow amount sets how many strokes a second are made.
/// </summary>
public class InputGodSculptState : InputBaseState
{
    public static event Action<float> onBrushSizeChanged;
    public static event Action<float> onFlowAmountChanged;

    public float currentBrushSize { get; private set; } = 1.5f;
    public float currentFlowAmount { get; private set; } = 0.5f;

    // The ranges of the sculpt panel's sliders: brush size 1 to 10, flow 0.1 to 5.
    private const float MIN_BRUSH_SIZE = 1f;
    private const float MAX_BRUSH_SIZE = 10f;
    private const float MIN_FLOW_AMOUNT = 0.1f;
    private const float MAX_FLOW_AMOUNT = 5f;
    /// <summary>
    /// Strokes a second at full flow.
    /// </summary>
    private const float MAX_STROKES_PER_SECOND = 10f;

    private bool isSculpting;
    private float lastStrokeTime;
    private HighlightOverlayGroup mainOverlayGroup;
    private List<FloorTileLayer> brushLayers = new List<FloorTileLayer>();

    public InputGodSculptState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public void SetBrushSize(float brushSize)
    {
        currentBrushSize = Mathf.Clamp(brushSize, MIN_BRUSH_SIZE, MAX_BRUSH_SIZE);
        onBrushSizeChanged?.Invoke(currentBrushSize);
    }

    public void SetFlowAmount(float flowAmount)
    {
        currentFlowAmount = Mathf.Clamp(flowAmount, MIN_FLOW_AMOUNT, MAX_FLOW_AMOUNT);
        onFlowAmountChanged?.Invoke(currentFlowAmount);
    }

    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit()
    {
        isSculpting = false;
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        isSculpting = true;
        lastStrokeTime = 0f;
    }

    public override void OnLeftMouseUp()
    {
        isSculpting = false;
    }

    public override void OnScrollLeft()
    {
        SetBrushSize(currentBrushSize - 0.5f);
    }

    public override void OnScrollRight()
    {
        SetBrushSize(currentBrushSize + 0.5f);
    }

    public override void Update()
    {
        if (currentFloorTileLayer == null)
        {
            mainOverlayGroup.Clear();
            return;
        }

        GetBrushLayers(brushLayers);
        mainOverlayGroup.Clear();
        mainOverlayGroup.Add(brushLayers, TerrainOverlayTypeId.SculptWhole);

        if (isSculpting && Time.time - lastStrokeTime >= 1f / (currentFlowAmount * MAX_STROKES_PER_SECOND))
        {
            lastStrokeTime = Time.time;
            Stroke(IsShiftPressed() ? -1 : 1);
        }
    }

    private void GetBrushLayers(List<FloorTileLayer> layers)
    {
        layers.Clear();
        int radius = Mathf.CeilToInt(currentBrushSize);
        FloorIntVector2 origin = currentFloorTileLayer.coord;
        for (int x = -radius; x <= radius; x++)
        {
            for (int y = -radius; y <= radius; y++)
            {
                FloorTileLayer layer = Game.instance.floorData.GetLandLayer(origin + new FloorIntVector2(x, y));
                if (layer != null && layer.CanGodBlockSculpt())
                {
                    layers.Add(layer);
                }
            }
        }
    }

    /// <summary>
    /// Moves every corner within the brush radius of the pointer by the amount.
    /// </summary>
    private void Stroke(int amount)
    {
        Vector2 centre = new Vector2(currentTerrainInputPosition.x, currentTerrainInputPosition.z);
        foreach (FloorTileLayer layer in brushLayers)
        {
            for (int i = 0; i < 4; i++)
            {
                Vector2 cornerPos = new Vector2(layer.coord.x + (i == 1 || i == 3 ? 1f : 0f), layer.coord.y + (i == 0 || i == 1 ? 1f : 0f));
                if (Vector2.Distance(cornerPos, centre) <= currentBrushSize && layer.upperHeightData[i] + amount >= 0)
                {
                    // With auto terrain on (the sculpt panel's toggle), the tile's terrain follows its new height.
                    layer.SetCoreCornerHeight(i, layer.upperHeightData[i] + amount, false, MapEditorUI.instance.isAutoTerrain);
                }
            }
        }
    }
}
