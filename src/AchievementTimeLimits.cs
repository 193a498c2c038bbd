using System.Collections.Generic;

public class AchievementTimeLimits
{
	/// <summary>
	/// Each value is the time limit for one tiered challenge achievement; every id here must also
	/// appear in ChallengeData.activeAchievements. The comparer avoids boxing enum keys on lookup.
	/// </summary>
	public static Dictionary<AchievementID, int> timeLimitDict = new Dictionary<AchievementID, int>(AchievementIDComparer.instance)
	{
		{
			AchievementID.CHALLENGE_M3_BOAT_B_1,
			100800
		},
		{
			AchievementID.CHALLENGE_M3_BOAT_B_2,
			126000
		},
		{
			AchievementID.CHALLENGE_M3_BOAT_B_3,
			151200
		},
		{
			AchievementID.CHALLENGE_M5_RESEARCH_1,
			907200
		},
		{
			AchievementID.CHALLENGE_M5_RESEARCH_2,
			1058400
		},
		{
			AchievementID.CHALLENGE_M5_RESEARCH_3,
			1209600
		},
		{
			AchievementID.CHALLENGE_M7_BEER_1,
			453600
		},
		{
			AchievementID.CHALLENGE_M7_BEER_2,
			504000
		},
		{
			AchievementID.CHALLENGE_M7_BEER_3,
			554400
		},
		{
			AchievementID.CHALLENGE_M8_SELL_1,
			453600
		},
		{
			AchievementID.CHALLENGE_M8_SELL_2,
			504000
		},
		{
			AchievementID.CHALLENGE_M8_SELL_3,
			554400
		}
	};
}
