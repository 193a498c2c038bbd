/*
 * Sits on an entity that receives proximity boosts and keeps the buildings boosting it as sources.
 * Its boost is the largest GetBoost among the sources. It is recomputed whenever a source is added
 * or removed or RecalculateBoost is called, and then applied to the entity according to its type.
 * On destroy, it asks each source building to drop this entity from its targets.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class BuildingProximityBoostTargetData : EntityDataComponent
{
    public List<Entity> sourceEntities = new List<Entity>();

    /// <summary>
    /// Source uids decoded by Deserialise and resolved in OnPostDeserialise.
    /// </summary>
    private int[] ppSourceBoostEntityUIds;
    public float currentBoost;

    public BuildingProximityBoostTargetData()
    {
        typeId = TypeID.Building_Proximity_Boost_Target;
    }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);
                        
        int l = ppSourceBoostEntityUIds.Length;
        
        sourceEntities.Clear();
        
        for (int i = 0; i < l; i++)
        {
            sourceEntities.Add(Game.instance.GetEntityByUId<Entity>(ppSourceBoostEntityUIds[i]));
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // remove target reference from sources

        foreach (Entity sourceEntity in sourceEntities)
        {            
            (sourceEntity as Building).proximityBoostData.RemoveTarget(entity);
        }
    }

    public void AddSource(Entity sourceEntity)
    {        
        sourceEntities.Add(sourceEntity);

        RecalculateBoost();
    }

    public void RemoveSource(Entity sourceEntity)
    {
        int c = sourceEntities.Count;

        // A backward scan removes every copy of the source without skipping entries.
        while (c-- > 0)
        {
            if (sourceEntities[c] == sourceEntity)
            {
                sourceEntities.RemoveAt(c);
            }
        }

        RecalculateBoost();
    }

    public void RecalculateBoost()
    {
        // The largest source boost wins; boosts are not summed. Sources giving 0.2 and 0.3 leave
        // 0.3, and with no sources the boost stays 0.
        currentBoost = 0;
        
        foreach (Entity sourceEntity in sourceEntities)
        {
            float newBoost = sourceEntity.GetDataComponent<BuildingProximityBoostData>(TypeID.Building_Proximity_Boost).GetBoost();

            if (newBoost > currentBoost)
            {
                currentBoost = newBoost;
            }
        }

        RefreshEntityBoosts();
    }
    
    void RefreshEntityBoosts()
    {
        switch (entity.type)
        {
            case EntityInfo.Type.BUILDING:
                (entity as Building).SetProximityBoost(currentBoost);
                break;
            case EntityInfo.Type.LAND_ROUTE:
                LandRoute route = entity as LandRoute;
                // A land route passes the boost to its unit, scaled by the owner's multiplier, or
                // by 1 when the owner is null: 0.3 with a multiplier of 2 gives 0.6.
                if(route.unit != null)
                    route.unit.SetProximityBoost(currentBoost * (route.unit.ownerData.owner?.proximityBoostMultipler ?? 1));
                break;
            case EntityInfo.Type.FLORA:
            // Flora that is not a Tree gets no boost.
            if(entity as Tree != null)
                (entity as Tree).SetBoost(currentBoost);
            break;
            default:
            break;
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Order must match Deserialise: source entities first, then currentBoost.
        offset = DataEncoder.EncodeEntities(sourceEntities, buffer, offset);
        offset = DataEncoder.Encode(currentBoost, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {    
        offset = DataEncoder.DecodeEntities(out ppSourceBoostEntityUIds, buffer, offset);
        offset = DataEncoder.Decode(out currentBoost, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
