/*
 * Paints fish and other water contents onto water tiles as a drag: a press paints once and sets
 * isPainting, each later tile change while it stays set paints again, and a release ends the
 * stroke. ChangeWaterContent picks the type and announces it through onTypeChanged, while every
 * creation or removal raises onFishCountChanged. GetWaterContent is the shared lookup that both
 * the highlight and the painting use to find the content already on a tile.
 */
using System;

/// <summary>
/// Map editor mode that places fish and other water contents on water tiles while the left button
/// is held, or removes them while Shift is held.
/// </summary>
public class InputGodPaintWaterContentState : InputBaseState
{
    /// <summary>
    /// Static, so these events are shared by every instance of this state rather than tied to one.
    /// </summary>
    public static event Action<WaterContentID> onTypeChanged;
    public static event Action onFishCountChanged;

    /// <summary>
    /// Rock fish is the type painted until ChangeWaterContent picks another.
    /// </summary>
    public WaterContentID currentWaterContentTypeId { get; private set; } = WaterContentID.ROCK_FISH;

    /// <summary>
    /// True from press to release; Exit also clears it, so a release that arrives after leaving the
    /// mode cannot leave a stroke running on return.
    /// </summary>
    private bool isPainting;
    private HighlightOverlayGroup mainOverlayGroup;

    public InputGodPaintWaterContentState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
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

    public void ChangeWaterContent(WaterContentID waterContentTypeId)
    {
        currentWaterContentTypeId = waterContentTypeId;
        // Raised even when the new type equals the old one.
        onTypeChanged?.Invoke(waterContentTypeId);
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
        // Painting happens only on tile changes, so holding the button still over one tile places
        // at most one content.
        if (isPainting && hasFloorTileLayerChanged)
        {
            Paint();
        }
        if (hasFloorTileLayerChanged)
        {
            mainOverlayGroup.Clear();
            if (currentFloorTileLayer != null)
            {
                // With Shift the tile qualifies when it holds a content to remove; without Shift
                // it qualifies when CanPlace allows a new one.
                bool isValid = IsShiftPressed() ? GetWaterContent(currentFloorTileLayer) != null : CanPlace(currentFloorTileLayer);
                mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.FishAdd : TerrainOverlayTypeId.FishRemove);
            }
        }
    }

    private void Paint()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }
        if (IsShiftPressed())
        {
            WaterContent waterContent = GetWaterContent(currentFloorTileLayer);
            if (waterContent != null)
            {
                Game.instance.DestroyWaterContent(waterContent);
                // Raised only when something was actually removed.
                onFishCountChanged?.Invoke();
            }
        }
        else if (CanPlace(currentFloorTileLayer))
        {
            // The content is attached to the tile's top water layer, not to the hovered layer,
            // which may be land.
            Game.instance.CreateWaterContent(currentWaterContentTypeId, currentFloorTileLayer.parentTile.GetTopWaterLayer()).CreateRender();
            onFishCountChanged?.Invoke();
        }
    }

    private bool CanPlace(FloorTileLayer layer)
    {
        // One live content per tile: the tile needs a water layer and no content already matched
        // by GetWaterContent.
        return layer.parentTile.GetTopWaterLayer() != null && GetWaterContent(layer) == null;
    }

    private static WaterContent GetWaterContent(FloorTileLayer layer)
    {
        // Scans every water content and matches by the coordinate of its main base layer, so each
        // call costs time in proportion to the content count and runs on each tile change.
        foreach (WaterContent waterContent in Game.instance.GetAllWaterContents())
        {
            if (!waterContent.isDestroyed && waterContent.occupierData.mainBaseLayer.coord == layer.coord)
            {
                return waterContent;
            }
        }
        return null;
    }
}
