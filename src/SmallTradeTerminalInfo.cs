/*
 * Adds one building definition to the shared Buildings.buildings list from a Unity
 * [RuntimeInitializeOnLoadMethod] hook. One BuildingInfo is filled in order: id and category, a
 * 15-cell footprint, level-one construction data, storage and trade-terminal components, and two
 * starting units. It is appended only as the last step, so the list never sees it half-filled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmallTradeTerminalInfo : BuildingInfo
{
  /// <summary>
  /// Unity invokes this parameterless static method itself, by default after the first scene loads;
  /// each call adds one entry.
  /// </summary>
  [RuntimeInitializeOnLoadMethod]
  private static void OnInit()
  {
    List<BuildingInfo> buildings = Buildings.buildings;
    BuildingInfo info = new BuildingInfo();
    // The entry is registered under BuildingID.Space_Port; that id, not the class name, is what
    // the entry carries.
    info.typeId = BuildingID.Space_Port;
    info.category = Building.Category.Transport;
    // BuildingInfo is a class, since this type derives from it, so layoutInfo and the later
    // ageInfo are aliases: every assignment through them changes info itself.
    BuildingInfo layoutInfo = info;
    layoutInfo.baseOffsets = new List<BuildingBaseOffset>()
    {
      new BuildingBaseOffset()
      {
        // The footprint spans x from -1 to 1 and y from 0 to 4. Only the centre column x = 0 stays
        // passable. The blocked directions trace the outer edge (WEST at x = -1, EAST at x = 1,
        // SOUTH on the row-0 side cells, NORTH on row 4), so the south side of (0,0) is the one
        // outer edge left open.
        coord = new FloorIntVector2(0, 0),
        inaccessibleDirections = new List<FloorIntVector2>()
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 0),
        inaccessibleDirections = new List<FloorIntVector2>() {
          FloorIntVector2.WEST,
          FloorIntVector2.SOUTH
        },
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 0),
        inaccessibleDirections = new List<FloorIntVector2>() {
          FloorIntVector2.EAST,
          FloorIntVector2.SOUTH
        },
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(0, 1),
        inaccessibleDirections = new List<FloorIntVector2>()
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 1),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.WEST},
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 1),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.EAST},
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(0, 2),
        inaccessibleDirections = new List<FloorIntVector2>()
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 2),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.WEST},
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 2),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.EAST},
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(0, 3),
        inaccessibleDirections = new List<FloorIntVector2>()
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 3),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.WEST},
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 3),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.EAST},
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(0, 4),
        inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.NORTH}
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(-1, 4),
        inaccessibleDirections = new List<FloorIntVector2>() {
          FloorIntVector2.WEST,
          FloorIntVector2.NORTH
        },
        isPassable = false
      },
      new BuildingBaseOffset()
      {
        coord = new FloorIntVector2(1, 4),
        inaccessibleDirections = new List<FloorIntVector2>() {
          FloorIntVector2.EAST,
          FloorIntVector2.NORTH
        },
        isPassable = false
      }
    };
    BuildingInfo ageInfo = info;
    ageInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
    {
      {
        Age.LEVEL_1,
        new List<EntityDataComponentInfo>()
        {
          new BuildingConstructionDataInfo()
          {
            // Only Age.LEVEL_1 has an entry: a 60-second build whose costs list is empty.
            time = 60f,
            costs = new List<Cost>() { }
          }
        }
      }
    };
    // The terminal component uses shipInterval 90, minShipDockDuration 30, landing and departure 7
    // each, and maxSalesPerVisit 16, at floorCoord (0,1). Landing, minimum dock and departure add
    // up to 7 + 30 + 7 = 44, below the 90 of shipInterval.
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
            // Construction storage sits on the centre column at (0,2) with height 20.
            coord = new FloorIntVector2(0, 2),
            height = 20
          }
        }
      },
      new BuildingStorageIncomingDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            // Incoming storage spans two side cells, (1,0) and (1,1), each of height 2.
            coord = new FloorIntVector2(1, 0),
            height = 2
          },
          new StorageOffset()
          {
            coord = new FloorIntVector2(1, 1),
            height = 2
          }
        },
        zzz_maximumIncomingSimultaneously = 8
      },
      new BuildingStorageOutgoingDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            // Outgoing storage starts in DefaultMode.NOTHING with isAllowedRules false.
            coord = new FloorIntVector2(-1, 1),
            height = 2
          }
        },
        defaultMode = BuildingStorageData.DefaultMode.NOTHING,
        isAllowedRules = false
      },
      new BuildingStorageTradeShipSaleDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            // Sale and purchase storage both point at (0,3) with height 999 and slotOffset 0;
            // editing one without the other moves them apart.
            coord = new FloorIntVector2(0, 3),
            height = 999,
            slotOffset = 0.0f
          }
        }
      },
      new BuildingStorageTradeShipPurchaseDataInfo()
      {
        storageOffsets = new List<StorageOffset>()
        {
          new StorageOffset()
          {
            coord = new FloorIntVector2(0, 3),
            height = 999,
            slotOffset = 0.0f
          }
        }
      },
      new BuildingTradeTerminalDataInfo()
      {
        shipInterval = 90f,
        minShipDockDuration = 30f,
        shipLandingDuration = 7f,
        shipDepartDuration = 7f,
        maxSalesPerVisit = 16,
        floorCoord = new FloorIntVector2(0, 1)
      }
    };
    // Both UTILITY units start with the building, homed on cell (-1,0) and kept apart by subY
    // +0.25 and -0.25.
    info.unitPositions = new List<UnitPositionInfo>()
    {
      new UnitPositionInfo()
      {
        unitTypeId = UnitID.UTILITY,
        isInitial = true,
        homeLayerOffset = new FloorIntVector2SubLocation()
        {
          coord = new FloorIntVector2(-1, 0),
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
          coord = new FloorIntVector2(-1, 0),
          subX = 0.0f,
          subY = -0.25f
        }
      }
    };
    // Set to 1 here; the train station entry does not set maxAmount.
    info.maxAmount = 1;
    info.isAvailable = true;
    buildings.Add(info);
  }
}
