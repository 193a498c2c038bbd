/*
 * Previews and places train tunnels from the hovered land layer while this input mode is active.
 * Update redraws only when the hovered layer changes, and OnRotate forces a redraw. Each redraw
 * asks Game.IsValidTunnel for the tunnel path and paints it into a highlight overlay group, which
 * is taken in Enter and returned in Exit. A left click validates again and records a
 * CreateTunnelUserCommand with the computed coordinates and heights. rotationIndex and
 * resultCoords are shared by the preview and placement paths.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputTrainTunnelState : InputBaseState
{
    private Boat currentBoat;

    private HighlightOverlayGroup mainOverlayGroup;

    private TunnelID currentTunnelTypeId;
    private FloorIntVector2 currentDirection;
    private int baseHeight;
    private int ceilingHeight;

    /// <summary>
    /// Only ever 0 or 1: OnRotate flips it, a hover change resets it, and placing a tunnel resets
    /// it.
    /// </summary>
    private int rotationIndex = 0;
    /// <summary>
    /// Filled through ref by IsValidTunnel and read in order: index 0 and the last index are drawn
    /// as the tunnel ends.
    /// </summary>
    private List<FloorIntVector2> resultCoords = new List<FloorIntVector2>();

    public InputTrainTunnelState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {

    }

    public override void Enter()
    {
        base.Enter();
        // CustomUpdate calls Clear on this group, so it must be set before the first Update.
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }

    public override void Exit()
    {
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        // Clicks on missing, non-land, submerged or fog-hidden layers do nothing before the full
        // tunnel check runs.
        if (IsValidTunnelStartLayer(currentFloorTileLayer) == false)
      			return;
        MakeTunnel();
    }

    public override void OnRotate()
    {
        // A forced redraw is needed because the hovered layer has not changed, so the normal
        // change check would skip it.
        rotationIndex = rotationIndex == 1 ? 0 : 1;
        CustomUpdate(true);
    }

    public override void Update()
    {
        CustomUpdate(false);
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        return InputManager.TerrainHitMode.BOTH;
    }

    private bool IsValidTunnelStartLayer(FloorTileLayer layer)
    {
        // All four conditions must hold; the null check comes first so the later ones never
        // dereference null.
        return (layer != null)
          && (layer.type == FloorTileLayer.Type.LAND)
          && (!layer.IsBelowWater())
          && (layer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN);
    }
    private void CustomUpdate(bool isForce = false)
    {
          // When the layer is unchanged and the call is not forced, the previous overlay stays on
          // screen.
          if (!hasFloorTileLayerChanged && !isForce)
            return;

          // Clearing first means the early returns below leave nothing on screen rather than an
          // old preview.
          mainOverlayGroup.Clear();

          if (currentFloorTileLayer == null)
            return;

          if (!Player.me.HasResearchedTech(TechID.STEAM_ENGINE_1))
            return;

          // Moving to a new tile restores the default orientation; a forced call from OnRotate
          // keeps the toggled value.
          if (!isForce) rotationIndex = 0;

          // The path is drawn even when the check fails, and the result only picks the valid or
          // invalid overlay variants.
          bool isValidTunnelResult = Game.instance.IsValidTunnel(Player.me, currentTunnelTypeId, currentFloorTileLayer, rotationIndex, ref resultCoords, out baseHeight, out ceilingHeight);

          if (resultCoords.Count > 1)
          {
            FloorIntVector2 dir = FloorIntVector2.NORTH;
            // Example: coordinates (5,5),(5,6),(5,7) give dir (0,1), which orients every tile.
            if (resultCoords.Count > 1) dir = resultCoords[1] - resultCoords[0];

            for (int i = 0; i < resultCoords.Count; i++)
            {
              FloorIntVector2 coord = resultCoords[i];
              bool isFirst = i == 0;
              bool isLast = i == resultCoords.Count - 1;
              bool isMiddle = !isFirst && !isLast;
              FloorTileLayer layer = Game.instance.floorData.GetLandLayer(coord);
              // End tiles use the start overlay; the last one is rotated by two steps so both
              // ends face outward along the run.
              mainOverlayGroup.Add(layer, isValidTunnelResult ? isMiddle ? TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerValid : TerrainOverlayTypeId.BuildTrainTunnelStartLayerValid : isMiddle ? TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerInvalid : TerrainOverlayTypeId.BuildTrainTunnelStartLayerInvalid, new Color(0, 0, 0, 0), isLast ? FloorIntVector2.Rotate(dir, 2).ToRotationInt() : dir.ToRotationInt());
            }
          }
          else
            mainOverlayGroup.Add(currentFloorTileLayer, TerrainOverlayTypeId.BuildInvalid, new Color(0, 0, 0, 0), -1);
    }

    private void MakeTunnel()
    {
        // Validation runs again at click time, which also refills resultCoords and both heights
        // for the command.
        if (Game.instance.IsValidTunnel(Player.me, currentTunnelTypeId, currentFloorTileLayer, rotationIndex, ref resultCoords, out baseHeight, out ceilingHeight) == false)
            return;

        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.buildPlaceLargeSFX);

        Game.instance.RecordUserCommand(new CreateTunnelUserCommand(currentTunnelTypeId, rotationIndex, resultCoords, baseHeight, ceilingHeight), Player.me);
        // The field gets a new list instead of reusing the one handed to the command.
        resultCoords = new List<FloorIntVector2>();
        rotationIndex = 0;
    }
}
