/*
 * Debug paint tool for natural resources. Holding the left button adds to resources under the
 * cursor, or subtracts from them with Shift, and can create a new resource on a valid empty land
 * tile. Enter borrows overlay group 0 and Exit stops painting and returns it. While painting,
 * Update paints every frame, or every 0.1 seconds while Control is held. Each frame it also
 * highlights the hovered tile as a valid or invalid add or remove and shows a tooltip for any
 * resource there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputGodPaintNaturalResourcesState : InputBaseState
{
    //================================================================================
    // Constructor
    //================================================================================
    public InputGodPaintNaturalResourcesState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    //================================================================================
    // Variables (Private)
    //================================================================================
    
    private bool isPainting = false;
    /// <summary>
    /// Time of the last successful change; it is only read while Control slows painting down.
    /// </summary>
    private float lastPaintTimestamp;

    private HighlightOverlayGroup mainOverlayGroup;

    //================================================================================
    // Variables (Pubic)
    //================================================================================
    public NaturalResourceID currentNaturalResourceTypeId { get; private set; }

    //================================================================================
    // Event
    //================================================================================
    public static event Action<NaturalResourceID> onNaturalResourceTypeChanged;

    //================================================================================
    // Functions (Override)
    //================================================================================
    public override void Enter()
    {
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
    }
    public override void Exit()
    {
        StopPaint();

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
    }

    public override void OnLeftMouseDown()
    {
        if (Input.GetKey(KeyCode.R))
        {
            TryRotateNaturalResource();
        }
        else
        {
            StartPaint();
        }
    }

    public override void OnLeftMouseUp()
    {
        StopPaint();
    }

    public override void OnScrollLeft()
    {
        ChangeNaturalResource(-1);
    }

    public override void OnScrollRight()
    {
        ChangeNaturalResource(1);
    }

    public override void Update()
    {
        if (isPainting)
        {
            // Without Control, painting runs every frame. With Control it runs at most once per
            // 0.1 s after the last change: a change at 3.00 allows the next one on the first frame
            // after 3.10.
            if (!IsControlPressed() || Time.time > lastPaintTimestamp + 0.1f)
            {
                PaintResource();
            }
        }

        UpdateHighlight();
        UpdateTooltip();
    }

    //================================================================================
    // Functions (Public)
    //================================================================================
    public void ChangeNaturalResource(NaturalResourceID naturalResourceTypeId)
    {
        currentNaturalResourceTypeId = naturalResourceTypeId;
        if (onNaturalResourceTypeChanged != null)
        {
            onNaturalResourceTypeChanged(currentNaturalResourceTypeId);
        }
    }

    //================================================================================
    // Functions (Private)
    //================================================================================

    private void ChangeNaturalResource(int change)
    {
        // Steps the id as an integer and wraps it within 0..Count-1 of the codex list, treating
        // enum values as list positions. With 4 entries, id 3 + 1 becomes 0 and id 0 − 1 becomes
        // 3.
        List<NaturalResourceInfo> naturalResourceList = Game.instance.codex.GetNaturalResources();
        int naturalResourceTypeIdInt = (int)currentNaturalResourceTypeId;
        naturalResourceTypeIdInt += change;
        if (naturalResourceTypeIdInt < 0)
        {
            naturalResourceTypeIdInt = naturalResourceList.Count - 1;
        }
        else if (naturalResourceTypeIdInt >= naturalResourceList.Count)
        {
            naturalResourceTypeIdInt = 0;
        }
        currentNaturalResourceTypeId = (NaturalResourceID)naturalResourceTypeIdInt;
        if (onNaturalResourceTypeChanged != null)
        {
            onNaturalResourceTypeChanged(currentNaturalResourceTypeId);
        }

    }

    private void TryRotateNaturalResource()
    {
        // Only natural resource entities under the cursor are rotated; a click on anything else
        // does nothing.
        if (GetEntityRenderAtInputPosition(out EntityRender entityRender))
        {
            if (entityRender.entity.type == EntityInfo.Type.NATURAL_RESOURCE)
            {
                (entityRender.entity as NaturalResource).Rotate();
            }
        }
    }

    /// <summary>
    /// Adding is allowed on a land layer that is not below water and is either empty or already
    /// holds a resource of the selected type below its maxAmount. Any other occupier blocks it.
    /// </summary>
    private bool IsValidAdd(FloorTileLayer checkFloorTileLayer)
    {
        if (checkFloorTileLayer == null) return false;
        if (checkFloorTileLayer.type != FloorTileLayer.Type.LAND) return false;
        if (checkFloorTileLayer.IsBelowWater()) return false;
        if (checkFloorTileLayer.IsOccupied())
        {
            if (!checkFloorTileLayer.HasOccupier(out NaturalResource natRes) ||
                natRes.typeId != currentNaturalResourceTypeId ||
                natRes.amount >= natRes.GetInfo<NaturalResourceInfo>().maxAmount)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Removal needs only a natural resource occupier on the tile, of any type.
    /// </summary>
    private bool IsValidRemove(FloorTileLayer checkFloorTileLayer)
    {
        if (checkFloorTileLayer == null) return false;
        if (checkFloorTileLayer.HasOccupier(out NaturalResource natRes))
        {
            return true;
        }

        return false;
    }

    private void StartPaint()
    {
        isPainting = true;
        // Paints at once so a single click changes the amount even if the button is released
        // before the next Update.
        PaintResource();
    }
    private void StopPaint()
    {
        isPainting = false;
    }

    private void PaintResource()
    {
        // Shift turns each paint step into a decrease of 1; otherwise each step adds 1.
        int amountChange = IsShiftPressed() ? -1 : 1;

        // A resource whose render is hit by the cursor is adjusted first, even when it stands on a
        // different tile from the hovered layer.
        if (GetEntityRenderAtInputPosition(out EntityRender entityRender) &&
            entityRender.entity.type == EntityInfo.Type.NATURAL_RESOURCE)
        {
            (entityRender.entity as NaturalResource).AdjustAmount(amountChange);
            lastPaintTimestamp = Time.time;
        }
        else
        {
            if(currentFloorTileLayer != null)
            {
                // A new resource is only created when adding onto an empty, valid tile. Otherwise
                // any resource already on the tile is adjusted by the step, either up or down.
                if (currentFloorTileLayer.IsUnoccupied() && amountChange > 0 && IsValidAdd(currentFloorTileLayer))
                {
                    NaturalResource natRes = Game.instance.CreateNaturalResource(currentNaturalResourceTypeId, currentFloorTileLayer);
                    natRes.CreateRender();
                    lastPaintTimestamp = Time.time;

                    // Heights of neighbouring land are fitted to the new resource's tile edges.
                    AdjustLandForNewNaturalResource(natRes);

                    
                }
                else
                {
                    NaturalResource natRes = null;
                    if (currentFloorTileLayer.HasOccupier(out natRes))
                    {
                        natRes.AdjustAmount(amountChange);
                        lastPaintTimestamp = Time.time;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each top land neighbour not connected to the resource's tile, the two neighbour corners
    /// on the shared edge are set to the resource tile's upper corner heights for that edge. The
    /// indices are crossed: neighbour corner 0 takes the resource's corner 1, and corner 1 takes
    /// corner 0.
    /// </summary>
    private void AdjustLandForNewNaturalResource(NaturalResource natRes)
    {
        List<FloorTileLayer> layers = ReusableData.GetLayerList();
        natRes.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(layers);
        foreach(FloorTileLayer layer in layers)
        {
            int[] cornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(layer.coord - natRes.occupierData.mainBaseLayer.coord);
            int[] layerNaturalResourceCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(natRes.occupierData.mainBaseLayer.coord - layer.coord);

            layer.SetCoreCornerHeight(layerNaturalResourceCornerIndices[0], natRes.occupierData.mainBaseLayer.upperHeightData[cornerIndices[1]]);
            layer.SetCoreCornerHeight(layerNaturalResourceCornerIndices[1], natRes.occupierData.mainBaseLayer.upperHeightData[cornerIndices[0]]);
        }
        // The list comes from ReusableData and is handed back once the loop is done.
        ReusableData.Release(layers);
    }

    private void UpdateHighlight()
    {
        // The overlay is cleared every frame, so with no tile hovered it stays empty.
        mainOverlayGroup.Clear();
        if (currentFloorTileLayer != null)
        {
            // With Shift held the tile shows whether removal would work; otherwise it shows
            // whether adding would.
            if (IsShiftPressed())
            {
                bool isValid = IsValidRemove(currentFloorTileLayer);
                mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.MapEditorNaturalResourceRemoveValid : TerrainOverlayTypeId.MapEditorNaturalResourceRemoveInvalid);
            }
            else
            {
                bool isValid = IsValidAdd(currentFloorTileLayer);
                mainOverlayGroup.Add(currentFloorTileLayer, isValid ? TerrainOverlayTypeId.MapEditorNaturalResourceAddValid : TerrainOverlayTypeId.MapEditorNaturalResourceAddInvalid);
            }
        }

    }

    /// <summary>
    /// The tooltip shows the hovered tile's resource and is hidden when the cursor is off the
    /// terrain or the tile has no resource.
    /// </summary>
    private void UpdateTooltip()
    {
        if (currentFloorTileLayer == null)
        {
            Tooltip2UI.instance.Deactivate();
            return;
        }

        if (currentFloorTileLayer.HasOccupier(out NaturalResource natRes))
        {
            Tooltip2UI.instance.Activate(natRes, Tooltip2UI.State.DEFAULT, "");
        }
        else
        {
            Tooltip2UI.instance.Deactivate();
        }
    }

}
