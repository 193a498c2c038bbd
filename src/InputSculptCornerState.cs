/*
 * Raises or lowers one corner of the hovered tile by one height step per click. Update finds the
 * corner nearest the pointer and redraws the corner overlay only when the tile, the corner or the
 * Shift state changes. TryGetHeights builds the new four-corner height array and serves as a dry
 * run for the preview and as the real check for the click, which records a DoSculptUserCommand for
 * the local player rather than editing the tile directly.
 */
using System.Collections.Generic;

/// <summary>
/// Player sculpt tool that raises the corner of an owned tile nearest the pointer by one step per
/// click, or lowers it with Shift.
/// </summary>
public class InputSculptCornerState : InputBaseState
{
    private HighlightOverlayGroup mainOverlayGroup;
    /// <summary>
    /// -1 means no corner; Enter and a successful click set it to -1 so that the next Update
    /// redraws.
    /// </summary>
    private int currentCornerIndex = -1;
    /// <summary>
    /// Kept so that pressing or releasing Shift alone recolours the preview for the new direction.
    /// </summary>
    private bool wasShiftPressed;

    public InputSculptCornerState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        currentCornerIndex = -1;
    }

    public override void Exit()
    {
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void Update()
    {
        // Without a hovered tile the corner is -1, which TryGetHeights rejects.
        int cornerIndex = currentFloorTileLayer != null ? Game.instance.floorData.GetCornerIndex(currentTerrainInputPosition) : -1;
        bool isShiftPressed = IsShiftPressed();
        if (!hasFloorTileLayerChanged && cornerIndex == currentCornerIndex && isShiftPressed == wasShiftPressed)
        {
            return;
        }
        currentCornerIndex = cornerIndex;
        wasShiftPressed = isShiftPressed;

        mainOverlayGroup.Clear();
        if (currentFloorTileLayer != null)
        {
            // Shift previews lowering by one; otherwise raising by one.
            bool isValid = TryGetHeights(currentFloorTileLayer, cornerIndex, isShiftPressed ? -1 : 1, out _);
            mainOverlayGroup.Add(currentFloorTileLayer, GetOverlayTypeId(cornerIndex, isValid));
        }
    }

    public override void OnLeftMouseDown()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }
        // The corner is worked out again from the pointer at click time.
        int cornerIndex = Game.instance.floorData.GetCornerIndex(currentTerrainInputPosition);
        if (TryGetHeights(currentFloorTileLayer, cornerIndex, IsShiftPressed() ? -1 : 1, out int[] heights))
        {
            // A list holding the one edited layer with all four of its corner heights.
            var layerHeightRefs = new List<FloorTileLayerHeightRef>
            {
                new FloorTileLayerHeightRef() { layerRef = currentFloorTileLayer.GetRef(), cornerHeights = heights }
            };
            Game.instance.RecordUserCommand(new DoSculptUserCommand(layerHeightRefs), Player.me);
            // Forces the next Update to redraw, since the sculpt may change whether another step
            // is allowed.
            currentCornerIndex = -1;
        }
    }

    private bool TryGetHeights(FloorTileLayer layer, int cornerIndex, int amount, out int[] heights)
    {
        heights = null;
        // Fails for no corner, for a layer that refuses sculpting, or for a tile the local player
        // does not own.
        if (cornerIndex < 0 || !layer.CanSculpt() || layer.parentTile.owner != Player.me)
        {
            return false;
        }
        // Example: corner 2 at height 4 with Shift gives 3.
        int newHeight = layer.upperHeightData[cornerIndex] + amount;
        if (!layer.CanAdjustCornerHeight(Player.me, cornerIndex, newHeight))
        {
            return false;
        }
        // A copy, so the layer's own heights stay untouched until the command runs; raising corner
        // 1 of [4,4,4,4] gives [4,5,4,4].
        heights = (int[])layer.upperHeightData.Clone();
        heights[cornerIndex] = newHeight;
        return true;
    }

    /// <summary>
    /// Corner 0 is top left (low x, high z), 1 top right, 2 bottom left, 3 bottom right.
    /// </summary>
    private static TerrainOverlayTypeId GetOverlayTypeId(int cornerIndex, bool isValid)
    {
        // Any index above 2 falls to the bottom-right overlay.
        switch (cornerIndex)
        {
            case 0:
                return isValid ? TerrainOverlayTypeId.SculptCornerTL : TerrainOverlayTypeId.SculptCornerTLInvalid;
            case 1:
                return isValid ? TerrainOverlayTypeId.SculptCornerTR : TerrainOverlayTypeId.SculptCornerTRInvalid;
            case 2:
                return isValid ? TerrainOverlayTypeId.SculptCornerBL : TerrainOverlayTypeId.SculptCornerBLInvalid;
            default:
                return isValid ? TerrainOverlayTypeId.SculptCornerBR : TerrainOverlayTypeId.SculptCornerBRInvalid;
        }
    }
}
