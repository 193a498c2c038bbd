/*
 * Builds the default table of unit definitions. Each UnitInfo pairs a UnitID with a locomotor
 * component that sets its maximum speed. A few hauling roles also get pick-up and drop-off times,
 * and every other unit keeps UnitInfo's defaults for those fields. Speeds fall into bands: 0.05
 * for carrier and utility units, 0.04 for most general roles, 0.03 and 0.025 for some, and 0.02
 * for several farming and crafting roles.
 */
using System.Collections.Generic;

public class Units
{
	/// <summary>
	/// Creates and fills a new list on every call, so a caller can edit the result without
	/// affecting later calls. It holds 29 entries in the order written below, and each UnitID
	/// appears exactly once.
	/// </summary>
	public static List<UnitInfo> Get()
	{
		List<UnitInfo> unit_list = new List<UnitInfo>();
		// The carrier is in the fastest band and has equal pick-up and drop-off times of 0.5, the
		// largest handling times in the table.
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.CARRIER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.05f
				}
			},
			pickUpTime = 0.5f,
			dropOffTime = 0.5f
		});
		// The utility unit matches the carrier's speed but sets only a drop-off time, 0.05, a
		// tenth of the carrier's, and leaves pickUpTime at its default.
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.UTILITY,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.05f
				}
			},
			dropOffTime = 0.05f
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.BUILDER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.RESIDENT,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.DEFAULT_WORKER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		// The lumberjack is slower than the carrier, 0.03 against 0.05, but its pick-up and
		// drop-off times of 0.01 are a fiftieth of the carrier's 0.5.
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.LUMBERJACK,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.03f
				}
			},
			pickUpTime = 0.01f,
			dropOffTime = 0.01f
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.RESOURCE_COLLECTOR,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.03f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.BOAT_BUILDER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.FORESTER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		// The fisher's pick-up and drop-off times of 0.2 sit between the lumberjack's 0.01 and the
		// carrier's 0.5.
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.FISHER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.03f
				}
			},
			pickUpTime = 0.2f,
			dropOffTime = 0.2f
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.SOLDIER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.MILITARY_REPAIRER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.ROAD_LAYER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.RESEARCHER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.ORCHARD_PICKER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					// At 0.02 this is the lowest band, half the builder's 0.04, so at top speed it
					// covers half the distance in the same time.
					maxSpeed = 0.02f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.BOAT_CAPTAIN,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.03f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.WHEAT_FARMER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.02f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.MOUNTAIN_MINER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.02f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.BAKER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.02f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.BLACKSMITH,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.02f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.TRAIN_DRIVER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.03f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.VEGETABLE_FARMER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.02f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.COCOA_FARM_PICKER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.02f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.COLONY_SHIP_WORKER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.ROAD_BRIDGE_BUILDER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.03f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.PRIEST,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					// Priest and preacher share 0.025, the only speed in the table that is not a
					// whole multiple of 0.01, between the 0.02 and 0.03 bands.
					maxSpeed = 0.025f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.FISHING_BOAT_CAPTAIN,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.04f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.PREACHER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.025f
				}
			}
		});
		unit_list.Add(new UnitInfo
		{
			typeId = UnitID.MINTER,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.02f
				}
			}
		});
		// The caller owns this list, and no copy of it is kept here.
		return unit_list;
	}
}
