/*
 * Adjusts the AI player's construction priorities on each Process call, except on casual
 * difficulty. Watchtowers are prioritised when trees are scarce or no food building exists.
 * Fishing huts and sheep farms are raised until meat or fish has been produced, residences are
 * raised while fewer than four exist, and the first workshop is prioritised once both are covered.
 * Finally, among construction and upgrade sites of selected types whose running-cost items have
 * all been produced before, the oldest is prioritised. Construction priority 0 counts as raised
 * and 10 as normal, and commands are recorded only when the current state differs from the wanted
 * one.
 */
using System;
using System.Collections.Generic;

public class AI2CheckBuildingPrioritiesJob : AI2Job
{
	/// <summary>
	/// Building types whose construction and upgrade sites compete for the oldest-site
	/// prioritisation at the end of Process.
	/// </summary>
	private HashSet<BuildingID> buildingTypesNeedingPrioritisationHash;

	/// <summary>
	/// Scratch list, cleared at the start of each collection pass.
	/// </summary>
	private List<Building> buildingsUnderConstructionToCheck;

	private const int WATCHTOWER_DEFAULT_PRIORITY = 10;

	public override byte byteTypeId
	{
		get
		{
			return 21;
		}
		set
		{
		}
	}

	public AI2CheckBuildingPrioritiesJob()
	{
		HashSet<BuildingID> hashSet = new HashSet<BuildingID>();
		hashSet.Add(BuildingID.Well);
		hashSet.Add(BuildingID.Sheep_Farm);
		hashSet.Add(BuildingID.Blast_Furnace);
		hashSet.Add(BuildingID.Blacksmith);
		hashSet.Add(BuildingID.Printing_Press);
		hashSet.Add(BuildingID.Orchard);
		hashSet.Add(BuildingID.Cider_Press);
		hashSet.Add(BuildingID.Workshop);
		hashSet.Add(BuildingID.Storehouse_Small);
		hashSet.Add(BuildingID.Storehouse);
		buildingTypesNeedingPrioritisationHash = hashSet;
		buildingsUnderConstructionToCheck = new List<Building>();
	}

	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);
	}

	public override bool Process(ref AI2JobProcessLog processLog)
	{
		if (logicData.scenarioDifficulty == ScenarioDifficulty.CASUAL)
		{
			return true;
		}
		bool shouldPrioritiseWatchtowers = false;
		bool needsFood = false;
		// A construction priority of 0 is read as raised; these flags are compared with the wanted
		// state so commands go out only on a change.
		bool isWatchtowerPriorityRaised = player.buildingConstructionPriorityDict[BuildingID.Watchtower] == 0;
		bool isFoodPriorityRaised = player.buildingConstructionPriorityDict[BuildingID.Sheep_Farm] == 0;
		bool isResidencePriorityRaised = player.buildingConstructionPriorityDict[BuildingID.Residence] == 0;
		// Triggers when fewer than 15 trees are available, or when there is no sheep farm, fishing
		// hut or vegetable farm at all.
		if (player.availableTreeCount < 15 || (player.buildingCountDict[BuildingID.Sheep_Farm] == 0 && player.buildingCountDict[BuildingID.Fishing_Hut] == 0 && player.buildingCountDict[BuildingID.Vegetable_Farm] == 0))
		{
			shouldPrioritiseWatchtowers = true;
		}
		if (shouldPrioritiseWatchtowers)
		{
			// Only watchtowers under construction that are not yet prioritised get a command;
			// nothing here clears their priority when the trigger lapses.
			foreach (Building watchtower in player.buildingsConstructionDict[BuildingID.Watchtower])
			{
				if (!watchtower.isPrioritised)
				{
					Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(watchtower.uid, shouldPrioritiseWatchtowers), player);
				}
			}
		}
		List<Building> upgradingWatchtowers = player.buildingsUpgradeDict[BuildingID.Watchtower];
		if (upgradingWatchtowers.Count > 0)
		{
			Building building = upgradingWatchtowers[0];
			if (!building.isPrioritised)
			{
				// The first upgrading watchtower is given shouldPrioritiseWatchtowers, which may be false, so this can
				// also unprioritise it.
				Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(building.uid, shouldPrioritiseWatchtowers), player);
			}
		}
		if (!player.HasProducedItem(ItemID.MEAT) && !player.HasProducedItem(ItemID.FISH))
		{
			needsFood = true;
		}
		// Example: no meat or fish yet and a sheep farm priority of 10 gives needsFood true and
		// isFoodPriorityRaised false, so both types drop to 0. Once either item is produced they
		// go back to 10. Only the sheep farm value is read to decide this.
		if (needsFood != isFoodPriorityRaised)
		{
			Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Fishing_Hut, (byte)((!needsFood) ? 10u : 0u)), player);
			Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Sheep_Farm, (byte)((!needsFood) ? 10u : 0u)), player);
		}
		// Residence priority is raised only while the player has fewer than 4 residences.
		bool needsResidences = player.buildingCountDict[BuildingID.Residence] < 4;
		if (needsResidences != isResidencePriorityRaised)
		{
			Game.instance.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Residence, (byte)((!needsResidences) ? 10u : 0u)), player);
		}
		// TryGetValue lets this step pass quietly when there is no Workshop entry.
		if (!needsFood && !needsResidences && player.buildingsDict.TryGetValue(BuildingID.Workshop, out var workshops) && workshops.Count > 0)
		{
			Building firstWorkshop = workshops[0];
			if (!firstWorkshop.isPrioritised)
			{
				Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(firstWorkshop.uid, isOn: true), player);
			}
		}
		buildingsUnderConstructionToCheck.Clear();
		foreach (BuildingID buildingTypeId in buildingTypesNeedingPrioritisationHash)
		{
			foreach (Building constructionBuilding in player.buildingsConstructionDict[buildingTypeId])
			{
				bool hasProducedAllCosts = true;
				// A site qualifies only if the player has produced every running-cost item at
				// least once; a site with no running costs qualifies.
				foreach (RunningCost runningCost in constructionBuilding.constructionData.runningCosts)
				{
					if (!player.HasProducedItem(runningCost.cost.itemTypeId))
					{
						hasProducedAllCosts = false;
						break;
					}
				}
				if (hasProducedAllCosts)
				{
					buildingsUnderConstructionToCheck.Add(constructionBuilding);
				}
			}
			foreach (Building upgradingBuilding in player.buildingsUpgradeDict[buildingTypeId])
			{
				bool hasProducedAllCosts = true;
				foreach (RunningCost runningCost2 in upgradingBuilding.constructionData.runningCosts)
				{
					if (!player.HasProducedItem(runningCost2.cost.itemTypeId))
					{
						hasProducedAllCosts = false;
						break;
					}
				}
				if (hasProducedAllCosts)
				{
					buildingsUnderConstructionToCheck.Add(upgradingBuilding);
				}
			}
		}
		if (buildingsUnderConstructionToCheck.Count > 0)
		{
			// Ascending creation tick puts the oldest site first; only that one is prioritised per
			// call, and the rest are left as they are.
			buildingsUnderConstructionToCheck.Sort((Building b1, Building b2) => b1.buildingLifetimeStatsData.creationTick.CompareTo(b2.buildingLifetimeStatsData.creationTick));
			Building oldestBuilding = buildingsUnderConstructionToCheck[0];
			if (!oldestBuilding.isPrioritised)
			{
				Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(oldestBuilding.uid, isOn: true), player);
			}
		}
		return true;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Nothing of this job's own is saved, because the constructor rebuilds both collections.
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}
}
