/*
 * Runs a mine building placed over a mountain resource mine. On creation it finds and claims the
 * mine under one of its base offsets and sets the target resource type from it. Workers walk into
 * the mine in SendUnitToWork and back out in SendUnitHome. Each walk stamps a start and completion
 * tick so that GetIntoOutProgress can drive the animation. Finishing work subtracts the produced
 * quantity from the mine, and the worker's return creates the items. The mine link is saved as a
 * uid and resolved in OnPostDeserialise.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionMountainMineData : BuildingProductionData
{
    /// <summary>
    /// The claimed resource mine, set in OnCreation or after loading. It is released through
    /// UnassignMountainMine in OnLose.
    /// </summary>
    public MountainNaturalResourceMine naturalResourceMine;

    /// <summary>
    /// The tick window of the current walk into or out of the mine. Both ends are reset at the
    /// start of each walk.
    /// </summary>
    private int intoOutStartTick;
    private int intoOutCompletionTick;

    /// <summary>
    /// Mine uid read by Deserialise, with -1 for none. It is resolved into naturalResourceMine in
    /// OnPostDeserialise.
    /// </summary>
    private int ppNaturalResourceMineUId = -1;

    public BuildingProductionMountainMineData() : base()
    {
        typeId = EntityDataComponent.TypeID.Building_Production_Mountain_Mine;
    }

    public override BuildingProductionDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(
            building.age, EntityDataComponent.TypeID.Building_Production_Mountain_Mine);
    }

    public override BuildingProductionDataInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(
            building.age.ToNextAge(), EntityDataComponent.TypeID.Building_Production_Mountain_Mine);
    }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        List<BuildingBaseOffset> baseOffsetInfos = building.GetInfo().baseOffsets;
        int counter = baseOffsetInfos.Count;
        // Scans every base offset from the last to the first and does not stop at a match, so the
        // last matching offset processed, the lowest index, sets naturalResourceMine.
        while (counter-- > 0)
        {
            BuildingBaseOffset baseOffsetInfo = baseOffsetInfos[counter];
            // Only offsets that require a Mountain_Mine_Occupier with a targetId other than 255
            // are used.
            if (baseOffsetInfo.requirements.Exists(req => req.type == Requirement.Type.Mountain_Mine_Occupier && req.targetId != 255))
            {
                FloorIntVector2 rotCoord = baseOffsetInfo.coord;
                // The offset is flipped before it is rotated, matching the building's placement.
                // The two steps do not commute in general, so the order matters.
                if (building.isFlipped)
                {
                    rotCoord = FloorIntVector2.Flip(rotCoord);
                }
                rotCoord = FloorIntVector2.Rotate(rotCoord, building.occupierData.rotation);

                // The rotated offset is added to the building's main base coordinate to find the
                // land layer above the mine.
                FloorTileLayer originLayer = Game.instance.floorData.GetLandLayer(building.occupierData.mainBaseLayer.coord + rotCoord);
                if (originLayer != null)
                {
                    if (originLayer.HasOccupier(out naturalResourceMine))
                    {
                        naturalResourceMine.AssignMountainMine(building.uid);
                    }
                    else
                    {
                        Debug.LogError("Oh no - placed a mountain mine and no resource mine found:" + this);
                    }
                }
            }
        }

        // Reads the type from naturalResourceMine, so this relies on the loop having found a mine.
        SetInitialTargetNaturalResourceType(naturalResourceMine.naturalResourceTypeId);
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        if (ppNaturalResourceMineUId > -1)
        {
            naturalResourceMine = Game.instance.GetEntityByUId<MountainNaturalResourceMine>(ppNaturalResourceMineUId);
        }
    }

    public override void OnDestroy()
    {
        OnLose();
        base.OnDestroy();
    }

    public override void OnLose()
    {
        base.OnLose();
        if (naturalResourceMine != null)
        {
            naturalResourceMine.UnassignMountainMine();
        }
    }

    protected override bool TryWorkerUnitHeadToProduction(Unit unit)
    {
        return base.TryWorkerUnitHeadToProduction(unit);
    }

    protected override void SendUnitToWork(Unit unit)
    {
        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.StartProcess();
        }


        // Walks from the current layer to the work spot's layer. The first route entry is dropped,
        // and a missing work spot leaves layers null.
        FloorTileLayerSubLocation targetSubLoc = unit.GetWorkerWorkSubLoc();
        List<FloorTileLayer> layers = null;
        if (targetSubLoc != null)
        {
            layers = FloorTileLayerPathfinder.CalculateFloorTileLayerNoChecksRoute(unit.locomotorData.currentLayer, targetSubLoc.layer);
            if (layers.Count > 0)
            {
                layers.RemoveAt(0);
            }
        }

        unit.HeadToWork(layers, targetSubLoc);

        float speedFactor = unit.locomotorData.GetFinalSpeedFactor();

        intoOutStartTick = Game.instance.gameTick;
        // Expected walk length is the route length plus 1 plus a 0.4 sub-move, divided by speed
        // and rounded. For example, 3 layers at speed 1 gives 4.4, so 4, and at speed 0.5 gives
        // 8.8, so 9.
        int unitPreProcessTicksNeeded = Mathf.RoundToInt((((layers != null) ? layers.Count : 0) + 1 + 0.4f/*<-sub to move*/) * (1f / speedFactor));
        intoOutCompletionTick = intoOutStartTick + unitPreProcessTicksNeeded;

        // The animation flag set here is cleared in OnWorkerUnitReachWork.
        building.SetDirty(EntityDirtyType.ANIMATION);
        building.AddEvent(EntityEvent.Type.BuildingToProcessing, 0);
    }

    public float GetIntoOutProgress()
    {
        // Fraction of the walk window that has elapsed. With start 100, completion 108 and tick
        // 104, it gives 0.5. The value goes past 1 once the completion tick is passed.
        return (Game.instance.gameTick - intoOutStartTick) / (float)(intoOutCompletionTick - intoOutStartTick);
    }

    public override bool OnWorkerUnitReachWork(Unit unit)
    {
        building.UnsetDirty(EntityDirtyType.ANIMATION);
        return base.OnWorkerUnitReachWork(unit);
    }

    public override void OnCompleteWorkerProcessing(Unit unit)
    {
        // Removes the whole quantity of the group being produced from the mine's amount, for
        // example 3 for a group of 2 + 1.
        if (itemStackGroupInProduction != null)
        {
            int totalToChangeAmount = itemStackGroupInProduction.GetTotalQuantity();
            naturalResourceMine.ChangeAmount(-totalToChangeAmount);
        }

        SendUnitHome(unit);
    }

    protected override void SendUnitHome(Unit unit)
    {
        FloorTileLayerSubLocation homeSubLoc = unit.GetWorkerHomeSubLoc();
        List<FloorTileLayer> layers = null;
        if (homeSubLoc != null)
        {
            // Unlike the route to work, this route keeps its first entry. A missing home spot
            // leaves layers null.
            layers = FloorTileLayerPathfinder.CalculateFloorTileLayerNoChecksRoute(unit.locomotorData.currentLayer, homeSubLoc.layer);
        }

        unit.SetState(Unit.State.WORKER_FROM_PROCESSING);
        unit.locomotorData.SetFloorTileLayerSequence(layers, homeSubLoc, false);


        float speedFactor = unit.locomotorData.GetFinalSpeedFactor();

        intoOutStartTick = Game.instance.gameTick;

        // The walk out is fixed at 2.4 tiles divided by speed and rounded. For example, speed 0.8
        // gives 3 ticks.
        int unitPostProcessTicksNeeded = Mathf.RoundToInt((0.4f + 2f/*outsideSub + building tile*/) * (1f / speedFactor));
        intoOutCompletionTick = intoOutStartTick + unitPostProcessTicksNeeded;

        // Needed for consistency with calculating the exact time the arrival from destination into building function happens
        // (to ensure the progress bar works)
        building.SetDirty(EntityDirtyType.ANIMATION);
        // Sends 1 here and 0 in OnWorkerReturnFromProcessing, which brackets the walk out.
        building.AddEvent(EntityEvent.Type.MountainMineOutputResourceToggled, 1);
    }

    public override void OnWorkerReturnFromProcessing(Unit unit)
    {
        // Creates one item per unit of quantity for each stack in the production group, then
        // records each stack's total.
        foreach (ItemStack itemStack in itemStackGroupInProduction.stacks)
        {
            int quantity = itemStack.quantity;
            while (quantity-- > 0)
            {
                Item item = Game.instance.CreateItem(itemStack.itemTypeId, building.ownerData.owner, building, unit);
                building.productionStorageData.AllocateItem(item);
                building.productionStorageData.AddItem(item);
                building.outgoingStorageData.AllocateItem(item);
            }
            RecordItemProductionComplete(itemStack.itemTypeId, itemStack.quantity);
        }

        building.UnsetDirty(EntityDirtyType.ANIMATION);
        building.AddEvent(EntityEvent.Type.MountainMineOutputResourceToggled, 0);

        building.AddEvent(EntityEvent.Type.BuildingFromProcessing, 0);

        base.OnWorkerReturnFromProcessing(unit);
    }

    protected override void CancelProductionWorkers()
    {
        // Units don't die
    }

    /// <summary>
    /// Does not call base.CancelProduction. It only cancels the fuel process when the building has
    /// fuel consumption.
    /// </summary>
    protected override void CancelProduction()
    {
        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.Cancel();
        }
    }

    protected override float GetProcessTime(Unit unit = null)
    {
        // The mined resource's process time is divided by the owner's mining speed multiplier. For
        // example, 10 with a multiplier of 2 gives 5.
        return (GetInfo() as BuildingProductionMountainMineDataInfo).GetMineableNaturalResourceInfo(targetNaturalResourceTypeId).processTime
            / building.ownerData.owner.GetMiningSpeedMultiplier();
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Field order here must match Deserialise: mine uid, start tick, completion tick, and then
        // the base fields.
        offset = DataEncoder.Encode((naturalResourceMine != null) ? naturalResourceMine.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(intoOutStartTick, buffer, offset);
        offset = DataEncoder.Encode(intoOutCompletionTick, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        int bundleVersionNumber = Game.instance.currentBundleVersion;
        offset = DataEncoder.Decode(out ppNaturalResourceMineUId, buffer, offset);
        // Saves from bundle versions below 280 have no tick window, so both ticks keep their
        // defaults.
        if (bundleVersionNumber >= 280)
        {
            offset = DataEncoder.Decode(out intoOutStartTick, buffer, offset);
            offset = DataEncoder.Decode(out intoOutCompletionTick, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
