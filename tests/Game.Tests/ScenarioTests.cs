using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Scenario play of a map made in the editor: a single-player map with a one-month time limit is played from
/// My Scenarios until the time is up and the game ends in victory; an unmet victory condition keeps the game running.
/// </summary>
[Collection("Game")]
public class ScenarioTests
{
	/// <summary>Makes a single-player map in the editor with the given victory setup, saves it and plays it from My Scenarios.</summary>
	static void PlayNewMap(string name, params string[] victorySetup)
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario",
			"MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddPlayer", "MapEditorPlayersPanelRowUI.ClickSetStartingLocation");
		Program.PointAtTile("60,60");
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click(victorySetup);
		Harness.Click("MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=" + name, "SaveScenarioWindow.ClickSave");
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMyScenarios");
		PlayScenarioGameRowUI rowUI = Object.FindObjectsOfType<PlayScenarioGameRowUI>().First(r => r.scenarioGameFile.filename.StartsWith(name + "."));
		rowUI.Click();
		// The headquarters' landing ends the intro and starts the game.
		Harness.WaitForTicks();
	}

	[Fact]
	public void EditorMapIsPlayedUntilItsTimeLimitAndWon()
	{
		PlayNewMap("scenariomonth", "MapEditorUI.OnToggleSettingsPanel(true)", "MapEditorSettingsPanelUI.OnToggleMarket(true)",
			"MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickIncreaseTimeLimit",
			"MapEditorVictoryConditionsPanelUI.ClickAddCondition", "SelectVictoryConditionTypeRowUI[0].Click");
		Assert.Equal(50400, Game.instance.gameTickLimit);
		Player me = Player.me;
		Harness.Click("GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed");
		while (Game.instance.gameTick < 50400 + 100) Harness.Frames(100);
		Assert.True(me.gameCompleteData.HasFinished());
		Assert.True(me.gameCompleteData.IsWinner());
		Harness.Frames(200);
		EngineLoop.SetKey(KeyCode.Space, true);
		Harness.Frames(1);
		EngineLoop.SetKey(KeyCode.Space, false);
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.NotNull(Harness.Open<GameCompleteWindow>());
		Harness.ToMainMenu();
	}

	[Fact]
	public void UnmetVictoryConditionKeepsTheGameRunning()
	{
		// The editor's default storage condition: one apple in store, which a new colony does not have.
		PlayNewMap("scenarioapples", "MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickAddCondition",
			"SelectVictoryConditionTypeRowUI[5].Click");
		Player me = Player.me;
		int tick = Game.instance.gameTick;
		Game.instance.victoryData.RecheckVictoryConditions(me, ScenarioVictoryID.None);
		Harness.Frames(120);
		Assert.False(me.gameCompleteData.HasFinished());
		Assert.True(Game.instance.gameTick > tick);
		Assert.Null(Harness.Open<GameCompleteWindow>());
		Harness.ToMainMenu();
	}
}
