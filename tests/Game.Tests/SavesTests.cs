using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Saving a game under a name, loading it back from the main menu, replaying it from its start, loading a bug report's
/// save and replaying its commands on top, and the refusal of damaged or too-new save files.
/// </summary>
[Collection("Game")]
public class SavesTests
{
	/// <summary>What a player sees of a game: its tick, players, buildings, stock and the game's own hash.</summary>
	static string State()
	{
		Game game = Game.instance;
		var state = new List<string> { "tick " + game.gameTick, "hash " + game.GetHash() };
		foreach (Player player in game.playerManager.players)
		{
			state.Add(player.name + " '" + player.colonyName + "': buildings " + player.buildings.Count + ", units " + player.units.Count + ", stock "
				+ (player.team == null ? "-" : string.Join(",", player.team.availableItemDict.Where(kv => kv.Value > 0).OrderBy(kv => kv.Key.ToString()).Select(kv => kv.Key + " " + kv.Value))));
		}
		return string.Join("\n", state);
	}

	/// <summary>A random game from the main menu, played through the colony ship's landing into play, then paused.</summary>
	static void StartRandomGameAndPause(int frames)
	{
		Harness.RandomGame();
		Harness.Frames(frames);
		Assert.True(Game.instance.gameTick > 0, "tick " + Game.instance.gameTick + ": " + string.Join(" | ", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.Click("CoreManager.TogglePauseGame");
	}

	/// <summary>Saves under the name through the game menu's save window; the game stays paused.</summary>
	static string SaveAs(string name)
	{
		Assert.True(CoreManager.instance.IsPaused());
		Harness.Click("UIManager.OpenMenuWindow", "GameMenuWindow.ClickSaveGame", "SaveGameWindow.nameIpt=" + name, "SaveGameWindow.ClickSave");
		if (Harness.Open<AlertWindow>() != null) Harness.Click("AlertWindow.ClickYes");
		Assert.Null(Harness.Open<SaveGameWindow>());
		Assert.True(CoreManager.instance.IsPaused());
		string path = Path.Combine(Harness.DataPath, "SaveGames", name + SaveGameManager.SAVE_FILE_EXTENSION);
		Assert.True(File.Exists(path), path);
		return path;
	}

	static void QuitToMainMenu()
	{
		Harness.Click("UIManager.OpenMenuWindow", "GameMenuWindow.ClickQuit");
		if (Harness.Open<AlertWindow>() != null) Harness.Click("AlertWindow.ClickYes");
		Assert.Equal(CoreManager.Mode.MAIN_MENU, CoreManager.instance.mode);
	}

	/// <summary>The row of the open save list (load or replay window) that shows the file.</summary>
	static SaveGameRowUI Row<TWindow>(string path) where TWindow : Window
	{
		TWindow window = Harness.Open<TWindow>();
		Assert.NotNull(window);
		SaveGameRowUI row = window.GetComponentsInChildren<SaveGameRowUI>()
			.FirstOrDefault(r => r.saveGameFile != null && r.saveGameFile.filename == Path.GetFileName(path));
		Assert.True(row != null, Path.GetFileName(path) + " not in " + string.Join(", ", window.GetComponentsInChildren<SaveGameRowUI>().Select(r => r.saveGameFile?.filename)));
		return row;
	}

	/// <summary>Runs the replay until it has used up its recorded commands (it then pauses with an alert).</summary>
	static void RunReplay()
	{
		Assert.True(Game.instance != null, Program.Screen() + " " + string.Join("\n", Harness.Exceptions.Distinct().Take(3)));
		for (int f = 0; f < Harness.MaxFrames && Game.instance.playbackMode == Game.PlaybackMode.REPLAY; f++) EngineLoop.Frame();
		Assert.Equal(Game.PlaybackMode.DEFAULT, Game.instance.playbackMode);
		Assert.True(CoreManager.instance.IsPaused());
		Assert.NotNull(Harness.Open<AlertWindow>());
		Harness.Click("AlertWindow.ClickOK");
	}

	[Fact]
	public void SavedGameLoadsFromTheMainMenuAsTheSameGameAndPlaysOn()
	{
		StartRandomGameAndPause(200);
		string path = SaveAs("saves round trip");
		string saved = State();
		QuitToMainMenu();

		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(path).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);

		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		Assert.Equal(Game.StartMode.LOAD, Game.instance.startMode);
		Assert.Equal(saved, State());
		int tick = Game.instance.gameTick;
		Harness.Click("CoreManager.TogglePauseGame");
		Harness.Frames(120);
		Assert.True(Game.instance.gameTick > tick);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));

