/*
 * Runs a farm that works the plantable fields in the building's structures. A worker is sent to
 * the best unassigned field: harvest-ready fields come first when outgoing storage has room, then
 * fields needing seeding. Ties are broken by route length and then by growth timestamp. On arrival
 * the field decides between seeding and harvesting. Seeding cycles through the plant types, and a
 * successful harvest makes the worker carry raw material. On the worker's return, the carried
 * harvest becomes items in the building's storage.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionPlantableFarmData : BuildingProductionData
{
    // route should never be null
    // note: could make a version of route that persists for performance
    private List<FloorTileLayer> route;

    /// <summary>
    /// Candidate fields, rebuilt on each call to TryWorkerUnitHeadToProduction.
    /// </summary>
    private List<PlantableFieldAttention> attentionItems = new List<PlantableFieldAttention>();

    /// <summary>
    /// Plant type index for the next seeding. It cycles from 0 up to the field's plantTypeCount
    /// minus 1 and is saved with the building.
    /// </summary>
    private int nextPlantedVegetableType;

    public BuildingProductionPlantableFarmData() : base()
    {
        typeId = EntityDataComponent.TypeID.Building_Production_Plantable_Farm;
    }

    public override BuildingProductionDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionPlantableFarmDataInfo>(
            building.age, EntityDataComponent.TypeID.Building_Production_Plantable_Farm);
    }

    public override BuildingProductionDataInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionPlantableFarmDataInfo>(
            building.age.ToNextAge(), EntityDataComponent.TypeID.Building_Production_Plantable_Farm);
    }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        RefreshProductionRate();
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void OnLose()
    {
        base.OnLose();
    }

    // Refresh the production rate and UI value if needed
    public void RefreshProductionRate()
    {
        if (building.structuresData != null)
        {
            float percentageFieldsComplete = building.structuresData.GetPercentStructureComplete();
        }
        UpdateProductionRates();
    }

    protected override bool TryWorkerUnitHeadToProduction(Unit unit)
    {
        if (base.TryWorkerUnitHeadToProduction(unit))
        {
            // Computed once per call. It decides whether fully grown fields count as harvest work.
            bool hasRoom = building.outgoingStorageData.HasRoom(building.productionData.GetNextItemStackGroupToProduce());

            attentionItems.Clear();

            int counter;
            int structuresLength = building.structuresData.structures.Count;

            for (counter = 0; counter < structuresLength; counter++)
            {
                PlantableField plantableField = building.structuresData.structures[counter] as PlantableField;
                // Fields that already have a worker are skipped, and AssignUnit below is what
                // marks them.
                if (plantableField.assignedUnit == null)
                {
                    PlantableFieldAttention attention = new PlantableFieldAttention()
                    {
                        plantableField = plantableField
                    };

                    // Four corners - 0x, 1x, 0y, 1y
                    List<FloorIntVector2> options = ReusableData.GetFloorIntVector2List();
                    options.Add(new FloorIntVector2(0, 0));
                    options.Add(new FloorIntVector2(0, plantableField.height));
                    options.Add(new FloorIntVector2(plantableField.width, 0));
                    options.Add(new FloorIntVector2(plantableField.width, plantableField.height));

                    // The corner is picked by straight-line distance from the worker, and only
                    // that corner gets a pathfinder route. If no corner has a layer, the offset
                    // stays (0,0). For example, a worker at (0,0) with corners at (2,3), (2,7),
                    // (6,3) and (6,7) picks (2,3).
                    FloorIntVector2 closestOccupyOffset = new FloorIntVector2(0, 0);
                    float closestOccupyOffsetRoute = float.MaxValue;

                    // The layers are all different - find closest fast
                    foreach (FloorIntVector2 option in options)
                    {
                        FloorTileLayer additionalLayer = plantableField.occupierData.GetAdditionalLayerByOffset(option);
                        if (additionalLayer != null)
                        {
                            FloorIntVector2 additionalLayerCoord = additionalLayer.coord;
                            float distance = FloorIntVector2.Distance(unit.locomotorData.currentLayer.coord, additionalLayerCoord);
                            if (distance < closestOccupyOffsetRoute)
                            {
                                closestOccupyOffsetRoute = distance;
                                closestOccupyOffset = option;
                            }
                        }
                    }
                    ReusableData.Release(options);


                    FloorTileLayer newOccupyLayer = plantableField.occupierData.GetAdditionalLayerByOffset(closestOccupyOffset);

                    // Only after determining the closest
                    FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(
                        attention.route, unit.locomotorData.currentLayer, newOccupyLayer);

                    // Holds the route's tile count, not the list. Unreachable fields have a count
                    // of 0 and are left out.
                    int route = attention.route.Count;
                    if (route > 0)
                    {
                        attention.routeLength = route;
                    
                        // A ready field with room weighs 10. A field needing seed weighs 5, and
                        // that includes a grown field when there is no room. Any other field is
                        // not added.
                        if (plantableField.IsFullyGrown() && hasRoom)
                        {
                            attention.sortWeight = 10;
                            attentionItems.Add(attention);
                        }
                        else if (plantableField.DoesNeedSeeding())
                        {
                            attention.sortWeight = 5;
                            attentionItems.Add(attention);
                        }
                    }
                }
            }

            if (attentionItems.Count > 0)
            {
                // Orders by higher weight first, then shorter route, then earlier
                // completeGrowthTimestamp. A weight-10 field 8 tiles away beats a weight-5 field 2
                // tiles away. Two weight-5 fields of equal length are ordered by timestamp.
                attentionItems.Sort(delegate (PlantableFieldAttention s1, PlantableFieldAttention s2)
                {
                    if (s1.sortWeight < s2.sortWeight)
                    {
                        return 1;
                    }

                    if (s1.sortWeight > s2.sortWeight)
                    {
                        return -1;
                    }

                    if (s1.routeLength > s2.routeLength)
                    {
                        return 1;
                    }

                    if (s1.routeLength < s2.routeLength)
                    {
                        return -1;
                    }

                    return s1.plantableField.completeGrowthTimestamp.CompareTo(s2.plantableField.completeGrowthTimestamp);
                });

                // The top candidate's route becomes the worker's path, and the field is assigned
                // so that other workers skip it.
                PlantableFieldAttention roaw = attentionItems[0];

                unit.SetState(Unit.State.WORKER_TO_PROCESSING);
                unit.locomotorData.SetFloorTileLayerSequence(roaw.route);

                roaw.plantableField.AssignUnit(unit);

                return true;
            }
            return false;
        }
        return false;
    }

    protected override void SendUnitToWork(Unit unit)
    {
        unit.HeadToWork(route);
    }

    public override bool OnWorkerUnitReachWork(Unit unit)
    {
        PlantableField plantableField = unit.locomotorData.currentLayer.occupier as PlantableField;

        // If the worker arrives to find no field, or one being destroyed, it goes back to idle and
        // the arrival is refused.
        if (plantableField == null || plantableField.state == Structure.State.UNDER_DESTRUCTION_1 || plantableField.state == Structure.State.DESTROYED)
        {
            unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
            return false;
        }

        unit.SetSubState(Unit.SubState._NONE);
        unit.SetState(Unit.State.WORKER_PROCESSING_2);

        // The field decides whether this visit is seeding or harvesting.
        Unit.SubState subState = plantableField.GetUnitProcessSubState();
        switch (subState)
        {
            case Unit.SubState.WORKER_PROCESSING_FARM_SEEDING:
                unit.AddEvent(EntityEvent.Type.UnitFarmerToggleSeeding, 1);
                // The field gets the current plant type, and the index then wraps. With 3 types it
                // goes 0, 1, 2, 0.
                plantableField.plantTypeIndex = nextPlantedVegetableType;
                plantableField.AddEvent(EntityEvent.Type.FieldPlant, 0);
                nextPlantedVegetableType += 1;
                if (nextPlantedVegetableType >= plantableField.GetInfo<PlantableFieldInfo>().plantTypeCount)
                {
                    nextPlantedVegetableType = 0;
                }

                break;
            case Unit.SubState.WORKER_PROCESSING_FARM_HARVESTING:
                unit.rawMaterialIndex = plantableField.plantTypeIndex;
                unit.AddEvent(EntityEvent.Type.UnitFarmerToggleHarvesting, 1);
                break;
        }

        unit.SetSubState(subState);

        // A pooled list is filled with the field's tiles starting from the worker's layer. It
        // becomes the worker's walking sequence at the field's speed factor and is released once
        // it has been handed over.
        List<FloorTileLayer> fullTileLayerList = ReusableData.GetLayerList();
        plantableField.GetFarmingFieldTiles(unit.locomotorData.currentLayer, ref fullTileLayerList);
        plantableField.OnStartWorkerProcessing(unit, fullTileLayerList);
        unit.locomotorData.SetFloorTileLayerSequence(fullTileLayerList);
        unit.locomotorData.SetProductionSpeedFactor(plantableField.GetInfo<PlantableFieldInfo>().unitSpeedFactor);
        ReusableData.Release(fullTileLayerList);

        return true;
    }

    protected override Unit.SubState GetWorkerProcessingSubState(Unit unit)
    {
        // Reads the state from whatever PlantableField occupies the worker's current layer.
        return (unit.locomotorData.currentLayer.occupier as PlantableField).GetUnitProcessSubState();
    }

    protected override float GetProcessTime(Unit unit = null)
    {
        return 0f;
    }

    protected override void CancelProduction()
    {
        base.CancelProduction();

        Unit worker = building.GetWorkerUnit();

        if (worker != null)
        {
            // Only the worker's speed factor is restored here. The existing note explains why it
            // is not sent home.
            worker.locomotorData.SetProductionSpeedFactor(1f);
            // Don't call ReturnToHome as the Vegetable Farm needs to be able to cancel countdown when the unit returns home
        }
    }

    public override void OnCompleteWorkerProcessing(Unit unit)
    {
        PlantableField plantableField = unit.locomotorData.currentLayer.occupier as PlantableField;

        // The speed factor is reset before the null check, so it is restored even when the field
        // is gone. A missing field returns without sending the worker idle.
        unit.locomotorData.SetProductionSpeedFactor(1f);

        if (plantableField == null)
        {
            return;
        }

        if (unit.subState == Unit.SubState.WORKER_PROCESSING_FARM_SEEDING)
        {
            unit.AddEvent(EntityEvent.Type.UnitFarmerToggleSeeding, 0);

            plantableField.CompleteSeeding();
        }
        else if (unit.subState == Unit.SubState.WORKER_PROCESSING_FARM_HARVESTING)
        {
            unit.AddEvent(EntityEvent.Type.UnitFarmerToggleHarvesting, 0);
            // The worker only carries a load when CompleteHarvest reports success. The load type
            // is the first stack's item type, or _NONE for an empty group.
            if (plantableField.CompleteHarvest())
            {
                ItemID resType = ItemID._NONE;
                foreach (ItemStack stack in itemStackGroupInProduction.stacks)
                {
                    resType = stack.itemTypeId;
                    break;
                }

                unit.ToggleCarryRawMaterial(true, resType);
            }
        }

        unit.SetSubState(Unit.SubState._NONE);
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    public override void OnWorkerReturnFromProcessing(Unit unit)
    {
        // Only a worker carrying a harvest produces items, so returning from seeding creates
        // nothing.
        if (unit.isCarryingRawMaterial)
        {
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

            unit.ToggleCarryRawMaterial(false, ItemID._NONE);
        }

        base.OnWorkerReturnFromProcessing(unit);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Field order here must match Deserialise.
        offset = DataEncoder.Encode(nextPlantedVegetableType, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        Debug.LogFormat("PLantableFarm typeId: {0}", typeId);
        // Vegetable Farm saves from bundle versions 700 to 1034 hold a value that is read and
        // discarded. Versions from 1035 onward load it into nextPlantedVegetableType.
        if (typeId == EntityDataComponent.TypeID.Building_Production_Vegetable_Farm && Game.instance.currentBundleVersion >= 700 && Game.instance.currentBundleVersion < 1035)
        {
            int unusedNextPlantedVegetableType;
            offset = DataEncoder.Decode(out unusedNextPlantedVegetableType, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 1035)
        {
            offset = DataEncoder.Decode(out nextPlantedVegetableType, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}

/// <summary>
/// One candidate field with its ranking weight, route length and route.
/// TryWorkerUnitHeadToProduction sorts these to pick the field to work.
/// </summary>
class PlantableFieldAttention : ObjectCacheItem
{
    public PlantableField plantableField;
    public int sortWeight;
    public int routeLength;

    /// <summary>
    /// Filled by the pathfinder. Its Count is copied into routeLength.
    /// </summary>
    public List<FloorTileLayer> route = new List<FloorTileLayer>();

    public override string ToString()
    {
        return "WheatFieldAttention[" + plantableField.uid + "] - w:" + sortWeight;
    }

    /// <summary>
    /// Puts the fields back to their defaults and empties the route list while keeping the list
    /// itself.
    /// </summary>
    public void Reset()
    {
        plantableField = null;
        sortWeight = 0;
        route.Clear();
        routeLength = 0;
    }
}
