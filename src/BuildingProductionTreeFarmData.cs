/*
 * Runs a building whose workers harvest fully grown tree fields belonging to the building and
 * bring back its production items. TryWorkerUnitHeadToProduction scores each free, fully grown
 * field it can route to with a pooled TreeFieldAttention, sorts them, assigns the worker to the
 * best field and keeps that field's route for SendUnitToWork. On arrival the code checks that the
 * field still stands. When processing completes, a successful harvest marks the worker as carrying
 * raw material. On the worker's return, that flag turns each stack in itemStackGroupInProduction
 * into new items in production and outgoing storage. This component saves no state of its own
 * beyond the base data.
 */
using ChartAndGraph;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class BuildingProductionTreeFarmData : BuildingProductionData
{
    /// <summary>
    /// Candidates for the current choice, cleared at the start of each search.
    /// </summary>
    private List<TreeFieldAttention>   attentionItems           = new List<TreeFieldAttention>();

    /// <summary>
    /// Route of the chosen attention, held by reference and used by SendUnitToWork.
    /// </summary>
    private List<FloorTileLayer> route;

    public BuildingProductionTreeFarmData()
    {
        typeId = TypeID.Building_Production_Tree_Farm;
    }
    
    // BuilderData component functions

    public override BuildingProductionDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionTreeFarmDataInfo>(building.age, TypeID.Building_Production_Tree_Farm);
    }

    public override BuildingProductionDataInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionTreeFarmDataInfo>(building.age.ToNextAge(), TypeID.Building_Production_Tree_Farm);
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

    protected override bool TryWorkerUnitHeadToProduction(Unit unit)
    {
        // Dont worker eligible then cant work
        
        if (base.TryWorkerUnitHeadToProduction(unit))
        {                        
            attentionItems.Clear();

            int i= 0;
                        
            int l = building.structuresData.structures.Count;
                                
            for (i = 0; i < l; i++)
            {
                // Each structure is treated as a tree field. Only fields with no assigned worker
                // that are fully grown get scored.
                TreeField field = building.structuresData.structures[i] as TreeField;
                                        
                if (field.assignedUnit == null && field.IsFullyGrown())
                {                                    
                    TreeFieldAttention attention = ReusableData.GetTreeFieldAttention();
                                    
                    attention.treeField = field;
                                        
                    // Route from the worker's current layer to the field's main base layer,
                    // written into the attention's own list. An empty result means the field is
                    // unreachable, so it is skipped.
                    FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(attention.route, unit.locomotorData.currentLayer, field.occupierData.mainBaseLayer, 25000);
                                                                                
                    int c = attention.route.Count;
                                        
                    if(c > 0)
                    {
                        attention.routeLength = c;
                                                
                        if(field.IsFullyGrown())
                        {
                            // The weight is the tick of the last harvest, so a lower weight means
                            // the field was harvested longer ago.
                            attention.sortWeight = field.lastHarvestedTick;
                            attentionItems.Add(attention);
                        }                 
                    }
                }
            }

            if (attentionItems.Count > 0)
            {
                // Sort items by the worth score
                
                attentionItems.Sort((s1, s2) => 
                {
                    // Orders by sortWeight ascending, then by shorter routeLength, then by earlier
                    // completeGrowthTimestamp. Fields last harvested at ticks 50 and 80 put 50
                    // first; two fields at 50 with routes of 12 and 7 put the route of 7 first.
                    if (s1.sortWeight <= s2.sortWeight)
                    {
                        if (s1.sortWeight >= s2.sortWeight)
                        {
                            if (s1.routeLength <= s2.routeLength)
                            {
                                if (s1.routeLength >= s2.routeLength)
                                {
                                    return s1.treeField.completeGrowthTimestamp.CompareTo(s2.treeField.completeGrowthTimestamp);
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                            else
                            {
                                return 1;
                            }                    
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return 1;
                    }   
                });
                                                                        
                // The front of the sorted list is the field harvested longest ago. It is assigned
                // to this worker, so other workers skip it in their own searches.
                TreeFieldAttention bestAttention = attentionItems[0];

                bestAttention.treeField.AssignUnit(unit);
                        
                route = bestAttention.route;
            
                return true;
            }
        }
        
        return false;
    }
    
    protected override void SendUnitToWork(Unit unit)
    {
        unit.HeadToWork(route);
    }

    public override bool OnWorkerUnitReachWork(Unit unit)
    {
        // The field is taken from the tile the worker stands on, not from the assignment.
        TreeField treeField = unit.locomotorData.currentLayer.occupier as TreeField;

        // Possibility that another unit got to unit before it accomplished anything and expired the unit
        if (treeField == null || 
            treeField.state == Structure.State.UNDER_DESTRUCTION_1 ||
            treeField.state == Structure.State.DESTROYED)
        {            
            unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
                        
            return false;
        }
                
        return base.OnWorkerUnitReachWork(unit);
    }

    public override void OnCompleteWorkerProcessing(Unit unit)
    {
        TreeField treeField = unit.locomotorData.currentLayer.occupier as TreeField;
        
        // Raw material is flagged only if the harvest succeeds; the worker returns to idle either
        // way.
        if (treeField != null && treeField.CompleteHarvest(unit))
        {
            unit.ToggleCarryRawMaterial(true, ItemID._NONE);
        }
        
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    public override void OnWorkerReturnFromProcessing(Unit unit)
    {
        // Create items
        
        if (unit.isCarryingRawMaterial)
        {    
            // A stack of quantity n creates n items, each allocated and added to production
            // storage and allocated to outgoing storage. Quantity 3 gives three items and one
            // RecordItemProductionComplete call with 3.
            foreach (ItemStack stack in itemStackGroupInProduction.stacks)
            {
                int i = stack.quantity;

                while (i-- > 0)
                {
                    Item item = Game.instance.CreateItem(stack.itemTypeId, building.ownerData.owner, building, unit);
                    
                    building.productionStorageData.AllocateItem(item);
                    building.productionStorageData.AddItem(item);
                    building.outgoingStorageData.AllocateItem(item);                   
                }

                RecordItemProductionComplete(stack.itemTypeId, stack.quantity);
            }

            // Clearing the flag keeps a later return from creating the items again.
            unit.ToggleCarryRawMaterial(false, ItemID._NONE);
        }
        
        base.OnWorkerReturnFromProcessing(unit);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }
    
    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}

/// <summary>
/// Pooled record of one candidate field: its route, route length and sort weight.
/// </summary>
public class TreeFieldAttention : ObjectCacheItem
{
    public     List<FloorTileLayer> route = new List<FloorTileLayer>();

    public     TreeField              treeField;
    public     int                    sortWeight;
    public     int                    routeLength;

    public override string ToString()
    {
        return "WheatFieldAttention[" + treeField.uid + "] - w:" + sortWeight;
    }
    
    /// <summary>
    /// Resets every field and empties the route before returning to the cache, so a reused instance
    /// carries no old field or route.
    /// </summary>
    public override void Release()
    {
        treeField = null;
        sortWeight = 0;
        route.Clear();
        routeLength = 0;
        
        base.Release();
    }
}
