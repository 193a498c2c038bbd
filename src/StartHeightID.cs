/*
 * Starting terrain heights from DeepSea (0) to Mountain (4), each with a display name.
 */
using System.ComponentModel;

public enum StartHeightID
{
	[Description("Deep Sea")]
	DeepSea,
	[Description("Shallow Sea")]
	ShallowSea,
	[Description("Lowland")]
	LowLand,
	[Description("Highland")]
	Highland,
	[Description("Mountain")]
	Mountain
}
