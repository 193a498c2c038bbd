/*
 * Runs a building whose workers travel over existing land routes and convert the road or path on a
 * target tile to this building's road and path types, spending a work budget for each carried
 * item. TryWorkerUnitHeadToProduction asks CalculateNextLayer for a route whose last layer is the
 * target, checks the item requirements against incoming storage, reserves the target and hands the
 * worker an item; SendUnitToWork then passes that route to the unit. When a tile is finished,
 * OnCompleteWorkerProcessing converts it, deducts its work value, and either reserves a further
 * target for the same item or consumes the item and idles the worker. Serialise writes route layer
 * refs, type ids, remaining uses and the target; Deserialise keeps the refs in the pp fields until
 * OnPostDeserialise resolves them to layers.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Random = UnityEngine.Random;


public class BuildingProductionRoadImproverData : BuildingProductionData 
{
    /// <summary>
    /// Tile reserved for the current worker. It is set when a target is chosen and set back to null
    /// after Unreserve on completion, cancellation, loss or destruction, so it is null while this
    /// component holds no reservation.
    /// </summary>
    public FloorTileLayer currentWorkerTargetLayer { get; private set; }
    
    /// <summary>
    /// Land route types that improved roads and paths are set to. They are copied from the age info
    /// on creation, refreshed on upgrade and saved, so a loaded building keeps them.
    /// </summary>
    public LandRouteID                              currentRoadTypeId;
    public LandRouteID                              currentPathTypeId;
    /// <summary>
    /// Route from the worker's current layer to the target, filled by CalculateNextLayer; its last
    /// element is the layer that gets reserved and improved.
    /// </summary>
    private List<FloorTileLayer>                    selectedRouteLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Saved references held between Deserialise and OnPostDeserialise, which turns them into the
    /// layer objects above.
    /// </summary>
    private FloorTileLayerRef                       ppCurrentWorkerTargetLayerRef;
    private List<FloorTileLayerRef>                 ppSelectedRouteLayerFloorPositions = new List<FloorTileLayerRef>();
    /// <summary>
    /// Work budget left for the item the worker carries. InitiateItemUsage resets it, each improved
    /// tile lowers it, and the job ends once it reaches zero or below.
    /// </summary>
    public  int                                     currentItemUsesLeft;
  
    
    public BuildingProductionRoadImproverData()
    {
        typeId = TypeID.Building_Production_Road_Improver;
    }
    
    BuildingProductionRoadImproverDataInfo GetMyInfo()
    {
        // Downcast of GetInfo so the road improver fields (route types and work values) can be
        // read.
        return GetInfo() as BuildingProductionRoadImproverDataInfo;
    }
    public override BuildingProductionDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionRoadImproverDataInfo>(building.age, TypeID.Building_Production_Road_Improver);
    }
    public override BuildingProductionDataInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionRoadImproverDataInfo>(building.age.ToNextAge(), TypeID.Building_Production_Road_Improver);
    }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        
        currentRoadTypeId = GetMyInfo().roadTypeId;
        currentPathTypeId = GetMyInfo().pathTypeId;
    }

    public override void OnPostDeserialise(Entity entity) 
    {
        base.OnPostDeserialise(entity);
        
        // Rebuilds the layer list from the refs decoded in Deserialise, looking each one up
        // through Game.instance.floorData. Saved order is kept, so the last layer is still the
        // target.
        selectedRouteLayers.Clear();
        for (int i = 0; i < ppSelectedRouteLayerFloorPositions.Count; i++)
        {
            selectedRouteLayers.Add(Game.instance.floorData.GetFloorTileLayerByRef(ppSelectedRouteLayerFloorPositions[i]));
        }

        // A null ref leaves currentWorkerTargetLayer null, meaning no tile was reserved when the
        // data was saved.
        if (ppCurrentWorkerTargetLayerRef != null)
        {
            currentWorkerTargetLayer = ppCurrentWorkerTargetLayerRef.GetLayer();
        }
    }

    public override void OnDestroy()
    {
        // OnLose runs first so the reserved tile is released before the base teardown.
        OnLose();
        
        base.OnDestroy();
    }

    public override void OnLose()
    {
        base.OnLose();
        
        // Releases the reservation so the tile can be targeted again.
        if (currentWorkerTargetLayer != null)
        {
            currentWorkerTargetLayer.Unreserve();
            currentWorkerTargetLayer = null;
        }
    }

    public override void OnUpgrade()
    {
        base.OnUpgrade();
        
        // Destroy any storeditems
            
        building.incomingStorageData.DestroyStoredItems(false);
        
        // Items destined for incoming storage are gathered into a pooled list and destroyed for
        // the owner one by one. The list then goes back to the pool.
        List<Item> storedItems = ReusableData.GetItemList();
            
        building.incomingStorageData.GetAllDestinedItems(storedItems);
            
        foreach (Item item in storedItems)
        {
            Game.instance.DestroyItem(building.ownerData.owner, item);
        }
            
        ReusableData.Release(storedItems);
        
        // Route types are read again after base.OnUpgrade, so they follow whatever info GetInfo
        // returns for the building's age at that point.
        currentRoadTypeId = (GetInfo() as BuildingProductionRoadImproverDataInfo).roadTypeId;
        currentPathTypeId = (GetInfo() as BuildingProductionRoadImproverDataInfo).pathTypeId;
    }

    void CalculateNextLayer(Unit unit)
    {
        // Starts empty, so an empty list after both searches means no improvable tile was found.
        selectedRouteLayers.Clear();
            
        // Find next tile to focus on improving
        List<FloorTileLayer> priorityLayers = building.priorityLayersData.GetLayers();
            
        if (priorityLayers.Count > 0)
        {
            int i = priorityLayers.Count;
                
            // Priority layers are scanned from last to first. The first one that can be improved
            // to the current types, is not reserved and yields a non-empty route wins. For
            // example, with three priority layers where index 2 is reserved and index 1 is
            // reachable, index 1 is chosen and index 0 is never checked.
            while (i-- > 0)
            {
                FloorTileLayer layer = priorityLayers[i];
                    
                if (layer.CanImproveLandRoute(building.ownerData.owner, currentRoadTypeId, currentPathTypeId)  && !layer.IsReservedBy())
                {
                    // Cleared before each attempt so layers from a failed candidate never mix into
                    // the next route.
                    selectedRouteLayers.Clear();
                    
                    FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(selectedRouteLayers, unit.locomotorData.currentLayer, layer);
                        
                    if (selectedRouteLayers.Count > 0)
                    {
                        break;
                    }
                }
            }
        }
            
        // No available priority tile found so find any available road to improve
        if (selectedRouteLayers.Count == 0)
        {
            // Fallback search from the worker's current layer for the nearest land route that can
            // be upgraded to the current types. It writes its route into selectedRouteLayers.
            FloorTileLayerPathfinder.CalculateNearestAvailableLandRouteToUpgrade(building.ownerData.owner, currentRoadTypeId, currentPathTypeId, unit.locomotorData.currentLayer, 100, ref selectedRouteLayers);
        }
    }
    
    protected override bool TryWorkerUnitHeadToProduction(Unit unit)
    {
        // Dont worker eligible then cant work
        
        if (base.TryWorkerUnitHeadToProduction(unit))
        {
            // The route is found before the item checks, so a worker only heads out when both a
            // target tile and the required items exist.
            CalculateNextLayer(unit);
            
            if (selectedRouteLayers.Count > 0)
            {
                Item itemToTake = null;

                BuildingProductionDataInfo buildingProductionDataInfo = GetInfo();
                
                int l = buildingProductionDataInfo.itemRequirements.Count;
                                    
                // Requirements are checked from last to first, and any named type or category with
                // no matching stored item returns false before anything is reserved. itemToTake
                // ends up as the item found for the last requirement checked that names one; with
                // requirements [A, B] it is the A item.
                while (l-- > 0)
                {
                    BuildingProductionRequirement itemStack = buildingProductionDataInfo.itemRequirements[l];

                    if (itemStack.itemTypeId != ItemID._NONE)
                    {
                        bool itemFound = building.productionIncomingStorageData.TryFindStoredItem(itemStack.itemTypeId, out itemToTake);

                        if (!itemFound)
                        {
                            return false;  
                        }
                    }
                    else if (itemStack.itemCategory != Item.Category._NONE)
                    {
                        if (!building.productionIncomingStorageData.TryFindStoredItem(itemStack.itemCategory, out itemToTake))
                        {
                            return false;   
                        }
                    }
                }
                
                // The route's final layer is the tile to improve. Reserving it for this unit as a
                // future land route of the current road type keeps other workers off it.
                currentWorkerTargetLayer = selectedRouteLayers[selectedRouteLayers.Count - 1];
                currentWorkerTargetLayer.ReserveForFutureOccupier(EntityInfo.Type.LAND_ROUTE, (byte)currentRoadTypeId, unit);
                
                // Resets the work budget before the item is handed over, as RegisterItemUsage
                // expects.
                InitiateItemUsage();
                
                unit.SetTargetItem(itemToTake);
                unit.PickUpItem(itemToTake);
                
                return true;
            }
        }
        
        return false;
    }

    protected override void SendUnitToWork(Unit unit)
    {
        // Gives the unit the route computed in TryWorkerUnitHeadToProduction or
        // OnCompleteWorkerProcessing, then empties the list.
        unit.HeadToWork(selectedRouteLayers);
        
        selectedRouteLayers.Clear();
    }

    protected override void CancelProduction()
    {
        base.CancelProduction();
        
        
        // Same release as OnLose, so a cancelled job leaves no tile reserved.
        if (currentWorkerTargetLayer != null)
        {
            currentWorkerTargetLayer.Unreserve();
            currentWorkerTargetLayer = null;
        }
    }

    public override void OnCompleteWorkerProcessing(Unit unit)
    {
        // Work is credited only while the tile is still reserved by this unit. Otherwise the
        // budget is zeroed, which makes IsComplete true and sends the worker to idle with its item
        // consumed.
        if (currentWorkerTargetLayer != null && currentWorkerTargetLayer.IsReservedBy(unit))
        {
            // Just change the land route type - ie dont destroy the existing road (in case upgrade fails due to resource availability etc)
        
            if (currentWorkerTargetLayer.HasAnyLandRoutes())
            {
                // Roads become currentRoadTypeId and paths become currentPathTypeId. A layer whose
                // routes are neither keeps its type but is still refreshed.
                if (currentWorkerTargetLayer.landRouteTypeId.IsRoad())
                {
                    currentWorkerTargetLayer.SetLandRoute(currentRoadTypeId, FloorTileLayer.LandRouteSetType.ROAD_IMPROVER_ROAD);
                }
                else if (currentWorkerTargetLayer.landRouteTypeId.IsPath())
                {
                    currentWorkerTargetLayer.SetLandRoute(currentPathTypeId, FloorTileLayer.LandRouteSetType.ROAD_IMPROVER_PATH);
                }
                
                // Update road graphic as new road type will need new graphic
                currentWorkerTargetLayer.RefreshLandRoute();    
            }
            
            // Also runs when the layer had no land routes; RegisterItemUsage then zeroes the
            // budget.
            RegisterItemUsage(currentWorkerTargetLayer);

            currentWorkerTargetLayer.Unreserve();
            currentWorkerTargetLayer = null;
        }
        else
        {
            CancelItemUsage();
        }
        
        // If the worker just completed work at last production destination then go back to idle.
            
        bool toIdle = IsComplete();
            
        // With budget left, the worker searches for another tile from where it now stands. An
        // empty route also ends the job.
        if (!toIdle)
        {
            CalculateNextLayer(unit);
                
            if (selectedRouteLayers.Count == 0)
            {
                // No available route found so cant do anymore
                toIdle = true;
            }
        }
            
        if(toIdle)
        {
            // Consume the item - note we dont use GameState.DestroyItem because units and storages will hold references
            // We want to remove those references too

            Game.instance.ConsumeItem(building.ownerData.owner, unit.carryingItem);
                
            unit.UnsetCarryingItem();
                
            unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
            
            return;
        }
            
        // The next target is the last layer of the fresh route. If it is not yet reserved by this
        // unit, it is reserved and the worker goes on with the same item and remaining budget. For
        // example, a budget of 10 and a road worth 4 leaves 6, so the worker continues.
        FloorTileLayer floorTileLayer = selectedRouteLayers[selectedRouteLayers.Count - 1];
            
        if (!floorTileLayer.IsReservedBy(unit))
        {
            currentWorkerTargetLayer = floorTileLayer;
            
            floorTileLayer.ReserveForFutureOccupier(EntityInfo.Type.LAND_ROUTE, (byte)currentRoadTypeId, unit);
            
            SendUnitToWork(unit);
            
            return;
        }
        
        // Consume the item - note we dont use GameState.DestroyItem because units and storages will hold references
        // We want to remove those references too

        Game.instance.ConsumeItem(building.ownerData.owner, unit.carryingItem);
            
        unit.UnsetCarryingItem();
            
        // Reached when the new target is already reserved by this same unit. The item is consumed
        // and the worker idles, just as when the budget runs out.
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    /// <summary>
    /// Must be called once before using RegisterItemUsage (incase overriden values etc)
    /// </summary>
    void InitiateItemUsage()
    {      
        // The budget starts at workValuePerItems from the current age info.
        currentItemUsesLeft = GetMyInfo().workValuePerItems;
    }

    /// <summary>
    /// Despite item being consumed, register item usage on the building IF the road is upgraded
    /// (ie if the road being targeted has been mopped up by player and can no longer be upgraded, which can happen)
    /// </summary>
    void RegisterItemUsage(FloorTileLayer layer)
    {              
        // Deducts the road or path work value; any other route type ends the budget at once. With
        // 10 per item and 4 per road, the budget goes 6, 2, then -2, so the third road completes
        // the item.
        if (layer.landRouteTypeId.IsRoad())
        {
            currentItemUsesLeft -= GetMyInfo().workValueForRoad;
        }
        else if (layer.landRouteTypeId.IsPath())
        {
           currentItemUsesLeft -= GetMyInfo().workValueForPath;
        }
        else
        {
            currentItemUsesLeft = 0;
        }
    }
    
    void CancelItemUsage()
    {
        currentItemUsesLeft = 0;
    }

    bool IsComplete()
    {
        // Zero or below counts as complete, so overshooting on the last tile still finishes the
        // job.
        return currentItemUsesLeft <= 0;
    }
    
    public override int Serialise(byte[] buffer, int offset)
    {
        List<FloorTileLayerRef> floorRefs = new List<FloorTileLayerRef>();

        // Layers are saved as refs in route order, so the last ref stays the target.
        for (int i = 0, l = selectedRouteLayers.Count; i < l; i++)
        {
            floorRefs.Add(selectedRouteLayers[i].GetRef());
        }
        
        offset = DataEncoder.EncodeList(floorRefs, buffer, offset);
        
        // Field order must match Deserialise exactly: route refs, road type, path type, uses left
        // and target layer, then the base data.
        offset = DataEncoder.Encode(currentRoadTypeId, buffer, offset);
        offset = DataEncoder.Encode(currentPathTypeId, buffer, offset);
        offset = DataEncoder.Encode(currentItemUsesLeft, buffer, offset);
            
        offset = DataEncoder.EncodeFloorTileLayer(currentWorkerTargetLayer, buffer, offset);

        return base.Serialise(buffer, offset);
    }
    
    public override int Deserialise(byte[] buffer, int offset)
    {
        // The refs read here are only resolved to layers in OnPostDeserialise.
        ppSelectedRouteLayerFloorPositions = new List<FloorTileLayerRef>();
        
        offset = DataEncoder.DecodeList(out ppSelectedRouteLayerFloorPositions, buffer, offset);
        
        offset = DataEncoder.Decode(out currentRoadTypeId, buffer, offset);
        offset = DataEncoder.Decode(out currentPathTypeId, buffer, offset);
        offset = DataEncoder.Decode(out currentItemUsesLeft, buffer, offset);
            
        // Decoded into a ref instead of the live property; a null ref means no target was saved.
        offset = DataEncoder.DecodeFloorTileLayer(out ppCurrentWorkerTargetLayerRef, buffer, offset);
        
               
        return base.Deserialise(buffer, offset);
    }
}
