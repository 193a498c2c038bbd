/*
 * Defines the blast furnace's static blueprint and registers it when the game loads. OnInit builds
 * one BuildingInfo that describes a three-by-three footprint, the level-one construction,
 * production and fuel data, the storage cells and the unit placements, then appends it to the
 * shared Buildings.buildings list. No instance of this class is created. The blueprint exists only
 * as the registered entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BlastFurnaceInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this static method on its own when the runtime loads, so no scene object is
    /// needed. Each run appends one more entry to the list.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit() 
    {
        // The registered object is a plain BuildingInfo, not this subclass. The nine base offsets
        // cover x from -1 to 1 and y from 0 to 2 around the origin cell (0,0). The x = -1 column
        // occupies more height (20, 20 and 17) than the other cells (12). The cells at (1,0) and
        // (1,1) are marked not passable. The inaccessibleDirections lists block entry from
        // particular sides on the edge cells.
        var info = new BuildingInfo {
            typeId = BuildingID.Blast_Furnace,
			category = Building.Category.Item_Production,
			baseOffsets = new List<BuildingBaseOffset> {
				new BuildingBaseOffset { coord = new FloorIntVector2(0, 0), heightOccupation = 12 },
				new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0), inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST, FloorIntVector2.SOUTH }, heightOccupation = 20 },
				new BuildingBaseOffset { coord = new FloorIntVector2(1, 0), isPassable = false, heightOccupation = 12 },
				new BuildingBaseOffset { coord = new FloorIntVector2(0, 1), inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST }, heightOccupation = 12 },
				new BuildingBaseOffset { coord = new FloorIntVector2(-1, 1), inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST }, heightOccupation = 20 },
				new BuildingBaseOffset { coord = new FloorIntVector2(1, 1), isPassable = false, heightOccupation = 12 },
				new BuildingBaseOffset { coord = new FloorIntVector2(0, 2), inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH }, heightOccupation = 12 },
				new BuildingBaseOffset { coord = new FloorIntVector2(-1, 2), inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.WEST }, heightOccupation = 17 },
				new BuildingBaseOffset { coord = new FloorIntVector2(1, 2), inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.EAST }, heightOccupation = 12 },
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{
            		Age.LEVEL_1,
					new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo {
							// Level-one construction takes a time of 120 and costs 10 planks and
							// 10 stone. It is gated on the researched-tech requirement whose
							// target id is 50.
							time = 120,
							costs = new List<Cost>
							{
								new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 10},
								new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 10},
							},
							requirements = new List< Requirement> {
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 50 },
							}
						},
						new BuildingProductionDataInfo {
							processTime = 14f,
							displayProcessTime = 15f,
							itemStackGroupsProduced = new List<ItemStackGroup> {
								new ItemStackGroup {
									// One production cycle turns 1 iron ore into 1 iron. The cycle
									// uses processTime 14, while displayProcessTime holds a
									// separate value of 15. Any item in the fuel category is
									// burned at a rate of 1 per day.
									stacks = new List<ItemStack> {
										new ItemStack { itemTypeId = ItemID.IRON, quantity = 1 },
									},
								},
							},
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement {itemTypeId = ItemID.IRON_ORE, amount = 1},
							},
						},
						new BuildingFuelConsumptionDataInfo
						{
							fuelRequirements = new List<BuildingFuelConsumptionRequirement> {
								new BuildingFuelConsumptionRequirement {itemCategory = Item.Category.FUEL, usageRatePerDay = 1f},
							},
						}
					}
				},
			},
			componentInfos = new List<EntityDataComponentInfo>
			{
				new BuildingStorageConstructionIncomingDataInfo {
					// Each storage component uses a single footprint cell with a stack height.
					// Cell (-1,1) appears in two of them: the construction store, with height 10,
					// and the production input store, with height 3.
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 3 },
					},
				},
				new BuildingStorageConstructionDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(-1, 1), height = 10 },
					},
				},
				new BuildingStorageIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset> {
                    	new StorageOffset { coord = new FloorIntVector2(1, 0), height = 3 },
					},
				},
				new BuildingStorageOutgoingDataInfo
				{
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(1, 1), height = 2 },
					},
				},
				new BuildingStorageProductionIncomingDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(-1, 1), height = 3 ,slotOffset=0f}
                    },
				},
				new BuildingStorageProductionDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(0, 2), height = 1 ,slotOffset=0f}
                    },
				},
			},
			unitPositions = new List<UnitPositionInfo>{
                new UnitPositionInfo { unitTypeId = UnitID.BLACKSMITH, homeLayerOffset = new FloorIntVector2SubLocation{ coord = new FloorIntVector2(1, 2), subX=-0.2f, subY=-0.1f }, workLayerOffset = new FloorIntVector2SubLocation{ coord = new FloorIntVector2(0, 2), subX=0, subY=-0.2f, rotationY = 80 } },
                new UnitPositionInfo { unitTypeId = UnitID.UTILITY, isInitial = true, homeLayerOffset = new FloorIntVector2SubLocation{ coord = new FloorIntVector2(0, 0),  subX = 0f, subY = 0f } },
                new UnitPositionInfo { unitTypeId = UnitID.UTILITY, isInitial = true, homeLayerOffset = new FloorIntVector2SubLocation{ coord = new FloorIntVector2(0, 0),  subX = -0.3f, subY = 0.2f } },
            },
			constructionSiteIdleLoc = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 1), subX = 0, subY = 0.4f },
			constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation> {
				new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 2), subX = -0.3f , subY = 0.1f},
				new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 1), subX = -0.4f , subY = -0.2f},
			}
        };
        // The unit positions above place one blacksmith, with separate home and work cells. They
        // also place two initial utility units that share cell (0,0) and are kept apart only by
        // their sub-cell offsets.
        Buildings.buildings.Add(info);
    }
}
