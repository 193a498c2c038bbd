/*
 * Byte-backed difficulty levels with display names: CASUAL is 0, NORMAL is 1 and HARD is 2.
 */
using System.ComponentModel;

// Per-player.
public enum ScenarioDifficulty : byte
{
	[Description("Casual")]
	CASUAL = 0,
	[Description("Normal")]
	NORMAL = 1,
	[Description("Hard")]
	HARD = 2
}
