/*
 * Drives a building whose worker carries a blessing to a target entity taken from the building's
 * BuildingPriorityEntitiesData. When a worker may head out, the current priority entity becomes
 * activeTargetEntity, the required items are checked in incoming storage, and a route to the
 * target is computed and kept in workRoute; SendUnitToWork then walks the unit along it. On
 * arrival the target gets an active blessing keyed by the unit's uid. Completion, cancellation,
 * loss of the building or destruction of the target removes that blessing and advances the
 * priority cursor, so the next trip goes to the next entity in turn. The target is saved as its
 * UID, then looked up and hooked again after loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionBlessingBestowerData : BuildingProductionData
{
    /// <summary>
    /// Target of the current trip; its onDestroyed is hooked while it is set, and it is reset to
    /// null when that target is destroyed.
    /// </summary>
    public Entity activeTargetEntity { get; private set; }
    
    /// <summary>
    /// Route from the building's main base layer to the target, filled by
    /// TryWorkerUnitHeadToProduction and cleared once a unit has been sent along it.
    /// </summary>
    private List<FloorTileLayer> workRoute = new List<FloorTileLayer>();
    
    //proxies
    private int ppActiveTargetBuildingUId; // update after fetching building UID;

    private List<EntityBlessingVisit> tempLastEntityBlessingVisits = new List<EntityBlessingVisit>(); 

    public BuildingProductionBlessingBestowerData()
    {
        typeId = TypeID.Building_Production_Blessing_Bestower;
    }

    public BuildingProductionBlessingBestowerDataInfo GetMyInfo()
    {
        return GetInfo() as BuildingProductionBlessingBestowerDataInfo;
    }
    
    public override BuildingProductionDataInfo GetInfo()
    {
        // Looks up this component's info for the building's current age; GetUpgradeInfo does the
        // same for the next age.
        return building.GetInfo().GetAgeCompInfo<BuildingProductionBlessingBestowerDataInfo>(building.age, TypeID.Building_Production_Blessing_Bestower);
    }

    public override BuildingProductionDataInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionBlessingBestowerDataInfo>(building.age.ToNextAge(), TypeID.Building_Production_Blessing_Bestower);
    }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);
        
        // Deserialise stored only the UID; the entity is looked up now and its destruction hooked
        // again, unless the lookup gives null.
        activeTargetEntity = Game.instance.GetEntityByUId<Entity>(ppActiveTargetBuildingUId);
        
        if (activeTargetEntity != null)
        {
            activeTargetEntity.onDestroyed += ActiveTargetEntityOnonDestroyed;
        }
    }
    
    public override void OnLose()
    {
        // Removes each worker's blessing; while a target is set, each of these calls also advances
        // the priority cursor.
        foreach (var unit in building.workerUnits)
        {
            RemoveBlessing(unit);
        }
        
        base.OnLose();
    }
    
    protected override bool TryWorkerUnitHeadToProduction(Unit unit)
    { 
        BuildingPriorityEntitiesData priorityData = building.GetDataComponent<BuildingPriorityEntitiesData>(TypeID.Building_Priority_Entities);
        
        // With no priority entities there is no target, so the worker does not head out.
        if (priorityData == null || priorityData.priorityEntities.Count == 0)
        {
            return false;
        }

        if (!priorityData.TryGetCurrentPriorityEntity(out var current)){
            return false;
        }
        
        // Moves the destruction hook from the previous target to the new one; unhooking before
        // hooking keeps a single subscription when the same entity is picked again.
        if (activeTargetEntity != null)
            activeTargetEntity.onDestroyed -= ActiveTargetEntityOnonDestroyed;
        activeTargetEntity = current;
        
        activeTargetEntity.onDestroyed -= ActiveTargetEntityOnonDestroyed;
        activeTargetEntity.onDestroyed += ActiveTargetEntityOnonDestroyed;

        if (activeTargetEntity == null)
        {
            if (tempLastEntityBlessingVisits.Count == 0)
            {
                return false;
            }
            
            //Sort the output list based on the oldest visit to the entity
            tempLastEntityBlessingVisits.Sort((visit1, visit2) => visit1.tick.CompareTo(visit2.tick));
            
            activeTargetEntity = tempLastEntityBlessingVisits[0].entity;
            activeTargetEntity.onDestroyed -= ActiveTargetEntityOnonDestroyed;
            activeTargetEntity.onDestroyed += ActiveTargetEntityOnonDestroyed;
        }

        Item carryingItem = unit.carryingItem;
        Debug.LogFormat("*** carryingItem: {0}", carryingItem);
        Debug.LogFormat("*** workRoute: {0}", workRoute.PrintCoordList());

        // A unit that already carries an item uses it up and leaves on the route computed earlier,
        // which is then cleared.
        if (carryingItem != null)
        {
            unit.UnsetCarryingItem();
            Game.instance.ConsumeItem(unit.ownerData.owner, carryingItem);
            
            unit.HeadToWork(workRoute);
            
            workRoute.Clear();
            return true;
        }
        
        if (base.TryWorkerUnitHeadToProduction(unit))
        {
            Debug.LogFormat("BLESSINGS - targetBuilding: {0}", activeTargetEntity);

            Item productionItem = null;
            
            BuildingProductionDataInfo myInfo = GetInfo();
            // Every item requirement must be found in incoming storage, by item type or, when no
            // type is set, by category; requirements with neither are skipped. The loop runs from
            // last to first, so the item consumed later is the one found for the lowest-index
            // requirement that names a type or category.
            for (int i = myInfo.itemRequirements.Count - 1; i >= 0; i--)
            {
                BuildingProductionRequirement requirement = myInfo.itemRequirements[i];
                if (requirement.itemTypeId != ItemID._NONE)
                {
                    if (!building.productionIncomingStorageData.TryFindStoredItem(requirement.itemTypeId, out productionItem))
                    {
                        return false;
                    }
                }
                else
                {
                    if (requirement.itemCategory != Item.Category._NONE &&
                        !building.productionIncomingStorageData.TryFindStoredItem(requirement.itemCategory, out productionItem))
                    {
                        return false;
                    }
                }
            }

            Debug.LogFormat("*** productionItem: {0}", productionItem);
            
            var targetLayer = activeTargetEntity.occupierData.mainBaseLayer;

            workRoute.Clear();
            // Computes the route from the building's main base layer to the target's main base
            // layer into workRoute.
            FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(workRoute, building.occupierData.mainBaseLayer, targetLayer, 25000);
            
            Debug.LogFormat("*** workRoute: {0}", workRoute.PrintCoordList());
            
            // The item is consumed only when a route was found; an empty route leaves storage
            // untouched and returns false.
            if (workRoute.Count > 0)
            {
                Game.instance.ConsumeItem(building.ownerData.owner, productionItem);
                return true;
            }
        }

        return false;
    }

    private void ActiveTargetEntityOnonDestroyed(Entity obj)
    {
        // RemoveBlessing has to run before activeTargetEntity is cleared, because it removes the
        // blessing and advances the cursor only while a target is set.
        Unit unit = building.GetWorkerUnit();

        RemoveBlessing(unit);
        
        activeTargetEntity = null;
        
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    protected override void SendUnitToWork(Unit unit)
    {
        unit.HeadToWork(workRoute);
        Debug.LogFormat("#BLESSINGS# SendUnitToWork() workRoute: {0}", workRoute.PrintCoordList());
        // Clearing after sending stops the same route from being reused for a later trip.
        workRoute.Clear();
    }

    protected override void CancelProduction()
    {
        base.CancelProduction();
    }

    public override bool OnWorkerUnitReachWork(Unit unit)
    {
        Debug.LogFormat("#BLESSINGS# Preist Reach Work! - carryingItem: {0}", unit.carryingItem);
        
        if (activeTargetEntity != null)
        {
            // The receiver component is created on the target the first time it is visited.
            BuildingBlessingReceiverData blessingData =
                activeTargetEntity.GetDataComponent<BuildingBlessingReceiverData>(TypeID.Building_Blessing_Receiver);

            if (blessingData == null)
            {
                blessingData = new BuildingBlessingReceiverData();
                activeTargetEntity.CreateDataComponent(blessingData);
            }

            // The strength comes from the info for the building's current age; the unit's uid is
            // the key RemoveBlessing later uses to take this blessing back.
            float blessingFactor = GetMyInfo().blessingFactor;
            
            // We now Add active blessings only upon visits, and remove active blessings on completed visits
            blessingData.AddActiveBlessing(blessingFactor, unit.uid);
        }

        return base.OnWorkerUnitReachWork(unit);
    }

    public override void OnCompleteWorkerProcessing(Unit unit)
    {
        RemoveBlessing(unit);
        
        // base.OnCompleteWorkerProcessing is not called; the unit goes straight back to idle after
        // its blessing is removed.
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    private void RemoveBlessing(Unit unit)
    {
        if (activeTargetEntity != null) //This path is unrelated to unit reach work process
        {
            // A target without a receiver component is skipped by the null-conditional call.
            activeTargetEntity.GetDataComponent<BuildingBlessingReceiverData>(TypeID.Building_Blessing_Receiver)
                            ?.RemoveActiveBlessing(unit.uid);
            
            // Advances the cursor of this building's own BuildingPriorityEntitiesData, so each
            // removal moves the next trip to the next entity, wrapping at the end.
            entity.GetDataComponent<BuildingPriorityEntitiesData>(TypeID.Building_Priority_Entities).AdvancePriorityIndex();
        }
    }

    protected override void CancelProductionWorkers()
    {
        base.CancelProductionWorkers();
        
        // Runs after the base cancellation and advances the cursor once per worker while a target
        // is set.
        foreach (var unit in building.workerUnits)
        {
            RemoveBlessing(unit);
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The target is written as an entity reference; Deserialise reads back only its UID, into
        // ppActiveTargetBuildingUId.
        offset = DataEncoder.EncodeEntity(activeTargetEntity, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeEntity(out ppActiveTargetBuildingUId, buffer, offset);
        
        return base.Deserialise(buffer, offset);
    }
    
    /// <summary>
    /// Pairs an entity with the tick of a visit; TryWorkerUnitHeadToProduction sorts these by tick
    /// so the oldest visit comes first.
    /// </summary>
    private struct EntityBlessingVisit
    {
        public Entity entity;
        public int tick;
    }
}
