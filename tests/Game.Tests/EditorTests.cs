using System.IO;
using System.Linq;
using MiroRix.UI;
using Xunit;

/// <summary>
/// The map editor (new map, players, start position, victory conditions, save, load) and the test-play rule that
/// guards scenario play of an editor map.
/// </summary>
[Collection("Game")]
public class EditorTests
{
	static ScenarioGame NewMapWithTeam()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario");
		Assert.Equal(CoreManager.Mode.SCENARIO_EDITOR, CoreManager.instance.mode);
		Harness.Click("MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddTeam");
		return Game.instance.editorCurrentScenarioGame;
	}

	[Fact]
	public void MapIsMadeSavedAndLoadedInTheEditor()
	{
		ScenarioGame map = NewMapWithTeam();
		Harness.Click("MapEditorPlayersPanelRowUI.ClickSetStartingLocation");
		Program.PointAtTile("60,60");
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickAddCondition",
			"SelectVictoryConditionTypeRowUI.Click", "MapEditorUI.OnToggleInfoPanel(true)", "MapEditorInfoPanelUI.OnTitleEndEdit(Editor test)",
			"MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=editortest", "SaveScenarioWindow.ClickSave");
		FloorIntVector2 start = map.scenarioData.teams[0].players[0].GetStartMarker().occupierData.mainBaseLayer.coord;
		Assert.InRange(start.x, 59, 61);
		Assert.InRange(start.y, 59, 61);
		Assert.DoesNotContain(map.tempVerificationErrors, e => e.type == ScenarioGameVerificationError.Type.Unset_Starting_Player_Position
			|| e.type == ScenarioGameVerificationError.Type.Invalid_Starting_Player_Position);
		Assert.True(File.Exists(Path.Combine(Harness.DataPath, "Scenarios", "editortest.colonistsmap")));

		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickExistingScenarios", "ScenarioManagerRowUI.Select(true)",
			"ScenarioManagerPanel.ClickEdit");
		Assert.Equal(CoreManager.Mode.SCENARIO_EDITOR, CoreManager.instance.mode);
		ScenarioGame loaded = Game.instance.editorCurrentScenarioGame;
		Assert.Equal("Editor test", loaded.title);
		Assert.Equal(start, loaded.scenarioData.teams.Single().players.Single().GetStartMarker().occupierData.mainBaseLayer.coord);
		Assert.Single(loaded.scenarioData.victoryConditionGroups.Single().victoryConditionInfos);
		Assert.Equal(160, Game.instance.floorData.width);
		Harness.ToMainMenu();
	}

	[Fact]
	public void TestPlayIsRefusedWhileAPlayerHasNoStartPosition()
	{
		ScenarioGame map = NewMapWithTeam();
		Harness.Click("MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickTestScenario");
		Assert.Contains(map.tempVerificationErrors, e => e.type == ScenarioGameVerificationError.Type.Unset_Starting_Player_Position);
		Assert.NotNull(Harness.Open<AlertWindow>());
		Assert.Equal(CoreManager.Mode.SCENARIO_EDITOR, CoreManager.instance.mode);
		Harness.ToMainMenu();
	}
}
