/*
 * Keeps the AI player's buildings linked to its road network and removes flags that sit deep
 * inside its own territory. Buildings are walked from last to first. One with no flag first gets a
 * path to the nearest land route, and any building whose nearest flag route is longer than 6, or
 * that just got such a path, gets a four-layer road, with another path build as the fallback.
 * Flags are then walked from last to first, and old flags with at most one outgoing connection are
 * destroyed when owned land surrounds them and they are away from the headquarters.
 */
using System.Collections.Generic;

public class AI2CheckBuildingFlagsJob : AI2Job
{
	private int currentTileCheckIndex;

	public override byte byteTypeId
	{
		get
		{
			return 20;
		}
		set
		{
		}
	}

	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);
	}

	public override bool Process(ref AI2JobProcessLog processLog)
	{
		int index = player.buildings.Count;
		while (index-- > 0)
		{
			Building building = player.buildings[index];
			// Without a main entrance layer there is nowhere to route from, so the building is
			// skipped.
			if (building.occupierData.GetMainEntranceLayer() == null)
			{
				continue;
			}
			bool builtPathToNearestUndevelopedResource = false;
			Flag outFlag = null;
			if (building.flags.Count == 0)
			{
				builtPathToNearestUndevelopedResource = logicData.BuildPathToNearestLandRoute(building, building.occupierData.GetMainEntranceLayer(), ref outFlag);
			}
			// A route length of int.MaxValue does not qualify on its own; lengths of 7 or more
			// below that do.
			if ((building.nearestFlagRouteLength > 6 && building.nearestFlagRouteLength < int.MaxValue) | builtPathToNearestUndevelopedResource)
			{
				bool hasMadeRoad = false;
				// A flag returned by the path build is used first; otherwise the building's own
				// flags are tried from last to first, stopping at the first road made.
				if (outFlag != null)
				{
					hasMadeRoad = TryMakeNewRoadToLayer(outFlag.occupierData.mainBaseLayer, building);
				}
				else
				{
					int count = building.flags.Count;
					while (count-- > 0)
					{
						if (TryMakeNewRoadToLayer(building.flags[count].occupierData.mainBaseLayer, building))
						{
							hasMadeRoad = true;
							break;
						}
					}
				}
				if (!hasMadeRoad)
				{
					if (processLog.shouldLog)
					{
						processLog.AddMessage(ReusableData.FormatString("building[{0}]:{1}", building.uid, building.typeId));
					}
					// Fallback path from the entrance, this time without taking back a flag.
					logicData.BuildPathToNearestLandRoute(building, building.occupierData.GetMainEntranceLayer());
				}
			}
		}
		index = player.flags.Count;
		while (index-- > 0)
		{
			Flag playerFlag = player.flags[index];
			// Flags that are destroyed, were created within the last 5000 ticks, or have more than
			// one outgoing connection are kept.
			if (playerFlag.isDestroyed || Game.instance.gameTick - playerFlag.lifetimeStatsData.creationTick <= 5000 || playerFlag.outgoingTransportConnections.Count > 1)
			{
				continue;
			}
			bool isInterior = true;
			// Probes land 4 tiles away in each direction; land owned by anyone else marks the flag
			// as not interior, while a missing land layer does not.
			foreach (FloorIntVector2 direction in FloorIntVector2.GetDirections())
			{
				FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(playerFlag.occupierData.mainBaseLayer.coord + direction * 4);
				if (landLayer != null && landLayer.parentTile.owner != player)
				{
					isInterior = false;
				}
			}
			// With no headquarters, every interior flag is destroyed; otherwise only those more
			// than 6 away by VeryCheapDistance.
			if (isInterior && (player.headquarters == null || FloorIntVector2.VeryCheapDistance(playerFlag.occupierData.mainBaseLayer.coord, player.headquarters.occupierData.mainBaseLayer.coord) > 6f))
			{
				Game.instance.RecordUserCommand(new DestroyFlagUserCommand(playerFlag), player);
			}
		}
		return true;
	}

	private bool TryMakeNewRoadToLayer(FloorTileLayer flagLayer, Building building)
	{
		List<FloorTileLayer> route = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, logicData, flagLayer, building.occupierData.GetMainEntranceLayer(), -1);
		// Only the first four route layers become road. For example, a 10-layer route yields a
		// 4-layer road, while a 3-layer route builds nothing and returns false.
		if (route.Count >= 4)
		{
			List<FloorTileLayer> roadLayers = new List<FloorTileLayer>();
			for (int i = 0; i < 4; i++)
			{
				roadLayers.Add(route[i]);
			}
			Game.instance.RecordUserCommand(new CreateRoadUserCommand(player.GetCurrentRoadTypeId(), roadLayers), player);
			return true;
		}
		return false;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The counter is not touched by Process; it is only saved ahead of the base data and
		// loaded back.
		offset = DataEncoder.Encode(currentTileCheckIndex, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out currentTileCheckIndex, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
