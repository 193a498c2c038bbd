/*
 * Input state for sending one boat to a water tile. Enter takes a highlight overlay group and Exit
 * releases it. Each change of the pointer's tile re-highlights that tile if it is a valid
 * destination, and a left click on a valid tile records a NavigateBoatUserCommand for the local
 * player. ChangeBoat must set the boat before a click, and terrain hits are taken on water.
 */
using UnityEngine;

/// <summary>
/// Player navigates a boat to a location
/// </summary>
public class InputBoatNavigationState : InputBaseState
{
    /// <summary>
    /// Set only by ChangeBoat and passed as it is into the recorded command.
    /// </summary>
    private Boat currentBoat;

    private HighlightOverlayGroup mainOverlayGroup;

    public InputBoatNavigationState (InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Enter ()
    {
        base.Enter();

        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit ()
    {
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;

        base.Exit();
    }

    public override void OnLeftMouseDown ()
    {
        if (IsValidLayerToSailTo(currentFloorTileLayer))
        {
            SetNavigationLayer(currentFloorTileLayer);
        }
    }

    public override void Update ()
    {
        CustomUpdate();
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode ()
    {
        return InputManager.TerrainHitMode.WATER;
    }

    public void ChangeBoat (Boat boat)
    {
        this.currentBoat = boat;
    }

    private void CustomUpdate ()
    {
        if (hasFloorTileLayerChanged)
        {
            RefreshSelectedLayer();
        }
    }

    private bool IsValidLayerToSailTo (FloorTileLayer layer)
    {
        // Needs a water layer with nothing stacked above it, on a tile that is not HIDDEN in the
        // local player's fog of war.
        return layer != null &&
               layer.type == FloorTileLayer.Type.WATER &&
               layer.layerAbove == null &&
               layer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN;
    }

    private void RefreshSelectedLayer ()
    {
        // When the pointer is over no tile, the previous highlight stays in place.
        if (currentFloorTileLayer == null)
        {
            return;
        }

        if (!hasFloorTileLayerChanged)
        {
            return;
        }

        // Cleared on every tile change, so at most one tile is highlighted.
        mainOverlayGroup.Clear();

        if (IsValidLayerToSailTo(currentFloorTileLayer))
        {
            mainOverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildValid);
        }
    }

    private void SetNavigationLayer (FloorTileLayer targetLayer)
    {
        Game.instance.RecordUserCommand(new NavigateBoatUserCommand(currentBoat, targetLayer), Player.me);
    }
}
