/*
 * Sets up a player's per-game bookkeeping, either from scratch when a player joins or by patching
 * state restored from a save. OnCreation fills every lookup keyed by codex buildings, ages,
 * resources, natural resources and water contents, builds relationships, and schedules the
 * player's recurring timestamps. After loading, OnPrePostDeserialise re-adds the keys a save may
 * lack, OnPostDeserialise0 rebuilds transport connections, and OnPostDeserialise turns saved uids
 * back into object references, drops demands whose building is gone and rederives tech
 * multipliers. The remaining methods scan visible water, name the colony, queue export rechecks
 * and choose road and path types from researched techs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

public partial class Player : ISerialisable
{
	/// <summary>
	/// Builds a new player's state from codex data. The player's id and default colour come from
	/// how many players already exist, so it must run before this player is added to
	/// currentPlayers.
	/// </summary>
	public void OnCreation(List<Player> currentPlayers, SandboxGameSettings sandboxGameSettings = null, PlayerOverrideInfo playerOverrideInfo = null)
	{
		// Players created one after another get ids 0, 1, 2 and so on. The id also offsets the
		// seed and the scheduled ticks below.
		gameId = (byte)currentPlayers.Count;
		if (ai2 != null)
		{
			hasFreeRoadPostPlacement = true;
		}
		else
		{
			// Players without ai2 take the setting from the local user. Those with ai2 always get
			// free road post placement.
			hasFreeRoadPostPlacement = ProjectRomeUser.me.hasFreeRoadPostPlacement;
		}
		if (sandboxGameSettings == null)
		{
			// Outside sandbox games the colour index follows the id, so the third player gets
			// colour 2. Sandbox players take the local user's default colour instead.
			colourId = (PlayerColourId)currentPlayers.Count;
		}
		else
		{
			colourId = ProjectRomeUser.me.GetDefaultColour();
		}
		Debug.Log("Game.instance.settings:" + Game.instance.settings?.ToString());
		Debug.Log("Game.instance.settings.seed:" + Game.instance.settings.seed.ToString());

        // Each player gets its own seed: with a settings seed of 1000, player 2 gets 1002.
        seed = Game.instance.settings.seed + gameId;
        Debug.Log("#PLAYER# Player["+ name +"].Oncreation()********seed:" + seed.ToString());

        // Listed buildings get priorities 0 to n-1 in list order. The building loop below appends
        // any other available building after them.
        List<BuildingID> defaultBuildingConstructionPriorities = Game.instance.codex.playerInfo.defaultBuildingConstructionPriorities;
		for (int i = 0; i < defaultBuildingConstructionPriorities.Count; i++)
		{
			buildingConstructionPriorityDict.Add(defaultBuildingConstructionPriorities[i], i);
		}
		// Every age gets a zero count and empty per-building maps. The building loop fills one key
		// per available building, so later lookups by age and building id don't miss.
		foreach (Age gameAge in Game.instance.codex.globalInfo.gameAges)
		{
			residenceSatisfactionAgeCountDict.Add(gameAge, 0);
			zzz_militarySizeAgeDict.Add(gameAge, 0);
			ageBuildingCountDict.Add(gameAge, new Dictionary<BuildingID, int>(BuildingIDComparer.instance));
			ageBuildingsDict.Add(gameAge, new Dictionary<BuildingID, List<Building>>(BuildingIDComparer.instance));
		}
		// Unavailable buildings are skipped entirely, so they get no list, count, priority or
		// limit entry.
		foreach (BuildingInfo alphabeticalBuilding in Game.instance.codex.GetAlphabeticalBuildings())
		{
			if (!alphabeticalBuilding.isAvailable)
			{
				continue;
			}
			BuildingID typeId = alphabeticalBuilding.typeId;
			buildingAvailabilityHash.Add(typeId);
			// Type id 0 is never given a priority. Otherwise, with three default entries, the
			// first unlisted available building gets priority 3 and the next gets 4.
			if (!buildingConstructionPriorityDict.ContainsKey(typeId) && typeId != 0)
			{
				buildingConstructionPriorityDict.Add(typeId, buildingConstructionPriorityDict.Count);
			}
			if (!buildingsDict.ContainsKey(typeId))
			{
				buildingsDict.Add(typeId, new List<Building>());
				buildingsConstructionDict.Add(typeId, new List<Building>());
				buildingsUpgradeDict.Add(typeId, new List<Building>());
				buildingCountDict.Add(typeId, 0);
			}
			foreach (Age gameAge2 in Game.instance.codex.globalInfo.gameAges)
			{
				ageBuildingCountDict[gameAge2][typeId] = 0;
				ageBuildingsDict[gameAge2][typeId] = new List<Building>();
			}
			// A maxAmount of -1 or less means no cap, so no limit entry is written. Monuments and
			// trade-terminal buildings also stay uncapped when the game makes them unlimited.
			if (alphabeticalBuilding.maxAmount <= -1)
			{
				continue;
			}
			if (alphabeticalBuilding.typeId.IsMonument())
			{
				if (Game.instance.isMonumentUnlimited)
				{
					continue;
				}
			}
			else if (alphabeticalBuilding.GetCompInfo<BuildingTradeTerminalDataInfo>(EntityDataComponent.TypeID.Building_Trade_Terminal) != null && Game.instance.isSpacePortsUnlimited)
			{
				continue;
			}
			buildingCountLimitDict[typeId] = alphabeticalBuilding.maxAmount;
		}
		// Each resource category gets zeroed totals, empty day and week history queues, and empty
		// demand and production tracking.
		List<Item.Category> resourceCategories = Game.instance.codex.GetResourceCategories();
        Debug.LogFormat("resourceCategories: {0}", resourceCategories.PrintList());
        foreach (Item.Category category in resourceCategories)
		{
			itemCategoryHasProducedDict.Add(category, false);
			itemCategoryQuantityDict.Add(category, 0);
			itemCategoryQuantityDayHistoryDict.Add(category, new Queue<int>());
			itemCategoryQuantityWeekHistoryDict.Add(category, new Queue<int>());
			itemCategoryUrgentDemandBuildingUIdHashes[category] = new HashSet<int>();
			itemCategoryUrgentDemandBuildingCounts[category] = 0;
			itemCategoryProductionDatas[category] = new List<BuildingProductionData>();
			itemCategoryConsumptionStatsDict[category] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>(ItemDemandBaseSourceTypeComparer.instance);
			itemCategoryCurrentProductionRateDayHistoryDict.Add(category, new Queue<float>());
			itemCategoryCurrentProductionRateWeekHistoryDict.Add(category, new Queue<float>());
			itemCategoryMaximumProductionRateDayHistoryDict.Add(category, new Queue<float>());
			itemCategoryMaximumProductionRateWeekHistoryDict.Add(category, new Queue<float>());
			itemCategoryCurrentConsumptionRateDayHistoryDict.Add(category, new Queue<float>());
			itemCategoryCurrentConsumptionRateWeekHistoryDict.Add(category, new Queue<float>());
			itemCategoryMaximumConsumptionRateDayHistoryDict.Add(category, new Queue<float>());
			itemCategoryMaximumConsumptionRateWeekHistoryDict.Add(category, new Queue<float>());
		}
		List<ItemID> defaultResourceTransportPriorities = Game.instance.codex.playerInfo.defaultResourceTransportPriorities;
		for (int j = 0; j < defaultResourceTransportPriorities.Count; j++)
		{
			itemTransportPriorities.Add(defaultResourceTransportPriorities[j], j);
		}
		// Walks resource ids from last to first, so unlisted items get their transport priorities
		// in reverse codex order. With two defaults and ids [A, B, C] all unlisted, C gets 2, B
		// gets 3 and A gets 4. SAPLING still gets all its tracking but never a transport priority.
		List<ItemID> resourceIds = Game.instance.codex.GetResourceIds();
		int resourceIndex = resourceIds.Count;
		while (resourceIndex-- > 0)
		{
			ItemID itemID = resourceIds[resourceIndex];
			ResourceInfo resourceInfo = itemID.ToInfo();
			// Unavailable resources and the NON_GAME category get no entries. Code that indexes
			// these dictionaries by such an id would not find a key.
			if (!resourceInfo.isAvailable || resourceInfo.category == Item.Category.NON_GAME)
			{
				continue;
			}
			itemHasProducedDict.Add(itemID, false);
			if (!itemTransportPriorities.ContainsKey(itemID) && itemID != ItemID.SAPLING)
			{
				itemTransportPriorities.Add(itemID, itemTransportPriorities.Count);
			}
			itemProductionDatas[itemID] = new List<BuildingProductionData>();
			itemConsumptionStatsDict[itemID] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>(ItemDemandBaseSourceTypeComparer.instance);
			itemCurrentProductionRateDayHistoryDict.Add(itemID, new Queue<float>());
			itemCurrentProductionRateWeekHistoryDict.Add(itemID, new Queue<float>());
			itemMaximumProductionRateDayHistoryDict.Add(itemID, new Queue<float>());
			itemMaximumProductionRateWeekHistoryDict.Add(itemID, new Queue<float>());
			itemCurrentConsumptionRateDayHistoryDict.Add(itemID, new Queue<float>());
			itemCurrentConsumptionRateWeekHistoryDict.Add(itemID, new Queue<float>());
			itemMaximumConsumptionRateDayHistoryDict.Add(itemID, new Queue<float>());
			itemMaximumConsumptionRateWeekHistoryDict.Add(itemID, new Queue<float>());
			itemQuantityDict.Add(itemID, 0);
			itemQuantityDayHistoryDict.Add(itemID, new Queue<int>());
			itemQuantityWeekHistoryDict.Add(itemID, new Queue<int>());
			itemUrgentDemandBuildingUIdHashDict.Add(itemID, new HashSet<int>());
			itemUrgentDemandBuildingCountDict.Add(itemID, 0);
		}
		// Every natural resource type gets empty availability and visibility collections and zero
		// counts, so later indexing by type id finds a key.
		foreach (NaturalResourceInfo naturalResource in Game.instance.codex.GetNaturalResources())
		{
			availableNaturalResourceGroupBuildingUIdsDict[naturalResource.typeId] = new List<int>();
			availableNaturalResourceGroupIdsHashDict[naturalResource.typeId] = new HashSet<int>();
			availableMountainNaturalResourceMinesDict[naturalResource.typeId] = new List<MountainNaturalResourceMine>();
			availableNaturalResourceGroupDict[naturalResource.typeId] = new List<NaturalResourceGroup>();
			visibleNaturalResourceGroupIdDict[naturalResource.typeId] = new HashSet<int>();
			visibleMountainNaturalResourceMineUIdDict[naturalResource.typeId] = new HashSet<int>();
			availableNaturalResourceCount[naturalResource.typeId] = 0;
			visibleNaturalResourceCount[naturalResource.typeId] = 0;
		}
		foreach (WaterContentInfo waterContent in Game.instance.codex.GetWaterContents())
		{
			visibleWaterContentUIdDict[waterContent.typeId] = new HashSet<int>();
			visibleWaterContentGroupIdDict[waterContent.typeId] = new HashSet<int>();
		}
		foreach (BuildingActiveNeedsData.SatisfactionState value in EnumUtil.GetValues<BuildingActiveNeedsData.SatisfactionState>())
		{
			residenceSatisfactionCounts.Add(value, 0);
		}
		// Adds a relationship toward each player that existed before this one.
		for (int k = 0; k < currentPlayers.Count; k++)
		{
			AddRelationship(currentPlayers[k]);
		}
		// The sub-data objects are initialised after the dictionaries above are filled. Starting
		// money comes from the override info when one is given, and is 0 otherwise.
		traderData.OnCreation(this);
		cashMoneyData.OnCreation(this, (playerOverrideInfo != null) ? playerOverrideInfo.startingMoney : 0f);
		victoryPointData.OnCreation(this);
		religousPointsData.OnCreation(PlayerPointsData.Type.RELIGION);
		technologyPointsData.OnCreation(PlayerPointsData.Type.TECHNOLOGY);
		if (ai != null)
		{
			ai.OnCreation(this);
		}
		tutorialManager.OnCreation(this);
		// The timestamp ticks below all include gameId, which staggers the same scheduled event
		// across players. With gameId 2, the last call schedules tick 16. Some timestamps are
		// scheduled only in the listed design modes or only for the local player.
		if (Game.instance.designMode == Game.DesignMode.SPENDABLE_ENERGY || Game.instance.designMode == Game.DesignMode.SPENDABLE_ENERGY_AND_AGE_UNLOCKING)
		{
			Game.instance.MarkNextPlayerTimestamp(this, 60 + gameId, 6);
		}
		if (IsMe())
		{
			Game.instance.MarkNextPlayerTimestamp(this, gameId + 20, 2);
		}
		if (IsMe())
		{
			Game.instance.MarkNextPlayerTimestamp(this, gameId + 25, 50);
		}
		if (IsMe())
		{
			Game.instance.MarkNextPlayerTimestamp(this, 60 + gameId + 11, 8);
			Game.instance.MarkNextPlayerTimestamp(this, gameId + 17, 10);
		}
		Game.instance.MarkNextPlayerTimestamp(this, gameId + 14, 9);
	}

	/// <summary>
	/// Re-adds keys that a save may lack, before the other post-load steps run. It uses Add for the
	/// age dictionaries, so these must be empty when it runs, or Add throws on a duplicate age.
	/// </summary>
	public void OnPrePostDeserialise()
	{
		// Rebuilds the hash of owned tile coordinates from the list.
		foreach (FloorIntVector2 ccOwnedTileCoord in ccOwnedTileCoords)
		{
			ccOwnedTileCoordsHash.Add(ccOwnedTileCoord);
		}
		foreach (Age gameAge in Game.instance.codex.globalInfo.gameAges)
		{
			zzz_militarySizeAgeDict.Add(gameAge, 0);
			ageBuildingCountDict.Add(gameAge, new Dictionary<BuildingID, int>(BuildingIDComparer.instance));
			ageBuildingsDict.Add(gameAge, new Dictionary<BuildingID, List<Building>>(BuildingIDComparer.instance));
		}
		List<BuildingInfo> alphabeticalBuildings = Game.instance.codex.GetAlphabeticalBuildings();
		int count = alphabeticalBuildings.Count;
		// An empty availability hash means the save had none, so it is refilled from the codex. A
		// non-empty hash is kept as loaded.
		bool isRebuildingAvailability = buildingAvailabilityHash.Count == 0;
		for (int i = 0; i < count; i++)
		{
			BuildingID typeId = alphabeticalBuildings[i].typeId;
			BuildingInfo buildingInfo = typeId.ToInfo();
			if (!buildingInfo.isAvailable)
			{
				continue;
			}
			if (isRebuildingAvailability)
			{
				buildingAvailabilityHash.Add(buildingInfo.typeId);
			}
			if (!buildingConstructionPriorityDict.ContainsKey(typeId) && typeId != 0)
			{
				buildingConstructionPriorityDict.Add(typeId, buildingConstructionPriorityDict.Count);
			}
			if (!buildingsDict.ContainsKey(typeId))
			{
				buildingsDict.Add(typeId, new List<Building>());
				buildingsConstructionDict.Add(typeId, new List<Building>());
				buildingsUpgradeDict.Add(typeId, new List<Building>());
				buildingCountDict.Add(typeId, 0);
			}
			foreach (Age gameAge2 in Game.instance.codex.globalInfo.gameAges)
			{
				ageBuildingCountDict[gameAge2][typeId] = 0;
				ageBuildingsDict[gameAge2][typeId] = new List<Building>();
			}
			if (buildingInfo.maxAmount <= -1)
			{
				continue;
			}
			if (buildingInfo.typeId.IsMonument())
			{
				if (Game.instance.isMonumentUnlimited)
				{
					continue;
				}
			}
			else if (buildingInfo.GetCompInfo<BuildingTradeTerminalDataInfo>(EntityDataComponent.TypeID.Building_Trade_Terminal) != null && Game.instance.isSpacePortsUnlimited)
			{
				continue;
			}
			// Limits already restored from the save are kept. Only buildings with no entry get the
			// codex maximum.
			if (!buildingCountLimitDict.ContainsKey(typeId))
			{
				buildingCountLimitDict[typeId] = buildingInfo.maxAmount;
			}
		}
		// Drops priority entries for buildings the codex no longer knows or no longer makes
		// available. It walks a copied key list, because removing from the dictionary while
		// enumerating its keys would throw.
		List<BuildingID> priorityBuildingIds = buildingConstructionPriorityDict.Keys.ToList();
		int buildingIndex = priorityBuildingIds.Count;
		while (buildingIndex-- > 0)
		{
			BuildingInfo buildingInfo2 = priorityBuildingIds[buildingIndex].ToInfo();
			if (buildingInfo2 == null || !buildingInfo2.isAvailable)
			{
				buildingConstructionPriorityDict.Remove(priorityBuildingIds[buildingIndex]);
			}
		}
		// The per-category and per-item production and consumption tracking is recreated empty
		// rather than restored.
		foreach (Item.Category resourceCategory in Game.instance.codex.GetResourceCategories())
		{
			itemCategoryProductionDatas[resourceCategory] = new List<BuildingProductionData>();
			itemCategoryConsumptionStatsDict[resourceCategory] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>(ItemDemandBaseSourceTypeComparer.instance);
		}
		List<ItemID> resourceIds = Game.instance.codex.GetResourceIds();
		int resourceIndex = resourceIds.Count;
		while (resourceIndex-- > 0)
		{
			ItemID itemID = resourceIds[resourceIndex];
			ResourceInfo resourceInfo = itemID.ToInfo();
			if (!resourceInfo.isAvailable || resourceInfo.category == Item.Category.NON_GAME)
			{
				continue;
			}
			itemProductionDatas[itemID] = new List<BuildingProductionData>();
			itemConsumptionStatsDict[itemID] = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, List<ItemConsumptionStat>>>(ItemDemandBaseSourceTypeComparer.instance);
			if (!itemTransportPriorities.ContainsKey(itemID) && itemID != ItemID.SAPLING)
			{
				itemTransportPriorities.Add(itemID, itemTransportPriorities.Count);
			}
			// Uses the presence of a day-history queue to tell whether this item was ever tracked.
			// Only items with no queue get fresh histories, quantity and demand entries, so
			// restored history is not reset.
			if (!itemCurrentProductionRateDayHistoryDict.ContainsKey(itemID))
			{
				itemHasProducedDict[itemID] = false;
				itemCurrentProductionRateDayHistoryDict[itemID] = new Queue<float>();
				itemCurrentProductionRateWeekHistoryDict[itemID] = new Queue<float>();
				itemMaximumProductionRateDayHistoryDict[itemID] = new Queue<float>();
				itemMaximumProductionRateWeekHistoryDict[itemID] = new Queue<float>();
				itemCurrentConsumptionRateDayHistoryDict[itemID] = new Queue<float>();
				itemCurrentConsumptionRateWeekHistoryDict[itemID] = new Queue<float>();
				itemMaximumConsumptionRateDayHistoryDict[itemID] = new Queue<float>();
				itemMaximumConsumptionRateWeekHistoryDict[itemID] = new Queue<float>();
				itemQuantityDict[itemID] = 0;
				itemQuantityDayHistoryDict[itemID] = new Queue<int>();
				itemQuantityWeekHistoryDict[itemID] = new Queue<int>();
				itemUrgentDemandBuildingUIdHashDict[itemID] = new HashSet<int>();
				itemUrgentDemandBuildingCountDict[itemID] = 0;
			}
		}
		// Only natural resource types missing from the visibility map get new sets and zeroed
		// counts. Existing entries stay as loaded.
		foreach (NaturalResourceInfo naturalResource in Game.instance.codex.GetNaturalResources())
		{
			if (!visibleNaturalResourceGroupIdDict.ContainsKey(naturalResource.typeId))
			{
				visibleNaturalResourceGroupIdDict[naturalResource.typeId] = new HashSet<int>();
				visibleMountainNaturalResourceMineUIdDict[naturalResource.typeId] = new HashSet<int>();
				availableNaturalResourceCount[naturalResource.typeId] = 0;
				visibleNaturalResourceCount[naturalResource.typeId] = 0;
			}
		}
		foreach (WaterContentInfo waterContent in Game.instance.codex.GetWaterContents())
		{
			if (!visibleWaterContentUIdDict.ContainsKey(waterContent.typeId))
			{
				visibleWaterContentUIdDict[waterContent.typeId] = new HashSet<int>();
			}
			if (!visibleWaterContentGroupIdDict.ContainsKey(waterContent.typeId))
			{
				visibleWaterContentGroupIdDict[waterContent.typeId] = new HashSet<int>();
			}
		}
	}

	/// <summary>
	/// Re-links each transport connection and indexes it by uid. If two connections share a uid,
	/// the later one overwrites the earlier in the lookup.
	/// </summary>
	public void OnPostDeserialise0()
	{
		foreach (TransportConnection transportConnection in transportConnections)
		{
			transportConnection.OnPostDeserialise(shouldReport: true);
			transportConnectionUIdDict[transportConnection.uid] = transportConnection;
		}
	}

	/// <summary>
	/// Finishes a load by resolving references and derived values. It relies on the keys set up by
	/// OnPrePostDeserialise and on other entities already being registered with Game for the uid
	/// lookups.
	/// </summary>
	public void OnPostDeserialise()
	{
		List<ResourceInfo> resourceInfos = Game.instance.codex.GetResourceInfos();
		int index = resourceInfos.Count;
		while (index-- > 0)
		{
			ItemID typeId = resourceInfos[index].typeId;
			ResourceInfo resourceInfo = typeId.ToInfo();
			// SAPLING is excluded here, so it never gains a transport priority or a quantity entry
			// in this pass. Missing entries are appended after existing priorities, in reverse
			// codex order.
			if (resourceInfo.isAvailable && resourceInfo.category != Item.Category.NON_GAME && typeId != ItemID.SAPLING)
			{
				if (!itemTransportPriorities.ContainsKey(typeId))
				{
					itemTransportPriorities.Add(typeId, itemTransportPriorities.Count);
				}
				if (!itemQuantityDict.ContainsKey(typeId))
				{
					itemQuantityDict.Add(typeId, 0);
				}
				if (!itemCategoryQuantityDict.ContainsKey(resourceInfos[index].category))
				{
					itemCategoryQuantityDict.Add(resourceInfos[index].category, 0);
				}
			}
		}

		// Raises any multiplier below 1 to 1. The tech checks then replace it with the value from
		// the highest researched tier.
		if (arrowDamageMultiplier < 1f)
		{
			arrowDamageMultiplier = 1f;
		}
		if (cannonballDamageMultiplier < 1f)
		{
			cannonballDamageMultiplier = 1f;
		}
		if (repairHitPointMultiplier < 1f)
		{
			repairHitPointMultiplier = 1f;
		}
		if (armourDamageReductionMultiplier < 1f)
		{
			armourDamageReductionMultiplier = 1f;
		}
		// Tiers are checked from 3 down to 1, so with tiers 1 and 2 researched the tier 2
		// multiplier wins.
		if (HasResearchedTech(TechID.ARROWS_3))
		{
			arrowDamageMultiplier = (TechID.ARROWS_3.ToInfo() as ArrowDamageTechInfo).damageMultiplier;
		}
		else if (HasResearchedTech(TechID.ARROWS_2))
		{
			arrowDamageMultiplier = (TechID.ARROWS_2.ToInfo() as ArrowDamageTechInfo).damageMultiplier;
		}
		else if (HasResearchedTech(TechID.ARROWS_1))
		{
			arrowDamageMultiplier = (TechID.ARROWS_1.ToInfo() as ArrowDamageTechInfo).damageMultiplier;
		}
		if (HasResearchedTech(TechID.CANNONBALL_DAMAGE_3))
		{
			cannonballDamageMultiplier = (TechID.CANNONBALL_DAMAGE_3.ToInfo() as CannonballDamageTechInfo).damageMultiplier;
		}
		else if (HasResearchedTech(TechID.CANNONBALL_DAMAGE_2))
		{
			cannonballDamageMultiplier = (TechID.CANNONBALL_DAMAGE_2.ToInfo() as CannonballDamageTechInfo).damageMultiplier;
		}
		else if (HasResearchedTech(TechID.CANNONBALL_DAMAGE_1))
		{
			cannonballDamageMultiplier = (TechID.CANNONBALL_DAMAGE_1.ToInfo() as CannonballDamageTechInfo).damageMultiplier;
		}
		if (HasResearchedTech(TechID.REPAIR_3))
		{
			repairHitPointMultiplier = (TechID.REPAIR_3.ToInfo() as MilitaryRepairTechInfo).hitPointMultiplier;
		}
		else if (HasResearchedTech(TechID.REPAIR_2))
		{
			repairHitPointMultiplier = (TechID.REPAIR_2.ToInfo() as MilitaryRepairTechInfo).hitPointMultiplier;
		}
		else if (HasResearchedTech(TechID.REPAIR_1))
		{
			repairHitPointMultiplier = (TechID.REPAIR_1.ToInfo() as MilitaryRepairTechInfo).hitPointMultiplier;
		}
		if (HasResearchedTech(TechID.ARMOUR_3))
		{
			armourDamageReductionMultiplier = (TechID.ARMOUR_3.ToInfo() as ArmourTechInfo).damageReductionMultiplier;
		}
		else if (HasResearchedTech(TechID.ARMOUR_2))
		{
			armourDamageReductionMultiplier = (TechID.ARMOUR_2.ToInfo() as ArmourTechInfo).damageReductionMultiplier;
		}
		else if (HasResearchedTech(TechID.ARMOUR_1))
		{
			armourDamageReductionMultiplier = (TechID.ARMOUR_1.ToInfo() as ArmourTechInfo).damageReductionMultiplier;
		}
		// Re-links each item demand to this player and to its sourcing building, and schedules its
		// next check. A demand whose building no longer resolves is logged and collected rather
		// than removed at once, so the loop over the fixed count stays valid.
		int i = 0;
		int count = itemDemands.Count;
		List<ItemDemand> leftoverItemDemands = new List<ItemDemand>();
        for (; i < count; i++)
		{
			ItemDemand itemDemand = itemDemands[i];
			itemDemand.player = this;
			itemDemand.OnPostDeserialise();
			if (itemDemand.sourcingBuilding != null)
			{
				itemDemand.sourcingBuilding.AddItemDemand(itemDemand);
				Game.instance.MarkItemDemand(itemDemand, itemDemand.checkTick);
            }
			else
			{
				Debug.LogErrorFormat("Oh dear, we have a leftover itemDemand[{0}] for building uid:{1} on player: {2}", itemDemand, itemDemand.ppSourceUId, name);
				leftoverItemDemands.Add(itemDemand);
            }
		}
		// Removes the collected orphan demands after the loop.
		index = leftoverItemDemands.Count;
		while (index-- > 0)
		{
			itemDemands.Remove(leftoverItemDemands[index]);
		}
		// Handles category demands the same way as item demands: they are linked and scheduled, or
		// logged and removed afterwards.
		i = 0;
		count = itemCategoryDemands.Count;
		List<ItemCategoryDemand> leftoverItemCategoryDemands = new List<ItemCategoryDemand>();
		for (; i < count; i++)
		{
			ItemCategoryDemand itemCategoryDemand = itemCategoryDemands[i];
			itemCategoryDemand.player = this;
			itemCategoryDemand.OnPostDeserialise();
			if (itemCategoryDemand.sourcingBuilding != null)
			{
				itemCategoryDemand.sourcingBuilding.AddItemCategoryDemand(itemCategoryDemand);
				Game.instance.MarkItemCategoryDemand(itemCategoryDemand, itemCategoryDemand.checkTick);
			}
			else
			{
				Debug.LogError("oh dear, we have a leftover itemCategoryDemand[{0}]] for building uid:{1}".FormatString(itemCategoryDemand.category, itemCategoryDemand.ppSourceUId));
				leftoverItemCategoryDemands.Add(itemCategoryDemand);
			}
		}
		index = leftoverItemCategoryDemands.Count;
		while (index-- > 0)
		{
			itemCategoryDemands.Remove(leftoverItemCategoryDemands[index]);
		}
		// Any researched PRINTING_1 or PRINTING_2 is swapped for its "a" variant in the researched
		// set, and the researching map below does the same.
		if (researchedTechHash.Contains(TechID.PRINTING_1))
		{
			researchedTechHash.Remove(TechID.PRINTING_1);
			researchedTechHash.Add(TechID.PRINTING_1a);
		}
		if (researchedTechHash.Contains(TechID.PRINTING_2))
		{
			researchedTechHash.Remove(TechID.PRINTING_2);
			researchedTechHash.Add(TechID.PRINTING_2a);
		}
		// Rebuilds researching and prioritised buildings from saved uids. Entries whose building
		// no longer resolves are left out.
		foreach (KeyValuePair<TechID, int> techEntry in ppResearchingTechUIdDict)
		{
			Building entityByUId = Game.instance.GetEntityByUId<Building>(techEntry.Value);
			if (entityByUId != null)
			{
				TechID key = techEntry.Key;
				if (key == TechID.PRINTING_1)
				{
					key = TechID.PRINTING_1a;
				}
				if (key == TechID.PRINTING_2)
				{
					key = TechID.PRINTING_2a;
				}
				researchingTechDict.Add(key, entityByUId);
			}
		}
		foreach (KeyValuePair<BuildingID, int> prioritisedEntry in ppPrioritisedBuildingUIdDict)
		{
			Building entityByUId = Game.instance.GetEntityByUId<Building>(prioritisedEntry.Value);
			if (entityByUId != null)
			{
				prioritisedBuildingDict[prioritisedEntry.Key] = entityByUId;
			}
		}
		// Unlike fish and the maps above, residences are added without a null check on the
		// resolved building.
		foreach (int ppUnsatisfiedResidencesUId in ppUnsatisfiedResidencesUIds)
		{
			unsatisfiedResidences.Add(Game.instance.GetEntityByUId<Building>(ppUnsatisfiedResidencesUId));
		}
		index = notifications2.Count;
		while (index-- > 0)
		{
			notifications2[index].OnPostDeserialise();
		}
		// Relationships are keyed by the other player's id. Two relationships toward the same
		// player would make Add throw.
		index = relationships.Count;
		while (index-- > 0)
		{
			PlayerRelationship playerRelationship = relationships[index];
			playerRelationship.OnPostDeserialise();
			relationshipDict.Add(playerRelationship.otherPlayer.gameId, playerRelationship);
		}
		index = trainSignals.Count;
		while (index-- > 0)
		{
			trainSignals[index].OnPostDeserialise();
		}
		// victoryPointData may be null here and is then skipped. The trader and cash data are
		// called without that guard.
		traderData.OnPostDeserialise(this);
		cashMoneyData.OnPostDeserialise(this);
		victoryPointData?.OnPostDeserialise(this);
		foreach (KeyValuePair<NaturalResourceID, List<NaturalResourceGroup>> groupEntry in availableNaturalResourceGroupDict)
		{
			index = groupEntry.Value.Count;
			while (index-- > 0)
			{
				groupEntry.Value[index].OnPostDeserialise();
			}
		}
		// If no military coordinates were restored, availability is recomputed for every owned
		// tile.
		if (availableMilitaryCoordHash.Count == 0)
		{
			foreach (FloorIntVector2 ccOwnedTileCoord in ccOwnedTileCoords)
			{
				RecheckTileForMilitaryAvailability(ccOwnedTileCoord);
			}
		}
		// Fish uids that no longer resolve to a water content are dropped.
		foreach (int ppAvailableFishUId in ppAvailableFishUIds)
		{
			WaterContent entityByUId2 = Game.instance.GetEntityByUId<WaterContent>(ppAvailableFishUId);
			if (entityByUId2 != null)
			{
				availableFish.Add(entityByUId2);
			}
		}
		// Each saved mine list replaces any list set up earlier for that resource type, so the map
		// holds the resolved mines in saved order.
		foreach (KeyValuePair<NaturalResourceID, int[]> ppAvailableMountainNaturalResourceMinesDict in ppAvailableMountainNaturalResourceMinesDict)
		{
			availableMountainNaturalResourceMinesDict[ppAvailableMountainNaturalResourceMinesDict.Key] = new List<MountainNaturalResourceMine>();
			i = 0;
			for (; i < ppAvailableMountainNaturalResourceMinesDict.Value.Length; i++)
			{
				availableMountainNaturalResourceMinesDict[ppAvailableMountainNaturalResourceMinesDict.Key].Add(Game.instance.GetEntityByUId<MountainNaturalResourceMine>(ppAvailableMountainNaturalResourceMinesDict.Value[i]));
			}
		}
		// Indexes advice items by advice type. If two items share a type, the one nearer the front
		// of the list wins, because the list is walked backwards.
		index = currentAdviceItems.Count;
		while (index-- > 0)
		{
			currentAdviceItems[index].OnPostDeserialise();
			currentAdviceItemsDict[currentAdviceItems[index].adviceType] = currentAdviceItems[index];
		}
		// Players with the older ai get free road post placement; the rest take the local user's
		// setting.
		if (ai != null)
		{
			hasFreeRoadPostPlacement = true;
		}
		else
		{
			hasFreeRoadPostPlacement = ProjectRomeUser.me.hasFreeRoadPostPlacement;
		}
		// A player with ai but no ai2 has ai finish loading and then gets a fresh AI2LogicData.
		// That new object is not passed through its own OnPostDeserialise here.
		if (ai != null && ai2 == null)
		{
			ai.OnPostDeserialise(this);
			ai2 = new AI2LogicData();
		}
		else if (ai2 != null)
		{
			ai2.OnPostDeserialise(this);
		}
		// Loads whose bundle version is below 769 make every storage building rebuild its demands.
		if (Game.instance.currentBundleVersion < 769)
		{
			foreach (BuildingStorageData buildingStorageData in buildingStorageDatas)
			{
				buildingStorageData.ForceCreateDemands();
			}
		}
		// byte.MaxValue marks that no vanquisher is set.
		if (ppVanquisherPlayerId != byte.MaxValue)
		{
			vanquisherPlayer = Game.instance.playerManager.GetPlayerByGameId(ppVanquisherPlayerId);
		}

		// For one specific frontier id, every pre-researched tech from the codex is added as
		// researched on load.
		if (Game.instance.activeFrontierId == "frontier_202412")
		{
			var preResearchedTechs = new List<TechInfo>();
			Game.instance.codex.GetPreResearchedTechs(ref preResearchedTechs);
			
			foreach (var add in preResearchedTechs)
			{
				AddResearchedTech(add.typeId, null, false);
			}
		}
	}

	/// <summary>
	/// Scans every map tile once and records visible water contents for this player. Grouped
	/// occupiers, with groupId above -1, are recorded by group id, and ungrouped ones by their own
	/// uid. Indexing by typeId needs the entries created in OnCreation or OnPrePostDeserialise, or
	/// a KeyNotFoundException follows.
	/// </summary>
	public void ProcessExistingVisibleWaterContents()
	{
		FloorData floorData = Game.instance.floorData;
		int i = floorData.width;
		int j = floorData.height;
		for (int x = 0; x < i; x++)
		{
			for (int y = 0; y < j; y++)
			{
				FloorTile floorTile = floorData.tiles[x, y];
				if (floorTile.GetFogOfWar(this) != FloorTile.FogOfWar.VISIBLE || !floorTile.GetTopWaterLayer().TryGetEnvironmentOccupier(out WaterContent occupier))
				{
					continue;
				}
				if (occupier.groupId > -1)
				{
					if (visibleWaterContentGroupIdDict[occupier.typeId].Add(occupier.groupId) && Game.instance.waterContentGroupDict.TryGetValue(occupier.groupId, out var _))
					{
					}
				}
				else
				{
					visibleWaterContentUIdDict[occupier.typeId].Add(occupier.uid);
				}
			}
		}
	}

	/// <summary>
	/// Schedules timestamp 9 relative to the current tick, and only if none is pending, so calling
	/// it again adds no duplicate.
	/// </summary>
	public void OnTempFixTimestamp()
	{
		if (!Game.instance.HasNextPlayerTimestamp(this, 9))
		{
			Game.instance.MarkNextPlayerTimestamp(this, Game.instance.gameTick + 14 + gameId, 9);
		}
	}

	public void OnStartGame()
	{
		InitiateAdvice();
		LoadCoordOverlays();
	}

	/// <summary>
	/// An empty name gets a fixed fallback colony name. Any other name is put into the localized
	/// base colony name. A null name would throw on Length.
	/// </summary>
	public void InitName(string name)
	{
		this.name = name;
		if (name.Length > 0)
		{
			colonyName = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("BaseColonyName", true, 0, true, false, null, null), this.name);
		}
		else
		{
			colonyName = "Alex's Colony";
		}
	}

	/// <summary>
	/// Schedules the export recheck two ticks ahead with Replace, so several calls within that
	/// window leave one pending entry. The NO_ONE case is logged but still scheduled.
	/// </summary>
	public void RecheckAllItemExports()
	{
		if (gameId == NO_ONE)
		{
			Debug.LogErrorFormat("RecheckAllItemExports for NO_ONE");
		}
		Game.instance.ReplaceNextPlayerTimestamp(this, Game.instance.gameTick + 2, 5);
	}

	/// <summary>
	/// Has every building recheck where its stored items should go, walking the list from the end.
	/// </summary>
	private void DoRecheckAllItemExports()
	{
		int buildingIndex = buildings.Count;

		while(buildingIndex-- > 0)
		{
			buildings[buildingIndex].CheckStoredItemsForDestination();
		}
	}
	/// <summary>
	/// Without free land routes this always returns dirt road. Brick is tested before stone, so a
	/// player with both techs gets brick.
	/// </summary>
	public LandRouteID GetCurrentRoadTypeId()
	{
		if (Game.instance.isFreeLandRoutes)
		{
			if (HasResearchedTech(TechID.LAND_ROUTES_BRICK))
			{
				return LandRouteID.BRICK_ROAD;
			}
			if (HasResearchedTech(TechID.LAND_ROUTES_STONE))
			{
				return LandRouteID.STONE_ROAD;
			}
		}
		return LandRouteID.DIRT_ROAD;
	}

	/// <summary>
	/// Follows the same rules as GetCurrentRoadTypeId, but returns path types.
	/// </summary>
	public LandRouteID GetCurrentPathTypeId()
	{
		if (Game.instance.isFreeLandRoutes)
		{
			if (HasResearchedTech(TechID.LAND_ROUTES_BRICK))
			{
				return LandRouteID.BRICK_PATH;
			}
			if (HasResearchedTech(TechID.LAND_ROUTES_STONE))
			{
				return LandRouteID.STONE_PATH;
			}
		}
		return LandRouteID.DIRT_PATH;
	}
}
