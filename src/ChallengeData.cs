using System.Collections.Generic;

public class ChallengeData
{
	public static List<AchievementID> activeAchievements = new List<AchievementID>
	{
		AchievementID.CHALLENGE_M3_BOAT_B_1,
		AchievementID.CHALLENGE_M3_BOAT_B_2,
		AchievementID.CHALLENGE_M3_BOAT_B_3,
		AchievementID.CHALLENGE_M5_RESEARCH_1,
		AchievementID.CHALLENGE_M5_RESEARCH_2,
		AchievementID.CHALLENGE_M5_RESEARCH_3,
		AchievementID.CHALLENGE_M7_BEER_1,
		AchievementID.CHALLENGE_M7_BEER_2,
		AchievementID.CHALLENGE_M7_BEER_3,
		AchievementID.CHALLENGE_M8_SELL_1,
		AchievementID.CHALLENGE_M8_SELL_2,
		AchievementID.CHALLENGE_M8_SELL_3
	};

	/// <summary>
	/// Challenge index to scenario. Must stay the exact inverse of scenarioChallengeDict; adding a
	/// challenge means updating both, plus challengeAchievementDict under the same index.
	/// </summary>
	public static Dictionary<int, ScenarioID> challengeScenarioDict = new Dictionary<int, ScenarioID>
	{
		{
			0,
			ScenarioID.SCENARIO_C
		},
		{
			1,
			ScenarioID.SCENARIO_E
		},
		{
			2,
			ScenarioID.SCENARIO_G
		},
		{
			3,
			ScenarioID.SCENARIO_K
		}
	};

	/// <summary>
	/// Inverse of challengeScenarioDict, e.g. SCENARIO_E maps to 1 and 1 maps back to SCENARIO_E. A
	/// scenario missing here has no challenge, and indexing it throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<ScenarioID, int> scenarioChallengeDict = new Dictionary<ScenarioID, int>(ScenarioIDComparer.instance)
	{
		{
			ScenarioID.SCENARIO_C,
			0
		},
		{
			ScenarioID.SCENARIO_E,
			1
		},
		{
			ScenarioID.SCENARIO_G,
			2
		},
		{
			ScenarioID.SCENARIO_K,
			3
		}
	};

	/// <summary>
	/// Each challenge owns exactly three achievements, ordered tier 1 to 3. These ids must match
	/// activeAchievements and have entries in AchievementTimeLimits.timeLimitDict.
	/// </summary>
	public static Dictionary<int, List<AchievementID>> challengeAchievementDict = new Dictionary<int, List<AchievementID>>
	{
		{
			0,
			new List<AchievementID>
			{
				AchievementID.CHALLENGE_M3_BOAT_B_1,
				AchievementID.CHALLENGE_M3_BOAT_B_2,
				AchievementID.CHALLENGE_M3_BOAT_B_3
			}
		},
		{
			1,
			new List<AchievementID>
			{
				AchievementID.CHALLENGE_M5_RESEARCH_1,
				AchievementID.CHALLENGE_M5_RESEARCH_2,
				AchievementID.CHALLENGE_M5_RESEARCH_3
			}
		},
		{
			2,
			new List<AchievementID>
			{
				AchievementID.CHALLENGE_M7_BEER_1,
				AchievementID.CHALLENGE_M7_BEER_2,
				AchievementID.CHALLENGE_M7_BEER_3
			}
		},
		{
			3,
			new List<AchievementID>
			{
				AchievementID.CHALLENGE_M8_SELL_1,
				AchievementID.CHALLENGE_M8_SELL_2,
				AchievementID.CHALLENGE_M8_SELL_3
			}
		}
	};
}
