/*
 * Describes the large storehouse and adds it to the shared Buildings.buildings list when Unity
 * runs the load hook below. The hook fills in several parts of one record: a 3-wide by 5-deep
 * footprint, a brick construction cost gated on a tech, storage slots, a bot-spawn point, two end
 * entrances and six utility unit homes. It then registers the finished record. Nothing is in the
 * list until that hook has run.
 */
using System.Collections.Generic;


using UnityEngine;

public class StorehouseLargeInfo : BuildingInfo
{
	/// <summary>
	/// Unity calls this static method at load time; it fills a plain BuildingInfo instance, not an
	/// instance of this subclass, which only hosts the hook.
	/// </summary>
	[ RuntimeInitializeOnLoadMethod ]
	static void OnInit ()
	{
		var buildings = Buildings.buildings;

		var info = new BuildingInfo();
		info.typeId = BuildingID.Storehouse_Large;
		info.category = Building.Category.Storage;

		// Offsets are relative to tile (0,0): x runs from -1 to 1 and y from 0 to 4, giving 15
		// tiles of heightOccupation 10. The centre column x=0 sets no isPassable and blocks no
		// direction. Side tiles are impassable and block their outer faces, and corners block two
		// faces; for example, (-1,0) blocks SOUTH and WEST. Tile (-1,2) is the only side tile that
		// leaves isPassable unset, and it is where all six utility units are homed.
		info.baseOffsets = new List<BuildingBaseOffset>()
		{
			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 0), heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 0), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH, FloorIntVector2.WEST }, heightOccupation = 10 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 0), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH, FloorIntVector2.EAST }, heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 1), heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 1), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.WEST }, heightOccupation = 10 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 1), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.EAST }, heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 2), heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 2), inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.WEST }, heightOccupation = 10 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 2), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.EAST }, heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 3), heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 3), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.WEST }, heightOccupation = 10 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 3), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.EAST }, heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 4), heightOccupation = 10 },

			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 4), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH, FloorIntVector2.WEST }, heightOccupation = 10 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 4), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH, FloorIntVector2.EAST }, heightOccupation = 10 },
		};

		// At LEVEL_1 the build takes time 60 and 6 bricks, and it requires BRICKWORK_1 to be
		// researched.
		info.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
		{
			{
				Age.LEVEL_1,
				new List<EntityDataComponentInfo>()
				{
					new BuildingConstructionDataInfo()
					{
						time = 60,
						costs = new List<Cost>()
						{
							new Cost()
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.BRICKS,
								quantity = 6,
							},
						},
						requirements = new List<Requirement>()
						{
							new Requirement()
							{
								type = Requirement.Type.Tech_Researched,
								targetId = (int)TechID.BRICKWORK_1,
							},
						},
					},
				}
			},
		};
		// Each storage component lists the tiles and stack heights it uses. Tile (1,0) serves both
		// as the construction-incoming store and as a temporary slot. Below these, bots are
		// created on (1,2) facing EAST with creationDuration 2.
		info.componentInfos = new List<EntityDataComponentInfo>()
		{
			new BuildingStorageConstructionIncomingDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 0),
						height = 3,
					},
				},
			},
			new BuildingStorageConstructionDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						coord = new FloorIntVector2(0, 1),
						height = 20,
					},
				},
			},
			new BuildingStorageTemporaryDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						// Eight temporary slots sit on the side columns at y=0,1,3,4 and skip row
						// 2, which holds the unit homes and the bot tile. Each centreOffset points
						// toward the middle: x is +0.15 on the left column and -0.15 on the right.
						// y is +0.15 on row 0, -0.15 on row 4 and 0 between.
						coord = new FloorIntVector2(-1, 0),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, 0.15f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(-1, 1),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, 0f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(-1, 3),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, 0f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(-1, 4),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, -0.15f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 0),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, 0.15f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 1),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, 0f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 3),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, 0f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 4),
						height = 3,
					
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, -0.15f),
					},
				},
				isStorehouse = true,
				isAllowedRules = true,
				
				defaultMode = BuildingStorageData.DefaultMode.NOTHING,
			},
			new BuildingBotCreationDataInfo()
			{
				creationDuration = 2,
				
				floorCoord = new FloorIntVector2(1, 2),
				floorRotation = FloorIntVector2.EAST,
				floorCoordOffset = new FloorVector2(-0.05f, 0),
			},
		};

		info.customEntranceDirections = new List<FloorIntVector2Direction>()
		{
			new FloorIntVector2Direction()
			{
				// Both entrances lie just outside the footprint on the centre column. (0,-1) faces
				// north into (0,0), and (0,5) faces south into (0,4), which matches the NORTH and
				// SOUTH faces blocked on the corner tiles.
				coord = new FloorIntVector2(0, -1),
				dir = new FloorIntVector2(0, 1),
			},
			new FloorIntVector2Direction()
			{
				coord = new FloorIntVector2(0, 5),
				dir = new FloorIntVector2(0, -1),
			},
		};

		info.unitPositions = new List<UnitPositionInfo>()
		{
			new UnitPositionInfo()
			{
				// Six utility units, all present from the start, share tile (-1,2). They sit at
				// sub-positions of plus or minus 0.25: four corners and two at subX 0.
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(-1, 2),
					subX = -0.25f,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(-1, 2),
					subX = 0.25f,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(-1, 2),
					subX = 0.25f,
					subY = -0.25f,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(-1, 2),
					subX = -0.25f,
					subY = -0.25f,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(-1, 2),
					subX = 0,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(-1, 2),
					subX = 0,
					subY = -0.25f,
				},
			},
		};

		// The small storehouse and the tannery do not set this field.
		info.isAvailable = true;

		// Adding the record to the shared list is what makes it visible to other code; everything
		// above only fills a local object.
		buildings.Add(info);
	}
}
