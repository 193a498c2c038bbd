using Environment = System.Environment;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Scenario play of a map made in the editor: a single-player map with a one-month time limit is played from
/// My Scenarios until the time is up and the game ends in victory; an unmet victory condition keeps the game running.
/// An editor map is played as a sandbox with the options clicked in the sandbox window; a map of two teams, hosted as
/// a multiplayer game with AI seats, is played in teams, and the host's concession ends it in a loss for the host and
/// a domination victory for the other team.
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
	public void TimeUpOnAMapWithAnAIRanksThePlayersByCash()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario",
			"MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddPlayer", "MapEditorPlayersPanelUI.ClickAddPlayer",
			"MapEditorPlayersPanelRowUI[0].ClickSetStartingLocation");
		Program.PointAtTile("50,50");
		Harness.Click("MapEditorPlayersPanelRowUI[1].ClickSetStartingLocation");
		Program.PointAtTile("110,110");
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("MapEditorUI.OnToggleSettingsPanel(true)", "MapEditorSettingsPanelUI.OnToggleMarket(true)",
			"MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickIncreaseTimeLimit",
			"MapEditorVictoryConditionsPanelUI.ClickAddCondition", "SelectVictoryConditionTypeRowUI[0].Click",
			"MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=scenarioaimonth", "SaveScenarioWindow.ClickSave");
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMyScenarios");
		Object.FindObjectsOfType<PlayScenarioGameRowUI>().First(r => r.scenarioGameFile.filename.StartsWith("scenarioaimonth.")).Click();
		Harness.WaitForTicks();

		Game game = Game.instance;
		Assert.Equal(2, game.playerManager.players.Count);
		Assert.Contains(game.playerManager.players, p => p.ai2 != null);
		Assert.Equal(50400, game.gameTickLimit);
		Assert.Contains(game.victoryData.victoryConditionGroups, g => g.victoryConditionInfos.Any(c => c.typeId == ScenarioVictoryID.Most_Cash_Money));
		// The month is played on from its last ticks (a whole month with an AI takes a minute here).
		game.gameTickLimit = game.gameTick + 200;
		Harness.Frames(300);

		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Assert.All(game.playerManager.players, p => Assert.True(p.gameCompleteData.HasFinished()));
		Player winner = game.playerManager.players.Single(p => p.gameCompleteData.IsWinner());
		Assert.All(game.playerManager.players, p => Assert.True(winner.cashMoneyData.GetAmount() >= p.cashMoneyData.GetAmount()));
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

	[Fact]
	public void SandboxOnAnEditorMapPlaysWithTheOptionsClicked()
	{
		AITests.EnsureMapWithAnAIPlayer();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterUser(true)");
		Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(AITests.MapName + ".")).Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		// Without AI the map's territory can be switched off, which switches the fog of war off with it.
		Harness.Click("PlaySandboxWindow.ClickAIOff(true)", "PlaySandboxWindow.ClickTerritoryOff(true)", "PlaySandboxWindow.ClickMarketOn(true)",
			"PlaySandboxWindow.ClickUnlimitedSpacePortsOn(true)", "PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickPlay");
		Game game = Harness.Landed();
		Player me = Player.me;

		Assert.True(game.isSandbox);
		Assert.Same(me, game.playerManager.players.Single());
		Assert.False(game.isTerritoryEnabled);
		Assert.Same(me, game.floorData.GetFloorTile(110, 110).owner);
		Assert.False(game.isFogOfWar);
		Assert.False(game.environmentVariables.IsFogWar());
		Assert.True(game.isMarketEnabled);
		Assert.Contains(BuildingID.Space_Port, me.buildingAvailabilityHash);
		Assert.False(me.buildingCountLimitDict.ContainsKey(BuildingID.Space_Port));
		Building hut = Harness.Build(game, BuildingID.Lumberjack_Hut, out _);
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, hut.state);
		Assert.Empty(Harness.LogicExceptions);
		Harness.ToMainMenu();
	}

	const string TeamMapName = "twoteams";

	/// <summary>
	/// Makes (once per run) a map designed for multiplayer with two teams, the first of one player, the second of two,
	/// and domination as its victory condition, and saves it.
	/// </summary>
	static void EnsureMapWithTwoTeams()
	{
		Harness.Boot();
		if (File.Exists(Path.Combine(Harness.DataPath, "Scenarios", TeamMapName + ".colonistsmap"))) return;
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario",
			"MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddTeam", "MapEditorPlayersPanelUI.ClickAddTeam",
			"MapEditorPlayersPanelTeamRowUI[1].ClickAddPlayer");
		Assert.Equal(new[] { 1, 2 }, Game.instance.editorCurrentScenarioGame.scenarioData.teams.Select(t => t.players.Count));
		string[] starts = { "50,50", "110,110", "110,50" };
		for (int i = 0; i < starts.Length; i++)
		{
			Harness.Click("MapEditorPlayersPanelRowUI[" + i + "].ClickSetStartingLocation");
			Program.PointAtTile(starts[i]);
		}
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("MapEditorUI.OnToggleSettingsPanel(true)", "MapEditorSettingsPanelUI.OnToggleMultiplayer(true)",
			"MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickAddCondition", "SelectVictoryConditionTypeRowUI[0].Click",
			"MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=" + TeamMapName, "SaveScenarioWindow.ClickSave");
		Assert.DoesNotContain(Game.instance.editorCurrentScenarioGame.tempVerificationErrors, e => e.type != ScenarioGameVerificationError.Type.No_Thumbnail
			&& e.type != ScenarioGameVerificationError.Type.No_Title);
		Harness.ToMainMenu();
	}

	static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Hosts the two-team map as a private multiplayer game (on a relay of its own), sets the empty seats to AI in the
	/// room and starts, as the host's clicks do; a team game of the test before, still running, is played on.
	/// </summary>
	static Game HostTeamMapWithAI()
	{
		Game running = Game.instance;
		if (running != null && CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY && running.networkMode == Game.NetworkMode.NETWORKED
			&& running.playerManager.isTeamMode && !running.playerManager.isGameComplete && Harness.Open<AlertWindow>() == null)
		{
			return running;
		}
		EnsureMapWithTwoTeams();
		Harness.ToMainMenu();
		Environment.SetEnvironmentVariable("PHOTON_LOCAL_PORT", FreePort().ToString());
		Harness.Click("MainMenuWindow.ClickMultiplayer", "MultiplayerIntroWindow.ClickOk", "MultiplayerMenuWindow.ClickFreePlay",
			"PlayMultiplayerWindow.ClickHostPrivateGame", "HostMultiplayerMenuWindow.ClickHostCustomGame", "HostMultiplayerWindow.ClickChooseScenario",
			"HostMultiplayerChooseScenarioWindow.OnToggleFilterUser(true)");
		Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(TeamMapName + ".")).Click();
		Harness.Click("HostMultiplayerWindow.ClickHostGame");
		Program.WaitFor("PlayMultiplayerRoomWindow");
		Harness.Frames(30);
		Harness.Click("PlayMultiplayerRoomPlayerRowUI[1].ClickSetToAI");
		Harness.Click("PlayMultiplayerRoomPlayerRowUI[2].ClickSetToAI");
		Program.WaitFor("PlayMultiplayerRoomWindow.startBtn");
		Harness.Click("PlayMultiplayerRoomWindow.ClickStart");
		for (int i = 0; i < 60 && !(CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY && Game.instance.gameTick > 0); i++) Program.WaitFor("1");
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		Assert.True(Game.instance.gameTick > 0);
		Harness.Exceptions.Clear();
		return Game.instance;
	}

	[Fact]
	public void TeamsOfAnEditorMapPlayAsTeams()
	{
		Game game = HostTeamMapWithAI();
		PlayerManager playerManager = game.playerManager;
		Player me = Player.me;

		Assert.True(playerManager.isTeamMode);
		Assert.Equal(2, playerManager.teams.Count);
		Assert.Same(me, playerManager.teams[0].players.Single());
		Assert.Same(playerManager.teams[0], me.team);
		Player[] others = playerManager.teams[1].players.ToArray();
		Assert.Equal(2, others.Length);
		Assert.All(others, p => Assert.NotNull(p.ai2));
		// Team mates are allies and share their team's colour; the teams are at war.
		Assert.Equal(PlayerRelationship.Status.ALLIES, others[0].GetRelationship(others[1]).status);
		Assert.Equal(others[0].colourId, others[1].colourId);
		Assert.NotEqual(me.colourId, others[0].colourId);
		Assert.All(others, p => Assert.Equal(PlayerRelationship.Status.WAR, me.GetRelationship(p).status));
		Assert.All(others, p => Assert.Equal(PlayerRelationship.Status.WAR, p.GetRelationship(me).status));
		Assert.All(playerManager.players, p => Assert.NotNull(p.headquarters));
		Assert.Empty(Harness.LogicExceptions);
	}

	[Fact]
	public void ConcedingATeamGameIsALossAndTheOtherTeamWinsByDomination()
	{
		Game game = HostTeamMapWithAI();
		Player me = Player.me;
		Team otherTeam = game.playerManager.teams.Single(t => t != me.team);

		Harness.Click("UIManager.OpenMenuWindow", "GameMenuWindow.ClickConcedeGame");
		for (int i = 0; i < 20 && !me.gameCompleteData.HasFinished(); i++) Program.WaitFor("0.5");
		Assert.Equal(Player.GameplayState.Defeated, me.gameplayState);
		Assert.True(me.gameCompleteData.HasFinished());
		Assert.False(me.gameCompleteData.IsWinner());
		Assert.Equal(Team.GameplayState.Defeated, me.team.gameplayState);
		// The other team's domination condition is met through the victory data once the host's team is out.
		Assert.All(otherTeam.players, p => Assert.True(p.gameCompleteData.IsWinner()));
		Assert.True(game.playerManager.isGameComplete);

		// The game-complete banner, then on a key the multiplayer game-complete window, which names no win for the host.
		Assert.True(GameUI.instance.gameCompleteUI.gameObject.activeSelf);
		Program.WaitFor("3");
		EngineLoop.SetKey(KeyCode.Space, true);
		Harness.Frames(1);
		EngineLoop.SetKey(KeyCode.Space, false);
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.NotNull(Harness.Open<GameCompleteMultiplayerWindow>());
		Harness.ToMainMenu();
	}
}
