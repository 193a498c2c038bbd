/*
 * Lets a building boost nearby entities of the same owner. RecalculateTargetEntities turns the
 * building's range offsets, flipped and rotated to match its placement, into floor coordinates. It
 * then gathers other live buildings, owned trees and land routes with units on tiles the owner
 * holds. Each one becomes a target through AddTargetEntity, which attaches or reuses a
 * BuildingProximityBoostTargetData on it and registers this building as a source so the target
 * recomputes its boost. Targets are dropped on destruction start, capture and destroy, or singly
 * when a target's component calls RemoveTarget; onTargetEntitiesChanged fires after these changes.
 * Saved targets come back as uids that OnPostDeserialise resolves.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class BuildingProximityBoostData : EntityDataComponent, IBuildingEntityDataComponent, ISerialisable
{
    /// <summary>
    /// Owning building, set from the entity on creation and again after loading.
    /// </summary>
    public Building building;

    public List<Entity> targetEntities = new List<Entity>();
    /// <summary>
    /// Target uids read by Deserialise and turned into entities in OnPostDeserialise.
    /// </summary>
    private int[] ppTargetEntitiesUIds = new int[] { };

    public event System.Action onTargetEntitiesChanged;

    /// <summary>
    /// Coordinates covered by the range, filled by RecalculateTargetEntities and saved with the
    /// component.
    /// </summary>
    public HashSet<FloorIntVector2> targetCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// Scratch sets that make sure a building or land route spanning several tiles is collected
    /// only once per recalculation.
    /// </summary>
    private HashSet<Building> checkedBuildingsHash = new HashSet<Building>();
    private HashSet<LandRoute> checkedLandRoutesHash = new HashSet<LandRoute>();
    private List<Entity> checkEntities = new List<Entity>();

    public BuildingProximityBoostData()
    {
        typeId = TypeID.Building_Proximity_Boost;
    }

    public BuildingProximityBoostDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProximityBoostDataInfo>(building.age, TypeID.Building_Proximity_Boost);
    }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        
        building = entity as Building;
    }

    public override void OnPostCreation()
    {
        base.OnPostCreation();
        
        // Targets are found once the building exists, and found again when construction completes.
        RecalculateTargetEntities();
    }
    
    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);
        
        building = entity as Building;
              
        int l = ppTargetEntitiesUIds.Length;
        
        targetEntities.Clear();
        
        for (int i = 0; i < l; i++)
        {
            targetEntities.Add(Game.instance.GetEntityByUId<Entity>(ppTargetEntitiesUIds[i]));
        }
    }
    

    public override void OnDestroy()
    {
        base.OnDestroy();
        
        // Removes this building from every target's source list, so those targets recompute their
        // boosts without it.
        RemoveAllTargets();
    }

    public void OnConstructionComplete()
    {
        RecalculateTargetEntities();
    }

    public void OnDestructionStart()
    {
        RemoveAllTargets();
    }

    public void OnDestructionComplete()
    {
    }

    public void OnCaptured()
    {
        RemoveAllTargets();
    }

    public void AddTargetEntity(Entity targetEntity, bool isTriggerEvent = true)
    {
        BuildingProximityBoostTargetData targetData = targetEntity.GetDataComponent<BuildingProximityBoostTargetData>(TypeID.Building_Proximity_Boost_Target);

        // The target component is created on first use, so any collected entity can receive a
        // boost.
        if (targetData == null)
        {
            targetData = new BuildingProximityBoostTargetData();
            targetEntity.CreateDataComponent(targetData);
        }

        targetEntities.Add(targetEntity);

        // Registering the source makes the target recompute its boost straight away.
        targetData.AddSource(entity);

        // Batch callers pass false and fire one event at the end instead of one per target.
        if (isTriggerEvent && onTargetEntitiesChanged != null)
        {
            onTargetEntitiesChanged.Invoke();
        }
    }

    public void RemoveAllTargets()
    {
        // Remove source references from targets

        foreach (Entity targetEntity in targetEntities)
        {
            BuildingProximityBoostTargetData targetData = targetEntity.GetDataComponent<BuildingProximityBoostTargetData>(TypeID.Building_Proximity_Boost_Target);

            if (targetData != null)
            {
                targetData.RemoveSource(building);
            }
        }

        targetEntities.Clear();

        if (onTargetEntitiesChanged != null)
        {
            onTargetEntitiesChanged.Invoke();
        }
    }
    
    public void RemoveTarget(Entity doomedEntity)
    {
        int i = targetEntities.Count;
                       
        // Scans backwards so RemoveAt does not shift unchecked entries, and removes every copy of
        // the entity. The target's own source list is not changed here.
        while (i-- > 0)
        {
            if(targetEntities[i] == doomedEntity)
            {
                targetEntities.RemoveAt(i);
            }
        }
        
        if (onTargetEntitiesChanged != null)
        {
            onTargetEntitiesChanged.Invoke();
        }
    }
    
    public float GetBoost()
    {
        // A building under construction gives no boost.
        if (building.IsUnderConstruction())
        {
            return 0;
        }
        
        float boost = GetInfo().boost;
        
        BuildingBlessingReceiverData blessingReceiver = building.GetDataComponent<BuildingBlessingReceiverData>(TypeID.Building_Blessing_Receiver);
                    
        if (blessingReceiver != null)
        {
            // The blessing boost is added on top: 0.2 from the info plus 0.1 from the blessing
            // gives 0.3.
            boost += blessingReceiver.GetBoost();
        }

        return boost;
    }

    public void RecalculateTargetEntities()
    {
        checkEntities.Clear();
        // Old targets are released first, which also fires onTargetEntitiesChanged once before the
        // rebuild.
        RemoveAllTargets();

        int range = GetInfo().range;
        Building b;
        Tree tree;

        checkedLandRoutesHash.Clear();
        checkedBuildingsHash.Clear();

        foreach (FloorIntVector2 offset in GetInfo().rangeOffsets)
        {
            FloorIntVector2 o = offset;

            // The offset is flipped and then rotated, so each range centre follows the building's
            // placement.
            if (building.isFlipped)
            {
                o.Flip();
            }

            o = FloorIntVector2.Rotate(o, building.occupierData.rotation);
            
            FloorIntVector2 c0 = building.occupierData.mainBaseLayer.coord + o;

            for (int i = -range; i <= range; i++)
            {
                for (int j = -range; j <= range; j++)
                {
                    FloorIntVector2 coord = new FloorIntVector2(c0.x + i, c0.y + j);
                                        
                    // The comparison is strict, so coordinates at a distance of exactly range from
                    // the centre are left out of the square scan.
                    if (FloorIntVector2.Distance(c0, coord) < range)
                    {
                        targetCoordHash.Add(coord);
                    }
                }
            }    
        }
        
        // Check which coords are owned by this player (owner)
        foreach (FloorIntVector2 coord in targetCoordHash)
        {
            FloorTile tile = Game.instance.floorData.GetFloorTile(coord);
            
            // Only tiles owned by this building's owner are considered.
            if (tile != null && tile.owner == building.ownerData.owner)
            {
                FloorTileLayer layer = tile.GetLandLayer();
        
                // Check for other building structures

                if (layer.HasOccupier(out b) && b != building && !checkedBuildingsHash.Contains(b))
                {
                    if (b.ownerData.owner == building.ownerData.owner && b.ownerData.owner != Player.noone && b.state != Building.State.DESTRUCTION_COMPLETE)
                    {
                        checkEntities.Add(b);
                        checkedBuildingsHash.Add(b);
                    }
                }
                else if (layer.HasOccupier(out tree))
                {
                    if (layer.parentTile.owner == building.ownerData.owner && tree.ownerData.owner != Player.noone)
                    {
                        checkEntities.Add(tree);
                    }
                }
                
                // Check for land routes (only cache entities with units, ie npc units and worker units)

                foreach (LandRoute route in layer.roads)
                {
                    // HashSet.Add returns false for a route already seen, so each land route is
                    // checked once; only routes with a unit are targeted.
                    if (checkedLandRoutesHash.Add(route))
                    {
                        if (route.unit != null)
                        {
                            checkEntities.Add(route);
                        }
                    }
                }
            }
        }
        
        // Add valid ones
              
        foreach (Entity checkedEntity in checkEntities)
        {
            // Events are suppressed for each target and fired once below.
            AddTargetEntity(checkedEntity, false);
        }

        if (onTargetEntitiesChanged != null)
        {
            onTargetEntitiesChanged.Invoke();
        }
    }

    public void RefreshTargetEntities()
    {
        foreach (Entity targetEntity in targetEntities)
        {
            // Makes every target recompute, so a change in GetBoost reaches them.
            targetEntity.GetDataComponent<BuildingProximityBoostTargetData>(TypeID.Building_Proximity_Boost_Target).RecalculateBoost();
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Order must match Deserialise: target entities first, then the coordinate set.
        offset = DataEncoder.EncodeEntities(targetEntities, buffer, offset);
        offset = DataEncoder.Encode(targetCoordHash, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeEntities(out ppTargetEntitiesUIds, buffer, offset);
        offset = DataEncoder.Decode(out targetCoordHash, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
