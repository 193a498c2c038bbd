/// <summary>
/// Map editor mode that places the start marker of one scenario player. The hovered tile shows
/// whether the player's colony ship fits there; a left click moves the marker, R rotates it.
/// </summary>
public class InputScenarioPlayerStartPositionState : InputBaseState
{
    /// <summary>
    /// Set through SetPlayer before the mode is used; clicks and highlights do nothing while it is
    /// null, and Exit and UnInitGame clear it.
    /// </summary>
    public ScenarioPlayer scenarioPlayer { get; private set; }

    private HighlightOverlayGroup mainOverlayGroup;
    /// <summary>
    /// Quarter turns in the range 0 to 3, turned into a rotation by
    /// FloorIntVector2.CreateFromRotationInt.
    /// </summary>
    private int rotationInt;

    public InputScenarioPlayerStartPositionState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public void SetPlayer(ScenarioPlayer scenarioPlayer)
    {
        this.scenarioPlayer = scenarioPlayer;
        // Each newly chosen player starts again at rotation 0.
        rotationInt = 0;
    }

    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit()
    {
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        scenarioPlayer = null;
        base.Exit();
    }

    public override void UnInitGame()
    {
        base.UnInitGame();
        scenarioPlayer = null;
    }

    public override void OnRotate()
    {
        // Wraps after four presses: 3 becomes 0; the highlight is redrawn at once because the fit
        // may change with rotation.
        rotationInt = (rotationInt + 1) % 4;
        RefreshHighlight();
    }

    public override void Update()
    {
        // Only tile changes trigger a redraw here; rotation changes redraw themselves in OnRotate.
        if (hasFloorTileLayerChanged)
        {
            RefreshHighlight();
        }
    }

    public override void OnLeftMouseDown()
    {
        if (scenarioPlayer == null || currentFloorTileLayer == null)
        {
            return;
        }
        FloorIntVector2 rotation = FloorIntVector2.CreateFromRotationInt(rotationInt);
        // The click rechecks the fit at click time instead of trusting the last highlight.
        if (!IsValid(currentFloorTileLayer, rotation))
        {
            return;
        }
        // The old marker goes before the new one is made.
        scenarioPlayer.OnDestroy();
        scenarioPlayer.CreateStartMarker(currentFloorTileLayer, rotation);
        // A successful placement ends this mode, so each entry places one marker.
        InputManager.instance.RevertToSelectMode();
    }

    private bool IsValid(FloorTileLayer layer, FloorIntVector2 rotation)
    {
        // Both the marker utility and a level 1 colony ship for the map editor player must fit at
        // this rotation; the detailed result lands in a shared reusable buffer and is not read
        // here.
        return Game.instance.IsValidUtilityPosition(UtilityID.Scenario_Player_Start_Marker, layer, rotation)
            && Game.instance.IsValidBuildingPosition(Player.mapEditor, layer, BuildingID.Colony_Ship, Age.LEVEL_1, rotation, false, 0, TerritoryOwnershipRequirementType.Any, false, ref ReusableData.tempValidityResult);
    }

    private void RefreshHighlight()
    {
        mainOverlayGroup.Clear();
        // With no player set, the overlay stays empty.
        if (currentFloorTileLayer != null && scenarioPlayer != null)
        {
            bool isValid = IsValid(currentFloorTileLayer, FloorIntVector2.CreateFromRotationInt(rotationInt));
            mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.BuildValid : TerrainOverlayTypeId.BuildInvalid);
        }
    }
}
