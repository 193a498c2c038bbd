/*
 * Builds a new list of four water content definitions on each call. ROCK_FISH and LOBSTER have a
 * one-tile footprint in shallow water; DEEP_SEA_ROCK_FISH and DEEP_SEA_LOBSTER have a 3×3
 * footprint in deep water. Each has one fish provider component that yields a single item stack
 * with processTime 30, and the deep entries give 4 of their item instead of 1. LOBSTER is the only
 * entry marked unavailable.
 */
using System.Collections.Generic;

public class WaterContents
{
    public static List<WaterContentInfo> Get()
    {
        var info = new List<WaterContentInfo>();
        // Shallow rock fish: one tile at the origin, with its provider working at offset (0, 0) of
        // that tile.
        info.Add(new WaterContentInfo
        {
            typeId = WaterContentID.ROCK_FISH,

            baseOffsets = new List<WaterContentBaseOffset>
            {
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, 0)
                }
            },

            componentInfos = new List<EntityDataComponentInfo>()
            {
                new WaterContentFishProviderDataInfo
                {
                    // Shallow providers yield one item per process, so with processTime 30 that is
                    // 1 fish per 30 of process time.
                    locationType = WaterContentFishProviderDataInfo.LocationType.Shallow,
                    resourcesGenerated = new List<ItemStack>
                    {
                        new ItemStack
                        {
                            itemTypeId = ItemID.FISH,
                            quantity = 1
                        }
                    },
                    processTime = 30,
                    processOffset = new FloorIntVector2(0, 0)
                }
            },

            isAvailable = true,
        });
        // LOBSTER matches ROCK_FISH except for its item and isAvailable, which is false.
        info.Add(new WaterContentInfo
        {
            typeId = WaterContentID.LOBSTER,

            baseOffsets = new List<WaterContentBaseOffset>
            {
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, 0)
                }
            },

            componentInfos = new List<EntityDataComponentInfo>()
            {
                new WaterContentFishProviderDataInfo
                {
                    locationType = WaterContentFishProviderDataInfo.LocationType.Shallow,
                    resourcesGenerated = new List<ItemStack>
                    {
                        new ItemStack
                        {
                            itemTypeId = ItemID.LOBSTER,
                            quantity = 1
                        }
                    },
                    processTime = 30,
                    processOffset = new FloorIntVector2(0, 0)
                }
            },

            isAvailable = false,
        });
        // Deep rock fish covers nine tiles and yields 4 fish per process, four times the shallow
        // entry at the same processTime of 30.
        info.Add(new WaterContentInfo
        {
            typeId = WaterContentID.DEEP_SEA_ROCK_FISH,

            baseOffsets = new List<WaterContentBaseOffset>
            {
                new WaterContentBaseOffset
                {
                    // The nine offsets run x from -1 to 1 and y from -1 to 1, a 3×3 block centred
                    // on (0, 0).
                    coord = new FloorIntVector2(-1, -1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, -1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, 0)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, 1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(1, -1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(1, 0)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(1, 1)
                }
            },

            componentInfos = new List<EntityDataComponentInfo>()
            {
                new WaterContentFishProviderDataInfo
                {
                    // The Deep location type is what separates this provider from the shallow ones
                    // above, since the item and processTime are the same.
                    locationType = WaterContentFishProviderDataInfo.LocationType.Deep,
                    resourcesGenerated = new List<ItemStack>
                    {
                        new ItemStack
                        {
                            itemTypeId = ItemID.FISH,
                            quantity = 4
                        }
                    },
                    processTime = 30,
                    processOffset = new FloorIntVector2(0, 0)
                }
            },

            isAvailable = true,
        });
        // DEEP_SEA_LOBSTER copies the deep rock fish footprint and quantity with LOBSTER as the
        // item, and is available even though shallow LOBSTER is not.
        info.Add(new WaterContentInfo
        {
            typeId = WaterContentID.DEEP_SEA_LOBSTER,

            baseOffsets = new List<WaterContentBaseOffset>
            {
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(-1, -1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, -1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, 0)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(0, 1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(1, -1)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(1, 0)
                },
                new WaterContentBaseOffset
                {
                    coord = new FloorIntVector2(1, 1)
                }
            },

            componentInfos = new List<EntityDataComponentInfo>()
            {
                new WaterContentFishProviderDataInfo
                {
                    // Unlike the other three entries, processOffset is not set here, so it keeps
                    // whatever default WaterContentFishProviderDataInfo gives it.
                    locationType = WaterContentFishProviderDataInfo.LocationType.Deep,
                    resourcesGenerated = new List<ItemStack>
                    {
                        new ItemStack
                        {
                            // Four lobsters per process, matching the deep rock fish quantity.
                            itemTypeId = ItemID.LOBSTER,
                            quantity = 4
                        }
                    },
                    processTime = 30,
                }
            },

            isAvailable = true,
        });
        // New entries are made on every call, so a caller can change what it gets without
        // affecting later calls.
        return info;
    }
}