		// Continue on the main menu loads the most recent save: this one.
		QuitToMainMenu();
		Harness.Click("MainMenuWindow.ClickContinueGame");
		Assert.Equal(saved, State());
		Harness.ToMainMenu();
	}

	[Fact]
	public void ReplayRerunsTheRecordedCommandsToTheSameStateWithoutDesync()
	{
		StartRandomGameAndPause(1100);
		// A command recorded while paused, then one more tick: the replay runs out of commands at that tick's end.
		Program.Click("ColonyNameUI.OnEndEdit(Replayed Haven)");
		Assert.Equal("Replayed Haven", Player.me.colonyName);
		int tick = Game.instance.gameTick;
		CoreManager.instance.DoStep(1);
		Harness.Frames(1);
		Assert.Equal(tick + 1, Game.instance.gameTick);
		string path = SaveAs("saves replay");
		string saved = State();
		QuitToMainMenu();

		Harness.Click("MainMenuWindow.ClickReplayGame");
		Row<ReplayGameWindow>(path).ClickReplay();
		Program.RunUntilIdle(Harness.MaxFrames);
		RunReplay();

		Assert.Equal(saved, State());
		Assert.DoesNotContain(Harness.Errors, e => e.Contains("DESYNC"));
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.ToMainMenu();
	}

	[Fact]
	public void BugReportSaveLoadsAndReplaysItsCommandsToTheSameState()
	{
		StartRandomGameAndPause(200);
		string basePath = SaveAs("saves bug base");
		int baseTick = Game.instance.gameTick;
		Program.Click("ColonyNameUI.OnEndEdit(Reported Haven)");
		CoreManager.instance.DoStep(1);
		Harness.Frames(1);
		SaveAs("saves bug end");
		string saved = State();
		// The commands since the base save, kept as a bug report keeps them (a versioned command set).
		var commandSet = new UserCommandSet { bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion,
			commands = Game.instance.processedUserCommands.Where(c => c.timestamp >= baseTick).ToList() };
		var buffer = new byte[1 << 20];
		commandSet.GetSerialisation(buffer);
		var reported = new UserCommandSet();
		reported.Deserialise(buffer, 0);
		QuitToMainMenu();

		CoreManager.instance.LoadAndReplayGame(ResourceSingleton<SaveGameManager>.Instance.GetSaveGameFiles().First(f => f.filename == Path.GetFileName(basePath)), reported.commands);
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.Equal(Game.PlaybackMode.REPLAY, Game.instance.playbackMode);
		Assert.Equal(baseTick, Game.instance.gameTick);
		Harness.Click("CoreManager.TogglePauseGame");
		RunReplay();

		Assert.Equal(saved, State());
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.ToMainMenu();
	}

	[Fact]
	public void GameSavesWhileAFarmsOutgoingSlotForOneItemIsFull()
	{
		// A sheep farm's outgoing slots each hold one item; once the meat slot is full the storage keeps no next block for
		// meat, as a long game reaches when carriers fall behind (an autosave then failed).
		Game game = Harness.FreeSandbox();
		Building farm = Harness.Build(game, BuildingID.Sheep_Farm, out _);
		Harness.Frames(5);
		Assert.Equal(Building.State.ACTIVE, farm.state);
		while (farm.outgoingStorageData.HasRoom(ItemID.MEAT)) farm.outgoingStorageData.AutoAddItem(game.CreateItem(ItemID.MEAT, Player.me, farm, null));
		Assert.Null(farm.outgoingStorageData.nextAvailableStorageBlockItemDict[ItemID.MEAT]);
		Harness.Click("CoreManager.TogglePauseGame");
		SaveAs("saves full slot");
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		QuitToMainMenu();

		// Loaded back, the slot is still full and still keeps no next block for meat.
		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(Path.Combine(Harness.DataPath, "SaveGames", "saves full slot" + SaveGameManager.SAVE_FILE_EXTENSION)).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);
		Building loaded = Game.instance.GetEntityByUId<Building>(farm.uid);
		Assert.Equal(BuildingID.Sheep_Farm, loaded.typeId);
		Assert.Null(loaded.outgoingStorageData.nextAvailableStorageBlockItemDict[ItemID.MEAT]);
		Assert.NotNull(loaded.outgoingStorageData.nextAvailableStorageBlockItemDict[ItemID.WOOL]);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.ToMainMenu();
	}

	[Fact]
	public void AVegetableFieldSavedFullyGrownShowsNoCropOnceHarvestedAfterLoading()
	{
		// A vegetable farm joined to the headquarters with one field, placed at the first spot the game's check allows.
		Game game = Harness.FreeSandbox();
		Building farm = Harness.Build(game, BuildingID.Vegetable_Farm, out FloorTileLayer spot);
		Harness.JoinToHeadquarters(game, spot);
		Harness.Frames(3);
		FloorIntVector2 c = farm.occupierData.mainBaseLayer.coord;
		ValidityResult vr = new ValidityResult();
		var place = Enumerable.Range(-9, 19).SelectMany(dx => Enumerable.Range(-9, 19).SelectMany(dy => Enumerable.Range(0, 4).Select(r => (layer: game.floorData.GetLandLayer(new FloorIntVector2(c.x + dx, c.y + dy)), r))))
			.First(p => p.layer != null && game.IsValidStructurePosition(Player.me, StructureID.Vegetable_Field, farm, p.layer, FloorIntVector2.CreateFromRotationInt(p.r), true, ref vr));
		game.RecordUserCommand(new CreateStructureUserCommand(farm, StructureID.Vegetable_Field, place.r, place.layer), Player.me);
		Harness.Frames(3);
		int fieldUId = place.layer.occupier.uid;

		// Seeded, and saved once fully grown, before the farmer harvests it.
		CoreManager.instance.SetGameSpeed(3);
		PlantableField field = (PlantableField)place.layer.occupier;
		for (int i = 0; i < 5000 && !field.IsFullyGrown(); i++) Harness.Frames(1);
		CoreManager.instance.SetGameSpeed(1);
		Assert.True(field.IsFullyGrown());
		Harness.Click("CoreManager.TogglePauseGame");
		string path = SaveAs("saves field harvest");
		QuitToMainMenu();

		// Loaded and played on until the harvest is complete: the crops of each harvested tile stay hidden until the next
		// seeding.
		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(path).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);
		field = Game.instance.GetEntityByUId<PlantableField>(fieldUId);
		PlantableFieldPlantableRender[] crops = UnityEngine.Object.FindObjectsOfType<PlantableFieldPlantableRender>();
		Assert.NotEmpty(crops);
		var harvested = new HashSet<PlantableFieldPlantableRender>();
		Harness.Click("CoreManager.TogglePauseGame");
		for (int i = 0; i < 2000 && !field.DoesNeedSeeding(); i++)
		{
			Harness.Frames(1);
			if (!field.DoesNeedSeeding()) harvested.UnionWith(crops.Where(p => p.transform.localScale == Vector3.zero));
		}
		Assert.True(field.DoesNeedSeeding());
		Assert.NotEmpty(harvested);
		Harness.Frames(2);
		Assert.DoesNotContain(harvested, p => p.gameObject.activeSelf && p.transform.localScale != Vector3.zero);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.ToMainMenu();
	}

	/// <summary>Writes a save file as the game writes one (Deflate over a DataEncoder buffer) and lists it, as a start would.</summary>
	static string WriteSaveFile(string name, Func<byte[], int> encode)
	{
		var buffer = new byte[1024];
		int length = encode(buffer);
		string path = Path.Combine(ResourceSingleton<SaveGameManager>.Instance.GetUserSaveGameDirectory(), name + SaveGameManager.SAVE_FILE_EXTENSION);
		SaveGameManager.Compress(buffer, length, new FileStream(path, FileMode.Create, FileAccess.Write));
		ResourceSingleton<SaveGameManager>.Instance.RefreshSaveGames();
		return path;
	}

	[Fact]
	public void DamagedSaveIsRefusedWithTheEncodersWrongTagError()
	{
		Harness.ToMainMenu();
		// Its version and metadata read well (the load window lists it), but a string stands where the game belongs.
		int bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
		string path = WriteSaveFile("saves damaged", buffer =>
		{
			int offset = DataEncoder.Encode(bundleVersion, buffer, 0);
			offset = DataEncoder.EncodeObj(new SaveGameMeta { bundleVersion = bundleVersion, version = "damaged", thumbnail = new Texture2D(2, 2) }, buffer, offset);
			return DataEncoder.Encode("not a game", buffer, offset);
		});

		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(path).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);

		Assert.Contains(Harness.Errors, e => e.Contains("Expected"));
		Assert.Equal(CoreManager.Mode.MAIN_MENU, CoreManager.instance.mode);
		Assert.Null(Game.instance);
		Assert.NotNull(Harness.Open<AlertWindow>());
		Harness.Click("AlertWindow.ClickOK");
		Assert.NotNull(Harness.Open<MainMenuWindow>());
		File.Delete(path);
		ResourceSingleton<SaveGameManager>.Instance.RefreshSaveGames();
	}

	[Fact]
	public void SaveFromANewerBuildIsRefused()
	{
		Harness.ToMainMenu();
		string path = WriteSaveFile("saves too new", buffer => DataEncoder.Encode(ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion + 1, buffer, 0));

		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(path).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);

		Assert.Equal(GameSettings.ErrorType.GAME_FROM_NEWER_VERSION, GameSettings.errorType);
		AlertWindow alert = Harness.Open<AlertWindow>();
		Assert.NotNull(alert);
		Harness.Click("AlertWindow.ClickOK");
		Assert.Equal(CoreManager.Mode.MAIN_MENU, CoreManager.instance.mode);
		Assert.NotNull(Harness.Open<MainMenuWindow>());
		File.Delete(path);
		ResourceSingleton<SaveGameManager>.Instance.RefreshSaveGames();
	}

	[Fact]
	public void AWatchtowerStillFiresOnTheOpponentItWasToldToAfterTheSaveIsLoaded()
	{
		// The tower's attack row switched on for an opponent, as its panel records it; the save keeps the setting by game id.
		AITests.EnsureMapWithAnAIPlayer();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterUser(true)");
		UnityEngine.Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(AITests.MapName + ".")).Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickTechResearchAll(true)", "PlaySandboxWindow.ClickAINormal(true)",
			"PlaySandboxWindow.ClickPlay");
		Game game = Harness.Landed();
		Building tower = Harness.Build(game, BuildingID.Watchtower, out _);
		Harness.Frames(3);
		Player other = game.playerManager.GetOtherPlayers(Player.me)[0];
		game.RecordUserCommand(new ChangeBuildingMilitaryFireUserCommand(tower, other, true), Player.me);
		Assert.True(tower.militaryData.IsAttackingPlayer(other));
		Harness.Click("CoreManager.TogglePauseGame");
		string path = SaveAs("saves tower fire");
		QuitToMainMenu();

		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(path).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);
		Building loaded = Game.instance.GetEntityByUId<Building>(tower.uid);
		Assert.True(loaded.militaryData.IsAttackingPlayer(Game.instance.playerManager.GetPlayerByGameId(other.gameId)));
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.ToMainMenu();
	}

	[Fact]
	public void AResourceExchangesLoadedRequestIsFoundByItsItem()
	{
		// A resource exchange's request written and read back as a save does: it is found by its item again.
		Harness.FreeSandbox();
		var saved = new BuildingResourceExchangeData();
		var request = new BuildingResourceExchangeRequest();
		request.OnCreation(BuildingResourceExchangeRequest.Type.ONE_OFF, ItemID.LOGS, 10);
		saved.requests.Add(request);
		var buffer = new byte[1024];
		saved.Serialise(buffer, 0);
		var loaded = new BuildingResourceExchangeData();
		loaded.Deserialise(buffer, 0);
		Assert.True(loaded.HasRequest(ItemID.LOGS));
		Assert.Equal(10, loaded.requestDict[ItemID.LOGS].currentAmount);
	}

	[Fact]
	public void ASemiHardRockIsHeldOnceOnItsMainTileAfterSaveAndLoadAsWhenItWasPlaced()
	{
		StartRandomGameAndPause(50);
		// The semi-hard list of each rock's main tile holds the rock once (the tile is also one of its additional tiles).
		List<Flora> Rocks() => Game.instance.floras.Where(f => f.occupierData?.occupierType == FloorTileLayer.OccupierType.SEMI_HARD).ToList();
		int Held() => Rocks().Sum(f => f.occupierData.mainBaseLayer.semiHardOccupiers.Count(o => o == f));
		Assert.NotEmpty(Rocks());
		int held = Held();
		Assert.Equal(Rocks().Count, held);
		string path = SaveAs("semi hard rocks");
		QuitToMainMenu();

		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(path).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.Equal(Game.StartMode.LOAD, Game.instance.startMode);
		Assert.Equal(held, Held());

		// A rock whose main tile the load did not find (OnPostDeserialise leaves it null) is saved again with the tile it
		// was read with, and the next load finds it there.
		Rocks()[0].occupierData.mainBaseLayer = null;
		path = SaveAs("semi hard rocks again");
		QuitToMainMenu();
		Harness.Click("MainMenuWindow.ClickLoadGame");
		Row<LoadGameWindow>(path).ClickLoad();
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.Equal(Game.StartMode.LOAD, Game.instance.startMode);
		Assert.Equal(held, Held());
		Harness.ToMainMenu();
	}
}
