/*
 * Runs a lumberjack building: it picks a choppable tree, plans the worker's walk to it, removes
 * the tree when the work finishes, and turns the tree's yield into items when the worker comes
 * back. Trees are first sought on the building's priority layers, scanned from the end of the
 * list. If none is reachable, a nearest-tree search runs within the building's radius, filtered by
 * the target flora id set. GetTotalProcessTicks caches a time estimate from a route planned from
 * the building. TryWorkerUnitHeadToProduction plans the real route from the worker, trims it to
 * stop short of the tree and stores it for SendUnitToWork to hand over. OnCompleteWorkerProcessing
 * fills resourcesToGenerate, OnWorkerReturnFromProcessing drains it, and the tree is saved as a
 * uid that is resolved again in OnPostDeserialise.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionLumberjackData : BuildingProductionData
{
    private int zzz_logsToGenerate = 1;

    /// <summary>
    /// Tree chosen by the latest route search. It is cleared after chopping or on cancel, and
    /// Serialise writes its uid, or -1 when there is none.
    /// </summary>
    public Tree targetTree;

    // route should never be null
    // note: could make a version of route that persists for performance
    private List<FloorTileLayer> route = new List<FloorTileLayer>();
    /// <summary>
    /// Point inside the route's final tile where the worker should stop, 0.4 tiles short of the
    /// tree. It is built in TryWorkerUnitHeadToProduction, passed to the unit in SendUnitToWork and
    /// then set to null.
    /// </summary>
    private FloorTileLayerSubLocation routeExtraSub;
    /// <summary>
    /// Item stacks still owed from the last chopped tree. Each quantity is counted down one item at
    /// a time on the worker's return. The list is saved so that pending items survive a save.
    /// </summary>
    private List<ItemStack> resourcesToGenerate = new List<ItemStack>();

    /// <summary>
    /// Tree uid read by Deserialise. It is turned into targetTree in OnPostDeserialise, and -1
    /// means no tree.
    /// </summary>
    private int ppTargetTreeUId = -1;

    /// <summary>
    /// Cached job length in ticks, with -1 meaning not yet computed or no reachable tree.
    /// GetTotalProcessTicks recomputes it only while it is -1, and SendUnitToWork resets it.
    /// </summary>
    private int prospectiveJobTicks = -1;
    /// <summary>
    /// Route length in tiles of the last assigned job, measured before the route is trimmed.
    /// </summary>
    public int lastTreeDistance = -1;

    /// <summary>
    /// Built lazily by GetMatchIdHash. It stays null when the info lists no target flora ids.
    /// </summary>
    private HashSet<FloraID> matchFloraIdHash;

    public BuildingProductionLumberjackData() : base()
    {
        typeId = EntityDataComponent.TypeID.Building_Production_Lumberjack;
    }

    public override BuildingProductionDataInfo GetInfo()
    {
        // The info record for the building's current age, so values such as radius and the
        // produced item groups change with upgrades.
        return building.GetInfo().GetAgeCompInfo<BuildingProductionLumberjackDataInfo>(
            building.age, EntityDataComponent.TypeID.Building_Production_Lumberjack);
    }

    // Instead of: ((BuildingProductionFlourFactoryDataInfo)GetInfo()).radius
    // Use: GetInfo<BuildingProductionFlourFactoryDataInfo>().radius
    private T GetInfo<T>() where T : BuildingProductionDataInfo
    {
        // Uses an as-cast, so it yields null if the age info is not of type T.
        return GetInfo() as T;
    }

    public override BuildingProductionDataInfo GetUpgradeInfo()
    {
        // Same lookup as GetInfo, but for the age after the current one.
        return building.GetInfo().GetAgeCompInfo<BuildingProductionLumberjackDataInfo>(
            building.age.ToNextAge(), EntityDataComponent.TypeID.Building_Production_Lumberjack);
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        // The save stores only the tree uid; here it is turned back into a Tree reference once the
        // base has restored the entity.
        if (ppTargetTreeUId > -1)
        {
            targetTree = Game.instance.GetEntityByUId<Tree>(ppTargetTreeUId);
        }
    }

    public override void OnDestroy()
    {
        // OnLose runs first so that a destroyed building also releases its tree assignment.
        OnLose();
        base.OnDestroy();
    }

    public override void OnLose()
    {
        base.OnLose();

        if (targetTree != null)
        {
            // Passes false, whereas CancelProduction passes true. targetTree itself is left set
            // here.
            targetTree.UnassignLumberjack(false);
        }
    }

    // For flora
    private HashSet<FloraID> GetMatchIdHash()
    {
        // The cache only short-circuits once a set exists, so a null result is rebuilt on every
        // call.
        if (matchFloraIdHash != null)
        {
            return matchFloraIdHash;
        }

        BuildingProductionLumberjackDataInfo buildingProductionLumberjackDataInfo = GetInfo<BuildingProductionLumberjackDataInfo>();

        matchFloraIdHash = null;
        if (buildingProductionLumberjackDataInfo.targetFloraIds != null)
        {
            foreach (FloraID targetId in buildingProductionLumberjackDataInfo.targetFloraIds)
            {
                // The set is created on the first id, so an empty or null id list leaves the
                // result null. That null is passed on to the nearest-tree search.
                if (matchFloraIdHash == null)
                {
                    matchFloraIdHash = new HashSet<FloraID>();
                }

                matchFloraIdHash.Add(targetId);
            }
        }

        return matchFloraIdHash;
    }

    /// <summary>
    /// Plans a route from the building only to estimate job length for GetTotalProcessTicks. It
    /// sets targetTree without assigning the lumberjack, and ends by refreshing
    /// prospectiveJobTicks.
    /// </summary>
    protected void CalculateNearestTree()
    {
        route.Clear();

        // Find trees by layers
        List<FloorTileLayer> allStockpileLayers = building.priorityLayersData.GetLayers();
        if (allStockpileLayers.Count > 0)
        {
            int counter = allStockpileLayers.Count;
            // Together with the backwards counter this examines at most the last five layers. With
            // 12 layers, indices 11, 10, 9, 8 and 7 are checked, then checkStockpileLimit reaches
            // 0 and the loop stops.
            int checkStockpileLimit = 5; // Only check up to 5 stockpile locations due to unknown route length
            while (counter-- > 0 && checkStockpileLimit-- > 0)
            {
                FloorTileLayer layer = allStockpileLayers[counter];
                // A layer qualifies only if its tile belongs to this building's owner and its
                // occupier is a Tree that can be chopped down.
                if (layer.parentTile.owner == building.ownerData.owner && layer.HasOccupier(out Tree layerTreeOccupier) && layerTreeOccupier.CanChopDown())
                {
                    // Rather than using the stockpile distance - use the distance to the Building's mainBaseLayer
                    FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(route, building.occupierData.mainBaseLayer, allStockpileLayers[counter], 8000);
                    // An empty route means the layer could not be reached, so the scan moves on to
                    // the next layer.
                    if (route.Count > 0)
                    {
                        targetTree = layerTreeOccupier;
                        break; // Found closest stockpile layer that is has a tree
                    }
                }
            }
        }

        // Fallback to find the nearest tree
        if (route == null || route.Count == 0)
        {
            // The fallback searches from the main entrance within the info radius for flora in the
            // match set. It fills route and writes the found tree through ref targetTree.
            FloorTileLayerPathfinder.CalculateNearestTree(route, building.ownerData.owner, building.occupierData.GetMainEntranceLayer(),
                GetInfo<BuildingProductionLumberjackDataInfo>().radius, GetMatchIdHash(), ref targetTree);
        }

        UpdateProspectiveJobTicks();
    }

    /// <summary>
    /// Sums processing and travel into prospectiveJobTicks. For example, a process time of 3.5
    /// gives floor(210) = 210, and a 10-tile route adds 10 × 2 × 60 = 1200, so the total is 1410.
    /// </summary>
    private void UpdateProspectiveJobTicks()
    {
        if (route.Count > 0)
        {
            // Possibly low that it would work out with each log generated
            int processingSec = Mathf.FloorToInt(GetProcessTime() * 60f);

            int travelTicks = route.Count * 2 * 60;

            // Once this is called, the recently determined target tree needs to stick with its assignment
            prospectiveJobTicks = processingSec + travelTicks;
        }
        else
        {
            // With no route the estimate stays -1, so the next GetTotalProcessTicks call searches
            // again.
            prospectiveJobTicks = -1;
        }
    }

    /// <summary>
    /// Repeats the tree search for the actual job and stores the result. It differs from
    /// CalculateNearestTree in three ways: it has no five-layer limit, the priority route has no
    /// limit argument, and the fallback search starts from the worker's current layer. Returns true
    /// only when a tree was assigned and route plus routeExtraSub are ready for SendUnitToWork.
    /// </summary>
    protected override bool TryWorkerUnitHeadToProduction(Unit unit)
    {
        // If this is not true, then skip worker assignment because there's no work to be done
        if (base.TryWorkerUnitHeadToProduction(unit)) // checked above but needed to calculate route
        {
            // Discards any route left from the estimate so that only this search's result is used.
            route.Clear();

            // Find trees by layers
            List<FloorTileLayer> allStockpileLayers = building.priorityLayersData.GetLayers();
            if (allStockpileLayers.Count > 0)
            {
                int counter = allStockpileLayers.Count;
                // Walks every priority layer from the last to the first and stops at the first
                // reachable choppable tree.
                while (counter-- > 0)
                {
                    FloorTileLayer layer = allStockpileLayers[counter];
                    if (layer.parentTile.owner == building.ownerData.owner && layer.HasOccupier(out Tree layerTreeOccupier) && layerTreeOccupier.CanChopDown())
                    {
                        FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(route, building.occupierData.mainBaseLayer,
                            allStockpileLayers[counter]);
                        if (route.Count > 0)
                        {
                            targetTree = layerTreeOccupier;
                            break; // Found closest stockpile layer that is has a tree
                        }
                    }
                }
            }

            // Fallback to find the nearest tree
            if (route == null || route.Count == 0)
            {
                FloorTileLayerPathfinder.CalculateNearestTree(route, building.ownerData.owner, unit.locomotorData.currentLayer,
                    GetInfo<BuildingProductionLumberjackDataInfo>().radius, GetMatchIdHash(), ref targetTree);
            }


            // Make sure the target tree has a good chance of returning no more than the number of resources that can be held in outgoingStorageData
            int maxChopFlora = 0;
            // maxChopFlora is the sum of the tree's age-specific yields, for example 2 + 1 = 3. It
            // is 1 if the tree has no custom yields, and 0 when no tree was found.
            if (targetTree != null)
            {
                List<ItemStack> customResourceYields = targetTree.GetInfo().customResourceYields; // get correct flora info for tree age
                if (customResourceYields != null)
                {
                    foreach (ItemStack itemStack in customResourceYields)
                    {
                        maxChopFlora += itemStack.quantity;
                    }
                }
                else
                {
                    maxChopFlora = 1;
                }
            }

            // Outgoing storage must fit the expected yield plus whatever already sits in
            // production storage. Clearance mode skips this check. Returning here happens before
            // AssignLumberjack, so the tree is not claimed.
            if (!isClearanceModeEnabled && !building.outgoingStorageData.HasRoom(maxChopFlora + building.productionStorageData.storedItemCount))
            {
                // No room in outgoingStorageData so idle instead
                return false;
            }

            // The steps below read route[Count - 2] when the route has at least two tiles; a
            // one-tile route uses no offset.
            if (route.Count > 0)
            {
                // Recorded before the route is trimmed below.
                lastTreeDistance = route.Count;

                // This tree is now the target of this Lumberjack
                targetTree.AssignLumberjack(unit.uid);

                // Straight-line distance, in tile units, that is kept between the worker's
                // stopping point and the tree's position.
                const float tileDistanceUnitEndsFromTree = 0.4f;

                // the unit's actual position is determined by movement within the destination tile and
                // only by the final x/y (including sub-pos)
                // e.g.: x = 1, y = 2, sub = (0.1, 0.2) //

                FloorVector2 routeCompleteCoord;

                // Pooled object, released as soon as its coordinate has been read out.
                FloorTileLayerSubLocation flsLocRouteComplete = ReusableData.GetLayerSubLocation();
                // this telescope is much harder to work out now that the Lumberjack operates from the main entrance instead of build tile
                if (route.Count > 2)
                {
                    // With three or more tiles, the reference point is the second-to-last tile,
                    // offset half a tile toward the tile before it. For example, a third-last tile
                    // at (4,5) and a second-last at (5,5) give a diff of (-1,0) and sub (-0.5,0).
                    FloorIntVector2 tileEndPointPriorDiff = route[route.Count - 3].coord - route[route.Count - 2].coord;
                    flsLocRouteComplete.layer = route[route.Count - 2];
                    flsLocRouteComplete.subX = tileEndPointPriorDiff.x / 2f;
                    flsLocRouteComplete.subY = tileEndPointPriorDiff.y / 2f;
                }
                else
                {
                    // With two tiles, the reference is the last tile offset half a tile toward the
                    // other one. With one tile there is no offset, so the tile itself is used.
                    FloorIntVector2 tileEndPointPriorDiff = route.Count > 1 ? route[route.Count - 2].coord - route[route.Count - 1].coord : new FloorIntVector2(0, 0);
                    flsLocRouteComplete.layer = route[route.Count - 1];
                    flsLocRouteComplete.subX = tileEndPointPriorDiff.x / 2f;
                    flsLocRouteComplete.subY = tileEndPointPriorDiff.y / 2f;
                }
                routeCompleteCoord = flsLocRouteComplete.GetFloorVector2();
                flsLocRouteComplete.Release();

                // use routeCompleteCoord to determine which layer of the tree to end the route at
                FloorTileLayerSubLocation flsTargetTree = ReusableData.GetLayerSubLocation();
                // The tree's point is its base layer plus its sub-position within that tile.
                flsTargetTree.layer = targetTree.occupierData.mainBaseLayer; // mainBaseLayer is the lowest layer - 0 height
                flsTargetTree.subX = targetTree.subPosition.x;
                flsTargetTree.subY = targetTree.subPosition.y;
                FloorVector2 targetTreeCoord = flsTargetTree.GetFloorVector2();
                flsTargetTree.Release();

                FloorVector2 vec = targetTreeCoord - routeCompleteCoord;

                // Scales vec so that the end point lands 0.4 short of the tree. A length of 2
                // gives FACTOR 0.8, which ends 1.6 along the line. A length under 0.4 makes FACTOR
                // negative, which moves the point away from the tree.
                float FACTOR = 1.0f - (tileDistanceUnitEndsFromTree / Mathf.Sqrt(vec.x * vec.x + vec.y * vec.y));

                FloorVector2 lastTile = new FloorVector2(routeCompleteCoord.x + (vec.x * FACTOR), routeCompleteCoord.y + (vec.y * FACTOR)); ;

                FloorTileLayer lastFtl = null;

                // Flooring picks the tile that contains the stopping point, for example (5.8, 3.2)
                // lies in (5, 3).
                FloorIntVector2 lastTileCoord = new FloorIntVector2(Mathf.FloorToInt(lastTile.x), Mathf.FloorToInt(lastTile.y));
                // Removes tiles from the end until it reaches the one holding the stopping point.
                // That tile is kept in lastFtl and also removed, unless it is the only tile left.
                // For example, [A,B,C,D] with the stop in C becomes [A,B], with lastFtl = C. If no
                // tile matches, the route is emptied and lastFtl stays null.
                int counter = route.Count;
                while (counter-- > 0)
                {
                    if (route[counter].coord == lastTileCoord)
                    {
                        lastFtl = route[counter];
                        if (route.Count <= 1)
                        {
                            break;
                        }
                        route.RemoveAt(counter);
                        break;
                    }
                    else
                    {
                        route.RemoveAt(counter);
                    }
                }


                routeExtraSub = ReusableData.GetLayerSubLocation();
                routeExtraSub.layer = lastFtl;
                // The fractional part minus 0.5 gives the offset from the tile centre. For
                // example, x = 5.8 gives 0.8 - 0.5 = 0.3.
                routeExtraSub.subX = lastTile.x % 1 - 0.5f;
                routeExtraSub.subY = lastTile.y % 1 - 0.5f;

                return true; // Yes, we assigned work - a target route and a targetTree based off the currentPriorityLayer  
            }
        }
        // Didn't assign work
        return false;
    }

    /// <summary>
    /// Hands the prepared route and stop point to the worker. It then clears both and resets the
    /// estimate, so the next GetTotalProcessTicks call plans afresh.
    /// </summary>
    protected override void SendUnitToWork(Unit unit)
    {
        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.StartProcess();
        }

        unit.HeadToWork(route, routeExtraSub);

        route.Clear();
        routeExtraSub = null;
        prospectiveJobTicks = -1;
    }

    /// <summary>
    /// Runs when the chopping finishes. The worker starts carrying a log, the tree's yield is
    /// copied into resourcesToGenerate, and the tree is replaced by a stump where the switch has
    /// one.
    /// </summary>
    public override void OnCompleteWorkerProcessing(Unit unit)
    {
        (unit as LumberjackUnit).ToggleCarryLog(true);

        if (targetTree != null)
        {
            targetTree.UnassignLumberjack(false);
            // Any yield still pending from an earlier tree is dropped before the new one is copied
            // in.
            resourcesToGenerate.Clear();

            List<ItemStack> customResourceYields = targetTree.GetInfo().customResourceYields; // get correct flora info for tree age
            if (customResourceYields != null)
            {
                foreach (ItemStack itemStack in customResourceYields)
                {
                    resourcesToGenerate.Add(itemStack.Clone()); // This releases the object to ReusableData and needs to be cloned before being released
                }
            }
            else
            {
                // Without custom yields, every stack of every produced item group in the building
                // info is copied as a new stack.
                foreach (ItemStackGroup itemStackGroup in GetInfo<BuildingProductionLumberjackDataInfo>().itemStackGroupsProduced)
                {
                    foreach (ItemStack itemStack in itemStackGroup.stacks)
                    {
                        resourcesToGenerate.Add(new ItemStack
                        {
                            itemTypeId = itemStack.itemTypeId,
                            quantity = itemStack.quantity
                        });
                    }
                }
            }

            // The stump below reads position, rotation, scale and colour from targetTree after
            // this call.
            Game.instance.DestroyFlora(targetTree);

            // Notify the player of the tree being chopped
            building.ownerData.owner.OnTreeChopped(targetTree);

            // Fir, cypress and cactus get their own stump types. A palm gets GUM_TREE_STUMP at
            // twice the tree's scale. The two zzz_ types and any other type leave no stump.
            switch (targetTree.typeId)
            {
                case FloraID.FIR_TREE:
                    Game.instance.CreateFlora(FloraID.FIR_TREE_STUMP, targetTree.occupierData.mainBaseLayer, targetTree.occupierData.rotation,
                        targetTree.subPosition, targetTree.subRotation, targetTree.scale, targetTree.colour);
                    break;
                case FloraID.CYPRESS_TREE:
                    Game.instance.CreateFlora(FloraID.CYPRESS_TREE_STUMP, targetTree.occupierData.mainBaseLayer, targetTree.occupierData.rotation,
                        targetTree.subPosition, targetTree.subRotation, targetTree.scale, targetTree.colour);
                    break;
                case FloraID.CACTUS_TREE:
                    Game.instance.CreateFlora(FloraID.CACTUS_TREE_STUMP, targetTree.occupierData.mainBaseLayer, targetTree.occupierData.rotation,
                        targetTree.subPosition, targetTree.subRotation, targetTree.scale, targetTree.colour);
                    break;
                case FloraID.PALM_TREE:
                    Game.instance.CreateFlora(FloraID.GUM_TREE_STUMP, targetTree.occupierData.mainBaseLayer, targetTree.occupierData.rotation,
                        targetTree.subPosition, targetTree.subRotation, targetTree.scale * 2f, targetTree.colour);
                    break;
                case FloraID.zzz_BANANA_TREE:
                    break;
                case FloraID.zzz_COCONUT_TREE:
                    break;
            }

            targetTree = null;
        }
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    // Occupier must be a workerUnit (excluding vehicles)
    public override void OnWorkerReturnFromProcessing(Unit unit)
    {
        // Turns the carried log into items, one per loop pass, only if the worker is carrying a
        // log.
        LumberjackUnit lumberjackUnit = unit as LumberjackUnit;
        if (lumberjackUnit.IsCarryingLog())
        {
            // Item index, multiplied by 5 for the creation event argument, giving 0, 5, 10 and so
            // on.
            int countForEvents = 0;

            // Pooled tally of created items per type, used to record production once per type.
            List<ItemStack> resultsTotal = ReusableData.GetItemStackList();

            // Stops early when either storage is full. Anything still pending is then dropped by
            // the Clear below. For example, with [Log×3] and room for two, two logs are made and
            // the third is lost.
            while (resourcesToGenerate.Count > 0 && (building.productionStorageData.HasRoom() && building.outgoingStorageData.HasRoom()))
            {
                // Always takes the head stack and counts its quantity down, so stacks are consumed
                // in order.
                ItemStack itemStack = resourcesToGenerate[0];
                Item resource = Game.instance.CreateItem(itemStack.itemTypeId, building.ownerData.owner,
                    building, unit);

                // The first item of a type starts a tally of 1, and later ones increment it.
                ItemStack resultsTotalItemStack = resultsTotal.Find(stack => stack.itemTypeId == resource.typeId);
                if (resultsTotalItemStack == null)
                {
                    resultsTotal.Add(new ItemStack
                    {
                        itemTypeId = resource.typeId,
                        quantity = 1
                    });
                }
                else
                {
                    resultsTotalItemStack.quantity++;
                }

                // The item is allocated in production storage, added there, and then allocated in
                // outgoing storage. The other producers here use the same order.
                building.productionStorageData.AllocateItem(resource);
                building.productionStorageData.AddItem(resource);
                building.outgoingStorageData.AllocateItem(resource);

                // Creation events are added only for the local player's buildings.
                if (building.ownerData.owner.IsMe())
                {
                    resource.AddEvent(EntityEvent.Type.ItemCreation, countForEvents * 5);
                }

                // Possibly remove something from the list of resources that need to be generated
                itemStack.quantity--;
                if (itemStack.quantity <= 0)
                {
                    resourcesToGenerate.RemoveAt(0);
                }

                countForEvents++;
            }

            foreach (ItemStack resultItemStack in resultsTotal)
            {
                RecordItemProductionComplete(resultItemStack.itemTypeId, resultItemStack.quantity);
            }

            ReusableData.Release(resultsTotal);

            resourcesToGenerate.Clear();
            lumberjackUnit.ToggleCarryLog(false);
        }

        base.OnWorkerReturnFromProcessing(unit);
    }

    /// <summary>
    /// Estimates lazily. The result is -1 if no reachable tree was found.
    /// </summary>
    protected override int GetTotalProcessTicks()
    {
        if (prospectiveJobTicks == -1)
        {
            CalculateNearestTree();
        }
        return prospectiveJobTicks;
    }

    protected override void CancelProduction()
    {
        base.CancelProduction();

        // Passes true, per the existing note, and drops the reference so that no tree stays
        // assigned.
        if (targetTree != null)
        {
            targetTree.UnassignLumberjack(true); // Clear reference to this library - if lumberjack reaches the tree, it can still chop
            targetTree = null;
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Field order here must match Deserialise: tree uid, job ticks, tree distance,
        // zzz_logsToGenerate, the resource list, and then the base fields.
        offset = DataEncoder.Encode((targetTree != null) ? targetTree.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(prospectiveJobTicks, buffer, offset);
        offset = DataEncoder.Encode(lastTreeDistance, buffer, offset);
        offset = DataEncoder.Encode(zzz_logsToGenerate, buffer, offset);
        offset = DataEncoder.EncodeList(resourcesToGenerate, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        int bundleVersionNumber = Game.instance.currentBundleVersion;
        offset = DataEncoder.Decode(out ppTargetTreeUId, buffer, offset);
        offset = DataEncoder.Decode(out prospectiveJobTicks, buffer, offset);
        offset = DataEncoder.Decode(out lastTreeDistance, buffer, offset);
        // Saves from bundle versions below 942 lack this field, and those below 1060 lack the
        // resource list. Skipped fields keep their initial values.
        if (bundleVersionNumber >= 942)
        {
            offset = DataEncoder.Decode(out zzz_logsToGenerate, buffer, offset);
        }
        if (bundleVersionNumber >= 1060)
        {
            offset = DataEncoder.DecodeList(out resourcesToGenerate, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
