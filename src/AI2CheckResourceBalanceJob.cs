/*
 * Each call rescores every resource-balance weighting, picks the one with the highest total and
 * tries at most one corrective action for that item or item category. If the winner's itemTypeId
 * is not _NONE, a per-item switch compares last-day production with consumption, stock and
 * building counts. Otherwise its itemCategory drives a second switch. Actions are building
 * placements through logicData helpers, consumed placement specs, or upgrade commands recorded
 * through Game.instance.RecordUserCommand. Placement helpers and category entries are created
 * lazily, kept across calls in three dictionaries, and written and read in the same order by
 * Serialise and Deserialise.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2CheckResourceBalanceJob : AI2Job
{
	private bool isFirstRun = true;

	/// <summary>
	/// Placement helpers keyed by item category, created on first use and reused on later calls so
	/// a placement can carry on where it stopped; in this class only FOOD_LUXURY adds an entry.
	/// </summary>
	private Dictionary<Item.Category, AI2BuildingPlacement> itemCatBuildingPlacementDict = new Dictionary<Item.Category, AI2BuildingPlacement>(ItemCategoryComparer.instance);

	/// <summary>
	/// Placement helpers keyed by item, created on first use for CANNONBALLS, BOOKS, PAPER and
	/// LEATHER, and reused and processed again whenever that item wins the weighting.
	/// </summary>
	private Dictionary<ItemID, AI2BuildingPlacement> itemBuildingPlacementDict = new Dictionary<ItemID, AI2BuildingPlacement>(ItemIDComparer.instance);

	/// <summary>
	/// Per-category handlers that keep their own state between calls; only ALCOHOL creates one
	/// here, as an AI2CheckResourceAlcoholEntry.
	/// </summary>
	private Dictionary<Item.Category, AI2CheckResourceEntry> itemCategoryCheckResourceEntryDict = new Dictionary<Item.Category, AI2CheckResourceEntry>(ItemCategoryComparer.instance);

    /// <summary>
    /// Fixed type tag 14 for this job; the setter discards any assigned value, so the tag stays 14.
    /// </summary>
    public override byte byteTypeId
	{
		get
		{
			return 14;
		}
		set
		{
		}
	}

	/// <summary>
	/// Every return path in this method yields true, whether or not anything was built, upgraded or
	/// placed. The log receives the chosen weighting and the time spent scoring. Each rule first
	/// checks its conditions, then tries candidates in order and stops at the first success.
	/// </summary>
	public override bool Process(ref AI2JobProcessLog processLog)
	{
		// Starting at -1 lets a weighting with a total of 0 still win. Because the comparison is
		// strict, a later weighting with an equal total does not replace an earlier one.
		AI2ResourceBalanceCheckWeighting highestWeighting = null;
		int highestTotalWeighting = -1;
		// Start time for the scoring loop, so the log can report how long rescoring took.
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		int index;
		foreach (AI2ResourceBalanceCheckWeighting activeItemBalanceCheckWeighting in logicData.activeItemBalanceCheckWeightings)
		{
			// The score is recomputed before totalWeighting is read, so the comparison uses this
			// call's values rather than stale ones.
			activeItemBalanceCheckWeighting.ProcessWeighting();
			if (activeItemBalanceCheckWeighting.totalWeighting > highestTotalWeighting)
			{
				highestWeighting = activeItemBalanceCheckWeighting;
				highestTotalWeighting = activeItemBalanceCheckWeighting.totalWeighting;
			}
		}
		if (processLog.shouldLog)
		{
			// The elapsed seconds are turned into whole milliseconds, for example 0.0042 s * 1000
			// = 4.2, which rounds to 4.
			processLog.AddMessage(ReusableData.FormatString("TOOK:[{1}] HIGHEST: {0}", highestWeighting, Mathf.RoundToInt((Time.realtimeSinceStartup - realtimeSinceStartup) * 1000f)));
		}
		// The winner is cleared before any action runs, whatever the outcome of the rules below.
		highestWeighting.ClearWeighting();
		// An item-specific weighting takes precedence; the category branch runs only when
		// itemTypeId is _NONE.
		if (highestWeighting.itemTypeId != ItemID._NONE)
		{
			player.CalculateGlobalItemConsumptionScores(highestWeighting.itemTypeId, out var consumptionIncoming, out var consumptionOutgoing, ItemStatsMode.LAST_DAY);
			player.CalculateGlobalItemProductionScores(highestWeighting.itemTypeId, out var productionIncoming, out var productionOutgoing, ItemStatsMode.LAST_DAY);
			// Surplus is the difference of the outgoing last-day scores. BRICKS, GLASS and LOGS
			// test it below zero; the other rules use the ratio.
			float surplus = productionOutgoing - consumptionOutgoing;
			float productionRatio = 0f;
			// With zero consumption the ratio stays 0, so every "ratio below threshold" test
			// treats the item as short. For example, production 6 and consumption 4 give a ratio
			// of 1.5, which passes the 1.3 check for ENERGY_L1 and so skips that rule.
			if (consumptionOutgoing != 0f)
			{
				productionRatio = productionOutgoing / consumptionOutgoing;
			}
			float productivityRating = 0f;
			switch (highestWeighting.itemTypeId)
			{
			case ItemID.ENERGY_L1:
			{
				// ENERGY_L1 acts only when the ratio is below 1.3, fewer than 12 are stored and
				// some simple food has already been produced.
				if (!(productionRatio < 1.3f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 12 || !player.HasProducedItemByCategory(Item.Category.FOOD_SIMPLE))
				{
					break;
				}
				int residenceCount = player.buildingCountDict[BuildingID.Residence];
				player.CalculateGlobalProductivityRatingForBuildingType(BuildingID.Residence, Age.LEVEL_1, ItemStatsMode.LAST_DAY, out productivityRating);
				// A level-1 residence is attempted when there are fewer than 3 residences, or when
				// they run at more than 0.7 productivity, and at most one is under construction. A
				// successful build ends the rule.
				if ((residenceCount < 3 || productivityRating > 0.7f) && player.buildingsConstructionDict[BuildingID.Residence].Count < 2 && logicData.TryBuildResidence(Age.LEVEL_1, ref ReusableData.tempAILayer, ref processLog))
				{
					break;
				}
				// Upgrades are considered only when level-2 residences outnumber level-1 ones.
				if (player.ageBuildingCountDict[Age.LEVEL_2][BuildingID.Residence] > player.ageBuildingCountDict[Age.LEVEL_1][BuildingID.Residence])
				{
					// A lumberjack hut upgrade is started only when no hut is already upgrading.
					// The first hut that can upgrade gets the command.
					if (player.buildingsUpgradeDict[BuildingID.Lumberjack_Hut].Count == 0)
					{
						foreach (Building lumberjackHut in player.ageBuildingsDict[Age.LEVEL_1][BuildingID.Lumberjack_Hut])
						{
							if (lumberjackHut.CanUpgrade())
							{
								Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(lumberjackHut, isOn: true), player);
								return true;
							}
						}
					}
					// If a surface mine is already upgrading, no other one is started. Otherwise
					// the first upgradable level-1 mine gets the command, and the outer return
					// true follows.
					if (player.buildingsUpgradeDict[BuildingID.Surface_Mine].Count != 0)
					{
						break;
					}
					{
						foreach (Building surfaceMine in player.ageBuildingsDict[Age.LEVEL_1][BuildingID.Surface_Mine])
						{
							if (surfaceMine.CanUpgrade())
							{
								Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(surfaceMine, isOn: true), player);
								break;
							}
						}
						break;
					}
				}
				break;
			}
			case ItemID.ENERGY_L2:
			{
				// ENERGY_L2 acts when the ratio is below 3 and fewer than 12 are stored.
				if (!(productionRatio < 3f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 12)
				{
					break;
				}
				player.CalculateGlobalProductivityRatingForBuildingType(BuildingID.Residence, Age.LEVEL_2, ItemStatsMode.LAST_DAY, out productivityRating);
				List<Building> residenceBuildings = player.buildingsDict[BuildingID.Residence];
				int level1Count = 0;
				int level2Count = 0;
				int upgradingCount = 0;
				{
					// One pass counts level-1 residences, how many of them are upgrading, and
					// level-2 residences. Residences at other ages are ignored.
					foreach (Building residence in residenceBuildings)
					{
						switch (residence.age)
						{
						case Age.LEVEL_1:
							level1Count++;
							if (residence.IsUpgrading())
							{
								upgradingCount++;
							}
							break;
						case Age.LEVEL_2:
							level2Count++;
							break;
						}
					}
					// Stop when two or more level-2 residences are running below 0.7 productivity,
					// or when two upgrades are already in progress.
					if ((level2Count >= 2 && productivityRating < 0.7f) || upgradingCount >= 2)
					{
						break;
					}
					if (level1Count > 0)
					{
						List<Building> ciderPresses = player.buildingsDict[BuildingID.Cider_Press];
						// Each cider press is tried from the newest list entry back. The
						// pathfinder looks for the upgradable level-1 residence closest to the
						// press's flag, with 500 passed as the search bound. Presses without a
						// flag are skipped.
						for (int i = ciderPresses.Count; i-- > 0;)
						{
							Building ciderPress = ciderPresses[i];
							Building upgradeTarget = null;
							if (ciderPress.flag != null && RoutePathfinder.FindUpgradeableBuildingClosestTo(BuildingID.Residence, Age.LEVEL_1, ciderPress.flag, 500, ref upgradeTarget))
							{
								Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(upgradeTarget, isOn: true), player);
								return true;
							}
						}
						// If no residence is reachable from a press, the newest level-1 residence
						// that can upgrade is used instead. If none can, the rule ends without
						// action.
						for (int i = residenceBuildings.Count; i-- > 0;)
						{
							Building residence = residenceBuildings[i];
							if (residence.age == Age.LEVEL_1 && residence.CanUpgrade())
							{
								Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(residence, isOn: true), player);
								return true;
							}
						}
						break;
					}
					// With no level-1 residences left to upgrade, a new level-2 residence is
					// attempted. Both outcomes end the rule.
					if (logicData.TryBuildResidence(Age.LEVEL_2, ref ReusableData.tempAILayer, ref processLog))
					{
						break;
					}
					break;
				}
			}
			case ItemID.ENERGY_L3:
			{
				// ENERGY_L3 also requires the CONSTRUCTION_INDUSTRIAL tech, and it uses a ratio
				// threshold of 2.
				if (!(productionRatio < 2f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 12 || !player.HasResearchedTech(TechID.CONSTRUCTION_INDUSTRIAL))
				{
					break;
				}
				player.CalculateGlobalProductivityRatingForBuildingType(BuildingID.Residence, Age.LEVEL_3, ItemStatsMode.LAST_DAY, out productivityRating);
				List<Building> residenceBuildings = player.buildingsDict[BuildingID.Residence];
				int level2Count = 0;
				int level3Count = 0;
				int upgradingCount = 0;
				{
					foreach (Building residence in residenceBuildings)
					{
						switch (residence.age)
						{
						case Age.LEVEL_2:
							level2Count++;
							if (residence.IsUpgrading())
							{
								upgradingCount++;
							}
							break;
						case Age.LEVEL_3:
							level3Count++;
							break;
						}
					}
					// Logs the item and the level-3 residence productivity each time this rule
					// gets past its entry checks.
					Log("PROD", ReusableData.FormatString("{0}:{1}", highestWeighting.itemTypeId.ToString(), productivityRating));
					if ((level3Count >= 2 && productivityRating < 0.7f) || upgradingCount >= 2)
					{
						break;
					}
					if (level2Count > 0)
					{
						List<Building> bakeries = player.buildingsDict[BuildingID.Bakery];
						for (int i = bakeries.Count; i-- > 0;)
						{
							Building bakery = bakeries[i];
							Building upgradeTarget = null;
							if (bakery.flag != null && RoutePathfinder.FindUpgradeableBuildingClosestTo(BuildingID.Residence, Age.LEVEL_2, bakery.flag, 500, ref upgradeTarget))
							{
								Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(upgradeTarget, isOn: true), player);
								return true;
							}
						}
						// Wheat farms are searched as a second source after bakeries, using the
						// same closest-upgradable-residence lookup for level-2 residences.
						List<Building> wheatFarms = player.buildingsDict[BuildingID.Wheat_Farm];
						for (int i = wheatFarms.Count; i-- > 0;)
						{
							Building wheatFarm = wheatFarms[i];
							Building upgradeTarget = null;
							if (wheatFarm.flag != null && RoutePathfinder.FindUpgradeableBuildingClosestTo(BuildingID.Residence, Age.LEVEL_2, wheatFarm.flag, 500, ref upgradeTarget))
							{
								Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(upgradeTarget, isOn: true), player);
								return true;
							}
						}
						for (int i = residenceBuildings.Count; i-- > 0;)
						{
							Building residence = residenceBuildings[i];
							if (residence.age == Age.LEVEL_2 && residence.CanUpgrade())
							{
								Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(residence, isOn: true), player);
								return true;
							}
						}
						break;
					}
					if (logicData.TryBuildResidence(Age.LEVEL_3, ref ReusableData.tempAILayer, ref processLog))
					{
						break;
					}
					break;
				}
			}
			case ItemID.PLANKS:
			{
				// PLANKS continues when there is no sawmill at all; once one exists, it needs a
				// ratio below 1 and fewer than 10 stored.
				if (player.buildingCountDict[BuildingID.Sawmill] != 0 && (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10))
				{
					break;
				}
				int maxSawmills = 3;
				// At most 3 sawmills, and none may be under construction. The first lumberjack hut
				// that gets a sawmill within distance 10 ends the loop.
				if (player.buildingCountDict[BuildingID.Sawmill] >= maxSawmills || player.buildingsConstructionDict[BuildingID.Sawmill].Count != 0)
				{
					break;
				}
				int maxDistance = 10;
				foreach (Building lumberjackHut in player.buildingsDict[BuildingID.Lumberjack_Hut])
				{
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Sawmill, Age.LEVEL_1, lumberjackHut.occupierData.mainBaseLayer, maxDistance))
					{
						break;
					}
				}
				break;
			}
			case ItemID.APPLES:
			{
				// APPLES needs a ratio below 0.9, fewer than 12 stored and no orchard under
				// construction. A null spec list ends the rule.
				if (!(productionRatio < 0.9f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 12 || player.buildingsConstructionDict[BuildingID.Orchard].Count != 0)
				{
					break;
				}
				List<AI2BuildingPlacementSpec> orchardSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Orchard);
				if (orchardSpecs == null)
				{
					break;
				}
				// Only the first 20 specs are considered, walked from the highest index down. With
				// 35 specs, indices 19 down to 0 are tried.
				for (int i = Mathf.Min(orchardSpecs.Count, 20); i-- > 0;)
				{
					AI2BuildingPlacementSpec spec = orchardSpecs[i];
					if (logicData.TryBuildAt(BuildingID.Orchard, Age.LEVEL_1, spec))
					{
						// A spec that was built on is unreserved and removed from logicData, so no
						// later call tries it again. The loop breaks right away, so the removal
						// does not disturb the walk.
						spec.Unreserve(logicData);
						logicData.RemoveBuildingPlacementSpec(spec);
						break;
					}
				}
				break;
			}
			case ItemID.BRICKS:
			{
				// BRICKS acts on a negative surplus, fewer than 12 stored and no brickyard under
				// construction.
				if (!(surplus < 0f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 12 || player.buildingsConstructionDict[BuildingID.Brickyard].Count > 0)
				{
					break;
				}
				bool foundClay = false;
				List<Building> shaftMines = player.buildingsDict[BuildingID.Shaft_Mine];
				index = shaftMines.Count;
				// Clay shaft mines come first, then clay surface mines. Each success returns at
				// once, and a clay mine that fails still sets foundClay.
				while (index-- > 0)
				{
					Building shaftMine = shaftMines[index];
					if ((shaftMine.productionData as BuildingProductionMountainMineData).naturalResourceMine.naturalResourceTypeId == NaturalResourceID.CLAY)
					{
						foundClay = true;
						if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Brickyard, shaftMine.occupierData.GetMainEntranceLayer(), 15))
						{
							return true;
						}
					}
				}
				List<Building> surfaceMines = player.buildingsDict[BuildingID.Surface_Mine];
				index = surfaceMines.Count;
				while (index-- > 0)
				{
					Building surfaceMine = surfaceMines[index];
					if ((surfaceMine.productionData as BuildingProductionResourceCollectorData).targetNaturalResourceTypeId == NaturalResourceID.CLAY)
					{
						foundClay = true;
						if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Brickyard, surfaceMine.occupierData.GetMainEntranceLayer(), 15))
						{
							return true;
						}
					}
				}
				// The watchtower fallback runs only if the player has at least one clay mine.
				if (!foundClay)
				{
					break;
				}
				List<Building> watchtowers = player.buildingsDict[BuildingID.Watchtower];
				// At most the first three watchtowers are tried, at indices 2, 1 and 0 with a
				// distance of 10.
				for (index = Mathf.Min(watchtowers.Count, 3); index-- > 0;)
				{
					Building watchtower = watchtowers[index];
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Brickyard, watchtower.occupierData.GetMainEntranceLayer(), 10))
					{
						return true;
					}
				}
				break;
			}
			case ItemID.GLASS:
			{
				// GLASS acts on a negative surplus with no glassworks under construction. It tries
				// near quartz shaft mines first.
				if (!(surplus < 0f) || player.buildingsConstructionDict[BuildingID.Glassworks].Count != 0)
				{
					break;
				}
				index = player.buildingsDict[BuildingID.Shaft_Mine].Count;
				while (index-- > 0)
				{
					if ((player.buildingsDict[BuildingID.Shaft_Mine][index].productionData as BuildingProductionMountainMineData).targetNaturalResourceTypeId == NaturalResourceID.QUARTZ && logicData.TryBuildBuildingClosestToLayer(BuildingID.Glassworks, player.buildingsDict[BuildingID.Shaft_Mine][index].occupierData.mainBaseLayer, 15))
					{
						return true;
					}
				}
				// The last fallback aims at the last building in player.buildings. Its result is
				// not checked.
				logicData.TryBuildBuildingClosestToLayer(BuildingID.Glassworks, player.buildings[player.buildings.Count - 1].occupierData.mainBaseLayer, 15);
				break;
			}
			case ItemID.LOGS:
			{
				// LOGS acts on a negative surplus, fewer than 12 stored and some simple food
				// produced.
				if (!(surplus < 0f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 12 || !player.HasProducedItemByCategory(Item.Category.FOOD_SIMPLE))
				{
					break;
				}
				int maxLumberjacks = 7;
				if (player.buildingCountDict[BuildingID.Fletcher] > 0)
				{
					maxLumberjacks = 10;
				}
				// The target is 2 plus half the watchtowers, capped at 7, or 10 once a fletcher
				// exists. With 7 watchtowers the target is 2 + 3 = 5; with 20 it is 12, capped to
				// 7 or 10.
				int targetLumberjacks = 2 + Mathf.FloorToInt(player.buildingCountDict[BuildingID.Watchtower] / 2);
				if (targetLumberjacks > maxLumberjacks)
				{
					targetLumberjacks = maxLumberjacks;
				}
				if (player.buildingCountDict[BuildingID.Lumberjack_Hut] >= targetLumberjacks || player.buildingsConstructionDict[BuildingID.Lumberjack_Hut].Count != 0)
				{
					break;
				}
				// Queued target layers are tried newest first. A layer that gets a hut within
				// distance 8 is removed so it is not used again.
				if (logicData.targetLumberjackFloorTileLayers.Count > 0)
				{
					index = logicData.targetLumberjackFloorTileLayers.Count;
					while (index-- > 0)
					{
						if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, logicData.targetLumberjackFloorTileLayers[index].layer, 8))
						{
							logicData.targetLumberjackFloorTileLayers.RemoveAt(index);
							return true;
						}
					}
				}
				List<Building> forestries = player.buildingsDict[BuildingID.Forestry];
				index = forestries.Count;
				while (index-- > 0)
				{
					Building forestry = forestries[index];
					FloorIntVector2 targetCoord = (forestry.productionData as BuildingProductionForestryData).lastPlantedCoord;
					// A zero lastPlantedCoord stands for "nothing planted yet", so the forestry's
					// own base coordinate is used instead.
					if (targetCoord == FloorIntVector2.ZERO)
					{
						targetCoord = forestry.occupierData.mainBaseLayer.coord;
					}
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, targetCoord, 15))
					{
						return true;
					}
				}
				// The last fallback builds near the headquarters. Only a success returns here; a
				// failure ends the rule through the break.
				if (!logicData.TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, player.headquarters.occupierData.mainBaseLayer.coord, 15))
				{
					break;
				}
				return true;
			}
			case ItemID.SAPLING:
			{
				// Because of precedence this reads (enough trees AND a forestry exists AND ratio
				// at least 0.5) OR no simple food produced. Either case skips SAPLING.
				if (player.availableTreeCount >= 30 && player.buildingCountDict[BuildingID.Forestry] != 0 && !(productionRatio < 0.5f) || !player.HasProducedItemByCategory(Item.Category.FOOD_SIMPLE))
				{
					break;
				}
				// One forestry is allowed per two lumberjack huts, capped at 3. For example, 5
				// huts give 2 and 9 huts give 4, capped to 3.
				int targetForestries = Mathf.FloorToInt(player.buildingCountDict[BuildingID.Lumberjack_Hut] / 2);
				if (targetForestries > 3)
				{
					targetForestries = 3;
				}
				if (player.buildingCountDict[BuildingID.Forestry] >= targetForestries || player.buildingsConstructionDict[BuildingID.Forestry].Count != 0)
				{
					break;
				}
				{
					// Forestries are placed within distance 20 of lumberjack hut entrances, trying
					// the newest hut first.
					index = player.buildingsDict[BuildingID.Lumberjack_Hut].Count;
					while (index-- > 0)
					{
						if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Forestry, Age.LEVEL_1, player.buildingsDict[BuildingID.Lumberjack_Hut][index].occupierData.GetMainEntranceLayer(), 20))
						{
							return true;
						}
					}
					break;
				}
			}
			case ItemID.WATER:
				// WATER needs a ratio below 1 and fewer than 10 stored. Wells are tried within
				// distance 10 of residences, newest first.
				if (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10)
				{
					break;
				}
				index = player.residences.Count;
				while (index-- > 0)
				{
					Building residence = player.residences[index];
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Well, Age.LEVEL_1, residence.occupierData.mainBaseLayer, 10))
					{
						return true;
					}
				}
				break;
			case ItemID.ARROWS:
			{
				// Precedence makes this: requirements unmet, OR (a fletcher exists AND ratio at
				// least 1), OR 10 or more stored. Any of these skips ARROWS.
				if (!Requirement.CheckRequirements(player, BuildingID.Fletcher.ToInfo().requirements) || player.buildingsDict[BuildingID.Fletcher].Count != 0 && !(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10)
				{
					break;
				}
				int maxFletchers = 4;
				// At most 4 fletchers, and none may be under construction.
				if (player.buildingsConstructionDict[BuildingID.Fletcher].Count != 0 || player.buildingCountDict[BuildingID.Fletcher] >= maxFletchers)
				{
					break;
				}
				{
					// A pooled list of lumberjack huts with last-week productivity above 0.2. It
					// is handed back to ReusableData on both exits below.
					List<Building> buildingList = ReusableData.GetBuildingList();
					foreach (Building lumberjackHut in player.buildingsDict[BuildingID.Lumberjack_Hut])
					{
						if (lumberjackHut.productionData.GetProductivityFactor(ItemStatsMode.LAST_WEEK) > 0.2f)
						{
							buildingList.Add(lumberjackHut);
						}
					}
					// Sorts farthest from the headquarters first, with ties ordered by ascending
					// uid. The loop below reads from the end, so the nearest hut is tried first.
					// For example, distances 3, 9, 5 sort to 9, 5, 3, and 3 is tried first.
					buildingList.Sort(delegate(Building b1, Building b2)
					{
						int distance1 = FloorIntVector2.CheapIntDistance(b1.occupierData.mainBaseLayer.coord, player.headquarters.occupierData.mainBaseLayer.coord);
						int distance2 = FloorIntVector2.CheapIntDistance(b2.occupierData.mainBaseLayer.coord, player.headquarters.occupierData.mainBaseLayer.coord);
						if (distance1 < distance2)
						{
							return 1;
						}
						return (distance2 < distance1) ? (-1) : b1.uid.CompareTo(b2.uid);
					});
					// At most 5 huts are tried; each failed attempt uses one up.
					int attemptsLeft = 5;
					index = buildingList.Count;
					while (index-- > 0 && attemptsLeft > 0)
					{
						if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Fletcher, buildingList[index].occupierData.GetMainEntranceLayer(), 15))
						{
							ReusableData.Release(buildingList);
							return true;
						}
						attemptsLeft--;
					}
					ReusableData.Release(buildingList);
					attemptsLeft = 5;
					// The 5-attempt budget is reset for level-2 watchtowers. Towers with nothing
					// in range are skipped without using an attempt.
					List<Building> watchtowers = player.ageBuildingsDict[Age.LEVEL_2][BuildingID.Watchtower];
					index = watchtowers.Count;
					while (index-- > 0 && attemptsLeft > 0)
					{
						if (watchtowers[index].militaryData.allBuildingsInRange.Count > 0)
						{
							if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Fletcher, watchtowers[index].occupierData.GetMainEntranceLayer(), 15))
							{
								return true;
							}
							attemptsLeft--;
						}
					}
					break;
				}
			}
			case ItemID.CANNONBALLS:
			{
				// CANNONBALLS needs a weaponsmith to be placeable and none under construction. It
				// tries within distance 10 of each blast furnace first.
				if (!player.CanPlaceBuildingAtAge(BuildingID.Weaponsmith, Age.LEVEL_1) || player.buildingsConstructionDict[BuildingID.Weaponsmith].Count != 0)
				{
					break;
				}
				foreach (Building blastFurnace in player.buildingsDict[BuildingID.Blast_Furnace])
				{
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Weaponsmith, blastFurnace.occupierData.mainBaseLayer.coord, 10))
					{
						return true;
					}
				}
				// Falls back to a placement helper created once for this item and processed on
				// every later selection.
				if (!itemBuildingPlacementDict.TryGetValue(highestWeighting.itemTypeId, out var placement))
				{
					placement = new AI2BuildingPlacement();
					placement.OnCreation(BuildingID.Weaponsmith);
					itemBuildingPlacementDict[highestWeighting.itemTypeId] = placement;
				}
				placement.Process(logicData);
				break;
			}
			case ItemID.IRON:
			{
				// IRON needs a ratio below 1, fewer than 10 stored and no blast furnace under
				// construction. Coal or iron-ore mines of either kind are tried first.
				if (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10 || player.buildingsConstructionDict[BuildingID.Blast_Furnace].Count > 0)
				{
					break;
				}
				bool foundOre = false;
				List<Building> shaftMines = player.buildingsDict[BuildingID.Shaft_Mine];
				index = shaftMines.Count;
				while (index-- > 0)
				{
					Building shaftMine = shaftMines[index];
					NaturalResourceID resourceTypeId = (shaftMine.productionData as BuildingProductionMountainMineData).naturalResourceMine.naturalResourceTypeId;
					if (resourceTypeId == NaturalResourceID.COAL || resourceTypeId == NaturalResourceID.IRON_ORE)
					{
						foundOre = true;
						if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Blast_Furnace, shaftMine.occupierData.GetMainEntranceLayer(), 15))
						{
							return true;
						}
					}
				}
				List<Building> surfaceMines = player.buildingsDict[BuildingID.Surface_Mine];
				index = surfaceMines.Count;
				while (index-- > 0)
				{
					Building surfaceMine = surfaceMines[index];
					NaturalResourceID resourceTypeId = (surfaceMine.productionData as BuildingProductionResourceCollectorData).targetNaturalResourceTypeId;
					if (resourceTypeId == NaturalResourceID.COAL || resourceTypeId == NaturalResourceID.IRON_ORE)
					{
						foundOre = true;
						if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Blast_Furnace, surfaceMine.occupierData.GetMainEntranceLayer(), 15))
						{
							return true;
						}
					}
				}
				// Mountain mine specs for coal or iron ore count only when the land layer at their
				// entrance belongs to this player.
				List<AI2BuildingPlacementSpec> mineSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Mountain_Mine);
				index = mineSpecs.Count;
				while (index-- > 0)
				{
					AI2MountainMinePlacementSpec mineSpec = mineSpecs[index] as AI2MountainMinePlacementSpec;
					NaturalResourceID resourceTypeId = mineSpec.naturalResourceTypeId;
					if (resourceTypeId == NaturalResourceID.COAL || resourceTypeId == NaturalResourceID.IRON_ORE)
					{
						FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(mineSpec.entranceCoord);
						if (landLayer.parentTile.owner == player)
						{
							foundOre = true;
							if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Blast_Furnace, landLayer, 10))
							{
								return true;
							}
						}
					}
				}
				// Without any coal or iron-ore source, the watchtower fallback is skipped.
				if (!foundOre)
				{
					break;
				}
				List<Building> watchtowers = player.buildingsDict[BuildingID.Watchtower];
				for (index = Mathf.Min(watchtowers.Count, 3); index-- > 0;)
				{
					Building watchtower = watchtowers[index];
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Blast_Furnace, watchtower.occupierData.GetMainEntranceLayer(), 10))
					{
						return true;
					}
				}
				break;
			}
			case ItemID.TOOLS:
			{
				// TOOLS acts only while the player has no blacksmith at all, with a ratio below 1
				// and fewer than 10 stored.
				if (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10 || player.buildingCountDict[BuildingID.Blacksmith] > 0)
				{
					break;
				}
				// Blacksmith sites are tried within distance 10 of blast furnaces, then within 15
				// of coal or iron-ore shaft mines.
				List<Building> blastFurnaces = player.buildingsDict[BuildingID.Blast_Furnace];
				index = blastFurnaces.Count;
				while (index-- > 0)
				{
					Building blastFurnace = blastFurnaces[index];
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Blacksmith, blastFurnace.occupierData.GetMainEntranceLayer(), 10))
					{
						return true;
					}
				}
				List<Building> shaftMines = player.buildingsDict[BuildingID.Shaft_Mine];
				index = shaftMines.Count;
				while (index-- > 0)
				{
					Building shaftMine = shaftMines[index];
					NaturalResourceID resourceTypeId = (shaftMine.productionData as BuildingProductionMountainMineData).naturalResourceMine.naturalResourceTypeId;
					if ((resourceTypeId == NaturalResourceID.COAL || resourceTypeId == NaturalResourceID.IRON_ORE) && logicData.TryBuildBuildingClosestToLayer(BuildingID.Blacksmith, shaftMine.occupierData.GetMainEntranceLayer(), 15))
					{
						return true;
					}
				}
				List<AI2BuildingPlacementSpec> mineSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Mountain_Mine);
				index = mineSpecs.Count;
				while (index-- > 0)
				{
					AI2MountainMinePlacementSpec mineSpec = mineSpecs[index] as AI2MountainMinePlacementSpec;
					NaturalResourceID resourceTypeId = mineSpec.naturalResourceTypeId;
					if (resourceTypeId == NaturalResourceID.COAL || resourceTypeId == NaturalResourceID.IRON_ORE)
					{
						FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(mineSpec.entranceCoord);
						if (landLayer.parentTile.owner == player && logicData.TryBuildBuildingClosestToLayer(BuildingID.Blast_Furnace, landLayer, 10))
						{
							return true;
						}
					}
				}
				// Like the other rules, the last fallback tries at most the first three
				// watchtowers.
				List<Building> watchtowers = player.buildingsDict[BuildingID.Watchtower];
				for (index = Mathf.Min(watchtowers.Count, 3); index-- > 0;)
				{
					Building watchtower = watchtowers[index];
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Blacksmith, watchtower.occupierData.GetMainEntranceLayer(), 10))
					{
						return true;
					}
				}
				break;
			}
			case ItemID.FLOUR:
			{
				// FLOUR places a flour mill within distance 15 of a bakery. With no bakeries
				// nothing is attempted.
				if (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10 || player.buildingsConstructionDict[BuildingID.Flour_Mill].Count != 0)
				{
					break;
				}
				List<Building> bakeries = player.buildingsDict[BuildingID.Bakery];
				index = bakeries.Count;
				while (index-- > 0)
				{
					Building bakery = bakeries[index];
					if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Flour_Mill, bakery.occupierData.GetMainEntranceLayer(), 15))
					{
						return true;
					}
				}
				break;
			}
			case ItemID.BOOKS:
			{
				// BOOKS, PAPER and LEATHER share one pattern: the ratio is below 1, fewer than 10
				// are stored, the building can be placed and none is under construction. Then the
				// item's persistent placement helper is processed.
				if (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10 || !player.CanPlaceBuildingAtAge(BuildingID.Printing_Press, Age.LEVEL_1) || player.buildingsConstructionDict[BuildingID.Printing_Press].Count != 0)
				{
					break;
				}
				if (!itemBuildingPlacementDict.TryGetValue(highestWeighting.itemTypeId, out var placement))
				{
					placement = new AI2BuildingPlacement();
					placement.OnCreation(BuildingID.Printing_Press);
					itemBuildingPlacementDict[highestWeighting.itemTypeId] = placement;
				}
				placement.Process(logicData);
				break;
			}
			case ItemID.PAPER:
			{
				if (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10 || !player.CanPlaceBuildingAtAge(BuildingID.Paper_Mill, Age.LEVEL_1) || player.buildingsConstructionDict[BuildingID.Paper_Mill].Count != 0)
				{
					break;
				}
				if (!itemBuildingPlacementDict.TryGetValue(highestWeighting.itemTypeId, out var placement))
				{
					placement = new AI2BuildingPlacement();
					placement.OnCreation(BuildingID.Paper_Mill);
					itemBuildingPlacementDict[highestWeighting.itemTypeId] = placement;
				}
				placement.Process(logicData);
				break;
			}
			case ItemID.LEATHER:
			{
				if (!(productionRatio < 1f) || player.itemQuantityDict[highestWeighting.itemTypeId] >= 10 || !player.CanPlaceBuildingAtAge(BuildingID.Tannery, Age.LEVEL_1) || player.buildingsConstructionDict[BuildingID.Tannery].Count != 0)
				{
					break;
				}
				if (!itemBuildingPlacementDict.TryGetValue(highestWeighting.itemTypeId, out var placement))
				{
					placement = new AI2BuildingPlacement();
					placement.OnCreation(BuildingID.Tannery);
					itemBuildingPlacementDict[highestWeighting.itemTypeId] = placement;
				}
				placement.Process(logicData);
				break;
			}
			case ItemID.WHEAT:
			{
				// WHEAT skips any ratio or stock test; it only needs a placeable wheat farm with
				// none under construction.
				if (!player.CanPlaceBuildingAtAge(BuildingID.Wheat_Farm, Age.LEVEL_1) || player.buildingsConstructionDict[BuildingID.Wheat_Farm].Count != 0)
				{
					break;
				}
				List<AI2BuildingPlacementSpec> wheatFarmSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Wheat_Farm);
				if (wheatFarmSpecs == null)
				{
					break;
				}
				for (int i = Mathf.Min(wheatFarmSpecs.Count, 20); i-- > 0;)
				{
					AI2BuildingPlacementSpec spec = wheatFarmSpecs[i];
					if (logicData.TryBuildAt(BuildingID.Wheat_Farm, Age.LEVEL_1, spec))
					{
						spec.Unreserve(logicData);
						logicData.RemoveBuildingPlacementSpec(spec);
						break;
					}
				}
				break;
			}
			case ItemID.HIDE:
			{
				// HIDE has no entry checks; a cow farm is tried on the first of up to 20 specs
				// that accepts it.
				List<AI2BuildingPlacementSpec> cowFarmSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Cow_Farm);
				if (cowFarmSpecs == null)
				{
					break;
				}
				for (int i = Mathf.Min(cowFarmSpecs.Count, 20); i-- > 0;)
				{
					AI2BuildingPlacementSpec spec = cowFarmSpecs[i];
					if (logicData.TryBuildAt(BuildingID.Cow_Farm, Age.LEVEL_1, spec))
					{
						spec.Unreserve(logicData);
						logicData.RemoveBuildingPlacementSpec(spec);
						break;
					}
				}
				break;
			}
			}
			// After any item rule the method returns, so the category branch never runs for an
			// item weighting.
			return true;
		}
		// Category 0 is treated as "no category", and then nothing more is done.
		if (highestWeighting.itemCategory != 0)
		{
			player.CalculateGlobalItemCategoryConsumptionScores(highestWeighting.itemCategory, out var categoryConsumptionIncoming, out var categoryConsumptionOutgoing, ItemStatsMode.LAST_DAY);
			player.CalculateGlobalItemCategoryProductionScores(highestWeighting.itemCategory, out var categoryProductionIncoming, out var categoryProductionOutgoing, ItemStatsMode.LAST_DAY);
			float categorySurplus = categoryProductionOutgoing - categoryConsumptionOutgoing;
			float categoryRatio = 0f;
			// As with items, zero consumption leaves the ratio at 0, which reads as a shortage.
			if (categoryConsumptionOutgoing > 0f)
			{
				categoryRatio = categoryProductionOutgoing / categoryConsumptionOutgoing;
			}
			if (processLog.shouldLog)
			{
				// Logs the category name, surplus and ratio to two decimals, and the stored
				// quantity.
				processLog.AddMessage(ReusableData.FormatString("{0}-surp:{1},factor:{2},stored:{3}", highestWeighting.itemCategory.ToName(), categorySurplus.ToString("0.00"), categoryRatio.ToString("0.00"), player.itemCategoryQuantityDict[highestWeighting.itemCategory]));
			}
			switch (highestWeighting.itemCategory)
			{
			case Item.Category.FOOD_SIMPLE:
				// When simple food is not short (ratio at least 0.9 or 10 stored), a fishing hut
				// is still tried from the unsorted specs, unless one is already under
				// construction.
				if (categoryRatio >= 0.9f || player.itemCategoryQuantityDict[highestWeighting.itemCategory] >= 10)
				{
					if (player.buildingsConstructionDict[BuildingID.Fishing_Hut].Count != 0)
					{
						break;
					}
					List<AI2BuildingPlacementSpec> fishingHutSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Fishing_Hut);
					if (fishingHutSpecs == null)
					{
						break;
					}
					for (int i = Mathf.Min(fishingHutSpecs.Count, 20); i-- > 0;)
					{
						AI2BuildingPlacementSpec spec = fishingHutSpecs[i];
						if (logicData.TryBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, spec))
						{
							spec.Unreserve(logicData);
							logicData.RemoveBuildingPlacementSpec(spec);
							break;
						}
					}
					break;
				}
				// In a shortage, nothing is done while a fishing hut or sheep farm is being built.
				if (player.buildingsConstructionDict[BuildingID.Fishing_Hut].Count > 0 || player.buildingsConstructionDict[BuildingID.Sheep_Farm].Count > 0)
				{
					break;
				}
				// Demand is measured from the headquarters, or from the first residence once there
				// is more than one.
				FloorIntVector2 demandCoord = player.headquarters.occupierData.mainBaseLayer.coord;
				if (player.residences.Count > 1)
				{
					Building residence = player.residences[0];
					demandCoord = residence.occupierData.mainBaseLayer.coord;
				}
				List<AI2BuildingPlacementSpec> nearbyFishingHutSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Fishing_Hut);
				if (nearbyFishingHutSpecs != null)
				{
					Log("RES BAL", "WE NEED FOOD!!!! - potentialFishingHutLayers:" + nearbyFishingHutSpecs.Count);
					// Sorts the specs nearest to the demand point first. The loop then walks the
					// first 20 from index 19 down, and a success returns at once.
					nearbyFishingHutSpecs.Sort((AI2BuildingPlacementSpec s1, AI2BuildingPlacementSpec s2) => FloorIntVector2.CheapIntDistance(demandCoord, s1.entranceCoord).CompareTo(FloorIntVector2.CheapIntDistance(demandCoord, s2.entranceCoord)));
					Log("RES BAL", "WE NEED FOOD!!!! - sorted by distance " + nearbyFishingHutSpecs.PrintList());
					for (int i = Mathf.Min(nearbyFishingHutSpecs.Count, 20); i-- > 0;)
					{
						AI2BuildingPlacementSpec spec = nearbyFishingHutSpecs[i];
						if (logicData.TryBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, spec))
						{
							spec.Unreserve(logicData);
							logicData.RemoveBuildingPlacementSpec(spec);
							return true;
						}
					}
				}
				// Sheep farms are the last resort, skipped while a sheep or cow farm is under
				// construction.
				if (player.buildingsConstructionDict[BuildingID.Sheep_Farm].Count != 0 || player.buildingsConstructionDict[BuildingID.Cow_Farm].Count != 0)
				{
					break;
				}
				List<AI2BuildingPlacementSpec> sheepFarmSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Sheep_Farm);
				if (sheepFarmSpecs == null)
				{
					break;
				}
				for (int i = Mathf.Min(sheepFarmSpecs.Count, 20); i-- > 0;)
				{
					AI2BuildingPlacementSpec spec = sheepFarmSpecs[i];
					if (logicData.TryBuildAt(BuildingID.Sheep_Farm, Age.LEVEL_1, spec))
					{
						spec.Unreserve(logicData);
						logicData.RemoveBuildingPlacementSpec(spec);
						break;
					}
				}
				break;
			case Item.Category.FOOD_LUXURY:
				// FOOD_LUXURY needs a ratio below 0.9, fewer than 10 stored, a placeable bakery
				// and none under construction. Then the category's persistent placement helper is
				// processed.
				if (!(categoryRatio < 0.9f) || player.itemCategoryQuantityDict[highestWeighting.itemCategory] >= 10 || !player.CanPlaceBuildingAtAge(BuildingID.Bakery, Age.LEVEL_1) || player.buildingsConstructionDict[BuildingID.Bakery].Count != 0)
				{
					break;
				}
				if (!itemCatBuildingPlacementDict.TryGetValue(highestWeighting.itemCategory, out var placement))
				{
					placement = new AI2BuildingPlacement();
					placement.OnCreation(BuildingID.Bakery);
					itemCatBuildingPlacementDict[highestWeighting.itemCategory] = placement;
				}
				placement.Process(logicData);
				break;
			// These categories are selected without any action.
			case Item.Category.RESOURCE:
			case Item.Category.CLOTHING:
				break;
			case Item.Category.FUEL:
				// FUEL acts when the ratio is below 1.25 and fewer than 10 are stored.
				if (!(categoryRatio < 1.25f) || player.itemCategoryQuantityDict[highestWeighting.itemCategory] >= 10)
				{
					break;
				}
				// Any available coal mine whose shaftMineUId is -1 ends the call with no charcoal
				// burner being built.
				foreach (MountainNaturalResourceMine coalMine in player.availableMountainNaturalResourceMinesDict[NaturalResourceID.COAL])
				{
					if (coalMine.shaftMineUId == -1)
					{
						return true;
					}
				}
				{
					// Stops when the charcoal burner key is missing from buildingsDict, or when
					// two or more burners already exist.
					if (!player.buildingsDict.TryGetValue(BuildingID.Charcoal_Burner, out var charcoalBurners) || charcoalBurners.Count >= 2)
					{
						break;
					}
					// A missing construction entry counts as nothing under construction.
					if (!player.buildingsConstructionDict.TryGetValue(BuildingID.Charcoal_Burner, out var charcoalBurnersUnderConstruction) || charcoalBurnersUnderConstruction.Count == 0)
					{
						List<Building> sourceBuildings = player.buildingsDict[BuildingID.Forestry];
						index = sourceBuildings.Count;
						while (index-- > 0)
						{
							// Burner sites are tried within distance 10 of forestries first, then
							// of lumberjack huts.
							if (logicData.TryBuildBuildingClosestToLayer(BuildingID.Charcoal_Burner, sourceBuildings[index].occupierData.mainBaseLayer, 10))
							{
								return true;
							}
						}
						sourceBuildings = player.buildingsDict[BuildingID.Lumberjack_Hut];
						index = sourceBuildings.Count;
						// The empty-bodied loop stops at the first lumberjack hut where a burner
						// is placed, or when the list runs out.
						while (index-- > 0 && !logicData.TryBuildBuildingClosestToLayer(BuildingID.Charcoal_Burner, sourceBuildings[index].occupierData.mainBaseLayer, 10))
						{
						}
					}
					break;
				}
			case Item.Category.ALCOHOL:
				// ALCOHOL delegates to a stateful entry created once and kept in the dictionary,
				// passing the category ratio along.
				if (!itemCategoryCheckResourceEntryDict.TryGetValue(Item.Category.ALCOHOL, out var entry))
				{
					entry = new AI2CheckResourceAlcoholEntry();
					itemCategoryCheckResourceEntryDict[Item.Category.ALCOHOL] = entry;
				}
				entry.Process(ref processLog, logicData, player, highestWeighting, categoryRatio);
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// The write order is flag, item placements, category placements, then category entries,
	/// followed by the base job data. Deserialise must read in exactly this order.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(isFirstRun, buffer, offset);
		offset = DataEncoder.Encode(itemBuildingPlacementDict, buffer, offset);
		offset = DataEncoder.Encode(itemCatBuildingPlacementDict, buffer, offset);
		offset = DataEncoder.EncodeExtDict(itemCategoryCheckResourceEntryDict, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Reads the fields in the same order as Serialise, then hands the remaining offset to the base
	/// class.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out isFirstRun, buffer, offset);
		offset = DataEncoder.Decode(out itemBuildingPlacementDict, buffer, offset);
		offset = DataEncoder.Decode(out itemCatBuildingPlacementDict, buffer, offset);
		// The category entries are decoded only when currentBundleVersion is 1480 or more.
		// Otherwise that field keeps the dictionary it already held.
		if (Game.instance.currentBundleVersion >= 1480)
		{
			offset = DataEncoder.DecodeExtDict(out itemCategoryCheckResourceEntryDict, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
