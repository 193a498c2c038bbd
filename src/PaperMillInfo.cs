/*
 * Defines the paper mill building and registers it when the game starts. OnInit, which Unity calls
 * through RuntimeInitializeOnLoadMethod, builds one BuildingInfo step by step. First come the
 * 24-cell footprint, then the level-one construction and production data, then six storage
 * components placed on footprint cells, then four unit slots. The finished BuildingInfo is
 * appended to the shared static Buildings.buildings list. The storage and unit coordinates only
 * make sense against the footprint, so a change to the footprint needs those coordinates checked
 * too.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PaperMillInfo : BuildingInfo
{
    /// <summary>
    /// Unity runs this once at startup without any caller. Its order relative to other such
    /// initializers is not guaranteed.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        List<BuildingInfo> buildings = Buildings.buildings;
        // A plain BuildingInfo is built here as well; PaperMillInfo itself only hosts the
        // initializer.
        BuildingInfo buildingInfo = new BuildingInfo()
{
typeId = BuildingID.Paper_Mill
,category = Building.Category.Item_Production
};
        // The footprint is 6 wide and 4 deep, with x from -2 to 3 and y from 0 to 3, giving 24
        // cells. Every cell in row 0, and every cell in columns 0 and 1, occupies height 12 except
        // (0,2). The other cells rise to 26 in rows 1 and 2 and to 30 in row 3. Each perimeter
        // cell blocks its outward directions except origin (0,0), which lists none.
        buildingInfo.baseOffsets = new List<BuildingBaseOffset>()
{
new BuildingBaseOffset()
{
// Cells (-1,0), (0,1), (0,2) and (0,3) set isPassable to false. (0,2) occupies height 1 only.
coord = new FloorIntVector2(0, 0)
,heightOccupation = 12
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-1, 0)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.SOUTH
}
,isPassable = false
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-2, 0)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.SOUTH
,FloorIntVector2.WEST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(1, 0)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.SOUTH
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(2, 0)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.SOUTH
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(3, 0)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.SOUTH
,FloorIntVector2.EAST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(0, 1)
,heightOccupation = 12
,isPassable = false
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-1, 1)
,heightOccupation = 26
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-2, 1)
,heightOccupation = 26
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.WEST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(1, 1)
,heightOccupation = 12
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(2, 1)
,heightOccupation = 26
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(3, 1)
,heightOccupation = 26
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.EAST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(0, 2)
,heightOccupation = 1
,isPassable = false
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-1, 2)
,heightOccupation = 26
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-2, 2)
,heightOccupation = 26
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.WEST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(1, 2)
,heightOccupation = 12
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(2, 2)
,heightOccupation = 26
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(3, 2)
,heightOccupation = 26
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.EAST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(0, 3)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
}
,isPassable = false
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-1, 3)
,heightOccupation = 30
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-2, 3)
,heightOccupation = 30
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
,FloorIntVector2.WEST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(1, 3)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(2, 3)
,heightOccupation = 30
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(3, 3)
,heightOccupation = 30
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
,FloorIntVector2.EAST
}
}
};
        buildingInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
{
{
Age.LEVEL_1, new List<EntityDataComponentInfo>()
{
new BuildingConstructionDataInfo()
{
// Construction takes 180 seconds and costs 20 bricks, 10 planks and 10 iron. It is gated by a
// Tech_Researched requirement with target id 51.
time = 180f
,costs = new List<Cost>()
{
new Cost()
{
type = Cost.Type.ITEM
,itemTypeId = ItemID.BRICKS
,quantity = 20
}
,new Cost()
{
type = Cost.Type.ITEM
,itemTypeId = ItemID.PLANKS
,quantity = 10
}
,new Cost()
{
type = Cost.Type.ITEM
,itemTypeId = ItemID.IRON
,quantity = 10
}
}
,requirements = new List< Requirement>()
{
new Requirement()
{
type = Requirement.Type.Tech_Researched
,targetId = 51
}
}
}
,new BuildingProductionDataInfo()
{
processTime = 12.5f
,displayProcessTime = 15f
,itemStackGroupsProduced = new List<ItemStackGroup>()
{
new ItemStackGroup()
{
// Each 12.5-second cycle turns 3 logs and 2 water into one stack of 2 paper; displayProcessTime is
// set apart to 15. Example: 100 seconds gives 8 cycles, which consume 24 logs and 16 water and
// yield 16 paper.
stacks = new List<ItemStack>()
{
new ItemStack()
{
itemTypeId = ItemID.PAPER
,quantity = 2
}
}
}
}
,itemRequirements = new List<BuildingProductionRequirement>()
{
new BuildingProductionRequirement()
{
// These requirements name concrete item types with amounts, unlike the orchard's category
// requirement.
itemTypeId = ItemID.LOGS
,amount = 3
}
,new BuildingProductionRequirement()
{
itemTypeId = ItemID.WATER
,amount = 2
}
}
}
}
},
};
        buildingInfo.componentInfos = new List<EntityDataComponentInfo>()
{
new BuildingStorageConstructionIncomingDataInfo()
{
// Several storages share cells. Construction incoming and outgoing both use (1,0) at height 3. The
// construction store (height 10) and production incoming (height 3) both use (0,1), which is
// impassable.
storageOffsets = new List<StorageOffset>()
{
new StorageOffset()
{
coord = new FloorIntVector2(1, 0)
,height = 3
}
}
}
,new BuildingStorageConstructionDataInfo()
{
storageOffsets = new List<StorageOffset>()
{
new StorageOffset()
{
coord = new FloorIntVector2(0, 1)
,height = 10
}
}
}
,new BuildingStorageIncomingDataInfo()
{
storageOffsets = new List<StorageOffset>()
{
new StorageOffset()
{
// Incoming storage sits on (-1,0), another impassable cell, at height 3.
coord = new FloorIntVector2(-1, 0)
,height = 3
}
}
}
,new BuildingStorageOutgoingDataInfo()
{
storageOffsets = new List<StorageOffset>()
{
new StorageOffset()
{
coord = new FloorIntVector2(1, 0)
,height = 3
}
}
}
,new BuildingStorageProductionIncomingDataInfo()
{
storageOffsets = new List<StorageOffset>()
{
new StorageOffset()
{
coord = new FloorIntVector2(0, 1)
,height = 3
}
}
}
,new BuildingStorageProductionDataInfo()
{
storageOffsets = new List<StorageOffset>()
{
new StorageOffset()
{
// Production output sits on (1,1), the same cell where the worker's home and work spots are placed
// below.
coord = new FloorIntVector2(1, 1)
,height = 2
}
}
}
};
        buildingInfo.unitPositions = new List<UnitPositionInfo>()
{
new UnitPositionInfo()
{
// The worker's home and work spots share cell (1,1) and differ only by sub offsets: (0.3, -0.2)
// for home and (0, 0.1) for work.
unitTypeId = UnitID.DEFAULT_WORKER
,homeLayerOffset = new FloorIntVector2SubLocation()
{
coord = new FloorIntVector2(1, 1)
,subX = 0.3f
,subY = -0.2f
}
,workLayerOffset = new FloorIntVector2SubLocation()
{
coord = new FloorIntVector2(1, 1)
,subX = 0f
,subY = 0.1f
}
}
,new UnitPositionInfo()
{
unitTypeId = UnitID.UTILITY
,isInitial = true
,homeLayerOffset = new FloorIntVector2SubLocation()
{
coord = new FloorIntVector2(0, 0)
,subX = -0.2f
,subY = 0f
}
}
,new UnitPositionInfo()
{
unitTypeId = UnitID.UTILITY
,isInitial = true
,homeLayerOffset = new FloorIntVector2SubLocation()
{
coord = new FloorIntVector2(0, 0)
,subX = 0.2f
,subY = 0f
}
}
,new UnitPositionInfo()
{
unitTypeId = UnitID.UTILITY
,isInitial = true
,homeLayerOffset = new FloorIntVector2SubLocation()
{
coord = new FloorIntVector2(0, 0)
,subX = 0.1f
,subY = 0.3f
}
}
};
        // Appending to the shared list means that a repeated OnInit run would register the paper
        // mill twice.
        buildings.Add(buildingInfo);
    }
}
