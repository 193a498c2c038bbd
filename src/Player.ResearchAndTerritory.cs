/*
 * Tracks one player's stored items, production and consumption rates, diplomatic relationships,
 * research progress, rail tracks and territory tiles. Item storage changes go through
 * AdjustStoredItem, which updates the item and category counters, recomputes storage totals and
 * rechecks victory and challenge goals. Research moves a tech from researchingTechDict into
 * researchedTechHash through AddResearchedTech, which then calls OnTechResearched to set the
 * player's bonus fields, refresh affected buildings and vehicles, and notify the UI, ai2 and
 * listeners. The rate methods add up values kept in precomputed per-item and per-category
 * dictionaries, scaled by idle state or last-day productivity. The territory methods keep the
 * owned tile list and the set of coords still open for military placement.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using MiroRix.UI;

public partial class Player : ISerialisable
{
    /// <summary>
    /// Applies a signed change to both the per-type and the per-category counters, so both
    /// dictionaries are expected to already hold keys for the item's type and category. Only a
    /// positive change rechecks the storage victory condition, and only the local player emits
    /// "meStorageChanged".
    /// </summary>
    public void AdjustStoredItem(Item item, int change)
    {
        itemQuantityDict[item.typeId] += change;
        itemCategoryQuantityDict[item.category] += change;
        if (item.typeId == ItemID.STONE)
            ProcessAvailableStoneAlert();

        // Beer challenge check. It runs only when challenges are enabled in this one scenario, and
        // it rebuilds beerAchievementDict from scratch on every beer change. Stored beer is
        // totalled per land mass by matching each storage building's base tile land mass id.
        if (item.typeId == ItemID.BEER && Game.instance.isChallengeEnabled && Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_G)
        {
            beerAchievementDict.Clear();
            foreach (FloorLandMass landMass in Game.instance.floorData.landMasses)
            {
                foreach (BuildingStorageData storageData in buildingStorageDatas)
                {
                    if (storageData.building.occupierData.mainBaseLayer.parentTile.landMassId == landMass.id)
                    {
                        // The first storage building found on a land mass seeds its entry at zero,
                        // so a land mass with no storage building never gets an entry.
                        if (!beerAchievementDict.ContainsKey(landMass.id))
                            beerAchievementDict[landMass.id] = 0;
                        beerAchievementDict[landMass.id] += storageData.GetStoredAmountOfItem(ItemID.BEER);
                    }
                }
            }

            // Success needs exactly five land masses holding storage, each with at least 100 beer.
            // For example, totals of 120, 100, 150, 300 and 100 pass, while four entries, or one
            // land mass at 99, fail.
            bool beer = (beerAchievementDict.Count == 5);
            foreach (KeyValuePair<int, int> entry in beerAchievementDict)
            {
                if (entry.Value < 100)
                {
                    beer = false;
                    break;
                }
            }
            if (beer)
            {
                // Each tier is checked on its own against its own tick limit, so finishing early
                // registers every tier whose limit is still above the current tick.
                if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M7_BEER_1])
                    ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M7_BEER_1, Game.instance.gameTick);
                if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M7_BEER_2])
                    ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M7_BEER_2, Game.instance.gameTick);
                if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M7_BEER_3])
                    ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M7_BEER_3, Game.instance.gameTick);

                if (!Game.instance.hasShownChallengeCompleteScreen)
                    WindowManager.instance.OpenWindowOverlay<ChallengeCompleteWindow>();
            }
        }

        // Totals are recomputed over every storage building rather than moved by the change
        // amount.
        ProcessBuildingStorages();
        if (change > 0)
            Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Resource_Storage);

        if (IsMe())
            GameEventAggregator.Emit("meStorageChanged");
    }

    /// <summary>
    /// Rebuilds totalStorage and usedStorage from zero by adding each storage building's capacity
    /// and stored item count. With no storage buildings, both totals end at zero.
    /// </summary>
    public void ProcessBuildingStorages()
    {
        totalStorage = 0;
        usedStorage = 0;
        for (int i = buildingStorageDatas.Count; i-- > 0; )
        {
            BuildingStorageData storageData = buildingStorageDatas[i];
            totalStorage += storageData.capacity;
            usedStorage += storageData.GetStoredItemCount();
        }
    }

    /// <summary>
    /// The maximum rate is the sum of the optimal rates for this item over every building listed
    /// for it. In NOW mode the current rate adds only the full rate of non-idle buildings, and in
    /// LAST_DAY mode it scales each rate by lastDayProductivityFactor. Example: rates 2 and 3 with
    /// the second building idle give NOW current 2 and maximum 5; with factors 1 and 0.5, LAST_DAY
    /// gives 3.5. Any other mode leaves the current rate at zero.
    /// </summary>
    public void CalculateGlobalItemProductionScores(ItemID itemTypeId, out float currentProductionRate, out float maximumProductionRate, ItemStatsMode itemStatsMode)
    {
        currentProductionRate = maximumProductionRate = 0f;
        List<BuildingProductionData> itemProductionDataList;
        if (itemProductionDatas.TryGetValue(itemTypeId, out itemProductionDataList))
        {
            for (int j = itemProductionDataList.Count; j-- > 0; )
            {
                // A building listed for the item but lacking a rate entry for it adds to neither
                // total.
                if (itemProductionDataList[j].optimalItemProductionRates.ContainsKey(itemTypeId))
                {
                    float optimalProductionRate = itemProductionDataList[j].optimalItemProductionRates[itemTypeId];
                    // An infinite rate counts as zero, so one such building cannot make the totals
                    // infinite.
                    if (float.IsPositiveInfinity(optimalProductionRate) || float.IsNegativeInfinity(optimalProductionRate))
                        optimalProductionRate = 0f;

                    maximumProductionRate += optimalProductionRate;
                    switch (itemStatsMode)
                    {
                        case ItemStatsMode.NOW:
                            if (!itemProductionDataList[j].building.IsIdle())
                                currentProductionRate += optimalProductionRate;
                            break;
                        case ItemStatsMode.LAST_DAY:
                            currentProductionRate += (optimalProductionRate * itemProductionDataList[j].lastDayProductivityFactor);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like the item version but reads itemCategoryProductionDatas and each building's
    /// per-category rates.
    /// </summary>
    public void CalculateGlobalItemCategoryProductionScores(Item.Category itemCategory, out float currentProductionRate, out float maximumProductionRate, ItemStatsMode itemStatsMode)
    {
        currentProductionRate = maximumProductionRate = 0f;
        List<BuildingProductionData> itemCategoryProductionDataList;
        if (itemCategoryProductionDatas.TryGetValue(itemCategory, out itemCategoryProductionDataList))
        {
            for (int j = itemCategoryProductionDataList.Count; j-- > 0; )
            {
                float optimalProductionRate;
                // Unlike the item version, a missing category entry is not skipped. TryGetValue
                // leaves the rate at zero, so that building still runs through the switch but adds
                // nothing.
                itemCategoryProductionDataList[j].optimalItemCategoryProductionRates.TryGetValue(itemCategory, out optimalProductionRate);
                if (float.IsPositiveInfinity(optimalProductionRate) || float.IsNegativeInfinity(optimalProductionRate))
                    optimalProductionRate = 0f;

                maximumProductionRate += optimalProductionRate;
                switch (itemStatsMode)
                {
                    case ItemStatsMode.NOW:
                        if (!itemCategoryProductionDataList[j].building.IsIdle())
                            currentProductionRate += optimalProductionRate;
                        break;
                    case ItemStatsMode.LAST_DAY:
                        currentProductionRate += (optimalProductionRate * itemCategoryProductionDataList[j].lastDayProductivityFactor);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Walks three levels of nesting, by source type, then integer key, then stat list, adding
    /// every stat's consumptionRate to the maximum. NOW mode adds only active stats to the current
    /// rate, and LAST_DAY scales each stat by its building's last-day productivity factor. An item
    /// with no stats leaves both outputs at zero.
    /// </summary>
    public void CalculateGlobalItemConsumptionScores(ItemID itemTypeId, out float currentRate, out float maximumRate, ItemStatsMode itemStatsMode)
    {
        currentRate = 0f;
        maximumRate = 0f;
        Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>> itemConsumptionStatByTypeDict;
        if (itemConsumptionStatsDict.TryGetValue(itemTypeId, out itemConsumptionStatByTypeDict))
        {
            // This indexes the same dictionary entry that TryGetValue just returned.
            foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>> entry in itemConsumptionStatsDict[itemTypeId])
            {
                foreach (KeyValuePair<int, List<ItemConsumptionStat>> entry2 in entry.Value)
                {
                    for (int j = entry2.Value.Count; j-- > 0; )
                    {
                        ItemConsumptionStat itemConsumptionStat = entry2.Value[j];
                        float consumptionRate = itemConsumptionStat.consumptionRate;
                        maximumRate += consumptionRate;
                        switch (itemStatsMode)
                        {
                            case ItemStatsMode.NOW:
                                if (itemConsumptionStat.isActive)
                                    currentRate += consumptionRate;
                                break;
                            case ItemStatsMode.LAST_DAY:
                                currentRate += (consumptionRate * itemConsumptionStat.building.GetLastDayProductivityFactor());
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same three-level sum as the item consumption method, read from
    /// itemCategoryConsumptionStatsDict.
    /// </summary>
    public void CalculateGlobalItemCategoryConsumptionScores(Item.Category itemCategory, out float currentRate, out float maximumRate, ItemStatsMode itemStatsMode)
    {
        currentRate = 0f;
        maximumRate = 0f;
        Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>> itemConsumptionStatByTypeDict;
        if (itemCategoryConsumptionStatsDict.TryGetValue(itemCategory, out itemConsumptionStatByTypeDict))
        {
            foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>> entry in itemConsumptionStatByTypeDict)
            {
                foreach (KeyValuePair<int, List<ItemConsumptionStat>> entry2 in entry.Value)
                {
                    for (int i = entry2.Value.Count; i-- > 0; )
                    {
                        ItemConsumptionStat itemConsumptionStat = entry2.Value[i];
                        float consumptionRate = itemConsumptionStat.consumptionRate;
                        maximumRate += consumptionRate;
                        switch (itemStatsMode)
                        {
                            case ItemStatsMode.NOW:
                                if (itemConsumptionStat.isActive)
                                    currentRate += consumptionRate;
                                break;
                            case ItemStatsMode.LAST_DAY:
                                currentRate += (consumptionRate * itemConsumptionStat.building.GetLastDayProductivityFactor());
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Averages productivity over this player's buildings of one type. Only buildings that are
    /// finished and have production data count, and when ageRestriction is not Age._NONE, only
    /// those of that age. Example: qualifying factors 0.5 and 1.0 give 0.75. buildingsDict is
    /// indexed directly, so it must hold an entry for the type.
    /// </summary>
    public void CalculateGlobalProductivityRatingForBuildingType(BuildingID buildingTypeId, Age ageRestriction, ItemStatsMode itemStatsMode, out float totalRate)
    {
        totalRate = 0f;

        int count = 0;
        foreach(Building building in buildingsDict[buildingTypeId])
        {
            if (ageRestriction == Age._NONE || building.age == ageRestriction)
            {
                if (!building.IsUnderConstruction() && building.productionData != null)
                {
                    totalRate += building.productionData.GetProductivityFactor(itemStatsMode);
                    count++;
                }
            }
        }

        // When no building qualifies, this returns 0 instead of dividing by zero.
        if (count == 0)
            return;

        totalRate /= count;
    }

    /// <summary>
    /// Does nothing if a relationship with that player's gameId already exists. In team mode, when
    /// both players have a team, the start status is ALLIES for the same team id and WAR otherwise;
    /// in every other case it is UNKNOWN. The list serves iteration and the dictionary serves
    /// lookup, and the two are added together so they stay in step.
    /// </summary>
    public void AddRelationship(Player otherPlayer)
    {
        if (relationshipDict.ContainsKey(otherPlayer.gameId))
            return;

        PlayerRelationship relationship = new PlayerRelationship();

        if (Game.instance.playerManager.isTeamMode && this.team != null && otherPlayer.team != null)
            relationship.OnCreate(this, otherPlayer, this.team.id == otherPlayer.team.id ? PlayerRelationship.Status.ALLIES : PlayerRelationship.Status.WAR);
        else
            relationship.OnCreate(this, otherPlayer, PlayerRelationship.Status.UNKNOWN);

        relationships.Add(relationship);
        relationshipDict.Add(otherPlayer.gameId, relationship);
    }

    /// <summary>
    /// Indexes by gameId, so AddRelationship must already have run for this player.
    /// </summary>
    public PlayerRelationship GetRelationship(Player otherPlayer)
    {
        return relationshipDict[otherPlayer.gameId];
    }

    public int GetKnownRelationshipCount()
    {
        int count = 0;
        for (int i = relationships.Count; i-- > 0; )
        {
            if (relationships[i].IsKnown())
                count++;
        }
        return count;
    }

    /// <summary>
    /// Caches whether any relationship is at WAR. IsAtWar reads this cache, so it reflects the
    /// state as of the last OnRelationshipChanged.
    /// </summary>
    private void UpdateIsAtWar()
    {
        isAtWar = false;
        for (int i = relationships.Count; i-- > 0; )
        {
            if (relationships[i].status == PlayerRelationship.Status.WAR)
            {
                isAtWar = true;
                break;
            }
        }
    }

    public bool IsAtWar()
    {
        return isAtWar;
    }

    /// <summary>
    /// Military buildings are told first, so they react to the new status. A discovery notification
    /// is raised only when leaving UNKNOWN, and only for WAR or PEACE; a change from UNKNOWN to
    /// ALLIES raises none. The war flag is refreshed last.
    /// </summary>
    public void OnRelationshipChanged(PlayerRelationship playerRelationship, PlayerRelationship.Status oldStatus)
    {
        for (int i = militaryBuildingDatas.Count; i-- > 0; )
            militaryBuildingDatas[i].OnRelationshipChanged(playerRelationship);

        if (oldStatus == PlayerRelationship.Status.UNKNOWN)
        {
            if (playerRelationship.status == PlayerRelationship.Status.WAR)
                CreatePlayerHostileDiscoveredNotification(playerRelationship.otherPlayer);
            else if (playerRelationship.status == PlayerRelationship.Status.PEACE)
                CreatePlayerFriendlyDiscoveredNotification(playerRelationship.otherPlayer);
        }

        UpdateIsAtWar();
    }
    
    /// <summary>
    /// Expects a relationship with that player to already exist.
    /// </summary>
    public void OnRevealPlayer(Player otherPlayer)
    {
        relationshipDict[otherPlayer.gameId].Reveal();
    }

    /// <summary>
    /// Allows one building per tech: a second start for a tech already in progress is ignored. The
    /// stats entry is created only once per tech, so restarting after CancelResearchingTech keeps
    /// the first startResearchTick.
    /// </summary>
    public void StartResearchingTech(Building building, BuildingTechResearchProject researchProject)
    {
        if (researchingTechDict.ContainsKey(researchProject.techId))
            return;

        researchingTechDict.Add(researchProject.techId, building);

        if (researchStatEntries.Find(entry => { return entry.techId == researchProject.techId; }) == null)
            researchStatEntries.Add(new PlayerResearchStatsEntry() { techId = researchProject.techId, startResearchTick = Game.instance.gameTick });

        if (ai2 != null)
            ai2.OnTechResearchStarted(building, researchProject.techId);

        if (IsMe())
            GameEventAggregator.Emit("meItemConsumptionBuildingsChanged");

        if (IsMe())
            GameEventAggregator.Emit("meStartedTechResearch");

        GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();
    }

    /// <summary>
    /// Clears the in-progress entry first. A repeatable tech joins researchedTechHash only once its
    /// completion count reaches repeatAmount; for example, with repeatAmount 3, the first two
    /// completions store counts 1 and 2 and the third adds it. OnTechResearched still runs on every
    /// completion.
    /// </summary>
    public void AddResearchedTech(TechID techId, Building building = null, bool shouldNotify = true)
    {
        researchingTechDict.Remove(techId);
        TechInfo techInfo = Game.instance.codex.GetTech(techId);

        if (techInfo.repeatAmount > 0)
        {
            int researchCount;
            // TryGetValue leaves researchCount at zero the first time, so the first completion
            // stores 1.
            researchRepeatedCountDict.TryGetValue(techId, out researchCount);
            int newResearchCount = ++researchCount;
            researchRepeatedCountDict[techId] = newResearchCount;

            if (newResearchCount >= techInfo.repeatAmount)
                researchedTechHash.Add(techId);
        }
        else
        {
            researchedTechHash.Add(techId);
        }

        // A tech completed without ever being started, such as one granted by ResearchAllTechs,
        // gets an entry whose start and complete ticks are the same.
        PlayerResearchStatsEntry researchStatEntry = researchStatEntries.Find(entry => { return entry.techId == techId; });
        if (researchStatEntry == null)
            researchStatEntries.Add(new PlayerResearchStatsEntry() { techId = techId, startResearchTick = Game.instance.gameTick, completeResearchTick = Game.instance.gameTick });
        else
            researchStatEntry.completeResearchTick = Game.instance.gameTick;

        // A completion notification is raised only when a building is given.
        if (building != null)
        {
            Notification2TechResearchComplete notification = CreateNotification<Notification2TechResearchComplete>(Notification2.Type.TECH_RESEARCH_COMPLETE, building);
            notification.techTypeId = techId;
            AddNotification(notification);
        }

        OnTechResearched(techId, shouldNotify);
    }

    /// <summary>
    /// Applies at most one type-specific effect, chosen by the first matching type check in this
    /// chain. Most branches assign the tech's value to a bonus field, so a later tech of the same
    /// kind replaces the earlier value. The land route and boat boosts add up with +=. After that
    /// come effects keyed to specific tech ids, UI events, the ai2 and onResearchedTech hooks,
    /// advice checks, a victory recheck and the research challenge.
    /// </summary>
    private void OnTechResearched(TechID techId, bool shouldNotify)
    {
        int buildingCount;
        TechInfo techInfo = Game.instance.codex.GetTech(techId);

        if (techInfo is CoppicingTechInfo)
        {
            floraGrowthMultiplier = ((CoppicingTechInfo)techInfo).growthSpeedBonus;
        }
        else if (techInfo is ConstructionSpeedTechInfo)
        {
            constructionSpeedMultiplier = ((ConstructionSpeedTechInfo)techInfo).multiplier;
        }
        else if (techInfo is ArrowDamageTechInfo)
        {
            arrowDamageMultiplier = ((ArrowDamageTechInfo)techInfo).damageMultiplier;
        }
        else if (techInfo is CannonballDamageTechInfo)
        {
            cannonballDamageMultiplier = ((CannonballDamageTechInfo)techInfo).damageMultiplier;
        }
        else if (techInfo is ArmourTechInfo)
        {
            armourDamageReductionMultiplier = ((ArmourTechInfo)techInfo).damageReductionMultiplier;
        }
        else if (techInfo is MilitaryRepairTechInfo)
        {
            repairHitPointMultiplier = ((MilitaryRepairTechInfo)techInfo).hitPointMultiplier;
        }
        else if (techInfo is MiningSpeedTechInfo)
        {
            miningSpeedMultiplier = ((MiningSpeedTechInfo)techInfo).processReductionFactor;
        }
        else if (techInfo is ResearchSpeedTechInfo)
        {
            researchSpeedMultiplier = ((ResearchSpeedTechInfo)techInfo).processReductionFactor;
        }
        else if (techInfo is EngineeringTechInfo)
        {
            // Boats and this player's trains refresh their speed right away so moving vehicles
            // pick up the new multiplier.
            vehicleSpeedMultiplier = ((EngineeringTechInfo)techInfo).vehicleSpeedIncreaseMultiplier;

            foreach (Boat boat in boats)
                boat.boatLocomotorData.RefreshSpeed();

            foreach (Train train in Game.instance.trains)
            {
                if (train.ownerData.owner == this)
                    train.engine.trainLocomotorData.RefreshSpeed();
            }
        }
        else if (techInfo is PrintingTechInfo)
        {
            // Printing only sets the entry for Printing_Press; production rates are not refreshed
            // here.
            buildingProductionSpeedMultiplierDict[BuildingID.Printing_Press] = ((PrintingTechInfo)techInfo).processReductionFactor;
        }
        else if (techInfo is BuildingProductionSpeedTechInfo)
        {
            BuildingID buildingTypeId = ((BuildingProductionSpeedTechInfo)techInfo).buildingTypeId;
            buildingProductionSpeedMultiplierDict[buildingTypeId] = ((BuildingProductionSpeedTechInfo)techInfo).processReductionFactor;

            // BuildingID.Any applies the rate refresh to every building. Buildings without
            // production data are skipped.
            for (buildingCount = buildings.Count; buildingCount-- > 0; )
            {
                if ((buildings[buildingCount].typeId == buildingTypeId || buildingTypeId == BuildingID.Any) && buildings[buildingCount].productionData != null)
                    buildings[buildingCount].productionData.UpdateProductionRates();
            }
        }
        else if (techInfo is LandRoutesBoostTechInfo)
        {
            // The boost accumulates, and the speed refresh reaches only land route layers on tiles
            // in ccOwnedTileCoords.
            this.landRouteSpeedBoost += ((LandRoutesBoostTechInfo)techInfo).boostAmount;

            foreach (FloorIntVector2 coord in ccOwnedTileCoords)
            {
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(coord);
                List<FloorTileLayer> layers = floorTile.layers;
                for (int i = layers.Count; i-- > 0; )
                {
                    if (layers[i].HasAnyLandRoutes())
                        layers[i].RefreshSpeedMultiplier();
                }
            }
        }
        else if (techInfo is BoatSpeedBoostTechInfo)
        {
            // The boat boost accumulates, and every boat refreshes its speed.
            boatSpeedBoost += ((BoatSpeedBoostTechInfo)techInfo).boostAmount;

            foreach (Boat boat in boats)
                boat.boatLocomotorData.RefreshSpeed();
        }

        // These effects are keyed to the tech id and run in addition to any type-based effect
        // above.
        switch (techId)
        {
            case TechID.ARROWS_1:
                if (!ProjectRomeUser.me.hasSeenOverlayWatchtowerUpgrade && Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A)
                    shouldShowOverlayWatchtowerUpgrade = true;
                break;
            case TechID.MINING_1:
                if (!ProjectRomeUser.me.hasSeenOverlaySurfaceMineUpgrade && Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A)
                    shouldShowOverlaySurfaceMineUpgrade = true;
                if (!ProjectRomeUser.me.hasSeenOverlayShaftMineUnlock && Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A)
                    shouldShowOverlayShaftMineUnlock = true;

                CheckAdvice(AdviceType.MINE_IRON_ORE);
                CheckAdvice(AdviceType.MINE_COAL);
                break;
            case TechID.CONSTRUCTION_MEDIEVAL:
                if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_B)
                    shouldShowOverlayGeneralUpgrade = true;
                break;
            case TechID.OPTICS:
                UpdateFogOfWar();
                break;
            case TechID.MINING_SPEED_1:
            case TechID.MINING_SPEED_2:
            case TechID.MINING_SPEED_3:
                // Every mine building has its production rates recomputed after a mining speed
                // tech is completed.
                for (buildingCount = buildings.Count; buildingCount-- > 0; )
                {
                    if (buildings[buildingCount].typeId.IsMine())
                        buildings[buildingCount].productionData.UpdateProductionRates();
                }
                break;
            // Each of the two port tiers raises the Space_Port limit by one, so the dictionary
            // must already hold that key.
            case TechID.TRADE_PORTS_2:
                buildingCountLimitDict[BuildingID.Space_Port]++;
                break;
            case TechID.TRADE_PORTS_3:
                buildingCountLimitDict[BuildingID.Space_Port]++;
                break;
            case TechID.TRADE_COMMISSION_1:
            case TechID.TRADE_COMMISSION_2:
                traderData.ReduceCommission(techId.ToInfo<TradeCommissionTechInfo>().commissionReduction);
                break;
            // Only hoppers on trains that exist now and belong to this player are set to capacity
            // 3.
            case TechID.STEAM_ENGINE_2:
                foreach (Train train in Game.instance.trains)
                {
                    if (train.ownerData.owner == this)
                    {
                        foreach (TrainHopper hopper in train.hoppers)
                        {
                            hopper.storageData.SetCapacity(3);
                        }
                    }
                }
                break;
        }

        // update GUI
        if (IsMe())
            GameEventAggregator.Emit("meItemConsumptionBuildingsChanged");
        if (IsMe())
            GameEventAggregator.Emit("meResearchedTech");
        // Only for the local player, and only when shouldNotify is set: this lists each buildable
        // type paired with every age in its ageComponentsDict that CanPlaceBuildingAtAge accepts,
        // then passes the list to the construction panel.
        if (IsMe() && shouldNotify)
        {
            List<BuildingInfo> availableBuildings = new List<BuildingInfo>();
            List<BuildingAge> buildingAges = new List<BuildingAge>();
            Game.instance.codex.GetAvailableBuildingsToBuild(this, availableBuildings);
            foreach (BuildingInfo buildingInfo in availableBuildings)
            {
                foreach (KeyValuePair<Age, List<EntityDataComponentInfo>> entry in buildingInfo.ageComponentsDict)
                {
                    if (CanPlaceBuildingAtAge(buildingInfo.typeId, entry.Key))
                        buildingAges.Add(new BuildingAge() { age = entry.Key, buildingTypeId = buildingInfo.typeId });
                }
            }
            GameUI.instance.constructionPanelUI.OnUpdatedValidBuildingAges(buildingAges);
        }

        if (ai2 != null)
            ai2.OnTechResearchComplete(techId);

        if (onResearchedTech != null)
            onResearchedTech(techId);

        if (techId == TechID.CONSTRUCTION_MEDIEVAL)
        {
            CheckAdvice(AdviceType.RESEARCH_CONSTRUCTION_1);
        }
        else if (techId == TechID.MINING_1)
        {
            if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_B && !hasShownOverlayMiningResearched)
            {
                GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_ResearchedMining);
                hasShownOverlayMiningResearched = true;
            }
            CheckAdvice(AdviceType.RESEARCH_MINING_1);
        }

        // The alert refresh and victory recheck run for every player, not just the local one.
        GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();
        Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Researched_Tech);
        
        // Uses the allRemainingTechs field as scratch space. Once no unresearched techs remain in
        // the challenge scenario, each tier is registered if the current tick is under its limit.
        if (IsMe())
        {
            allRemainingTechs.Clear();
            Game.instance.codex.GetAvailableUnresearchedTechs(ref allRemainingTechs, researchedTechHash);
            if (allRemainingTechs.Count == 0 && Game.instance.isChallengeEnabled && Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_E)
            {
                if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M5_RESEARCH_1])
                    ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M5_RESEARCH_1, Game.instance.gameTick);
                if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M5_RESEARCH_2])
                    ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M5_RESEARCH_2, Game.instance.gameTick);
                if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M5_RESEARCH_3])
                    ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M5_RESEARCH_3, Game.instance.gameTick);

                if (!Game.instance.hasShownChallengeCompleteScreen)
                    WindowManager.instance.OpenWindowOverlay<ChallengeCompleteWindow>();
            }
        }
    }

    public bool HasResearchedTech(TechID techId)
    {
        return researchedTechHash.Contains(techId);
    }

    /// <summary>
    /// Clears and refills the shared allRemainingTechs field; the result is true when nothing is
    /// left.
    /// </summary>
    public bool HasResearchedAllTech()
    {
        allRemainingTechs.Clear();
        Game.instance.codex.GetAvailableUnresearchedTechs(ref allRemainingTechs, researchedTechHash);
        return allRemainingTechs.Count == 0;
    }
    
    /// <summary>
    /// Collects into a local list because each AddResearchedTech call ends in OnTechResearched,
    /// which clears and refills the allRemainingTechs field for the local player. No building is
    /// passed, so no completion notifications are raised. A repeatable tech gains one completion
    /// here and enters researchedTechHash only if its repeatAmount is 1.
    /// </summary>
    public void ResearchAllTechs()
    {
        List<TechInfo> allRemainingTechs = new List<TechInfo>();
        Game.instance.codex.GetAvailableUnresearchedTechs(ref allRemainingTechs, researchedTechHash);
        
        int i = allRemainingTechs.Count;
        while (i-- > 0)
            AddResearchedTech(allRemainingTechs[i].typeId);
        
        vCount = 1;
    }
    
    /// <summary>
    /// Returns 0 for a tech that has never been completed.
    /// </summary>
    public int GetRepeatableResearchAmount(TechID techId)
    {
        int researchAmount;
        if (!researchRepeatedCountDict.TryGetValue(techId, out researchAmount))
            return 0;
        return researchAmount;
    }

    public float GetAllLandRouteBoost()
    {
        return landRouteSpeedBoost;
    }

    public float GetBoatSpeedBoost()
    {
        return boatSpeedBoost;
    }

    public float GetFloraGrowthMultiplier()
    {
        return floraGrowthMultiplier;
    }

    /// <summary>
    /// Removes only the in-progress entry; the stats entry stays, so a later restart keeps the
    /// first start tick.
    /// </summary>
    public void CancelResearchingTech(BuildingTechResearchProject doomedResearchProject)
    {
        researchingTechDict.Remove(doomedResearchProject.techId);

        if (IsMe())
            GameEventAggregator.Emit("meCancelledTechResearch");

        GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();
    }

    public bool IsResearchingTech(TechID techId)
    {
        return researchingTechDict.ContainsKey(techId);
    }

    /// <summary>
    /// Indexes directly, so the tech must currently be under research.
    /// </summary>
    public Building GetResearchingBuildingForTech(TechID techId)
    {
        return researchingTechDict[techId];
    }

    public bool CanResearchTech(TechID techTypeId)
    {
        return Requirement.CheckRequirements(this, techTypeId.ToInfo().requirements);
    }

    /// <summary>
    /// Clears the list, fills it with the codex's techs, then walks it backward so RemoveAt never
    /// skips an element. A tech is removed if it is in progress, already in researchedTechHash, or
    /// has no research entry for this building type at an age less than or equal to the given age.
    /// </summary>
    public void GetAvailableTechsForBuilding(BuildingID buildingTypeId, Age age, ref List<TechInfo> matchedTechs)
    {
        matchedTechs.Clear();
        Game.instance.codex.GetAvailableTechs(ref matchedTechs);
        for (int i = matchedTechs.Count; i-- > 0; )
        {
            if (researchingTechDict.ContainsKey(matchedTechs[i].typeId) || researchedTechHash.Contains(matchedTechs[i].typeId) || !matchedTechs[i].researchBuildingAges.Exists(_b => _b.buildingTypeId == buildingTypeId && _b.age <= age))
                matchedTechs.RemoveAt(i);
        }
    }

    /// <summary>
    /// Adds to the caller's list without clearing it: every research building that is not under
    /// construction, upgrading or deconstruction.
    /// </summary>
    public void GetIdleWorkshops(List<Building> idleWorkshops)
    {
        foreach (BuildingID researchBuildingTypeId in Game.instance.codex.researchBuildings)
        {
            foreach (Building building in buildingsDict[researchBuildingTypeId])
            {
                if (!building.IsUnderConstruction() && !building.IsUpgrading() && !building.IsUnderDeconstruction())
                    idleWorkshops.Add(building);
            }
        }
    }

    /// <summary>
    /// Counts research buildings that are not under construction, upgrading or deconstruction and
    /// have no active research project.
    /// </summary>
    public int GetIdleWorkshopCount()
    {
        int idleWorkshops = 0;
        foreach (BuildingID researchBuildingTypeId in Game.instance.codex.researchBuildings)
        {
            foreach (Building building in buildingsDict[researchBuildingTypeId])
            {
                if (!building.IsUnderConstruction() && !building.IsUpgrading() && !building.IsUnderDeconstruction() && building.techResearchData.GetActiveResearchProject() == null)
                    idleWorkshops++;
            }
        }
        return idleWorkshops;
    }

    /// <summary>
    /// The stored multiplier is a bonus fraction, so any positive value means a bonus.
    /// </summary>
    public bool HasBuildingConstructionSpeedBonus()
    {
        return constructionSpeedMultiplier > 0f;
    }

    /// <summary>
    /// Adds 1 to the stored fraction; for example, 0.25 gives 1.25. The mining, research, vehicle
    /// and building production getters below follow the same rule.
    /// </summary>
    public float GetBuildingConstructionSpeedMultiplier()
    {
        return (1f + constructionSpeedMultiplier);
    }

    /// <summary>
    /// The arrow, cannonball, armour and repair values are returned as stored, without the added 1.
    /// </summary>
    public float GetArrowDamageMultiplier()
    {
        return arrowDamageMultiplier;
    }

    public float GetCannonballDamageMultiplier()
    {
        return cannonballDamageMultiplier;
    }

    public bool HasMiningSpeedBonus()
    {
        return miningSpeedMultiplier > 0f;
    }

    public float GetMiningSpeedMultiplier()
    {
        return 1f + miningSpeedMultiplier;
    }

    public bool HasResearchSpeedBonus()
    {
        return researchSpeedMultiplier > 0f;
    }

    public float GetResearchSpeedMultiplier()
    {
        return 1f + researchSpeedMultiplier;
    }

    public float GetVehicleSpeedMultiplier()
    {
        return 1f + vehicleSpeedMultiplier;
    }

    /// <summary>
    /// A building type with no entry gets 1, meaning no bonus.
    /// </summary>
    public float GetBuildingProductionSpeedMultiplier(BuildingID buildingTypeId)
    {
        float buildingProductionSpeedMultiplier;
        if (buildingProductionSpeedMultiplierDict.TryGetValue(buildingTypeId, out buildingProductionSpeedMultiplier))
            return 1f + buildingProductionSpeedMultiplier;
        else
            return 1f;
    }

    public float GetBonusArmourDamageReductionMultiplier()
    {
        return armourDamageReductionMultiplier;
    }

    public float GetRepairHitPointMultiplier()
    {
        return repairHitPointMultiplier;
    }

    /// <summary>
    /// After the track is added, each train this player owns is told so it can recalculate its
    /// stops.
    /// </summary>
    public void AddTrack(Track track)
    {
        tracks.Add(track);

        // manually recalculate new stops for any train owned by this player
        foreach (Train train in Game.instance.trains)
        {
            if (train.ownerData.owner == this)
                train.OnTrackAdded();
        }
    }

    /// <summary>
    /// Only removes the track; trains are not notified here.
    /// </summary>
    public void OnDestroyTrack(Track track)
    {
        tracks.Remove(track);
    }

    /// <summary>
    /// Rebuilds the owned coord list and hash from scratch, using every building that has military
    /// data. The hash removes overlaps, so each coord appears once in the list even when several
    /// buildings own it.
    /// </summary>
    private void ProcessAllTerritory()
    {
        ccOwnedTileCoordsHash.Clear();
        ccOwnedTileCoords.Clear();

        int count = buildings.Count;
        while (count-- > 0)
        {
            if (buildings[count].militaryData != null)
            {
                foreach (FloorIntVector2 coord in buildings[count].ownedTileCoords)
                {
                    if (ccOwnedTileCoordsHash.Add(coord))
                        ccOwnedTileCoords.Add(coord);
                }
            }
        }
    }

    /// <summary>
    /// A lost-territory notification is raised only when the tile now has another owner. The coord
    /// is always removed from the available military set at the end.
    /// </summary>
    public void OnLoseTerritoryTile(FloorTile floorTile)
    {
        ProcessLostTile(floorTile);

        if (floorTile.owner != null)
            CreateTerritoryLostNotification(floorTile);

        if (ai2 != null)
        {
            AI2CheckMilitaryJob checkMilitaryJob = ai2.GetJob<AI2CheckMilitaryJob>(AI2Job.Type.CheckMilitary);
            if (checkMilitaryJob != null)
            {
                // The list is borrowed from ReusableData and must be released after use; this
                // local list hides the buildings field.
                List<Building> buildings = ReusableData.GetBuildingList();
                if (floorTile.ownerPowerBuildingDict != null)
                {
                    foreach (KeyValuePair<Building, float> entry in floorTile.ownerPowerBuildingDict)
                    {
                        if (entry.Key.ownerData.owner == this)
                            buildings.Add(entry.Key);
                    }
                }

                // sort creation order so its deterministic
                buildings.Sort((Building b1, Building b2) => b1.uid.CompareTo(b2.uid));

                foreach (Building building in buildings)
                    checkMilitaryJob.AddDirtyMilitaryBuilding(building);

                ReusableData.Release(buildings);
            }
        }

        availableMilitaryCoordHash.Remove(floorTile.coord);
    }

    public void OnGainTerritoryTile(FloorTile floorTile)
    {
        ProcessGainedTile(floorTile);
        RecheckTileForMilitaryAvailability(floorTile.coord);
    }

    /// <summary>
    /// Returns at once when the available set is empty. A coord this player does not own is
    /// removed. Otherwise the coord is added unless it lies closer than
    /// militaryBuildingMinimumDistanceFixedAmount to the core of any attacking building that is not
    /// being deconstructed, or to the headquarters. For example, with a limit of 5, a building 3
    /// tiles away blocks it.
    /// </summary>
    public void RecheckTileForMilitaryAvailability(FloorIntVector2 coord)
    {
        if (availableMilitaryCoordHash.Count == 0)
            return;   

        if (!ccOwnedTileCoordsHash.Contains(coord))
        {
            availableMilitaryCoordHash.Remove(coord);
            return;
        }

        float militaryBuildingMinimumDistance;
        bool availableTile = true;
        foreach (BuildingID buildingTypeId in Game.instance.codex.attackingBuildings)
        {
            List<Building> buildings;
            if (buildingsDict.TryGetValue(buildingTypeId, out buildings))
            {
                foreach (Building militaryBuilding in buildings)
                {
                    if (!militaryBuilding.IsUnderDeconstruction())
                    {
                        militaryBuildingMinimumDistance = Game.instance.codex.globalInfo.militaryBuildingMinimumDistanceFixedAmount;
                        if (FloorIntVector2.Distance(coord, militaryBuilding.militaryData.coreLayer.coord) < militaryBuildingMinimumDistance)
                        {
                            availableTile = false;
                            // The break leaves only the inner loop; the outer loop keeps going,
                            // but availableTile cannot return to true.
                            break;
                        }
                    }
                }
            }
        }

        if (headquarters != null)
        {
            militaryBuildingMinimumDistance = Game.instance.codex.globalInfo.militaryBuildingMinimumDistanceFixedAmount;
            if (FloorIntVector2.Distance(coord, headquarters.militaryData.coreLayer.coord) < militaryBuildingMinimumDistance)
                availableTile = false;
        }

        if (availableTile)
            availableMilitaryCoordHash.Add(coord);
    }

    /// <summary>
    /// Advice and resource alerts are refreshed only for the local player.
    /// </summary>
    public void OnMilitaryLandGainComplete(Building building)
    {
        if (IsMe())
        {
            CheckAdvice(AdviceType.FIND_IRON_ORE);
            if (building.typeId == BuildingID.Watchtower)
                CheckAdvice(AdviceType.CHECK_MAP);

            ProcessAvailableStoneAlert();
            ProcessAvailableTreesAlert();
        }
    }

    public float GetFogOfWarMultiplier()
    {
        return 1f;
    }

    /// <summary>
    /// Each building updates its own fog of war; OnTechResearched calls this when OPTICS is
    /// researched.
    /// </summary>
    public void UpdateFogOfWar()
    {
        for (int i = buildings.Count; i-- > 0; )
            buildings[i].UpdateFogOfWar();
    }
}
