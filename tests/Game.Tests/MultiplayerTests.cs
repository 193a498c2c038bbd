using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MiroRix.Network;
using MiroRix.UI;
using Xunit;

/// <summary>
/// Multiplayer: a host and a client, two programs of the start on this machine, play a generated map in lockstep,
/// change speed together and resync after the client's desync; a join to a room that doesn't exist is refused; an official
/// map is hosted with an AI seat and played; a generated map in team mode is hosted with an AI seat and started.
/// </summary>
[Collection("Game")]
public class MultiplayerTests
{
	internal static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// The repository (with StreamingAssets) that this file is in: the folder the start runs from.
	static string Root([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

	/// <summary>Starts the start program with the clicks, on the relay and game server ports given.</summary>
	static Process Start(string name, int relayPort, int serverPort, params string[] clicks)
	{
		var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Root(), RedirectStandardOutput = true, RedirectStandardError = true };
		info.ArgumentList.Add(typeof(Program).Assembly.Location);
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(Path.Combine(Path.GetTempPath(), "mp-test-" + name + "-" + Guid.NewGuid().ToString("N")));
		foreach (string click in clicks) info.ArgumentList.Add(click);
		info.Environment["PHOTON_LOCAL_PORT"] = relayPort.ToString();
		info.Environment["PROJECT_ROME_SERVER_URL"] = "http://127.0.0.1:" + serverPort + "/";
		info.Environment["PROJECT_ROME_SERVER_FOLDER"] = Path.Combine(Path.GetTempPath(), "mp-test-server-" + relayPort);
		return Process.Start(info);
	}

	[Fact]
	public async System.Threading.Tasks.Task HostAndClientPlayInLockstepChangeSpeedAndResync()
	{
		int relayPort = FreePort(), serverPort = FreePort();
		Process host = Start("host", relayPort, serverPort, "EarlyAccessWindow.ClickOk", "MainMenuWindow.ClickMultiplayer", "MultiplayerIntroWindow.ClickOk",
			"MultiplayerMenuWindow.ClickFreePlay", "PlayMultiplayerWindow.ClickHostPublicGame", "HostMultiplayerMenuWindow.ClickHostCustomGame",
			// The generated map keeps the seats of the window's default map (the two of MP B).
			"HostMultiplayerWindow.ClickChooseScenario", "HostMultiplayerChooseScenarioWindow.OnToggleFilterRandom(true)", "RandomGamePanelUI.ClickDecSize", "RandomGamePanelUI.OnEndEdit(1)", "RandomGamePanelUI.ClickConfirm", "HostMultiplayerWindow.ClickHostGame",
			"wait=PlayMultiplayerRoomWindow.startBtn", "PlayMultiplayerRoomWindow.ClickStart", "wait=GameSpeedWidgetUI", "wait=2", "GameSpeedWidgetUI.ClickIncSpeed", "wait=30");
		var hostOutput = host.StandardOutput.ReadToEndAsync();
		var hostErrors = host.StandardError.ReadToEndAsync();
		await System.Threading.Tasks.Task.Delay(4000);
		Process client = Start("client", relayPort, serverPort, "EarlyAccessWindow.ClickOk", "MainMenuWindow.ClickMultiplayer", "MultiplayerIntroWindow.ClickOk",
			"MultiplayerMenuWindow.ClickFreePlay", "wait=PlayMultiplayerPublicGameRowUI", "PlayMultiplayerPublicGameRowUI.ClickJoin", "wait=GameSpeedWidgetUI", "wait=8",
			"GameSpeedWidgetUI.ClickIncSpeed", "wait=4", "GameNetworkManager.RegisterTimingDesync", "wait=12");
		var clientErrors = client.StandardError.ReadToEndAsync();
		string clientScreen = await client.StandardOutput.ReadToEndAsync();
		await client.WaitForExitAsync();
		string clientLog = await clientErrors;
		await host.WaitForExitAsync();
		string hostLog = await hostOutput + await hostErrors;

		// Both saw each other, loaded the same map and started together; the sync checks the host sends find the
		// client's simulation in step, before the forced desync and after the resync.
		Assert.Contains("PLAYER 2 is ready", hostLog);
		int desync = clientLog.IndexOf("RegisterClientDesync", StringComparison.Ordinal);
		Assert.True(desync > 0);
		Assert.Contains("Client Has Passed!", clientLog.Substring(0, desync));
		Assert.DoesNotContain("DESYNC!!!", clientLog);
		// The client's desync reached the host, which resynced everyone from its game at the speed both had asked for
		// (index 3, one up from the start's 2); play went on in step.
		Assert.Contains("OnDesyncReceivedFromClient", hostLog);
		Assert.Contains("OnAllClientsResyncsReady - preResyncGameSpeedIndex: 3", hostLog);
		int proceed = clientLog.IndexOf("OnResyncProceed - preResyncGameSpeedIndex: 3", StringComparison.Ordinal);
		Assert.True(proceed > 0);
		Assert.Contains("Client Has Passed!", clientLog.Substring(proceed));
		// What the client's player sees at the end: the game running past the resync.
		string end = clientScreen.Substring(clientScreen.LastIndexOf("mode:", StringComparison.Ordinal));
		Assert.Contains("mode: GAMEPLAY", end);
		Assert.Matches(@"tick: [1-9]\d*", end);
	}

	[Fact]
	public void JoiningARoomThatDoesNotExistIsRefused()
	{
		Environment.SetEnvironmentVariable("PHOTON_LOCAL_PORT", FreePort().ToString());
		Harness.ToMainMenu();
		WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
		Harness.Click("MultiplayerMenuWindow.ClickFreePlay", "PlayMultiplayerWindow.joinNameIpt=nosuch7", "PlayMultiplayerWindow.ClickJoinGame");
		Program.WaitFor("AlertWindow");

		Assert.NotNull(Harness.Open<AlertWindow>());
		// The game's download fails already, and the alert says so.
		Assert.Contains("HTTP error 404", Harness.Open<AlertWindow>().mainLbl.text);
		Assert.Null(Harness.Open<PlayMultiplayerRoomWindow>());
		Assert.False(GameNetworkManager.instance.IsConnected());

		// Back in the lobby, the connection drops while a join is under way: the join fails, as a refused one does.
		WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
		Harness.Click("MultiplayerMenuWindow.ClickFreePlay");
		Program.WaitFor("GameNetworkManager.IsInLobby");
		bool? joined = null;
		UnityEngine.Events.UnityAction<bool, string> onJoinGame = (success, message) => joined = success;
		GameNetworkManager.instance.onJoinGame.AddListener(onJoinGame);
		GameNetworkManager.instance.JoinGame("nosuch7");
		Photon.Pun.PhotonNetwork.Disconnect();
		Program.RunUntilIdle(Harness.MaxFrames);
		GameNetworkManager.instance.onJoinGame.RemoveListener(onJoinGame);
		Assert.Equal(false, joined);
		Assert.False(GameNetworkManager.instance.IsBusy());

		WindowManager.instance.OpenWindow<MainMenuWindow>();
		Program.RunUntilIdle(Harness.MaxFrames);
	}

	/// <summary>The client's resync download of a game the server doesn't have: the window shows the error and the
	/// client doesn't go on to unload its game for the resync.</summary>
	[Fact]
	public void AFailedResyncDownloadShowsItsErrorInsteadOfQuitting()
	{
		Harness.ToMainMenu();
		WindowManager.instance.OpenWindow<MultiplayerClientWaitingForResyncWindow>(new MultiplayerClientWaitingForResyncWindowParams { gameId = "nosuch7" });
		Harness.Click("MultiplayerClientWaitingForResyncWindow.DownloadGame(nosuch7)");
		var window = Harness.Open<MultiplayerClientWaitingForResyncWindow>();
		for (int i = 0; i < 100 && window != null && window.errorLbl.text == "" && Harness.Open<UnloadingGameWindow>() == null; i++) Program.WaitFor("0.1");

		Assert.Null(Harness.Open<UnloadingGameWindow>());
		Assert.True(window.errorGrp.activeSelf);
		Assert.StartsWith("HTTP error 404", window.errorLbl.text);
		Assert.Empty(Harness.Exceptions);
		Harness.ToMainMenu();
	}

	[Fact]
	public void AnOfficialMapIsHostedWithAnAISeatAndPlayed()
	{
		Harness.ToMainMenu();
		Environment.SetEnvironmentVariable("PHOTON_LOCAL_PORT", FreePort().ToString());
		Harness.Click("MainMenuWindow.ClickMultiplayer", "MultiplayerIntroWindow.ClickOk", "MultiplayerMenuWindow.ClickFreePlay");
		// The connection drops while a room is being created: hosting fails instead of waiting on.
		Program.WaitFor("GameNetworkManager.IsInLobby");
		bool? hosted = null;
		GameNetworkManager.instance.GetComponent<PhotonConnectionManager>().HostGame("drop7", true, 2, 2, success => hosted = success, new string[0]);
		Photon.Pun.PhotonNetwork.Disconnect();
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.Equal(false, hosted);
		Harness.Click("PlayMultiplayerWindow.ClickHostPrivateGame");
		var rows = UnityEngine.Object.FindObjectsOfType<PlayMultiplayerCompetitiveWindowRowUI>();
		Assert.Equal(ResourceSingleton<MultiplayerManager>.Instance.competitiveMultiplayerPresets.Count, rows.Length);
		Harness.Click("PlayMultiplayerCompetitiveWindowRowUI[0].ClickHostGame");
		Program.WaitFor("PlayMultiplayerRoomWindow");
		Harness.Frames(30);
		Harness.Click("PlayMultiplayerRoomPlayerRowUI[1].ClickSetToAI");
		Program.WaitFor("PlayMultiplayerRoomWindow.startBtn");
		Harness.Click("PlayMultiplayerRoomWindow.ClickStart");
		for (int i = 0; i < 60 && !(CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY && Game.instance.gameTick > 0); i++) Program.WaitFor("1");
		Player ai = Game.instance.playerManager.players.Single(p => p.ai2 != null);
		int buildings = ai.buildings.Count;
		for (int i = 0; i < 40 && ai.buildings.Count <= buildings; i++) Harness.Frames(100);
		Assert.True(ai.buildings.Count > buildings);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.ToMainMenu();
	}

	[Fact]
	public void AGeneratedTeamMapIsHostedWithAnAISeatAndStarted()
	{
		Harness.ToMainMenu();
		Environment.SetEnvironmentVariable("PHOTON_LOCAL_PORT", FreePort().ToString());
		Harness.Click("MainMenuWindow.ClickMultiplayer", "MultiplayerIntroWindow.ClickOk", "MultiplayerMenuWindow.ClickFreePlay", "PlayMultiplayerWindow.ClickHostPrivateGame",
			"HostMultiplayerMenuWindow.ClickHostCustomGame", "HostMultiplayerWindow.ClickChooseScenario", "HostMultiplayerChooseScenarioWindow.OnToggleFilterRandom(true)",
			// Team mode: two seats, in one team or two (the profile keeps the last team count).
			"HostMultiplayerChooseScenarioWindow.OnToggleTeamModeTeam(true)", "RandomGamePanelUI.ClickDecSize", "RandomGamePanelUI.OnEndEdit(1)", "RandomGamePanelUI.ClickConfirm",
			// Opened again with these team settings, free-for-all offers its least count of two players.
			"HostMultiplayerWindow.ClickChooseScenario", "HostMultiplayerChooseScenarioWindow.OnToggleTeamModePvP(true)");
		Assert.Equal(2, ProjectRomeUser.me.multiplayerGameSettings.playerSpecs.Count);
		Harness.Click("HostMultiplayerChooseScenarioWindow.OnToggleTeamModeTeam(true)", "RandomGamePanelUI.ClickConfirm", "HostMultiplayerWindow.ClickHostGame");
		Program.WaitFor("PlayMultiplayerRoomPlayerRowUI");
		Harness.Click("PlayMultiplayerRoomPlayerRowUI[1].ClickSetToAI");
		Program.WaitFor("PlayMultiplayerRoomWindow.startBtn");
		Harness.Click("PlayMultiplayerRoomWindow.ClickStart");
		for (int i = 0; i < 60 && !(CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY && Game.instance.gameTick > 0); i++) Program.WaitFor("1");

		// Each team seat got a start of the generated map: the host and the AI play from their own headquarters.
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		var players = Game.instance.playerManager.players;
		Assert.Equal(2, players.Count);
		Assert.All(players, p => Assert.NotNull(p.team));
		Assert.All(players, p => Assert.NotNull(p.headquarters));
		Harness.ToMainMenu();
	}

	/// <summary>With a time limit the victory conditions window shows the time-limit groups; removing one removes it from them.</summary>
	[Fact]
	public void ATimeLimitVictoryGroupIsRemovedFromTheTimeLimitGroups()
	{
		Harness.ToMainMenu();
		Environment.SetEnvironmentVariable("PHOTON_LOCAL_PORT", FreePort().ToString());
		Harness.Click("MainMenuWindow.ClickMultiplayer", "MultiplayerIntroWindow.ClickOk", "MultiplayerMenuWindow.ClickFreePlay", "PlayMultiplayerWindow.ClickHostPrivateGame",
			"HostMultiplayerMenuWindow.ClickHostCustomGame", "HostMultiplayerWindow.ClickIncreaseTimeLimit", "HostMultiplayerWindow.ClickChangeVictoryConditions");
		MultiplayerGameSettings settings = ProjectRomeUser.me.multiplayerGameSettings;
		int timeLimitGroups = settings.timeLimitVictoryConditionGroups.Count, groups = settings.victoryConditionGroups.Count;
		Assert.True(timeLimitGroups > 0);
		UnityEngine.Object.FindObjectsOfType<HostMultiplayerVictoryConditionGroupRowUI>().First(r => r.removeBtn.gameObject.activeSelf).ClickRemove();
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.Equal(timeLimitGroups - 1, settings.timeLimitVictoryConditionGroups.Count);
		Assert.Equal(groups, settings.victoryConditionGroups.Count);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		settings.timeLimitInMonths--;
		ProjectRomeUser.me.Save();
		Harness.ToMainMenu();
	}

	/// <summary>Changing a building target's type from the host's edit window and closing that window leads back to the host's groups.</summary>
	[Fact]
	public void ClosingTheEditWindowAfterChangingTheBuildingShowsTheGroups()
	{
		Harness.ToMainMenu();
		Environment.SetEnvironmentVariable("PHOTON_LOCAL_PORT", FreePort().ToString());
		Harness.Click("MainMenuWindow.ClickMultiplayer", "MultiplayerIntroWindow.ClickOk", "MultiplayerMenuWindow.ClickFreePlay", "PlayMultiplayerWindow.ClickHostPrivateGame",
			"HostMultiplayerMenuWindow.ClickHostCustomGame", "HostMultiplayerWindow.ClickChangeVictoryConditions");
		MultiplayerGameSettings settings = ProjectRomeUser.me.multiplayerGameSettings;
		ProjectRomeUser.me.currentEditingVictoryConditionGroup = new ScenarioVictoryConditionGroup();
		WindowManager.instance.OpenWindow<EditVictoryConditionWindow>(new EditVictoryConditionWindowParams { scenarioVictoryConditionInfo = new ScenarioVictoryConstructBuildingsInfo(),
			timeLimitInMonths = settings.timeLimitInMonths, victoryConditionGroups = settings.victoryConditionGroups, timeLimitVictoryConditionGroups = settings.timeLimitVictoryConditionGroups });
		Harness.Click("EditVictoryConstructBuildingConditionRowUI.ClickChangeBuilding", "SelectBuildingTypeWindow.ClickClose", "EditVictoryConditionWindow.ClickClose");
		Assert.NotNull(Harness.Open<ManageVictoryConditionsWindow>());
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		ProjectRomeUser.me.currentEditingVictoryConditionGroup = null;
		Harness.ToMainMenu();
	}
}
