/// <summary>
/// Look-around mode: a left click centres the camera on the clicked tile, and nothing on the map
/// is changed.
/// </summary>
public class InputScoutState : InputBaseState
{
    public InputScoutState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        return InputManager.TerrainHitMode.BOTH;
    }

    public override void Update()
    {
        UpdateTreeFade();
    }

    public override void Exit()
    {
        ClearTreeFade();
        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        if (currentFloorTileLayer != null)
        {
            CameraManager.instance.CentreOnFloorPosition(currentFloorTileLayer.coord);
        }
    }
}
