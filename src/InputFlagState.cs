/// <summary>
/// Input state for flag mode. Entering hides the tooltip. A left click checks the tile under the
/// cursor, and only an existing, unoccupied tile goes on to a land-route query. Cancel, Exit and
/// UnInitGame defer to the base state.
/// </summary>
public class InputFlagState : InputBaseState
{
    public InputFlagState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void UnInitGame()
    {
        base.UnInitGame();
    }

    public override bool Cancel()
    {
        if (base.Cancel())
        {
            return true;
        }
        return false;
    }

    public override void Enter()
    {
        Tooltip2UI.instance.Deactivate();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        TryPlaceFlag();
    }

    public override void Update()
    {
        UpdateFlagHighlight();
    }

    private void TryPlaceFlag()
    {
        // A tile under the cursor is required; without one, nothing is placed.
        if (currentFloorTileLayer != null && currentFloorTileLayer.IsUnoccupied())
        {
            currentFloorTileLayer.HasAnyLandRoutes();
        }
    }

    private void UpdateFlagHighlight()
    {
    }
}
