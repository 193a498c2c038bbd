using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// A new game on a generated map and a sandbox game (on a generated map, or on the default core map), started from the main menu, the game speed controls, and the
/// colony's name and colour.
/// </summary>
[Collection("Game")]
public class NewGameTests
{
	[Fact]
	public void RandomGameLandsTheColonyShipAndPlays()
	{
		Harness.RandomGame();

		Game game = Game.instance;
		Assert.True(game.gameTick > 0);
		Assert.Equal(Building.State.ACTIVE, Player.me.headquarters.state);
		// The start camera is taken when the intro hands over to play, a little after the landing.
		for (int i = 0; i < 20 && game.environmentVariables.gameStartCamPosition == Vector3.zero; i++) Harness.Frames(50);
		Assert.NotEqual(Vector3.zero, game.environmentVariables.gameStartCamPosition);
		Assert.NotEmpty(Player.me.units);
		Assert.Empty(Harness.LogicExceptions);
	}

	[Fact]
	public void SandboxOnAGeneratedMapStartsWithItsOptions()
	{
		Game game = Harness.FreeSandbox();
		Assert.True(game.isSandbox);
		Assert.NotNull(game.mapGenerationSettings);
		Assert.Equal(GameSettingFreeConstruction.ON, game.sandboxGameSettings.freeConstructionSetting);
		Assert.True(game.gameTick > 0);
		Assert.Equal(Building.State.ACTIVE, Player.me.headquarters.state);
		Assert.Empty(Harness.LogicExceptions);
	}

