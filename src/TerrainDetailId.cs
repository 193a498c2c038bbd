/*
 * Numbers the detail decals placed on terrain and gives each a Description that holds its display
 * name. Families start at explicit values, such as SmallMark at 10, Flowers at 40, Beach at 50 and
 * WaterBlob at 80, and later members count up from each start. Empty is 0, and _None is 255 with
 * no Description. Gaps are left between the families, and the value of any member follows from its
 * family's start plus its position after it.
 */
using System.ComponentModel;

public enum TerrainDetailId
{
	// Invisible (decals not overlying it).
	[Description("Empty (Invisible)")]
	Empty,
	/// <summary>
	/// Flower1 to Flower4 take 1 to 4, which is separate from the Flowers1 to Flowers5 family at 40
	/// to 44.
	/// </summary>
	[Description("Flower1")]
	Flower1,
	[Description("Flower2")]
	Flower2,
	[Description("Flower3")]
	Flower3,
	[Description("Flower4")]
	Flower4,
	[Description("Small Mark 1")]
	SmallMark1 = 10,
	[Description("Small Mark 2")]
	SmallMark2,
	[Description("Small Mark 3")]
	SmallMark3,
	[Description("Small Blob 1")]
	SmallBlob1 = 20,
	/// <summary>
	/// The green blobs continue from SmallBlob1 (20), so SmallGreenBlob2 is 21 and SmallGreenBlob5
	/// is 24.
	/// </summary>
	[Description("Small Green Blob 2")]
	SmallGreenBlob2,
	[Description("Small Green Blob 3")]
	SmallGreenBlob3,
	[Description("Small Green Blob 4")]
	SmallGreenBlob4,
	[Description("Small Green Blob 5")]
	SmallGreenBlob5,
	/// <summary>
	/// It continues the run as 25, just before SmallBrownStone1 is pinned at 30.
	/// </summary>
	[Description("Medium Green Blob 4")]
	MediumGreenBlob4,
	[Description("Small Brown Stone 1")]
	SmallBrownStone1 = 30,
	[Description("Small Brown Stone 2")]
	SmallBrownStone2,
	[Description("Small Brown Stone 3")]
	SmallBrownStone3,
	[Description("Small Brown Stone 4")]
	SmallBrownStone4,
	[Description("Flowers 1")]
	Flowers1 = 40,
	[Description("Flowers 2")]
	Flowers2,
	[Description("Flowers 3")]
	Flowers3,
	[Description("Flowers 4")]
	Flowers4,
	[Description("Flowers 5")]
	Flowers5,
	[Description("Beach 1")]
	Beach1 = 50,
	[Description("Beach 2")]
	Beach2,
	[Description("Beach 3")]
	Beach3,
	[Description("Beach 4")]
	Beach4,
	[Description("Small Grey Stone 1")]
	SmallGreyStone1 = 60,
	[Description("Small Grey Stone 2")]
	SmallGreyStone2,
	[Description("Small Red Stone 1")]
	SmallRedStone1 = 65,
	[Description("Small Red Stone 2")]
	SmallRedStone2,
	[Description("Cracked Red 1")]
	CrackedRed1 = 70,
	[Description("Cracked Red 2")]
	CrackedRed2,
	[Description("Cracked Red 3")]
	CrackedRed3,
	[Description("Cracked Red 4")]
	CrackedRed4,
	/// <summary>
	/// It is pinned at 75, which leaves 74 unused after CrackedRed4 (73).
	/// </summary>
	[Description("Cracked Grey")]
	CrackedGrey = 75,
	[Description("Water Blob 1")]
	WaterBlob1 = 80,
	[Description("Water Blob 2")]
	WaterBlob2,
	/// <summary>
	/// The 3x3 water blobs continue the WaterBlob run as 82 and 83.
	/// </summary>
	[Description("Water Blob 3x3 A")]
	WaterBlob3x3A,
	[Description("Water Blob 3x3 B")]
	WaterBlob3x3B,
	[Description("Alpha-Liquid Blob 1")]
	AlphaLiquidBlob1 = 85,	// Liquid water detail thing that gets picked up as top layer.
	[Description("Alpha-Liquid Blob 2")]
	AlphaLiquidBlob2,
	[Description("Small Grey Blob 1")]
	SmallGreyBlob1 = 90,
	[Description("Small Grey Blob 2")]
	SmallGreyBlob2,
	[Description("Small Grey Blob 3")]
	SmallGreyBlob3,
	[Description("Small Grey Blob 4")]
	SmallGreyBlob4,
	/// <summary>
	/// It is pinned at 95, after SmallGreyBlob4 (93).
	/// </summary>
	[Description("Medium Grey Blob 1")]
	MediumGreyBlob1 = 95,
	_None = 255
}
