/*
 * Levels one side of the hovered tile against its neighbour. GetSideIndex picks the side from the
 * pointer position, Update previews it with a side overlay coloured by Game.IsValidSideSculpt, and
 * a click records a DoSculptSideResetUserCommand for the local player. currentSideIndex caches the
 * previewed side so Update redraws only when the tile or side changes; setting it to -1 forces the
 * next redraw.
 */
using UnityEngine;

/// <summary>
/// Player sculpt tool that matches the hovered side of an owned tile to its neighbour's edge. The
/// side nearest the pointer is used: 0 north, 1 east, 2 west, 3 south.
/// </summary>
public class InputSculptSideResetState : InputBaseState
{
    private HighlightOverlayGroup mainOverlayGroup;
    /// <summary>
    /// -1 means no side; Enter and a successful click reset it so that the next Update redraws.
    /// </summary>
    private int currentSideIndex = -1;

    public InputSculptSideResetState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        currentSideIndex = -1;
    }

    public override void Exit()
    {
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void Update()
    {
        // Without a hovered tile the side is -1; the redraw then only clears the overlay.
        int sideIndex = currentFloorTileLayer != null ? GetSideIndex(currentTerrainInputPosition) : -1;
        if (!hasFloorTileLayerChanged && sideIndex == currentSideIndex)
        {
            return;
        }
        currentSideIndex = sideIndex;

        mainOverlayGroup.Clear();
        if (currentFloorTileLayer != null)
        {
            // The game decides whether the local player may level this side.
            bool isValid = Game.instance.IsValidSideSculpt(Player.me, currentFloorTileLayer, currentSideIndex);
            mainOverlayGroup.Add(currentFloorTileLayer, GetOverlayTypeId(currentSideIndex, isValid));
        }
    }

    public override void OnLeftMouseDown()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }
        // The side is recomputed from the pointer at click time, and validity is checked again.
        int sideIndex = GetSideIndex(currentTerrainInputPosition);
        if (Game.instance.IsValidSideSculpt(Player.me, currentFloorTileLayer, sideIndex))
        {
            Game.instance.RecordUserCommand(new DoSculptSideResetUserCommand(currentFloorTileLayer, sideIndex), Player.me);
            // Forces a redraw, since the levelled side may no longer be valid.
            currentSideIndex = -1;
        }
    }

    /// <summary>
    /// The edge nearest the pointer within its tile (north is +z).
    /// </summary>
    public static int GetSideIndex(Vector3 floorPos)
    {
        // Mathf.Repeat keeps the position inside the tile in the range 0 to 1, negative
        // coordinates included, and subtracting 0.5 centres it; x 3.9, z 7.2 gives dx 0.4, dz
        // -0.3, so east (1).
        float dx = Mathf.Repeat(floorPos.x, 1f) - 0.5f;
        float dz = Mathf.Repeat(floorPos.z, 1f) - 0.5f;
        // Ties go to north or south, so the exact centre and the diagonals count as north or
        // south.
        if (Mathf.Abs(dz) >= Mathf.Abs(dx))
        {
            return dz >= 0f ? 0 : 3;
        }
        return dx >= 0f ? 1 : 2;
    }

    private static TerrainOverlayTypeId GetOverlayTypeId(int sideIndex, bool isValid)
    {
        // Indices other than 0, 1 and 2 fall to the south overlay.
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
}
