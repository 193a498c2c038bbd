/*
 * Update redraws the single highlight only when the hovered tile or the part under the pointer
 * changes, tracked in currentPart. OnLeftMouseDown picks the corner indexes for the current mode
 * and hands them to Adjust. Adjust edits a copy of the tile's four corner heights and commits the
 * copy only if no corner would fall below zero. Vertex mode goes through AdjustVertex, which
 * gathers the matching corner of each sculptable neighbour first and drops the whole edit if any
 * of them would go negative. The overlay group is taken in Enter and released in Exit.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Map editor tool that raises the hovered land tile by one step per click, or lowers it with
/// Shift: the whole tile, the side or the corner nearest the pointer, or the vertex nearest the
/// pointer together with the tiles that share it.
/// </summary>
public class InputGodBlockSculptState : InputBaseState
{
    public enum SculptMode
    {
        WHOLE,
        SIDE,
        CORNER,
        VERTEX,
    }

    /// <summary>
    /// Static, so listeners can follow mode changes without holding this state.
    /// </summary>
    public static event Action<SculptMode> onModeChanged;

    public SculptMode sculptMode { get; private set; } = SculptMode.WHOLE;

    private HighlightOverlayGroup mainOverlayGroup;
    /// <summary>
    /// -1 matches no real part, so setting it forces the next Update to redraw the highlight.
    /// </summary>
    private int currentPart = -1;

    public InputGodBlockSculptState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public void ChangeMode(SculptMode sculptMode)
    {
        this.sculptMode = sculptMode;
        currentPart = -1;
        onModeChanged?.Invoke(sculptMode);
    }

    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        currentPart = -1;
    }

    public override void Exit()
    {
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void Update()
    {
        // With no tile under the pointer the part is -1, so leaving the terrain still counts as a
        // change and clears the highlight.
        int part = currentFloorTileLayer != null ? GetPart() : -1;
        if (!hasFloorTileLayerChanged && part == currentPart)
        {
            return;
        }
        currentPart = part;

        mainOverlayGroup.Clear();
        if (currentFloorTileLayer == null)
        {
            return;
        }
        // Only chooses the valid or invalid overlay; clicks are gated separately by the same check
        // in OnLeftMouseDown.
        bool isValid = currentFloorTileLayer.CanGodBlockSculpt();
        switch (sculptMode)
        {
            case SculptMode.SIDE:
                mainOverlayGroup.Add(currentFloorTileLayer, GetSideOverlayTypeId(part, isValid));
                break;
            case SculptMode.CORNER:
            case SculptMode.VERTEX:
                mainOverlayGroup.Add(currentFloorTileLayer, GetCornerOverlayTypeId(part, isValid));
                break;
            default:
                mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.SculptWhole : TerrainOverlayTypeId.SculptWholeInvalid);
                break;
        }
    }

    public override void OnLeftMouseDown()
    {
        if (currentFloorTileLayer == null || !currentFloorTileLayer.CanGodBlockSculpt())
        {
            return;
        }
        // Shift lowers by one step; otherwise the click raises by one.
        int amount = IsShiftPressed() ? -1 : 1;
        int part = GetPart();
        switch (sculptMode)
        {
            case SculptMode.WHOLE:
                Adjust(currentFloorTileLayer, new[] { 0, 1, 2, 3 }, amount);
                break;
            case SculptMode.SIDE:
                Adjust(currentFloorTileLayer, GetSideCorners(part), amount);
                break;
            case SculptMode.CORNER:
                Adjust(currentFloorTileLayer, new[] { part }, amount);
                break;
            case SculptMode.VERTEX:
                AdjustVertex(part, amount);
                break;
        }
        // Forces the next Update to redraw the highlight over the new heights.
        currentPart = -1;
    }

    /// <summary>
    /// The side (0 north, 1 east, 2 west, 3 south) or corner nearest the pointer, by mode.
    /// </summary>
    private int GetPart()
    {
        switch (sculptMode)
        {
            case SculptMode.SIDE:
                return InputSculptSideResetState.GetSideIndex(currentTerrainInputPosition);
            case SculptMode.CORNER:
            case SculptMode.VERTEX:
                return Game.instance.floorData.GetCornerIndex(currentTerrainInputPosition);
            default:
                // WHOLE mode has a single part 0, so moving within the same tile does not redraw.
                return 0;
        }
    }

    /// <summary>
    /// Corners follow the layout given in AdjustVertex (0 top-left, 1 top-right, 2 bottom-left, 3
    /// bottom-right), so north lifts 0 and 1 and east lifts 1 and 3.
    /// </summary>
    private static int[] GetSideCorners(int sideIndex)
    {
        switch (sideIndex)
        {
            case 0:
                return new[] { 0, 1 };
            case 1:
                return new[] { 1, 3 };
            case 2:
                return new[] { 0, 2 };
            default:
                return new[] { 2, 3 };
        }
    }

    private static void Adjust(FloorTileLayer layer, int[] cornerIndexes, int amount)
    {
        // All corners are checked on a copy before anything is committed. For example, lowering a
        // whole tile with heights {0, 2, 2, 2} stops at corner 0 and leaves the tile unchanged.
        int[] heights = (int[])layer.upperHeightData.Clone();
        foreach (int cornerIndex in cornerIndexes)
        {
            if (heights[cornerIndex] + amount < 0)
            {
                return;
            }
            heights[cornerIndex] += amount;
        }
        layer.ConfirmUpperHeights(heights, true);
    }

    /// <summary>
    /// The corner point is shared by up to four tiles; each moves its own corner at that point.
    /// </summary>
    private void AdjustVertex(int cornerIndex, int amount)
    {
        // The vertex in world terms: corner 0 is (x, y + 1), 1 (x + 1, y + 1), 2 (x, y), 3 (x + 1, y).
        int vx = currentFloorTileLayer.coord.x + (cornerIndex == 1 || cornerIndex == 3 ? 1 : 0);
        int vy = currentFloorTileLayer.coord.y + (cornerIndex == 0 || cornerIndex == 1 ? 1 : 0);
        var layers = new List<FloorTileLayer>();
        var corners = new List<int>();
        for (int i = 0; i < 4; i++)
        {
            // The tile whose corner i sits at the vertex.
            int tx = vx - (i == 1 || i == 3 ? 1 : 0);
            int ty = vy - (i == 0 || i == 1 ? 1 : 0);
            FloorTileLayer layer = Game.instance.floorData.GetLandLayer(new FloorIntVector2(tx, ty));
            // Missing or non-sculptable neighbours are skipped, not treated as a failure.
            if (layer != null && layer.CanGodBlockSculpt())
            {
                // Every neighbour is checked before any is changed, so one corner already at zero
                // blocks lowering the whole vertex.
                if (layer.upperHeightData[i] + amount < 0)
                {
                    return;
                }
                layers.Add(layer);
                corners.Add(i);
            }
        }
        for (int i = 0; i < layers.Count; i++)
        {
            Adjust(layers[i], new[] { corners[i] }, amount);
        }
    }

    /// <summary>
    /// Side indexes follow GetPart: 0 north, 1 east, 2 west, and anything else south.
    /// </summary>
    private static TerrainOverlayTypeId GetSideOverlayTypeId(int sideIndex, bool isValid)
    {
        switch (sideIndex)
        {
            case 0:
                return isValid ? TerrainOverlayTypeId.SculptSideNorthValid : TerrainOverlayTypeId.SculptSideNorthInvalid;
            case 1:
                return isValid ? TerrainOverlayTypeId.SculptSideEastValid : TerrainOverlayTypeId.SculptSideEastInvalid;
            case 2:
                return isValid ? TerrainOverlayTypeId.SculptSideWestValid : TerrainOverlayTypeId.SculptSideWestInvalid;
            default:
                return isValid ? TerrainOverlayTypeId.SculptSideSouthValid : TerrainOverlayTypeId.SculptSideSouthInvalid;
        }
    }

    private static TerrainOverlayTypeId GetCornerOverlayTypeId(int cornerIndex, bool isValid)
    {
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
