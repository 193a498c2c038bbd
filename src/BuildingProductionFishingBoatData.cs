/*
 * Runs a fishing station whose work is done by a boat rather than by a walking worker. When
 * construction completes, a boat is created at the pier, its first worker becomes the building's
 * unit, and the boat is sent to a fishing spot. The building's current priority spot is preferred,
 * with the nearest reachable spot as the fallback. When the boat docks, its catch is copied into
 * activeUnloadingResourceStacks and a timed unload starts. ProcessUnloadComplete then turns those
 * stacks into items, advances the priority index and sends the boat out again. Linked entities are
 * saved as UIds and resolved in OnPostDeserialise; the route itself is not saved.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionFishingBoatData : BuildingProductionData {

    /// <summary>
    /// UId read by Deserialise, where -1 means none was saved; OnPostDeserialise turns it into
    /// targetWaterContent.
    /// </summary>
    private int ppTargetWaterContentUId = -1;

    // [Serialise][EditorData]
    public WaterContent targetWaterContent;

    /// <summary>
    /// UId read by Deserialise, where -1 means none; OnPostDeserialise turns it into boat.
    /// </summary>
    private int ppBoatUId = -1;

    // [Serialise]
    public FishingBoat boat;

    /// <summary>
    /// Sea route shared by both searches in CalculateRouteToFishingSpot; it is cleared before a
    /// search, handed to the boat when it heads out, and is not serialised.
    /// </summary>
    private List<FloorTileLayer> route = new List<FloorTileLayer>();
    private FloorTileLayerSubLocation routeExtraSub;

    // [Serialise]
    public List<ItemStack> activeUnloadingResourceStacks = new List<ItemStack>();
    /// <summary>
    /// Ticks bounding the current unload, set in TryUnloadBoat and read by GetUnloadProgress; both
    /// are saved.
    /// </summary>
    private int startedUnloadingTick;
    private int completeUnloadingTick;

    public BuildingProductionFishingBoatData() {
        typeId = TypeID.Building_Production_Fishing_Boat;
    }

    public override BuildingProductionDataInfo GetInfo() {
        // Info is looked up for the building's current age, so its values follow the building's
        // age.
        return this.building.GetInfo().GetAgeCompInfo<BuildingProductionFishingBoatDataInfo>(this.building.age, EntityDataComponent.TypeID.Building_Production_Fishing_Boat);
    }

    /// <summary>
    /// Casts with as, so a mismatched T gives null rather than throwing.
    /// </summary>
    private T GetInfo<T>() where T : BuildingProductionDataInfo {
        return this.GetInfo() as T;
    }

    // ------------------------------------------
    // ~~~~~~~~~~~~~ Setup Methods ~~~~~~~~~~~~~~
    // ------------------------------------------
    //
    public override void OnPostDeserialise(Entity entity) {
        base.OnPostDeserialise(entity);

        // Deserialise only stores UIds, so the entities are looked up by UId here.
        if (this.ppTargetWaterContentUId > -1) {
            this.targetWaterContent = Game.instance.GetEntityByUId<WaterContent>(this.ppTargetWaterContentUId);
        }
        if (this.ppBoatUId > -1) {
            this.boat = Game.instance.GetEntityByUId<FishingBoat>(this.ppBoatUId);
        }
    }

    public override void OnDestroy() {
        // OnLose runs first, so the boat is destroyed before base teardown.
        this.OnLose();

        base.OnDestroy();
    }

    public override void OnLose() {
        base.OnLose();

        if (this.boat != null) {
            Game.instance.DestroyBoat(this.boat);
        }
        this.boat = null;
    }

    public override void OnCacheAndListeners() {
        base.OnCacheAndListeners();

        // Subscribes only when the building has priority data; the handler reroutes the boat when
        // the priority list changes.
        if (this.building.priorityEntitiesData != null) {
            this.building.priorityEntitiesData.onChangeEntities += PriorityEntitiesDataOnonChangeEntities;
        }
    }

    /// <summary>
    /// The int argument is ignored. Only a boat that is not fishing and is in a pre-queue or queue
    /// target mode is rerouted; a boat already fishing keeps its spot until its next trip.
    /// </summary>
    private void PriorityEntitiesDataOnonChangeEntities(int obj) {
        if (this.boat == null) {
            return;
        }

        if (!this.boat.IsFishing()) {
            if (this.boat.targetMode == FishingBoat.TargetMode.WaterContent_PreQueue || this.boat.targetMode == FishingBoat.TargetMode.WaterContent_Queue) {
                if (this.boat.targetMode == FishingBoat.TargetMode.WaterContent_Queue) {
                    // A queued boat is first removed from its spot's queue, so the old spot no
                    // longer lists it once it heads elsewhere.
                    this.boat.targetWaterContent.fishProviderData.OnBoatLeftQueue(this.boat);
                }
                this.CalculateRouteToFishingSpot();
            }
        }
    }

    // ------------------------------------------
    // ~~~~~~~~~~~~~ Event Methods ~~~~~~~~~~~~~~
    // ------------------------------------------
    //
    public override bool OnIdleUnit(Unit unit) {
        // Unloading is retried whenever a unit goes idle, which covers a catch left on the boat
        // because outgoing storage had no room.
        this.TryUnloadBoat();
        return base.OnIdleUnit(unit);
    }

    // pre-requisite: must have a worker on board
    public override void OnConstructionComplete() {
        base.OnConstructionComplete();

        // producer unit directly set here as extension of mini pier
        BuildingPierData building_pier_data = this.entity.GetDataComponent<BuildingPierData>(TypeID.Building_Pier);
        // The pooled list only satisfies the call and is released straight away; only the out
        // values are used, and the boat faces the direction of the first docking location.
        List<FloorTileLayer> route_layers = ReusableData.GetLayerList();
        building_pier_data.FindDockingLayersForBoat(out FloorTileLayer layer, out FloorIntVector2 neighbour_offset, out BuildingPierDataDockingLocation target_dockingLocation, route_layers);
        ReusableData.Release(route_layers);

        // create boat
        this.boat = Game.instance.CreateBoat(BoatID.Fishing_Boat, layer, building_pier_data.dockingLocations[0].direction, this.building.ownerData.owner, Boat.State.IDLE) as FishingBoat;

        // worker follow the boat
        this.boat.SetParentBuilding(this.building);
        // The boat's first worker becomes the building's unit and is marked as already arrived, so
        // production does not wait for it to walk in.
        this.building.AssignUnit(this.boat.workerUnits[0]);
        this.building.hasWorkerUnitArrived = true;

        // Production start is recorded before the first trip; ProcessUnloadComplete records it
        // again for each later trip.
        this.RecordProductionStart();
        this.OnIdleBoat();
    }

    private void OnIdleBoat() {
        this.CalculateRouteToFishingSpot();
    }

    /// <summary>
    /// The current priority spot takes precedence. If it has no sea route, the method logs and
    /// falls back to the nearest spot.
    /// </summary>
    private void CalculateRouteToFishingSpot() {
        int route_height = this.boat.GetInfo().height;
        Entity high_priority_entity;
        if (this.building.priorityEntitiesData.TryGetCurrentPriorityEntity(out high_priority_entity)) {
            WaterContent wc = high_priority_entity as WaterContent;
            EntityOccupierData data = wc.GetDataComponent<EntityOccupierData>(TypeID.Occupier);
            // The route is emptied first so the Count check below reflects this search alone; the
            // priority entity is expected to be a WaterContent.
            this.route.Clear();
            FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(this.boat.boatLocomotorData.currentLayer, data.mainBaseLayer, this.boat.boatLocomotorData.direction, route_height, null, this.route);
            if (this.route.Count > 0) {
                this.targetWaterContent = wc;

                // head out
                this.building.pierData.UndockBoat(this.boat);
                this.boat.HeadToWaterContentPreQueue(this.targetWaterContent, this.route);
                return;
            } else {
                Debug.LogFormat("Can't find route to designated fishing spot");
                this.route.Clear();
            }
        }

        // from all available areas, pick the closest fishing spot
        WaterContent nearest_wc = null;
        // With no reachable priority spot, the nearest spot owned by the player is searched, within a limit
        // of 8000. An empty route means nothing reachable was found, and the boat stays docked.
        FloorTileLayerPathfinder.CalculateNearestWaterContent(this.building.ownerData.owner, this.boat.boatLocomotorData.currentLayer, 8000, route_height, ref nearest_wc, ref this.route);

        if (this.route.Count > 0) {
            this.targetWaterContent = nearest_wc;

            // head out
            this.building.pierData.UndockBoat(this.boat);
            this.boat.HeadToWaterContentPreQueue(this.targetWaterContent, this.route);
        } else {
            Debug.LogFormat("Can't find any designated fishing spot");
        }
    }

    // event from boat
    public void OnBoatDockAtHarbour() {
        // Docking comes first because TryUnloadBoat only acts on a boat listed in the pier's
        // docked boats.
        this.building.pierData.DockBoat(this.boat, false);
        this.TryUnloadBoat();
    }

    private void TryUnloadBoat() {
        if (this.boat == null || !this.building.pierData.dockedBoats.Contains(this.boat)) {
            return;
        }

        List<ItemStack> caught_item_stacks = this.boat.GetCatchResourceStacks();

        // An empty catch leaves nothing to unload, and no unload timer starts.
        if (caught_item_stacks.Count == 0) {
            return;
        }

        // can have room check
        ItemStackGroup item_stack_group = new ItemStackGroup() {
            stacks = new List<ItemStack>()
        };
        // The catch is gathered into one group so HasRoom checks all stacks together rather than
        // one at a time.
        foreach (ItemStack item_stack in caught_item_stacks) {
            item_stack_group.stacks.Add(item_stack);
        }
        if (!this.building.outgoingStorageData.HasRoom(item_stack_group)) {
            // need room..
            foreach (Unit unit in this.building.workerUnits) {
                unit.SetStateNoDirty(Unit.State.IDLE);
            }
            return;
        }

        // The stacks are copied before the boat's catch is cleared, so during the unload the load
        // exists only in this serialised list.
        this.activeUnloadingResourceStacks.Clear();
        foreach (ItemStack itemStack in caught_item_stacks) {
            this.activeUnloadingResourceStacks.Add(itemStack);
        }

        this.boat.ClearCatchResources();

        this.startedUnloadingTick = Game.instance.gameTick;
        // The completion tick comes from the building's timestamp data with 600 passed in, and
        // both ticks are handed to the boat for its unload.
        this.completeUnloadingTick = this.building.timestampData.MarkNextTimestamp(TimestampAction.FISHING_STATION_UNLOAD, 600);

        this.boat.StartUnload(this.startedUnloadingTick, this.completeUnloadingTick);
        // The building stays marked dirty for animation until ProcessUnloadComplete removes the
        // mark.
        Game.instance.CustomAddDirtyEntity(this.building);
        this.building.SetDirty(EntityDirtyType.ANIMATION);

        this.entity.AddEvent(EntityEvent.Type.BuildingStartProcessing);
    }

    public float GetUnloadProgress() {
        // Linear fraction of the unload window, with no clamping. Example: start 1000, end 1600
        // and current tick 1300 give 300 / 600 = 0.5; past tick 1600 the value exceeds 1.
        float progress = (Game.instance.gameTick - this.startedUnloadingTick) / (float)(this.completeUnloadingTick - this.startedUnloadingTick);
        return progress;
    }

    public void ProcessUnloadComplete() {
        // Each stack is expanded into one item per unit of quantity, and unloaded_stacks tallies
        // them by type so production is recorded once per type. Example: a FISH stack of 3 creates
        // three items and records FISH with quantity 3.
        List<ItemStack> unloaded_stacks = ReusableData.GetItemStackList();
        foreach (ItemStack resource_stack in this.activeUnloadingResourceStacks) {
            for (int i = 0; i < resource_stack.quantity; i++) {
                Item resource = Game.instance.CreateItem(resource_stack.itemTypeId, this.building.ownerData.owner, this.building);

                ItemStack unloaded_stack = unloaded_stacks.Find((stack) => {
                    return stack.itemTypeId == resource.typeId;
                });
                if (unloaded_stack == null) {
                    unloaded_stacks.Add(new ItemStack() {
                        itemTypeId = resource.typeId,
                        quantity = 1
                    });
                } else {
                    unloaded_stack.quantity++;
                }

                // Every item goes into production storage; it is also allocated to outgoing
                // storage only while that storage reports room.
                this.building.productionStorageData.AllocateItem(resource, true);
                this.building.productionStorageData.AddItem(resource);
                if (this.building.outgoingStorageData.HasRoom()) {
                    this.building.outgoingStorageData.AllocateItem(resource, true);
                }
            }
        }

        foreach (ItemStack unloaded_stack in unloaded_stacks) {
            this.RecordItemProductionComplete(unloaded_stack.itemTypeId, unloaded_stack.quantity);
        }

        ReusableData.Release(unloaded_stacks);

        // Clearing the list ends the unload, so a later save no longer carries these stacks.
        this.activeUnloadingResourceStacks.Clear();

        Game.instance.CustomRemoveDirtyEntity(this.building);
        this.building.UnsetDirty(EntityDirtyType.ANIMATION);
        this.entity.AddEvent(EntityEvent.Type.BuildingCompleteProcessing);

        // update the priority entity index as might have had a route fail
        if (this.building.priorityEntitiesData != null) {
            // Advancing the index makes the next trip aim at the following priority spot.
            this.building.priorityEntitiesData.AdvancePriorityIndex();
        }

        // The boat finishes its unload before the next trip's start is recorded and a new route is
        // computed.
        this.boat.CompleteUnload();
        this.RecordProductionStart();
        this.OnIdleBoat();
    }

    // ------------------------------------------
    // ~~~~~~~~~ Production Data Methods ~~~~~~~~
    // ------------------------------------------
    //
    protected override void SendUnitHome(Unit unit) {
        // why would we want the unit to go home?
    }

    /// <summary>
    /// The boat is destroyed as soon as deconstruction starts, not when the building is finally
    /// removed.
    /// </summary>
    public override void StartDeconstruction() {
        base.StartDeconstruction();

        if (this.boat != null) {
            Game.instance.DestroyBoat(this.boat);
        }
        this.boat = null;
    }

    protected override void CancelProduction() {
        base.CancelProduction();

        // Only the target spot is dropped here; the boat itself is not recalled.
        if (this.targetWaterContent != null) {
            this.targetWaterContent = null;
        }
    }

    protected override void CancelProductionWorkers() {
        // can't send the boat home. just halt the work
    }

    /// <summary>
    /// No worker walks to a workplace, so this always reports success.
    /// </summary>
    protected override bool TryWorkerUnitHeadToProduction(Unit unit) {
        return true;
    }

    protected override void SendUnitToWork(Unit unit) {
        // fishing is done by the boat coming to a designated spot. No actions done by the producer unit on that location
    }

    // ------------------------------------------
    // ~~~~~~~~~~~~~ Serialisation ~~~~~~~~~~~~~~
    // ------------------------------------------
    //
    public override int Serialise(byte[] buffer, int offset) {
        // Write order must match Deserialise: target spot, unloading stacks, boat, the two ticks,
        // then the base data.
        offset = DataEncoder.EncodeEntity(this.targetWaterContent, buffer, offset);
        offset = DataEncoder.EncodeList(this.activeUnloadingResourceStacks, buffer, offset);
        offset = DataEncoder.EncodeEntity(this.boat, buffer, offset);
        offset = DataEncoder.Encode(startedUnloadingTick, buffer, offset);
        offset = DataEncoder.Encode(completeUnloadingTick, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        // Entities come back as UIds here and are resolved later in OnPostDeserialise.
        offset = DataEncoder.DecodeEntity(out this.ppTargetWaterContentUId, buffer, offset);
        offset = DataEncoder.DecodeList(out this.activeUnloadingResourceStacks, buffer, offset);
        offset = DataEncoder.DecodeEntity(out this.ppBoatUId, buffer, offset);
        offset = DataEncoder.Decode(out int started_unloading_tick, buffer, offset);
        this.startedUnloadingTick = started_unloading_tick;
        offset = DataEncoder.Decode(out int complete_unloading_tick, buffer, offset);
        this.completeUnloadingTick = complete_unloading_tick;

        return base.Deserialise(buffer, offset);
    }
}