	/// <summary>The frontiers window lists the shipped latest frontier, which the game server names the latest active one, and
	/// plays it on its generated map with its victory condition and tick limit; its archive row loads the ended one.</summary>
	[Fact]
	public void TheLatestFrontierIsListedAndPlayedAndTheArchiveListsTheEndedOne()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickFrontiers");
		CoreManager.ServerFrontier frontier = Assert.Single(CoreManager.instance.GetFrontiers());
		Assert.Equal(frontier.id, CoreManager.instance.GetLatestActiveFrontierId());
		Assert.Single(Object.FindObjectsOfType<FrontiersWindowFrontierHeaderRowUI>());
		Harness.Click("FrontiersWindowFrontierHeaderRowUI.ClickPlay");
		Harness.WaitForTicks();
		Game game = Game.instance;
		Assert.Equal(frontier.id, game.activeFrontierId);
		Assert.Equal(frontier.tickLimit, game.gameTickLimit);
		Assert.Equal(ScenarioVictoryID.Construct_Building, Assert.Single(game.victoryData.victoryConditions).typeId);
		int tick = game.gameTick;
		Harness.Frames(20);
		Assert.True(game.gameTick > tick);
		Assert.Empty(Harness.LogicExceptions);

		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickFrontiers", "FrontiersWindowLoadArchiveRowUI.ClickLoad");
		Assert.Equal(CoreManager.ServerFrontier.Status.ENDED, Assert.Single(CoreManager.instance.GetArchivedFrontiers()).status);
		Assert.Equal(2, Object.FindObjectsOfType<FrontiersWindowFrontierHeaderRowUI>().Length);
		Assert.Empty(Harness.LogicExceptions);
	}

	[Fact]
	public void SandboxWithNoMapChosenStartsOnTheDefaultCoreMap()
	{
		Harness.ToMainMenu();
		// A user who never chose a sandbox map.
		ProjectRomeUser.me.sandboxGameSettings = new SandboxGameSettings();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickPlay");
		Game game = Harness.Landed();
		Assert.True(game.isSandbox);
		Assert.Equal(ScenarioID.SCENARIO_B, game.scenarioData.scenarioId);
		Assert.Empty(Harness.LogicExceptions);
		Harness.ToMainMenu();
	}

	[Fact]
	public void SpeedButtonsPauseAndStepDriveTheTicks()
	{
		Harness.RandomGame(playOn: true);
		GameSpeedWidgetUI widget = Object.FindObjectOfType<GameSpeedWidgetUI>();

		Harness.Click("GameSpeedWidgetUI.ClickIncSpeed");
		Assert.Equal(2, CoreManager.instance.GetGameSpeed());
		int tick = Game.instance.gameTick;
		Harness.Frames(10);
		Assert.Equal(tick + 20, Game.instance.gameTick);

		Harness.Click("GameSpeedWidgetUI.ClickDecSpeed", "GameSpeedWidgetUI.ClickDecSpeed");
		Assert.True(CoreManager.instance.IsPaused());
		Assert.False(widget.decBtn.interactable);
		tick = Game.instance.gameTick;
		Harness.Frames(10);
		Assert.Equal(tick, Game.instance.gameTick);

		// Each press of the step key while paused runs one tick.
		for (int press = 0; press < 2; press++)
		{
			EngineLoop.SetKey(KeyCode.Backslash, true);
			Harness.Frames(1);
			EngineLoop.SetKey(KeyCode.Backslash, false);
			Harness.Frames(10);
		}
		Assert.Equal(tick + 2, Game.instance.gameTick);
		Assert.True(CoreManager.instance.IsPaused());

		CoreManager.instance.TogglePauseGame();
		Assert.Equal(1, CoreManager.instance.GetGameSpeed());
		Assert.Empty(Harness.LogicExceptions);
	}

	[Fact]
	public void EachTopLeftButtonOpensItsPanelAndEscapeClosesIt()
	{
		Game game = Harness.RandomGame(playOn: true);
		// Escape reaches the panels once the intro has handed over to play.
		for (int i = 0; i < 20 && game.environmentVariables.gameStartCamPosition == Vector3.zero; i++) Harness.Frames(50);
		GameUI ui = GameUI.instance;
		foreach ((string button, CorePanelUI panel) in new (string, CorePanelUI)[] { ("TransportPriorityPanel", ui.transportPriorityPanel),
			("BuildingConstructionPriorityPanel", ui.buildingConstructionPriorityPanel), ("MarketPanel", ui.marketPanel), ("BuildingsPanel", ui.buildingsPanel),
			("BoatsPanel", ui.boatsPanel), ("ColonyStatsPanel", ui.colonyStatsPanel), ("ChallengePanel", ui.challengePanel), ("AdvisorPanel", ui.advisorPanel), ("InfoPanel", ui.infoPanel) })
		{
			Harness.Click("GameUI.ClickOpen" + button);
			Assert.Equal(new[] { panel }, ui.topLeftPanels.Where(p => p.gameObject.activeSelf));
			Program.PressKey("Escape");
			Program.RunUntilIdle(Harness.MaxFrames);
			Assert.DoesNotContain(ui.topLeftPanels, p => p.gameObject.activeSelf);
		}
		Assert.Empty(Harness.LogicExceptions);
	}

	[Fact]
	public void ColonyNameColourAndEntityNameChangeThroughCommands()
	{
		Harness.RandomGame(playOn: true);
		Player me = Player.me;

		Program.Click("ColonyNameUI.OnEndEdit(New Haven)");
		Harness.Frames(2);
		Assert.Equal("New Haven", me.colonyName);

		PlayerColourId colour = me.colourId == PlayerColourId.Red ? PlayerColourId.Green : PlayerColourId.Red;
		// The headquarters' colour section, as the entity panel opens it for the headquarters.
		EntityBuildingColonyColourUI colourUI = GameUI.instance.entityInfoPanel2UI.colonyColourUI;
		colourUI.Init(me.headquarters);
		colourUI.ClickColour((int)colour);
		Harness.Frames(2);
		Assert.Equal(colour, me.colourId);

		// The entity panel's rename, as its name field ends editing.
		Game.instance.RecordUserCommand(new ChangeEntityNameUserCommand(me.headquarters, "Home Base"), me);
		Harness.Frames(2);
		Assert.Equal("Home Base", me.headquarters.GetName());
		Assert.Empty(Harness.LogicExceptions);
	}
}
