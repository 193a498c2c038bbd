/*
 * Moves all four corners of the hovered tile up one step, or down with Shift, as a single sculpt.
 * Update recolours the overlay only when the tile or the Shift state changes, using TryGetHeights
 * as a dry run, and a click runs the same check before recording a DoSculptUserCommand for the
 * local player.
 */
using System.Collections.Generic;

/// <summary>
/// Player sculpt tool that raises an owned tile by one step per click, or lowers it with Shift.
/// </summary>
public class InputSculptWholeState : InputBaseState
{
    private HighlightOverlayGroup mainOverlayGroup;
    /// <summary>
    /// Remembered so that toggling Shift over the same tile refreshes the preview.
    /// </summary>
    private bool wasShiftPressed;

    public InputSculptWholeState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit()
    {
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void Update()
    {
        bool isShiftPressed = IsShiftPressed();
        if (!hasFloorTileLayerChanged && isShiftPressed == wasShiftPressed)
        {
            return;
        }
        wasShiftPressed = isShiftPressed;

        mainOverlayGroup.Clear();
        if (currentFloorTileLayer != null)
        {
            bool isValid = TryGetHeights(currentFloorTileLayer, isShiftPressed ? -1 : 1, out _);
            mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.SculptWhole : TerrainOverlayTypeId.SculptWholeInvalid);
        }
    }

    public override void OnLeftMouseDown()
    {
        // The check is repeated at click time with the current Shift state.
        if (currentFloorTileLayer != null && TryGetHeights(currentFloorTileLayer, IsShiftPressed() ? -1 : 1, out int[] heights))
        {
            var layerHeightRefs = new List<FloorTileLayerHeightRef>
            {
                new FloorTileLayerHeightRef() { layerRef = currentFloorTileLayer.GetRef(), cornerHeights = heights }
            };
            Game.instance.RecordUserCommand(new DoSculptUserCommand(layerHeightRefs), Player.me);
        }
    }

    /// <summary>
    /// Every corner moves by the amount; each must be a valid height for the local player.
    /// </summary>
    private bool TryGetHeights(FloorTileLayer layer, int amount, out int[] heights)
    {
        heights = null;
        // The tile must accept sculpting and be owned by the local player.
        if (!layer.CanSculpt() || layer.parentTile.owner != Player.me)
        {
            return false;
        }
        // A fresh array, so the layer's current heights are never changed here.
        int[] newHeights = new int[4];
        for (int i = 0; i < 4; i++)
        {
            newHeights[i] = layer.upperHeightData[i] + amount;
            // One corner that may not move rejects the whole tile; lowering [2,3,3,2] gives
            // [1,2,2,1] only if all four heights are allowed.
            if (!layer.CanAdjustCornerHeight(Player.me, i, newHeights[i]))
            {
                return false;
            }
        }
        // heights is set only on success and stays null on any failure.
        heights = newHeights;
        return true;
    }
}
