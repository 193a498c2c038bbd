/*
 * Lets the player pick a flag tile next to one of a building's custom entrances. Enter creates a
 * preview flag owned by the player and takes the main overlay group. SetBuilding, which must come
 * after Enter because it fills that group, finds the tile in front of each entrance and marks it
 * valid or invalid. Update moves the preview to the hovered tile and hides it when no tile is
 * hovered, and a left click checks the hovered tile against the valid pairs. Exit restores
 * adjusted tile heights, destroys the preview render and releases the overlay group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputFlagBuildingState : InputBaseState
{
    /// <summary>
    /// Preview flag; its render is created in Enter and destroyed in Exit.
    /// </summary>
    private Flag tempFlag;

    private Building targetBuilding;

    private HighlightOverlayGroup mainOverlayGroup;

    private List<FloorTileLayer> invalidPossibleFloorTileLayers = new List<FloorTileLayer>();

    private List<FloorTileLayer> validPossibleFloorTileLayers = new List<FloorTileLayer>();

    /// <summary>
    /// One entry per valid tile; hovering and clicking look up the hovered tile in this list.
    /// </summary>
    private List<AdditionalFlagBuildingLayerPair> potentialFloorTileLayerPairs = new List<AdditionalFlagBuildingLayerPair>();

    /// <summary>
    /// Each tile here is reset from its stored height by ClearAdjustedLayers.
    /// </summary>
    private List<FloorTileLayer> affectedLayers = new List<FloorTileLayer>();

    public InputFlagBuildingState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug)
    {
    }

    public override void Enter()
    {
        tempFlag = Entity.GenerateObject<Flag>(0);
        tempFlag.layer = currentFloorTileLayer;
        tempFlag.SetOwner(Player.me);
        tempFlag.CreateRender();
        mainOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(RenderLayers.Main);
    }

    public override void Exit()
    {
        base.Exit();
        ClearAdjustedLayers();
        tempFlag.DestroyRender();
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(mainOverlayGroup);
        mainOverlayGroup = null;
    }

    public override void OnLeftMouseDown()
    {
        PlaceFlag();
    }

    public override void Update()
    {
        UpdateFlag();
    }

    /// <summary>
    /// The lists are replaced rather than cleared, but highlights already added to the overlay
    /// group by an earlier call stay there.
    /// </summary>
    public void SetBuilding(Building building)
    {
        targetBuilding = building;
        invalidPossibleFloorTileLayers = new List<FloorTileLayer>();
        validPossibleFloorTileLayers = new List<FloorTileLayer>();
        potentialFloorTileLayerPairs = new List<AdditionalFlagBuildingLayerPair>();
        List<FloorIntVector2Direction> customEntranceDirections = targetBuilding.GetInfo<BuildingInfo>().customEntranceDirections;
        int i = customEntranceDirections.Count;
        // Runs from the last entrance direction to the first, so with 3 directions the indices are
        // 2, 1, 0 and the lists fill in reverse order.
        while (i-- > 0)
        {
            FloorTileLayer entranceLayer = targetBuilding.occupierData.GetAdditionalLayerByOffset(customEntranceDirections[i].coord);
            // The entrance offset is first mapped to the building's tile, then the direction is
            // rotated by the building's rotation and added. For example, an entrance tile at (5,7)
            // with a rotated direction of (0,1) gives (5,8).
            FloorIntVector2 coord = entranceLayer.coord + FloorIntVector2.Rotate(customEntranceDirections[i].dir, building.occupierData.rotation);
            // The lookup is tied to the low height of the building's main base tile, so the flag
            // tile sits on the building's level or above it.
            FloorTileLayer layer = Game.instance.floorData.GetFloorTileLayerAbove(coord, targetBuilding.occupierData.mainBaseLayer.lowHeight);
            // Off the map there is no tile; a tile where the player may place a flag is a
            // candidate paired with its entrance tile, any other is shown as invalid.
            if (layer == null)
            {
                continue;
            }
            // The validity details are written to a shared reusable result and not read here.
            if (Game.instance.IsValidFlagPosition(Player.me, layer, ref ReusableData.tempValidityResult))
            {
                validPossibleFloorTileLayers.Add(layer);
                potentialFloorTileLayerPairs.Add(new AdditionalFlagBuildingLayerPair { flagLayer = layer, buildingLayer = entranceLayer });
            }
            else
            {
                invalidPossibleFloorTileLayers.Add(layer);
            }
        }
        // Invalid tiles are added before valid ones, each with its own overlay type.
        mainOverlayGroup.Add(invalidPossibleFloorTileLayers, TerrainOverlayTypeId.BuildInvalid);
        mainOverlayGroup.Add(validPossibleFloorTileLayers, TerrainOverlayTypeId.BuildValid);
    }

    private void UpdateFlag()
    {
        // Nothing is done while the cursor stays on the same tile.
        if (!hasFloorTileLayerChanged)
        {
            return;
        }
        if (currentFloorTileLayer == null)
        {
            // With 0 the preview is hidden off the map; with 1 below it is shown again.
            tempFlag.AddEvent(EntityEvent.Type.EntityToggleVisibility, 0);
            return;
        }
        tempFlag.AddEvent(EntityEvent.Type.EntityToggleVisibility, 1);
        tempFlag.layer = currentFloorTileLayer;
        // A hovered tile that is not one of the valid flag tiles has all adjusted heights
        // restored.
        if (null != potentialFloorTileLayerPairs.Find((AdditionalFlagBuildingLayerPair _pair) => _pair.flagLayer == currentFloorTileLayer))
        {
            tempFlag.layer = currentFloorTileLayer;
        }
        else
        {
            ClearAdjustedLayers();
        }
        // Tells the preview render that the flag's tile has changed.
        tempFlag.AddEvent(EntityEvent.Type.PositionUpdated, 0);
    }

    private void PlaceFlag()
    {
        // Only tiles found in the pair list are accepted; on a match the adjusted heights are
        // restored and the preview moves onto the tile.
        AdditionalFlagBuildingLayerPair additionalFlagBuildingLayerPair = potentialFloorTileLayerPairs.Find((AdditionalFlagBuildingLayerPair _pair) => _pair.flagLayer == currentFloorTileLayer);
        Debug.Log("---validPair:" + additionalFlagBuildingLayerPair);
        if (additionalFlagBuildingLayerPair != null)
        {
            ClearAdjustedLayers();
            tempFlag.layer = currentFloorTileLayer;
        }
        else
        {
            Debug.Log("nope!!");
        }
    }

    private void ClearAdjustedLayers()
    {
        // Walks the list from the end and resets each tile's height, leaving the list itself
        // unchanged.
        for (int i = affectedLayers.Count - 1; i >= 0; i--)
        {
            affectedLayers[i].ResetFromStoredHeight();
        }
    }
}
