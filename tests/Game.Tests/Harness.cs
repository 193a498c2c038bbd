using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Boots the game once per test run the way the start does, and lets a test click and run frames.
/// Every test class joins the "Game" collection: the engine stand-in is one process-wide world.
/// </summary>
public static class Harness
{
	public const int MaxFrames = 20000;
	static bool booted;

	public static string DataPath { get; private set; }

	public static void Boot()
	{
		if (booted) return;
		booted = true;
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Application.logMessageReceived += (message, stackTrace, type) =>
		{
			if (type == LogType.Exception) Exceptions.Add(message + "\n" + stackTrace);
			if (type == LogType.Error || type == LogType.Exception) Errors.Add(message);
		};
		Program.Boot(Program.FindRoot(), DataPath);
		Program.RunUntilIdle(MaxFrames);
	}

	/// <summary>Delivers each click as the start does and runs frames until the game is idle.</summary>
	public static void Click(params string[] clicks)
	{
		Boot();
		foreach (string click in clicks)
		{
			Program.Click(click);
			Program.RunUntilIdle(MaxFrames);
		}
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++) EngineLoop.Frame();
	}

	public static T Open<T>() where T : Window => UnityEngine.Object.FindObjectOfType<T>();

	/// <summary>The exceptions (with their stack) and the error and exception messages logged since the last <see cref="ToMainMenu"/>.</summary>
	public static readonly List<string> Exceptions = new List<string>();
	public static readonly List<string> Errors = new List<string>();

	/// <summary>The exceptions raised in the game, its UI panels' OnEnable and OnDisable included.</summary>
	public static IEnumerable<string> LogicExceptions => Exceptions;

	/// <summary>Brings the game to the main menu whatever the last test left: past the early access window of a first run,
	/// out of a game or the editor, past any alert, at normal speed; clears the logged exceptions and errors.</summary>
	public static void ToMainMenu()
	{
		Boot();
		if (Open<EarlyAccessWindow>() != null) Click("EarlyAccessWindow.ClickOk");
		if (CoreManager.instance.mode != CoreManager.Mode.MAIN_MENU)
		{
			CoreManager.instance.QuitGame();
			Program.RunUntilIdle(MaxFrames);
		}
		while (Open<AlertWindow>() != null) Click("AlertWindow.ClickOK");
		if (Open<MainMenuWindow>() == null) WindowManager.instance.OpenWindow<MainMenuWindow>();
		Program.RunUntilIdle(MaxFrames);
		Assert.NotNull(Open<MainMenuWindow>());
		Exceptions.Clear();
		Errors.Clear();
	}

	/// <summary>The seed of the generated maps in the tests (the profile keeps the last seed typed in, so each new game sets it):
	/// the free sandbox's map has its headquarters on a coast; on the other's, carriers reach new sites from the headquarters.</summary>
	public const int CoastSeed = 1, Seed = 2;

	static Game randomGame;

	/// <summary>A new game on the generated map of <see cref="Seed"/>, from the main menu, played through the colony ship's landing.
	/// With playOn, the game this started for the test before, if still running, is played on (at normal speed).</summary>
	public static Game RandomGame(bool playOn = false)
	{
		if (playOn && randomGame != null && Game.instance == randomGame && CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY
			&& Player.me?.headquarters?.state == Building.State.ACTIVE && Open<AlertWindow>() == null)
		{
			CoreManager.instance.SetGameSpeed(1);
			Exceptions.Clear();
			Errors.Clear();
			return randomGame;
		}
		ToMainMenu();
		Click("MainMenuWindow.ClickRandomGame", "RandomGamePanelUI.OnEndEdit(" + Seed + ")", "PlayRandomGameWindow.DoPlay");
		return randomGame = Landed();
	}

	/// <summary>The sandbox the building and transport tests share: free construction, every tech, no fog, the market on,
	/// space ports unlimited.</summary>
	public static Game FreeSandbox() => Sandbox(CoastSeed, "PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickTechResearchAll(true)",
		"PlaySandboxWindow.ClickFogOfWarOff(true)", "PlaySandboxWindow.ClickMarketOn(true)", "PlaySandboxWindow.ClickUnlimitedSpacePortsOn(true)");

	static string sandboxOptions;

	/// <summary>A sandbox game on the generated map of <see cref="Seed"/> with the options clicked in the sandbox window, played
	/// through the landing. A sandbox with the same options still running from the test before is played on (at normal speed).</summary>
	public static Game Sandbox(int seed, params string[] options)
	{
		string key = seed + ":" + string.Join(",", options);
		if (key == sandboxOptions && Game.instance != null && CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY && Game.instance.isSandbox
			&& Player.me?.headquarters?.state == Building.State.ACTIVE && Open<AlertWindow>() == null)
		{
			CoreManager.instance.SetGameSpeed(1);
			Exceptions.Clear();
			Errors.Clear();
			return Game.instance;
		}
		ToMainMenu();
		Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterRandom(true)",
			"RandomGamePanelUI.OnEndEdit(" + seed + ")", "RandomGamePanelUI.ClickConfirm");
		Click(options);
		Click("PlaySandboxWindow.ClickPlay");
		Game game = Landed();
		sandboxOptions = key;
		return game;
	}

	/// <summary>Runs the game until the colony ship has landed: the headquarters stand active and the ticks run.</summary>
	public static Game Landed()
	{
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		for (int i = 0; i < 60 && !(Game.instance.gameTick > 0 && Player.me?.headquarters?.state == Building.State.ACTIVE); i++) Frames(50);
		Assert.True(Game.instance.gameTick > 0);
		Assert.Equal(Building.State.ACTIVE, Player.me.headquarters.state);
		return Game.instance;
	}

	/// <summary>The first spot near the headquarters, nearest rings first, where the game's own check lets the player build,
	/// as the build state finds it while the mouse moves (mirrored with isFlipped, as the flip key places it).</summary>
	public static FloorTileLayer FindValidSpot(Game game, BuildingID id, out int rotation, bool isFlipped = false)
	{
		FloorIntVector2 c = Player.me.headquarters.occupierData.mainBaseLayer.coord;
		ValidityResult vr = new ValidityResult();
		ValidityResultType lastError = ValidityResultType.Success;
		for (int r = 3; r < 32; r++)
			for (int dx = -r; dx <= r; dx++)
				for (int dy = -r; dy <= r; dy++)
				{
					if (Math.Max(Math.Abs(dx), Math.Abs(dy)) != r) continue;
					FloorTileLayer layer = game.floorData.GetLandLayer(new FloorIntVector2(c.x + dx, c.y + dy));
					if (layer == null) continue;
					for (rotation = 0; rotation < 4; rotation++)
					{
						vr.Reset();
						if (game.IsValidBuildingPosition(Player.me, layer, id, Age.LEVEL_1, FloorIntVector2.CreateFromRotationInt(rotation), isFlipped, 0,
							TerritoryOwnershipRequirementType.PlayerOwned, false, ref vr)) return layer;
						lastError = vr.type;
					}
				}
		Assert.Fail("no spot for " + id + ": " + lastError);
		rotation = 0;
		return null;
	}

	/// <summary>Places a building at the first valid spot as InputBuildState.DeployBuilding does (in a free-construction
	/// sandbox it completes on the next tick).</summary>
	public static Building Build(Game game, BuildingID id, out FloorTileLayer spot, bool isFlipped = false)
	{
		spot = FindValidSpot(game, id, out int rotation, isFlipped);
		var cmd = new CreateBuildingUserCommand(id, Age.LEVEL_1, rotation, isFlipped, 0, spot, TerritoryOwnershipRequirementType.PlayerOwned,
			game.isFreeConstruction ? Building.State.UNDER_FREE_CONSTRUCTION : Building.State.UNDER_CONSTRUCTION);
		game.RecordUserCommand(cmd, Player.me);
		Assert.NotNull(cmd.createdBuilding);
		return cmd.createdBuilding;
	}

	/// <summary>Draws a path from the spot (a building's entrance) to the headquarters' flag as InputPathState does.</summary>
	public static void JoinToHeadquarters(Game game, FloorTileLayer spot)
	{
		FloorTileLayer hqFlag = Player.me.headquarters.flag.layer;
		ValidityResult vr = new ValidityResult();
		game.StartLandRouteDraw(Player.me.GetCurrentPathTypeId(), spot);
		game.UpdatePathEnd(Player.me, hqFlag, null);
		Assert.True(game.TryCompletePathDraw(Player.me.GetCurrentPathTypeId(), Player.me, hqFlag, ref vr), vr.type.ToString());
	}

	/// <summary>Runs frames until the game's tick is past the intro (a scenario's headquarters landing), from My Scenarios or the sandbox.</summary>
	public static void WaitForTicks()
	{
		Program.RunUntilIdle(MaxFrames);
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		for (int i = 0; i < 30 && Game.instance.gameTick <= 0; i++) Frames(100);
		Assert.True(Game.instance.gameTick > 0);
	}
}

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection { }
