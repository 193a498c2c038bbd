/*
 * Holds the floor tile layers that a building's workers are limited to, in an order that can be
 * sorted by distance from the building entrance, with a list and hash set kept in step. Each held
 * layer hooks its parent tile's owner-change event, so a tile that passes to another player drops
 * out. For tree-planter buildings, each layer's coord is also mirrored into the owner's
 * forestryLayersCoordsHash. Multiplayer commands that are not yet applied wait in
 * mpPreparedCommands: GetPreparedLayers replays them on top of the real layers to give a preview,
 * while GetLayers returns the real list. Layers are saved as FloorTileLayerRef values and resolved
 * back in OnPostDeserialise.
 */
using System;
using System.Collections.Generic;

public class BuildingPriorityLayersData : EntityDataComponent
{
    /// <summary>
    /// Mirror of priorityLayers for membership tests; the add, remove and clear paths update both
    /// together.
    /// </summary>
    public HashSet<FloorTileLayer> priorityLayersHash = new HashSet<FloorTileLayer>();

    private List<FloorTileLayer> priorityLayers = new List<FloorTileLayer>();

    /// <summary>
    /// Raised after real changes and whenever a queued command is added or dropped, so listeners
    /// can refresh both GetLayers and GetPreparedLayers.
    /// </summary>
    public event Action onChangeLayers;
    
    //proxies
    private List<FloorTileLayerRef> ppPriorityLayerRefs = new List<FloorTileLayerRef>();

    private Building building;

    //MP commands
    private List<UserCommand> mpPreparedCommands;
    
    /// <summary>
    /// Reused output buffers for GetPreparedLayers; the list it returns is overwritten by the next
    /// call.
    /// </summary>
    private readonly List<FloorTileLayer> mergedPreparedLayers = new List<FloorTileLayer>();
    private readonly HashSet<FloorTileLayer> mergedPreparedLayerHash = new HashSet<FloorTileLayer>();

