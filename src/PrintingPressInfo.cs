/*
 * Registers the printing press's building definition in the static Buildings.buildings list when
 * Unity loads the runtime. The definition bundles a 6-by-5 tile footprint with per-tile heights
 * and blocked sides, a level-1 construction cost and research gate, a recipe that turns paper and
 * leather into books, storage spots for each flow of goods, and the places where units stand.
 * Every value is a literal in these initializers, so changing the building means editing them
 * directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class declares no members of its own, and its initializer registers a plain BuildingInfo
/// rather than an instance of this class.
/// </summary>
public class PrintingPressInfo : BuildingInfo
{
	/// <summary>
	/// Unity calls this static method once at runtime startup with no explicit caller, so code that
	/// reads Buildings.buildings before that point will not find this entry.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		// Add only appends and checks nothing, so running this registration twice would leave two
		// entries with the same typeId.
		Buildings.buildings.Add(new BuildingInfo
		{
			typeId = BuildingID.Printing_Press,
			category = Building.Category.Item_Production,
			baseOffsets = new List<BuildingBaseOffset>
			{new BuildingBaseOffset
				{
					// The footprint covers x 0 to 5 and y 0 to 4, which is thirty tiles. Edge
					// tiles list the outward sides that units cannot cross: x=0 lists WEST, x=5
					// lists EAST, y=4 lists NORTH and y=0 lists SOUTH, and corners list both of
					// their sides. Tile (0,0) lists only WEST, which leaves its south side as the
					// one southern edge not blocked. Interior tiles omit the list. Heights are 12
					// on the block x 0 to 2, y 0 to 1, 32 at (5,3) and (5,4), and 24 everywhere
					// else.
					coord=new FloorIntVector2(0,0),
					heightOccupation=12,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.WEST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(1,0),
					heightOccupation=12,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.SOUTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(2,0),
					heightOccupation=12,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.SOUTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(3,0),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.SOUTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(4,0),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.SOUTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(5,0),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.SOUTH,
						FloorIntVector2.EAST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(0,1),
					heightOccupation=12,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.WEST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(1,1),
					heightOccupation=12,
					isPassable=false,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(2,1),
					heightOccupation=12,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(3,1),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(4,1),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(5,1),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.EAST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(0,2),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.WEST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(1,2),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(2,2),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(3,2),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(4,2),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(5,2),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.EAST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(0,3),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.WEST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(1,3),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(2,3),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(3,3),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(4,3),
					heightOccupation=24,
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(5,3),
					heightOccupation=32,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.EAST,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(0,4),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.WEST,
						FloorIntVector2.NORTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(1,4),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.NORTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(2,4),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.NORTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(3,4),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.NORTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(4,4),
					heightOccupation=24,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.NORTH,
					},
				},
			new BuildingBaseOffset
				{
					coord=new FloorIntVector2(5,4),
					heightOccupation=32,
					inaccessibleDirections=new List<FloorIntVector2>()
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST,
					},
				},
			},
			ageComponentsDict = new Dictionary<Age,List< EntityDataComponentInfo>>
			{[Age.LEVEL_1]=new List<EntityDataComponentInfo>
				{new BuildingConstructionDataInfo
					{
						// Level-1 construction takes a time of 240. It is the only Age key in the
						// dictionary, so the construction and production data below apply to
						// LEVEL_1 alone.
						time=240,
						costs=new List<Cost>()
						{
							new Cost
							{
								// The costs total 20 planks, 20 bricks and 10 iron, each given as
								// an ITEM-type Cost with its own quantity.
								type=Cost.Type.ITEM,
								itemTypeId=ItemID.PLANKS,
								quantity=20,
							},
							new Cost
							{
								type=Cost.Type.ITEM,
								itemTypeId=ItemID.BRICKS,
								quantity=20,
							},
							new Cost
							{
								type=Cost.Type.ITEM,
								itemTypeId=ItemID.IRON,
								quantity=10,
							},
						},
						requirements=new List< Requirement>()
						{
							new Requirement
							{
								// Two Tech_Researched requirements are listed, and each stores its
								// TechID cast to int in targetId.
								type=Requirement.Type.Tech_Researched,
								targetId=(int)TechID.PRINTING_1a,
							},
							new Requirement
							{
								type=Requirement.Type.Tech_Researched,
								targetId=(int)TechID.PRINTING_2a,
							},
						},
					},
				new BuildingProductionDataInfo
					{
						processTime=14,
						itemRequirements=new List<BuildingProductionRequirement>
						{
							new BuildingProductionRequirement
							{
								// One cycle consumes 2 paper and 1 leather, so producing 10 books
								// takes 20 paper and 10 leather. processTime is 14 and
								// displayProcessTime is 15, and the two fields are set
								// independently, so changing one leaves the other as it is.
								itemTypeId=ItemID.PAPER,
								amount=2,
							},
							new BuildingProductionRequirement
							{
								itemTypeId=ItemID.LEATHER,
								amount=1,
							},
						},
						displayProcessTime=15,
						itemStackGroupsProduced=new List<ItemStackGroup>
						{
							new ItemStackGroup
							{
								// The cycle's output is a single group holding one stack.
								stacks=new List<ItemStack>
								{
									new ItemStack
									{
										// Each cycle yields exactly 1 book.
										itemTypeId=ItemID.BOOKS,
										quantity=1,
									},
								},
							},
						},
					},
				}
			},
			componentInfos = new List<EntityDataComponentInfo>
			{new BuildingStorageConstructionIncomingDataInfo
				{
					// Storage for construction deliveries sits at tile (1,0) with height 3, on the
					// southern row.
					storageOffsets=new List<StorageOffset>
					{new StorageOffset
						{
							coord=new FloorIntVector2(1,0),
							height=3,
						},
					},
				},
			new BuildingStorageConstructionDataInfo
				{
					storageOffsets=new List<StorageOffset>
					{new StorageOffset
						{
							// Storage for construction material sits at (1,1), the tile marked
							// isPassable=false. It has height 20, the tallest storage spot here,
							// and it shares this tile with the incoming-goods storage below.
							coord=new FloorIntVector2(1,1),
							height=20,
						},
					},
				},
			new BuildingStorageIncomingDataInfo
				{
					storageOffsets=new List<StorageOffset>
					{new StorageOffset
						{
							// Incoming goods also use tile (1,1), with height 2.
							coord=new FloorIntVector2(1,1),
							height=2,
						},
					},
				},
			new BuildingStorageOutgoingDataInfo
				{
					storageOffsets=new List<StorageOffset>
					{new StorageOffset
						{
							// Outgoing goods use tile (2,1), next to the incoming tile, with
							// height 2.
							coord=new FloorIntVector2(2,1),
							height=2,
						},
					},
				},
			new BuildingStorageProductionIncomingDataInfo
				{
					storageOffsets=new List<StorageOffset>
					{new StorageOffset
						{
							// Production input and production storage both use tile (3,0), with
							// heights 2 and 1 respectively.
							coord=new FloorIntVector2(3,0),
							height=2,
						},
					},
				},
			new BuildingStorageProductionDataInfo
				{
					storageOffsets=new List<StorageOffset>
					{new StorageOffset
						{
							// This is the same tile as the production input spot above, but with
							// height 1 instead of 2.
							coord=new FloorIntVector2(3,0),
							height=1,
						},
					},
				},
			},
			unitPositions = new List<UnitPositionInfo>
			{new UnitPositionInfo
				{
					// The worker's home and work spots are both on tile (4,0) at subX -0.2, and
					// the work spot is 0.5 further along subY. The three UTILITY units follow with
					// isInitial=true, and all of them sit on tile (0,0) at sub-offsets (-0.3,0.2),
					// (-0.3,-0.2) and (0.3,0.2).
					unitTypeId=UnitID.DEFAULT_WORKER,
					homeLayerOffset=new FloorIntVector2SubLocation
					{
						coord=new FloorIntVector2(4,0),
						subX=-0.2f,
						subY=0,
					},
					workLayerOffset=new FloorIntVector2SubLocation
					{
						coord=new FloorIntVector2(4,0),
						subX=-0.2f,
						subY=0.5f,
					},
				},
			new UnitPositionInfo
				{
					unitTypeId=UnitID.UTILITY,
					isInitial=true,
					homeLayerOffset=new FloorIntVector2SubLocation
					{
						coord=new FloorIntVector2(0,0),
						subX=-0.3f,
						subY=0.2f,
					},
				},
			new UnitPositionInfo
				{
					unitTypeId=UnitID.UTILITY,
					isInitial=true,
					homeLayerOffset=new FloorIntVector2SubLocation
					{
						coord=new FloorIntVector2(0,0),
						subX=-0.3f,
						subY=-0.2f,
					},
				},
			new UnitPositionInfo
				{
					unitTypeId=UnitID.UTILITY,
					isInitial=true,
					homeLayerOffset=new FloorIntVector2SubLocation
					{
						coord=new FloorIntVector2(0,0),
						subX=0.3f,
						subY=0.2f,
					},
				},
			},
			constructionSiteIdleLoc = new FloorIntVector2SubLocation
			{
				coord=new FloorIntVector2(1,2),
				subX=0,
				subY=0,
			},
			constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
			{new FloorIntVector2SubLocation
				{
					// The construction-site idle spot is the centre of tile (1,2), and the two
					// worker spots are offsets within that same tile, at (-0.2,0.2) and (0.3,0.1).
					coord=new FloorIntVector2(1,2),
					subX=-0.2f,
					subY=0.2f,
				},
			new FloorIntVector2SubLocation
				{
					coord=new FloorIntVector2(1,2),
					subX=0.3f,
					subY=0.1f,
				},
			}
		});
	}
}
