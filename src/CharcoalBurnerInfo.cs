using System;
using System.Collections.Generic;


/// <summary>
/// Data-only definition of the charcoal burner. Its only behaviour is the static registration
/// below.
/// </summary>
public class CharcoalBurnerInfo : BuildingInfo
{
	/// <summary>
	/// Unity runs this static method on its own once the game loads, so nothing else has to call
	/// it.
	/// </summary>
	[UnityEngine.RuntimeInitializeOnLoadMethod]
	static void OnInit ()
	{
		// The footprint covers x -1..2 and y 0..2, which is 4 x 3 = 12 tiles, all with height 12.
		// The tiles (-1,0) and (-1,1) cannot be passed, yet they hold the incoming storage and
		// outgoing storage respectively. The (-1,0) spot is also used by construction-incoming
		// storage. No customEntranceDirections are set. Construction time is 60, it costs 12
		// stone, and it needs the CONSTRUCTION_MEDIEVAL tech. Only Age.LEVEL_1 has components. Each
		// 30-tick cycle consumes 4 logs and produces 1 charcoal, so stocking 12 logs is enough for
		// three cycles. No displayProcessTime or activeDirtyType is set here. The worker stands at
		// (0,1) and works at (1,1), which is also the construction storage tile. The two initial
		// UTILITY units share tile (0,0) and are separated by their sub-offsets. isAvailable is
		// set to true here.
		Buildings.buildings.Add (new BuildingInfo () { typeId = BuildingID.Charcoal_Burner, category = Building.Category.Item_Production, baseOffsets = new List < BuildingBaseOffset > () { new BuildingBaseOffset () { coord = new FloorIntVector2 (-1, 0), inaccessibleDirections = new List < FloorIntVector2 > () { FloorIntVector2.WEST, FloorIntVector2.SOUTH }, heightOccupation = 12, isPassable = false }, new BuildingBaseOffset () { coord = new FloorIntVector2 (0, 0), heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (1, 0), inaccessibleDirections = new List < FloorIntVector2 > () { FloorIntVector2.SOUTH }, heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (2, 0), inaccessibleDirections = new List < FloorIntVector2 > () { FloorIntVector2.EAST, FloorIntVector2.SOUTH }, heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (-1, 1), inaccessibleDirections = new List < FloorIntVector2 > () { FloorIntVector2.WEST }, heightOccupation = 12, isPassable = false }, new BuildingBaseOffset () { coord = new FloorIntVector2 (0, 1), heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (1, 1), heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (2, 1), inaccessibleDirections = new List < FloorIntVector2 > () { FloorIntVector2.EAST }, heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (-1, 2), heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (0, 2), heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (1, 2), heightOccupation = 12 }, new BuildingBaseOffset () { coord = new FloorIntVector2 (2, 2), heightOccupation = 12, inaccessibleDirections = new List < FloorIntVector2 > () { FloorIntVector2.EAST, FloorIntVector2.NORTH } } }, ageComponentsDict = new Dictionary < Age, List < EntityDataComponentInfo > > () { { Age.LEVEL_1, new List < EntityDataComponentInfo > () { new BuildingConstructionDataInfo () { time = 60, costs = new List < Cost > () { new Cost () { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 12, }, }, requirements = new List < Requirement > () { new Requirement () { type = Requirement.Type.Tech_Researched, targetId = (int)TechID.CONSTRUCTION_MEDIEVAL, }, }, }, new BuildingProductionDataInfo () { processTime = 30, itemStackGroupsProduced = new List < ItemStackGroup > () { new ItemStackGroup () { stacks = new List < ItemStack > () { new ItemStack () { itemTypeId = ItemID.CHARCOAL, quantity = 1 }, }, }, }, itemRequirements = new List < BuildingProductionRequirement > () { new BuildingProductionRequirement () { itemTypeId = ItemID.LOGS, amount = 4 }, }, }, } }, }, componentInfos = new List < EntityDataComponentInfo > () { new BuildingStorageConstructionIncomingDataInfo () { storageOffsets = new List < StorageOffset > () { new StorageOffset () { coord = new FloorIntVector2 (-1, 0), height = 3, }, }, }, new BuildingStorageConstructionDataInfo () { storageOffsets = new List < StorageOffset > () { new StorageOffset () { coord = new FloorIntVector2 (1, 1), height = 10, }, }, }, new BuildingStorageIncomingDataInfo () { storageOffsets = new List < StorageOffset > () { new StorageOffset () { coord = new FloorIntVector2 (-1, 0), height = 3, }, }, }, new BuildingStorageOutgoingDataInfo () { storageOffsets = new List < StorageOffset > () { new StorageOffset () { coord = new FloorIntVector2 (-1, 1), height = 2, }, }, }, new BuildingStorageProductionDataInfo () { storageOffsets = new List < StorageOffset > () { new StorageOffset () { coord = new FloorIntVector2 (2, 1), height = 1, }, }, }, new BuildingStorageProductionIncomingDataInfo () { storageOffsets = new List < StorageOffset > () { new StorageOffset () { coord = new FloorIntVector2 (0, 2), height = 2, }, }, }, }, unitPositions = new List < UnitPositionInfo > () { new UnitPositionInfo () { unitTypeId = UnitID.DEFAULT_WORKER, homeLayerOffset = new FloorIntVector2SubLocation () { coord = new FloorIntVector2 (0, 1), subX = 0f, subY = 0f }, workLayerOffset = new FloorIntVector2SubLocation () { coord = new FloorIntVector2 (1, 1), subX = 0.3f, subY = 0f }, }, new UnitPositionInfo () { unitTypeId = UnitID.UTILITY, isInitial = true, homeLayerOffset = new FloorIntVector2SubLocation () { coord = new FloorIntVector2 (0, 0), subX = -0.2f, subY = 0f }, }, new UnitPositionInfo () { unitTypeId = UnitID.UTILITY, isInitial = true, homeLayerOffset = new FloorIntVector2SubLocation () { coord = new FloorIntVector2 (0, 0), subX = 0f, subY = 0.3f }, }, }, isAvailable = true } );
	}
}
