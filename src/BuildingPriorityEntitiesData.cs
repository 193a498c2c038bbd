/*
 * Keeps an ordered, duplicate-free list of entities that a building should work on, plus a cursor
 * into that list that its workers step through in turn. A list and a hash set are kept in step, so
 * membership tests are cheap while order is kept. Every add or remove also hooks or unhooks the
 * entity's onDestroyed, so a destroyed entity drops out by itself. After each change
 * VerifyPriorityIndex pulls the cursor back into range and raises onIndexChanged, and
 * onChangeEntities reports the new count. The entity list and cursor are saved; entities come back
 * as UIDs that are resolved only in OnPostDeserialise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class BuildingPriorityEntitiesData : EntityDataComponent
{
    /// <summary>
    /// Mirror of priorityEntities used for membership checks; the add, remove and clear paths
    /// update both together.
    /// </summary>
    public HashSet<Entity> priorityEntitiesHash = new HashSet<Entity>();

    /// <summary>
    /// Order matters here: the cursor indexes into this list, and the optional sort puts the
    /// entities farthest from the building entrance first.
    /// </summary>
    [FormerlySerializedAs("priorityLayers")]
    public List<Entity> priorityEntities = new List<Entity>();

    /// <summary>
    /// Cursor into priorityEntities; VerifyPriorityIndex sets it to -1 when the list is empty and
    /// otherwise keeps it within 0..Count-1.
    /// </summary>
    public int currentPriorityEntityIndex = -1; //-1 == NONE
    
    //proxies
    private int[] ppPriorityEntityUIds;

    private Building building;

    /// <summary>
    /// Raised with the entity count after adds, after removals, and after clears when notification
    /// is requested.
    /// </summary>
    public event Action<int> onChangeEntities;
    /// <summary>
    /// Raised with the new cursor by VerifyPriorityIndex and AdvancePriorityIndex, but not when the
    /// list has just become empty.
    /// </summary>
    public event Action<int> onIndexChanged;

    public BuildingPriorityEntitiesData()
    {
        typeId           = TypeID.Building_Priority_Entities;
    }
    
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        
        // Null if the owning entity is not a Building; the owner checks, sorting, advice and idle
        // checks all go through this reference.
        building = entity as Building;
    }

    public override void OnCacheAndListeners()
    {
        base.OnCacheAndListeners();

        // Hooks destruction listeners for entities already held, such as those restored from a
        // save, because OnPostDeserialise fills the list without subscribing.
        for (int i = priorityEntities.Count - 1; i >= 0; i--) priorityEntities[i].onDestroyed += Entity_onDestroyed;
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);
        
        building = entity as Building;
        
        // Deserialise stored the saved UIDs here; they are resolved now that entities can be
        // looked up, in saved order, so a saved cursor still points at the same entity.
        if (ppPriorityEntityUIds != null)
        {
            for (int i = 0, iMax = ppPriorityEntityUIds.Length; i < iMax; i++)
            {
                Entity priorityEntity = Game.instance.GetEntityByUId<Entity>(ppPriorityEntityUIds[i]);
                priorityEntities.Add(priorityEntity);
                priorityEntitiesHash.Add(priorityEntity);
            }
        }

        // Repairs a cursor that does not fit the restored list; for example, -1 with entries
        // present becomes 0.
        VerifyPriorityIndex();
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();
        OnLose();
    }

    public override void OnLose()
    {
        base.OnLose();
        
        // Clears with notification, which also unhooks every onDestroyed handler so destroyed
        // entities no longer call back into this component.
        ClearAllPriorityEntities(true);

        onChangeEntities = null;
    }
    
    public bool CanAddPriorityEntity(Entity entity, ref string invalidReason)
    {
        if (priorityEntitiesHash.Contains(entity))
        {
            invalidReason = "Tile already set";
            return false;
        }
        
        // An entity with no ownerData is rejected as not owned, the same as one owned by another
        // player.
        if (entity.ownerData == null || entity.ownerData.owner != building.ownerData.owner)
        {
            invalidReason = "Entity not owned";
            return false;
        }

        return true;
    }
    
    public bool TryAddPriorityEntities(List<Entity> entities, bool shouldSort = false)
    {
        int beforeCount = priorityEntities.Count;
        
        // Walks the input backwards, so unsorted entries are appended in reverse input order:
        // input [A, B] added to an empty list yields [B, A].
        for (int i = entities.Count - 1; i >= 0; i--)
        {
            var entity = entities[i];
            // Returns false at the first entity that is already held; entities appended earlier in
            // the same call stay in the list.
            if (priorityEntitiesHash.Contains(entity))
            {
                return false;
            }
                
            priorityEntities.Add(entity);
            priorityEntitiesHash.Add(entity);
            entity.onDestroyed += Entity_onDestroyed;
        }
            
        if (shouldSort)
        {
            SortPriorityEntities();
        }

        VerifyPriorityIndex();

        // Only the change from empty to non-empty asks the owner to re-check the FORESTRY_NO_TILES
        // advice.
        if (beforeCount == 0 && priorityEntities.Count > 0)
        {
            building.ownerData.owner.ForceCheckAdvice(AdviceType.FORESTRY_NO_TILES);
        }
        
        // Asks the building to re-run its worker idle check now that there may be new targets.
        building.ForceWorkerIdleCheck();
        
        if (onChangeEntities != null) 
            onChangeEntities(priorityEntities.Count);

        return true;
    }
    
    private void SortPriorityEntities()
    {
        var entranceCoord = building.occupierData.GetMainEntranceLayer().coord;

        // Comparing entity2 against entity1 reverses the usual order, so the list is sorted by
        // descending distance: entities at distances 3 and 7 from the main entrance end up with
        // the 7 first.
        priorityEntities.Sort(
            (entity1, entity2) => FloorIntVector2.Distance(entity2.occupierData.mainBaseLayer.coord, entranceCoord)
                .CompareTo(FloorIntVector2.Distance(entity1.occupierData.mainBaseLayer.coord, entranceCoord)));
        
    }
    
    /// <summary>
    /// Hooked to each held entity's onDestroyed, so a destroyed entity removes itself from the
    /// list, the hash and the cursor bookkeeping.
    /// </summary>
    private void Entity_onDestroyed(Entity entity)
    {
        TryRemovePriorityEntity(entity);
    }
    
    public bool TryRemovePriorityEntity(Entity entity)
    {
        if (!priorityEntitiesHash.Contains(entity))
        {
            return false;
        }
        
        entity.onDestroyed -= Entity_onDestroyed;
        
        // Keeps the cursor on the same entity when an earlier one is removed: with [A, B, C] and
        // cursor 2 (C), removing A gives [B, C] with cursor 1, still C. Removing the current
        // entity leaves the cursor in place so the next one slides under it, and
        // VerifyPriorityIndex wraps it to 0 if it now runs past the end.
        if (priorityEntities.IndexOf(entity) < currentPriorityEntityIndex) currentPriorityEntityIndex--;

        priorityEntitiesHash.Remove(entity);
        priorityEntities.Remove(entity);
        
        VerifyPriorityIndex();
        
        if (onChangeEntities != null) 
            onChangeEntities(priorityEntities.Count);

        return true;
    }
    
    public bool TryRemovePriorityEntities(List<Entity> entities)
    {
        // Unlike the single-item remove, entities that are not held are skipped, onChangeEntities
        // fires once at the end even if nothing was removed, and the result is always true.
        for (int i = entities.Count - 1; i >= 0; i--)
        {
            var entity = entities[i];
            if (!priorityEntitiesHash.Contains(entity))
                continue;

            if (priorityEntities.IndexOf(entity) < currentPriorityEntityIndex) currentPriorityEntityIndex--;

            priorityEntitiesHash.Remove(entity);
            priorityEntities.Remove(entity);
            
            // Runs after every removal so the cursor is back in range before the next IndexOf
            // comparison.
            VerifyPriorityIndex();
        
            entity.onDestroyed -= Entity_onDestroyed;
        }
        
        if (onChangeEntities != null) 
            onChangeEntities(priorityEntities.Count);
        
        return true;
    }
    
    public void ClearAllPriorityEntities(bool shouldNotify = true)
    {
        // Unhooks before clearing, because afterwards the entities can no longer be reached from
        // here.
        for (int i = priorityEntities.Count - 1; i >= 0; i--)
        {
            priorityEntities[i].onDestroyed -= Entity_onDestroyed;
        }

        priorityEntities.Clear();
        priorityEntitiesHash.Clear();
        
        VerifyPriorityIndex();
        
        if (shouldNotify && onChangeEntities != null) 
            onChangeEntities(priorityEntities.Count);
    }

    public bool TryGetCurrentPriorityEntity(out Entity resultEntity)
    {
        resultEntity = null;
        // Reports no entity for an empty list or for a cursor past the end.
        if (currentPriorityEntityIndex == -1) { return false; }

        if (currentPriorityEntityIndex >= priorityEntities.Count)
        {
            return false;
        }

        Debug.LogFormat("currentPriorityEntityIndex: {1}, priorityEntities: {0}", 
            priorityEntities.PrintList(), currentPriorityEntityIndex);
        
        resultEntity = priorityEntities[currentPriorityEntityIndex];
        return true;
    }
    
    public void AdvancePriorityIndex()
    {
        if (currentPriorityEntityIndex == -1) { return; }
        
        // Steps round-robin: with three entries the cursor goes 0, 1, 2 and then back to 0.
        currentPriorityEntityIndex++;

        if (currentPriorityEntityIndex >= priorityEntities.Count)
        {
            currentPriorityEntityIndex = 0;
        }

        onIndexChanged?.Invoke(currentPriorityEntityIndex);
    }

    private void VerifyPriorityIndex()
    {
        // Returns before onIndexChanged is raised, so listeners are not told when the list
        // empties.
        if (priorityEntities.Count == 0)
        {
            currentPriorityEntityIndex = -1;
            return;
        }
        
        // A cursor of -1 on a non-empty list, or one past the end, restarts at the first entity.
        if (currentPriorityEntityIndex == -1)
        {
            currentPriorityEntityIndex = 0;
        } else if (currentPriorityEntityIndex >= priorityEntities.Count)
        {
            currentPriorityEntityIndex = 0;
        }

        onIndexChanged?.Invoke(currentPriorityEntityIndex);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Writes the entities, then the cursor, then the base data; Deserialise must read them
        // back in the same order.
        offset = DataEncoder.EncodeEntities(priorityEntities, buffer, offset);
        
        offset = DataEncoder.Encode(currentPriorityEntityIndex, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Only UIDs are read here; the entities themselves are looked up in OnPostDeserialise.
        offset = DataEncoder.DecodeEntities(out ppPriorityEntityUIds, buffer, offset);
        
        // Saves with a bundle version below this threshold carry no cursor, so the field keeps its
        // current value and OnPostDeserialise repairs it.
        if (Game.instance.currentBundleVersion >= 1316)
        {
            offset = DataEncoder.Decode(out currentPriorityEntityIndex, buffer, offset);
        }
        
        return base.Deserialise(buffer, offset);
    }
}
