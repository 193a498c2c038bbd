/*
 * Debug paint tool that adds or removes ice on the tile under the cursor while the left mouse
 * button is held. Enter borrows overlay group 0 from the highlight manager and Exit hands it back,
 * so Update and the highlight code expect Enter to have run first. Mouse down sets the painting
 * flag and paints once straight away. While the flag is set, each Update paints the hovered tile
 * again and refreshes its highlight. Holding Shift switches painting from adding ice to removing
 * it.
 */
using UnityEngine;

public class InputGodPaintIceState : InputBaseState
{
    //================================================================================
    // Constructor
    //================================================================================
    public InputGodPaintIceState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    //================================================================================
    // Variables (Private)
    //================================================================================
    private bool isPainting = false;
    private float lastPaintTimestamp;

    /// <summary>
    /// Overlay group borrowed in Enter and released in Exit; it is null outside that span, so
    /// UpdateHighlight relies on Enter having run.
    /// </summary>
    private HighlightOverlayGroup mainOverlayGroup;


    //================================================================================
    // Functions (Override)
    //================================================================================
    public override void Enter()
    {
        // The mountain-mine and natural-resource paint states in this document request the same
        // group index 0.
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }
    public override void Exit()
    {
        // Clearing the painting flag before leaving means a button release missed while another
        // state was active cannot leave painting switched on at the next Enter.
        StopPaint();

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;

        base.Exit();
    }

    public override void OnLeftMouseDown()
    {
        StartPaint();
    }

    public override void OnLeftMouseUp()
    {
        StopPaint();
    }

    /// <summary>
    /// Painting repeats every frame while the button is held, so dragging paints each tile passed
    /// over. Tiles that already have ice are skipped, so staying on one tile adds nothing more.
    /// </summary>
    public override void Update()
    {
        if(isPainting)
        {
            PaintIce();
        }

        UpdateHighlight();
    }

    public override InputManager.TerrainHitMode GetTerrainHitMode()
    {
        return InputManager.TerrainHitMode.BOTH;
    }

    //================================================================================
    // Functions (Private)
    //================================================================================
    private void StartPaint()
    {
        isPainting = true;
        // Paints at once so a single click changes the tile even if the button is released before
        // the next Update.
        PaintIce();
    }
    private void StopPaint()
    {
        isPainting = false;
    }

    private void PaintIce()
    {
        // No tile under the cursor, so there is nothing to add or remove.
        if (currentFloorTileLayer == null) return;

        if(IsShiftPressed())
        {
            RemoveIce();
        }
        else
        {
            // Ice is only added where the tile's land layer lies below water and the tile has no
            // ice layer yet. A tile without a land layer is skipped.
            FloorTileLayer landLayer = currentFloorTileLayer.parentTile.GetLandLayer();
            if(landLayer != null && 
               landLayer.IsBelowWater() && 
               !currentFloorTileLayer.parentTile.HasLayer(FloorTileLayer.Type.ICE))
            {
                FloorTileLayer iceLayer = currentFloorTileLayer.parentTile.AddIceLayer();
                // The new layer's first soft occupier gets its render created here so the ice
                // shows immediately.
                iceLayer.softOccupiers[0].CreateRender();
            }
        }
    }

    private void RemoveIce()
    {
        Debug.Log("RemoveIce - currentFloorTileLayer:" + currentFloorTileLayer);
        // Only a tile that already carries an ice layer is changed; otherwise removal does
        // nothing.
        if (currentFloorTileLayer.parentTile.TryGetLayer(FloorTileLayer.Type.ICE, out FloorTileLayer iceLayer))
        {
            Debug.Log("yes remove! - iceLayer.occupier:" + iceLayer.softOccupiers[0]);
            // The occupier is read before the layer is removed. The cast yields null if it is not
            // Ice, and then only the layer is removed.
            Ice ice = iceLayer.softOccupiers[0] as Ice;
            Debug.Log("---ice:" + ice);
            iceLayer.parentTile.RemoveLayer(iceLayer, iceLayer);

            if(ice != null)
            {
                Game.instance.DestroyIce(ice);
                // After the ice is destroyed, every neighbour coordinate in
                // FloorIntVector2.directions around the ice's base tile is passed to
                // RecheckIceNeighbours.
                foreach(FloorIntVector2 dir in FloorIntVector2.directions)
                {
                    FloorIntVector2 dirCoord = ice.occupierData.mainBaseLayer.coord + dir;
                    GameRender.instance.floorRender.RecheckIceNeighbours(dirCoord);
                }
            }
            
            
            
        }
    }

    private void UpdateHighlight()
    {
        if (currentFloorTileLayer == null) return;

        // The overlay is only rebuilt when the hovered layer changes; otherwise the previous
        // highlight stays as it is.
        if (hasFloorTileLayerChanged)
        {
            FloorTileLayer topWaterLayer = currentFloorTileLayer.parentTile.GetTopWaterLayer();
            bool isValid = true;

            mainOverlayGroup.Clear();
            mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.BuildValid : TerrainOverlayTypeId.BuildInvalid);
        }
    }
}
