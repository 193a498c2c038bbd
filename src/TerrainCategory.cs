/*
 * Terrain category kinds numbered 0 to 5, each with a Description display name, plus _NONE at 255.
 */
using System.ComponentModel;

public enum TerrainCategory
{
	[Description("Fertile")]
	Fertile,
	[Description("Sand")]
	Sand,
	[Description("Rock")]
	Rock,
	[Description("Snow")]
    Snow,
	[Description("Prairie")]    // Index 4.
    Prairie,    // Custom Addition.
	[Description("Mud")]    // Index 5.
    Mud,    // Custom Addition.
	_NONE = 255
}
