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

	static FloorTileLayer Land(int x, int y) => Game.instance.floorData.GetLandLayer(new FloorIntVector2(x, y));

	/// <summary>Presses a key (the editor's mode hotkeys) and points at tiles holding the left button for the given frames.</summary>
	static void KeyAndTiles(string key, params string[] tiles)
	{
		Program.PressKey(key);
		Program.RunUntilIdle(Harness.MaxFrames);
		foreach (string tile in tiles)
		{
			Program.PointAtTile(tile);
			Program.RunUntilIdle(Harness.MaxFrames);
		}
	}

	[Fact]
	public void NewMapOnGeneratedTerrain()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickToggleRandom(true)",
			"NewScenarioWindow.OnEndEdit(" + Harness.Seed + ")", "NewScenarioWindow.ClickCreateScenario");
		Assert.Equal(CoreManager.Mode.SCENARIO_EDITOR, CoreManager.instance.mode);
		Game game = Game.instance;
		Assert.NotEmpty(game.floras);
		Assert.NotEmpty(game.naturalResources);
		Assert.True(Enumerable.Range(0, game.floorData.width).Select(x => Land(x, x)?.topHeight).Distinct().Count() > 3);
		Assert.Empty(Harness.LogicExceptions);
		// The creation settings outlive the window: back to a flat map for the other tests.
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickToggleFlat(true)", "NewScenarioWindow.ClickClose");
	}

	/// <summary>The map's flora keeps its uid in the game, so the game's own entities need uids past it.</summary>
	[Fact]
	public void TestPlayOfAValidMapStartsTheSandboxAndReturnsToTheEditor()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario");
		KeyAndTiles("Alpha3", "70,70");
		Harness.Click("MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddPlayer", "MapEditorPlayersPanelRowUI.ClickSetStartingLocation");
		Program.PointAtTile("60,60");
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickAddCondition",
			"SelectVictoryConditionTypeRowUI[1].Click", "MapEditorUI.OnToggleInfoPanel(true)", "MapEditorInfoPanelUI.OnTitleEndEdit(Test play)",
			"MapEditorInfoPanelUI.ClickCaptureThumbnail", "MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickTestScenario", "TestScenarioSandboxWindow.ClickPlay");
		Game game = Harness.Landed();
		Assert.True(game.isSandbox && game.isScenarioTest);
		Assert.InRange(Player.me.headquarters.occupierData.mainBaseLayer.coord.x, 58, 62);
		Assert.InRange(Player.me.headquarters.occupierData.mainBaseLayer.coord.y, 58, 62);
		Assert.True(Land(70, 70).HasOccupier(out Flora _));
		Assert.Empty(Harness.LogicExceptions);

		Harness.Click("UIManager.OpenMenuWindow", "GameMenuWindow.ClickBackToMapEditor");
		Assert.Equal(CoreManager.Mode.SCENARIO_EDITOR, CoreManager.instance.mode);
		Assert.Equal("Test play", Game.instance.editorCurrentScenarioGame.title);
		Assert.True(Land(70, 70).HasOccupier(out Flora _));
		Harness.ToMainMenu();
	}

	[Fact]
	public void PaintedAndSculptedMapKeepsItsChangesThroughSaveAndLoad()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario");
		TerrainId ground = Land(58, 58).terrainType1;
		int height = Land(62, 58).upperHeightData[0];
		KeyAndTiles("Alpha2");
		Harness.Click("MapEditorTerrainTypeItemUI[3].Click");
		TerrainId paint = ((InputGodPaintTerrainState)InputManager.instance.currentInputState).currentTerrainId;
		Assert.NotEqual(ground, paint);
		KeyAndTiles("Alpha2", "58,58,3");
		KeyAndTiles("Alpha1", "62,58,3");
		KeyAndTiles("Alpha3", "58,62,2");
		KeyAndTiles("Alpha5");
		Harness.Click("MapEditorNaturalResourcePaletteItemUI[1].OnToggle(true)");
		NaturalResourceID resource = ((InputGodPaintNaturalResourcesState)InputManager.instance.currentInputState).currentNaturalResourceTypeId;
		KeyAndTiles("Alpha5", "62,62,3");
		Assert.Equal(paint, Land(58, 58).terrainType1);
		Assert.Equal(Enumerable.Repeat(height + 1, 4), Land(62, 58).upperHeightData);
		Assert.True(Land(58, 62).HasOccupier(out Flora flora));
		Assert.True(Land(62, 62).HasOccupier(out NaturalResource deposit));
		Assert.Equal(resource, deposit.typeId);
		int amount = deposit.amount;
		Assert.Empty(Harness.LogicExceptions);

		Harness.Click("MapEditorUI.OnToggleInfoPanel(true)", "MapEditorInfoPanelUI.OnTitleEndEdit(Painted)", "MapEditorUI.ClickMenu",
			"ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=painted", "SaveScenarioWindow.ClickSave");
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickExistingScenarios", "ScenarioManagerRowUI[0].Select(true)",
			"ScenarioManagerPanel.ClickEdit");
		Assert.Equal("Painted", Game.instance.editorCurrentScenarioGame.title);
		Assert.Equal(paint, Land(58, 58).terrainType1);
		Assert.Equal(Enumerable.Repeat(height + 1, 4), Land(62, 58).upperHeightData);
		Assert.True(Land(58, 62).HasOccupier(out Flora loadedFlora));
		Assert.Equal(flora.typeId, loadedFlora.typeId);
		Assert.True(Land(62, 62).HasOccupier(out NaturalResource loadedDeposit));
		Assert.Equal(resource, loadedDeposit.typeId);
		Assert.Equal(amount, loadedDeposit.amount);
		Harness.ToMainMenu();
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
		// Overwriting the map from its row asks first and writes the same file.
		Harness.Click("MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioRowUI[0].ClickOverwrite", "AlertWindow.ClickYes");
		Assert.Equal(new[] { "editortest.colonistsmap" },
			Directory.GetFiles(Path.Combine(Harness.DataPath, "Scenarios"), "editortest*").Select(Path.GetFileName));

		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickExistingScenarios", "ScenarioManagerRowUI[0].Select(true)",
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
