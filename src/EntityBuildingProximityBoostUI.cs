/*
 * Shows the building's proximity boost by highlighting terrain and listing the entities it boosts.
 * Init stores the building, takes three highlight overlay groups, paints the overlays once in
 * Draw, builds one pooled row per target in DrawRows, then opens the panel. While the panel is
 * listening, a change to the building's target entities rebuilds only the rows, not the overlays.
 * Close returns the rows and overlay groups to their owners and raises an event on every target.
 * Init must run before the listeners are added, because those handlers read the stored building.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel that makes up the entity info panel
/// </summary>
public class EntityBuildingProximityBoostUI:EntitySubInfoUI
{    
    [Header("Rows")]
    public Transform buildingRowsTfm;
    public Transform landRouteRowsTfm;

    /// <summary>
    /// The building whose proximityBoostData feeds the overlays and rows; set in Init and cleared
    /// at the end of Close.
    /// </summary>
    private Building building;

    /// <summary>
    /// Overlay for layers under target buildings; filled in Draw.
    /// </summary>
    private HighlightOverlayGroup main1OverlayGroup;
    /// <summary>
    /// Overlay for the land layers of every target chunk coordinate.
    /// </summary>
    private HighlightOverlayGroup main2OverlayGroup;
    /// <summary>
    /// Overlay for the layers of target land routes.
    /// </summary>
    private HighlightOverlayGroup main3OverlayGroup;

    /// <summary>
    /// Neither set is read or written in this class.
    /// </summary>
    private HashSet<Building> checkedBuildingsHash = new HashSet<Building>();
    private HashSet<LandRoute> checkedLandRoutesHash = new HashSet<LandRoute>();

    public void Init(Building building)
    {
        this.building = building;

        // Groups are requested only when none is held. Close releases them and sets them to null,
        // so reopening the panel requests fresh groups instead of reusing released ones.
        if (main1OverlayGroup == null) {
            main1OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        }

        if (main2OverlayGroup == null) {
            main2OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        }

        if (main3OverlayGroup == null) {
            main3OverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);
        }

        // Overlays are drawn only here, so a later change to the targets updates the rows but
        // leaves the highlights as they were at Init.
        Draw();
        DrawRows();

        Open();
    }

    protected override void AddListeners()
    {
        base.AddListeners();

        // Unsubscribed in RemoveListeners on the same building, so building must still be set when
        // that runs.
        building.proximityBoostData.onTargetEntitiesChanged += ProximityBoostData_onTargetEntitiesChanged;
    }

    protected override void RemoveListeners()
    {
        base.RemoveListeners();

        building.proximityBoostData.onTargetEntitiesChanged -= ProximityBoostData_onTargetEntitiesChanged;
    }

    private void ProximityBoostData_onTargetEntitiesChanged()
    {
        DrawRows();
    }

    public override void Refresh()
    {

    }
                
    private void Draw()
    {
        // All three groups are emptied first, so Draw can be called again without stacking
        // duplicate highlights.
        main1OverlayGroup.Clear();
        main2OverlayGroup.Clear();
        main3OverlayGroup.Clear();

        // Each target chunk coordinate is mapped to its land layer and tinted with the
        // ProximityBoost overlay type.
        foreach (var chunkCoord in building.proximityBoostData.targetCoordHash) {
            var layer = Game.instance.floorData.GetLandLayer(chunkCoord);

            main2OverlayGroup.Add(layer, TerrainOverlayTypeId.ProximityBoost);
        }

        // Pooled set that records land route layers already added. It must be handed back with
        // ReusableData.Release once Draw is done with it.
        var layerHash = ReusableData.GetLayerHash();

        var entityCount = 0;
        foreach (var entity in building.proximityBoostData.targetEntities) {
            switch (entity.type) {
                case EntityInfo.Type.BUILDING:
                    var targetBuilding = entity as Building;

                    // A building's extra base layers are added with no duplicate check, so two
                    // target buildings sharing a layer add it twice.
                    foreach (var layer in targetBuilding.occupierData.additionalBaseLayers) {
                        main1OverlayGroup.Add(layer, TerrainOverlayTypeId.ProximityBoostTargetEntity);
                        entityCount++;
                    }
                    break;
                case EntityInfo.Type.LAND_ROUTE:
                    var targetLandRoute = entity as LandRoute;
                    for (var i = 0; i < targetLandRoute.layers.Count; i++) {
                        var layer = targetLandRoute.layers[i];
                        // HashSet.Add returns false for a layer already seen, so a layer shared by
                        // two routes is highlighted once. For example, routes over layers {A,B}
                        // and {B,C} add A, B and C, three entries in all.
                        if (!layerHash.Add(layer)) {
                            continue;
                        }

                        main3OverlayGroup.Add(layer, TerrainOverlayTypeId.ProximityBoostTargetEntity);
                        entityCount++;
                    }
                    break;
            }
        }

        ReusableData.Release(layerHash);
    }

    private void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingProximityBoostEntryRowUI>();
    }
        
    /// <summary>
    /// Both target kinds use the same row type; only the parent transform differs, which puts
    /// buildings and land routes in separate lists.
    /// </summary>
    private void DrawRows()
    {
        // Pooled rows of this type are reset before new ones are taken, so redrawing replaces the
        // list instead of adding to it.
        ClearRows();

        foreach (var targetEntity in building.proximityBoostData.targetEntities) {
            switch (targetEntity.type) {
                case EntityInfo.Type.BUILDING:
                    // This local row shadows the building field inside this case; the field itself
                    // is not touched.
                    var building = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingProximityBoostEntryRowUI>();
                                        
                    building.Init(targetEntity as Building);
                    building.Activate(buildingRowsTfm, true);
                    break;
                case EntityInfo.Type.LAND_ROUTE:
                    var landRoute = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingProximityBoostEntryRowUI>();

                    landRoute.Init(targetEntity as LandRoute);
                    landRoute.Activate(landRouteRowsTfm, true);
                    break;
            }
        }
    }

    public override void Close()
    {
        base.Close();

        // Rows and overlay groups are handed back before the reference to the building is dropped.
        ClearRows();

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main1OverlayGroup);
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main2OverlayGroup);
        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(main3OverlayGroup);

        main1OverlayGroup = null;
        main2OverlayGroup = null;
        main3OverlayGroup = null;

        // Raises UnitBoostIndicatorUpdated, with value 0, on each current target so that each one
        // can update its own boost indicator after the panel closes.
        foreach (var targetEntity in building.proximityBoostData.targetEntities) {
            targetEntity.AddEvent(EntityEvent.Type.UnitBoostIndicatorUpdated, 0);
        }

        // Cleared last because the target loop above still reads building.
        building = null;
    }
}
