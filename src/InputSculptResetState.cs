/// <summary>
/// Player sculpt tool that puts an owned tile back to its original heights. The hovered tile shows
/// valid when it can be sculpted and differs from its original shape.
/// </summary>
public class InputSculptResetState : InputBaseState
{
    private HighlightOverlayGroup mainOverlayGroup;

    public InputSculptResetState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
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
        if (hasFloorTileLayerChanged)
        {
            mainOverlayGroup.Clear();
            if (currentFloorTileLayer != null)
            {
                mainOverlayGroup.Add(currentFloorTileLayer, IsValid(currentFloorTileLayer) ? TerrainOverlayTypeId.SculptWhole : TerrainOverlayTypeId.SculptWholeInvalid);
            }
        }
    }

    public override void OnLeftMouseDown()
    {
        if (currentFloorTileLayer != null && IsValid(currentFloorTileLayer))
        {
            Game.instance.RecordUserCommand(new DoSculptResetUserCommand(currentFloorTileLayer), Player.me);
        }
    }

    private bool IsValid(FloorTileLayer layer)
    {
        return layer.CanSculpt() && layer.parentTile.owner == Player.me && layer.DoesNeedResetting();
    }
}
