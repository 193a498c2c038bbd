/*
 * Registers the road layer building in the shared Buildings.buildings list when Unity runs the
 * static OnInit hook at startup. The hook builds one plain BuildingInfo and fills in its
 * footprint, its per-age construction and production settings, its storage spots, its unit homes
 * and its construction-site positions, then appends it. All of the data is literal, so changing
 * the building means editing these initialisers. The age 0 tier turns stone into stone roads and
 * paths, and the Age.LEVEL_2 tier uses bricks for brick roads and paths.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadImproverInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this once at startup with no instance; it only appends, so Buildings.buildings
    /// must already be non-null or Add throws.
    /// </summary>
    [RuntimeInitializeOnLoadMethodAttribute]
    private static void OnInit()
	{
		List<BuildingInfo> buildings = Buildings.buildings;
        {
			// The entry is a plain BuildingInfo, not a RoadImproverInfo; this class only hosts the
			// hook.
			BuildingInfo i = new BuildingInfo();
			i.typeId = BuildingID.Road_Layer;
			i.category = Building.Category.Transport;
			// Six tiles, two wide and three deep: x is 0 or -1 and y runs from 0 to 2. Each
			// inaccessibleDirections list closes sides of its tile, and only (0,0) leaves every
			// side open. Every tile occupies height 12 except (0,2), which occupies 16.
			i.baseOffsets = new List<BuildingBaseOffset>()
			{
				new BuildingBaseOffset()
				{
					coord = new FloorIntVector2(0, 0),
					heightOccupation = 12,
				},
				new BuildingBaseOffset()
				{
					coord = new FloorIntVector2(-1, 0),
					inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.SOUTH, FloorIntVector2.WEST},
					heightOccupation = 12,
				},
				new BuildingBaseOffset()
				{
					coord = new FloorIntVector2(0, 1),
					inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.EAST},
					heightOccupation = 12,
				},
				new BuildingBaseOffset()
				{
					coord = new FloorIntVector2(-1, 1),
					inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.WEST},
					heightOccupation = 12,
				},
				new BuildingBaseOffset()
				{
					coord = new FloorIntVector2(0, 2),
					inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.NORTH, FloorIntVector2.EAST},
					heightOccupation = 16,
				},
				new BuildingBaseOffset()
				{
					coord = new FloorIntVector2(-1, 2),
					inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.NORTH, FloorIntVector2.WEST},
					heightOccupation = 12,
				},
			};

			// Settings are keyed by age: the literal 0 converts to the Age whose value is zero,
			// and Age.LEVEL_2 holds the second tier. Each tier has its own construction block and
			// production block, so changing one tier's materials leaves the other unchanged.
			i.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
			{
				{
					0,
					new List<EntityDataComponentInfo>()
					{
						new BuildingConstructionDataInfo()
						{
							time = 60f,
							costs = new List<Cost>()
							{
								new Cost()
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.PLANKS,
									quantity = 4,
								},
								new Cost()
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.STONE,
									quantity = 4,
								},
							},
							requirements = new List<Requirement>()
							{
								new Requirement()
								{
									// Two tech ids are listed per tier: 50 and 75 here, and 51 and
									// 76 in the LEVEL_2 tier.
									type = Requirement.Type.Tech_Researched,
									targetId = 50,
								},
								new Requirement()
								{
									type = Requirement.Type.Tech_Researched,
									targetId = 75,
								},
							},
						},
						new BuildingProductionRoadImproverDataInfo()
						{
							processTime = 10f,
							additionalTime = 10f,
							itemRequirements = new List<BuildingProductionRequirement>()
							{
								new BuildingProductionRequirement()
								{
									// The input is one stone, and the output is recorded under
									// ROAD_IMPROVEMENT_STONE with the stone road and stone path
									// route types. The work values keep fixed ratios: 6 per item
									// is twice the road value of 3 and three times the path value
									// of 2.
									itemTypeId = ItemID.STONE,
									amount = 1,
								},
							},
							miscCatProduced = Game.MiscellaneousCategory.ROAD_IMPROVEMENT_STONE,
							roadTypeId = LandRouteID.STONE_ROAD,
							pathTypeId = LandRouteID.STONE_PATH,

							workValuePerItems = 6,
							workValueForRoad = 3,
							workValueForPath = 2,
						},
					}
				},
				{
					Age.LEVEL_2,
					new List<EntityDataComponentInfo>()
					{
						new BuildingConstructionDataInfo()
						{
							// The second tier triples the build time from 60 to 180 and doubles
							// the planks from 4 to 8, with 4 bricks in place of stone.
							time = 180f,
							costs = new List<Cost>()
							{
								new Cost()
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.PLANKS,
									quantity = 8,
								},
								new Cost()
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.BRICKS,
									quantity = 4,
								},
							},
							requirements = new List<Requirement>()
							{
								new Requirement()
								{
									type = Requirement.Type.Tech_Researched,
									targetId = 51,
								},
								new Requirement()
								{
									type = Requirement.Type.Tech_Researched,
									targetId = 76,
								},
							},
						},
						new BuildingProductionRoadImproverDataInfo()
						{
							processTime = 10f,
							additionalTime = 10f,
							itemRequirements = new List<BuildingProductionRequirement>()
							{
								new BuildingProductionRequirement()
								{
									// Bricks replace stone as the input, and the route types
									// become brick road and brick path; the work values are the
									// same as in the first tier.
									itemTypeId = ItemID.BRICKS,
									amount = 1,
								},
							},
							miscCatProduced = Game.MiscellaneousCategory.ROAD_IMPROVEMENT_BRICK,
							roadTypeId = LandRouteID.BRICK_ROAD,
							pathTypeId = LandRouteID.BRICK_PATH,

							workValuePerItems = 6,
							workValueForRoad = 3,
							workValueForPath = 2,
						},
					}
				},
			};

			// Construction input sits on (-1,1) at height 3. Construction stock, production input
			// and production output all share the 16-high tile (0,2) at height 80, and general
			// incoming goods use (-1,0), also at height 80.
			i.componentInfos = new List<EntityDataComponentInfo>()
			{
				new BuildingStorageConstructionIncomingDataInfo()
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset()
						{
							coord = new FloorIntVector2(-1, 1),
							height = 3,
						}
					},
				},
				new BuildingStorageConstructionDataInfo()
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset()
						{
							coord = new FloorIntVector2(0, 2),
							height = 80,
						}
					},
				},
				new BuildingStorageProductionIncomingDataInfo()
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset()
						{
							coord = new FloorIntVector2(0, 2),
							height = 80,
						}
					},
				},
				new BuildingStorageProductionDataInfo()
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset()
						{
							coord = new FloorIntVector2(0, 2),
							height = 80,
						}
					},
				},
				new BuildingStorageIncomingDataInfo()
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset()
						{
							coord = new FloorIntVector2(-1, 0),
							height = 80,
						}
					},
				},
				new BuildingPriorityLayersDataInfo(),
			};

			// The road layer unit is homed on (0,1), and the initial utility unit is homed on
			// (0,0) at subX -0.25.
			i.unitPositions = new List<UnitPositionInfo>()
            {
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.ROAD_LAYER,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 1),
                        subX = 0f,
                        subY = 0f,
                    },
                },
				new UnitPositionInfo()
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation()
					{
						coord = new FloorIntVector2(0, 0),
                        subX = -0.25f,
                        subY = 0f,
					},
				},
            };

			// The construction idle spot is (0,0) at subY -0.3, and the single worker sub-location
			// is on (0,1) at subY 0.2.
			i.constructionSiteIdleLoc = new FloorIntVector2SubLocation()
			{
				coord = new FloorIntVector2(0, 0),
                subX = 0f,
                subY = -0.3f,
			};
			i.constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>()
			{
				new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 1),
                    subX = 0f,
                    subY = 0.2f,
				}
			};

			// Add runs only after every field has been set, so an exception above never leaves a
			// half-filled entry in the list.
			buildings.Add(i);
        }
	}
}
