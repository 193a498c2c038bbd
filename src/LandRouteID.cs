/*
 * Land route kinds from dirt to brick, with each path just before its road. Their values run from
 * 0 to 5, and the markers without labels take 253 to 255.
 */
using System.ComponentModel;

public enum LandRouteID
{
	[Description("Dirt Path")]
	DIRT_PATH,
	[Description("Dirt Road")]
	DIRT_ROAD,
	[Description("Stone Path")]
	STONE_PATH,
	[Description("Stone Road")]
	STONE_ROAD,
	[Description("Brick Path")]
	BRICK_PATH,
	[Description("Brick Road")]
	BRICK_ROAD,
	_Removal = 253,
	_INTERNAL,
	_None
}
