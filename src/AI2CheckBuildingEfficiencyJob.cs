/*
 * Periodically revisits the AI player's buildings and adjusts them. It tears down surface mines
 * that have run out of natural resources, adds a small storehouse near workshops whose inputs
 * travel far, holds cow farms at production balance 1, and builds a well near a residence whose
 * water comes from far away. Each Process call picks the building with the oldest recorded check
 * tick, up to five times, and that tick is refreshed after each visit, so buildings rotate from
 * least to most recently checked. Last-checked ticks and the residences already given a well are
 * serialised, the residences by uid and rebuilt into references after loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class AI2CheckBuildingEfficiencyJob : AI2Job
{
	/// <summary>
	/// Maps building uid to the game tick of its creation or last check; only buildings with an
	/// entry here can be chosen by Process.
	/// </summary>
	private Dictionary<int, int> lastCheckedDict = new Dictionary<int, int>();

	/// <summary>
	/// Scratch list of input items to inspect, cleared and refilled for each workshop visit.
	/// </summary>
	private List<ItemID> checkItemTypes = new List<ItemID>();

	/// <summary>
	/// Residences that have already had a well placed for them; they are skipped on every later
	/// visit.
	/// </summary>
	private HashSet<Building> residenceWellProcessedBuildingHash = new HashSet<Building>();

	/// <summary>
	/// Uids read by Deserialise and resolved in OnPostDeserialise; any uid whose building can no
	/// longer be found is dropped.
	/// </summary>
	private HashSet<int> ppResidenceWellProcessedBuildingUIdHash = new HashSet<int>();

	private int currentProcessWeight;

	private int queuedNetworkCommand = -1;

	/// <summary>
	/// Largest shortest-water-journey, in layers, that a residence tolerates before a well is
	/// considered.
	/// </summary>
	private const int RESIDENCE_WELL_MAX_DISTANCE = 20;

	private ItemID queuedItemTypeId;

	public override byte byteTypeId
	{
		get
		{
			return 23;
		}
		set
		{
		}
	}

	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);
		foreach (int ppResidenceWellProcessedBuildingUId in ppResidenceWellProcessedBuildingUIdHash)
		{
			Building entityByUId = Game.instance.GetEntityByUId<Building>(ppResidenceWellProcessedBuildingUId);
			if (entityByUId != null)
			{
				residenceWellProcessedBuildingHash.Add(entityByUId);
			}
		}
	}

	public override void OnBuildingCreated(Building building)
	{
		base.OnBuildingCreated(building);
		// Stamping the creation tick makes the new building eligible, and it sorts behind older
		// unchecked entries.
		lastCheckedDict[building.uid] = Game.instance.gameTick;
	}

	public override bool Process(ref AI2JobProcessLog processLog)
	{
		// Casual difficulty makes no adjustments but still reports the job as done.
		if (logicData.scenarioDifficulty == ScenarioDifficulty.CASUAL)
		{
			return true;
		}
		// Example: A last checked at tick 100 and B at tick 50; the first pass takes B and stamps
		// it with the current tick, so the second pass takes A.
		for (int i = 0; i < 5; i++)
		{
			Building building = null;
			int oldestCheckTick = int.MaxValue;
			foreach (Building candidate in player.buildings)
			{
				int lastCheckedTick;
				// Strict less-than keeps the first building found when ticks tie.
				if (lastCheckedDict.TryGetValue(candidate.uid, out lastCheckedTick) && lastCheckedTick < oldestCheckTick)
				{
					oldestCheckTick = lastCheckedTick;
					building = candidate;
				}
			}
			if (building != null)
			{
				ProcessBuilding(building);
			}
		}
		return true;
	}

	private void ProcessBuilding(Building building)
	{
		switch (building.typeId)
		{
		case BuildingID.Colony_Ship:
			break;
		case BuildingID.Surface_Mine:
		{
			// The mine is demolished only when its idle reason is a lack of natural resources;
			// other idle reasons leave it standing.
			if (building.GetReasonForIdleWorker().reasonType == BuildingIdleWorkerReason.ReasonType.NoNaturalResources)
			{
				Game.instance.RecordUserCommand(new DestroyBuildingUserCommand(building), player);
			}
			break;
		}
		case BuildingID.Shaft_Mine:
			break;
		case BuildingID.Cider_Press:
		case BuildingID.Bakery:
		case BuildingID.Blacksmith:
		case BuildingID.Blast_Furnace:
		case BuildingID.Brickyard:
		case BuildingID.Tannery:
		{
			// Sites still under construction are skipped, and so is this whole check in networked
			// mode.
			if (building.IsUnderConstruction() || Game.instance.networkMode == Game.NetworkMode.NETWORKED)
			{
				break;
			}
			checkItemTypes.Clear();
			if (building.typeId == BuildingID.Blast_Furnace)
			{
				checkItemTypes.Add(ItemID.IRON_ORE);
				checkItemTypes.Add(ItemID.COAL);
			}
			else if (building.typeId == BuildingID.Cider_Press)
			{
				checkItemTypes.Add(ItemID.APPLES);
			}
			else if (building.typeId == BuildingID.Brickyard)
			{
				checkItemTypes.Add(ItemID.CLAY);
				checkItemTypes.Add(ItemID.COAL);
			}
			else if (building.typeId == BuildingID.Bakery)
			{
				checkItemTypes.Add(ItemID.FLOUR);
				checkItemTypes.Add(ItemID.WATER);
				checkItemTypes.Add(ItemID.COAL);
			}
			else if (building.typeId == BuildingID.Tannery)
			{
				checkItemTypes.Add(ItemID.HIDE);
				checkItemTypes.Add(ItemID.SALT);
			}
			else if (building.typeId == BuildingID.Blacksmith)
			{
				checkItemTypes.Add(ItemID.PLANKS);
				checkItemTypes.Add(ItemID.IRON);
				checkItemTypes.Add(ItemID.COAL);
			}
			foreach (ItemID checkItemType in checkItemTypes)
			{
				int totalJourneyLayers = 0;
				int arrivalCount = 0;
				foreach (BuildingItemArrivalRecord recentItemArrival in building.buildingLifetimeStatsData.recentItemArrivals)
				{
					if (recentItemArrival.itemTypeId == checkItemType)
					{
						totalJourneyLayers += recentItemArrival.journeyLayerRefs.Count;
						arrivalCount++;
					}
				}
				// Needs at least 4 recent arrivals of the item averaging at least 24 journey
				// layers. For example, 5 arrivals totalling 130 layers average 26 and pass, while
				// 3 arrivals fail however long they were. The float division keeps the average
				// from being truncated.
				if (arrivalCount < 4 || !(totalJourneyLayers / (float)arrivalCount >= 24f))
				{
					continue;
				}
				HashSet<Building> importBuildings = building.GetImportBuildings(ItemDemandBase.SourceType.Production);
				// A storehouse is tried within 12 of the main entrance only when the building has
				// no production import source. A failed placement moves on to the next item, and a
				// success ends the loop, so each visit adds at most one storehouse.
				if ((importBuildings == null || importBuildings.Count == 0) && logicData.TryBuildBuildingClosestToLayer(BuildingID.Storehouse_Small, building.occupierData.GetMainEntranceLayer(), 12))
				{
					if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
					{
						break;
					}
					// lastCreatedBuilding is taken as the storehouse that was just placed.
					ApplyStorageYardBuilding(checkItemType, building, logicData.lastCreatedBuilding);
					break;
				}
			}
			break;
		}
		case BuildingID.Cow_Farm:
			// The balance is reset through a user command whenever it drifts from 1.
			if (building.productionData.productionBalance != 1)
			{
				Game.instance.RecordUserCommand(new ChangeBuildingProductionBalanceUserCommand(building, 1), player);
			}
			break;
		case BuildingID.Residence:
			if (!residenceWellProcessedBuildingHash.Contains(building))
			{
				// Stays at int.MaxValue when no water has arrived, which blocks the well check
				// below.
				int shortestJourney = int.MaxValue;
				foreach (BuildingItemArrivalRecord recentItemArrival2 in building.buildingLifetimeStatsData.recentItemArrivals)
				{
					if (recentItemArrival2.itemTypeId == ItemID.WATER)
					{
						int count = recentItemArrival2.journeyLayerRefs.Count;
						if (count < shortestJourney)
						{
							shortestJourney = count;
						}
					}
				}
				// Example: a shortest water trip of 25 layers passes and one of 18 does not. A
				// well is also only tried while the player has none under construction. The
				// residence is marked only when placement succeeds, so failed attempts are retried
				// on later visits.
				if (shortestJourney < int.MaxValue && shortestJourney > RESIDENCE_WELL_MAX_DISTANCE && player.buildingsConstructionDict[BuildingID.Well].Count == 0 && logicData.TryBuildBuildingClosestToLayer(BuildingID.Well, building.occupierData.entranceLayers[0].coord, 10))
				{
					residenceWellProcessedBuildingHash.Add(building);
				}
			}
			break;
		}
		// Every type is stamped, including those that do nothing, which moves the building to the
		// back of the rotation.
		lastCheckedDict[building.uid] = Game.instance.gameTick;
	}

	private void ApplyStorageYardBuilding(ItemID checkItemTypeId, Building targetBuilding, Building storageYard)
	{
		// Known workshop types get fixed quantities for their inputs, with charcoal added for
		// some; any other type stores only the checked item, at 8.
		switch (targetBuilding.typeId)
		{
		case BuildingID.Blast_Furnace:
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.IRON_ORE, 6), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.COAL, 6), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.CHARCOAL, 4), player);
			break;
		case BuildingID.Brickyard:
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.CLAY, 6), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.COAL, 6), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.CHARCOAL, 4), player);
			break;
		case BuildingID.Bakery:
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.FLOUR, 8), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.WATER, 4), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.COAL, 4), player);
			break;
		case BuildingID.Tannery:
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.HIDE, 8), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.SALT, 8), player);
			break;
		case BuildingID.Blacksmith:
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.PLANKS, 6), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.IRON, 6), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.COAL, 2), player);
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, ItemID.CHARCOAL, 2), player);
			break;
		default:
			Game.instance.RecordUserCommand(new AddBuildingStorageRuleUserCommand(storageYard, checkItemTypeId, 8), player);
			break;
		}
		// Exporting from the storehouse to the target and importing into the target's incoming
		// storage makes the storehouse feed that workshop.
		Game.instance.RecordUserCommand(new AddBuildingExportRuleUserCommand(storageYard, targetBuilding), player);
		Game.instance.RecordUserCommand(new AddBuildingImportRuleUserCommand(targetBuilding, storageYard, EntityStorageData.StorageType.Incoming), player);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Written as the dictionary, then the residence set, then the base data; Deserialise must
		// read them in the same order.
		offset = DataEncoder.EncodeIntIntDict(lastCheckedDict, buffer, offset);
		offset = DataEncoder.EncodeEntities(residenceWellProcessedBuildingHash, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeIntIntDict(out lastCheckedDict, buffer, offset);
		// Residences come back only as uids, so the building set is filled only once
		// OnPostDeserialise runs.
		offset = DataEncoder.DecodeEntities(out ppResidenceWellProcessedBuildingUIdHash, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
