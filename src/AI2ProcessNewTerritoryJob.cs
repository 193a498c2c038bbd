/*
 * Follows up each new military building once its territory occupation is complete. It scans the
 * newly owned tiles for tree clusters and shoreline and hands fish, coast and farm candidates to
 * other AI jobs. It then walks twelve angles around the building to queue lumberjack targets and
 * lay roads toward the territory edge. Buildings wait in a FIFO queue, and the head blocks the
 * others until its occupation finishes. The angle walk is split across four Process calls of three
 * angles each, with the active building and next angle kept as saved state. Process returns true
 * only on a call that did work and left nothing active or queued.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2ProcessNewTerritoryJob : AI2Job
{
    /// <summary>
    /// Fixed job type id reported to the base job; writes are ignored.
    /// </summary>
    public override byte byteTypeId { get { return 15; } set { } }

    /// <summary>
    /// Buildings waiting to be processed, in arrival order.
    /// </summary>
    private Queue<Building> newMilitaryBuildings = new Queue<Building>();
    private Queue<int> ppNewMilitaryBuildingUIds = new Queue<int>();
    /// <summary>
    /// Building whose angle walk is in progress, or null; while it is set, Process only advances
    /// the walk.
    /// </summary>
    private Building activeProcessMilitaryBuilding;

    private int ppActiveProcessMilitaryBuildingUId;
    /// <summary>
    /// Next angle in degrees; between calls it sits on a multiple of 90 and reaches 360 when the
    /// walk is done.
    /// </summary>
    private int activeProcessAngle;


    /// <summary>
    /// Must divide 90, because each call stops at the next multiple of 90 and the walk ends only at
    /// exactly 360; with 30, each call handles three angles.
    /// </summary>
    private int ANGLE_INCREMENT = 30;

    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);

        // UIds with no matching building are dropped, so the rebuilt queue can be shorter than the
        // saved one.
        foreach (int buildingUId in ppNewMilitaryBuildingUIds)
        {
            Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
            if (building != null)
            {
                newMilitaryBuildings.Enqueue(building);
            }
        }
        activeProcessMilitaryBuilding = Game.instance.GetEntityByUId<Building>(ppActiveProcessMilitaryBuildingUId);
    }

    public void AddNewMilitaryBuilding(Building building)
    {
        Log("TERRITORY", "AddNewMilitaryBuilding() - building:"+building);

        newMilitaryBuildings.Enqueue(building);
        // Priority goes to Maximum here; ProcessAnglesOfNewBuilding lowers it to Low once a walk
        // ends with nothing queued.
        SetCurrentPriority(PriorityType.Maximum);
    } 

    public void AddNewFloorTile(FloorTile floorTile)
    {
        Building building = floorTile.GetOwnerBuilding();
        bool newBuilding = false;

        // Compares only against queued buildings, not the active one, and queues the owner
        // building when no match is found.
        foreach(Building existingBuilding in newMilitaryBuildings)
        {
            if(existingBuilding == building)
            {
                newBuilding = true;
            }
        }

        if (!newBuilding)
        {
            AddNewMilitaryBuilding(building);
        }
    }

    public override bool Process(ref AI2JobProcessLog processLog)
    {
        if (activeProcessMilitaryBuilding != null)
        {
            ProcessAnglesOfNewBuilding(ref processLog);
            // True only after the last quarter ends the walk and no buildings remain queued.
            return activeProcessMilitaryBuilding == null && newMilitaryBuildings.Count == 0;
        }

        // With nothing active and nothing queued, this returns false without doing any work.
        if(newMilitaryBuildings.Count == 0)
        {
            return false;
        }

        ProcessNewTerritory(ref processLog);

        // The head may not be ready yet, or may have just started a walk; either way more calls
        // are needed.
        if(activeProcessMilitaryBuilding != null)
        {
            return false;
        }

        if(newMilitaryBuildings.Count > 0)
        {
            return false;
        }

        return true;
    }

    public override bool ShouldKeep()
    {
        return false;
    }

    private void ProcessNewTerritory(ref AI2JobProcessLog processLog)
    {
        if (newMilitaryBuildings.Count > 0)
        {
            // Peeks instead of dequeuing, so a building whose occupation is not complete stays at
            // the head and is retried on the next call.
            Building building = newMilitaryBuildings.Peek();
		
		    if (!building.militaryData.isTerritoryOccupationComplete)
		    {
			    return;
		    }

            newMilitaryBuildings.Dequeue();

            if (processLog.shouldLog)
            {
                processLog.AddMessage(ReusableData.FormatString("new coords: {0}", building.newlyOwnedCoords.Count));
            }

            // A building with no newly owned coords is dropped here without an angle walk.
            if (building.newlyOwnedCoords.Count > 0)
            {
                // The tree and coast scan runs only when the player has more than one building.
                if (player.buildings.Count > 1)
                {
                    int treeCount = 0;
                    int i = building.newlyOwnedCoords.Count;

                    FloorIntVector2 averageRoughTreeCoord = new FloorIntVector2();

                    // Each tile with a tree adds the tree's base coord to a running sum; each tile
                    // partly but not fully below water goes to the boat-buildings job as a coast
                    // coord, at High priority.
                    while (i-- > 0)
                    {
                        FloorTileLayer layer = Game.instance.floorData.GetLandLayer(building.newlyOwnedCoords[i]);

                        Tree tree;
                        if (layer.HasOccupier<Tree>(out tree))
                        {
                            treeCount++;
                            averageRoughTreeCoord += tree.occupierData.mainBaseLayer.coord;
                        }

                        if (layer.IsBelowWater() && (!layer.IsFullyBelowWater()))
                        {
                            AI2CheckBoatBuildingsJob checkBoatsJob = logicData.GetJob<AI2CheckBoatBuildingsJob>(AI2Job.Type.CheckBoatBuildings);
                            checkBoatsJob.AddCoastCoord(layer.coord);
                            checkBoatsJob.SetCurrentPriority(PriorityType.High);
                        }
                    }

                    // More than ten trees are needed; the sum is divided with integer division, so
                    // 12 trees summing to (300, 450) give (25, 37).
                    if (treeCount > 10)
                    {
                        FloorIntVector2 roughAverageTreeCoord = new FloorIntVector2(
                            averageRoughTreeCoord.x / treeCount,
                            averageRoughTreeCoord.y / treeCount);

                        bool canPlace = true;
                        int i2 = player.buildingCountDict[BuildingID.Lumberjack_Hut];

                        // Any existing lumberjack hut that passes CheapDistanceCheck at 15 from
                        // the average cancels the new hut; otherwise a hut is requested near the
                        // average.
                        while (i2-- > 0)
                        {
                            Building lumberjack = player.buildingsDict[BuildingID.Lumberjack_Hut][i2];
                            FloorIntVector2 lumberjackHutCoord = lumberjack.occupierData.mainBaseLayer.coord;
                            if (FloorIntVector2.CheapDistanceCheck(roughAverageTreeCoord, lumberjackHutCoord, 15))
                            {
                                canPlace = false;
                                break;
                            }
                        }

                        if (canPlace)
                        {
                            logicData.TryBuildBuildingClosestToLayer(BuildingID.Lumberjack_Hut, roughAverageTreeCoord, 20);
                        }
                    }
                }

                // Cleared once consumed, whether or not the scan above ran.
                building.newlyOwnedCoords.Clear();

                // Build a fising hut at a fishing spot in new territory
                {
                    // Every entry in player.availableFish is passed to the fishing job, not only
                    // fish inside this building's new territory.
                    int i3 = player.availableFish.Count;

                    while (i3-- > 0)
                    {
                        logicData.GetJob<AI2CheckFishingJob>(Type.CheckFishing).AddFish(player.availableFish[i3]);
                        logicData.GetJob<AI2CheckFishingJob>(Type.CheckFishing).SetCurrentPriority(PriorityType.High);
                    }
                }

                {
                    // The walk starts at 0, so the next Process call handles 0, 30 and 60.
                    activeProcessMilitaryBuilding = building;
                    activeProcessAngle = 0;
                }
            }
        }
    }

    /// <summary>
    /// From 0, one call handles 0, 30 and 60 and stops at 90; after the fourth call the angle is
    /// 360, the building is cleared and, if the queue is empty, priority drops to Low.
    /// </summary>
    private void ProcessAnglesOfNewBuilding(ref AI2JobProcessLog processLog)
    {
        if(processLog.shouldLog)
        {
            processLog.AddMessage(ReusableData.FormatString("PROCESS ANGLES start {0}", activeProcessAngle));
        }

        do
        {
            ProcessAngleOfNewBuilding(ref processLog, activeProcessAngle);
            activeProcessAngle += ANGLE_INCREMENT;
        } while (activeProcessAngle % 90 != 0);

        if (activeProcessAngle == 360)
        {
            activeProcessMilitaryBuilding = null;

            if (newMilitaryBuildings.Count == 0)
            {
                SetCurrentPriority(PriorityType.Low);
            }
        }
    }

    /// <summary>
    /// Each probe offsets the core tile by (sin, cos) times a radius, rounded. Radius 6 is used for
    /// farm candidates, 8 for lumberjack targets and ownershipRange - 1 for roads; the farm and
    /// road probes run only at multiples of 90.
    /// </summary>
    private void ProcessAngleOfNewBuilding(ref AI2JobProcessLog processLog, int angle)
    {
        int numPathsPerBuilding = 6;
        int distFromCenter = 8;
        int distFromCenter2 = activeProcessMilitaryBuilding.militaryData.GetInfo().ownershipRange - 1;

        int x, y;
        FloorIntVector2 testCoord;
        FloorTileLayer testLayer = null;

        if (angle % 90 == 0)
        {
            {
                // x follows sine and y follows cosine, so angle 0 gives (0, 6), 90 gives (6, 0)
                // and 180 gives (0, -6).
                x = Mathf.RoundToInt(Mathf.Sin(angle * Mathf.Deg2Rad) * numPathsPerBuilding);
                y = Mathf.RoundToInt(Mathf.Cos(angle * Mathf.Deg2Rad) * numPathsPerBuilding);

                testCoord = activeProcessMilitaryBuilding.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                testLayer = Game.instance.floorData.GetLandLayer(testCoord);
                if (testLayer != null && testLayer.type == FloorTileLayer.Type.LAND && !testLayer.IsBelowWater())
                {
                    AI2CheckFarmLocationsJob farmJob = logicData.GetJob<AI2CheckFarmLocationsJob>(AI2Job.Type.CheckFarmLocations);
                    farmJob.AddTargetPotentialFarmLayer(testLayer);
                    farmJob.SetCurrentPriority(AI2Job.PriorityType.High);
                }
            }
        }

        float time2b = Time.realtimeSinceStartup;

        // At 30 degrees the radius-8 offset is (4, 7), rounded from 4.0 and 6.93.
        x = Mathf.RoundToInt(Mathf.Sin(angle * Mathf.Deg2Rad) * distFromCenter);
        y = Mathf.RoundToInt(Mathf.Cos(angle * Mathf.Deg2Rad) * distFromCenter);

        testCoord = activeProcessMilitaryBuilding.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
        testLayer = Game.instance.floorData.GetLandLayer(testCoord);

        if (testLayer != null)
        {
            // Counts player-owned tiles holding a tree in the 7 by 7 square around the probe,
            // offsets -3 to 3, probe tile included.
            int treeFound = 0;
            int distFromTreeRange = 3;

            // Check entire dist of lumberjack hut coverage for trees
            for (int i = -distFromTreeRange; i <= distFromTreeRange; i++)
            {
                for (int j = -distFromTreeRange; j <= distFromTreeRange; j++)
                {
                    FloorTileLayer tempTestLayer = Game.instance.floorData.GetLandLayer(testLayer.coord + new FloorIntVector2(i, j));
                    if (tempTestLayer != null
                    && tempTestLayer.parentTile.owner == player
                    && tempTestLayer.occupier != null
                    && tempTestLayer.occupier is Tree)
                    {
                        treeFound++;
                    }
                }
            }

            // More than three trees make the probe a lumberjack target, with the tree count as its
            // priority.
            if (treeFound > 3)
            {
                logicData.targetLumberjackFloorTileLayers.Add(new AITargetFloorTileLayer { layer = testLayer, priority = treeFound });
            }

            // The shared list is re-sorted by descending priority on every probe, even when
            // nothing was added.
            logicData.targetLumberjackFloorTileLayers.Sort(
                delegate(AITargetFloorTileLayer layerObj1, AITargetFloorTileLayer layerObj2)
                {
                    return layerObj2.priority.CompareTo(layerObj1.priority);
                });
        }

        float time3 = Time.realtimeSinceStartup;

        if (activeProcessMilitaryBuilding.typeId != default(BuildingID) && angle % 90 == 0)
        {
            x = Mathf.RoundToInt(Mathf.Sin(angle * Mathf.Deg2Rad) * distFromCenter2);
            y = Mathf.RoundToInt(Mathf.Cos(angle * Mathf.Deg2Rad) * distFromCenter2);

            FloorIntVector2 testPosition = new FloorIntVector2(x, y);
            testCoord = activeProcessMilitaryBuilding.militaryData.coreLayer.coord + testPosition;
            testLayer = Game.instance.floorData.GetLandLayer(testCoord);

            // Needs dry land owned by the player; roadLayers is a pooled list that is released at
            // the end of this block.
            if (testLayer != null && !testLayer.IsBelowWater() && testLayer.parentTile.owner == player)
            {
                List<FloorTileLayer> roadLayers = ReusableData.GetLayerList();

                if (testLayer.IsUnoccupied())
                {
                    ReusableData.tempLayerHash.Clear();
                    Flag flagToRemove = null;
                    FloorTileLayerPathfinder.CalculateNearestAvailableRoad(roadLayers, player, logicData, testLayer, 20, 0, ReusableData.tempLayerHash, ref flagToRemove);
                }

                // If no road path was found, the probe retries at 0.7 of the radius, so radius 9
                // at angle 90 gives offset 6.
                if (roadLayers.Count == 0)
                {
                    x = Mathf.RoundToInt(Mathf.Sin(angle * Mathf.Deg2Rad) * distFromCenter2 * 0.7f);
                    y = Mathf.RoundToInt(Mathf.Cos(angle * Mathf.Deg2Rad) * distFromCenter2 * 0.7f);

                    testCoord = activeProcessMilitaryBuilding.militaryData.coreLayer.coord + new FloorIntVector2(x, y);
                    testLayer = Game.instance.floorData.GetLandLayer(testCoord);

                    if(testLayer.IsUnoccupied() && testLayer.parentTile.owner == player)
                    {
                        ReusableData.tempLayerHash.Clear();
                        Flag flagToRemove = null;
                        FloorTileLayerPathfinder.CalculateNearestAvailableRoad(roadLayers, player, logicData, testLayer, 20, 0, ReusableData.tempLayerHash, ref flagToRemove);
                    }
                }

                // Roads are laid only when the path has more than six tiles.
                if (roadLayers.Count > 6)
                {
                    FloorTileLayer lastLayer = null;

                    // Chunks are taken from the end of the list, and the fourth tile of each chunk
                    // stays in the list so it starts the next chunk and the roads join. With 7
                    // tiles, chunk 6,5,4,3 leaves 0..3, and chunk 3,2,1,0 leaves tile 0 as a final
                    // one-tile chunk with no road.
                    while (roadLayers.Count > 0)
                    {
                        List<FloorTileLayer> chunk = new List<FloorTileLayer>();

                        int i = roadLayers.Count;
                        // Split into chunks of 4, 1 below max so that there is at
                        // least a minimum segment after each path
                        while (i-- > 0 && chunk.Count < 4)
                        {
                            chunk.Add(roadLayers[i]);
                            if (chunk.Count < 4)
                            {
                                roadLayers.RemoveAt(i);
                            }
                        }

                        // A chunk shorter than four tiles empties the list and gets no road.
                        if (chunk.Count >= 4)
                        {
                            lastLayer = chunk[chunk.Count - 1];

                            Game.instance.RecordUserCommand(new CreateRoadUserCommand(LandRouteID.DIRT_ROAD, chunk), player);
                        }
                    }

                    // Unit step from the core toward the probe, used to extend outward.
                    testPosition = FloorIntVector2.Normalise(testPosition);

                    if (lastLayer != null)
                    {
                        // Makes up to four one-tile path steps outward from the last road's end; a
                        // blocked step leaves lastLayer unchanged, so the same tile is tried again
                        // on the next pass.
                        for (int i = 0; i < 4; i++)
                        {
                            FloorTileLayer newTest = Game.instance.floorData.GetLandLayer(lastLayer.coord + testPosition);

                            if (newTest != null
                            && newTest.parentTile.owner == player
                            && newTest.IsUnoccupied())
                            {
                                Game.instance.RecordUserCommand(new CreatePathUserCommand(default(LandRouteID),
                                    new List<FloorTileLayer> { lastLayer, newTest }
                                ), player);

                                lastLayer = newTest;
                            }
                        }
                    }
                }

                ReusableData.Release(roadLayers);
            }
        }

        if (processLog.shouldLog)
        {
            // B is the milliseconds spent on the tree probe, and C the time spent on the road
            // probe.
            processLog.AddMessage(ReusableData.FormatString(
                "-ANGLE: {0} - B: {1}, C: {2}",
                angle,
                Mathf.RoundToInt((time3 - time2b) * 1000.0f),
                Mathf.RoundToInt((Time.realtimeSinceStartup - time3) * 1000.0f)
                )); 
        }

    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Order must match Deserialise: queued buildings, then the active building, then the
        // angle, then the base job's data.
        offset = DataEncoder.EncodeEntities<Building>(newMilitaryBuildings, buffer, offset);
        offset = DataEncoder.EncodeEntity(activeProcessMilitaryBuilding, buffer, offset);
        offset = DataEncoder.Encode(activeProcessAngle, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeEntities(out ppNewMilitaryBuildingUIds, buffer, offset);

        // Below this bundle version the active building UId and angle are not read and stay 0.
        if (Game.instance.currentBundleVersion >= 1245)
        {
            offset = DataEncoder.DecodeEntity(out ppActiveProcessMilitaryBuildingUId, buffer, offset);
            offset = DataEncoder.Decode(out activeProcessAngle, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
