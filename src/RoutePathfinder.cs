/*
 * Finds routes and trading partners on a transport network of flags, buildings and typed
 * connections (road, track, sea, building-flag links) using best-first and breadth-first searches.
 * Item sourcing walks incoming connections backwards from a demanding building to suppliers.
 * Destination search walks outgoing connections forward from an item's position to buildings that
 * need or will store it. Flag-only searches locate a building that can create units. Every method
 * reuses static frontiers, came-from maps and cost maps, so each clears what it uses first, one
 * search must finish before another starts, and returned lists and results stay valid only until
 * the next call that reuses them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Priority_Queue;
using System;

/// <summary>
/// Static and not reentrant: methods that share a buffer (for example SourceItems,
/// SourceCategoryItems, FindPathToFlag and FindUpgradeableBuildingClosestTo all use
/// transportConnectionFrontier, cameFrom and costSoFar) overwrite each other's state.
/// </summary>
public class RoutePathfinder {

    public static StringBuilder debugPathFind;

    /// <summary>
    /// Scratch list filled by Flag.GetConnectedFlags during the flag-only searches; it is cleared
    /// before each fill.
    /// </summary>
    private static List<Flag> neighbours = new List<Flag>();

    /// <summary>
    /// Shared result lists; solution2 is the list that FindPathFlagToFlag and
    /// FindTransportRouteToBuilding fill and return, so callers must read it before the next such
    /// call.
    /// </summary>
    private static List<Flag> solution = new List<Flag>();
    private static List<TransportConnection> solution2 = new List<TransportConnection>();
    /// <summary>
    /// Returned directly by FindDestinationBuilding; its entries come from the result pool and are
    /// reset on the next ClearResults.
    /// </summary>
    private static List<RoutePathfinderResult> findDestinationSolution = new List<RoutePathfinderResult>();

    /// <summary>
    /// Buildings already evaluated during one destination search; the first time a building is
    /// reached is the only time it is checked.
    /// </summary>
    private static HashSet<Building> foundBuildingsHash = new HashSet<Building>();

    /// <summary>
    /// Filled by Building.DoesNeedItem with the demands an item could satisfy, and cleared after
    /// each building is processed.
    /// </summary>
    private static List<ItemDemandBase> buildingDemands = new List<ItemDemandBase>();

    /// <summary>
    /// Priority_Queue's FastPriorityQueue has a fixed capacity, here 1500 nodes, and does not grow;
    /// TransportConnection and Flag must be its node type, and a node keeps a single queue index,
    /// so each search keeps its own queue.
    /// </summary>
    private static FastPriorityQueue<TransportConnection> transportConnectionFrontier = new FastPriorityQueue<TransportConnection>(1500);
    private static FastPriorityQueue<TransportConnection> findDestinationTransportConnectionFrontier = new FastPriorityQueue<TransportConnection>(1500);
    private static FastPriorityQueue<TransportConnection> findTransportRouteConnectionFrontier = new FastPriorityQueue<TransportConnection>(1500);
    private static FastPriorityQueue<Flag> flagFrontier = new FastPriorityQueue<Flag>(1500);

    /// <summary>
    /// Items handed back by TryRequestItem or TryRequestCategoryItem for one supplier at a time.
    /// </summary>
    private static List<Item> foundItems = new List<Item>();

    /// <summary>
    /// Came-from map: a seed connection maps to itself, which is how every route-rebuilding loop
    /// knows it has reached the start.
    /// </summary>
    private static Dictionary<TransportConnection, TransportConnection> cameFrom = new Dictionary<TransportConnection, TransportConnection>();
    private static Dictionary<TransportConnection, int> costSoFar = new Dictionary<TransportConnection, int>();

    /// <summary>
    /// Separate maps for the destination search, so its state is independent of the sourcing maps.
    /// </summary>
    private static Dictionary<TransportConnection, TransportConnection> findDestinationCameFromDict = new Dictionary<TransportConnection, TransportConnection>();
    private static Dictionary<TransportConnection, int> findDestinationCostSoFarDict = new Dictionary<TransportConnection, int>();

    /// <summary>
    /// Separate maps for FindTransportRouteToBuilding; each found candidate takes a snapshot copy
    /// of this map.
    /// </summary>
    private static Dictionary<TransportConnection, TransportConnection> findTransportRouteCameFromDict = new Dictionary<TransportConnection, TransportConnection>();
    private static Dictionary<TransportConnection, int> findTransportRouteCostSoFarDict = new Dictionary<TransportConnection, int>();

    /// <summary>
    /// Flag-keyed came-from and cost maps shared by SourceUnit, RecycleUnit and
    /// HasRouteToBotPrinter.
    /// </summary>
    private static Dictionary<Flag, Flag> cameFrom2 = new Dictionary<Flag, Flag>();
    private static Dictionary<Flag, int> costSoFar2 = new Dictionary<Flag, int>();

    /// <summary>
    /// Route handed to an item when it is sourced, ordered from the supplier toward the demanding
    /// building; rebuilt for every item.
    /// </summary>
    private static List<TransportConnection> localSolution = new List<TransportConnection>();
    private static List<Flag> localFlags = new List<Flag>();

    /// <summary>
    /// Building uids and connection costs for FindNearestExportsForBuilding, keyed by uid rather
    /// than by object.
    /// </summary>
    private static HashSet<int> nearestExportCheckBuildingHash = new HashSet<int>();
    private static Dictionary<int, int> nearestExportCostSoFar = new Dictionary<int, int>();
    /// <summary>
    /// Also reused by HasRouteToBotPrinter as the list filled by GetTransportConnections.
    /// </summary>
    private static List<TransportConnection> nearestExportConnections = new List<TransportConnection>();
    private static List<Flag> nearestExportLocalFlags = new List<Flag>();

    /// <summary>
    /// For category sourcing: per item type, the connections whose rules reject that type; the sets
    /// are pooled and must go back through ReusableData.Release before the dictionary is cleared.
    /// </summary>
    private static Dictionary<ItemID, HashSet<TransportConnection>> sourcingCategoryItemBannedDict = new Dictionary<ItemID, HashSet<TransportConnection>>();

    /// <summary>
    /// Connections on which the item is banned for everything except storage; a route through any
    /// of them may only serve a Storage-sourced demand.
    /// </summary>
    private static HashSet<TransportConnection> storageOnlyRouteFlagDict = new HashSet<TransportConnection>();

    /// <summary>
    /// Plain FIFO queue, so FindNearestExportsForBuilding visits connections breadth-first with no
    /// cost ordering.
    /// </summary>
    private static Queue<TransportConnection> nearestExportConnectionFrontier = new Queue<TransportConnection>();
    /// <summary>
    /// Connection uids already enqueued, so a connection enters the export frontier at most once
    /// after the seeds.
    /// </summary>
    private static HashSet<int> nearestExportConnectionFrontierHash = new HashSet<int>();

    /// <summary>
    /// Candidate endings collected by FindTransportRouteToBuilding before the cheapest one is
    /// chosen.
    /// </summary>
    private static List<RoutePathfinderTransportRouteSolution> transportRouteSolutions = new List<RoutePathfinderTransportRouteSolution>();

    public static string debugStr = "";

    #region API

    /// <summary>
    /// Empties every shared container and returns all pooled objects, so no state from a previous
    /// search or from a previous session survives.
    /// </summary>
    public static void Clear() {
        neighbours.Clear();

        solution.Clear();
        solution2.Clear();
        findDestinationSolution.Clear();

        foundBuildingsHash.Clear();

        buildingDemands.Clear();

        transportConnectionFrontier.Clear();
        findTransportRouteConnectionFrontier.Clear();
        findDestinationTransportConnectionFrontier.Clear();
        flagFrontier.Clear();

        foundItems.Clear();

        cameFrom.Clear();
        costSoFar.Clear();

        findDestinationCameFromDict.Clear();
        findDestinationCostSoFarDict.Clear();

        findTransportRouteCameFromDict.Clear();
        findTransportRouteCostSoFarDict.Clear();

        cameFrom2.Clear();
        costSoFar2.Clear();

        localSolution.Clear();
        localFlags.Clear();

        nearestExportCheckBuildingHash.Clear();
        nearestExportCostSoFar.Clear();
        nearestExportConnections.Clear();
        nearestExportLocalFlags.Clear();

        // The banned sets came from ReusableData, so they are released before the dictionary drops
        // its references.
        foreach(var pair in sourcingCategoryItemBannedDict) {
            ReusableData.Release(pair.Value);
        }
        sourcingCategoryItemBannedDict.Clear();

        storageOnlyRouteFlagDict.Clear();

        nearestExportConnectionFrontier.Clear();
        nearestExportConnectionFrontierHash.Clear();

        transportRouteSolutions.Clear();

        // Also resets handed-out RoutePathfinderResult objects and puts them back into the pool.
        ClearResults();
    }

    /// <summary>
    /// Searches backwards from the demanding building along incoming connections and pulls matching
    /// items out of supplier buildings as it reaches them, until the demand amount reaches zero or
    /// the sourcing building has no room. Each sourced item gets its route and cost through
    /// OnDemandSourced and is queued for export at its supplier. A connection that rejects the item
    /// type sets isAffectedByFlagRule and is not expanded.
    /// </summary>
    public static void SourceItems(ItemDemand itemDemand) {
        // A storage demand from a building still under construction is ignored entirely.
        if(itemDemand.sourceType == ItemDemandBase.SourceType.Storage && itemDemand.sourcingBuilding.IsUnderConstruction()) {
            return;
        }

        EntityStorageData storageData = itemDemand.GetSourcingBuildingStorageData();

        // Free space at the sourcing building, decreased by every batch found, so suppliers are
        // never asked for more than fits. Example: capacity 20 holding 14 gives 6; a supplier
        // returning 4 items leaves 2 for the next.
        int capacityLeft = storageData.capacity - storageData.GetTotalAmount();

        // Reset here and set again whenever any connection's rule blocks the item during this
        // search.
        itemDemand.isAffectedByFlagRule = false;

        transportConnectionFrontier.Clear();
        cameFrom.Clear();
        costSoFar.Clear();

        localSolution.Clear();

        // A null set means any supplier is allowed; otherwise only buildings in the set may
        // supply.
        HashSet<Building> importBuildings = itemDemand.sourcingBuilding.GetImportBuildings(itemDemand.sourceType);

        ItemID itemTypeId = itemDemand.itemTypeId;

        FloorIntVector2 itemDemandSourcingBuildingCoord = itemDemand.sourcingBuilding.occupierData.mainBaseLayer.coord;

        foundItems.Clear();

        Building buildingTypeIdE;

        // Seeds the search with each incoming connection of the sourcing building; a supplier
        // directly at the start of one of these gets a one-connection route.
        foreach(TransportConnection incomingConnection in itemDemand.sourcingBuilding.incomingTransportConnections) {
            // A rejected seed is neither searched nor used to source, only noted on the demand.
            if(!incomingConnection.DoesAcceptAtAll(itemTypeId, TransportRuleDirection.Outgoing) || incomingConnection.IsBannedExceptForStorage(itemTypeId, TransportRuleDirection.Outgoing)) {
                itemDemand.isAffectedByFlagRule = true;
                continue;
            }

            int itemCost = incomingConnection.GetCost(itemDemand.itemTypeId);

            // Self-reference marks a route start for the rebuilding loop below.
            cameFrom[incomingConnection] = incomingConnection;
            costSoFar[incomingConnection] = itemCost;

            buildingTypeIdE = incomingConnection.GetStartBuilding();
            if(buildingTypeIdE != null) {
                if(importBuildings == null || importBuildings.Contains(buildingTypeIdE)) {
                    foundItems.Clear();
                    // TryRequestItem fills foundItems and the loop stops early once the demand is
                    // met.
                    if(buildingTypeIdE.TryRequestItem(itemDemand, ref foundItems, capacityLeft)) {
                        int foundItemCount = foundItems.Count;
                        capacityLeft -= foundItemCount;

                        for(int i = 0; i < foundItemCount && itemDemand.amount > 0; i++) {
                            Item foundItem = foundItems[i];
                            localSolution.Clear();
                            localSolution.Add(incomingConnection);
                            // The last argument is true for every source type except Storage;
                            // Storage demands also skip OnSourcedItem below.
                            foundItem.OnDemandSourced(ItemDemandBase.Type.Item_Type, itemDemand, localSolution, itemCost, itemDemand.sourceType != ItemDemandBase.SourceType.Storage);
                            buildingTypeIdE.AddItemToExportQueue(foundItem);
                            if(itemDemand.sourceType != ItemDemandBase.SourceType.Storage) {
                                itemDemand.OnSourcedItem(foundItem);
                            }
                            // Leaves both loops at once; the demand is either satisfied or the
                            // building is full, so further suppliers are pointless.
                            if(itemDemand.amount == 0 || !itemDemand.HasRoomAtSourcingBuilding()) {
                                goto End;
                            }
                        }
                    }
                }
            }

            // Only connections that IsValidNextSourcingConnection allows are expanded; the seed's
            // priority is just its cost.
            if(incomingConnection.IsValidNextSourcingConnection()) {
                transportConnectionFrontier.Enqueue(incomingConnection, itemCost);
            }
        }

        TransportConnection current;
        // Best-first expansion: current's start (a building or a flag) supplies the next incoming
        // connections, which lead further away from the sourcing building.
        while(transportConnectionFrontier.Count > 0) {
            current = transportConnectionFrontier.Dequeue();

            // A connection with neither a start building nor a start flag has nothing behind it
            // and is skipped.
            List<TransportConnection> neighbourTransportConnections = null;
            Building buildingType = current.GetStartBuilding();
            if(buildingType != null) {
                neighbourTransportConnections = buildingType.incomingTransportConnections;
            }else {
                Flag currentFlag = current.GetStartFlag();
                if(currentFlag != null) {
                    neighbourTransportConnections = currentFlag.incomingTransportConnections;
                }else {
                    continue;
                }
            }

            foreach(TransportConnection next in neighbourTransportConnections) {
                if(buildingType != null) {
                    // A route that arrives at a harbour by anything other than sea may only
                    // continue by sea, and one arriving at a train station by anything other than
                    // track may only continue by track; arrivals by sea or track continue freely.
                    if(current.type != TransportConnection.Type.SEA && buildingType.typeId.IsHarbour()) {
                        if(next.type != TransportConnection.Type.SEA) {
                            continue;
                        }
                    }else if(current.type != TransportConnection.Type.TRACK && buildingType.typeId.IsTrainStation()) {
                        if(next.type != TransportConnection.Type.TRACK) {
                            continue;
                        }
                    }
                }

                int itemCost = next.GetCost(itemDemand.itemTypeId);
                // Cost is accumulated per item type, so the same connection can cost different
                // amounts for different items.
                int newCost = costSoFar[current] + itemCost;

                buildingTypeIdE = next.GetStartBuilding();
                if(buildingTypeIdE != null) {
                    if(importBuildings == null || importBuildings.Contains(buildingTypeIdE)) {
                        foundItems.Clear();
                        if(buildingTypeIdE.TryRequestItem(itemDemand, ref foundItems, capacityLeft)) {
                            int foundItemCount = foundItems.Count;
                            capacityLeft -= foundItemCount;

                            for(int i = 0; i < foundItemCount && itemDemand.amount > 0; i++) {
                                Item foundItem = foundItems[i];
                                int sourcedCost = newCost;

                                // Records the link before rebuilding so the route to this supplier
                                // includes next even if next is never enqueued.
                                cameFrom[next] = current;

                                TransportConnection localSolIndex = next;

                                localSolution.Clear();
                                localSolution.Add(localSolIndex);
                                // Follows came-from links from next back to a seed. Because
                                // connections are incoming, the list ends up in travel order:
                                // supplier first, sourcing building last. The 1000-step cap bounds
                                // the walk if the links ever form a cycle.
                                for(int j = 0; cameFrom[localSolIndex] != localSolIndex && j < 1000; localSolIndex = cameFrom[localSolIndex], j++) {
                                    localSolution.Add(cameFrom[localSolIndex]);
                                }
                                foundItem.OnDemandSourced(ItemDemandBase.Type.Item_Type, itemDemand, localSolution, sourcedCost, itemDemand.sourceType != ItemDemandBase.SourceType.Storage);
                                buildingTypeIdE.AddItemToExportQueue(foundItem);
                                if(itemDemand.sourceType != ItemDemandBase.SourceType.Storage) {
                                    itemDemand.OnSourcedItem(foundItem);
                                }
                                if(itemDemand.amount == 0 || !itemDemand.HasRoomAtSourcingBuilding()) {
                                    goto End;
                                }
                            }
                        }
                    }
                }

                if(next.IsValidNextSourcingConnection()) {
                    // Rules on next decide whether the search goes past it; a rejecting connection
                    // is not expanded and marks the demand.
                    if(!next.DoesAcceptAtAll(itemTypeId, TransportRuleDirection.Outgoing) || next.IsBannedExceptForStorage(itemTypeId, TransportRuleDirection.Outgoing)) {
                        itemDemand.isAffectedByFlagRule = true;
                        continue;
                    }

                    // Standard relaxation: only a cheaper cost to next updates its entry, priority
                    // and came-from link.
                    if(!costSoFar.ContainsKey(next) || newCost < costSoFar[next]) {
                        costSoFar[next] = newCost;
                        // Priority is cost plus CheapIntDistance from next's end to the sourcing
                        // building. Example: cost 40 at distance 12 gives 52.
                        int priority = newCost + FloorIntVector2.CheapIntDistance(next.GetEndCoord(), itemDemandSourcingBuildingCoord);
                        if(!transportConnectionFrontier.Contains(next)) {
                            transportConnectionFrontier.Enqueue(next, priority);
                        }else {
                            transportConnectionFrontier.UpdatePriority(next, priority);
                        }
                        cameFrom[next] = current;
                    }
                }
            }
        }

        // Reached either by goto or by exhausting the frontier.
        End:;

        // Complete is only called when the full amount was found; a partial result leaves the
        // demand open.
        if(itemDemand.amount == 0) {
            itemDemand.Complete();
        }
    }

    /// <summary>
    /// Same backward search as SourceItems but for any item in a category. Costs use ItemID._NONE,
    /// and rules are tracked per item type, so an item found at a supplier is rejected when any
    /// connection on its route bans its own type.
    /// </summary>
    public static void SourceCategoryItems(ItemCategoryDemand itemCategoryDemand) {
        itemCategoryDemand.isAffectedByFlagRule = false;

        transportConnectionFrontier.Clear();

        Item.Category itemCategory = itemCategoryDemand.category;

        FloorIntVector2 itemDemandSourcingBuildingCoord = itemCategoryDemand.sourcingBuilding.occupierData.mainBaseLayer.coord;

        EntityStorageData storageData = itemCategoryDemand.GetSourcingBuildingStorageData();

        // The full list of item types in the category; every connection is checked against each of
        // them.
        List<ItemID> itemsInCategory = Game.instance.codex.GetItemsByCategory(itemCategory);

        HashSet<Building> importBuildings = itemCategoryDemand.sourcingBuilding.GetImportBuildings(itemCategoryDemand.sourceType);

        int capacityLeft = storageData.capacity - storageData.GetTotalAmount();

        cameFrom.Clear();
        costSoFar.Clear();

        localSolution.Clear();

        Building buildingTypeIdE;

        // Releases the pooled sets from the previous category search before reusing the
        // dictionary.
        foreach(var pair in sourcingCategoryItemBannedDict) {
            ReusableData.Release(pair.Value);
        }

        sourcingCategoryItemBannedDict.Clear();

        foundItems.Clear();
        // For each seed connection, records every category item type it rejects, creating the
        // pooled set on first need.
        foreach(TransportConnection incomingConnection in itemCategoryDemand.sourcingBuilding.incomingTransportConnections) {
            foreach(ItemID itemTypeId in itemsInCategory) {
                if(!incomingConnection.DoesAcceptAtAll(itemTypeId, TransportRuleDirection.Outgoing) || incomingConnection.IsBannedExceptForStorage(itemTypeId, TransportRuleDirection.Outgoing)) {
                    if(!sourcingCategoryItemBannedDict.TryGetValue(itemTypeId, out HashSet<TransportConnection> transportConnectionHash)) {
                        transportConnectionHash = ReusableData.GetTransportConnectionHash();
                        sourcingCategoryItemBannedDict[itemTypeId] = transportConnectionHash;
                    }

                    transportConnectionHash.Add(incomingConnection);

                }
            }

            // Unlike SourceItems, a seed is not dropped when it rejects some types; the per-type
            // ban is applied later to each found item.
            int itemCost = incomingConnection.GetCost(ItemID._NONE);

            cameFrom[incomingConnection] = incomingConnection;
            costSoFar[incomingConnection] = itemCost;

            buildingTypeIdE = incomingConnection.GetStartBuilding();
            if(buildingTypeIdE != null) {
                if(importBuildings == null || importBuildings.Contains(buildingTypeIdE)) {
                    foundItems.Clear();
                    if(buildingTypeIdE.TryRequestCategoryItem(itemCategoryDemand, ref foundItems, capacityLeft)) {
                        int foundItemCount = foundItems.Count;
                        capacityLeft -= foundItemCount;

                        for(int i = 0; i < foundItemCount; i++) {
                            Item foundItem = foundItems[i];

                            localSolution.Clear();
                            localSolution.Add(incomingConnection);

                            // A found item whose type is banned on this seed is skipped and only
                            // marks the demand.
                            bool isItemBanned = false;
                            if(sourcingCategoryItemBannedDict.TryGetValue(foundItem.typeId, out HashSet<TransportConnection> hash)) {
                                if(hash.Contains(incomingConnection)) {
                                    isItemBanned = true;
                                    itemCategoryDemand.isAffectedByFlagRule = true;
                                }
                            }
                            if(!isItemBanned) {
                                foundItem.OnCategoryDemandSourced(ItemDemandBase.Type.Item_Category, itemCategoryDemand, localSolution, itemCost, itemCategoryDemand.sourceType != ItemDemandBase.SourceType.Storage);
                                buildingTypeIdE.AddItemToExportQueue(foundItem);
                                if(itemCategoryDemand.sourceType != ItemDemandBase.SourceType.Storage) {
                                    itemCategoryDemand.OnSourcedItem(foundItem);
                                }
                                if(itemCategoryDemand.amount == 0 || !itemCategoryDemand.HasRoomAtSourcingBuilding()) {
                                    goto End;
                                }
                            }
                        }
                    }
                }
            }

            // Seeds are expanded regardless of bans, since other item types in the category may
            // still pass.
            if(incomingConnection.IsValidNextSourcingConnection()) {
                transportConnectionFrontier.Enqueue(incomingConnection, itemCost);
            }
        }

        TransportConnection current;
        while(transportConnectionFrontier.Count > 0) {
            current = transportConnectionFrontier.Dequeue();

            List<TransportConnection> neighbourTransportConnections = null;
            Building startBuilding = current.GetStartBuilding();
            if(startBuilding != null) {
                neighbourTransportConnections = startBuilding.incomingTransportConnections;
            }else {
                Flag currentFlag = current.GetStartFlag();
                if(currentFlag != null) {
                    neighbourTransportConnections = currentFlag.incomingTransportConnections;
                }else {
                    continue;
                }
            }

            foreach(TransportConnection next in neighbourTransportConnections) {
                if(startBuilding != null) {
                    if(current.type != TransportConnection.Type.SEA && startBuilding.typeId.IsHarbour()) {
                        if(next.type != TransportConnection.Type.SEA) {
                            continue;
                        }
                    }else if(current.type != TransportConnection.Type.TRACK && startBuilding.typeId.IsTrainStation()) {
                        if(next.type != TransportConnection.Type.TRACK) {
                            continue;
                        }
                    }
                }

                // Costs are item-independent here because the found items may be of different
                // types.
                int itemCost = next.GetCost(ItemID._NONE);
                int newCost = costSoFar[current] + itemCost;

                buildingTypeIdE = next.GetStartBuilding();
                if(buildingTypeIdE != null) {
                    if(importBuildings == null || importBuildings.Contains(buildingTypeIdE)) {
                        foundItems.Clear();
                        if(buildingTypeIdE.TryRequestCategoryItem(itemCategoryDemand, ref foundItems, capacityLeft)) {
                            int foundItemCount = foundItems.Count;
                            capacityLeft -= foundItemCount;

                            for(int i = 0; i < foundItemCount; i++) {
                                Item foundItem = foundItems[i];
                                bool isItemBanned = false;

                                int sourcedCost = newCost;

                                cameFrom[next] = current;

                                TransportConnection localSolIndex = next;

                                // hash2 is null when no connection has rejected this item type so
                                // far, and then no ban check applies.
                                sourcingCategoryItemBannedDict.TryGetValue(foundItem.typeId, out HashSet<TransportConnection> hash2);

                                // Checks the connection before next first, then every connection
                                // on the rebuilt route.
                                if(hash2 != null && hash2.Contains(current)) {
                                    isItemBanned = true;
                                    itemCategoryDemand.isAffectedByFlagRule = true;

                                }else {
                                    localSolution.Clear();
                                    localSolution.Add(localSolIndex);
                                    // Each link is checked before its predecessor is added, so the
                                    // loop stops at the first banned connection and the route is
                                    // discarded.
                                    for(int j = 0; cameFrom[localSolIndex] != localSolIndex && j < 1000; localSolIndex = cameFrom[localSolIndex], j++) {
                                        if(hash2 != null && hash2.Contains(localSolIndex)) {
                                            isItemBanned = true;
                                            itemCategoryDemand.isAffectedByFlagRule = true;
                                            break;
                                        }
                                        localSolution.Add(cameFrom[localSolIndex]);
                                    }
                                    // The loop exits on the seed without checking it, so the seed
                                    // is tested here.
                                    if(!isItemBanned && hash2 != null && hash2.Contains(localSolIndex)) {
                                        isItemBanned = true;
                                        itemCategoryDemand.isAffectedByFlagRule = true;
                                    }
                                }
                                if(!isItemBanned) {
                                    foundItem.OnCategoryDemandSourced(ItemDemandBase.Type.Item_Category, itemCategoryDemand, localSolution, sourcedCost, itemCategoryDemand.sourceType != ItemDemandBase.SourceType.Storage);
                                    buildingTypeIdE.AddItemToExportQueue(foundItem);
                                    if(itemCategoryDemand.sourceType != ItemDemandBase.SourceType.Storage) {
                                        itemCategoryDemand.OnSourcedItem(foundItem);
                                    }
                                    if(itemCategoryDemand.amount == 0 || !itemCategoryDemand.HasRoomAtSourcingBuilding()) {
                                        goto End;
                                    }
                                }
                            }
                        }
                    }
                }

                if(next.IsValidNextSourcingConnection()) {
                    // Records which category types next rejects before expanding it; later routes
                    // through next consult these sets.
                    foreach(ItemID itemTypeId in itemsInCategory) {
                        if(!next.DoesAcceptAtAll(itemTypeId, TransportRuleDirection.Outgoing) || next.IsBannedExceptForStorage(itemTypeId, TransportRuleDirection.Outgoing)) {
                            if(!sourcingCategoryItemBannedDict.TryGetValue(itemTypeId, out HashSet<TransportConnection> hash)) {
                                hash = ReusableData.GetTransportConnectionHash();
                                sourcingCategoryItemBannedDict[itemTypeId] = hash;
                            }

                            hash.Add(next);
                        }
                    }
                    if(!costSoFar.ContainsKey(next) || newCost < costSoFar[next]) {
                        costSoFar[next] = newCost;
                        int priority = newCost + FloorIntVector2.CheapIntDistance(next.GetEndCoord(), itemDemandSourcingBuildingCoord);
                        if(!transportConnectionFrontier.Contains(next)) {
                            transportConnectionFrontier.Enqueue(next, priority);
                        }else {
                            transportConnectionFrontier.UpdatePriority(next, priority);
                        }
                        cameFrom[next] = current;
                    }
                }
            }
        }

        // Reached by goto or when the frontier empties; Complete only when the amount is fully
        // met.
        End:;
        if(itemCategoryDemand.amount == 0) {
            itemCategoryDemand.Complete();
        }
    }

    /// <summary>
    /// Finds the nearest building that can create units, starting from a target building and/or
    /// target flag. goalBuilding is that building and startFlag is the flag it owns; both stay null
    /// when nothing is found. A unit-capable building reached by a direct BUILDING connection is
    /// returned at once with startFlag null.
    /// </summary>
    public static void SourceUnit(UnitID unitTypeId, Building targetBuilding, Flag targetFlag, out Building goalBuilding, out Flag startFlag) {
        bool isDebug = false;

        flagFrontier.Clear();
        cameFrom2.Clear();
        costSoFar2.Clear();

        neighbours.Clear();

        Building foundBuilding = null;
        Flag foundFlag = null;

        goalBuilding = null;
        startFlag = null;

        List<Building> ownerBuildings = null;
        int ownerCount = 0;

        FloorIntVector2 targetBuildingSourcingCoord = FloorIntVector2.ZERO;

        if(targetBuilding != null) {
            targetBuildingSourcingCoord = targetBuilding.occupierData.mainBaseLayer.coord;
            // Looks at the target building's own links: a unit-capable neighbour ends the search;
            // flags reached by BUILDING_FLAG links become seeds.
            foreach(TransportConnection connection in targetBuilding.outgoingTransportConnections) {
                if(connection.type == TransportConnection.Type.BUILDING) {
                    if(connection.GetEndBuilding().CanCreateUnit()) {
                        goalBuilding = connection.GetEndBuilding();
                        return;
                    }
                }else if(connection.type == TransportConnection.Type.BUILDING_FLAG) {

                    Flag flag = connection.GetEndFlag();
                    // Seeds enqueue at priority 0 but start with the link's cost in costSoFar2.
                    flagFrontier.Enqueue(flag, 0);
                    cameFrom2[flag] = flag;
                    costSoFar2[flag] = connection.GetCost(ItemID._ALL_ITEMS);
                }
            }
        }
        if(targetFlag != null) {
            foreach(TransportConnection connection in targetFlag.outgoingTransportConnections) {
                if(connection.type == TransportConnection.Type.BUILDING) {
                    if(connection.GetEndBuilding().CanCreateUnit()) {
                        goalBuilding = connection.GetEndBuilding();
                        return;
                    }
                }else if(connection.type == TransportConnection.Type.ROAD) {
                    // Road neighbours of the target flag are enqueued only if not already seeded
                    // from the building, and their cost is reset to 0.
                    Flag flag = connection.GetEndFlag();
                    if(!costSoFar2.ContainsKey(flag)) {
                        flagFrontier.Enqueue(flag, 0);
                    }
                    cameFrom2[flag] = flag;
                    costSoFar2[flag] = 0;
                }
            }
        }

        // Best-first over flags; the goal test is on each dequeued flag's owner buildings.
        while(flagFrontier.Count > 0) {
            Flag currentFlag = flagFrontier.Dequeue();
            if(isDebug) UnityEngine.Debug.LogFormat("currentFlag: {0}", currentFlag);

            ownerBuildings = currentFlag.ownerBuildings;
            if(isDebug) UnityEngine.Debug.LogFormat("ownerBuildings: {0}", ArrayExtensions.PrintList(ownerBuildings));

            ownerCount = ownerBuildings.Count;
            for(int i = 0; i < ownerCount; i++) {
                Building building = ownerBuildings[i];
                if(building.CanCreateUnit()) {
                    foundBuilding = building;
                    foundFlag = currentFlag;
                    break;
                }
            }

            // The first flag with a unit-capable owner wins; foundFlag is that flag.
            if(foundBuilding != null) {
                goalBuilding = foundBuilding;
                startFlag = foundFlag;
                return;
            }

            neighbours.Clear();
            currentFlag.GetConnectedFlags(neighbours);
            int neighbourCount = neighbours.Count;
            for(int i = 0; i < neighbourCount; i++) {
                Flag next = neighbours[i];
                // Every flag hop costs a flat 100 regardless of road length.
                int newCost = costSoFar2[currentFlag] + 100;

                if(!costSoFar2.ContainsKey(next) || newCost < costSoFar2[next]) {
                    costSoFar2[next] = newCost;
                    // Priority adds the floored straight-line distance to the target building's
                    // coordinate; with no target building that coordinate is FloorIntVector2.ZERO.
                    int priority = newCost + Mathf.FloorToInt(FloorIntVector2.Distance(next.occupierData.mainBaseLayer.coord, targetBuildingSourcingCoord));
                    if(!flagFrontier.Contains(next)) {
                        flagFrontier.Enqueue(next, priority);
                    }else {
                        flagFrontier.UpdatePriority(next, priority);
                    }
                    cameFrom2[next] = currentFlag;
                }
            }
        }
    }

    /// <summary>
    /// Finds the closest unit-capable building by flag hops from startFlag; recyclerBuilding stays
    /// null if none is reachable.
    /// </summary>
    public static void RecycleUnit(Flag startFlag, out Building recyclerBuilding) {
        flagFrontier.Clear();
        cameFrom2.Clear();
        costSoFar2.Clear();

        neighbours.Clear();

        recyclerBuilding = null;

        List<Building> ownerBuildings = null;
        int ownerCount = 0;

        nearestExportConnections.Clear();

        // The start flag's own owners are checked before any search.
        foreach(Building building in startFlag.ownerBuildings) {
            if(building.CanCreateUnit()) {
                recyclerBuilding = building;
                return;
            }
        }


        flagFrontier.Enqueue(startFlag, 0);
        costSoFar2[startFlag] = 0;
        while(flagFrontier.Count > 0) {
            Flag currentFlag = flagFrontier.Dequeue();

            ownerBuildings = currentFlag.ownerBuildings;

            ownerCount = ownerBuildings.Count;
            for(int i = 0; i < ownerCount; i++) {
                Building building = ownerBuildings[i];
                if(building.CanCreateUnit()) {
                    recyclerBuilding = building;
                    return;
                }
            }

            neighbours.Clear();
            currentFlag.GetConnectedFlags(neighbours);
            int neighbourCount = neighbours.Count;
            for(int i = 0; i < neighbourCount; i++) {
                Flag next = neighbours[i];
                // Each hop costs 1 and priority equals cost, so flags are visited in order of hop
                // count.
                int newCost = costSoFar2[currentFlag] + 1;

                if(!costSoFar2.ContainsKey(next) || newCost < costSoFar2[next]) {
                    costSoFar2[next] = newCost;
                    int priority = newCost;
                    if(!flagFrontier.Contains(next)) {
                        flagFrontier.Enqueue(next, priority);
                    }else {
                        flagFrontier.UpdatePriority(next, priority);
                    }
                    cameFrom2[next] = currentFlag;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when a unit-capable building is reachable over flags from currentBuilding.
    /// While searching it adds each visited flag to the caller's flagHash and lists in endFlags any
    /// newly added flag with exactly one road. The search stops at the first success, so flagHash
    /// and endFlags are complete only when it returns false.
    /// </summary>
    public static bool HasRouteToBotPrinter(Building currentBuilding, HashSet<Flag> flagHash, List<Flag> endFlags) {
        flagFrontier.Clear();
        cameFrom2.Clear();
        costSoFar2.Clear();

        neighbours.Clear();

        endFlags.Clear();

        List<Building> ownerBuildings = null;
        int ownerCount = 0;

        nearestExportConnections.Clear();

        FloorIntVector2 printerCoord = FloorIntVector2.ZERO;

        // The building itself qualifies without a search; endFlags stays empty.
        if(currentBuilding != null && currentBuilding.CanCreateUnit()) {
            return true;
        }

        // Seeds are the flags reached by the building's BUILDING_FLAG links, all at cost 0.
        currentBuilding.GetTransportConnections(nearestExportConnections);
        foreach(TransportConnection connection in nearestExportConnections) {
            if(connection.type == TransportConnection.Type.BUILDING_FLAG) {
                Flag flag = connection.GetEndFlag();
                flagFrontier.Enqueue(flag, 0);
                costSoFar2[flag] = 0;
            }
        }
        while(flagFrontier.Count > 0) {
            Flag currentFlag = flagFrontier.Dequeue();

            // flagHash is not cleared here, so a flag already in the caller's set is not listed
            // again in endFlags.
            if(flagHash.Add(currentFlag)) {
                if(currentFlag.GetRoads().Count == 1) {
                    endFlags.Add(currentFlag);
                }
            }

            ownerBuildings = currentFlag.ownerBuildings;

            ownerCount = ownerBuildings.Count;
            for(int i = 0; i < ownerCount; i++) {
                Building building = ownerBuildings[i];
                // Owners of every reached flag are tested, not only the building's own.
                if(building.CanCreateUnit()) {
                    return true;
                }
            }

            neighbours.Clear();
            currentFlag.GetConnectedFlags(neighbours);
            int neighbourCount = neighbours.Count;
            for(int i = 0; i < neighbourCount; i++) {
                Flag next = neighbours[i];
                int newCost = costSoFar2[currentFlag] + 1;

                if(!costSoFar2.ContainsKey(next) || newCost < costSoFar2[next]) {
                    costSoFar2[next] = newCost;
                    int priority = newCost + FloorIntVector2.CheapIntDistance(next.occupierData.mainBaseLayer.coord, printerCoord);
                    if(!flagFrontier.Contains(next)) {
                        flagFrontier.Enqueue(next, priority);
                    }else {
                        flagFrontier.UpdatePriority(next, priority);
                    }
                    cameFrom2[next] = currentFlag;
                }
            }
        }

        // Frontier exhausted: no unit-capable building is connected.
        return false;
    }

    /// <summary>
    /// Routes into the shared solution2 and reports only whether a route exists.
    /// </summary>
    public static bool FindPathFlagToFlag(Flag startFlag, Flag destinationFlag) {
        solution2.Clear();

        return FindPathToFlag(solution2, startFlag, destinationFlag);
    }

    /// <summary>
    /// Finds a road-only route between two flags by best-first search over ROAD connections. The
    /// route is appended to _solution without clearing it, from the final road back to the first
    /// one, and is not reversed.
    /// </summary>
    public static bool FindPathToFlag(List<TransportConnection> _solution, Flag startFlag, Flag destinationFlag) {
        // return true if we are already there
        if(startFlag == destinationFlag) {
            return true;
        }

        cameFrom.Clear();
        costSoFar.Clear();

        transportConnectionFrontier.Clear();

        // Each road out of the start flag is seeded; one that already ends at the destination is
        // returned alone.
        foreach(TransportConnection connection in startFlag.outgoingTransportConnections) {
            if(connection.type == TransportConnection.Type.ROAD) {
                int newCost = connection.GetCost(ItemID._ALL_ITEMS);
                cameFrom[connection] = connection;
                costSoFar[connection] = newCost;
                transportConnectionFrontier.Enqueue(connection, newCost);
                if(connection.GetEndFlag() == destinationFlag) {
                    _solution.Add(connection);
                    return true;
                }
            }
        }

        Flag currentFlag;
        while(transportConnectionFrontier.Count > 0) {
            TransportConnection current = transportConnectionFrontier.Dequeue();

            // Expands from the flag at the end of current; connections ending elsewhere are
            // ignored.
            currentFlag = current.GetEndFlag();
            if(currentFlag != null) {
                foreach(TransportConnection next in currentFlag.outgoingTransportConnections) {
                    if(next.type == TransportConnection.Type.ROAD) {
                        currentFlag = next.GetEndFlag();

                        // The destination is tested when a road is generated, not when it is
                        // dequeued, so the first road found reaching it ends the search.
                        if(currentFlag == destinationFlag) {
                            TransportConnection front = next;
                            cameFrom[next] = current;
                            _solution.Add(front);

                            // Walks came-from links back to a seed, adding each; capped at 1000
                            // steps.
                            for(int i = 0; cameFrom[front] != front && i < 1000; front = cameFrom[front], i++) {
                                _solution.Add(cameFrom[front]);
                            }
                            return true;
                        }

                        // Cost uses ItemID._ALL_ITEMS, so road costs here do not depend on an item
                        // type.
                        int newCost = costSoFar[current] + next.GetCost(ItemID._ALL_ITEMS);

                        if(!costSoFar.ContainsKey(next) || newCost < costSoFar[next]) {
                            costSoFar[next] = newCost;
                            // Priority adds the cheap distance between the reached flag and the
                            // start flag.
                            int priority = newCost + FloorIntVector2.CheapIntDistance(currentFlag.layer.coord, startFlag.layer.coord);
                            if(!transportConnectionFrontier.Contains(next)) {
                                transportConnectionFrontier.Enqueue(next, priority);
                            }else {
                                transportConnectionFrontier.UpdatePriority(next, priority);
                            }
                            cameFrom[next] = current;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Resets the result pool, runs the destination search and returns its candidates. time
    /// receives the elapsed real time in seconds. The returned list and its results are shared and
    /// are reset by the next call.
    /// </summary>
    public static List<RoutePathfinderResult> FindDestinationBuilding(Item item, Flag startFlag, Flag previousFlag, Building currentBuilding, bool isInStorage, ref float time) {
        float t = Time.realtimeSinceStartup;

        ClearResults();

        findDestinationSolution.Clear();

        _FindDestinationBuilding(item, startFlag, previousFlag, currentBuilding, isInStorage);

        float t2 = Time.realtimeSinceStartup;
        time = (t2 - t);
        return findDestinationSolution;
    }

    /// <summary>
    /// Searches forward from the item's flag, or from currentBuilding when aStartFlag is null, and
    /// adds a RoutePathfinderResult for every demand the item can satisfy and every building that
    /// will store it. Each result holds the destination, the accumulated cost, the demand (null for
    /// storage) and a route in travel order. The search does not stop at the first match; it
    /// collects candidates until the frontier is empty.
    /// </summary>
    public static void _FindDestinationBuilding(Item item, Flag aStartFlag, Flag previousFlag, Building currentBuilding, bool isInStorage) {
        findDestinationTransportConnectionFrontier.Clear();

        findDestinationCameFromDict.Clear();
        findDestinationCostSoFarDict.Clear();

        // Rebuilt for each search; cleared again at the end.
        storageOnlyRouteFlagDict.Clear();

        ItemID itemTypeId = item.typeId;

        buildingDemands.Clear();

        foundBuildingsHash.Clear();

        Building buildingTypeIdE;
        FloorIntVector2 startFlagCoord;
        // The start flag's coordinate anchors the distance part of every priority.
        if(aStartFlag != null) {
            startFlagCoord = aStartFlag.layer.coord;

            foreach(TransportConnection outgoingTransportConnection in aStartFlag.outgoingTransportConnections) {
                // A connection that rejects the item at its start is skipped, unless it leads back
                // to previousFlag, which stays usable.
                if(!outgoingTransportConnection.DoesAcceptAtStart(item.typeId, TransportRuleDirection.Outgoing) && outgoingTransportConnection.GetEndFlag() != previousFlag) {
                    continue;
                }

                // Still usable, but any route through it is restricted to Storage demands.
                if(outgoingTransportConnection.IsBannedExceptForStorageAtStart(item.typeId, TransportRuleDirection.Outgoing)) {
                    storageOnlyRouteFlagDict.Add(outgoingTransportConnection);
                }

                int connectionCost = outgoingTransportConnection.GetCost(itemTypeId);

                findDestinationCameFromDict[outgoingTransportConnection] = outgoingTransportConnection;
                findDestinationCostSoFarDict[outgoingTransportConnection] = connectionCost;

                buildingTypeIdE = outgoingTransportConnection.GetEndBuilding();
                if(buildingTypeIdE != null) {
                    // cannot export to the building where the entity is currently is, nor any building it has visited.
                    if(buildingTypeIdE == currentBuilding || !foundBuildingsHash.Add(buildingTypeIdE)) {
                        continue;
                    }
                    // DoesNeedItem fills buildingDemands; each demand is then checked and may
                    // become its own result.
                    if(buildingTypeIdE.DoesNeedItem(item, ref buildingDemands, currentBuilding)) {

                        int i = buildingDemands.Count;
                        while(i-- > 0) {
                            ItemDemandBase itemDemand = buildingDemands[i];
                            // When moving between two storage buildings for a Storage demand, the
                            // move is allowed only if the current building lists the destination
                            // as an export or the destination lists the current building as an
                            // import.
                            if(isInStorage && itemDemand.sourceType == ItemDemandBase.SourceType.Storage && currentBuilding.typeId.IsStorageBuilding() && buildingTypeIdE.typeId.IsStorageBuilding()) {
                                if(!(currentBuilding.temporaryStorageData.exportBuildingHash != null && currentBuilding.temporaryStorageData.exportBuildingHash.Contains(buildingTypeIdE) || buildingTypeIdE.temporaryStorageData.importBuildingHash != null && buildingTypeIdE.temporaryStorageData.importBuildingHash.Contains(currentBuilding))) {
                                    continue;
                                }
                            }
                            // Demands of any type other than Storage, Team_Storage, Upgrade and
                            // Expedition are skipped when the destination's incoming storage is
                            // full.
                            if(itemDemand.sourceType != ItemDemandBase.SourceType.Storage && itemDemand.sourceType != ItemDemandBase.SourceType.Team_Storage && itemDemand.sourceType != ItemDemandBase.SourceType.Upgrade && itemDemand.sourceType != ItemDemandBase.SourceType.Expedition && buildingTypeIdE.incomingStorageData != null && buildingTypeIdE.incomingStorageData.IsFull()) {
                                continue;
                            }
                            // Results come from the pool and stay valid until ClearResults.
                            RoutePathfinderResult result = GetResult();
                            result.destinationBuilding = buildingTypeIdE;
                            result.cost = findDestinationCostSoFarDict[outgoingTransportConnection];
                            result.itemDemandBase = itemDemand;
                            result.CalculatePriority(item);

                            // Walks the route back to its seed, noting whether any connection on
                            // it is storage-only; Reverse then puts it in travel order.
                            bool storageOnlyFlag = false;
                            TransportConnection reverseIndex = outgoingTransportConnection;
                            result.solution.Clear();
                            result.solution.Add(reverseIndex);
                            if(storageOnlyRouteFlagDict.Contains(outgoingTransportConnection)) {
                                storageOnlyFlag = true;
                            }
                            for(int j = 0; findDestinationCameFromDict[reverseIndex] != reverseIndex && j < 1000; reverseIndex = findDestinationCameFromDict[reverseIndex], j++) {
                                if(storageOnlyRouteFlagDict.Contains(reverseIndex)) {
                                    storageOnlyFlag = true;
                                }
                                result.solution.Add(findDestinationCameFromDict[reverseIndex]);
                            }
                            result.solution.Reverse();

                            // A route through a storage-only connection is kept only for a Storage
                            // demand.
                            if(!storageOnlyFlag || result.itemDemandBase.sourceType == ItemDemandBase.SourceType.Storage) {
                                findDestinationSolution.Add(result);
                            }
                        }
                        buildingDemands.Clear();
                    }else if(!isInStorage && buildingTypeIdE.WillAcceptItemForStorage(item, currentBuilding)) {
                        RoutePathfinderResult result = GetResult();
                        result.destinationBuilding = buildingTypeIdE;
                        result.cost = findDestinationCostSoFarDict[outgoingTransportConnection];
                        result.itemDemandBase = null;
                        result.CalculatePriority(item);

                        TransportConnection reverseIndex = outgoingTransportConnection;
                        result.solution.Clear();
                        result.solution.Add(reverseIndex);
                        for(int j = 0; findDestinationCameFromDict[reverseIndex] != reverseIndex && j < 1000; reverseIndex = findDestinationCameFromDict[reverseIndex], j++) {
                            result.solution.Add(findDestinationCameFromDict[reverseIndex]);
                        }
                        result.solution.Reverse();

                        findDestinationSolution.Add(result);
                    }
                }

                // Seeds are enqueued by their plain cost.
                if(outgoingTransportConnection.IsValidNextConnection()) {
                    findDestinationTransportConnectionFrontier.Enqueue(outgoingTransportConnection, connectionCost);
                }
            }
        }else{
            // Without a start flag the search starts from the building's own outgoing connections,
            // and rules are checked over the whole connection rather than at its start.
            startFlagCoord = currentBuilding.occupierData.mainBaseLayer.coord;

            foreach(TransportConnection outgoingTransportConnection in currentBuilding.outgoingTransportConnections) {
                if(!outgoingTransportConnection.DoesAcceptAtAll(item.typeId, TransportRuleDirection.Outgoing)) {
                    continue;
                }

                if(outgoingTransportConnection.IsBannedExceptForStorage(item.typeId, TransportRuleDirection.Outgoing)) {
                    storageOnlyRouteFlagDict.Add(outgoingTransportConnection);
                }

                int connectionCost = outgoingTransportConnection.GetCost(itemTypeId);

                findDestinationCameFromDict[outgoingTransportConnection] = outgoingTransportConnection;
                findDestinationCostSoFarDict[outgoingTransportConnection] = connectionCost;

                buildingTypeIdE = outgoingTransportConnection.GetEndBuilding();
                if(buildingTypeIdE != null) {
                    // cannot export to the building where the entity is currently is, nor any building it has visited.
                    if(buildingTypeIdE == currentBuilding || !foundBuildingsHash.Add(buildingTypeIdE)) {
                        continue;
                    }
                    if(buildingTypeIdE.DoesNeedItem(item, ref buildingDemands, currentBuilding)) {

                        int i = buildingDemands.Count;
                        while(i-- > 0) {
                            ItemDemandBase itemDemand = buildingDemands[i];
                            if(isInStorage && itemDemand.sourceType == ItemDemandBase.SourceType.Storage && currentBuilding.typeId.IsStorageBuilding() && buildingTypeIdE.typeId.IsStorageBuilding()) {
                                if(!(currentBuilding.temporaryStorageData.exportBuildingHash != null && currentBuilding.temporaryStorageData.exportBuildingHash.Contains(buildingTypeIdE) || buildingTypeIdE.temporaryStorageData.importBuildingHash != null && buildingTypeIdE.temporaryStorageData.importBuildingHash.Contains(currentBuilding))) {
                                    continue;
                                }
                            }
                            if(itemDemand.sourceType != ItemDemandBase.SourceType.Storage && itemDemand.sourceType != ItemDemandBase.SourceType.Team_Storage && itemDemand.sourceType != ItemDemandBase.SourceType.Upgrade && itemDemand.sourceType != ItemDemandBase.SourceType.Expedition && buildingTypeIdE.incomingStorageData != null && buildingTypeIdE.incomingStorageData.IsFull()) {
                                continue;
                            }
                            RoutePathfinderResult result = GetResult();
                            result.destinationBuilding = buildingTypeIdE;
                            result.cost = findDestinationCostSoFarDict[outgoingTransportConnection];
                            result.itemDemandBase = itemDemand;
                            result.CalculatePriority(item);

                            bool storageOnlyFlag = false;
                            TransportConnection reverseIndex = outgoingTransportConnection;
                            result.solution.Clear();
                            result.solution.Add(reverseIndex);
                            if(storageOnlyRouteFlagDict.Contains(outgoingTransportConnection)) {
                                storageOnlyFlag = true;
                            }
                            for(int j = 0; findDestinationCameFromDict[reverseIndex] != reverseIndex && j < 1000; reverseIndex = findDestinationCameFromDict[reverseIndex], j++) {
                                if(storageOnlyRouteFlagDict.Contains(reverseIndex)) {
                                    storageOnlyFlag = true;
                                }
                                result.solution.Add(findDestinationCameFromDict[reverseIndex]);
                            }
                            result.solution.Reverse();

                            if(!storageOnlyFlag || result.itemDemandBase.sourceType == ItemDemandBase.SourceType.Storage) {
                                findDestinationSolution.Add(result);
                            }
                        }
                        buildingDemands.Clear();
                    }else if(!isInStorage && buildingTypeIdE.WillAcceptItemForStorage(item, currentBuilding)) {
                        RoutePathfinderResult result = GetResult();
                        result.destinationBuilding = buildingTypeIdE;
                        result.cost = findDestinationCostSoFarDict[outgoingTransportConnection];
                        result.itemDemandBase = null;
                        result.CalculatePriority(item);

                        TransportConnection reverseIndex = outgoingTransportConnection;
                        result.solution.Clear();
                        result.solution.Add(reverseIndex);
                        for(int j = 0; findDestinationCameFromDict[reverseIndex] != reverseIndex && j < 1000; reverseIndex = findDestinationCameFromDict[reverseIndex], j++) {
                            result.solution.Add(findDestinationCameFromDict[reverseIndex]);
                        }
                        result.solution.Reverse();

                        findDestinationSolution.Add(result);
                    }
                }

                if(outgoingTransportConnection.IsValidNextConnection()) {
                    findDestinationTransportConnectionFrontier.Enqueue(outgoingTransportConnection, connectionCost);
                }
            }
        }

        // Main best-first expansion from whatever current ends at: a building or a flag.
        while(findDestinationTransportConnectionFrontier.Count > 0) {
            TransportConnection current = findDestinationTransportConnectionFrontier.Dequeue();

            List<TransportConnection> transportConnections = null;
            Building buildingTypeIdE2 = current.GetEndBuilding();
            if(buildingTypeIdE2 != null) {
                transportConnections = buildingTypeIdE2.outgoingTransportConnections;
            }else {
                Flag currentFlag = current.GetEndFlag();
                if(currentFlag != null) {
                    transportConnections = currentFlag.outgoingTransportConnections;
                }else {
                    continue;
                }
            }

            foreach(TransportConnection next in transportConnections) {
                if(buildingTypeIdE2 != null) {
                    // Same harbour and train-station continuation rule as in sourcing, applied at
                    // the building the route has reached.
                    if(current.type != TransportConnection.Type.SEA && buildingTypeIdE2.typeId.IsHarbour()) {
                        if(next.type != TransportConnection.Type.SEA) {
                            continue;
                        }
                    }else if(current.type != TransportConnection.Type.TRACK && buildingTypeIdE2.typeId.IsTrainStation()) {
                        if(next.type != TransportConnection.Type.TRACK) {
                            continue;
                        }
                    }
                }

                // Entering a building by a building-flag link and leaving it by another is not
                // allowed, so routes do not pass through a building between two flags.
                if(current.type == TransportConnection.Type.BUILDING_FLAG && next.type == TransportConnection.Type.BUILDING_FLAG && current.GetEndBuilding() != null) {
                    continue;
                }

                // Checked before the destination test, so a rejecting connection can neither reach
                // a destination nor be expanded.
                if(!next.DoesAcceptAtAll(item.typeId, TransportRuleDirection.Outgoing)) {
                    continue;
                }

                if(next.IsBannedExceptForStorage(item.typeId, TransportRuleDirection.Outgoing)) {
                    storageOnlyRouteFlagDict.Add(next);
                }

                buildingTypeIdE = next.GetEndBuilding();
                if(buildingTypeIdE != null) {

                    // cannot export to the building where the entity is currently is, nor any building it has visited.
                    if(buildingTypeIdE == currentBuilding || !foundBuildingsHash.Add(buildingTypeIdE)) {
                        continue;
                    }
                    if(buildingTypeIdE.DoesNeedItem(item, ref buildingDemands, currentBuilding)) {

                        int i = buildingDemands.Count;
                        while(i-- > 0) {
                            ItemDemandBase itemDemand = buildingDemands[i];
                            if(isInStorage && itemDemand.sourceType == ItemDemandBase.SourceType.Storage && currentBuilding.typeId.IsStorageBuilding() && buildingTypeIdE.typeId.IsStorageBuilding()) {
                                if(!(currentBuilding.temporaryStorageData.exportBuildingHash != null && currentBuilding.temporaryStorageData.exportBuildingHash.Contains(buildingTypeIdE) || buildingTypeIdE.temporaryStorageData.importBuildingHash != null && buildingTypeIdE.temporaryStorageData.importBuildingHash.Contains(currentBuilding))) {
                                    continue;
                                }
                            }
                            if(itemDemand.sourceType != ItemDemandBase.SourceType.Storage && itemDemand.sourceType != ItemDemandBase.SourceType.Team_Storage && itemDemand.sourceType != ItemDemandBase.SourceType.Upgrade && itemDemand.sourceType != ItemDemandBase.SourceType.Expedition && buildingTypeIdE.incomingStorageData != null && buildingTypeIdE.incomingStorageData.IsFull()) {
                                continue;
                            }
                            RoutePathfinderResult result = GetResult();
                            result.destinationBuilding = buildingTypeIdE;
                            // Here the cost and route are taken up to current, so next itself is
                            // not part of result.solution.
                            result.cost = findDestinationCostSoFarDict[current];
                            result.itemDemandBase = itemDemand;
                            result.CalculatePriority(item);

                            bool storageOnlyFlag = false;
                            TransportConnection reverseIndex = current;
                            result.solution.Clear();
                            result.solution.Add(reverseIndex);
                            // The storage-only check covers next, each connection on the walk, and
                            // after the loop the seed reached at its end.
                            if(storageOnlyRouteFlagDict.Contains(next)) {
                                storageOnlyFlag = true;
                            }
                            for(int j = 0; findDestinationCameFromDict[reverseIndex] != reverseIndex && j < 1000; reverseIndex = findDestinationCameFromDict[reverseIndex], j++) {
                                if(storageOnlyRouteFlagDict.Contains(reverseIndex)) {
                                    storageOnlyFlag = true;
                                }
                                result.solution.Add(findDestinationCameFromDict[reverseIndex]);
                            }
                            if(storageOnlyRouteFlagDict.Contains(reverseIndex)) {
                                storageOnlyFlag = true;
                            }
                            result.solution.Reverse();

                            if(!storageOnlyFlag || result.itemDemandBase.sourceType == ItemDemandBase.SourceType.Storage) {
                                findDestinationSolution.Add(result);
                            }
                        }
                        buildingDemands.Clear();
                    }else if(!isInStorage && buildingTypeIdE.WillAcceptItemForStorage(item, currentBuilding)) {
                        RoutePathfinderResult result = GetResult();
                        result.destinationBuilding = buildingTypeIdE;
                        result.cost = findDestinationCostSoFarDict[current];
                        result.itemDemandBase = null;
                        result.CalculatePriority(item);

                        TransportConnection reverseIndex = current;
                        result.solution.Clear();
                        result.solution.Add(reverseIndex);
                        for(int j = 0; findDestinationCameFromDict[reverseIndex] != reverseIndex && j < 1000; reverseIndex = findDestinationCameFromDict[reverseIndex], j++) {
                            result.solution.Add(findDestinationCameFromDict[reverseIndex]);
                        }
                        result.solution.Reverse();

                        findDestinationSolution.Add(result);
                    }
                }
                // Only connections that IsValidNextConnection allows are expanded further.
                if(next.IsValidNextConnection()) {

                    int connectionCost = next.GetCost(item.typeId);
                    if(connectionCost <= 0) {
                        // A non-positive cost is raised to 60 so every step adds to the cost.
                        connectionCost = 60;
                    }

                    int newCost = findDestinationCostSoFarDict[current] + connectionCost;
                    // Relaxation keyed on next; priority adds the very cheap distance from next's
                    // end back to the start coordinate.
                    if(!findDestinationCostSoFarDict.TryGetValue(next, out int cost) || newCost < cost) {
                        findDestinationCostSoFarDict[next] = newCost;
                        float priority = newCost + FloorIntVector2.VeryCheapDistance(next.GetEndCoord(), startFlagCoord);
                        if(!findDestinationTransportConnectionFrontier.Contains(next)) {
                            findDestinationTransportConnectionFrontier.Enqueue(next, priority);
                        }else {
                            findDestinationTransportConnectionFrontier.UpdatePriority(next, priority);
                        }
                        findDestinationCameFromDict[next] = current;
                    }
                }
            }
        }
        // Cleared after use so no storage-only marks leak into a later search.
        storageOnlyRouteFlagDict.Clear();
    }

    /// <summary>
    /// Breadth-first walk over every connection reachable from currentBuilding, asking each newly
    /// reached building to check its stored items for export to currentBuilding, limited to
    /// validItemTypeIdHash. It stops early once the target storage reports no room for rules after
    /// a successful check.
    /// </summary>
    public static void FindNearestExportsForBuilding(HashSet<ItemID> validItemTypeIdHash, Building currentBuilding, BuildingStorageData targetStorageData) {
        nearestExportConnectionFrontier.Clear();
        nearestExportConnectionFrontierHash.Clear();

        nearestExportCostSoFar.Clear();
        nearestExportCheckBuildingHash.Clear();
        // currentBuilding counts as already checked, so it never exports to itself.
        nearestExportCheckBuildingHash.Add(currentBuilding.uid);
        nearestExportConnections.Clear();

        // Seeds are the building's outgoing connections; their costs are recorded but do not order
        // the queue.
        foreach(TransportConnection connection in currentBuilding.outgoingTransportConnections) {
            nearestExportConnectionFrontier.Enqueue(connection);
            nearestExportCostSoFar[connection.uid] = connection.GetCost(ItemID._ALL_ITEMS);
        }

        TransportConnection current;
        Flag endFlag;
        Building endBuilding;
        while(nearestExportConnectionFrontier.Count > 0) {
            current = nearestExportConnectionFrontier.Dequeue();

            nearestExportConnections.Clear();

            endBuilding = current.GetEndBuilding();
            if(endBuilding != null) {
                // Each building is checked once per call, keyed by uid.
                if(nearestExportCheckBuildingHash.Add(endBuilding.uid)) {
                    if(endBuilding.CheckStoredItemsForExport(currentBuilding, validItemTypeIdHash)) {
                        // A null targetStorageData never stops the walk.
                        if(targetStorageData != null && !targetStorageData.HasRoomForRules()) {
                            return;
                        }
                    }
                }
                // Expansion continues through a building whether or not its check succeeded.
                endBuilding.GetTransportConnections(nearestExportConnections);
            }else {
                endFlag = current.GetEndFlag();
                if(endFlag != null) {
                    endFlag.GetTransportConnections(nearestExportConnections);
                }
            }
            int count = nearestExportConnections.Count;
            for(int i = 0; i < count; i++) {
                TransportConnection connection = nearestExportConnections[i];
                int connectionUid = connection.uid;
                // A connection uid is enqueued only the first time it is seen.
                if(nearestExportConnectionFrontierHash.Add(connectionUid)) {
                    nearestExportConnectionFrontier.Enqueue(connection);
                }
            }
        }
    }

    /// <summary>
    /// Finds the cheapest route to goalBuilding for one item type from startFlag, or from
    /// startBuilding when startFlag is null. Returns solution2 in travel order and writes the route
    /// cost to cost; when nothing is found the list is empty and cost is left unchanged. solution2
    /// is shared, so the caller must use it before the next search.
    /// </summary>
    public static List<TransportConnection> FindTransportRouteToBuilding(Flag startFlag, Flag previousFlag, Building startBuilding, Building goalBuilding, ref int cost, ItemID itemTypeId, ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.None, bool isDebug = false) {
        solution2.Clear();

        findTransportRouteConnectionFrontier.Clear();

        findTransportRouteCameFromDict.Clear();
        findTransportRouteCostSoFarDict.Clear();

        // Connections banned for everything except storage are allowed only when the goal is a
        // storage building.
        bool isDestinationStorage = goalBuilding.IsStorageBuilding();
        if(startFlag != null) {
            foreach(TransportConnection connection in startFlag.outgoingTransportConnections) {
                int itemCost = connection.GetCost(ItemID._ALL_ITEMS);
                findTransportRouteCameFromDict[connection] = connection;
                findTransportRouteCostSoFarDict[connection] = itemCost;

                // A goal reachable by one connection is returned immediately with that
                // connection's cost.
                if(connection.GetEndBuilding() == goalBuilding) {
                    TransportConnection front = connection;
                    cost = findTransportRouteCostSoFarDict[connection];
                    solution2.Add(front);

                    // The seed maps to itself, so this loop adds nothing and the route is the
                    // single connection.
                    for(int i = 0; findTransportRouteCameFromDict[front] != front && i < 1000; front = findTransportRouteCameFromDict[front], i++) {
                        solution2.Add(findTransportRouteCameFromDict[front]);
                    }
                    solution2.Reverse();
                    return solution2;
                }else if(connection.IsValidNextConnection()) {
                    // From a flag, a connection is usable if it accepts the item at its start or
                    // leads back to previousFlag.
                    if(connection.DoesAcceptAtStart(itemTypeId, TransportRuleDirection.Outgoing) || connection.GetEndFlag() == previousFlag) {
                        if(isDestinationStorage || !connection.IsBannedExceptForStorageAtStart(itemTypeId, TransportRuleDirection.Outgoing)) {
                            findTransportRouteConnectionFrontier.Enqueue(connection, itemCost);
                        }
                    }
                }
            }
        }else if(startBuilding != null) {
            foreach(TransportConnection connection in startBuilding.outgoingTransportConnections) {
                int itemCost = connection.GetCost(ItemID._ALL_ITEMS);
                findTransportRouteCameFromDict[connection] = connection;
                findTransportRouteCostSoFarDict[connection] = itemCost;

                if(connection.GetEndBuilding() == goalBuilding) {
                    TransportConnection front = connection;
                    cost = findTransportRouteCostSoFarDict[connection];
                    solution2.Add(front);

                    for(int i = 0; findTransportRouteCameFromDict[front] != front && i < 1000; front = findTransportRouteCameFromDict[front], i++) {
                        solution2.Add(findTransportRouteCameFromDict[front]);
                    }
                    solution2.Reverse();
                    return solution2;
                }else if(connection.IsValidNextConnection()) {
                    // From a building, acceptance is checked over the whole connection rather than
                    // at its start.
                    if(connection.DoesAcceptAtAll(itemTypeId, TransportRuleDirection.Outgoing)) {
                        if(isDestinationStorage || !connection.IsBannedExceptForStorage(itemTypeId, TransportRuleDirection.Outgoing)) {
                            findTransportRouteConnectionFrontier.Enqueue(connection, itemCost);
                        }
                    }
                }
            }
        }

        // Once a route to the goal is found, only connections starting at stupidFlagTest are still
        // expanded, so further candidates come from the same flag as the first.
        Flag stupidFlagTest = null;
        bool hasFoundSolution = false;
        TransportConnection current;
        List<TransportConnection> connections;
        Flag currentFlag;
        transportRouteSolutions.Clear();
        while(findTransportRouteConnectionFrontier.Count > 0) {
            current = findTransportRouteConnectionFrontier.Dequeue();

            // Skipped connections are dropped from the frontier without being expanded.
            if(hasFoundSolution && current.GetStartFlag() != stupidFlagTest) {
                continue;
            }

            Building endBuilding = current.GetEndBuilding();
            if(endBuilding != null) {
                connections = endBuilding.outgoingTransportConnections;
            }else {
                currentFlag = current.GetEndFlag();
                if(currentFlag != null) {
                    connections = currentFlag.outgoingTransportConnections;
                }else {
                    continue;
                }
            }
            foreach(TransportConnection next in connections) {
                if(endBuilding != null) {
                    if(current.type != TransportConnection.Type.SEA && endBuilding.typeId.IsHarbour()) {
                        if(next.type != TransportConnection.Type.SEA) {
                            continue;
                        }
                    }else if(current.type != TransportConnection.Type.TRACK && endBuilding.typeId.IsTrainStation()) {
                        if(next.type != TransportConnection.Type.TRACK) {
                            continue;
                        }
                    }
                }

                int itemCost = next.GetCost(itemTypeId);
                // Building-flag into building, or building-flag into another building-flag, is
                // skipped when current ends at a building, so routes do not pass through
                // buildings.
                if(current.type == TransportConnection.Type.BUILDING_FLAG && (next.type == TransportConnection.Type.BUILDING_FLAG || next.type == TransportConnection.Type.BUILDING) && endBuilding != null) {
                    continue;
                }

                // Reaching the goal does not end the search; it records a candidate whose cost is
                // current's cost plus the last connection.
                if(next.GetEndBuilding() == goalBuilding) {
                    if(next.DoesAcceptAtAll(itemTypeId, TransportRuleDirection.Outgoing)) {
                        if(isDestinationStorage || !next.IsBannedExceptForStorage(itemTypeId, TransportRuleDirection.Outgoing)) {

                            // The came-from map keeps changing, so each candidate gets a pooled
                            // copy with the final link added.
                            Dictionary<TransportConnection, TransportConnection> localDict = ReusableData.GetTransportConnectionDict();
                            foreach(var pair in findTransportRouteCameFromDict) {
                                localDict[pair.Key] = pair.Value;
                            }
                            localDict[next] = current;

                            RoutePathfinderTransportRouteSolution solution = ReusableData.GetRoutePathfinderTransportRouteSolution();
                            solution.transportConnection = next;
                            solution.cost = findTransportRouteCostSoFarDict[current] + itemCost;
                            solution.cameFromDict = localDict;
                            transportRouteSolutions.Add(solution);

                            // Candidate recorded; next is not expanded past the goal.
                            stupidFlagTest = current.GetStartFlag();
                            hasFoundSolution = true;
                            continue;
                        }
                    }
                }
                // Same relaxation as other searches; priority adds the very cheap distance to the
                // goal building.
                if(next.IsValidNextConnection()) {
                    if(next.DoesAcceptAtAll(itemTypeId, TransportRuleDirection.Outgoing)) {
                        if(isDestinationStorage || !next.IsBannedExceptForStorage(itemTypeId, TransportRuleDirection.Outgoing)) {
                            int newCost = findTransportRouteCostSoFarDict[current] + itemCost;
                            if(!findTransportRouteCostSoFarDict.ContainsKey(next) || newCost < findTransportRouteCostSoFarDict[next]) {
                                findTransportRouteCostSoFarDict[next] = newCost;
                                int priority = newCost + FloorIntVector2.VeryCheapDistance(next.GetEndCoord(), goalBuilding.occupierData.mainBaseLayer.coord);
                                if(!findTransportRouteConnectionFrontier.Contains(next)) {
                                    findTransportRouteConnectionFrontier.Enqueue(next, priority);
                                }else {
                                    findTransportRouteConnectionFrontier.UpdatePriority(next, priority);
                                }
                                findTransportRouteCameFromDict[next] = current;
                            }
                        }
                    }
                }
            }
        }

        // Candidates are sorted by cost and the cheapest is rebuilt from its own snapshot, then
        // reversed into travel order.
        if(transportRouteSolutions.Count > 0) {
            transportRouteSolutions.Sort(delegate (RoutePathfinderTransportRouteSolution sol1, RoutePathfinderTransportRouteSolution sol2) {
                return sol1.cost.CompareTo(sol2.cost);
            });

            Dictionary<TransportConnection, TransportConnection> dict = transportRouteSolutions[0].cameFromDict;
            TransportConnection best = transportRouteSolutions[0].transportConnection;
            cost = transportRouteSolutions[0].cost;

            solution2.Add(best);

            for(int i = 0; dict[best] != best && i < 1000; best = dict[best], i++) {
                solution2.Add(dict[best]);
            }
            solution2.Reverse();

            // All snapshots and candidate objects go back to their pools after the cheapest route
            // has been copied into solution2.
            foreach(RoutePathfinderTransportRouteSolution routeSolution in transportRouteSolutions) {
                ReusableData.Release(routeSolution.cameFromDict);
                routeSolution.Release();
            }
        }

        return solution2;
    }

    /// <summary>
    /// Returns true with resultantBuilding set when a building of the given type and age that
    /// CanUpgrade is found, first among the start flag's owners, then by best-first search outward.
    /// resultantBuilding is untouched when it returns false.
    /// </summary>
    public static bool FindUpgradeableBuildingClosestTo(BuildingID buildingTypeId, Age age, Flag aStartFlag, int maxDistance, ref Building resultantBuilding) {
        foreach(Building building in aStartFlag.ownerBuildings) {
            if(building.typeId == buildingTypeId && building.age == age && building.CanUpgrade()) {
                resultantBuilding = building;
                return true;
            }
        }

        transportConnectionFrontier.Clear();

        cameFrom.Clear();
        costSoFar.Clear();

        // Seeds every outgoing connection of the start flag, costed with ItemID._ALL_ITEMS.
        foreach(TransportConnection connection in aStartFlag.outgoingTransportConnections) {
            int newCost = connection.GetCost(ItemID._ALL_ITEMS);
            cameFrom[connection] = connection;
            costSoFar[connection] = newCost;
            transportConnectionFrontier.Enqueue(connection, newCost);
        }

        TransportConnection current;
        while(transportConnectionFrontier.Count > 0) {
            current = transportConnectionFrontier.Dequeue();

            // The goal test is on each dequeued connection's end building.
            Building buildingType = current.GetEndBuilding();
            if(buildingType != null && buildingType.typeId == buildingTypeId && buildingType.age == age && buildingType.CanUpgrade()) {
                resultantBuilding = buildingType;
                return true;
            }

            // Only connections ending at a flag are expanded, so the search never continues
            // through a building.
            Flag currentFlag = current.GetEndFlag();
            if(currentFlag != null) {
                foreach(TransportConnection next in currentFlag.outgoingTransportConnections) {
                    int itemCost = next.GetCost(ItemID._ALL_ITEMS);
                    int newCost = costSoFar[current] + itemCost;

                    if(!costSoFar.ContainsKey(next) || newCost < costSoFar[next]) {
                        costSoFar[next] = newCost;
                        // Priority adds the cheap distance back to the start flag, favouring
                        // connections near it.
                        int priority = newCost + FloorIntVector2.CheapIntDistance(next.GetEndCoord(), aStartFlag.layer.coord);
                        if(!transportConnectionFrontier.Contains(next)) {
                            transportConnectionFrontier.Enqueue(next, priority);
                        }else {
                            transportConnectionFrontier.UpdatePriority(next, priority);
                        }
                        cameFrom[next] = current;
                    }
                }
            }
        }

        return false;
    }

    #endregion API
    #region results

    /// <summary>
    /// Pool of reusable results: availableResults holds free ones and takenResults every one handed
    /// out since the last ClearResults.
    /// </summary>
    private static Queue<RoutePathfinderResult> availableResults = new Queue<RoutePathfinderResult>(resultCacheAmount);
    private static List<RoutePathfinderResult> takenResults = new List<RoutePathfinderResult>(resultCacheAmount);
    private const int resultCacheAmount = 200;

    /// <summary>
    /// Unity runs this once after load, filling the pool with 200 results.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit() {
        int i = resultCacheAmount;
        while(i-- > 0) {
            availableResults.Enqueue(new RoutePathfinderResult());
        }
    }

    /// <summary>
    /// Takes a pooled result and records it as taken so ClearResults can reclaim it.
    /// </summary>
    private static RoutePathfinderResult GetResult() {
        try {
            RoutePathfinderResult result = availableResults.Dequeue();
            takenResults.Add(result);
            return result;
        }catch(Exception) {
            RoutePathfinderResult result = new RoutePathfinderResult();
            takenResults.Add(result);
            return result;
        }
    }

    // returns results to available queue
    public static void ClearResults() {
        // Resets each taken result before it goes back into the free queue; results already
        // returned to callers must not be used after this.
        int i = takenResults.Count;
        while(i-- > 0) {
            takenResults[i].Reset();
            availableResults.Enqueue(takenResults[i]);
        }
        takenResults.Clear();
    }

    #endregion results
}
