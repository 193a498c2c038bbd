using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tutorials and challenges: their windows from the main menu. Both run only on the game's own core maps
/// (TutorialManager2.tutorials and ChallengeData name core scenario ids), which the repository does not ship.
/// </summary>
[Collection("Game")]
public class TutorialTests
{
	[Fact]
	public void TheCampaignAndChallengesWindowsOpenFromTheMainMenu()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickChallenges");
		Assert.NotNull(Harness.Open<ChallengesWindow>());
		var rows = Object.FindObjectsOfType<ChallengeWindowChallengeHeaderRowUI>();
		Assert.Equal(ChallengeData.challengeScenarioDict.Values.OrderBy(s => s), rows.Select(r => r.scenarioId).OrderBy(s => s));
		// One medal row per achievement of the challenge.
		Assert.All(rows, r => Assert.Equal(ChallengeData.challengeAchievementDict[0].Count, r.achievementRows.Length));

		Harness.Click("ChallengesWindow.ClickBack", "MainMenuWindow.ClickNewGame");
		Assert.NotNull(Harness.Open<PlayScenario3Window>());
		Assert.Empty(Harness.Exceptions);
	}
}
