/*
 * Update rebuilds the brush only when the hovered tile changes and highlights every layer in it.
 * While isClearing is set, it also clears those layers, so dragging with the button held sweeps
 * the brush across the map. Clear destroys the flora and natural resources occupying the brushed
 * layers. It then destroys each water content whose main base layer lies on any brushed
 * coordinate. The overlay group is taken in Enter and released in Exit.
 */
using System.Collections.Generic;

/// <summary>
/// Map editor brush that clears flora, natural resources and water contents from the tiles around
/// the pointer while the left button is held.
/// </summary>
public class InputGodClearEntitiesState : InputBaseState
{
    /// <summary>
    /// A radius of 1 gives offsets from -1 to 1 on both axes: a block of 3 by 3 tiles around the
    /// hovered one.
    /// </summary>
    private const int BRUSH_RADIUS = 1;

    private bool isClearing;
    private HighlightOverlayGroup mainOverlayGroup;
    private List<FloorTileLayer> brushLayers = new List<FloorTileLayer>();

    public InputGodClearEntitiesState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        return InputManager.TerrainHitMode.BOTH;
    }

    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit()
    {
        isClearing = false;
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        isClearing = true;
        // Clearing at once on press means a click without moving still clears.
        Clear();
    }

    public override void OnLeftMouseUp()
    {
        isClearing = false;
    }

    public override void Update()
    {
        if (!hasFloorTileLayerChanged)
        {
            return;
        }
        GetBrushLayers();
        mainOverlayGroup.Clear();
        mainOverlayGroup.Add(brushLayers, TerrainOverlayTypeId.GeneralInvalid);
        if (isClearing)
        {
            Clear();
        }
    }

    private void GetBrushLayers()
    {
        brushLayers.Clear();
        if (currentFloorTileLayer == null)
        {
            return;
        }
        for (int x = -BRUSH_RADIUS; x <= BRUSH_RADIUS; x++)
        {
            for (int y = -BRUSH_RADIUS; y <= BRUSH_RADIUS; y++)
            {
                FloorTile tile = Game.instance.floorData.GetFloorTile(currentFloorTileLayer.coord + new FloorIntVector2(x, y));
                // Coordinates with no floor tile are skipped, so the brush shrinks at the map
                // edge.
                if (tile != null)
                {
                    // Every layer of each tile is taken, not only the hovered layer.
                    brushLayers.AddRange(tile.layers);
                }
            }
        }
    }

    private void Clear()
    {
        GetBrushLayers();
        // Several layers can share one tile, so the set keeps each coordinate once for the water
        // check below.
        var coords = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
        foreach (FloorTileLayer layer in brushLayers)
        {
            coords.Add(layer.coord);
            // Occupiers already marked destroyed are skipped, so repeated sweeps over the same
            // tiles do not destroy them twice.
            if (layer.HasOccupier(out Flora flora) && !flora.isDestroyed)
            {
                Game.instance.DestroyFlora(flora);
            }
            if (layer.HasOccupier(out NaturalResource naturalResource) && !naturalResource.isDestroyed)
            {
                Game.instance.DestroyNaturalResource(naturalResource);
            }
        }
        List<WaterContent> waterContents = Game.instance.GetAllWaterContents();
        // The list is walked from the end, so if destroying removes entries from it, the indexes
        // still to be visited stay valid.
        for (int i = waterContents.Count; i-- > 0;)
        {
            WaterContent waterContent = waterContents[i];
            if (!waterContent.isDestroyed && coords.Contains(waterContent.occupierData.mainBaseLayer.coord))
            {
                Game.instance.DestroyWaterContent(waterContent);
            }
        }
    }
}