    public BuildingPriorityLayersData()
    {
        typeId           = TypeID.Building_Priority_Layers;
    }
    
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        building = entity as Building;
    }

    public override void OnCacheAndListeners()
    {
        base.OnCacheAndListeners();
        
        // Hooks owner changes for layers already held, such as those restored from a save, because
        // OnPostDeserialise only rebuilds the list and hash.
        for (int i = priorityLayers.Count - 1; i >= 0; i--) priorityLayers[i].parentTile.onOwnerChanged += ParentTile_onOwnerChanged;
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        building = entity as Building;
        
        // Resolves the refs read in Deserialise in saved order, so any sort order survives a save
        // and load.
        for (int i = 0, iMax = ppPriorityLayerRefs.Count; i < iMax; i++)
        {
            FloorTileLayer floorTileLayer = Game.instance.floorData.GetFloorTileLayerByRef(ppPriorityLayerRefs[i]);
            priorityLayers.Add(floorTileLayer);
            priorityLayersHash.Add(floorTileLayer);
        }
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();
        OnLose();
    }

    public override void OnLose()
    {
        base.OnLose();
        
        // Clearing also unhooks every tile listener and, for tree planters, takes the coords back
        // out of the owner's forestryLayersCoordsHash.
        ClearAllPriorityLayers();
    }

    public void AddPreparedAddLayersCommand(AddBuildingPriorityLayersUserCommand cmd)
    {
        // The queue is created on the first queued command of any kind.
        if (mpPreparedCommands == null)
        {
            mpPreparedCommands = new List<UserCommand>();
        }
        
        mpPreparedCommands.Add(cmd);
        
        onChangeLayers?.Invoke();
    }
    
    public void RemovePreparedAddLayersCommand(AddBuildingPriorityLayersUserCommand cmd)
    {
        // Expects an earlier Add call to have created the queue.
        mpPreparedCommands.Remove(cmd);

        onChangeLayers?.Invoke();
    }
    
    public void AddPreparedRemoveLayersCommand(RemoveBuildingPriorityLayersUserCommand cmd)
    {
        if (mpPreparedCommands == null)
        {
            mpPreparedCommands = new List<UserCommand>();
        }
        
        mpPreparedCommands.Add(cmd);
        
        onChangeLayers?.Invoke();
    }
    
    public void RemovePreparedRemoveLayersCommand(RemoveBuildingPriorityLayersUserCommand cmd)
    {
        mpPreparedCommands.Remove(cmd);
        
        onChangeLayers?.Invoke();
    }
    
    public void AddPreparedClearLayersCommand(ClearAllBuildingPriorityLayersUserCommand cmd)
    {
        if (mpPreparedCommands == null)
        {
            mpPreparedCommands = new List<UserCommand>();
        }
        
        mpPreparedCommands.Add(cmd);
        
        onChangeLayers?.Invoke();
    }
    
    public void RemovePreparedClearLayersCommand(ClearAllBuildingPriorityLayersUserCommand cmd)
    {
        mpPreparedCommands.Remove(cmd);
        
        onChangeLayers?.Invoke();
    }

    public bool CanAddPriorityLayer(FloorTileLayer layer, ref string invalidReason)
    {
        // The checks run in this order and the first failure sets invalidReason: already held,
        // type neither LAND nor ROAD_BRIDGE, below water, then a tile owner different from the
        // building owner.
        if (priorityLayersHash.Contains(layer))
        {
            invalidReason = "Tile already set";
            return false;
        }
        
        if (layer.type != FloorTileLayer.Type.LAND && layer.type != FloorTileLayer.Type.ROAD_BRIDGE)
        {
            invalidReason = "Tile not land";
            return false;
        }

        if (layer.IsBelowWater())
        {
            invalidReason = "Tile below water";
            return false;
        }
        
        if (layer.parentTile.owner != building.ownerData.owner)
        {
            invalidReason = "Tile not in territory";
            return false;
        }

        return true;
    }
    
    // Actual method for adding a layer
    public bool TryAddPriorityLayers(List<FloorTileLayer> layers, bool shouldSort = true)
    {
        int beforeCount = priorityLayers.Count;
        
        // Walks the input backwards and silently skips layers that are already held, so duplicates
        // never fail the call; the result is always true.
        for (int i = layers.Count - 1; i >= 0; i--)
        {
            var layer = layers[i];
            if (!priorityLayersHash.Contains(layer))
            {
                priorityLayers.Add(layer);
                priorityLayersHash.Add(layer);
                // One subscription is added per held layer, so a tile with two held layers has the
                // handler hooked twice.
                layer.parentTile.onOwnerChanged += ParentTile_onOwnerChanged;

                // Tree planters also record the coord in the owner's forestryLayersCoordsHash;
                // every remove and clear path takes it out again.
                if (building.typeId.IsTreePlanter())
                {
                    building.ownerData.owner.forestryLayersCoordsHash.Add(layer.coord);
                }
            }
        }

        // Sorting is on by default here, unlike in the entity version.
        if (shouldSort)
        {
            SortPriorityLayers();
        }
        
        
        // Only the change from empty to non-empty re-checks the FORESTRY_NO_TILES advice.
        if (beforeCount == 0 && priorityLayers.Count > 0)
        {
            building.ownerData.owner.ForceCheckAdvice(AdviceType.FORESTRY_NO_TILES);
        }
        
        building.ForceWorkerIdleCheck();
        
        onChangeLayers?.Invoke();

        return true;
    }
    
    private void SortPriorityLayers()
    {
        var entranceCoord = building.occupierData.GetMainEntranceLayer().coord;

        // Descending distance from the main entrance: layers at distances 2 and 9 end up with the
        // 9 first.
        priorityLayers.Sort((layer1, layer2)
            => FloorIntVector2.Distance(layer2.coord, entranceCoord).CompareTo(FloorIntVector2.Distance(layer1.coord, entranceCoord)));
    }
    
    // Get the preview of the layer changes, ignoring the MP changes.
    // This function merges all MP commands with the actual layer data (works like popping the user commands).
    public List<FloorTileLayer> GetPreparedLayers()
    {
        // Starts each call from a fresh copy of the real layers, so repeated previews do not build
        // on each other.
        mergedPreparedLayers.Clear();
        mergedPreparedLayerHash.Clear();
        
        foreach (var layer in priorityLayers)
        {
            mergedPreparedLayers.Add(layer);
            mergedPreparedLayerHash.Add(layer);
        }

        if (mpPreparedCommands != null)
        {
            // Commands are replayed in queue order, so a clear wipes everything before it,
            // including layers added by earlier queued commands. Example: real [A, B] with queue
            // Add[C, A] then Remove[B] gives [A, C], because A is already present and is not added
            // twice.
            foreach (var command in mpPreparedCommands)
            {
                if (command is ClearAllBuildingPriorityLayersUserCommand)
                {
                    mergedPreparedLayers.Clear();
                    mergedPreparedLayerHash.Clear();
                    continue;
                }
                
                if (command is AddBuildingPriorityLayersUserCommand addCommand)
                {
                    foreach (var floorTileLayerRef in addCommand.targetFloorTileLayerRefs)
                    {
                        // Refs that no longer resolve to a layer are ignored.
                        FloorTileLayer layerInCommand = floorTileLayerRef.GetLayer();
                        // HashSet.Add returns false for a layer already present, so the list also
                        // skips the duplicate.
                        if (layerInCommand != null && mergedPreparedLayerHash.Add(layerInCommand))
                        {
                            mergedPreparedLayers.Add(layerInCommand);
                        }
                    }
                    continue;
                }
                
                if (command is RemoveBuildingPriorityLayersUserCommand removeCommand)
                {
                    foreach (var floorTileLayerRef in removeCommand.targetFloorTileLayerRefs)
                    {
                        FloorTileLayer layerInCommand = floorTileLayerRef.GetLayer();
                        if (layerInCommand != null && mergedPreparedLayerHash.Remove(layerInCommand))
                        {
                            mergedPreparedLayers.Remove(layerInCommand);
                        }
                    }
                }
            }
        }
        
        return mergedPreparedLayers;
    }

    // Get the current layers. Does not have MP commands merged.
    public List<FloorTileLayer> GetLayers()
    {
        // Returns the live list itself, not a copy; changes made through it bypass the hash, the
        // tile listeners and onChangeLayers.
        return priorityLayers;
    }

    private void ParentTile_onOwnerChanged(FloorTile floorTile, Player newOwner)
    {
        // Reacts only when the tile passes to someone other than the building's owner.
        if (newOwner != building.ownerData.owner)
        {
            // Removes at most one held layer per call, scanning the tile's layers from last to
            // first. Because the handler is hooked once per held layer, a tile with two held
            // layers has both removed across the two invocations.
            for (int i = floorTile.layers.Count - 1; i >= 0; i--)
            {
                if (TryRemovePriorityLayer(floorTile.layers[i]))
                {
                    break;
                }
            }
        }
    }
    
    public bool TryRemovePriorityLayer(FloorTileLayer layer)
    {
        if (!priorityLayersHash.Contains(layer))
        {
            return false;
        }
        
        // Drops one of the tile's subscriptions, matching the one added for this layer.
        layer.parentTile.onOwnerChanged -= ParentTile_onOwnerChanged;

        priorityLayersHash.Remove(layer);
        priorityLayers.Remove(layer);

        if (building.typeId.IsTreePlanter())
        {
            building.ownerData.owner.forestryLayersCoordsHash.Remove(layer.coord);
        }
        
        onChangeLayers?.Invoke();

        return true;
    }

    public bool TryRemovePriorityLayers(List<FloorTileLayer> layers)
    {
        // Layers that are not held are skipped; onChangeLayers fires once at the end and the
        // result is always true.
        for (int i = layers.Count - 1; i >= 0; i--)
        {
            var layer = layers[i];
            if (!priorityLayersHash.Contains(layer))
            {
                continue;
            }
        
            layer.parentTile.onOwnerChanged -= ParentTile_onOwnerChanged;

            priorityLayersHash.Remove(layer);
            priorityLayers.Remove(layer);

            if (building.typeId.IsTreePlanter())
            {
                building.ownerData.owner.forestryLayersCoordsHash.Remove(layer.coord);
            }
        }
        
        onChangeLayers?.Invoke();

        return true;
    }

    public void ClearAllPriorityLayers()
    {
        for (int i = priorityLayers.Count - 1; i >= 0; i--)
        {
            // The tree-planter test depends only on the building, so either every coord is
            // withdrawn or none is.
            if (building.typeId.IsTreePlanter())
            {
                 building.ownerData.owner.forestryLayersCoordsHash.Remove(priorityLayers[i].coord);
            }
            
            priorityLayers[i].parentTile.onOwnerChanged -= ParentTile_onOwnerChanged;
        }
        
        priorityLayers.Clear();
        priorityLayersHash.Clear();
        
        // Fires even when the list was already empty.
        onChangeLayers?.Invoke();
    }
    
    public override int Serialise(byte[] buffer, int offset)
    {
        List<FloorTileLayerRef> priorityLayerRefs = new List<FloorTileLayerRef>();

        // Layers are written as refs in list order; Deserialise reads them into
        // ppPriorityLayerRefs for OnPostDeserialise to resolve.
        for (int i = 0, iMax = priorityLayers.Count; i < iMax; i++) priorityLayerRefs.Add(priorityLayers[i].GetRef());
        
        offset = DataEncoder.EncodeList(priorityLayerRefs, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Reads the layer refs, then the base data, matching the write order in Serialise.
        offset = DataEncoder.DecodeList(out ppPriorityLayerRefs, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
