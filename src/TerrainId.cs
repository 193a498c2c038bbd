/*
 * Terrain types with display names, numbered implicitly in declaration order from None at 0 to
 * Prairie2 at 23. No member has an explicit value, so inserting or moving an entry changes the
 * number of every entry after it.
 */
using System.ComponentModel;

public enum TerrainId
{
	[Description("None")]
	None,
	[Description("Grass")]
	Grass,
	[Description("Sand")]
	Sand,
	[Description("Meadow")]
	Meadow,
	[Description("Rock")]
	Rock,
	[Description("Snow")]
	Snow,
	[Description("Sea Bed 1")]
	Sea_Bed_1,
	[Description("Ice")]
	Ice,
	[Description("Dirt")]
    Dirt,
	[Description("Swamp")]
	Swamp,
	/// <summary>
	/// The member Desert is shown as "Desert 1", alongside Desert2 (13) and Desert3 (14).
	/// </summary>
	[Description("Desert 1")]
	Desert,
	[Description("Rock 2")]
	Rock2,
	[Description("Sand_Wet")]
	Sand_Wet,
	[Description("Desert 2")]
	Desert2,
	[Description("Desert 3")]
	Desert3,
	[Description("Grass 2")]
	Grass2,
	[Description("Desert Shore")]
	DesertShore,
	[Description("Forest")]
	Forest,
	[Description("Swamp 2")]
	Swamp_2,
	/// <summary>
	/// Prairie1 is 19, and the entries from here run to Prairie2 at 23.
	/// </summary>
	[Description("Prairie 1")]	// Custom Addition.
    Prairie1,
	[Description("Mud 1")]		// Custom Addition.
    Mud1,
	[Description("Mud 2")]		// Custom Addition.
    Mud2,
	[Description("Rock 3")]		// Custom Addition.
    Rock3,
	[Description("Prairie 2")]	// Custom Addition.
    Prairie2
}
