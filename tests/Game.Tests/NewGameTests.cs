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
		Assert.True(game.gameTick > 0, "tick " + game.gameTick + ", hq " + Player.me.headquarters?.state + ", " + string.Join(" | ", exceptions.Distinct().Take(3)));
		Assert.Equal(Building.State.ACTIVE, Player.me.headquarters.state);
		Assert.NotEqual(Vector3.zero, game.environmentVariables.gameStartCamPosition);
		Assert.NotEmpty(Player.me.units);
		Assert.Empty(exceptions);
		ToMainMenu();
	}
}
