/// <summary>
/// Registers the data for one vegetable farm building type when the game starts, adding a single
/// BuildingInfo to the shared Buildings.buildings list. The entry sets an eight-tile footprint, an
/// age-keyed block of construction, production and field-allowance data, storage points tied to
/// footprint tiles, the unit home spots and the construction-site worker spots. The registered
/// object is a plain BuildingInfo, not a VegetableFarmInfo, so the class itself only hosts the
/// static startup method.
/// </summary>
public class VegetableFarmInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this static method once at runtime start without any instance, after the first
    /// scene loads by default; its order relative to other such registration methods is not
    /// guaranteed, so nothing here can depend on other buildings already being in the list.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        // Each run appends one new entry, and the object initializer builds the whole record
        // before it is added, so readers of the list never see a partly filled entry.
        Buildings.buildings.Add(new BuildingInfo
        {
            typeId = BuildingID.Vegetable_Farm,
            category = Building.Category.Food_Production1,
            baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The footprint covers x from -2 to 1 and y from 0 to 1, a 4 by 2 block around
                    // the origin tile. Outer tiles block the directions facing off the block. Tile
                    // (0,0) and tile (-1,1) block no direction, which leaves the south edge of
                    // (0,0) as the only open south side in row 0. Tile (1,0) stands 23 high and
                    // every other tile 12. Tiles (0,1), (-2,1) and (1,1) are marked not passable.
                    coord = new FloorIntVector2(0, 0),
                    inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>(),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>
                    {
                        FloorIntVector2.SOUTH,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-2, 0),
                    inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>
                    {
                        FloorIntVector2.SOUTH,
                        FloorIntVector2.WEST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>
                    {
                        FloorIntVector2.SOUTH,
                        FloorIntVector2.EAST,
                    },
                    heightOccupation = 23,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                    },
                    isPassable = false,
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-2, 1),
                    inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.WEST,
                    },
                    isPassable = false,
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1),
                    inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST,
                    },
                    isPassable = false,
                    heightOccupation = 12,
                },
            },
            ageComponentsDict = new System.Collections.Generic.Dictionary<Age, System.Collections.Generic.List<EntityDataComponentInfo>>
            {
                {
                    Age.LEVEL_1,
                    new System.Collections.Generic.List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // Construction data is keyed under Age.LEVEL_1 only, so this build time of
                            // 15, the 2 LOGS cost, the production and the field allowance are all
                            // defined for that age alone.
                            time = 15,
                            costs = new System.Collections.Generic.List<Cost>
                            {
                                new Cost
                                {
                                    // The cost is an item cost, named by item ID with a count,
                                    // here 2 LOGS; more entries in this list would add further
                                    // costs.
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.LOGS,
                                    quantity = 2,
                                },
                            },
                        },
                        new BuildingProductionPlantableFarmDataInfo
                        {
                            processTime = 15,
                            displayProcessTime = 30,
                            itemStackGroupsProduced = new System.Collections.Generic.List<ItemStackGroup>
                            {
                                new ItemStackGroup
                                {
                                    // One group holding one stack, so each finished cycle yields 2
                                    // VEGETABLES. processTime 15 and displayProcessTime 30 are set
                                    // as separate values, so changing one leaves the other as it
                                    // is.
                                    stacks = new System.Collections.Generic.List<ItemStack>
                                    {
                                        new ItemStack
                                        {
                                            // Editing this quantity changes the yield of each
                                            // cycle without changing the process times above.
                                            itemTypeId = ItemID.VEGETABLES,
                                            quantity = 2,
                                        },
                                    },
                                },
                            },
                            itemRequirements = new System.Collections.Generic.List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement
                                {
                                    // The input requirement names a miscellaneous category instead
                                    // of an item ID or a structure ID.
                                    miscCatTypeId = Game.MiscellaneousCategory.VEGETABLE_FIELD,
                                },
                            },
                        },
                        new BuildingStructuresDataInfo
                        {
                            structureAllowances = new System.Collections.Generic.List<BuildingStructureAllowanceDataInfo>
                            {
                                new BuildingStructureAllowanceDataInfo
                                {
                                    // Up to 4 Vegetable_Field structures are allowed for the
                                    // building. This structure ID and the VEGETABLE_FIELD category
                                    // in the requirement above are set separately here, so a
                                    // change to one does not change the other.
                                    structureTypeId = StructureID.Vegetable_Field,
                                    amount = 4,
                                },
                            },
                        },
                    }
                },
            },
            componentInfos = new System.Collections.Generic.List<EntityDataComponentInfo>
            {
                new BuildingStorageConstructionDataInfo
                {
                    // Every storage offset in this list names a tile that also appears in
                    // baseOffsets, either (1,0) or (-2,0). Construction storage sits on the taller
                    // tile (1,0) at height 10, using slot offset 0.
                    storageOffsets = new System.Collections.Generic.List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // This same tile also takes the production-incoming and production
                            // storages below, giving it three storage points in all.
                            coord = new FloorIntVector2(1, 0),
                            height = 10,
                            slotOffset = 0,
                        },
                    },
                },
                new BuildingStorageConstructionIncomingDataInfo
                {
                    storageOffsets = new System.Collections.Generic.List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Tile (-2,0), the corner that blocks south and west, carries three
                            // storages: this construction-incoming one at height 3, plus the
                            // incoming and outgoing ones at height 2.
                            coord = new FloorIntVector2(-2, 0),
                            height = 3,
                        },
                    },
                },
                new BuildingStorageIncomingDataInfo
                {
                    storageOffsets = new System.Collections.Generic.List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // The incoming storage shares the tile and height of the outgoing
                            // storage below it. Only the component type tells the two apart.
                            coord = new FloorIntVector2(-2, 0),
                            height = 2,
                        },
                    },
                },
                new BuildingStorageOutgoingDataInfo
                {
                    storageOffsets = new System.Collections.Generic.List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Outgoing goods use the same spot as incoming goods, (-2,0) at height
                            // 2.
                            coord = new FloorIntVector2(-2, 0),
                            height = 2,
                        },
                    },
                },
                new BuildingStorageProductionIncomingDataInfo
                {
                    storageOffsets = new System.Collections.Generic.List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Production input sits on (1,0) at height 2, below the construction
                            // storage at height 10 on the same tile.
                            coord = new FloorIntVector2(1, 0),
                            height = 2,
                        },
                    },
                },
                new BuildingStorageProductionDataInfo
                {
                    storageOffsets = new System.Collections.Generic.List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // This production storage repeats the tile and height of the
                            // production-incoming entry and adds slot offset 0.
                            coord = new FloorIntVector2(1, 0),
                            height = 2,
                            slotOffset = 0,
                        },
                    },
                },
            },
            unitPositions = new System.Collections.Generic.List<UnitPositionInfo>
            {
                new UnitPositionInfo
                {
                    // There are two unit positions. The vegetable farmer's home is at (0,0),
                    // shifted 0.2 in x. The utility unit's home is at (-1,0), shifted by -0.4 and
                    // -0.2, and it is the only position marked isInitial.
                    unitTypeId = UnitID.VEGETABLE_FARMER,
                    homeLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.2f,
                        subY = 0,
                    },
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(-1, 0),
                        subX = -0.4f,
                        subY = -0.2f,
                    },
                },
            },
            constructionSiteIdleLoc = new FloorIntVector2SubLocation
            {
                coord = new FloorIntVector2(0, 1),
                subX = 0,
                subY = 0,
            },
            constructionSiteWorkerSubLocs = new System.Collections.Generic.List<FloorIntVector2SubLocation>
            {
                new FloorIntVector2SubLocation
                {
                    // There are three worker spots for the construction site. Two share tile (1,0)
                    // at different sub-positions, and the third is on (1,1). The idle spot is
                    // (0,1), a tile marked not passable in the footprint.
                    coord = new FloorIntVector2(1, 0),
                    subX = 0.3f,
                    subY = 0.4f,
                },
                new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(1, 0),
                    subX = 0.1f,
                    subY = -0.3f,
                },
                new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(1, 1),
                    subX = -0.3f,
                    subY = 0.4f,
                },
            },
            isAvailable = true,
        });
    }
}
