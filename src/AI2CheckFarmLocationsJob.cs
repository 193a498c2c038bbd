/*
 * Decides when the AI should look for new farm sites and feeds queued candidate layers to
 * AI2PotentialFarmTarget. Per-type limits start from startLimits, and orchard, wheat and cow farms
 * rise to 1 when their techs finish. The sheep limit is recomputed on each Process. Process counts
 * placement specs per type, and while any count is below its limit it processes one queued target,
 * putting deferred ones back at the tail. Limits and the queue are saved, and spec counts are
 * rebuilt on each pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2CheckFarmLocationsJob : AI2Job
{
	public override byte byteTypeId
	{
		get
		{
			return 16;
		}
		set
		{
		}
	}

	/// <summary>
	/// Initial limit on placement specs for each farm type; only sheep starts at 1. OnCreation
	/// copies these into currentFarmLimitDict, whose keys also drive the count loop in Process.
	/// </summary>
	private Dictionary<AI2BuildingPlacementSpec.Type, int> startLimits = new Dictionary<AI2BuildingPlacementSpec.Type, int>(AI2BuildingPlacementSpecTypeComparer.instance)
	{
		{ AI2BuildingPlacementSpec.Type.Sheep_Farm, 1 },
		{ AI2BuildingPlacementSpec.Type.Orchard, 0 },
		{ AI2BuildingPlacementSpec.Type.Cow_Farm, 0 },
		{ AI2BuildingPlacementSpec.Type.Wheat_Farm, 0 },
	};

	private Dictionary<AI2BuildingPlacementSpec.Type, int> currentFarmLimitDict = new Dictionary<AI2BuildingPlacementSpec.Type, int>(AI2BuildingPlacementSpecTypeComparer.instance);
	private Queue<AI2PotentialFarmTarget> potentialFarmTargetsQueue = new Queue<AI2PotentialFarmTarget>();
	/// <summary>
	/// Spec counts per type. They are refreshed at the start of each Process before any comparison,
	/// which is why they are not saved.
	/// </summary>
	private Dictionary<AI2BuildingPlacementSpec.Type, int> currentFarmSpecCountDict = new Dictionary<AI2BuildingPlacementSpec.Type, int>(AI2BuildingPlacementSpecTypeComparer.instance);

	public override void OnCreation(AI2LogicData logicData, PriorityType priorityType, int startingPriority)
	{
		base.OnCreation(logicData, priorityType, startingPriority);

		foreach (KeyValuePair<AI2BuildingPlacementSpec.Type, int> kvp in startLimits)
		{
			currentFarmLimitDict[kvp.Key] = startLimits[kvp.Key];
			currentFarmSpecCountDict[kvp.Key] = 0;
		}
	}

	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);
		// Each decoded target receives the player through its own OnPostDeserialise.
		foreach (AI2PotentialFarmTarget potentialFarmTarget in potentialFarmTargetsQueue)
		{
			potentialFarmTarget.OnPostDeserialise(logicData.player);
		}
	}

	public override void OnTechResearchComplete(TechID techTypeId)
	{
		base.OnTechResearchComplete(techTypeId);
		// Each of these techs lifts one farm type's limit from 0 to 1 and leaves the other limits
		// untouched.
		if (techTypeId == TechID.CONSTRUCTION_MEDIEVAL)
		{
			currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Orchard] = 1;
			SetCurrentPriority(PriorityType.High);
		}
		if (techTypeId == TechID.AGRICULTURE_1)
		{
			currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Wheat_Farm] = 1;
			SetCurrentPriority(PriorityType.High);
		}
		if (techTypeId == TechID.CONSTRUCTION_INDUSTRIAL)
		{
			currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Cow_Farm] = 1;
			SetCurrentPriority(PriorityType.High);
		}
	}

	/// <summary>
	/// Wraps the layer as a new candidate at the queue's tail and refreshes the debug overlays.
	/// </summary>
	public void AddTargetPotentialFarmLayer(FloorTileLayer layer)
	{
		AI2PotentialFarmTarget potentialFarmTarget = new AI2PotentialFarmTarget();
		potentialFarmTarget.OnCreation(player, layer);
		potentialFarmTargetsQueue.Enqueue(potentialFarmTarget);
		OnTargetLayersUpdated();
	}

	private void OnTargetLayersUpdated()
	{
		// Overlays exist only in visual debug mode. They are cleared and redrawn from the whole
		// queue, so they match its current contents.
		if (!logicData.isVisualDebug)
		{
			return;
		}

		GameUI.instance.ClearInWorldAICoorTargetPotentialFarmLocationOverlays(player);

		foreach (AI2PotentialFarmTarget potentialFarmTarget in potentialFarmTargetsQueue)
		{
			GameUI.instance.CreateInWorldAICoordTargetPotentialFarmLocationUI(player, potentialFarmTarget);
		}
	}

	public override bool Process(ref AI2JobProcessLog processLog)
	{
		int sheepFarmCount;
		player.buildingCountDict.TryGetValue(BuildingID.Sheep_Farm, out sheepFarmCount);

		int orchardCount;
		player.buildingCountDict.TryGetValue(BuildingID.Orchard, out orchardCount);

		List<AI2BuildingPlacementSpec> orchardSpecs = logicData.GetBuildingPlacementSpecs(AI2BuildingPlacementSpec.Type.Orchard);

		// With two or more sheep farms and no orchard, further sheep sites are held back until an
		// orchard spec exists, since candidates are offered to sheep before orchards.
		if (sheepFarmCount >= 2 && orchardCount == 0)
		{
			if (orchardSpecs == null || orchardSpecs.Count == 0)
			{
				currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Sheep_Farm] = 0;
			}
			else
			{
				currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Sheep_Farm] = 1;
			}
		}
		else
		{
			currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Sheep_Farm] = 1;
		}

		//Update current counts
		foreach (KeyValuePair<AI2BuildingPlacementSpec.Type, int> kvp in currentFarmLimitDict)
		{
			// Counts come from logicData for every key of the limit dictionary; a type with no
			// spec list counts as 0.
			List<AI2BuildingPlacementSpec> specs = logicData.GetBuildingPlacementSpecs(kvp.Key);
			if (specs == null)
			{
				currentFarmSpecCountDict[kvp.Key] = 0;
			}
			else
			{
				currentFarmSpecCountDict[kvp.Key] = specs.Count;
			}
		}


		bool checkFarmLocations = false;

		//Check to see if anything needed
		foreach (KeyValuePair<AI2BuildingPlacementSpec.Type, int> kvp in currentFarmSpecCountDict)
		{
			// For example, limits of sheep 1 and orchard 1 with counts of sheep 1 and orchard 0
			// give 0 < 1 for orchard, so a check runs.
			if (currentFarmSpecCountDict[kvp.Key] < currentFarmLimitDict[kvp.Key])
			{
				checkFarmLocations = true;
			}
		}

		//If so, try to add
		if (checkFarmLocations)
		{
			// At most one target is processed per call. A DEFERRED result sends it to the tail so
			// other candidates get a turn; any other result drops it.
			int checkCount = Mathf.Min(potentialFarmTargetsQueue.Count, 1);
			for (int i = 0; i < checkCount; i++)
			{
				AI2PotentialFarmTarget farmTarget = potentialFarmTargetsQueue.Dequeue();
				if (farmTarget.Process(logicData, currentFarmSpecCountDict, currentFarmLimitDict) == AI2PotentialFarmTarget.ProcessResult.DEFERRED)
				{
					potentialFarmTargetsQueue.Enqueue(farmTarget);
				}
			}
			OnTargetLayersUpdated();
			// Priority stays Medium while some type is below its limit and drops to Low once every
			// limit is met.
			SetCurrentPriority(PriorityType.Medium);
		}
		else
		{
			SetCurrentPriority(PriorityType.Low);
		}

		return true;
	}


	public override int Serialise(byte[] buffer, int offset)
	{
		// Saves the limits and then the queue; Deserialise reads them back in the same order
		// before the base job data.
		offset = DataEncoder.Encode(currentFarmLimitDict, buffer, offset);

		offset = DataEncoder.Encode(potentialFarmTargetsQueue, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out currentFarmLimitDict, buffer, offset);
		offset = DataEncoder.Decode(out potentialFarmTargetsQueue, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
