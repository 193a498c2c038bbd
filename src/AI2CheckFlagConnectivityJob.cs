/*
 * Finds AI buildings whose flags cannot reach the bot printer by road and records dirt roads to
 * link them. Process spends a budget of five building checks, first on buildings queued through
 * AddPriorityBuilding and then on a scan of player.buildings that resumes where the previous call
 * stopped. CheckBuilding asks RoutePathfinder for a route. When there is none, it searches from
 * each end flag toward a nearby flag outside the unconnected group, and records the first long
 * enough path as road segments.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2CheckFlagConnectivityJob : AI2Job
{
	public override byte byteTypeId
	{
		get
		{
			return 26;
		}
		set
		{
			//Null
		}
	}


	/// <summary>
	/// Buildings that are checked before the scan; each stays in the list until it has a flag.
	/// </summary>
	private List<Building> priorityBuildings = new List<Building>();
	/// <summary>
	/// Scan position in player.buildings, counting down. A value below 0 makes the next Process
	/// restart from the end.
	/// </summary>
	private int currentBuildingCheckIndex = -1;

	private List<Flag> endFlags = new List<Flag>();
	private HashSet<Flag> flagCheckHash = new HashSet<Flag>();
	private HashSet<FloorTileLayer> flagLayerExcludeHash = new HashSet<FloorTileLayer>();
	/// <summary>
	/// Uids read by Deserialise and resolved to buildings in OnPostDeserialise; missing entities
	/// are skipped.
	/// </summary>
	private int[] pdPriorityBuildingUIds;
	private const int DO_COUNT = 5;

	

	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);

		if (pdPriorityBuildingUIds != null)
		{
			foreach (int buildingUId in pdPriorityBuildingUIds)
			{
				Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
				if (building != null)
				{
					priorityBuildings.Add(building);
				}
			}
		}
	}

	public void AddPriorityBuilding(Building building)
	{
		priorityBuildings.Add(building);
	}

	public override bool Process(ref AI2JobProcessLog processLog)
	{
		// No building is checked while the player has no Colony_Ship.
		if (player.buildingCountDict[BuildingID.Colony_Ship] <= 0)
		{
			//Assume we can't do anything
			return true;
		}


		int doCount = DO_COUNT;

		if (priorityBuildings.Count > 0)
		{
			int i = priorityBuildings.Count;
			// Both loops share doCount, and it is decremented only when i was still positive. For
			// example, two priority buildings use 2 checks and leave 3 for the scan.
			while (i-- > 0 && doCount-- > 0)
			{
				Building building = priorityBuildings[i];
				CheckBuilding(building);
				if (building.flag != null)
				{
					priorityBuildings.RemoveAt(i);
				}
			}
		}

		if (currentBuildingCheckIndex < 0)
		{
			currentBuildingCheckIndex = player.buildings.Count;
		}

		// When doCount runs out first, the && skips the index decrement, so the next call resumes
		// at the same building. The bounds check covers buildings removed since the index was set.
		while (doCount-- > 0 && currentBuildingCheckIndex-- > 0)
		{
			if (currentBuildingCheckIndex < player.buildings.Count)
			{
				CheckBuilding(player.buildings[currentBuildingCheckIndex]);
			}
		}

		endFlags.Clear();
		flagCheckHash.Clear();
		flagLayerExcludeHash.Clear();

		return true;
	}

	private void CheckBuilding(Building building)
	{
		flagCheckHash.Clear();
		endFlags.Clear();

		// On failure, the layers of the flags in flagCheckHash are excluded as targets, so the
		// pathfinder has to end on a flag outside that group.
		if (!RoutePathfinder.HasRouteToBotPrinter(building, flagCheckHash, endFlags))
		{
			flagLayerExcludeHash.Clear();
			foreach (Flag checkFlag in flagCheckHash)
			{
				flagLayerExcludeHash.Add(checkFlag.layer);
			}

			int j = endFlags.Count;
			while (j-- > 0)
			{
				Flag endFlag = endFlags[j];
				endFlags.RemoveAt(j);

				List<FloorTileLayer> path = ReusableData.GetLayerList();

				FloorTileLayerPathfinder.CalculateNearestAvailableFlag(path,
					player, logicData, endFlag.layer, 20, 3, flagLayerExcludeHash, ref endFlag);

				// Paths shorter than four layers are released back to the pool and the next end
				// flag is tried. A longer path is cut into roads that share their end layers:
				// while more than six layers remain, four are taken and the fourth is kept as the
				// next start. For example, 9 layers give 0-3 and then 3-8.
				if (path.Count >= 4)
				{
					while (path.Count > 0)
					{
						List<FloorTileLayer> usePath = new List<FloorTileLayer>();
						if (path.Count <= 6)
						{
							for (int k = 0; k < path.Count; k++)
							{
								usePath.Add(path[k]);
							}
							path.Clear();
						}
						else
						{
							for (int k = 0; k < 4; k++)
							{
								usePath.Add(path[0]);
								if (k != 3)
								{
									path.RemoveAt(0);
								}
							}
						}
						Game.instance.RecordUserCommand(new CreateRoadUserCommand(LandRouteID.DIRT_ROAD, usePath, null), player);
					}
					// At most one connection is recorded per CheckBuilding call.
					return;
				}
				else
				{
					ReusableData.Release(path);
				}
			}
		}
	}


	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(currentBuildingCheckIndex, buffer, offset);

		offset = DataEncoder.EncodeEntities(priorityBuildings, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out currentBuildingCheckIndex, buffer, offset);

		// Data below bundle version 1344 carries no priority list. pdPriorityBuildingUIds then
		// stays null, which OnPostDeserialise allows for.
		if (Game.instance.currentBundleVersion >= 1344)
		{
			offset = DataEncoder.DecodeEntities(out pdPriorityBuildingUIds, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
