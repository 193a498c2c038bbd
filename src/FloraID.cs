/*
 * Numbers each flora and terrain-feature kind, and gives each a System.ComponentModel Description
 * that holds its display name. Members from zzz_OAK_TREE to ROCK_2_2_B count up implicitly from 0
 * to 22. Later blocks start at explicit numbers, and the members after each start count up from
 * it.
 */
using System.ComponentModel;

public enum FloraID
{
	[Description("Oak Tree")]
	zzz_OAK_TREE,
	[Description("Apple Tree")]
	zzz_APPLE_TREE,
	[Description("Fir Tree")]
	FIR_TREE,
	[Description("Fir Tree Stump")]
	FIR_TREE_STUMP,
	[Description("Small Rock")]
	SMALL_ROCK,
	[Description("Stone Rock")]
	STONE_ROCK,
	[Description("Grass")]
	zzz_GRASS,
	[Description("Cypress Tree")]
	CYPRESS_TREE,
	[Description("Cactus Tree")]
	CACTUS_TREE,
	[Description("zzz_Banana Tree")]
	zzz_BANANA_TREE,
	[Description("zzz_Coconut Tree")]
	zzz_COCONUT_TREE,
	[Description("Palm Tree")]
	PALM_TREE,
	[Description("Snowy Fir Tree")]
	SNOWY_FIR_TREE,
	[Description("Cactus Bush")]
	CACTUS_BUSH,
	[Description("Oak Tree Stump")]
	OAK_TREE_STUMP,
	[Description("Cypress Tree Stump")]
	CYPRESS_TREE_STUMP,
	[Description("Cactus Tree Stump")]
	CACTUS_TREE_STUMP,
	[Description("zzz_Banana Tree Stump")]
	zzz_BANANA_TREE_STUMP,
	[Description("zzz_Coconut Tree Stump")]
	zzz_COCONUT_TREE_STUMP,
	[Description("Gum Tree Stump")]
	GUM_TREE_STUMP,
	[Description("Rock_2_2")]
	ROCK_2_2,
	[Description("Rock_2_2_A")]
	ROCK_2_2_A,
	[Description("Rock_2_2_B")]
	ROCK_2_2_B,
	/// <summary>
	/// The value jumps from 22 to 40, and MOUNTAIN_2_2_B through MOUNTAIN_2_1_A follow as 41 to 44.
	/// </summary>
	[Description("Mountain_2_2_A")]
	MOUNTAIN_2_2_A = 40,
	[Description("Mountain_2_2_B")]
	MOUNTAIN_2_2_B,
	[Description("Mountain_2_2_C")]
	MOUNTAIN_2_2_C,
	[Description("Mountain_2_2_C_TALL")]
	MOUNTAIN_2_2_C_TALL,
	[Description("Mountain_2_1_A")]
	MOUNTAIN_2_1_A,
	[Description("Mountain_2_3_B")]
	MOUNTAIN_2_3_B = 52,
	[Description("Mountain_3_3_A")]
	MOUNTAIN_3_3_A = 60,
	/// <summary>
	/// SNOWMAN and Large_Snowbot continue implicitly as 66 and 67.
	/// </summary>
	[Description("Mountain_4_6_A")]
	MOUNTAIN_4_6_A = 65,
	[Description("Snowman")]
	SNOWMAN,
	[Description("Large Snowbot")]
	Large_Snowbot,
	/// <summary>
	/// Its display name is the same as that of zzz_APPLE_TREE (value 1), so the Description text
	/// alone does not tell the two apart.
	/// </summary>
	[Description("Apple Tree")]
	APPLE_TREE = 70,
	[Description("Mountain")]
	MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A = 100,
	/// <summary>
	/// Small_Runestone and Large_Runestone follow as 121 and 122.
	/// </summary>
	[Description("Crashed Colony Ship")]
	Crashed_Colony_Ship = 120,
	[Description("Small Runestone")]
	Small_Runestone,
	[Description("Large Runestone")]
	Large_Runestone,
	/// <summary>
	/// _HIDDEN (254) and _NONE (255) are the only members without a Description.
	/// </summary>
	_HIDDEN = 254,
	_NONE
}
