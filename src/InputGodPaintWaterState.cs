/// <summary>
/// Map editor mode that floods land tiles with standing water while the left button is held, or
/// drains them while Shift is held. New water takes the level of water beside it, otherwise one
/// step above the tile's highest corner.
/// </summary>
public class InputGodPaintWaterState : InputBaseState
{
    /// <summary>
    /// Set by a press and cleared by a release or by Exit; while set, each tile change paints
    /// again.
    /// </summary>
    private bool isPainting;
    private HighlightOverlayGroup mainOverlayGroup;

    public InputGodPaintWaterState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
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
        isPainting = false;
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        isPainting = true;
        Paint();
    }

    public override void OnLeftMouseUp()
    {
        isPainting = false;
    }

    public override void Update()
    {
        // Both the drag painting and the highlight run only when the hovered tile changes.
        if (!hasFloorTileLayerChanged)
        {
            return;
        }
        if (isPainting)
        {
            Paint();
        }
        mainOverlayGroup.Clear();
        if (currentFloorTileLayer != null)
        {
            FloorTile tile = currentFloorTileLayer.parentTile;
            // With Shift, a tile is valid if it has non-sea water to drain; without Shift it needs
            // land and no non-sea water yet.
            bool isValid = IsShiftPressed() ? tile.GetTopNonSeaLayer(FloorTileLayer.Type.WATER) != null : tile.GetLandLayer() != null && tile.GetTopNonSeaLayer(FloorTileLayer.Type.WATER) == null;
            mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.BuildValid : TerrainOverlayTypeId.BuildInvalid);
        }
    }

    private void Paint()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }
        FloorTile tile = currentFloorTileLayer.parentTile;
        // Only the top water layer that is not sea is considered, so sea water is neither drained
        // here nor treated as already flooded.
        FloorTileLayer waterLayer = tile.GetTopNonSeaLayer(FloorTileLayer.Type.WATER);
        if (IsShiftPressed())
        {
            if (waterLayer != null)
            {
                tile.RemoveLayer(waterLayer, waterLayer);
            }
            return;
        }

        FloorTileLayer landLayer = tile.GetLandLayer();
        // Flooding needs a land layer, no existing non-sea water and no occupier on the land;
        // otherwise the click does nothing.
        if (landLayer == null || waterLayer != null || landLayer.occupier != null)
        {
            return;
        }
        // The new water layer is placed on top of the land layer at the height chosen by
        // GetWaterHeight.
        tile.AddNonSeaLayer(FloorTileLayer.Type.WATER, GetWaterHeight(landLayer), landLayer);
    }

    private static int GetWaterHeight(FloorTileLayer landLayer)
    {
        // Neighbours are tried in the order of FloorIntVector2.directions, and the first one
        // holding non-sea water decides the height.
        foreach (FloorIntVector2 dir in FloorIntVector2.directions)
        {
            // A neighbour coordinate with no tile returns null and is skipped.
            FloorTile neighbour = Game.instance.floorData.GetFloorTile(landLayer.coord + dir);
            FloorTileLayer neighbourWater = neighbour != null ? neighbour.GetTopNonSeaLayer(FloorTileLayer.Type.WATER) : null;
            if (neighbourWater != null)
            {
                // Copies the neighbour's corner 0 height, so water painted beside a pool at 5 also
                // sits at 5.
                return neighbourWater.upperHeightData[0];
            }
        }
        // Without watered neighbours the highest land corner is used: corners 3, 5, 4, 2 give 5,
        // so the water sits at 6, above every corner.
        int maxHeight = landLayer.upperHeightData[0];
        for (int i = 1; i < 4; i++)
        {
            if (landLayer.upperHeightData[i] > maxHeight)
            {
                maxHeight = landLayer.upperHeightData[i];
            }
        }
        return maxHeight + 1;
    }
}
