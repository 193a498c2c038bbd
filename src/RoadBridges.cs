/*
 * Returns a new list of three road bridge types on every call: wood, iron and steel. Each type is
 * gated by a researched tech and priced per segment.
 */
using System.Collections.Generic;

public class RoadBridges{

	public static List<RoadBridgeInfo> Get(){
		return new List<RoadBridgeInfo>{
			new RoadBridgeInfo { 
				// Wood spans 2 to 6 segments; at 4 planks per segment, a 6-segment bridge costs 24
				// planks.
				typeId = RoadBridgeID.Wood, 
				requirements = new List<Requirement> { 
					new Requirement { 
						type = Requirement.Type.Tech_Researched, 
						targetId = 130
					}
				}, 
				minLength = 2, 
				maxLength = 6,
				costsPerSegment = new List<Cost>{
					new Cost{ 
						itemTypeId = ItemID.PLANKS, 
						quantity = 4
					}	
				},
				timePerSegment = 30f,
				lowerHeightOccupation = 2
			},
			new RoadBridgeInfo { 
				typeId = RoadBridgeID.Iron, 
				requirements = new List<Requirement> { 
					new Requirement { 
						type = Requirement.Type.Tech_Researched, 
						targetId = 131
					}
				}, 
				minLength = 4, 
				maxLength = 12,
				costsPerSegment = new List<Cost>{
					new Cost{ 
						// Iron costs 4 iron and 2 planks per segment, so a bridge at the
						// 12-segment maximum needs 48 iron and 24 planks.
						itemTypeId = ItemID.IRON, 
						quantity = 4
					},
					new Cost{
						itemTypeId = ItemID.PLANKS,
						quantity = 2
					}
				},
				timePerSegment = 30f,
				lowerHeightOccupation = 2
			},
			new RoadBridgeInfo { 
				typeId = RoadBridgeID.Steel, 
				requirements = new List<Requirement> { 
					new Requirement { 
						type = Requirement.Type.Tech_Researched, 
						targetId = 132
					}
				}, 
				minLength = 8, 
				maxLength = -1, // no max length restriction
				costsPerSegment = new List<Cost>{
					new Cost{ 
						// The shortest steel bridge, 8 segments, needs 32 steel and 16 planks. All
						// three types use 30 as timePerSegment and 2 as lowerHeightOccupation.
						itemTypeId = ItemID.STEEL, 
						quantity = 4
					},
					new Cost{
						itemTypeId = ItemID.PLANKS,
						quantity = 2
					}
				},
				timePerSegment = 30f,
				lowerHeightOccupation = 2
			},
		};
	}

}
