/*
 * Draws a map-editor marker for a scenario player's start position. It tints the marker's meshes
 * in the player's primary colour. When the headquarters overlay is on, it also highlights the
 * marker's footprint tiles and the tiles within a level-1 colony ship's ownership range.
 * OnCreation stores the marker entity, redraws everything and listens for overlay toggles; a
 * property-change event redraws colour and overlays again. The two overlay groups are fetched on
 * the first position update, cleared on every update and cleared again by Reset.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ScenarioPlayerStartMarkerRender : UtilityRender
{

    public List<UnitMeshRendererMaterialRef> colouredMeshRendererRefs;

    public override void OnCreation(Entity entity)
    {
        // The marker must be stored before base.OnCreation, because the base calls
        // OnPositionUpdated, and that override reads the marker when the overlay is on.
        this.scenarioPlayerStartMarker = entity as ScenarioPlayerStartMarker;
        base.OnCreation(entity);
        this.UpdateAll();
        GameEventAggregator.Listen(this, "MAP_EDITOR_HEADQUARTERS_OVERLAY", new Action(this.OnOverlayToggled));
    }

    private void OnOverlayToggled()
    {
        this.OnPositionUpdated();
    }

    private void UpdateAll()
    {
        this.UpdateColour();
        this.OnPositionUpdated();
    }

    protected override void OnPositionUpdated()
    {
        base.OnPositionUpdated();
        if (this.footprintOverlayGroup == null)
        {
            this.footprintOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        }
        // Both groups are cleared before any redraw, so old highlights disappear even when the
        // method returns early because the overlay is off.
        this.footprintOverlayGroup.Clear();
        if (this.initialTerritoryOverlayGroup == null)
        {
            this.initialTerritoryOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        }
        this.initialTerritoryOverlayGroup.Clear();
        if (!ProjectRomeUser.me.IsMapEditorHeadquartersOverlayOn())
        {
            return;
        }
        Color color;
        // If the colour id has no entry, color stays at its default of transparent black.
        ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(this.scenarioPlayerStartMarker.scenarioPlayer.colourId, out color);
        // Each footprint offset is rotated with the marker and added to the marker's main tile;
        // offsets with no land layer underneath are skipped.
        foreach (BuildingBaseOffset buildingBaseOffset in UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets)
        {
            FloorIntVector2 floorIntVector = buildingBaseOffset.coord;
            floorIntVector.Rotate(this.scenarioPlayerStartMarker.occupierData.rotation);
            FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(this.scenarioPlayerStartMarker.occupierData.mainBaseLayer.coord + floorIntVector);
            if (landLayer != null)
            {
                this.footprintOverlayGroup.Add(landLayer, TerrainOverlayTypeId.MapEditorHeadquartersMarkerFloor, color, -1);
            }
        }
        BuildingMilitaryDataInfo ageCompInfo = BuildingID.Colony_Ship.ToInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(Age.LEVEL_1);
        int ownershipRange = ageCompInfo.ownershipRange;
        // The territory centre is the main tile plus the colony ship's first target location,
        // rotated to the marker's orientation.
        FloorIntVector2 floorIntVector2 = this.scenarioPlayerStartMarker.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(ageCompInfo.targetLocations[0].coord, this.scenarioPlayerStartMarker.occupierData.rotation);
        // Scans a square of side 2r+1 around the centre; for r = 4 that is 9 by 9, or 81 tiles.
        for (int i = -ownershipRange; i <= ownershipRange; i++)
        {
            for (int j = -ownershipRange; j <= ownershipRange; j++)
            {
                FloorIntVector2 floorIntVector3 = floorIntVector2 + new FloorIntVector2(i, j);
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(floorIntVector3);
                if (floorTile != null)
                {
                    float distance = FloorIntVector2.Distance(floorIntVector2, floorIntVector3);
                    if (this.scenarioPlayerStartMarker.occupierData.IsAdditionalLayer(floorIntVector3))
                    {
                        distance = 0f;
                    }
                    // The test 1 - (d/r)² > 0 holds exactly when d < r, so it picks a disc that
                    // excludes its rim. For r = 4, d = 3 gives 0.4375 and the tile is kept, while
                    // d = 4 gives 0 and the tile is dropped. Tiles in the marker's additional
                    // layers are forced to d = 0 and always kept. If r = 0, then 0/0 is NaN, the
                    // test fails and no tile is added.
                    if (1f - distance / ownershipRange * (distance / ownershipRange) > 0f)
                    {
                        this.initialTerritoryOverlayGroup.Add(floorTile.GetTopSolidLayer(), TerrainOverlayTypeId.MapEditorHeadquartersMarkerFloor, color, -1);
                    }
                }
            }
        }
    }

    private void UpdateColour()
    {
        // The shared static property block is cleared first, so a colour set by another renderer
        // does not leak in. If the colour lookup fails, the meshes get the block without _Color.
        EntityRender.propertyBlock.Clear();
        Color playerColour;
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(this.scenarioPlayerStartMarker.scenarioPlayer.colourId, out playerColour))
        {
            EntityRender.propertyBlock.SetColor("_Color", playerColour);
        }
        foreach (UnitMeshRendererMaterialRef unitMeshRendererMaterialRef in this.colouredMeshRendererRefs)
        {
            unitMeshRendererMaterialRef.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, unitMeshRendererMaterialRef.materialIndex);
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (base.ProcessEvent(entityEvent))
        {
            return false;
        }
        if (entityEvent.type == EntityEvent.Type.ScenarioStartMarkerPropertyChange)
        {
            // Repaints the colour and rebuilds both overlays when the marker's properties change.
            this.UpdateAll();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Assumes OnPositionUpdated has already run, because both overlay groups are dereferenced here
    /// before being released.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        this.footprintOverlayGroup.Clear();
        this.footprintOverlayGroup = null;
        this.initialTerritoryOverlayGroup.Clear();
        this.initialTerritoryOverlayGroup = null;
    }

    private HighlightOverlayGroup footprintOverlayGroup;

    private HighlightOverlayGroup initialTerritoryOverlayGroup;

    private ScenarioPlayerStartMarker scenarioPlayerStartMarker;
}
