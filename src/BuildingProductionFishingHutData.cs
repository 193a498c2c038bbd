/*
 * Runs a fishing hut whose worker walks inside the building to a fishing tile, fishes for a timed
 * spell and returns with one fish. SendUnitToWork routes the worker to the tile and sub-position
 * given in the age's info. OnWorkerUnitReachWork starts the into-processing phase,
 * OnCompleteWorkerProcessing starts the out-of-processing phase, and OnWorkerReturnFromProcessing
 * creates and stores the fish. No extra state is kept, so serialisation only passes through to the
 * base.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionFishingHutData : BuildingProductionData {

    public BuildingProductionFishingHutData() {
        typeId = TypeID.Building_Production_Fishing_Hut;
    }

    public override BuildingProductionDataInfo GetInfo() {
        return this.building.GetInfo().GetAgeCompInfo<BuildingProductionFishingHutDataInfo>(this.building.age, EntityDataComponent.TypeID.Building_Production_Fishing_Hut);
    }

    public override BuildingProductionDataInfo GetUpgradeInfo() {
        // Same lookup as GetInfo, but for the age after the building's current one.
        return this.building.GetInfo().GetAgeCompInfo<BuildingProductionFishingHutDataInfo>(CustomEnumExt.ToNextAge(this.building.age), EntityDataComponent.TypeID.Building_Production_Fishing_Hut);
    }

    // ------------------------------------------
    // ~~~~~~~~~~ Production Class Methods ~~~~~~~~~
    // ------------------------------------------
    //
    protected override void SendUnitToWork(Unit unit) {
        // The tile offset is mirrored when the building is flipped, while the sub-tile offset
        // below is rotated by the building's rotation instead.
        FloorIntVector2SubLocation worker_target = ((BuildingProductionFishingHutDataInfo)this.GetInfo()).fisherWorkingTileOffset;
        FloorIntVector2 offset = worker_target.coord;
        if (this.building.isFlipped) {
            offset.Flip();
        }

        FloorTileLayer destination_layer = this.building.occupierData.GetAdditionalLayerByOffset(offset);
        List<FloorTileLayer> layers = ReusableData.GetLayerList();
        // The internal route runs from the unit's current layer to the fishing tile inside the
        // building.
        FloorTileLayerPathfinder.CalculateFloorTileLayerInternalRoute(layers, unit.locomotorData.currentLayer, destination_layer);
        // The state change, the path and the production start only happen when a route exists; the
        // UnitHeadToWork event at the end is added either way.
        if (layers.Count > 0) {
            unit.SetState(Unit.State.WORKER_TO_PROCESSING);

            FloorVector2 sub_offset = new FloorVector2(worker_target.subX, worker_target.subY);
            sub_offset.RotateAroundCentre(this.building.occupierData.rotation);
            FloorTileLayerSubLocation sub_location = ReusableData.GetLayerSubLocation();
            // The sub-location sits on the route's last layer, which is the fishing tile.
            sub_location.layer = layers[layers.Count - 1];
            sub_location.subX = sub_offset.x;
            sub_location.subY = sub_offset.y;
            unit.locomotorData.SetFloorTileLayerSequence(layers, sub_location);

            this.RecordProductionStart();
        } else {
            Debug.LogError("Shouldn't happen: no route for fishing hut bot:" + this.building);
        }

        ReusableData.Release(layers);

        unit.AddEvent(EntityEvent.Type.UnitHeadToWork);
    }

    public override bool OnWorkerUnitReachWork(Unit unit) {
        // Only a worker in WORKER_TO_PROCESSING starts the timed into-processing phase; any other
        // arrival goes to the base handling.
        if (unit.state == Unit.State.WORKER_TO_PROCESSING) {
            float into_process_time = ((BuildingProductionFishingHutDataInfo)this.GetInfo()).intoProcessTime;
            unit.StartWorkerIntoProcessing(into_process_time);
            return true;
        }
        return base.OnWorkerUnitReachWork(unit);
    }

    public override void OnCompleteWorkerProcessing(Unit unit) {
        // set states and animations
        float outofprocess_time = ((BuildingProductionFishingHutDataInfo)this.GetInfo()).outOfProcessTime;
        unit.StartWorkerOutOfProcessing(outofprocess_time);
    }

    public override void OnWorkerReturnFromProcessing(Unit unit) {
        // store item
        Item item = Game.instance.CreateItem(ItemID.FISH, this.building.ownerData.owner, this.building, unit);
        // Each return yields exactly one FISH, placed in production storage and allocated to
        // outgoing storage; the creation event is added only for the local player's buildings.
        this.building.productionStorageData.AllocateItem(item, true);
        this.building.productionStorageData.AddItem(item);
        this.building.outgoingStorageData.AllocateItem(item, true);
        if (this.building.ownerData.owner.IsMe()) {
            item.AddEvent(EntityEvent.Type.ItemCreation);
        }

        this.building.productionData.RecordItemProductionComplete(item.typeId);

        base.OnWorkerReturnFromProcessing(unit);
    }

    // ------------------------------------------
    // ~~~~~~~~~~~~~ Serialisation ~~~~~~~~~~~~~~
    // ------------------------------------------
    //
    public override int Serialise(byte[] buffer, int offset) {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        return base.Deserialise(buffer, offset);
    }
}
