using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// A new game on a generated map and a sandbox game, started from the main menu, the game speed controls, and the
/// colony's name and colour.
/// </summary>
[Collection("Game")]
public class NewGameTests
{
	static NewGameTests()
	{
		Application.logMessageReceived += (message, stackTrace, type) =>
		{
			if (type == LogType.Exception) exceptions.Add(message + "\n" + stackTrace);
		};
	}

	static readonly List<string> exceptions = new List<string>();

	/// <summary>The exceptions raised in the game's logic (UI panels that only draw may fail without a scene).</summary>
	static IEnumerable<string> LogicExceptions => exceptions.Where(e => !e.Contains("UI.OnEnable") && !e.Contains("UI.OnDisable"));

	/// <summary>Brings the game to the main menu: past the early access window of a first run, out of a game.</summary>
	static void ToMainMenu()
	{
		Harness.Boot();
		if (Harness.Open<EarlyAccessWindow>() != null) Harness.Click("EarlyAccessWindow.ClickOk");
		if (CoreManager.instance.mode != CoreManager.Mode.MAIN_MENU)
		{
			CoreManager.instance.QuitGame();
			Program.RunUntilIdle(Harness.MaxFrames);
		}
		if (Harness.Open<MainMenuWindow>() == null) WindowManager.instance.OpenWindow<MainMenuWindow>();
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.NotNull(Harness.Open<MainMenuWindow>());
		exceptions.Clear();
	}

	/// <summary>A random game from the main menu, played through the colony ship's landing (about 11 s) into play.</summary>
	static void StartRandomGame()
	{
		ToMainMenu();
		Harness.Click("MainMenuWindow.ClickRandomGame", "PlayRandomGameWindow.DoPlay");
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		Harness.Frames(800);
	}

	[Fact]
	public void RandomGameLandsTheColonyShipAndPlays()
	{
		StartRandomGame();

		Game game = Game.instance;
		Assert.True(game.gameTick > 0);
		Assert.Equal(Building.State.ACTIVE, Player.me.headquarters.state);
		Assert.NotEqual(Vector3.zero, game.environmentVariables.gameStartCamPosition);
		Assert.NotEmpty(Player.me.units);
		Assert.Empty(LogicExceptions);
		ToMainMenu();
	}

	[Fact]
	public void SandboxOnAGeneratedMapStartsWithItsOptions()
	{
		ToMainMenu();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterRandom(true)",
			"RandomGamePanelUI.ClickConfirm", "PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickPlay");
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		Harness.Frames(800);

		Game game = Game.instance;
		Assert.True(game.isSandbox);
		Assert.NotNull(game.mapGenerationSettings);
		Assert.Equal(GameSettingFreeConstruction.ON, game.sandboxGameSettings.freeConstructionSetting);
		Assert.True(game.gameTick > 0);
		Assert.Equal(Building.State.ACTIVE, Player.me.headquarters.state);
		Assert.Empty(LogicExceptions);
		ToMainMenu();
	}

	[Fact]
	public void SpeedButtonsPauseAndStepDriveTheTicks()
	{
		StartRandomGame();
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
		Assert.Empty(LogicExceptions);
		ToMainMenu();
	}

	[Fact]
	public void ColonyNameColourAndEntityNameChangeThroughCommands()
	{
		StartRandomGame();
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
		Assert.Empty(LogicExceptions);
		ToMainMenu();
	}
}
