/*
 * Keeps one player's records of land routes, boats, trains, bridges, buildings, production data
 * and item consumption stats in step as these things are added, removed, captured or restored
 * after loading. Each On* callback first updates the player's lists, dictionaries and counters,
 * then triggers follow-up work such as proximity boosts, military placement bans, territory and
 * storage processing. It then raises game events, advice and UI alerts, mostly only when IsMe() is
 * true. The Can* and Get* methods read those same containers and requirement checks without
 * changing them. OnAddBuilding and OnRemoveBuilding must mirror each other so the per-type,
 * per-age, construction and military-ban containers stay consistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Player : ISerialisable {
  //executes after a new land route has been created by the player
  public void OnAddLandRoute(LandRoute landRoute, bool isPostDeserialise = false) {
    // The route is always listed, but when isPostDeserialise is true everything else is skipped:
    // the improver recheck, boost assignment and creation events run only for a route placed
    // during play.
    landRoutes.Add(landRoute);
    if (!isPostDeserialise) {
      // Newly added road layers can change whether road improver buildings have work, so their
      // idle-worker checks are rescheduled before anything else.
      RecheckRoadImprovers();

      // The list is borrowed from the ReusableData pool and must be returned by the Release call
      // at the end of this block once the search is done.
      List<Building> tempBuildingList = ReusableData.GetBuildingList();
      GetProximityBoostBuildings(tempBuildingList);
      BuildingProximityBoostData bestBoost = null;
      // Only one boost building gets the route: the one with the highest boost whose target coords
      // contain any of the route's layers. Because the test is a strict greater-than, a tie keeps
      // the first one found; with boosts of 0.2 and 0.5 both covering the route, the 0.5 building
      // is chosen.
      foreach (Building building in tempBuildingList) {
        BuildingProximityBoostData boostData = building.GetDataComponent<BuildingProximityBoostData>(EntityDataComponent.TypeID.Building_Proximity_Boost);
        if (boostData != null) {
          foreach (FloorTileLayer layer in landRoute.layers) {
            if (boostData.targetCoordHash.Contains(layer.coord)) {
              if (bestBoost == null || boostData.GetInfo().boost > bestBoost.GetInfo().boost) {
                bestBoost = boostData;
              }
            }
          }
        }
      }
      // When no boost building covers any layer of the route, bestBoost stays null and the route
      // gets no boost.
      if (bestBoost != null) {
        bestBoost.AddTargetEntity(landRoute, true);
      }
      ReusableData.Release(tempBuildingList);

      //game events
      if (landRoute.typeId.IsRoad()) {
        // The event delegates are null when nothing has subscribed, so each one is checked before
        // it is invoked.
        if (onRoadCreated != null) {
          onRoadCreated();
        }
      } else if (landRoute.typeId.IsPath()) {
        if (onPathCreated != null) {
          onPathCreated();
        }
      }
    }
  }//end method

  /// <summary>
  /// Placed here to keep all land route processing together. <br/>
  /// executes after a new land route has been destroyed by the player
  /// </summary>
  public void OnDestroyLandRoute(LandRoute landRoute) {
    // Unlike adding a route, removal does not reschedule road improvers or touch proximity boosts;
    // it only updates the list, the animal AI and the local event.
    landRoutes.Remove(landRoute);

    //animals
    if (ai != null) {
      // Only players with an ai instance have animals to tell about the lost route.
      ai.OnPathDestroyed(landRoute);
    }

    //events
    if (IsMe()) {
      //update for the player only
      GameEventAggregator.Emit("meRoadDestroyed");
    }
  }//end method
  // ============================================================

  /// <summary>
  /// checks return of investment of each improver to find out if any roads would
  /// mean an improver would retrieve from the idle queue to the active queue
  /// </summary>
  public void RecheckRoadImprovers() {
    // Each building gets a delay one greater than the one before it, so three road-layer buildings
    // are scheduled at delays 1, 2 and 3 instead of all at the same moment.
    int delayTime = 1;
    foreach (BuildingID buildingTypeId in Game.instance.codex.roadLayerBuildings) {
      // The indexer requires buildingsDict to already hold a list for every type in
      // roadLayerBuildings; a missing key would throw instead of being skipped.
      foreach (Building building in buildingsDict[buildingTypeId]) {
        building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_CHECK_IDLE_WORKER_UNITS, delayTime++);
      }
    }
  }//end method

  /// <summary>
  /// For every building that has priority layers, the given layer is dropped from its priorities,
  /// unless the building is a road improver and the layer is a road or path. A road improver
  /// therefore keeps a road layer, while any other building loses the layer whatever it is.
  /// </summary>
  public void CheckPriorityLayerClearance(FloorTileLayer layer) {
    foreach (Building building in buildings) {
      //check this building uses prioritise tile layer
      if (building.priorityLayersData != null) {
        //check this is not covered by the new road or path
        if (building.GetDataComponent<BuildingProductionRoadImproverData>(EntityDataComponent.TypeID.Building_Production_Road_Improver) == null
            || !layer.IsRoadOrPath()) {
          building.priorityLayersData.TryRemovePriorityLayer(layer);
        }
      }
    }
  }//end method
  // ============================================================


  public bool CanBuildBoat(BoatID boatTypeId) {
    // An unknown boat type, where ToInfo gives null, can never be built; otherwise the answer is
    // exactly the result of the requirement check.
    BoatInfo info = boatTypeId.ToInfo();
    if (info == null) {
      return false;
    }
    if (Requirement.CheckRequirements(this, info.requirements)) {
      return true;
    }
    return false;
  }

  // ======================
  public void OnAddBoat(Boat boat) {
    boats.Add(boat);

    if (IsMe()) {
      // The event and the advice check run only for the local player; the boat is listed for every
      // player.
      GameEventAggregator.Emit("meBoatCreated");
      CheckAdvice(AdviceType.BUILD_BOAT);
    }
  }
  public void OnRemoveBoat(Boat boat) {
    boats.Remove(boat);

    if (IsMe()) {
      GameEventAggregator.Emit("meBoatDestroyed");
      // Losing a boat can change how many boats count as idle, so the local player's idle boat
      // alert is refreshed.
      GameUI.instance.notificationsPanelUI.RefreshIdleBoatAlert();
    }
  }
  public void OnBoatConstructionComplete(Boat boat, Building boatyard) {
    if (IsMe()) {
      GameEventAggregator.Emit("meBoatConstructionComplete");
      CheckAdvice(AdviceType.BUILD_BOAT);
      GameUI.instance.notificationsPanelUI.RefreshIdleBoatAlert();
    }
    // The construction notification is created for every player, while the event, advice and alert
    // refresh are only for the local player.
    CreateBoatConstructionNotification(boat, boatyard);
  }


  public void OnColonyBoatProvisionsReady(Building building) {
    // The provisions notification is made for every player, and the advice is checked only for the
    // local one.
    CreateColonyBoatProvisionsReadyNotification(building);

    if (IsMe()) {
      CheckAdvice(AdviceType.COLLECT_COLONY_PROVISIONS);
    }
  }
  public void OnColonyBoatProvisionsLoaded(Boat boat) {
    if (IsMe()) {
      CheckAdvice(AdviceType.ASSIGN_COLONY_BOAT);
    }
    // The advice check comes before the notification here, the opposite of the order in
    // OnColonyBoatProvisionsReady.
    CreateColonyBoatProvisionsLoadedNotification(boat);
  }
  public void OnColonyBoatProvisionsDelivered(Boat boat) {
    if (IsMe()) {
      CheckAdvice(AdviceType.FIRST_TRADE_ROUTE);
    }
  }
  // ======================


  /// <summary>
  /// transport boats that are in ready state
  /// </summary>
  public void GetIdleBoats(List<TransportBoat> idleBoats) {
    // A boat counts as idle when it is a TransportBoat that is not under construction, is not a
    // colony ship and has fewer than two vehicle stops. A boat with one stop is idle. Results are
    // appended to idleBoats without clearing it, so the caller supplies the list.
    foreach (Boat boat in boats) {
      if (boat is TransportBoat) {
        TransportBoat transportBoat = (boat as TransportBoat);
        if (transportBoat.state != Boat.State.UNDER_CONSTRUCTION && !transportBoat.isColonyShip && transportBoat.vehicleStops.Count < 2) {
          idleBoats.Add(transportBoat);
        }
      }
    }
  }//end method

  /// <summary>
  /// Uses the same idle test as GetIdleBoats without building a list; a change to one test has to
  /// be made in both so the alert count matches the listed boats.
  /// </summary>
  public int GetIdleBoatCount() {
    int count = 0;
    foreach (Boat boat in boats) {
      if (boat is TransportBoat) {
        TransportBoat transportBoat = (boat as TransportBoat);
        if (transportBoat.state != Boat.State.UNDER_CONSTRUCTION && !transportBoat.isColonyShip && transportBoat.vehicleStops.Count < 2) {
          count++;
        }
      }
    }
    return count;
  }//end method
   // ============================================================
   // ============================================================


  // ============================================================

  public bool CanBuildTrain(TrainID trainTypeId) {
    // Same rule as CanBuildBoat: a null info means false, otherwise the requirements decide.
    TrainInfo info = trainTypeId.ToInfo();
    if (info == null) {
      return false;
    }
    if (Requirement.CheckRequirements(this, info.requirements)) {
      return true;
    }
    return false;
  }

  public void OnAddTrain(Train train) {
    trains.Add(train);
    IsMe();
  }
  public void OnRemoveTrain(Train train) {
    // Removing a train can change the idle count, so the local player's idle train alert is
    // refreshed.
    trains.Remove(train);
    if (IsMe()) {
      GameUI.instance.notificationsPanelUI.RefreshIdleTrainAlert();
    }
  }


  /// <summary>
  /// For trains, idle means only fewer than two vehicle stops; there is no construction-state test
  /// as there is for boats. Results are appended to the caller's list.
  /// </summary>
  public void GetIdleTrains(List<Train> idleTrains) {
    foreach (Train train in trains) {
      if (train.vehicleStops.Count < 2) {
        idleTrains.Add(train);
      }
    }
  }//end method

  /// <summary>
  /// Uses the same fewer-than-two-stops test as GetIdleTrains.
  /// </summary>
  public int GetIdleTrainCount() {
    int count = 0;
    foreach (Train train in trains) {
      if (train.vehicleStops.Count < 2) {
        count++;
      }
    }
    return count;
  }//end method


  /// <summary>
  /// Appends every train whose isStuck flag is set; the list is not cleared first.
  /// </summary>
  public void GetStuckTrains(List<Train> stuckTrains) {
    foreach (Train train in trains) {
      if (train.isStuck) {
        stuckTrains.Add(train);
      }
    }
  }//end method

  /// <summary>
  /// Counts with the same isStuck test as GetStuckTrains.
  /// </summary>
  public int GetStuckTrainCount() {
    int count = 0;
    foreach (Train train in trains) {
      if (train.isStuck) {
        count++;
      }
    }
    return count;
  }//end method
  // ============================================================
  // ============================================================


  public void OnAddTrack() {
    //update trains
    foreach (Train train in trains) {
      // Every train the player owns is notified of any new track, not only trains near it.
      train.OnNewTrackOrSignal();
    }
  }

  public void OnChangeTrackSignal() {
    //update trains
    foreach (Train train in trains) {
      // Signal changes use the same per-train callback as new track.
      train.OnNewTrackOrSignal();
    }
  }
  // ============================================================

  public void OnAddBridge(Bridge bridge) {
    // Bridges are only tracked in the list; adding or removing one triggers nothing else here.
    bridges.Add(bridge);
  }
  public void OnDestroyBridge(Bridge bridge) {
    bridges.Remove(bridge);
  }
  // ============================================================

  public bool CanPlaceRoadBridge(RoadBridgeID roadBridgeId) {
    // True exactly when the player meets the requirements of this road bridge type's info.
    RoadBridgeInfo info = roadBridgeId.ToInfo();

    if (Requirement.CheckRequirements(this, info.requirements)) {
      return true;
    }
    return false;
  }//end method
   // ============================================================

  public bool CanPlaceBuilding(BuildingID buildingTypeId, out Age age) {
    // Walks the ages in ageComponentsDict enumeration order and reports the first age whose
    // construction requirements the player meets, setting age to _NONE and returning false when
    // none pass.
    BuildingInfo info = buildingTypeId.ToInfo();

    foreach (KeyValuePair<Age, List<EntityDataComponentInfo>> kvp in info.ageComponentsDict) {
      // Each age in ageComponentsDict is expected to carry construction info, because
      // constructionInfo is used without a null check.
      BuildingConstructionDataInfo constructionInfo = info.GetAgeCompInfo<BuildingConstructionDataInfo>(kvp.Key, EntityDataComponent.TypeID.Building_Construction);
      if (Requirement.CheckRequirements(this, constructionInfo.requirements)) {
        age = kvp.Key;
        return true;
      }
    }

    age = Age._NONE;
    return false;
  }//end method

  public bool CanPlaceBuildingAtAge(BuildingID buildingTypeId, Age age) {
    BuildingInfo info = buildingTypeId.ToInfo();

    // An age with no construction info for this building cannot be placed, so null gives false
    // instead of a requirement check.
    BuildingConstructionDataInfo constructionInfo = info.GetAgeCompInfo<BuildingConstructionDataInfo>(age, EntityDataComponent.TypeID.Building_Construction);
    if (constructionInfo == null) {
      return false;
    }

    if (Requirement.CheckRequirements(this, constructionInfo.requirements)) {
      return true;
    }
    return false;
  }//end method
   // ============


  public Age GetHighestAvailableAgeForBuildingTypeId(BuildingID buildingTypeId) {
    // Ages are tried from 4 down to 0 and the first placeable one is returned. If only ages 1 and
    // 3 pass, the loop fails at 4, returns 3 and never reaches 1.
    for (int i = 4; i >= 0; i--) {
      Age age = (Age)i;
      if (CanPlaceBuildingAtAge(buildingTypeId, age)) {
        return age;
      }
    }
    return Age._NONE;
  }//end method

  public Age GetLowestAgeForBuildingTypeId(BuildingID buildingTypeId) {
    //age 0 is the base age, and age 4 is the last age
    BuildingInfo buildingInfo = buildingTypeId.ToInfo();
    // Unlike GetHighestAvailableAgeForBuildingTypeId, this ignores requirements and returns the
    // lowest age the building type defines at all, scanning 0 up to 4.
    for (int i = 0; i <= 4; i++) {
      if (buildingInfo.HasAge( (Age) i)) {
        return (Age)i;
      }
    }

    return Age._NONE;
  }//end method
   // ============================================================
   // ============================================================

  public void OnAddBuilding(Building building, bool isOnCreation, bool isCaptured) {
    // A duplicate add is logged and ignored so that no count is incremented twice for the same
    // building.
    if (buildings.Contains(building)) {
      Debug.LogError("P[" + gameId.ToString() + "]---- already got this building! " + building);
      return;
    }
    //add to comprehensive data containers
    buildings.Add(building);
    // These four containers and the counts are undone one for one in OnRemoveBuilding. The
    // indexers require entries to already exist for the building's type and age.
    buildingsDict[building.typeId].Add(building);
    buildingCountDict[building.typeId]++;
    ageBuildingCountDict[building.age][building.typeId]++;
    ageBuildingsDict[building.age][building.typeId].Add(building);

    // A building under construction is also tracked per type and in
    // buildingsUnderConstructionCount, which OnRemoveBuilding decrements only if the building is
    // still in that set.
    if (building.state == Building.State.UNDER_CONSTRUCTION) {
      buildingsConstructionDict[building.typeId].Add(building);
      buildingsUnderConstructionCount++;
    }
    if (building.IsUpgrading()) {
      buildingsUpgradeDict[building.typeId].Add(building);
    }

    //if this is the HQ, add a reference to it
    if (building.typeId == BuildingID.Colony_Ship) {
      // The Colony_Ship building type is the one stored as the headquarters reference.
      headquarters = (building as Headquarters);
      // Only on creation do the headquarters' stored items seed the quantity totals, because on
      // load those totals are already saved. The starting items reached both totals through
      // AdjustStoredItem as the storage filled, so each category total already holds the sum of
      // its stacks and is left as it is.
      if (isOnCreation) {
        List<ItemStack> itemStackList = ReusableData.GetItemStackList();
        headquarters.specialStorageData.GetStoredItemStacks(itemStackList);
        // Quantities are assigned rather than added, and the loop runs from the last stack to the
        // first. If two stacks share an item type, the one at the lower index is written last and
        // its quantity is kept.
        int i = itemStackList.Count;
        while (i-- > 0) {
          itemQuantityDict[itemStackList[i].itemTypeId] = itemStackList[i].quantity;
        }
        ReusableData.Release(itemStackList);

        // Territory is processed after the headquarters reference and item quantities are set.
        ProcessAllTerritory();

      }
    }

    //extra
    if (building.IsResidence()) {
      residences.Add(building);
      // residenceCount is a cached copy of the list size and is reset whenever the list changes
      // here or in OnRemoveBuilding.
      residenceCount = residences.Count;
    }
    if (building.IsAttackingMilitaryBuilding()) {
      militaryBuildings.Add(building);
    }
    if (building.portData != null) {
      ports.Add(building);
    }
    if (building.trainStationData != null) {
      trainStations.Add(building);
    }
    // A default FULL production setting is added only for the first building of a type; later
    // buildings reuse it, and removal does not delete it.
    if (!globalBuildingProductionSettings.ContainsKey(building.typeId)) {
      globalBuildingProductionSettings.Add(building.typeId, EntityEnergyConsumptionData.ConsumptionRate.FULL);
    }
    if (building.temporaryStorageData != null) {
      buildingStorageDatas.Add(building.temporaryStorageData);
      // Storage totals are reprocessed each time a storage is added or, in OnRemoveBuilding,
      // removed.
      ProcessBuildingStorages();
    }

    if (building.IsMilitaryBuilding()) {
      militaryBuildingDatas.Add(building.militaryData);
    }

    // Runs only for a newly created or captured building with military data whose info can attack
    // or be attacked, or for the headquarters.
    if ((isOnCreation || isCaptured) && building.militaryData != null) {
      if(building.militaryData.GetInfo().canAttack || building.militaryData.GetInfo().canBeAttacked || building.typeId == BuildingID.Colony_Ship) {
        // Every coord in a square of offsets from -pasteLimit to +pasteLimit is tested, and only
        // those closer than minDistance are banned. With minDistance 2.5, pasteLimit is 3, so 49
        // coords are tested and those whose Distance to the core is below 2.5 are banned.
        float minDistance = Game.instance.codex.globalInfo.militaryBuildingMinimumDistanceFixedAmount;
        int pasteLimit = Mathf.CeilToInt(minDistance);
        FloorIntVector2 coreCoord = building.militaryData.coreLayer.coord;
        FloorIntVector2 tempCoord;
        HashSet<int> buildingUIdHash;
        for (int x = -pasteLimit; x <= pasteLimit; x++) {
          for (int z = -pasteLimit; z <= pasteLimit; z++) {
            tempCoord = coreCoord + new FloorIntVector2(x, z);
            if (FloorIntVector2.Distance(tempCoord, coreCoord) < minDistance) {
              // The coord leaves the available set, and this building's uid joins the coord's set
              // of banning buildings. A coord banned by several buildings keeps a uid for each, so
              // removing one building does not clear the others' bans.
              availableMilitaryCoordHash.Remove(tempCoord);
              if (!bannedMilitaryCoordBuildingUIdDict.TryGetValue(tempCoord, out buildingUIdHash)) {
                buildingUIdHash = bannedMilitaryCoordBuildingUIdDict[tempCoord] = new HashSet<int>();
              }
              buildingUIdHash.Add(building.uid);
            }
          }
        }
      }
    }

    if (building.productionData != null) {
      // Production data is registered per item and category in OnAddProductionData.
      OnAddProductionData(building);
    }

    // Same best-boost search as in OnAddLandRoute, but it tests the building's additional base
    // layers and skips the building itself, since it may be a boost building and would already
    // appear in the list.
    if (isOnCreation) {
      List<Building> tempBuildingList = ReusableData.GetBuildingList();
      GetProximityBoostBuildings(tempBuildingList);
      BuildingProximityBoostData bestBoost = null;
      foreach (Building boostBuilding in tempBuildingList) {
        if (boostBuilding != building) {
          BuildingProximityBoostData boostData = boostBuilding.GetDataComponent<BuildingProximityBoostData>(EntityDataComponent.TypeID.Building_Proximity_Boost);
          if (boostData != null) {
            foreach (FloorTileLayer layer in building.occupierData.additionalBaseLayers) {
              if (boostData.targetCoordHash.Contains(layer.coord)) {
                if (bestBoost == null || boostData.GetInfo().boost > bestBoost.GetInfo().boost) {
                  bestBoost = boostData;
                }
              }
            }
          }
        }
      }
      if (bestBoost != null) {
        bestBoost.AddTargetEntity(building, true);
      }
      ReusableData.Release(tempBuildingList);
    }

    if (building.pierData != null) {
      building.pierData.OnBuildingAdded();
    }

    //recalculate any shared harbours?
    if (isOnCreation && building.typeId.IsHarbour()) {
      // When a new harbour is created, every other harbour recalculates its marker buoy layers;
      // the new harbour itself is skipped.
      foreach (Building buildingA in buildings) {
        if (building != buildingA) {
          if (buildingA.typeId.IsHarbour()) {
            buildingA.portData.RecalculateMarkerBuoyLayers();
          }
        }
      }
    }

    if (isOnCreation) {
      //update for the player only
      if (IsMe()) {
        GameEventAggregator.Emit("meBuildingCreated", building);
      }

      if (ai2 != null) {
        // Only created buildings reach ai2 here; captured and loaded ones do not.
        ai2.OnBuildingCreated(building);
      }
    }

    if (building.typeId.IsShaftMine()) {
      // Any shaft mine added, whether created, captured or loaded, triggers the stone alert check.
      ProcessAvailableStoneAlert();
    }

    //game events
    if (onBuildingCreated != null) {
      onBuildingCreated();
    }
  }
  //end method

  public void OnEnemyBuildingCaptured(Building building) {
    // The previous owner is read before OnAddBuilding and OnCaptured run, and is used for both
    // notifications below.
    Player buildingOwner = building.ownerData.owner;
    // Passing isOnCreation false and isCaptured true applies the military placement bans but skips
    // boost assignment, the harbour recalculation and the creation event.
    OnAddBuilding(building, false, true);
    building.OnCaptured(this);

    if (IsMe()) {
      if (building.IsAttackingMilitaryBuilding()) {
        // The capturing player gets a notification only when it is the local player, and the
        // losing owner gets one only when that owner is local.
        CreateEnemyWatchtowerCapturedNotification(building, buildingOwner);
      }
    }
    if (buildingOwner.IsMe()) {
      if (building.IsAttackingMilitaryBuilding()) {
        buildingOwner.CreateWatchtowerLostNotification(building, this);
      }
    }
  }

  public void OnLoseBuilding(Building building, bool wasDestroyed) {
    // Records are removed in every case; OnLose and the owner clearing run only when the building
    // was destroyed, not when it changed hands.
    OnRemoveBuilding(building);
    if (wasDestroyed) {
      building.OnLose();
      //clear reference to this player, e.g. for pending items not yet claimed.
      building.ownerData.RemoveOwner();
    }
  }

  public void OnRemoveBuilding(Building building) {
    // Remove returns false for a building that is not listed, so a second call for the same
    // building returns before any counter is decremented.
    if (!buildings.Remove(building)) {
      return;
    }

    buildingsDict[building.typeId].Remove(building);
    buildingCountDict[building.typeId]--;
    ageBuildingCountDict[building.age][building.typeId]--;
    ageBuildingsDict[building.age][building.typeId].Remove(building);
    // The Contains check keeps buildingsUnderConstructionCount equal to the total size of the
    // construction sets.
    if (buildingsConstructionDict[building.typeId].Contains(building)) {
      buildingsConstructionDict[building.typeId].Remove(building);
      buildingsUnderConstructionCount--;
    }
    if (buildingsUpgradeDict[building.typeId].Contains(building)) {
      buildingsUpgradeDict[building.typeId].Remove(building);
    }

    //extra
    if (building.IsResidence()) {
      residences.Remove(building);
      residenceCount = residences.Count;
    }
    if (building.IsAttackingMilitaryBuilding()) {
      militaryBuildings.Remove(building);
    }
    if (building.portData != null) {
      ports.Remove(building);
    }
    if (building.trainStationData != null) {
      trainStations.Remove(building);
    }
    if (building.temporaryStorageData != null) {
      buildingStorageDatas.Remove(building.temporaryStorageData);
      ProcessBuildingStorages();
    }

    if (building.IsMilitaryBuilding()) {
      militaryBuildingDatas.Remove(building.militaryData);
    }


    // Unlike OnAddBuilding, this is not limited to attack-capable buildings. It scans the same
    // square of offsets, rechecks each tile and takes this building's uid out of each coord's ban
    // set. A set left empty is dropped, so with two towers banning a coord, removing one keeps the
    // ban held by the other.
    if (building.militaryData != null) {
      int pasteLimit = Mathf.CeilToInt(Game.instance.codex.globalInfo.militaryBuildingMinimumDistanceFixedAmount);
      FloorIntVector2 coreCoord = building.militaryData.coreLayer.coord;
      FloorIntVector2 tempCoord;
      HashSet<int> buildingUIdHash;
      for (int x = -pasteLimit; x <= pasteLimit; x++) {
        for (int z = -pasteLimit; z <= pasteLimit; z++) {
          tempCoord = coreCoord + new FloorIntVector2(x, z);
          RecheckTileForMilitaryAvailability(tempCoord);
          if (bannedMilitaryCoordBuildingUIdDict.TryGetValue(tempCoord, out buildingUIdHash)) {
            if (buildingUIdHash.Remove(building.uid)) {
              if (buildingUIdHash.Count == 0) {
                bannedMilitaryCoordBuildingUIdDict.Remove(tempCoord);
              }
            }
          }
        }
      }
    }


    if (building.isPrioritised) {
      // A prioritised building is deprioritised so the priority state does not keep a removed
      // building.
      DeprioritiseBuilding(building);
    }

    if (ai2 != null) {
      ai2.OnBuildingDestroyed(building);
    }

    GameEventAggregator.Emit("meBuildingDestroyed", building);
    if (IsMe()) {
      // A destroyed building can change which boats count as idle, so the local player's idle boat
      // alert is refreshed.
      GameUI.instance.notificationsPanelUI.RefreshIdleBoatAlert();
    }

    // Losing one of these building types triggers the matching advice check; other types trigger
    // none.
    if (building.typeId == BuildingID.Lumberjack_Hut) {
      CheckAdvice(AdviceType.NO_LUMBERJACK);
    } else if (building.typeId == BuildingID.Workshop) {
      CheckAdvice(AdviceType.NO_WORKSHOP);
    } else if (building.typeId == BuildingID.Residence) {
      CheckAdvice(AdviceType.NO_RESIDENCES);
    } else if (building.typeId == BuildingID.Well) {
      CheckAdvice(AdviceType.NO_WELL);
    } else if (building.typeId == BuildingID.Blast_Furnace) {
      CheckAdvice(AdviceType.BUILD_BLAST_FURNACE);
    }

    if (IsMe() && building.typeId.IsResearchBuilding()) {
      GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();
    }

    // Victory conditions for constructing buildings are rechecked after every removal.
    Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Construct_Building);
  }
  //end method
  // ============================================================

  public void GetCollapsingBuildings(List<Building> collapsingBuildings) {
    // Only building types in the codex attackingBuildings list are scanned, and those buildings
    // must have military data, since IsBurning is called on it directly. Results are appended to
    // the caller's list.
    foreach (BuildingID id in Game.instance.codex.attackingBuildings) {
      List<Building> buildingList;
      if (buildingsDict.TryGetValue(id, out buildingList)) {
        foreach (Building building in buildingList) {
          if (building.militaryData.IsBurning()) {
            collapsingBuildings.Add(building);
          }
        }
      }
    }
  }//end method

  /// <summary>
  /// firstBuilding is set only if it is null on entry, so a caller passing a building keeps it. The
  /// count still includes every burning building.
  /// </summary>
  public int GetCollapsingBuildingCount(ref Building firstBuilding) {
    int count = 0;
    foreach (BuildingID id in Game.instance.codex.attackingBuildings) {
      List<Building> buildingList;
      if (buildingsDict.TryGetValue(id, out buildingList)) {
        foreach (Building building in buildingList) {
          if (building.militaryData.IsBurning()) {
            if (firstBuilding == null) {
              firstBuilding = building;
            }
            count++;
          }
        }
      }
    }
    return count;
  }//end method
  // ============================================================


  public void OnAddProductionData(Building building) {
    // Colony_Ship production data stays out of buildingProductionDatas but is still indexed per
    // produced item and category below.
    if (building.typeId != BuildingID.Colony_Ship) {
      buildingProductionDatas.Add(building.productionData);
    }
    List<ItemStackGroup> producedStackGroups = building.productionData.itemStackGroupsProduced;
    for (int i = 0, iLen = producedStackGroups.Count; i < iLen; i++) {
      for (int j = 0, jLen = producedStackGroups[i].stacks.Count; j < jLen; j++) {
        ItemID itemTypeId = producedStackGroups[i].stacks[j].itemTypeId;
        // Stacks with _UNSPECIFIED_NATURAL_RESOURCE are not indexed, because that id has no single
        // item or category to file them under.
        if (itemTypeId != ItemID._UNSPECIFIED_NATURAL_RESOURCE) {
          itemProductionDatas[itemTypeId].Add(building.productionData);
          itemCategoryProductionDatas[itemTypeId.ToInfo().category].Add(building.productionData);
        }
      }
    }
    // A building whose miscellaneous product is TREES is also listed as a SAPLING producer.
    if (building.productionData.GetInfo().miscCatProduced == Game.MiscellaneousCategory.TREES) {
      itemProductionDatas[ItemID.SAPLING].Add(building.productionData);
    }

    if (IsMe()) {
      // Listeners hear about production changes through the same consumption-changed event.
      GameEventAggregator.Emit("meItemConsumptionBuildingsChanged");
    }
  }//end method

  public void OnRemoveProductionData(Building building) {
    buildingProductionDatas.Remove(building.productionData);

    // Per-item removal walks the keys of optimalItemProductionRates, and each key's item and
    // category lists lose this production data.
    foreach (KeyValuePair<ItemID, float> itemIdAmountPair in building.productionData.optimalItemProductionRates) {
      itemProductionDatas[itemIdAmountPair.Key].Remove(building.productionData);
      itemCategoryProductionDatas[itemIdAmountPair.Key.ToInfo().category].Remove(building.productionData);
    }
  }//end method

  public void OnRemoveProductionItemTypeId(Building building, ItemID itemTypeId) {
    // Used when one item stops being produced, leaving the building's other item registrations in
    // place.
    itemProductionDatas[itemTypeId].Remove(building.productionData);
    itemCategoryProductionDatas[itemTypeId.ToInfo().category].Remove(building.productionData);
  }
  // ============================================================

  //called to update tooltip on item consumption, so the player can see
  //what buildings are using this item and for what purpose
  public void OnAddItemConsumptionStat(Building building, ItemConsumptionStat consumptionStat, bool isPostDes) {
    // A building is keyed by its type id cast to int.
    OnAddItemConsumptionStat((int)building.typeId, consumptionStat, isPostDes);
  }//end method

  //called to update tooltip on item consumption, so the player can see
  //what buildings are using this item and for what purpose
  public void OnAddItemConsumptionStat(RoadBridge roadBridge, ItemConsumptionStat consumptionStat, bool isPostDes) {
    // A road bridge is keyed as 19000 plus its type id, so type id 2 is stored under 19002 in the
    // same int-keyed dictionaries as building type ids.
    OnAddItemConsumptionStat(19000 + (int)roadBridge.typeId, consumptionStat, isPostDes);
  }//end method

  public void OnAddItemConsumptionStat(int entityTypeId, ItemConsumptionStat consumptionStat, bool isPostDes) {
    ItemID itemTypeId = consumptionStat.itemTypeId;
    Item.Category itemCategory = consumptionStat.itemCategory;
    // Stats are stored in three nested levels: item (or category), then source type, then this
    // entity key. Each entity key holds a list of stats, so several buildings of one type add to
    // the same list.
    int hashData = entityTypeId;

    if (itemTypeId != ItemID._NONE) {
      // Nested dictionaries are created on first use, with the source-type comparer on the outer
      // level.
      if (!itemConsumptionStatsDict.ContainsKey(itemTypeId)) {
        itemConsumptionStatsDict[itemTypeId] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>(ItemDemandBaseSourceTypeComparer.instance);
      }
      if (!itemConsumptionStatsDict[itemTypeId].ContainsKey(consumptionStat.sourceType)) {
        itemConsumptionStatsDict[itemTypeId][consumptionStat.sourceType] = new Dictionary<int, List<ItemConsumptionStat>>();
      }

      List<ItemConsumptionStat> consumptionStatList;
      // A second stat for the same item, source type and entity key joins the existing list
      // instead of replacing it.
      if (itemConsumptionStatsDict[itemTypeId][consumptionStat.sourceType].TryGetValue(hashData, out consumptionStatList)) {
        consumptionStatList.Add(consumptionStat);
      } else {
        itemConsumptionStatsDict[itemTypeId][consumptionStat.sourceType][hashData] = new List<ItemConsumptionStat>() { consumptionStat };
      }

      // When isPostDes is true, only the stats are rebuilt; the priority dictionaries and the
      // ordered lists are left untouched.
      if (!isPostDes) {
        if (!itemConsumptionSourceTypePrioritiesDict.ContainsKey(itemTypeId)) {
          Dictionary<ItemDemandBase.SourceType, int> defaultPrioritiesList = new Dictionary<ItemDemandBase.SourceType, int>(ItemDemandBaseSourceTypeComparer.instance);
          // The default source-type priority is the position in the codex list, so a list of A, B,
          // C gives A 0, B 1 and C 2.
          List<ItemDemandBase.SourceType> sourceTypeListOrige = Game.instance.codex.playerInfo.defaultSourceDemandPriorities;
          for (int i = 0; i < sourceTypeListOrige.Count; i++) {
            defaultPrioritiesList.Add(sourceTypeListOrige[i], i);
          }
          itemConsumptionSourceTypePrioritiesDict.Add(itemTypeId, defaultPrioritiesList);
        }
        if (!itemConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemTypeId)) {
          itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>(ItemDemandBaseSourceTypeComparer.instance);
        }
        if (!itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId].ContainsKey(consumptionStat.sourceType)) {
          itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][consumptionStat.sourceType] = new Dictionary<int, int>();
        }
        //only add a new priority level if this is the first of its kind.
        if (!itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][consumptionStat.sourceType].ContainsKey(hashData)) {
          // A new entity key gets one more than the highest priority already stored. Starting from
          // 0 means the first key gets 1, and with keys at 1 and 2 a new key gets 3.
          int highestValue = 0;
          foreach (KeyValuePair<int, int> kvp in itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][consumptionStat.sourceType]) {
            if (kvp.Value > highestValue) {
              highestValue = kvp.Value;
            }
          }
          itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][consumptionStat.sourceType][hashData] = highestValue + 1;

          //if lists are already loaded, then add to the end;
          if (orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemTypeId)
            && orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId].ContainsKey(consumptionStat.sourceType)) {
            // The ordered list is appended to only when it already exists for this item and source
            // type.
            orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][consumptionStat.sourceType].Add(hashData);
          }
        }
      }
    }

    // exact same as above but for category
    if (itemCategory != Item.Category._NONE) {
      // Same steps as the item branch, keyed by category. A stat with both an item and a category
      // is recorded in both structures.
      if (!itemCategoryConsumptionStatsDict.ContainsKey(itemCategory)) {
        itemCategoryConsumptionStatsDict[itemCategory] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>(ItemDemandBaseSourceTypeComparer.instance);
      }
      if (!itemCategoryConsumptionStatsDict[itemCategory].ContainsKey(consumptionStat.sourceType)) {
        itemCategoryConsumptionStatsDict[itemCategory][consumptionStat.sourceType] = new Dictionary<int, List<ItemConsumptionStat>>();
      }

      List<ItemConsumptionStat> consumptionStatList2;
      if (itemCategoryConsumptionStatsDict[itemCategory][consumptionStat.sourceType].TryGetValue(hashData, out consumptionStatList2)) {
        consumptionStatList2.Add(consumptionStat);
      } else {
        itemCategoryConsumptionStatsDict[itemCategory][consumptionStat.sourceType][hashData] = new List<ItemConsumptionStat>() { consumptionStat };
      }

      if (!isPostDes) {
        if (!itemCategoryConsumptionSourceTypePrioritiesDict.ContainsKey(itemCategory)) {
          Dictionary<ItemDemandBase.SourceType, int> defaultPrioritiesList = new Dictionary<ItemDemandBase.SourceType, int>();
          List<ItemDemandBase.SourceType> sourceTypeListOrige = Game.instance.codex.playerInfo.defaultSourceDemandPriorities;
          for (int i = 0; i < sourceTypeListOrige.Count; i++) {
            defaultPrioritiesList.Add(sourceTypeListOrige[i], i);
          }
          itemCategoryConsumptionSourceTypePrioritiesDict.Add(itemCategory, defaultPrioritiesList);
        }
        if (!itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemCategory)) {
          itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>(ItemDemandBaseSourceTypeComparer.instance);
        }
        if (!itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory].ContainsKey(consumptionStat.sourceType)) {
          itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][consumptionStat.sourceType] = new Dictionary<int, int>();
        }
        //only add a new priority level if this is the first of its kind.
        if (!itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][consumptionStat.sourceType].ContainsKey(hashData)) {
          int highestValue = 0;
          foreach (KeyValuePair<int, int> kvp in itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][consumptionStat.sourceType]) {
            if (kvp.Value > highestValue) {
              highestValue = kvp.Value;
            }
          }
          // Category keys get priorities by the same highest-plus-one rule, starting at 1.
          itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][consumptionStat.sourceType][hashData] = highestValue + 1;

          //if lists are already loaded, then add to the end;
          if (orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemCategory)
            && orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory].ContainsKey(consumptionStat.sourceType)) {
            orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][consumptionStat.sourceType].Add(hashData);
          }
        }
      }
    }

    // The change event is held back while stats are being restored after deserialisation.
    if (!isPostDes) {
      if (IsMe()) {
        GameEventAggregator.Emit("meItemConsumptionBuildingsChanged");
      }
    }
  }//end method
  // ------


  public void OnRemoveItemConsumptionStat(Building building, ItemConsumptionStat consumptionStat) {
    OnRemoveItemConsumptionStat((int)building.typeId, consumptionStat);
  }//end method

  public void OnRemoveItemConsumptionStat(int entityTypeId, ItemConsumptionStat consumptionStat) {
    ItemID itemTypeId = consumptionStat.itemTypeId;
    Item.Category itemCategory = consumptionStat.itemCategory;
    int hashData = entityTypeId;

    List<ItemConsumptionStat> consumptionStatList;
    // Every level is checked before removal, so removing a stat that was never added does nothing.
    // A key whose list becomes empty is removed, but its priority entries are left in place.
    if (itemTypeId != ItemID._NONE
        && itemConsumptionStatsDict.ContainsKey(itemTypeId)
        && itemConsumptionStatsDict[itemTypeId].ContainsKey(consumptionStat.sourceType)
        && itemConsumptionStatsDict[itemTypeId][consumptionStat.sourceType].TryGetValue(hashData, out consumptionStatList)) {
      consumptionStatList.Remove(consumptionStat);
      if (consumptionStatList.Count == 0) {
        itemConsumptionStatsDict[itemTypeId][consumptionStat.sourceType].Remove(hashData);
      }
    }

    // exact same as above but for category
    List<ItemConsumptionStat> consumptionStatList2;
    // The category entry is removed independently of the item entry, so a stat present in only one
    // of them is still cleared there.
    if (itemCategory != Item.Category._NONE
        && itemCategoryConsumptionStatsDict.ContainsKey(itemCategory)
        && itemCategoryConsumptionStatsDict[itemCategory].ContainsKey(consumptionStat.sourceType)
        && itemCategoryConsumptionStatsDict[itemCategory][consumptionStat.sourceType].TryGetValue(hashData, out consumptionStatList2)) {
      consumptionStatList2.Remove(consumptionStat);
      if (consumptionStatList2.Count == 0) {
        itemCategoryConsumptionStatsDict[itemCategory][consumptionStat.sourceType].Remove(hashData);
      }
    }

    // Unlike adding, removal always ends by calling FinaliseConsumptionChanges.
    FinaliseConsumptionChanges();
  }//end method
  // ------


  public void FinaliseConsumptionChanges() {
    // Only the local player's changes are emitted as an event.
    if (IsMe()) {
      GameEventAggregator.Emit("meItemConsumptionBuildingsChanged");
    }
  }//end method
  // ------


  public void OnBuildingUpgradeStarted(Building building) {
    // Upgrading buildings are tracked per type; OnRemoveBuilding removes a building from this set
    // if it is still there.
    buildingsUpgradeDict[building.typeId].Add(building);
    GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();
  }
  // ============================================================
}//end class
