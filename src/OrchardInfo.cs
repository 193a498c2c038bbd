/*
 * Defines the orchard building and registers it when the game starts. Unity calls OnInit through
 * RuntimeInitializeOnLoadMethod. OnInit fills one BuildingInfo with the footprint cells, the
 * level-one construction, production and structure components, the storage spots and the unit
 * slots. It then appends that BuildingInfo to the shared static Buildings.buildings list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class OrchardInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this static method by itself at startup, so no other code has to call it. Unity
    /// gives no order between such methods, so the position of this entry in Buildings.buildings is
    /// not fixed.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        List<BuildingInfo> buildings = Buildings.buildings;
        // The object built is a plain BuildingInfo, not an OrchardInfo; the subclass only hosts
        // this initializer.
        BuildingInfo buildingInfo = new BuildingInfo()
{
typeId = BuildingID.Orchard
,category = Building.Category.Food_Production1
};
        // The footprint is a 3 by 3 block with x from -1 to 1 and y from 0 to 2, relative to
        // origin cell (0,0). Rows 0 and 1 occupy height 12 and row 2 occupies height 18. A cell
        // that leaves out isPassable or inaccessibleDirections keeps the BuildingBaseOffset
        // default.
        buildingInfo.baseOffsets = new List<BuildingBaseOffset>()
{
new BuildingBaseOffset()
{
coord = new FloorIntVector2(0, 0)
,heightOccupation = 12
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-1, 0)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.WEST
,FloorIntVector2.SOUTH
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(1, 0)
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.EAST
,FloorIntVector2.SOUTH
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
,heightOccupation = 12
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.WEST
}
,isPassable = false
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(1, 1)
,heightOccupation = 12
,isPassable = false
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(0, 2)
,heightOccupation = 18
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
,FloorIntVector2.EAST
}
,isPassable = false
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(-1, 2)
,heightOccupation = 18
,inaccessibleDirections = new List<FloorIntVector2>()
{
FloorIntVector2.NORTH
,FloorIntVector2.WEST
}
}
,new BuildingBaseOffset()
{
coord = new FloorIntVector2(1, 2)
,heightOccupation = 18
}
};
        buildingInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
{
{
Age.LEVEL_1, new List<EntityDataComponentInfo>()
{
new BuildingConstructionDataInfo()
{
// Construction takes 60 seconds and costs 6 planks plus 8 stone. It is gated by a Tech_Researched
// requirement with target id 50.
time = 60f
,costs = new List<Cost>()
{
new Cost()
{
type = Cost.Type.ITEM
,itemTypeId = ItemID.PLANKS
,quantity = 6
}
,new Cost()
{
type = Cost.Type.ITEM
,itemTypeId = ItemID.STONE
,quantity = 8
}
}
,requirements = new List< Requirement>()
{
new Requirement()
{
type = Requirement.Type.Tech_Researched
,targetId = 50
}
}
}
,new BuildingProductionTreeFarmDataInfo()
{
processTime = 15f
,displayProcessTime = 30f
,itemStackGroupsProduced = new List<ItemStackGroup>()
{
new ItemStackGroup()
{
// Each cycle yields one group holding a single stack of 2 apples. processTime is 15, and
// displayProcessTime is set apart to 30, twice that.
stacks = new List<ItemStack>()
{
new ItemStack()
{
itemTypeId = ItemID.APPLES
,quantity = 2
}
}
}
}
,itemRequirements = new List<BuildingProductionRequirement>()
{
new BuildingProductionRequirement()
{
// The input names a miscellaneous category, ORCHARD_FIELD, instead of an item type and amount.
miscCatTypeId = Game.MiscellaneousCategory.ORCHARD_FIELD
}
}
}
,new BuildingStructuresDataInfo()
{
structureAllowances = new List<BuildingStructureAllowanceDataInfo>()
{
new BuildingStructureAllowanceDataInfo()
{
// The structure allowance on this building is 10 Orchard_Field structures.
structureTypeId = StructureID.Orchard_Field
,amount = 10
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
// Storage coordinates reuse footprint cells. Incoming construction materials and outgoing produce
// share cell (1,0), at heights 3 and 2.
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
// The construction store sits on the impassable cell (0,1), with height 20.
coord = new FloorIntVector2(0, 1)
,height = 20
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
,height = 2
}
}
}
,new BuildingStorageProductionDataInfo()
{
storageOffsets = new List<StorageOffset>()
{
new StorageOffset()
{
// Production storage sits on (-1,1). centreOffset moves its centre by 0.4 and 0.3 inside that
// cell.
coord = new FloorIntVector2(-1, 1)
,height = 2
,slotOffset = 0f
,centreOffset = new FloorVector2(0.4f, 0.3f)
}
}
}
};
        // Both units are homed on origin cell (0,0) and kept apart only by their sub-cell offsets.
        // Only the UTILITY slot sets isInitial.
        buildingInfo.unitPositions = new List<UnitPositionInfo>()
{
new UnitPositionInfo()
{
unitTypeId = UnitID.ORCHARD_PICKER
,homeLayerOffset = new FloorIntVector2SubLocation()
{
coord = new FloorIntVector2(0, 0)
,subX = 0f
,subY = 0.4f
}
}
,new UnitPositionInfo()
{
unitTypeId = UnitID.UTILITY
,isInitial = true
,homeLayerOffset = new FloorIntVector2SubLocation()
{
coord = new FloorIntVector2(0, 0)
,subX = -0.4f
,subY = -0.2f
}
}
};
        // The entry goes onto a shared list, so a second run of OnInit would add a second orchard
        // entry.
        buildings.Add(buildingInfo);
    }
}
