/*
 * Runs a forestry building whose worker plants one tree per work cycle. The chosen tree type sets
 * the planting rules kept here: valid terrain categories, a plant time factor and the height
 * leeway the tree needs. TryWorkerUnitHeadToProduction checks the required items in incoming
 * storage, picks a reservable and reachable priority layer, gives the worker a new sapling and
 * consumes the incoming items. SendUnitToWork then picks a random sub-position and sends the
 * worker along that route. OnCompleteWorkerProcessing plants the tree if the tile is still valid
 * and reserved by the worker, and always releases the reservation and the sapling.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionForestryData : BuildingProductionData {

    /// <summary>
    /// Filled only from the saved refs in OnPostDeserialise and written back out as refs by
    /// Serialise.
    /// </summary>
    private List<FloorTileLayer> plantingLayers = new List<FloorTileLayer>(); // client only
    private List<FloorTileLayerRef> ppPlantingLayerFloorPositions = new List<FloorTileLayerRef>();

    // [Serialise][EditorData]
    public FloraID currentTreeTypeId;
    // [Serialise]
    public HashSet<TerrainId> zzz_currentValidTerrainHash = new HashSet<TerrainId>(FloorTileLayerTerrainTypeComparer.instance);
    /// <summary>
    /// Copied from the tree type's info by OnChangeTreeType and passed to every plantability check.
    /// </summary>
    public HashSet<TerrainCategory> currentValidTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance);
    /// <summary>
    /// Height clearance the tree needs; it is refreshed from the tree info on load rather than
    /// saved.
    /// </summary>
    public int currentTreeHeightLeewayNeeded;

    /// <summary>
    /// Multiplier applied to the base process time in GetProcessTime.
    /// </summary>
    public float currentPlantTimeFactor;

    /// <summary>
    /// Route found by TryWorkerUnitHeadToProduction, whose last layer is the planting tile;
    /// SendUnitToWork hands it to the worker and then clears it.
    /// </summary>
    private List<FloorTileLayer> selectedRouteLayers = new List<FloorTileLayer>();
    private List<FloorTileLayerRef> ppSelectedRouteLayerFloorPositions = new List<FloorTileLayerRef>();

    /// <summary>
    /// Planting tile reserved for the current trip; completion, cancelling and loss each unreserve
    /// it and set it to null.
    /// </summary>
    private FloorTileLayer currentWorkerTargetLayer;
    private FloorTileLayerRef ppCurrentWorkerTargetLayerRef;

    /// <summary>
    /// UId of the saved sapling, where -1 means none; otherwise it is resolved into
    /// lastPlantedSapling after load.
    /// </summary>
    private int ppLastPlantedSaplingUId = -1;
    // [Serialise]
    public Item lastPlantedSapling { get; private set; }
    // [Serialise]
    public FloorIntVector2 lastPlantedCoord = FloorIntVector2.ZERO; // for flaring
    // [Serialise]
    private Vector3 nextSubPosition;

    public BuildingProductionForestryData() {
        typeId = TypeID.Building_Production_Forestry;
    }

    public override BuildingProductionDataInfo GetInfo() {
        return this.building.GetInfo().GetAgeCompInfo<BuildingProductionForestryDataInfo>(this.building.age, EntityDataComponent.TypeID.Building_Production_Forestry);
    }

    public override BuildingProductionDataInfo GetUpgradeInfo() {
        return this.building.GetInfo().GetAgeCompInfo<BuildingProductionForestryDataInfo>(CustomEnumExt.ToNextAge(this.building.age), EntityDataComponent.TypeID.Building_Production_Forestry);
    }

    // ------------------------------------------
    // ~~~~~~~~~~~~~ Setup Methods ~~~~~~~~~~~~~~
    // ------------------------------------------
    //
    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);

        // Scenario A always plants palms; elsewhere the first plantable flora in the age's info is
        // used, and with none listed the tree type keeps its default.
        if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_A) {
            this.SetTreeTypeId(FloraID.PALM_TREE);
        } else {
            List<BuildingProductionForestryDataPlantableFloraSpec> flora_specs = ((BuildingProductionForestryDataInfo)this.GetInfo()).plantableFloraSpecs;
            if (flora_specs.Count > 0) {
                this.SetTreeTypeId(flora_specs[0].floraTypeId);
            }
        }
    }

    public override void OnPostDeserialise(Entity entity) {
        base.OnPostDeserialise(entity);

        // An empty category set, as left by saves that lack it, is rebuilt from the tree type.
        if (this.currentValidTerrainCategoryHash.Count == 0) {
            this.OnChangeTreeType();
        }
        // The height leeway is never saved, so it is always refreshed from the tree type.
        this.currentTreeHeightLeewayNeeded = this.currentTreeTypeId.ToInfo().heightOccupation;

        // Saved layer refs are looked up in the floor data to rebuild both layer lists.
        this.plantingLayers.Clear();
        for (int i = 0; i < this.ppPlantingLayerFloorPositions.Count; i++) {
            this.plantingLayers.Add(Game.instance.floorData.GetFloorTileLayerByRef(this.ppPlantingLayerFloorPositions[i]));
        }
        this.selectedRouteLayers.Clear();
        for (int i = 0; i < this.ppSelectedRouteLayerFloorPositions.Count; i++) {
            this.selectedRouteLayers.Add(Game.instance.floorData.GetFloorTileLayerByRef(this.ppSelectedRouteLayerFloorPositions[i]));
        }

        if (this.ppCurrentWorkerTargetLayerRef != null) {
            this.currentWorkerTargetLayer = this.ppCurrentWorkerTargetLayerRef.GetLayer();
        }

        if (this.ppLastPlantedSaplingUId != -1) {
            this.lastPlantedSapling = Game.instance.GetEntityByUId<Item>(this.ppLastPlantedSaplingUId);
        }
    }

    public override void OnDestroy() {
        this.OnLose();

        base.OnDestroy();
    }

    public override void OnLose() {
        base.OnLose();

        if (this.currentWorkerTargetLayer != null) {
            this.currentWorkerTargetLayer.Unreserve();
            this.currentWorkerTargetLayer = null;
        }
    }

    // ------------------------------------------
    // ~~~~~~~~~~~~~ Setter Methods ~~~~~~~~~~~~~
    // ------------------------------------------
    //
    public void SetTreeTypeId(FloraID newTreeTypeId) {
        // Returning early on an unchanged type keeps the priority layers from being cleared.
        if (newTreeTypeId == this.currentTreeTypeId) {
            return;
        }

        // don't clear priority if the variation is just between cyp and fir
        bool clear_priority = true;
        // Switching between fir and cypress in either direction keeps the priority layers; any
        // other change clears them.
        if (newTreeTypeId == FloraID.CYPRESS_TREE && this.currentTreeTypeId == FloraID.FIR_TREE) {
            clear_priority = false;
        } else if (newTreeTypeId == FloraID.FIR_TREE && this.currentTreeTypeId == FloraID.CYPRESS_TREE) {
            clear_priority = false;
        }
        if (clear_priority) {
            this.building.priorityLayersData.ClearAllPriorityLayers();
        }

        this.currentTreeTypeId = newTreeTypeId;
        // The derived planting rules are refreshed before the base is told of the new flora type.
        this.OnChangeTreeType();
        this.OnFloraTypeIdChanged(this.currentTreeTypeId);
    }

    private void OnChangeTreeType() {
        // The constructor builds a new set, so later changes here do not reach the set held by the
        // flora info.
        this.currentValidTerrainCategoryHash = new HashSet<TerrainCategory>(currentTreeTypeId.ToInfo().validTerrainCategoryHash, TerrainCategoryComparer.instance);
        this.currentPlantTimeFactor = this.currentTreeTypeId.ToInfo().plantTimeFactor;
        this.currentTreeHeightLeewayNeeded = this.currentTreeTypeId.ToInfo().heightOccupation;
    }

    // ------------------------------------------
    // ~~~~~~~~~ Production Data Methods ~~~~~~~~
    // ------------------------------------------
    //
    protected override bool TryWorkerUnitHeadToProduction(Unit unit) {
        this.selectedRouteLayers.Clear();

        // special case, check and reserve the saplings
        BuildingProductionDataInfo prod_info = this.GetInfo();
        // Requirements are walked from last to first; each is matched by item type, otherwise by
        // category, and one with neither is skipped. Items are only located here and the pooled
        // list is released, so nothing is consumed unless a route is found.
        int req_stack_amount = prod_info.itemRequirements.Count;
        BuildingProductionRequirement req;
        while (req_stack_amount-- > 0) {
            req = prod_info.itemRequirements[req_stack_amount];
            int stack_amount = req.amount;
            if (req.itemTypeId != ItemID._NONE) {
                List<Item> temp_items = ReusableData.GetItemList();
                if (!this.building.productionIncomingStorageData.TryFindStoredItems(req.itemTypeId, ref stack_amount, temp_items)) {
                    // cant find items, early quit
                    ReusableData.Release(temp_items);
                    return false;
                }
                ReusableData.Release(temp_items);
            } else if (req.itemCategory != Item.Category._NONE) {
                List<Item> temp_items = ReusableData.GetItemList();
                if (!this.building.productionIncomingStorageData.TryFindStoredItems(req.itemCategory, ref stack_amount, temp_items)) {
                    // cant find items, early quit
                    ReusableData.Release(temp_items);
                    return false;
                }
                ReusableData.Release(temp_items);
            }
        }

        // pathfinding from priority layers
        List<FloorTileLayer> prio_layers = this.building.priorityLayersData.GetLayers();
        // Only priority layers are considered; if there are none, or none is both reservable and
        // reachable, the method returns false and no worker leaves.
        if (prio_layers.Count > 0) {
            int prio_index = prio_layers.Count;
            // Layers are tried from the end of the list backwards, and the first that passes the
            // checks and gets a non-empty route is taken.
            while (prio_index-- > 0) {
                FloorTileLayer prio_layer = prio_layers[prio_index];
                if (prio_layer.CanReserveForPlantingTree(this.currentValidTerrainCategoryHash, this.building.ownerData.owner, this.currentTreeHeightLeewayNeeded)) {
                    // A snowman is not planted on a layer that already holds a snowman occupier;
                    // other tree types skip this check.
                    if (!((currentTreeTypeId == FloraID.SNOWMAN) && prio_layer.HasEnvironmentOccupier(currentTreeTypeId))) {
                        FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(this.selectedRouteLayers, this.building.occupierData.mainBaseLayer, prio_layers[prio_index], 25000);
                        if (this.selectedRouteLayers.Count > 0) {
                            this.currentWorkerTargetLayer = prio_layer;
                            break;
                        }
                    }
                }
            }
        }

        // A new sapling item is created for the worker to carry instead of taking one from
        // storage, and the last route layer is reserved for a future flora occupier of this type,
        // tied to this unit.
        if (this.selectedRouteLayers.Count > 0) {
            FloraInfo flora_info = this.currentTreeTypeId.ToInfo();

            Item sapling = Game.instance.CreateItem(ItemID.SAPLING, this.building.ownerData.owner, this.building, unit);
            this.selectedRouteLayers[this.selectedRouteLayers.Count - 1].ReserveForFutureOccupier(EntityInfo.Type.FLORA, (byte)flora_info.typeId, unit);
            unit.SetTargetItem(sapling);
            unit.PickUpItem(sapling, true);

            if (this.building.productionIncomingStorageData != null) {
                // All stored incoming items are consumed, whatever the requirement amounts were,
                // walking the list backwards.
                List<Item> temp_items = ReusableData.GetItemList();
                this.building.productionIncomingStorageData.GetAllStoredItems(temp_items);
                int ii = temp_items.Count;
                while (ii-- > 0) {
                    this.building.ConsumeItem(temp_items[ii]);
                }
                ReusableData.Release(temp_items);
            }

            // The unit must be a ForesterUnit; the as cast gives null for any other type.
            ForesterUnit forester_unit = unit as ForesterUnit;
            forester_unit.ToggleCarrySapling(true);

            return true;
        }

        return false;
    }

    protected override void SendUnitToWork(Unit unit) {
        FloraInfo flora_info = this.currentTreeTypeId.ToInfo();

        // Each axis gets a random offset in thousandths within plus or minus maxSubPositionOffset,
        // seeded with the building uid and uid + 1 so x and y differ. Example: an offset of 0.25
        // gives integer bounds -250 and 250, and a draw of 120 becomes 0.12.
        float sub_position_x = this.building.ownerData.owner.GetRandomRange(Mathf.FloorToInt(-flora_info.maxSubPositionOffset * 1000f), Mathf.FloorToInt(flora_info.maxSubPositionOffset * 1000f), this.building.uid) / 1000f;
        float sub_position_y = this.building.ownerData.owner.GetRandomRange(Mathf.FloorToInt(-flora_info.maxSubPositionOffset * 1000f), Mathf.FloorToInt(flora_info.maxSubPositionOffset * 1000f), this.building.uid + 1) / 1000f;
        // Kept so that OnCompleteWorkerProcessing plants at the same sub-position the worker
        // walked to; it is saved for a trip still under way.
        this.nextSubPosition = new Vector3(sub_position_x, sub_position_y, 0f);
        FloorTileLayerSubLocation sub_location = ReusableData.GetLayerSubLocation();
        sub_location.layer = this.selectedRouteLayers[this.selectedRouteLayers.Count - 1];
        sub_location.subX = sub_position_x;
        sub_location.subY = sub_position_y;

        unit.HeadToWork(this.selectedRouteLayers, sub_location);
        // removal of temporary fix
        this.selectedRouteLayers.Clear();
    }

    public override bool OnWorkerUnitReachWork(Unit unit) {
        ForesterUnit forester_unit = unit as ForesterUnit;
        // The carried sapling is hidden once the worker arrives.
        forester_unit.ToggleCarrySapling(false);

        return base.OnWorkerUnitReachWork(unit);
    }

    protected override float GetProcessTime(Unit unit = null) {
        // plant time is longer depending on the type of plant
        float prod_time = base.GetProcessTime(unit);
        // Example: base time 10, plant factor 1.5 and a snow factor of 2 give 30; the snow factor
        // only applies when the target layer's first terrain category is Snow.
        float growth_time_snow_factor = 1f;
        if (this.currentWorkerTargetLayer != null) {
            if (this.currentWorkerTargetLayer.terrainCategory1 == TerrainCategory.Snow || this.currentWorkerTargetLayer.terrainCategory1 == TerrainCategory.Snow) {
                growth_time_snow_factor = Game.instance.codex.terrainInfo.snowTreeGrowthTimeFactor;
            }
        }
        return prod_time * this.currentPlantTimeFactor * growth_time_snow_factor;
    }

    public override void OnCompleteWorkerProcessing(Unit unit) {

        Game.instance.AddCustomLog(new DebugGameCustomLogCommand.Entry() {
            type = DebugGameCustomLogCommand.EntryType.ForestrCompleteWorking,
            uid = this.building.uid
        });

        // The tree is planted only if the worker's tile can still take it and is still reserved by
        // this worker; otherwise the trip still consumes the sapling and completes.
        if (unit.locomotorData.currentLayer.CanPlantTree(this.currentValidTerrainCategoryHash, this.building.ownerData.owner, this.currentTreeHeightLeewayNeeded)
            && unit.locomotorData.currentLayer.IsReservedBy(unit)) {
            // plant tree
            FloraInfo flora_info = this.currentTreeTypeId.ToInfo();

            // cache rng results
            float plant_rotations = this.building.ownerData.owner.GetRandomRange(0f, 360f, this.building.uid + 2);
            float scale = this.building.ownerData.owner.GetRandomRange(flora_info.minPlantScale, flora_info.maxPlantScale, this.building.uid + 10);

            // fail-safe. Sometimes the flora grids get messed up and the floor tile is not 'cleared'.
            if (unit.locomotorData.currentLayer.layerAbove != null) {
                // When the tile has a layer above, the scale is clamped to at most 1.
                if (scale > 1f) {
                    scale = 1f;
                }
            }

            Flora flora = Game.instance.CreateFlora(this.currentTreeTypeId, unit.locomotorData.currentLayer, FloorIntVector2.DEFAULT_ROTATION, this.nextSubPosition, plant_rotations, scale);
            flora.Plant(unit);

            this.building.ownerData.owner.OnTreePlanted(flora);

            // flaring
            this.lastPlantedCoord = flora.occupierData.mainBaseLayer.coord;

            // daily stats
            this.building.buildingLifetimeStatsData.RegisterItem(unit.carryingItem.typeId);
        }

        // The reservation is released whether or not planting happened.
        if (this.currentWorkerTargetLayer != null) {
            this.currentWorkerTargetLayer.Unreserve();
            this.currentWorkerTargetLayer = null;
        }

        // The sapling is consumed on every path, then the worker returns as
        // WORKER_FROM_PROCESSING.
        Game.instance.ConsumeItem(this.building.ownerData.owner, unit.carryingItem);
        unit.UnsetCarryingItem();

        this.OnCompleteBuildingProcessing();

        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    public override void OnWorkerReturnFromProcessing(Unit unit) {
        // Each return counts one SAPLING as produced.
        this.RecordItemProductionComplete(ItemID.SAPLING);
        base.OnWorkerReturnFromProcessing(unit);
    }

    protected override void CancelProduction() {
        base.CancelProduction();

        if (this.currentWorkerTargetLayer != null) {
            this.currentWorkerTargetLayer.Unreserve();
            this.currentWorkerTargetLayer = null;
        }
    }


    // ------------------------------------------
    // ~~~~~~~~~~~~~ Serialisation ~~~~~~~~~~~~~~
    // ------------------------------------------
    //
    public override int Serialise(byte[] buffer, int offset) {
        // Layers are written as refs, since OnPostDeserialise rebuilds them from refs.
        List<FloorTileLayerRef> plantingLayerList = new List<FloorTileLayerRef>();
        int countPre = this.plantingLayers.Count;
        for (int i = 0; i < countPre; i++) {
            plantingLayerList.Add(this.plantingLayers[i].GetRef());
        }
        offset = DataEncoder.EncodeList(plantingLayerList, buffer, offset);

        List<FloorTileLayerRef> selectedRouteLayerList = new List<FloorTileLayerRef>();
        countPre = this.selectedRouteLayers.Count;
        for (int i = 0; i < countPre; i++) {
            selectedRouteLayerList.Add(this.selectedRouteLayers[i].GetRef());
        }
        offset = DataEncoder.EncodeList(selectedRouteLayerList, buffer, offset);

        offset = DataEncoder.Encode(this.currentTreeTypeId, buffer, offset);

        // Write order must match Deserialise: planting refs, route refs, tree type, terrain hash,
        // plant time factor, target layer, sapling, planted coord, sub-position, category set,
        // then the base data.
        offset = DataEncoder.Encode(this.zzz_currentValidTerrainHash, buffer, offset);
        offset = DataEncoder.Encode(this.currentPlantTimeFactor, buffer, offset);

        offset = DataEncoder.EncodeFloorTileLayer(this.currentWorkerTargetLayer, buffer, offset);
        offset = DataEncoder.EncodeEntity(this.lastPlantedSapling, buffer, offset);
        offset = DataEncoder.Encode(this.lastPlantedCoord, buffer, offset);
        offset = DataEncoder.Encode(this.nextSubPosition, buffer, offset);
        offset = DataEncoder.Encode(this.currentValidTerrainCategoryHash, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        this.ppPlantingLayerFloorPositions = new List<FloorTileLayerRef>();
        offset = DataEncoder.DecodeList(out this.ppPlantingLayerFloorPositions, buffer, offset);
        this.ppSelectedRouteLayerFloorPositions = new List<FloorTileLayerRef>();
        offset = DataEncoder.DecodeList(out this.ppSelectedRouteLayerFloorPositions, buffer, offset);

        offset = DataEncoder.Decode(out this.currentTreeTypeId, buffer, offset);        

        // Later fields are read only when the save's bundle version reaches each threshold;
        // otherwise they keep their current values, and an empty category set is rebuilt in
        // OnPostDeserialise.
        if (Game.instance.currentBundleVersion >= 493) {
            offset = DataEncoder.Decode(out this.zzz_currentValidTerrainHash, buffer, offset);
            offset = DataEncoder.Decode(out this.currentPlantTimeFactor, buffer, offset);
        }

        // The target layer comes back as a ref and the sapling as a UId; both are resolved in
        // OnPostDeserialise.
        offset = DataEncoder.DecodeFloorTileLayer(out this.ppCurrentWorkerTargetLayerRef, buffer, offset);
        offset = DataEncoder.DecodeEntity(out this.ppLastPlantedSaplingUId, buffer, offset);

        if (Game.instance.currentBundleVersion >= 241) {
            offset = DataEncoder.Decode(out this.lastPlantedCoord, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 993) {
            offset = DataEncoder.Decode(out this.nextSubPosition, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 1120) {
            offset = DataEncoder.Decode(out this.currentValidTerrainCategoryHash, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
