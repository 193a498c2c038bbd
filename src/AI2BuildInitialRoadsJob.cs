/*
 * A staged job that lays out the starting road network around the player's headquarters. The roads
 * are issued as recorded user commands. The first Process call lays a closed ring of roads around
 * the headquarters flag. Later calls wait until the player has at least two land routes. After
 * that, each call runs roads outward along one direction, taking the directions in the order of
 * FloorIntVector2.directions and advancing stage1Count. Process returns true once every direction
 * has been handled. Only stage and the base job data are written by Serialise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AI2BuildInitialRoadsJob : AI2Job
{
	/// <summary>
	/// 0 means the ring road has not been built yet; 1 means border roads are being built. Process
	/// never raises it above 1.
	/// </summary>
	private int stage;
	/// <summary>
	/// Index of the next direction to handle. The same index selects the entries of directions,
	/// offsets and startingCoords.
	/// </summary>
	private int stage1Count = 0;
    public override byte byteTypeId
    {
        get { return (byte)Type.BuildInitialRoads; }
        set { }
    }
	/// <summary>
	/// Unrotated step per direction, three tiles along one axis. BuildRoadsToBorder rotates it by
	/// the headquarters rotation and walks outward in these steps.
	/// </summary>
	private List <FloorIntVector2> offsets = new List<FloorIntVector2>
	{
		new FloorIntVector2(0, -3),
		new FloorIntVector2(-3, 0),
		new FloorIntVector2(0, 3),
		new FloorIntVector2(3, 0)
	};
	/// <summary>
	/// Unrotated start point per direction, relative to the headquarters flag. Each entry is also a
	/// corner of the ring in BuildRingRoad, so the walk starts from a flag the ring may have
	/// created.
	/// </summary>
	private List <FloorIntVector2> startingCoords = new List<FloorIntVector2>
	{
		new FloorIntVector2(0, 0),
		new FloorIntVector2(-2, 1),
		new FloorIntVector2(2, 7),
		new FloorIntVector2(2, 1)
	};
	/// <summary>
	/// Returning false asks for another call. Stage 0 always returns false, so the border roads
	/// start on a later call than the ring.
	/// </summary>
	public override bool Process(ref AI2JobProcessLog processLog)
	{
		if (stage == 0)
		{
			BuildRingRoad(ref processLog);
			stage++;
			return false;
		}
		if (stage == 1)
		{
			// While the player has one land route or none, this call does nothing and returns
			// false.
			if (player.landRoutes.Count <= 1)
			{
				return false;
			}
			// Each call handles one direction, so the loop over directions is spread across
			// several calls.
			if (!BuildRoadsToBorders(ref processLog))
			{
				return false;
			}
		}
		return true;
	}
    public override bool ShouldKeep()
    {
        return false;
    }
	/// <summary>
	/// Joins each pair of neighbouring ring points, rotated by the headquarters rotation and offset
	/// from the headquarters flag's base coordinate. A road is recorded only when both ends exist,
	/// are valid flag positions, are not blocked by a reservation, and the pathfinder returns a
	/// non-empty route. Segments that fail any check are skipped without retry.
	/// </summary>
	private void BuildRingRoad(ref AI2JobProcessLog processLog)
	{
		var relativeCoords = new List <FloorIntVector2>
		{
			new FloorIntVector2(0, 0),
			new FloorIntVector2(2, 1),
			new FloorIntVector2(2, 4),
			new FloorIntVector2(2, 7),
			new FloorIntVector2(-2, 7),
			new FloorIntVector2(-2, 4),
			new FloorIntVector2(-2, 1),
			new FloorIntVector2(0, 0),
		};
		// The first and last points are equal, and iLen is Count - 1 so that i + 1 stays in range.
		// This gives seven segments; for example, i = 6 joins (-2, 1) back to (0, 0) and closes
		// the loop.
		for (int i = 0, iLen = relativeCoords.Count - 1; i < iLen; i++)
		{
			var coord = player.headquarters.flag.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(relativeCoords[i], player.headquarters.occupierData.rotation);
			var layerA = Game.instance.floorData.GetLandLayer(coord);

			coord = player.headquarters.flag.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(relativeCoords[i + 1], player.headquarters.occupierData.rotation);
			var layerB = Game.instance.floorData.GetLandLayer(coord);

			if (layerA != null && layerB != null)
			{
				if (Game.instance.IsValidFlagPosition(player, layerA, ref ReusableData.tempValidityResult))
				{
					if (Game.instance.IsValidFlagPosition(player, layerB, ref ReusableData.tempValidityResult))
					{
						if (!(logicData.IsCoordReservationBlockingRoadPath(layerA.coord)))
						{
							if (!(logicData.IsCoordReservationBlockingRoadPath(layerB.coord)))
							{
								var layers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, logicData, layerA, layerB, -1);
								if (layers.Count > 0)
								{
									Game.instance.RecordUserCommand(new CreateRoadUserCommand(player.GetCurrentRoadTypeId(), layers, null), player);
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns true once stage1Count reaches the number of directions. With four directions, that
	/// is the fourth call.
	/// </summary>
	bool BuildRoadsToBorders(ref AI2JobProcessLog processLog)
	{
		BuildRoadsToBorder(ref processLog, FloorIntVector2.directions[stage1Count], offsets[stage1Count], startingCoords[stage1Count]);
		stage1Count++;
		return stage1Count >= FloorIntVector2.directions.Length;
	}
	
	/// <summary>
	/// Starts from an existing flag near the headquarters. Along the direction matching the
	/// headquarters rotation, it first links that flag straight to the headquarters. It then steps
	/// outward up to seven times by the rotated offset, recording a road for each accepted step.
	/// Finally it extends the last road end with up to four dirt paths along dir.
	/// </summary>
	void BuildRoadsToBorder(ref AI2JobProcessLog processLog, FloorIntVector2 dir, FloorIntVector2 useOffset, FloorIntVector2 useStartingCoord)
	{
		var hqLayer = this.player.headquarters.flag.layer;
		var offset = FloorIntVector2.Rotate(useOffset, player.headquarters.occupierData.rotation.ToRotationInt());
		var startingCoord = FloorIntVector2.Rotate(useStartingCoord, player.headquarters.occupierData.rotation.ToRotationInt());

		// Rotates dir itself, since the result is not assigned. The comparison with the
		// headquarters rotation and the path extension below both use the rotated dir.
		dir.Rotate(player.headquarters.occupierData.rotation.ToRotationInt());
		FloorIntVector2 curCoord = hqLayer.coord + startingCoord;
		if (processLog.shouldLog)
        {
            processLog.AddMessage(ReusableData.FormatString("dir: {0}, curCoord: {1}", dir, curCoord));
        }
		var curLayer = Game.instance.floorData.GetLandLayer(curCoord);

		// The start point must already carry a flag; otherwise this direction is skipped entirely.
		if (curLayer == null)
		{
			return;
		}
		if (curLayer.flag == null)
		{
			return;
		}
		// Switches to the land layer of the tile at that coordinate, which is the layer the
		// pathfinder is given.
		var curTile = Game.instance.floorData.GetFloorTile(curLayer.coord);
		if (curTile != null)
		{
			curLayer = curTile.GetLandLayer();
		}

		if (curLayer  == null)
		{
			return;
		}
		if (hqLayer == null)
		{
			return;
		}
		if (logicData.IsCoordReservationBlockingRoadPath(curLayer.coord))
		{
			return;
		}
		if (logicData.IsCoordReservationBlockingRoadPath(hqLayer.coord))
		{
			return;
		}
        // Only one direction, the one equal to the headquarters rotation, gets an extra road from
        // the start flag back to the headquarters flag.
        if (dir == this.player.headquarters.occupierData.rotation)
        {
            var allLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, logicData, curLayer, hqLayer, -1);
            if (allLayers.Count > 0)
            {
                Game.instance.RecordUserCommand(new CreateRoadUserCommand(player.GetCurrentRoadTypeId(), allLayers, null), player);
            }
        }

		FloorTileLayer borderFlagLayer = null;
		int secondTick = 0;
		// The post-increment runs the body seven times, with secondTick taking the values 0 to 6.
		while (secondTick++ < 7)
		{
			// If any check below fails, curLayer does not move, so the remaining iterations test
			// the same coordinate again.
			FloorIntVector2 newCoord = curLayer.coord + offset;
			FloorTile tile = Game.instance.floorData.GetFloorTile(newCoord);
			if (tile != null)
			{
				FloorTileLayer newLayer = tile.GetLandLayer();
				if (newLayer != null)
				{
					if (newLayer.flag == null)
					{
						// Sand tiles are never used as road end points here.
						if (newLayer.terrainType1 != TerrainId.Sand)
						{
							if (Game.instance.IsValidFlagPosition(player, newLayer, ref ReusableData.tempValidityResult))
							{
								if (!(logicData.IsCoordReservationBlockingRoadPath(curLayer.coord)))
								{
									if (!(logicData.IsCoordReservationBlockingRoadPath(newLayer.coord)))
									{
										if (processLog.shouldLog)
                                        {
                                            processLog.AddMessage(ReusableData.FormatString("curLayer.coord: {0}, targetLayer.coord: {1}", curLayer.coord, newLayer.coord));
                                        }
										var allLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(player, logicData, curLayer, newLayer, -1);
										if (allLayers.Count > 0)
										{
											bool allowCreate = true;
											if (processLog.shouldLog)
                                            {
                                                processLog.AddMessage(ReusableData.FormatString("player.headquarters.flag: {0}, curLayer.flag: {1}", this.player.headquarters.flag, curLayer.flag));
                                            }
											// A road is recorded only if the headquarters flag
											// already has a route to curLayer's flag, or if a path
											// to the nearest land route can be built from the
											// headquarters.
											if (!RoutePathfinder.FindPathFlagToFlag(player.headquarters.flag, curLayer.flag))
											{
												// We could not find the route to the other road network, try to
												// build a path directly from our hq to this tile.
												if (!logicData.BuildPathToNearestLandRoute(player.headquarters, curLayer))
												{
	                                                allowCreate = false;
												}

											}
											if (allowCreate)
											{
												// Remembers the far end of the newest road. The dirt
												// paths after the loop start from there.
												borderFlagLayer = allLayers[allLayers.Count - 1];
												// These outward roads always use DIRT_ROAD, unlike
												// the ring, which uses the player's current road
												// type.
												Game.instance.RecordUserCommand(new CreateRoadUserCommand(LandRouteID.DIRT_ROAD, allLayers, null), player);
											}
										}
										// The walk moves on whenever the new layer passed the
										// checks, even if the pathfinder returned nothing or
										// allowCreate was false.
										curLayer = newLayer;
									}
								}
							}
						}
					}
				}
			}
		}
		if (borderFlagLayer != null)
		{
			// Each step adds a two-layer dirt path only onto an owned, unoccupied layer. When a
			// step fails, borderFlagLayer stays put and the next step retests the same spot.
			for (int i = 0; i < 4; i++)
			{
				var newLayer = Game.instance.floorData.GetLandLayer(borderFlagLayer.coord + dir);
				if (newLayer != null && newLayer.parentTile.owner == player && newLayer.IsUnoccupied())
				{
					Game.instance.RecordUserCommand(new CreatePathUserCommand(LandRouteID.DIRT_PATH, new List <FloorTileLayer> { borderFlagLayer, newLayer }, null), player);
					borderFlagLayer = newLayer;
				}
			}
		}
	}

    public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.stage, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// When currentBundleVersion is below 1344, stage is not read and keeps its current value.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		if (Game.instance.currentBundleVersion >= 1344)
		{
			offset = DataEncoder.Decode(out this.stage, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
