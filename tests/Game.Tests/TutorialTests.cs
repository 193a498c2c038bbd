using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tutorials and challenges: their windows from the main menu, the campaign's first mission with its tutorial (a later
/// mission stays locked as the unlock table says), and a challenge, all on the shipped core maps.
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

	[Fact]
	public void TheCampaignStartsItsFirstMissionWithItsTutorialWhileTheSecondIsLocked()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickNewGame");
		PlayScenario3WindowScenarioItemUI second = Harness.Open<PlayScenario3Window>().baseScenarioSpecs.Single(s => s.scenarioId == ScenarioID.SCENARIO_B).iconUI;
		Assert.True(second.lockedGrp.activeSelf);
		// A click as the engine hands it over: the locked mission's toggle takes none.
		second.mainTgl.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
		Assert.False(second.mainTgl.isOn);

		Harness.Click("PlayScenario3Window.ClickPlayScenario", "StoryIntroWindow.ClickNext", "StoryIntroWindow.ClickBegin");
		Harness.WaitForTicks();
		Assert.Equal(ScenarioID.SCENARIO_A, Game.instance.scenarioData.scenarioId);
		TutorialManager2 tutorial = Game.instance.tutorialManager2;
		Assert.True(tutorial.IsActive());
		Assert.Same(tutorial.currentTutorial.segments[0], tutorial.GetCurrentSegment());
		Assert.Empty(Harness.LogicExceptions);
		Harness.ToMainMenu();
	}

	[Fact]
	public void AChallengeRowStartsItsChallenge()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickChallenges");
		ChallengeWindowChallengeHeaderRowUI row = Object.FindObjectsOfType<ChallengeWindowChallengeHeaderRowUI>().First(r => r.scenarioId == ScenarioID.SCENARIO_E);
		row.Click();
		Harness.WaitForTicks();
		Assert.True(Game.instance.isChallengeEnabled);
		Assert.Equal(ScenarioID.SCENARIO_E, Game.instance.scenarioData.scenarioId);
		// The research challenge is measured on the mission's research.
		Assert.Contains(ScenarioVictoryID.Researched_Tech, Game.instance.victoryData.victoryConditions.Select(c => c.typeId));
		Assert.Empty(Harness.LogicExceptions);
		Harness.ToMainMenu();
	}
}
