/*
 * Registers one building definition at start-up. A static initializer builds a BuildingInfo for
 * BuildingID.Colony_Ship and appends it to the shared Buildings.buildings list. The definition
 * holds a 3-wide by 5-deep footprint of tile offsets, one age of construction, military and
 * production data, age-independent storage and bot-creation components, a cap of one instance and
 * three unit slots. Many offsets point at the same cells, so the footprint, storage offsets and
 * unit positions must be changed together. The final Add is the only side effect.
 */
using UnityEngine;
using System.Collections.Generic;
using static Game;

/// <summary>
/// The class adds no members and only hosts OnInit. The object it registers is a plain
/// BuildingInfo, not a HeadquartersInfo.
/// </summary>
public class HeadquartersInfo : BuildingInfo

{
    /// <summary>
    /// Unity calls this static method once at runtime start-up, by default after the first scene
    /// loads. Its order relative to other such methods, including LargeSnowbotBuilderInfo.OnInit,
    /// is not defined, so nothing may rely on where this entry lands in Buildings.buildings.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // The local refers to the shared static list, so the Add at the end changes
        // Buildings.buildings itself.
        List<BuildingInfo> buildingInfos = Buildings.buildings;

        // Stored under BuildingID.Colony_Ship with category None. In baseOffsets,
        // inaccessibleDirections lists the outer faces of the edge cells: WEST on every x = -1
        // cell, EAST on every x = 1 cell, NORTH across row 4, and SOUTH only on the two corners of
        // row 0, so (0, 0) lists none. (-1, 0) also lists NORTH. sidesToAdjust repeats the WEST,
        // EAST and NORTH faces but never SOUTH.
        var buildingInfo = new BuildingInfo()
        {
            typeId = BuildingID.Colony_Ship,
            category = Building.Category.None,
            baseOffsets = new List<BuildingBaseOffset>()
            {
                new BuildingBaseOffset()
                {
                    // Offsets are relative to the building origin and cover x from -1 to 1 and y
                    // from 0 to 4, fifteen cells in all. Centre-column cells never set isPassable,
                    // and every side cell except (-1, 0) sets it to false. Rows 0 to 2 occupy
                    // height 12. Rows 3 and 4 rise to 45 in the centre and 40 at the sides, so
                    // anything the components below place at (0, 3) sits inside the tallest part.
                    coord = new FloorIntVector2(0, 0),
                    inaccessibleDirections = new List<FloorIntVector2>(),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH,
                        FloorIntVector2.NORTH,
                    },
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 1),
                    inaccessibleDirections = new List<FloorIntVector2>(),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 2),
                    inaccessibleDirections = new List<FloorIntVector2>(),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 3),
                    inaccessibleDirections = new List<FloorIntVector2>(),
                    heightOccupation = 45,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 3),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                    },
                    heightOccupation = 40,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 3),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                    },
                    heightOccupation = 40,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 4),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH,
                    },
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH,
                    },
                    heightOccupation = 45,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 4),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.NORTH,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.NORTH,
                    },
                    heightOccupation = 40,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 4),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.NORTH,
                    },
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.NORTH,
                    },
                    heightOccupation = 40,
                },
            },
        };
        // Only Age.LEVEL_1 is defined; data for any later age must be added here or the building has
        // none for it.
        buildingInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
        {
            {
                Age.LEVEL_1, new List<EntityDataComponentInfo>()
                {
                    new BuildingConstructionDataInfo()
                    {
                        // Construction time is 0 and the costs list is empty, so no cost is listed
                        // for this building.
                        time = 0,
                    costs = new List<Cost>()
                    {
                    },
                    },
                    new BuildingMilitaryDataInfo()
                    {
                        hitPoints = -1,
                        canBeAttacked = false,
                        canAttack = false,
                        ownershipRange = 13,
                        ownershipPower = 1,
                        targetLocations = new List<BuildingMilitaryFireLocationOffset>()
                        {
                            new BuildingMilitaryFireLocationOffset()
                        {
                        // The single fire target is on the centre cell of row 3 at height 30,
                        // below the 45 that cell occupies. Around it, hitPoints is -1 while
                        // canBeAttacked, canAttack and canRepair are all false. Ownership uses
                        // range 13 and power 1.
                        coord = new FloorIntVector2(0, 3),
                        height = 30,
                        },
                        },
                        canRepair = false,
                    },
                    new BuildingProductionDataInfo()
                    {
                        processTime = 60f,
                        additionalTime = 0f,
                        itemStackGroupsProduced = new List<ItemStackGroup>()
                        {
                        new ItemStackGroup()
                        {
                        // There are two produced groups with ids 0 and 1, and each holds one stack
                        // of quantity 1. Group 0 yields ENERGY_L1 and group 1 yields LOGS.
                        // processTime is 60 with no additionalTime. itemRequirements is empty, so
                        // production lists no inputs. defaultProductionBalance is set to 50.
                        id = 0,
                        stacks = new List<ItemStack>()
                        {
                        new ItemStack()
                        {
                            itemTypeId = ItemID.ENERGY_L1,
                        quantity = 1,
                        },
                        },
                        },
                        new ItemStackGroup()
                        {
                        id = 1,
                        stacks = new List<ItemStack>()
                        {
                        new ItemStack()
                        {
                            itemTypeId = ItemID.LOGS,
                        quantity = 1,
                        },
                        },
                        },
                        },
                        itemRequirements = new List<BuildingProductionRequirement>()
                        {
                        },
                        defaultProductionBalance = 50,
                    },
                }
            }
        };
        // ageComponentsDict is keyed by Age, while this list carries no age key. Bot creation here
        // uses (-1, 0) facing WEST with a creationDuration of 2. That cell is the only side cell
        // that does not set isPassable to false.
        buildingInfo.componentInfos = new List<EntityDataComponentInfo>()
        {
            new BuildingStorageConstructionDataInfo()
            {
                // Construction, special and production storage all sit at (0, 3), with heights 2,
                // 16 and 2. The worker's home and work spots and the fire target use the same
                // cell, so moving that cell means moving all of them.
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(0, 3),
                        height = 2,
                    },
                },
            },
            new BuildingStorageOutgoingDataInfo()
            {
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        // Outgoing storage uses the two east side cells of rows 0 and 1, both at
                        // height 3. Both cells set isPassable to false.
                        coord = new FloorIntVector2(1, 0),
                        height = 3,
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(1, 1),
                        height = 3,
                    },
                },
            },
            new BuildingStorageSpecialDataInfo()
            {
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        // The special storage is the tall shelf: height 16 against the cell's
                        // occupied 45, with 60 shelf item slots.
                        coord = new FloorIntVector2(0, 3),
                        height = 16,
                        slotOffset = 0.0f, // this has to be tweeked depending on the height
                        heightOffset = 2f, // this has to be tweeked when the height is lower than 16
                        shelfItemSlotCount = 60,
                    },
                },
                startingItems = new List<ItemStack>()
                {
                    new ItemStack()
                    {
                        // Starting stock is 16 LOGS and 8 ENERGY_L1, the same two item types the
                        // production groups yield.
                        itemTypeId = ItemID.LOGS,
                        quantity = 16,
                    },
                    new ItemStack()
                    {
                        itemTypeId = ItemID.ENERGY_L1,
                        quantity = 8,
                    },
                },
            },
            new BuildingStorageProductionDataInfo()
            {
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        // Uses the same coord and height as the construction storage above.
                        coord = new FloorIntVector2(0, 3),
                        height = 2,
                    },
                },
            },
            new BuildingBotCreationDataInfo()
            {
                creationDuration = 2f,
                floorCoord = new FloorIntVector2(-1, 0),
                floorRotation = FloorIntVector2.WEST,
            },
        };

        // Caps this building type at a single instance. LargeSnowbotBuilderInfo leaves maxAmount
        // unset.
        buildingInfo.maxAmount = 1;
        // The worker's home and work offsets are identical, at (0, 3) shifted 0.25 along subY. The
        // two UTILITY units share cell (0, 1) with subX -0.25 and subY +0.25 or -0.25, so they sit
        // side by side. Neither UTILITY entry sets a work offset or isInitial.
        buildingInfo.unitPositions = new List<UnitPositionInfo>()
        {
            new UnitPositionInfo()
            {
                // COLONY_SHIP_WORKER is the only entry here that sets both a home and a work
                // offset.
                unitTypeId = UnitID.COLONY_SHIP_WORKER,
                homeLayerOffset = new FloorIntVector2SubLocation()
                { coord = new FloorIntVector2(0, 3), subX = 0f, subY = -0.25f },
                workLayerOffset = new FloorIntVector2SubLocation()
                { coord = new FloorIntVector2(0, 3), subX = 0f, subY = -0.25f },
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                homeLayerOffset = new FloorIntVector2SubLocation()
                { coord = new FloorIntVector2(0, 1), subX = -0.25f, subY = 0.25f },
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                homeLayerOffset = new FloorIntVector2SubLocation()
                { coord = new FloorIntVector2(0, 1), subX = -0.25f, subY = -0.25f },
            },
        };

        // The definition is fully populated before it enters the shared list, so the list only
        // receives the finished object.
        buildingInfos.Add(buildingInfo);
    }
}
