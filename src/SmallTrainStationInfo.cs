/*
 * Adds the Small_Train_Station definition to Buildings.buildings from a Unity load hook, with the
 * same fill-then-add order as the trade terminal. The footprint has three rows of five cells, x
 * from -3 to 1. Row y = 0 is an impassable building row with heights. Row y = 1 carries heights
 * and is also the platform group. Row y = 2 is a non-occupying track row. Level-one data adds
 * costs, tech requirements and a structure allowance. The components place storage, bot creation
 * and track links, and six utility units start on the two eastern cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SmallTrainStationInfo : BuildingInfo
{
  /// <summary>
  /// A private static in its own class, so it does not clash with the trade terminal's method of
  /// the same name; Unity calls each separately.
  /// </summary>
  [RuntimeInitializeOnLoadMethod]
  private static void OnInit()
  {
    List<BuildingInfo> buildings = Buildings.buildings;
    BuildingInfo info = new BuildingInfo();
    info.typeId = BuildingID.Small_Train_Station;
    info.category = Building.Category.Transport;
    // layoutInfo and ageInfo refer to the same object as info, so setting fields through them
    // fills info.
    BuildingInfo layoutInfo = info;
    layoutInfo.baseOffsets = new List<BuildingBaseOffset>()
    {
      new BuildingBaseOffset()
      {
        // Row y = 0 heights rise from 12 at x = -3 and -2 to 16 at x = -1 and 18 at x = 0 and 1.
        // Row y = 1 runs 14, 14, 14, 18, 18 and blocks no directions. Row y = 2 sets isOccupy
        // false, heightOffset -2, isBypassVerify and isPlatformTrack on all five cells. On row 0,
        // (0,0) blocks only WEST, leaving its south side open.
        coord = new FloorIntVector2(0, 0),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.WEST},
        heightOccupation = 18
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 0),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.SOUTH},
        isPassable = false,
        heightOccupation = 16
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-2, 0),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.SOUTH},
        isPassable = false,
        heightOccupation = 12
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-3, 0),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.SOUTH},
        isPassable = false,
        heightOccupation = 12
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 0),
        inaccessibleDirections = new List<FloorIntVector2>() {
          FloorIntVector2.EAST,
          FloorIntVector2.SOUTH
        },
        heightOccupation = 18
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-3, 2),
        isOccupy = false,
        heightOffset = -2,
        isBypassVerify = true,
        isPlatformTrack = true
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-2, 2),
        isOccupy = false,
        heightOffset = -2,
        isBypassVerify = true,
        isPlatformTrack = true
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 2),
        isOccupy = false,
        heightOffset = -2,
        isBypassVerify = true,
        isPlatformTrack = true
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(0, 2),
        isOccupy = false,
        heightOffset = -2,
        isBypassVerify = true,
        isPlatformTrack = true
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 2),
        isOccupy = false,
        heightOffset = -2,
        isBypassVerify = true,
        isPlatformTrack = true
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 1),
        heightOccupation = 18
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(0, 1),
        heightOccupation = 18
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 1),
        heightOccupation = 14
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-2, 1),
        heightOccupation = 14
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-3, 1),
        heightOccupation = 14
      }
    };
    // Set to true here; the trade terminal entry does not set this flag.
    info.doesHeightRequireModulus2 = true;
    BuildingInfo ageInfo = info;
    ageInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
    {
      {
        Age.LEVEL_1,
        new List<EntityDataComponentInfo>()
        {
          new BuildingConstructionDataInfo()
          {
            // The single LEVEL_1 build takes 180 seconds, three times the terminal's 60. It costs
            // 10 each of PLANKS, BRICKS and STEEL, 30 items in all.
            time = 180f,
            costs = new List<Cost>()
            {
              new Cost()
              {
                type = Cost.Type.ITEM,
                itemTypeId = ItemID.PLANKS,
                quantity = 10
              },
              new Cost()
              {
                type = Cost.Type.ITEM,
                itemTypeId = ItemID.BRICKS,
                quantity = 10
              },
              new Cost()
              {
                type = Cost.Type.ITEM,
                itemTypeId = ItemID.STEEL,
                quantity = 10
              }
            },
            requirements = new List<Requirement>()
            {
              new Requirement()
              {
                // Two Tech_Researched requirements, with targets 51 and 115, sit in the same
                // construction entry as the costs.
                type = Requirement.Type.Tech_Researched,
                targetId = 51
              },
              new Requirement()
              {
                type = Requirement.Type.Tech_Researched,
                targetId = 115
              }
            }
          },
          new BuildingStructuresDataInfo()
          {
            structureAllowances = new List<BuildingStructureAllowanceDataInfo>()
            {
              new BuildingStructureAllowanceDataInfo()
              {
                // This structures component lives in the LEVEL_1 age list, not in componentInfos,
                // and gives Train_Platform an amount of -2.
                structureTypeId = StructureID.Train_Platform,
                amount = -2
              }
            }
          }
        }
      }
    };
    // The storage components all use height 3 except construction, which uses 20. Bot creation
    // takes 2 seconds at (1,0), facing EAST and shifted by (-0.2, 0.1).
    info.componentInfos = new List<EntityDataComponentInfo>()
    {
      new BuildingStorageConstructionIncomingDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            coord = new FloorIntVector2(-1, 0),
            height = 3
          }
        }
      },
      new BuildingStorageConstructionDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            // Construction storage is the only storage off row 0, at (0,1).
            coord = new FloorIntVector2(0, 1),
            height = 20
          }
        }
      },
      new BuildingStorageTransportOutgoingDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            // Shares cell (-1,0) and height 3 with the construction-incoming storage above.
            coord = new FloorIntVector2(-1, 0),
            height = 3
          }
        }
      },
      new BuildingStorageTransportIncomingDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            // Transport incoming and buffer storage each step one cell further west, to (-2,0) and
            // (-3,0).
            coord = new FloorIntVector2(-2, 0),
            height = 3
          }
        }
      },
      new BuildingStorageTransportBufferDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            coord = new FloorIntVector2(-3, 0),
            height = 3
          }
        }
      },
      new BuildingBotCreationDataInfo()
      {
        creationDuration = 2f,
        floorCoord = new FloorIntVector2(1, 0),
        floorRotation = FloorIntVector2.EAST,
        floorCoordOffset = new FloorVector2(-0.2f, 0.1f)
      },
      new BuildingTrainStationDataInfo()
      {
        maxTrackConnections = 5,
        platformGroupSpecs = new List<TrainStationPlatformGroupSpec>()
        {
          new TrainStationPlatformGroupSpec()
          {
            // The single platform group covers the five y = 1 cells with platformDir NORTH. That
            // count matches both maxTrackConnections 5 and the five isPlatformTrack cells on row
            // 2.
            offsets = new List<FloorIntVector2>()
            {
              new FloorIntVector2(-3, 1),
              new FloorIntVector2(-2, 1),
              new FloorIntVector2(-1, 1),
              new FloorIntVector2(0, 1),
              new FloorIntVector2(1, 1)
            },
            platformDir = FloorIntVector2.NORTH
          }
        }
      }
    };
    info.unitPositions = new List<UnitPositionInfo>()
    {
      new UnitPositionInfo()
      {
        // Six UTILITY units start with the building. Four are on (0,0) at sub-offsets of plus or
        // minus 0.25 on both axes, one per quarter; two are on (1,0) at subY +0.25 and -0.25.
        unitTypeId = UnitID.UTILITY,
        isInitial = true,
        homeLayerOffset = new FloorIntVector2SubLocation()
        {
          coord = new FloorIntVector2(0, 0),
          subX = -0.25f,
          subY = 0.25f
        }
      },
      new UnitPositionInfo()
      {
        unitTypeId = UnitID.UTILITY,
        isInitial = true,
        homeLayerOffset = new FloorIntVector2SubLocation()
        {
          coord = new FloorIntVector2(0, 0),
          subX = 0.25f,
          subY = -0.25f
        }
      },
      new UnitPositionInfo()
      {
        unitTypeId = UnitID.UTILITY,
        isInitial = true,
        homeLayerOffset = new FloorIntVector2SubLocation()
        {
          coord = new FloorIntVector2(0, 0),
          subX = -0.25f,
          subY = -0.25f
        }
      },
      new UnitPositionInfo()
      {
        unitTypeId = UnitID.UTILITY,
        isInitial = true,
        homeLayerOffset = new FloorIntVector2SubLocation()
        {
          coord = new FloorIntVector2(0, 0),
          subX = 0.25f,
          subY = 0.25f
        }
      },
      new UnitPositionInfo()
      {
        unitTypeId = UnitID.UTILITY,
        isInitial = true,
        homeLayerOffset = new FloorIntVector2SubLocation()
        {
          coord = new FloorIntVector2(1, 0),
          subX = 0.0f,
          subY = 0.25f
        }
      },
      new UnitPositionInfo()
      {
        unitTypeId = UnitID.UTILITY,
        isInitial = true,
        homeLayerOffset = new FloorIntVector2SubLocation()
        {
          coord = new FloorIntVector2(1, 0),
          subX = 0.0f,
          subY = -0.25f
        }
      }
    };
    // Marked available and appended as the last step, once every field above is set.
    info.isAvailable = true;
    buildings.Add(info);
  }
}
