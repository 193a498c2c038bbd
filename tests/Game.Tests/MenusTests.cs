using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu and what hangs off it: boot and a second start on the same data folder, achievements and scores,
/// the settings windows, bug reports and feedback, dev tools in a release build, and the other menu windows.
/// </summary>
[Collection("Game")]
public class MenusTests
{
	/// <summary>What the next start does with the profile: the engine keeps PlayerPrefs, the game loads the profile again.</summary>
	static void ReloadProfile()
	{
		PlayerPrefs.Save();
		typeof(ProjectRomeUser).GetProperty(nameof(ProjectRomeUser.me)).SetValue(null, null);
		CoreManager.instance.StartCoroutine(ProjectRomeUser.LoadLocalPlayerCo());
		Harness.Frames(5);
		Assert.NotNull(ProjectRomeUser.me);
	}

	/// <summary>Runs frames until the condition holds (HTTP answers arrive from a worker), at most a few seconds.</summary>
	static void FramesUntil(Func<bool> done)
	{
		var watch = Stopwatch.StartNew();
		while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
		{
			Harness.Frames(1);
			System.Threading.Thread.Sleep(5);
		}
		Assert.True(done());
	}

	static string RunStart(params string[] clicks)
	{
		var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Program.FindRoot(), RedirectStandardOutput = true, RedirectStandardError = true };
		info.ArgumentList.Add(typeof(Program).Assembly.Location);
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(Harness.DataPath);
		foreach (string click in clicks) info.ArgumentList.Add(click);
		using Process process = Process.Start(info);
		var error = process.StandardError.ReadToEndAsync();
		string output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		return output + error.Result;
	}

	[Fact]
	public void BootsToTheMainMenuAndASecondStartReadsTheProfileBack()
	{
		Harness.ToMainMenu();
		Assert.Equal(CoreManager.Mode.MAIN_MENU, CoreManager.instance.mode);
		Assert.True(File.Exists(Path.Combine(Harness.DataPath, "PlayerData", "player_data.dat")));
		ProjectRomeUser.me.ChangeZoomSensitivityFactor(0.75f);

		string second = RunStart();
		Assert.Contains("isSuccessfulSteamLoad:True", second);
		Assert.Contains("windows: MainMenuWindow", second);
		Assert.DoesNotContain("EarlyAccessWindow", second);
		Assert.DoesNotContain("[Exception]", second);
	}

	[Fact]
	public void AnAchievementIsKeptInTheProfileAndSteamAndAScoreIsRankedOnTheGameServer()
	{
		Harness.ToMainMenu();
		ProjectRomeUser.me.RegisterAchievement(AchievementID.CARRYBOT_WAVE);
		string stats = File.ReadAllText(Path.Combine(Harness.DataPath, "Steam", "userstats.json"));
		Assert.Contains(nameof(AchievementID.CARRYBOT_WAVE), stats);

		// The next start reads it back and pushes it to Steam again (ProcessInitAchievements runs with it).
		ReloadProfile();
		Assert.True(ProjectRomeUser.me.HasAchievement(AchievementID.CARRYBOT_WAVE));

		// Scores (lower is better) for a map new to the game server, as a won workshop map sends them: a better one replaces the
		// player's best at rank 1, a worse one leaves it; the map's leaderboard and the player's own scores list it, a map with
		// no score lists none.
		HighScoreManager scores = ResourceSingleton<HighScoreManager>.Instance;
		string mapId = DateTime.UtcNow.Ticks.ToString();
		JSONWrapper Submit(int score)
		{
			ServerResponse submitted = null;
			scores.SubmitHighScore(mapId, score, "", "", "", r => submitted = r).Send();
			FramesUntil(() => submitted != null);
			Assert.True(submitted.isSuccess, submitted.message);
			return submitted.json;
		}
		HighScoreEntry[] Fetch(string id)
		{
			ServerResponse fetched = null;
			scores.FetchScores(id, r => fetched = r).Send();
			FramesUntil(() => fetched != null);
			Assert.True(fetched.isSuccess, fetched.message);
			return scores.GetScoresByScenario(id);
		}
		Assert.True(Submit(60000).GetBool("Updated"));
		JSONWrapper better = Submit(50400);
		Assert.True(better.GetBool("Updated"));
		Assert.Equal(("50400", 1), (better.GetString("Score"), better.GetInt("Rank")));
		Assert.False(Submit(70000).GetBool("Updated"));
		HighScoreEntry best = Assert.Single(Fetch(mapId));
		Assert.Equal(("50400", 1), (best.Score, best.Rank));
		Assert.Empty(Fetch(mapId + "0"));
		scores.Init();
		FramesUntil(() => scores.GetMyScore(mapId)?.isNew == false);
		Assert.Equal(("50400", 1), (scores.GetMyScore(mapId).Score, scores.GetMyScore(mapId).Rank));
		Assert.Empty(Harness.Exceptions);
	}

	[Fact]
	public void SettingsChangedThroughTheirWindowsPersistAcrossARestart()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickOptions",
			"OptionsWindow.ClickVisualSettings", "VisualSettingsWindow.ClickFullScreen", "FullScreenModeRowUI.Click",
			"VisualSettingsWindow.ClickCursorConstrained", "VisualSettingsWindow.ClickApply", "ResolutionVerifyWindow.ClickKeep",
			"OptionsWindow.ClickQualitySettings", "QualitySettingsWindow.ClickHighQuality", "QualitySettingsWindow.ClickUpdateLODBias(1.5)", "QualitySettingsWindow.ClickUpdateVignetteOff(true)",
			"QualitySettingsWindow.ClickClose",
			"OptionsWindow.ClickAudioSettings", "AudioSettingsWindow.OnMusicChanged(0.25)", "AudioSettingsWindow.ClickClose",
			"OptionsWindow.ClickGameControlsSettings", "GameControlsWindow.OnEightSpeedOnChanged(true)", "GameControlsWindow.OnChangeUsername",
			"SetUsernameWindow.nameIpt=Menus Tester", "SetUsernameWindow.ClickOK", "GameControlsWindow.ClickClose",
			"OptionsWindow.ClickChooseLanguage", "ChooseLanguageRowUI.Click");

		// A resolution row other than the first (the current one, which only shows).
		Harness.Click("OptionsWindow.ClickVisualSettings", "VisualSettingsWindow.ClickResolution");
		ResolutionRowUI row = UnityEngine.Object.FindObjectsOfType<ResolutionRowUI>().First(r => r.resolution.width == 1280);
		row.Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("VisualSettingsWindow.ClickApply", "ResolutionVerifyWindow.ClickKeep");

		// A key binding: edit a row, press a key no hotkey uses, confirm.
		Harness.Click("OptionsWindow.ClickKeyBindingsSettings");
		KeyBindingsWindowBindingRowUI binding = UnityEngine.Object.FindObjectsOfType<KeyBindingsWindowBindingRowUI>().First();
		KeyCode free = EnumUtil.GetValues<KeyCode>().First(k => k >= KeyCode.A && !HotKeys.hotkeyDict.ContainsValue(k) && HotKeys.IsValidKeyCode(k));
		binding.ClickEdit();
		EngineLoop.SetKey(free, true);
		Harness.Frames(1);
		EngineLoop.SetKey(free, false);
		HotKeyID rebound = binding.hotKeyId;
		Harness.Click("KeyBindingsWindow.ClickConfirm", "OptionsWindow.ClickClose");
		Assert.NotNull(Harness.Open<MainMenuWindow>());
		Assert.Empty(Harness.Exceptions);

		ReloadProfile();
		Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
		Assert.Equal(1280, Screen.width);
		Assert.Equal(1, PlayerPrefs.GetInt("ppCursorConstrained3"));
		Assert.Equal(-1, ProjectRomeUser.me.qualitySettingsLevel);
		Assert.False(ProjectRomeUser.me.isVignetteEnabled);
		Assert.Equal(1.5f, ProjectRomeUser.me.lodBias);
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("musicVolume"));
		Assert.True(ProjectRomeUser.me.hasEightSpeed);
		Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
		Assert.Equal(free, HotKeys.hotkeyDict[rebound]);
		Assert.Equal(1, PlayerPrefs.GetInt("PP_HAS_SET_NAME_V7"));

		// Back to the default bindings for the other tests.
		Harness.Click("MainMenuWindow.ClickOptions", "OptionsWindow.ClickKeyBindingsSettings", "KeyBindingsWindow.ClickResetToDefaults",
			"KeyBindingsWindow.ClickConfirm", "OptionsWindow.ClickClose");
		Assert.Equal(HotKeys.defaultHotkeys[rebound], HotKeys.hotkeyDict[rebound]);
	}

	[Fact]
	public void ABugReportFromTheGameMenuIsZippedUploadedToTheGameServerAndListedBack()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickOptions", "OptionsWindow.ClickFeedback", "FeedbackWindow.ClickDoCommunity", "FeedbackWindow.ClickDoBack",
			"OptionsWindow.ClickClose", "MainMenuWindow.ClickBugReportsGame", "BugReportsWindow.ClickClose");

		// A game to report from (the new-game path is another job's: only what follows is checked for Harness.Exceptions).
		Harness.Click("MainMenuWindow.ClickRandomGame", "RandomGamePanelUI.ClickConfirm");
		Harness.Exceptions.Clear();
		Harness.Click("UIManager.OpenMenuWindow", "GameMenuWindow.ClickReportBug");
		Assert.NotNull(Harness.Open<BugCaughtWindow>());
		string zip = new DirectoryInfo(BugReportManager.GetUserBugReportDirectory()).GetFiles("GAME_*.zip").OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
		Assert.Contains(".colonistsgame", string.Join(",", ZipFile.OpenRead(zip).Entries.Select(e => e.Name)));
		Harness.Click("BugCaughtWindow.ClickClose");
		CoreManager.instance.QuitGame();
		Program.RunUntilIdle(Harness.MaxFrames);

		string name = Path.GetFileNameWithoutExtension(zip);
		BugReportManager.UploadBugReport(name, zip);
		// The list of uploaded reports goes through WWW, which reaches the same local game server.
		FramesUntil(() =>
		{
			BugReportManager.bugReportResults = null;
			CoreManager.instance.StartCoroutine(BugReportManager.LoadBugReportGames());
			FramesUntil(() => BugReportManager.bugReportResults != null);
			return BugReportManager.bugReportResults.results.Any(r => r.filename == name + ".zip");
		});
		Assert.Empty(Harness.Exceptions);
		Assert.NotNull(Harness.Open<MainMenuWindow>());
	}

	[Fact]
	public void DevToolsCannotBeToggledInTheReleaseBuild()
	{
		Harness.ToMainMenu();
		Assert.Equal(ProjectRomeSettings.BuildType.Release, ResourceSingleton<ProjectRomeSettings>.Instance.buildType);
		bool toggled = false;
		Action<bool> listener = isOn => toggled = true;
		DevTools.onToggled += listener;
		EngineLoop.SetKey(KeyCode.PageUp, true);
		EngineLoop.SetKey(KeyCode.PageDown, true);
		Harness.Frames(1);
		EngineLoop.SetKey(KeyCode.PageDown, false);
		EngineLoop.SetKey(KeyCode.PageUp, false);
		DevTools.onToggled -= listener;
		Assert.False(toggled);
		Assert.False(ResourceSingleton<DevTools>.Instance.isOn);
	}

	[Fact]
	public void TheOtherMainMenuWindowsOpenAndClose()
	{
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickCredits", "CreditsWindow.ClickRich", "CreditsWindow.ClickClose",
			"MainMenuWindow.ClickDLC1Locked", "DLC1Window.ClickClose",
			"MainMenuWindow.ClickPatchNotes", "MainMenuWindow.ClickDiscord", "MainMenuWindow.ClickSoundtrack");
		Assert.NotNull(Harness.Open<MainMenuWindow>());
		Assert.Null(Harness.Open<DLC1Window>());
		// The DLC stays not owned: only the locked button shows.
		Assert.False(ProjectRomeUser.me.HasDLC1());
		Assert.False(ProjectRomeUser.me.HasOST());
		Assert.Empty(Harness.Exceptions);
	}

	[Fact]
	public void AQueuedScoreSubmittedAnswersItsCallerOnce()
	{
		Harness.ToMainMenu();
		HighScoreManager scores = ResourceSingleton<HighScoreManager>.Instance;
		scores.QueueSubmitHighScore(DateTime.UtcNow.Ticks.ToString(), 50400, "", "", "", null);
		Assert.True(scores.HasQueuedHighScore());
		int answers = 0;
		scores.SubmitQueuedHighScore("", r => answers++).Send();
		FramesUntil(() => answers > 0);
		Harness.Frames(5);
		Assert.Equal(1, answers);
		Assert.Empty(Harness.Exceptions);
	}
}
