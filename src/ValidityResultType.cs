/// <summary>
/// Lists the outcomes of a validity check for placing, building or destroying things, with Success
/// as zero and every member other than None naming a reason the check failed.
/// </summary>
public enum ValidityResultType
{
	Success,
	Incorrect_Land_Type,
	Below_Water,
	Fully_Below_Water,
	Not_Below_Water,
	Outside_Territory,
	Amount_Limit_Reached,
	Entrance_Occupied,
	Entrance_Below_Water,
	Entrance_Outside_Territory,
	Off_Map,
	Tile_Occupied,
	Too_Steep,
	Cannot_Adjust_Tiles,
	No_Path_Can_Be_Made,
	Military_Distance,
	Not_Available_In_Any_Age,
	Not_Aligned_With_Mineable_Tile,
	Not_Aligned_With_Fish,
	No_Adjacent_Pier,
	No_Adjacent_Structure,
	Not_Enough_Adjacent_Structures,
	Invalid_Path_End,
	No_Route,
	Banned,
	Higher_Level_Mine_Required,
	Track_Too_High,
	Track_Too_Low,
	Track_Would_Break_Road,
	Track_Invalid_Road_Crossing,
	Track_Cannot_Cross_Multiple_Road_Path_Tiles,
	Bridge_Below_Water,
	Bridge_Below_Land,
	Bridge_Not_Enough_Space_Below,
	Bridge_Not_Enough_Space_Above,
	Bridge_Unsupported,
	Bridge_Too_High_For_Supports,
	Tile_Not_Enough_Height_Leeway,
	Create_Train_Invalid_Blocked,
	Bridge_Invalid_Support_Break_Road,
	RoadBridge_Invalid,
	RoadBridge_TooLong,
	RoadBridge_CantAdjustEnd,
	RoadBridge_TooShort,
	RoadBridge_BlockedByOccupier,
	Building_Blocked_Above,
	Not_In_Other_Players_Territory,
	Track_No_Room_Below,
	Proximity_Limits_Too_Close,
	RoadBridge_CantAdjustStart,
	Outside_Fog_Of_War,
	/// <summary>
	/// Placement results run implicitly from 0 to 50, so this explicit 60 leaves 51 to 59 unused
	/// and numbers the destroy refusals that follow from 60 to 66.
	/// </summary>
	CantDestroy_TrainDocked = 60,
	CantDestroy_Burning,
	CantDestroy_HQFlag,
	CantDestroy_ColonyHarbourFlag,
	CantDestroy_NotOwned,
	CantDestroy_PlatformTrack,
	CantDestroy_CommandPrepared,
	/// <summary>
	/// Placed at 255, well apart from the failure codes.
	/// </summary>
	None = 255
}
