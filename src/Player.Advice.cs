/*
 * Keeps a player's advice hints in step with game state and tracks the resources and counts those
 * hints read. CheckAdvice tests one advice type against counters such as tree, building and
 * natural-resource counts. It then calls UpdateAdvice to add or refresh an item, or RemoveAdvice
 * to take it away, and some removals mark the type as complete. Tile gain and loss, tree planting,
 * chopping and growth, and harvesting keep those counters current and raise alerts and events for
 * the local player. The same class also hands out uids for train signal blocks and transport
 * connections, links each connection to its endpoints, and dispatches scheduled actions by integer
 * code.
 */
using System.Collections.Generic;

using UnityEngine;

using Photon.Pun;

using I2.Loc;
using TMPro;


public partial class Player :  ISerialisable{
    /// <summary>
    /// Tests one advice type and either adds or refreshes it through UpdateAdvice or removes it
    /// through RemoveAdvice. A removal with true records the type in completedAdviceHash, after
    /// which no call shows it again. Many cases call CheckAdvice on follow-up types, which builds
    /// chains: NO_WORKSHOP leads to RESEARCH_CONSTRUCTION_1, which leads to UPGRADE_RESIDENCE and
    /// UPGRADE_WORKSHOP. The last three cases do nothing.
    /// </summary>
    private void CheckAdvice(AdviceType adviceType) {
        // This early exit keeps any case below from touching an advice type that has already been
        // completed.
        if (completedAdviceHash.Contains(adviceType)) {
            return;
        }

        switch (adviceType) {
            case AdviceType.BUILDING_UNCONNECTED:
                // The list is rebuilt on every check, so it holds only the buildings found in this
                // call's slice.
                unconnectedBuildings.Clear();
                // -1 means the scan restarts from the end of the buildings list.
                if (unconnectedBuildingIndex == -1) {
                    unconnectedBuildingIndex = buildings.Count;
                }  

                // Clamps the saved index if buildings were removed since the last call, so the
                // index stays inside the list.
                if (unconnectedBuildingIndex > buildings.Count) {
                    unconnectedBuildingIndex = buildings.Count;
                }

                // Checks at most 20 buildings per call, walking backwards, and keeps the index
                // between calls so a long list is covered over several checks. For example, with
                // 45 buildings and the index at -1, the first call looks at indices 44 down to 25.
                // When the loop runs past index 0 the index ends at -1, so the next call starts
                // again from the end.
                int checkAmount = 20;
                Building building;
                while (unconnectedBuildingIndex-- > 0 && checkAmount-- > 0) {
                    building = buildings[unconnectedBuildingIndex];
                    // A building with no flags counts as unconnected. A finished Forestry is left
                    // out, so a Forestry is reported only while it is under construction.
                    if (building.flagCount == 0) {
                        if (building.typeId != BuildingID.Forestry || building.IsUnderConstruction()) {
                            unconnectedBuildings.Add(building);
                        }  
                    }
                }

                // The advice lists only this slice's buildings, and a slice that finds none
                // removes the advice.
                if (unconnectedBuildings.Count > 0) {
                    UpdateAdvice(adviceType, unconnectedBuildings);
                } else {
                    RemoveAdvice(adviceType, false);
                }
            break;
           
            case AdviceType.TREE_COUNT:
                // Shown with 9 or fewer trees, and the count is passed as targetCount. For
                // example, 7 trees gives an advice item with targetCount 7.
                if (availableTreeCount < 10) {
                    UpdateAdvice(adviceType, null, availableTreeCount);
                } else {
                    RemoveAdvice(adviceType, false);
                }
            break;
            
            case AdviceType.NO_LUMBERJACK:
                // The Lumberjack_Hut entry is read directly. The Watchtower check below first
                // tests for the key, so a missing Watchtower key removes the advice instead of
                // raising it.
                if (buildingsDict[BuildingID.Lumberjack_Hut].Count == 0) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, false);
                }
            break;
            
