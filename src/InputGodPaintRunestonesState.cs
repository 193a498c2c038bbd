/// <summary>
/// Map editor mode that places runestones (small, or large with Control) on the clicked tile, or removes them with Shift.
/// </summary>
public class InputGodPaintRunestonesState : InputBaseState
{
    /// <summary>
    /// Taken from the highlight manager in Enter and released in Exit; Update uses it, so Update
    /// must only run while the state is entered.
    /// </summary>
    private HighlightOverlayGroup mainOverlayGroup;

    public InputGodPaintRunestonesState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        // Accepts both kinds of terrain hit that the input manager offers.
        return InputManager.TerrainHitMode.BOTH;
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
        // The highlight is recomputed only on a tile change, so pressing Shift or Control over the
        // same tile does not recolour it until the pointer moves.
        if (!hasFloorTileLayerChanged)
        {
            return;
        }
        mainOverlayGroup.Clear();
        if (currentFloorTileLayer != null)
        {
            // Under Shift the tile is valid if either runestone size stands there; otherwise
            // placement is checked for the size that Control currently selects.
            bool isValid = IsShiftPressed() ? GetPlacedFlora(currentFloorTileLayer) != null : IsValid(currentFloorTileLayer);
            mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.BuildValid : TerrainOverlayTypeId.BuildInvalid);
        }
    }

    public override void OnLeftMouseDown()
    {
        if (currentFloorTileLayer == null)
        {
            return;
        }
        if (IsShiftPressed())
        {
            // Removal ignores Control: a small or a large runestone is taken away, whichever is on
            // the tile.
            Flora flora = GetPlacedFlora(currentFloorTileLayer);
            if (flora != null)
            {
                Game.instance.DestroyFlora(flora);
            }
        }
        else if (IsValid(currentFloorTileLayer))
        {
            // Validity is rechecked here for the size chosen at click time, and the flora is
            // created at the default rotation and rendered immediately.
            Game.instance.CreateFlora(GetFloraTypeId(), currentFloorTileLayer, FloorIntVector2.DEFAULT_ROTATION).CreateRender();
        }
    }

    private FloraID GetFloraTypeId()
    {
        // Read afresh on every call, so the highlight and the click each use whatever Control
        // state holds at that moment.
        return IsControlPressed() ? FloraID.Large_Runestone : FloraID.Small_Runestone;
    }

    private bool IsValid(FloorTileLayer layer)
    {
        // Only the success flag of the game's placement check is used, for the local player and
        // the default rotation.
        return Game.instance.IsValidFloraPosition(Player.me, GetFloraTypeId(), layer, FloorIntVector2.DEFAULT_ROTATION).isSuccess;
    }

    /// <summary>
    /// A flora of this mode's kinds standing on the tile, if any.
    /// </summary>
    private static Flora GetPlacedFlora(FloorTileLayer layer)
    {
        // Matches either runestone size, and skips a flora that is destroyed but still listed as
        // the tile's occupier.
        if (layer.HasOccupier(out Flora flora) && !flora.isDestroyed && (flora.typeId == FloraID.Small_Runestone || flora.typeId == FloraID.Large_Runestone))
        {
            return flora;
        }
        return null;
    }
}