            case AdviceType.NO_WATCHTOWER:
                if (buildingsDict.ContainsKey(BuildingID.Watchtower) && buildingsDict[BuildingID.Watchtower].Count == 0) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, false);
                }
            break;
          
            case AdviceType.NO_WORKSHOP:
                // This case reads buildingCountDict rather than buildingsDict. Both branches go on
                // to check RESEARCH_CONSTRUCTION_1.
                if (buildingCountDict[BuildingID.Workshop] == 0) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, false);
                }
                CheckAdvice(AdviceType.RESEARCH_CONSTRUCTION_1);
            break;
            
            case AdviceType.RESEARCH_CONSTRUCTION_1:
                if (HasCompletedAdvice(adviceType)) {
                    break;
                }

                // Shown only while a workshop exists and CONSTRUCTION_MEDIEVAL is not yet
                // researched. The else branch also runs when there is no workshop, so that case
                // too marks the advice complete.
                if (buildingCountDict[BuildingID.Workshop] > 0 && !HasResearchedTech(TechID.CONSTRUCTION_MEDIEVAL)) {
                    UpdateAdvice(adviceType);
                } else {
                    // The two upgrade advices are checked before this one is removed, so they can
                    // appear in the same call in which the research advice completes.
                    CheckAdvice(AdviceType.UPGRADE_RESIDENCE);
                    CheckAdvice(AdviceType.UPGRADE_WORKSHOP);
                    RemoveAdvice(adviceType, true);
                }
            break;
            
            case AdviceType.RESEARCH_MINING_1:
                if (HasCompletedAdvice(adviceType)) {
                    break;
                }

                // Same rule as the construction research advice, but for MINING_1. It is reached
                // from the FIND_COAL and FIND_IRON_ORE cases.
                if (buildingCountDict[BuildingID.Workshop] > 0 && !HasResearchedTech(TechID.MINING_1)) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, true);
                }
            break;
            
            case AdviceType.UPGRADE_RESIDENCE:
                if (HasCompletedAdvice(adviceType)) {
                    break;
                }

                // Until CONSTRUCTION_MEDIEVAL is researched, this advice is neither added nor
                // removed.
                if (!HasResearchedTech(TechID.CONSTRUCTION_MEDIEVAL)) {
                    break;
                }

                // Once a level-2 residence exists, the energy advice is raised directly through
                // UpdateAdvice, without running its own case, and this advice completes.
                if (ageBuildingCountDict[Age.LEVEL_2][BuildingID.Residence] > 0) {
                    UpdateAdvice(AdviceType.GENERATE_ENERGY_L2);
                    RemoveAdvice(adviceType, true);
                } else {
                    UpdateAdvice(adviceType);
                }
            break;
            
            case AdviceType.UPGRADE_WORKSHOP:
                if (HasCompletedAdvice(adviceType)) {
                    break;
                }

                if (!HasResearchedTech(TechID.CONSTRUCTION_MEDIEVAL)) {
                    break;
                }

                // In SCENARIO_B the workshop upgrade advice is never added or removed here.
                if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_B) {
                    break;
                }

                if (ageBuildingCountDict[Age.LEVEL_2][BuildingID.Workshop] > 0) {
                    RemoveAdvice(adviceType, true);
                } else {
                    UpdateAdvice(adviceType);
                }
            break;
            
            case AdviceType.GENERATE_ENERGY_L2:
                if (HasCompletedAdvice(adviceType)) {
                    break;
                }

                // Does nothing until a level-2 residence exists. After ENERGY_L2 has been
                // produced, it raises UPGRADE_WORKSHOP directly and completes.
                if (ageBuildingCountDict[Age.LEVEL_2][BuildingID.Residence] > 0) {
                    if (HasProducedItem(ItemID.ENERGY_L2)) {
                        UpdateAdvice(AdviceType.UPGRADE_WORKSHOP);
                        RemoveAdvice(adviceType, true);
                    } else {
                        UpdateAdvice(adviceType);
                    }
                }
            break;
            
            case AdviceType.GENERATE_IRON:
                if (HasCompletedAdvice(adviceType)) {
                    break;
                }

                // The iron advice waits until ore or coal has been produced, and it completes once
                // iron itself has been produced.
                if (HasProducedItem(ItemID.IRON_ORE) || HasProducedItem(ItemID.COAL)) {
                    if (HasProducedItem(ItemID.IRON)) {
                        RemoveAdvice(adviceType, true);
                    } else {
                        UpdateAdvice(adviceType);
                    }
                }
            break;
            
            case AdviceType.NO_RESIDENCES:
                // After the first residence, the well advice is checked before the residence
                // advice is dropped.
                if (buildingCountDict[BuildingID.Residence] == 0) {
                    UpdateAdvice(adviceType);
                } else {
                    CheckAdvice(AdviceType.NO_WELL);
                    RemoveAdvice(adviceType, false);
                }
            break;
            
            case AdviceType.FORESTRY_NO_TILES:
                // Collects every forestry whose priority layers list is empty, walking the list
                // from the end.
                inactiveForestries.Clear();
                int c = buildingsDict[BuildingID.Forestry].Count;
                while (c-- > 0) {
                    if (buildingsDict[BuildingID.Forestry][c].priorityLayersData.GetLayers().Count == 0) {
                        inactiveForestries.Add(buildingsDict[BuildingID.Forestry][c]);
                    }
                }
                if (inactiveForestries.Count > 0) {
                    UpdateAdvice(adviceType, inactiveForestries);
                } else {
                    RemoveAdvice(adviceType, false);
                }
            break;
            
            case AdviceType.FIND_COAL:
                // Shown only when no coal has been produced and the territory holds no surface
                // coal and no mountain coal mine. Otherwise the advice is removed without
                // completing, so it can come back, and the mining advices are checked.
                if (!HasProducedItem(ItemID.COAL) 
                    && availableNaturalResourceCount[NaturalResourceID.COAL] == 0
                    && availableMountainNaturalResourceMinesDict[NaturalResourceID.COAL].Count == 0
                    ) {
                    UpdateAdvice(adviceType);
                } else {
                    CheckAdvice(AdviceType.MINE_COAL);
                    RemoveAdvice(adviceType);
                    CheckAdvice(AdviceType.RESEARCH_MINING_1);
                }
            break;
            
            case AdviceType.CREATE_FUEL:
                // Either charcoal or coal counts as fuel.
                if (!HasProducedItem(ItemID.CHARCOAL) && !HasProducedItem(ItemID.COAL)) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, false);
                }
            break;
            
            case AdviceType.FIND_IRON_ORE:
                int availableNaturalResource;
                List<MountainNaturalResourceMine> availableMountainNaturalResourceMines;
                // Here the lookups use TryGetValue, so a missing IRON_ORE key makes the condition
                // false and leads to the else branch.
                if (!HasProducedItem(ItemID.IRON_ORE) 
                    && availableNaturalResourceCount.TryGetValue(NaturalResourceID.IRON_ORE, out availableNaturalResource)
                    && availableNaturalResource == 0
                    && availableMountainNaturalResourceMinesDict.TryGetValue(NaturalResourceID.IRON_ORE, out availableMountainNaturalResourceMines)
                    && availableMountainNaturalResourceMines.Count == 0
                    ) {
                    UpdateAdvice(adviceType);
                } else {
                    CheckAdvice(AdviceType.MINE_IRON_ORE);
                    RemoveAdvice(adviceType);
                    CheckAdvice(AdviceType.RESEARCH_MINING_1);
                }
            break;
            
            case AdviceType.MINE_COAL:
                // Shown only after MINING_1 is researched and before any coal is produced, and
                // only while some coal is reachable on the surface or in a mountain mine.
                if (!HasProducedItem(ItemID.COAL) && HasResearchedTech(TechID.MINING_1)) {
                    if (availableNaturalResourceCount[NaturalResourceID.COAL] > 0 || availableMountainNaturalResourceMinesDict[NaturalResourceID.COAL].Count > 0) {
                        UpdateAdvice(adviceType);
                    } else {
                        RemoveAdvice(adviceType);
                    }
                } else {
                    RemoveAdvice(adviceType);
                }
            break;
            
            case AdviceType.MINE_IRON_ORE:
                // Same rule as MINE_COAL, using TryGetValue lookups. Every path that removes this
                // advice checks the blast furnace advice first.
                if (!HasProducedItem(ItemID.IRON_ORE) && HasResearchedTech(TechID.MINING_1)) {
                    List<MountainNaturalResourceMine> availableMountainIronMines;
                    if (
                        (availableNaturalResourceCount.TryGetValue(NaturalResourceID.IRON_ORE, out availableNaturalResource) && availableNaturalResource > 0) 
                        || (availableMountainNaturalResourceMinesDict.TryGetValue(NaturalResourceID.IRON_ORE, out availableMountainIronMines) && availableMountainIronMines.Count > 0)
                        ) {
                        UpdateAdvice(adviceType);
                    } else {
                        CheckAdvice(AdviceType.BUILD_BLAST_FURNACE);
                        RemoveAdvice(adviceType);
                    }
                } else {
                    CheckAdvice(AdviceType.BUILD_BLAST_FURNACE);
                    RemoveAdvice(adviceType);
                }
            break;
            
            case AdviceType.BUILD_BLAST_FURNACE:
                // Shown once both ore and coal have been produced and no blast furnace exists yet.
                if (HasProducedItem(ItemID.IRON_ORE) && HasProducedItem(ItemID.COAL) && buildingCountDict[BuildingID.Blast_Furnace] == 0) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, false);
                }
            break;
            
            case AdviceType.NO_WELL:
                // A missing Well key, or any existing well, removes this advice.
                if (buildingsDict.TryGetValue(BuildingID.Well, out var _wells) && _wells.Count == 0) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, false);
                }
                break;
            
            // The braces give harbours its own scope. When as many land masses are discovered as
            // the floor has, the case exits without adding or removing anything.
            case AdviceType.BUILD_HARBOUR: {
                if (discoveredLandMasses.Count >= Game.instance.floorData.landMasses.Count) {
                    break;
                }

                if (buildingsDict.TryGetValue(BuildingID.Harbour, out List<Building> harbours) 
                    && harbours.Count == buildingsConstructionDict[BuildingID.Harbour].Count
                    && harbours.Count <= 1
                    ) {
                    UpdateAdvice(adviceType);
                } else {
                    // The boat advice is checked only after the harbour advice is dropped.
                    RemoveAdvice(adviceType, false);
                    CheckAdvice(AdviceType.BUILD_BOAT);
                }
            }
            break;
            
            case AdviceType.BUILD_BOAT:
                // Boats still under construction do not count as built.
                if (me.boats.FindAll(_boat => _boat.state != Boat.State.UNDER_CONSTRUCTION).Count == 0) {
                    // The break skips the completion below while no finished boat exists.
                    UpdateAdvice(adviceType);
                    break;
                } 

                // Completing the boat advice moves the chain on to colony provisions.
                RemoveAdvice(adviceType, true);
                CheckAdvice(AdviceType.COLLECT_COLONY_PROVISIONS);
            break;
            
            case AdviceType.COLLECT_COLONY_PROVISIONS:
                bool hasProvisionsReady = false;
                // Any one port with ready provisions is enough. Ports whose portExpeditionData is
                // null are skipped.
                foreach (Building port in ports) {
                    if (port.portExpeditionData != null && port.portExpeditionData.AreProvisionsReady()) {
                        hasProvisionsReady = true;
                        break;
                    }
                }
                if (!hasProvisionsReady) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, true);
                    CheckAdvice(AdviceType.ASSIGN_COLONY_BOAT);
                }
            break;
            
            case AdviceType.ASSIGN_COLONY_BOAT:
                bool hasColonyBoat = false;
                // One TransportBoat flagged isColonyShip is enough to move on to the trade route
                // advice.
                foreach (Boat boat in boats) {
                    if (boat is TransportBoat && (boat as TransportBoat).isColonyShip) {
                        hasColonyBoat = true;
                        break;
                    }
                }

                if (!hasColonyBoat) {
                    UpdateAdvice(adviceType);
                    break;
                }
                RemoveAdvice(adviceType, true);
                CheckAdvice(AdviceType.FIRST_TRADE_ROUTE);
            break;

            case AdviceType.FIRST_TRADE_ROUTE:
                 bool hasTwoStops = false;
                foreach (Boat boat in boats) {
                    // A transport boat with two or more vehicle stops counts as a first trade
                    // route, and this advice completes.
                    if (boat is TransportBoat && (boat as TransportBoat).vehicleStops.Count >= 2) {
                        hasTwoStops = true;
                        break;
                    }
                }

                if (hasTwoStops) {
                    RemoveAdvice(adviceType, true);
                } else {
                    UpdateAdvice(adviceType);
                }
                break;

            case AdviceType.CHECK_MAP:
                // This case and the two other CHECK_ cases read flags saved on ProjectRomeUser.me
                // by the Register methods below. The removal does not complete them, so the flag
                // alone decides whether they show.
                if (!ProjectRomeUser.me.hasCheckedMap) {
                    UpdateAdvice(AdviceType.CHECK_MAP);
                } else {
                    RemoveAdvice(AdviceType.CHECK_MAP, false);
                }
            break;

            case AdviceType.CHECK_PRIORTY_LUMBERJACK:
                if (!ProjectRomeUser.me.hasCheckedPriorityLumberjack) {
                    UpdateAdvice(AdviceType.CHECK_PRIORTY_LUMBERJACK);
                } else {
                    RemoveAdvice(AdviceType.CHECK_PRIORTY_LUMBERJACK, false);
                }
            break;

            case AdviceType.CHECK_BLOCKED_ROADS:
                // Shown at 5 or more blocked roads, for example 5 shows it and 4 removes it.
                if (blockedRoadsCount >= 5) {
                    UpdateAdvice(AdviceType.CHECK_BLOCKED_ROADS);
                } else {
                    RemoveAdvice(AdviceType.CHECK_BLOCKED_ROADS, false);
                }
            break;

            case AdviceType.CHECK_MARKET_PANEL:
                if (!ProjectRomeUser.me.hasCheckedMarketPanel) {
                    UpdateAdvice(AdviceType.CHECK_MARKET_PANEL);
                } else {
                    RemoveAdvice(AdviceType.CHECK_MARKET_PANEL, false);
                }
            break;
            
            case AdviceType.BUILD_SPACE_PORT:
                // Follows the same rule as the harbour advice, using Space_Port counts. When the
                // advice is dropped, the market panel advice is checked.
                if (buildingsDict[BuildingID.Space_Port].Count == buildingsConstructionDict[BuildingID.Space_Port].Count
                    && buildingsDict[BuildingID.Space_Port].Count <= 1
                ) {
                    UpdateAdvice(adviceType);
                } else {
                    RemoveAdvice(adviceType, false);
                    CheckAdvice(AdviceType.CHECK_MARKET_PANEL);
                }
            break;
            
            // These three advice types are accepted but change nothing here.
            case AdviceType.ROAD_CARRIER_WAITING:
            break;
            
            case AdviceType.PRODUCTION_RESOURCES_SLOW:
            break;
            
            case AdviceType.WORKSHOP_IDLE:
            break;
        }
    }

    /// <summary>
    /// The first call for a type creates a PlayerAdviceItem and stores it both in
    /// currentAdviceItemsDict, for lookup, and in currentAdviceItems, which keeps order. It emits
    /// "meAdviceChanged" only on creation, while later calls just refresh the existing item.
    /// </summary>
    private void UpdateAdvice(AdviceType adviceType, List<Entity> entities = null, int targetCount = -1) {
        // This guard matters because some cases call UpdateAdvice for a different type than the
        // one they test, bypassing that type's completed check.
        if (completedAdviceHash.Contains(adviceType)) {
            return;
        }

        PlayerAdviceItem playerAdviceItem;
        if (currentAdviceItemsDict.TryGetValue(adviceType, out playerAdviceItem)) {
            playerAdviceItem.Update(entities, targetCount);
        } else {
            playerAdviceItem = new PlayerAdviceItem();
            playerAdviceItem.OnCreate(adviceType, entities);
            
            currentAdviceItemsDict[adviceType] = playerAdviceItem;
            currentAdviceItems.Add(playerAdviceItem);

            GameEventAggregator.Emit("meAdviceChanged");
        }
    }

    /// <summary>
    /// Removes the item from both the dictionary and the list so the two stay in sync. Completion
    /// is recorded only when the advice is currently shown; for an absent type, isComplete is
    /// ignored and no event is emitted.
    /// </summary>
    private void RemoveAdvice(AdviceType adviceType, bool isComplete = false) {
        if (currentAdviceItemsDict.ContainsKey(adviceType)) {
            PlayerAdviceItem playerAdviceItem = currentAdviceItemsDict[adviceType];
            currentAdviceItemsDict.Remove(adviceType);
            currentAdviceItems.Remove(playerAdviceItem);
            if (isComplete) {
                completedAdviceHash.Add(adviceType);
            }

            GameEventAggregator.Emit("meAdviceChanged");
        }
    }

    private bool HasCompletedAdvice(AdviceType adviceType) {
        return completedAdviceHash.Contains(adviceType);
    }

    /// <summary>
    /// Uids come from a counter that only increases, so a removed block's uid is not handed out
    /// again by this method.
    /// </summary>
    public TrainSignalBlock CreateTrainSignalBlock() {
        TrainSignalBlock trainSignalBlock = new TrainSignalBlock();
        trainSignalBlock.uid = currentTrainSignalUId++;
        trainSignals.Add(trainSignalBlock);

        return trainSignalBlock;
    }

    public void RemoveTrainSignalBlock(TrainSignalBlock trainSignalBlock) {
        trainSignals.Remove(trainSignalBlock);
    }

    /// <summary>
    /// Linear search by uid. Returns null when no block matches.
    /// </summary>
    public TrainSignalBlock GetTrainSignalBlock(int uid) {
        foreach (TrainSignalBlock trainSignalBlock in trainSignals) {
            if (trainSignalBlock.uid == uid) {
                return trainSignalBlock;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates the AI2 logic only once; later calls return without change.
    /// </summary>
    public void CreateAI(ScenarioPlayer scenarioPlayer) {
        if (ai2 != null) {
            return;
        }
        ai2 = new AI2LogicData();
        ai2.OnCreation(this);
    }

    public void RemoveAI() {
    }

    /// <summary>
    /// Turns the integer into an Action and runs the matching step. Values with no case do nothing,
    /// and the method returns true in every case. AI2_Process_Job calls ai2 directly, so it needs
    /// CreateAI to have run first.
    /// </summary>
    public bool ProcessAction(int action) {
        Action checkAction = (Action) action;
        
        switch (checkAction) {
            case Action.AI2_Process_Job:
                ai2.ProcessJob();
            break;
            
            case Action.Process_Item_History:
                ProcessItemQuantityHistory();
            break;
            
            case Action.Check_Notification_Expirations:
                CheckNotificationExpirations();
            break;
            
            case Action.Game_Time_Up:
                RegisterDefeat(null, null);
            break;
            
            case Action.Recheck_Item_Exports:
                DoRecheckAllItemExports();
            break;
            
            case Action.Calculate_Global_Productivity:
                CalculateGlobalProductivity();
            break;
            
            case Action.Process_Cash_Money_Records:
                ProcessCashMoneyRecords();
            break;
            
            case Action.Check_Advice:
                CheckNextAdvice();
            break;
            
            case Action.Process_Item_Rates_History:
                ProcessItemRateHistory();
            break;
            
            case Action.Check_Market_Contracts:
                Game.instance.marketData.CheckContracts();
            break;

            case Action.Recheck_Victory_Conditions:
                Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.None);
            break;
        }

        return true;
    }

    /// <summary>
    /// Applies a +1 change to every counter on the tile, then records its coordinate. The hash set
    /// keeps the coordinate list free of duplicates, but the counters change whether or not the
    /// coordinate was new.
    /// </summary>
    public void ProcessGainedTile(FloorTile gainedFloorTile) {
        ProcessChangedTile(gainedFloorTile, 1);
        if (ccOwnedTileCoordsHash.Add(gainedFloorTile.coord)) {
            ccOwnedTileCoords.Add(gainedFloorTile.coord);
        }
    }

    /// <summary>
    /// The -1 mirror of ProcessGainedTile; the coordinate leaves the list only if the hash set held
    /// it.
    /// </summary>
    public void ProcessLostTile(FloorTile lostFloorTile) {
        ProcessChangedTile(lostFloorTile, -1);
        if (ccOwnedTileCoordsHash.Remove(lostFloorTile.coord)) {
            ccOwnedTileCoords.Remove(lostFloorTile.coord);
        }
    }

    // change is either 1 (gained) or -1 (lost)
    private void ProcessChangedTile(FloorTile floorTile, int change) {
        // Walks the tile's layers from the last index down and applies change to each counter that
        // a layer feeds.
        int i = floorTile.layers.Count;

        while (i-- > 0) {
            FloorTileLayer checkLayer = floorTile.layers[i];

            // Only fertile LAND layers count toward availableFertileLayersCount.
            if (checkLayer.type == FloorTileLayer.Type.LAND && checkLayer.IsFertile()) {
                availableFertileLayersCount += change;
            }
            
            if (checkLayer.occupier != null) {
                Flora flora = checkLayer.occupier as Flora;
                if (flora != null) {
                    var floraId = flora.typeId;
                    // A flora type seen for the first time gets change as its count, so losing a
                    // tile with an unseen type gives -1.
                    if (floraAvailableCountDict.TryGetValue(floraId, out int currentFloraCount)) {
                        floraAvailableCountDict[floraId] = currentFloraCount + change;
                    } else {
                        floraAvailableCountDict[floraId] = change;
                    }

                    Tree checkTree = checkLayer.occupier as Tree;
                    if (checkTree != null) {
                        // Trees also move the total tree count, which refreshes the tree alert.
                        // Grown trees also move availableGrownTreeCount and prompt idle
                        // lumberjacks to look again.
                        ChangeTreeCount(change);

                        if (checkTree.state == Tree.State.GROWN) {
                            availableGrownTreeCount += change;
                            CheckAllLumberjacks();
                        }
                    }
                } else {
                    NaturalResource naturalResource;
                    // Only resources with a groupId above -1 are counted. A gained group id enters
                    // the hash set once, and the parallel list is extended only when the set
                    // accepts it.
                    if (checkLayer.HasOccupier(out naturalResource) && naturalResource.groupId > -1) {
                        if (change > 0) {
                            // if we're adding natural resource, add new group id
                            if (availableNaturalResourceGroupIdsHashDict[naturalResource.typeId].Add(naturalResource.groupId)) {
                                availableNaturalResourceGroupBuildingUIdsDict[naturalResource.typeId].Add(naturalResource.groupId);
                            }
                            
                            NaturalResourceGroup naturalResourceGroup;
                            if (Game.instance.naturalResourceGroupDict.TryGetValue(naturalResource.groupId, out naturalResourceGroup)) {
                                // The notification is created for every gained layer whose group
                                // is in naturalResourceGroupDict, not just the first one.
                                CreateNaturalResourceGroupAvailableNotification(naturalResourceGroup);
                            }
                        }

                        // Moves the count by the resource amount in the direction of change; for
                        // example, losing a layer holding 30 lowers the count by 30. Surface
                        // miners that target this type then recheck their idle workers.
                        availableNaturalResourceCount[naturalResource.typeId] += naturalResource.amount * change;
                        foreach (BuildingID buildingId in Game.instance.codex.surfaceMinerBuildings) {
                            int i2 = buildingsDict[buildingId].Count;
                            while (i2-- > 0) {
                                if (buildingsDict[buildingId][i2].productionData.targetNaturalResourceTypeId == naturalResource.typeId) {
                                    buildingsDict[buildingId][i2].CheckForIdleWorkerUnits();
                                }
                            }
                        }
                    } else {
                        MountainNaturalResourceMine mountainNaturalResourceMine;
                        // A mountain mine is counted only through its main base layer, so a mine
                        // covering several layers is added or removed once.
                        if (checkLayer.HasOccupier(out mountainNaturalResourceMine) && mountainNaturalResourceMine.occupierData.mainBaseLayer == checkLayer) {
                            if (change > 0) {
                                availableMountainNaturalResourceMinesDict[mountainNaturalResourceMine.naturalResourceTypeId].Add(mountainNaturalResourceMine);
                                CreateMountainNaturalResourceMineAvailableNotification(mountainNaturalResourceMine);
                            } else {
                                availableMountainNaturalResourceMinesDict[mountainNaturalResourceMine.naturalResourceTypeId].Remove(mountainNaturalResourceMine);
                            }

                            if (ai != null) {
                                ai.AddAvailableMountainNaturalResourceMine(mountainNaturalResourceMine);
                            }
                        }
                    }
                }

                // Must come before EnvironmentOccupiers because it checks its underlying layer for a Runestone
                Runestone runestone;
                if (checkLayer.HasOccupier(out runestone)) {
                    Debug.LogFormat("runestone layer check - layer: {0}", checkLayer);
                    runestone.RecheckControllingPlayer();
                }
            }

       
            // Assumes the water content is the first environment occupier. A gained tile adds it
            // to availableFish and a lost tile removes it.
            if (checkLayer.type == FloorTileLayer.Type.WATER && checkLayer.HasEnvironmentOccupier(EntityInfo.Type.WATER_CONTENT)) {
                WaterContent waterContent = checkLayer.environmentOccupiers[0] as WaterContent;
                if (change > 0) {
                    availableFish.Add(waterContent);
                }
                else {
                    availableFish.Remove(waterContent);
                }
            }

            CrashedColonyShip crashedColonyShip;
            // A crashed colony ship with no recovering player is claimed by this player, and a
            // notification is created.
            if (checkLayer.HasOccupier(out crashedColonyShip) && crashedColonyShip.recoveringPlayer == null) {
                crashedColonyShip.OnRecovered(this);
                CreateRecoveredCrashedColonyShipNotification(crashedColonyShip);
            }
        }

        // The AI is told about the tile once, after all layers are handled; only exactly 1 or -1
        // reaches it.
        if (change == 1) {
            // Territory gained.
            if (ai2 != null) {
                ai2.OnTerritoryGain(floorTile);
            }
        } else if (change == -1) {
            // Territory lost.
            if (ai2 != null) {
                ai2.OnTerritoryLost(floorTile);
            }
        }
    }

    /// <summary>
    /// Updates the planted, total and per-flora counts. It then gives the tree to the
    /// proximity-boost building that targets its coordinate, choosing the one with the largest
    /// boost. On equal boosts the first building found keeps the tree. The borrowed building list
    /// must go back through ReusableData.Release after use.
    /// </summary>
    public void OnTreePlanted(Flora tree) {
        treesPlantedCount++;
        ChangeTreeCount(1);

        var floraId = tree.typeId;
        int floraCount;
        if (floraAvailableCountDict.TryGetValue(floraId, out floraCount)) {
            floraAvailableCountDict[floraId] = floraCount + 1;
        } else {
            floraAvailableCountDict[floraId] = 1;
        }

        List<Building> proximityBoostBuildings = ReusableData.GetBuildingList();
        GetProximityBoostBuildings(proximityBoostBuildings);

        BuildingProximityBoostData buildingProximityBoostData = null;

        foreach (Building proximityBoostBuilding in proximityBoostBuildings) {
            BuildingProximityBoostData checkBuildingProximityBoostData = proximityBoostBuilding.GetDataComponent<BuildingProximityBoostData>(EntityDataComponent.TypeID.Building_Proximity_Boost);
            if (checkBuildingProximityBoostData != null && checkBuildingProximityBoostData.targetCoordHash.Contains(tree.occupierData.mainBaseLayer.coord)) {
                if (buildingProximityBoostData == null || checkBuildingProximityBoostData.GetInfo().boost > buildingProximityBoostData.GetInfo().boost) {
                    buildingProximityBoostData = checkBuildingProximityBoostData;
                }
            }
        }

        if (buildingProximityBoostData != null) {
            buildingProximityBoostData.AddTargetEntity(tree, true);
        }

        ReusableData.Release(proximityBoostBuildings);   

        // Planting a Large_Snowbot rechecks the matching victory condition.
        if (floraId == FloraID.Large_Snowbot) {
            Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Build_Large_Snowbots);
        }

        if (IsMe()) {
            GameEventAggregator.Emit("meTreePlanted");
        }
    }

    /// <summary>
    /// Every change to the tree count goes through here so the tree alert stays current.
    /// </summary>
    private void ChangeTreeCount(int change) {
        availableTreeCount += change;
        ProcessAvailableTreesAlert();
    }

    /// <summary>
    /// availableTreeCount drops only if this player owns the tree's tile, while
    /// availableGrownTreeCount always drops by one. Every forestry then gets a forced idle check.
    /// </summary>
    public void OnTreeChopped(Tree tree) {
        if (tree.occupierData.mainBaseLayer.parentTile.owner == this) {
            availableTreeCount -= 1;
        }

        availableGrownTreeCount -= 1;
        foreach (Building forestryBuilding in buildingsDict[BuildingID.Forestry]) {
            forestryBuilding.ForceWorkerIdleCheck();
        }
        ProcessAvailableTreesAlert();
        if (IsMe()) {
            GameEventAggregator.Emit("meTreeCountChanged");
        }
    }

    /// <summary>
    /// Gathers lumberjack huts whose worker exists and is asleep, sorts them, and forces an idle
    /// check on each, starting from the end of the sorted list. The grown-tree count rises only
    /// after that.
    /// </summary>
    public void OnTreeGrown(Tree tree) {
        // Hmm. This could cause a framerate dip right after a forest is grown, if sleeping Lumberjacks are in that area, since force HasJob must do some work.
        List<Building> candidateBuildings = ReusableData.GetBuildingList();
        int i = buildingsDict[BuildingID.Lumberjack_Hut].Count;
        while (i-- > 0) {
            Building building = buildingsDict[BuildingID.Lumberjack_Hut][i];
            Unit worker = building.GetWorkerUnit();
            if (worker == null) {
                continue;
            }
            if (!worker.isSleeping) {
                continue;
            }
            candidateBuildings.Add(building);
        }
        candidateBuildings.Sort((Building b1, Building b2) => {
            float b1Distance = FloorIntVector2.VeryCheapDistance(b1.occupierData.mainBaseLayer.coord, tree.occupierData.mainBaseLayer.coord);
            float b2Distance = FloorIntVector2.VeryCheapDistance(b1.occupierData.mainBaseLayer.coord, tree.occupierData.mainBaseLayer.coord); // Yes, b1 is correct.
            if (b1Distance < b2Distance) {
                return -1;
            }
            if (b1Distance < b2Distance) {
                return -1;
            }
            return b1.uid.CompareTo(b2.uid);
        });
        i = candidateBuildings.Count;
        while (i-- > 0) {
            candidateBuildings[i].ForceWorkerIdleCheck();
        }
        ReusableData.Release(candidateBuildings);

        availableGrownTreeCount++;
        if (IsMe()) {
            GameEventAggregator.Emit("meTreeCountChanged");
        }
    }

    /// <summary>
    /// Only lumberjack huts that are idle are forced to check again.
    /// </summary>
    private void CheckAllLumberjacks() {
        int i = buildingsDict[BuildingID.Lumberjack_Hut].Count;
        while (i-- > 0) {
            if (buildingsDict[BuildingID.Lumberjack_Hut][i].IsIdle()) {
                buildingsDict[BuildingID.Lumberjack_Hut][i].ForceIdleCheck();
            }
        }
    }

    /// <summary>
    /// Subtracts the harvested amount from both the available and the visible counts and clamps
    /// each at zero. For example, available 5 and change 8 gives -3, which is stored as 0.
    /// </summary>
    public void OnHarvestNaturalResourceCount(NaturalResourceID naturalResourceTypeId, int change) {
        availableNaturalResourceCount[naturalResourceTypeId] = availableNaturalResourceCount[naturalResourceTypeId] - change;
        if (availableNaturalResourceCount[naturalResourceTypeId] < 0) {
            availableNaturalResourceCount[naturalResourceTypeId] = 0;
        }
        visibleNaturalResourceCount[naturalResourceTypeId] = visibleNaturalResourceCount[naturalResourceTypeId] - change;
        if (visibleNaturalResourceCount[naturalResourceTypeId] < 0) {
            visibleNaturalResourceCount[naturalResourceTypeId] = 0;
        }
        ProcessAvailableStoneAlert();
    }

    /// <summary>
    /// Removes the destroyed resource's main layer from the priority layers of every surface miner
    /// that has priority data.
    /// </summary>
    public void OnNaturalResourceDestroyed(NaturalResource naturalResource) {
        foreach (BuildingID buildingId in Game.instance.codex.surfaceMinerBuildings) {
            foreach (Building building in buildingsDict[buildingId]) {
                if (building.priorityLayersData != null) {
                    building.priorityLayersData.TryRemovePriorityLayer(naturalResource.occupierData.mainBaseLayer);
                }
            }
        }
    }

    /// <summary>
    /// Only the local player gets the alert. It shows at 10 or fewer trees, one more than the
    /// TREE_COUNT advice threshold.
    /// </summary>
    public void ProcessAvailableTreesAlert() {
        if (!IsMe()) {
            return;
        }
        GameUI.instance.notificationsPanelUI.ToggleTreeAlert((availableTreeCount <= 10), availableTreeCount);
    }

    /// <summary>
    /// The alert stays hidden while any shaft mine targets STONE. The break leaves only the inner
    /// loop, but the flag is already set.
    /// </summary>
    public void ProcessAvailableStoneAlert() {
        if (!IsMe()) {
            return;
        }
        bool isAvailableToConstruct = false;
        foreach (BuildingID mineBuildingId in Game.instance.codex.shaftMinerBuildings) {
            foreach (Building mine in buildingsDict[mineBuildingId]) {
                if (mine.productionData.targetNaturalResourceTypeId == NaturalResourceID.STONE) {
                    isAvailableToConstruct = true;
                    break;
                }
            }
        }
        // Counts stone in the ground plus stone held as items. The alert shows at 20 or less when
        // no stone shaft mine exists; for example, 12 in the ground plus 5 held gives 17, which
        // shows it.
        int stoneQuantity = availableNaturalResourceCount[NaturalResourceID.STONE] + itemQuantityDict[ItemID.STONE];
        GameUI.instance.notificationsPanelUI.ToggleStoneAlert(!isAvailableToConstruct && !(stoneQuantity > 20), stoneQuantity);
    }

    public void UpdateBlockedTrain(Train train, bool isBlocked) {
    }

	/// <summary>
	/// The flag is only set here and is read back by GetHasManuallyDestroyedItem.
	/// </summary>
	public void RegisterManualItemDestruction() {
		hasManuallyDestroyedItem = true;
	}

	public bool GetHasManuallyDestroyedItem() {
		return hasManuallyDestroyedItem;
	}

    /// <summary>
    /// These three methods save a persisted flag to the user profile and clear the flag that
    /// controls showing the overlay for this session.
    /// </summary>
    public void RegisterWatchtowerUpgradeSeen() {
        ProjectRomeUser.me.hasSeenOverlayWatchtowerUpgrade = true;
        ProjectRomeUser.me.Save();
        shouldShowOverlayWatchtowerUpgrade = false;
    }

    public void RegisterSurfaceMineUpgradeSeen() {
        ProjectRomeUser.me.hasSeenOverlaySurfaceMineUpgrade = true;
        ProjectRomeUser.me.Save();
        shouldShowOverlaySurfaceMineUpgrade = false;
    }

    public void RegisterShaftMineUnlockSeen() {
        ProjectRomeUser.me.hasSeenOverlayShaftMineUnlock = true;
        ProjectRomeUser.me.Save();
        shouldShowOverlayShaftMineUnlock = false;
    }

    /// <summary>
    /// Unlike the other overlays, the general upgrade overlay has no persisted flag, so only the
    /// session flag is cleared.
    /// </summary>
    public void RegisterGeneralUpgradeSeen() {
        shouldShowOverlayGeneralUpgrade = false;
    }

    /// <summary>
    /// Sets and saves the flag only on the first call, then calls ForceCheckAdvice for CHECK_MAP;
    /// repeat calls do nothing. The next two methods follow the same pattern.
    /// </summary>
    public void RegisterSeenMap() {
        if (!ProjectRomeUser.me.hasCheckedMap) {
            ProjectRomeUser.me.hasCheckedMap = true;
            ProjectRomeUser.me.Save();
            ForceCheckAdvice(AdviceType.CHECK_MAP);
        }
    }
    
    public void RegisterCheckedPriorityLumberjack() {
        if (!ProjectRomeUser.me.hasCheckedPriorityLumberjack) {
            ProjectRomeUser.me.hasCheckedPriorityLumberjack = true;
            ProjectRomeUser.me.Save();
            ForceCheckAdvice(AdviceType.CHECK_PRIORTY_LUMBERJACK);
        }
    }

    public void RegisterSeenMarketPanel() {
        if (!ProjectRomeUser.me.hasCheckedMarketPanel) {
            ProjectRomeUser.me.hasCheckedMarketPanel = true;
            ProjectRomeUser.me.Save();
            ForceCheckAdvice(AdviceType.CHECK_MARKET_PANEL);
        }
    }
    
    /// <summary>
    /// The counter is incremented before use, so each connection gets the next uid.
    /// AssignTransportConnection stores the connection under currentTransportConnectionUId rather
    /// than its own uid, so it has to run right after this assignment.
    /// </summary>
    public void OnCreateTransportConnection(TransportConnection transportConnection) {
        currentTransportConnectionUId++;
        transportConnection.uid = currentTransportConnectionUId;
        AssignTransportConnection(transportConnection);
    
        transportConnections.Add(transportConnection);
    }
    
    /// <summary>
    /// Links a connection to both of its ends. BUILDING_FLAG goes from flag to building or from
    /// building to flag, depending on which end is a flag. BUILDING links two buildings, ROAD links
    /// two flags and also registers both flags on the road, and SEA and TRACK link ports or
    /// stations and also register with the vehicle stop.
    /// </summary>
    private void AssignTransportConnection(TransportConnection transportConnection) {
        switch (transportConnection.type) {
            case TransportConnection.Type.BUILDING_FLAG:
                Flag startFlag = transportConnection.GetStartFlag();
                if (startFlag != null) {
                    startFlag.AddOutgoingTransportConnection(transportConnection);
                    transportConnection.GetEndBuilding().AddIncomingTransportConnection(transportConnection);
                }
                else {
                    Flag endFlag = transportConnection.GetEndFlag();
                    if (endFlag != null) {
                        endFlag.AddIncomingTransportConnection(transportConnection);
                        transportConnection.GetStartBuilding().AddOutgoingTransportConnection(transportConnection);
                    } else {
                        // When neither end is a flag the connection is only logged, but it is
                        // still stored in the uid dictionary below.
                        UnityEngine.Debug.Log("NULL CONNECTION 0??:" + transportConnection);
                    }
                }
            break;
            
            case TransportConnection.Type.BUILDING:
                Building startBuilding = transportConnection.GetStartBuilding();
                Building endBuilding = transportConnection.GetEndBuilding();
                if (startBuilding != null && endBuilding != null) {
                    startBuilding.AddOutgoingTransportConnection(transportConnection);
                    endBuilding.AddIncomingTransportConnection(transportConnection);
                }
                else {
                    UnityEngine.Debug.Log("NULL CONNECTION 1??:" + transportConnection);
                }
            break;
            
            case TransportConnection.Type.ROAD: 
                RoadConnection roadConnection = transportConnection as RoadConnection;
                Flag roadStartFlag = roadConnection.GetStartFlag();
                Flag roadEndFlag = roadConnection.GetEndFlag();
                roadStartFlag.AddOutgoingTransportConnection(roadConnection);
                roadEndFlag.AddIncomingTransportConnection(roadConnection);

                roadConnection.road.AssignTransportConnection(roadStartFlag, roadConnection);
                roadConnection.road.AssignTransportConnection(roadEndFlag, roadConnection);
            break;
            
            case TransportConnection.Type.SEA:
                SeaConnection seaConnection = transportConnection as SeaConnection;
                Building startPort = seaConnection.startPort;
                Building endPort = seaConnection.endPort;
                startPort.AddOutgoingTransportConnection(seaConnection);
                endPort.AddIncomingTransportConnection(seaConnection);

                seaConnection.vehicleStop.AddTransportConnection(seaConnection);
            break;
            
            case TransportConnection.Type.TRACK:
                TrackConnection trackConnection = transportConnection as TrackConnection;
                Building startStation = trackConnection.startStation;
                Building endStation = trackConnection.endStation;
                startStation.AddOutgoingTransportConnection(trackConnection);
                endStation.AddIncomingTransportConnection(trackConnection);

                trackConnection.vehicleStop.AddTransportConnection(trackConnection);
            break;
        }
        transportConnectionUIdDict[currentTransportConnectionUId] = transportConnection;
    }
    
    public TransportConnection GetTransportConnection(int uid) {
        // Returns the default value, null for a reference type, when no connection has that uid.
        return transportConnectionUIdDict.GetValueOrDefault(uid);
    }
}    
