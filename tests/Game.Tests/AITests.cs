using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// AI opponents: a map made in the editor with a second, AI player is played from My Scenarios, and the AI places its
/// first buildings through its own jobs (Player.ProcessAction → AI2LogicData.ProcessJob → CreateBuildingUserCommand);
/// the sandbox on that map creates its AI at the AI level chosen.
/// </summary>
[Collection("Game")]
public class AITests
{
	/// <summary>
	/// Makes (once per run) a two-player map in the editor, the second player added being an AI player, with an unmet
	/// storage condition so the game keeps running, and saves it to My Scenarios.
	/// </summary>
	internal static void EnsureMapWithAnAIPlayer()
	{
		Harness.Boot();
		if (File.Exists(Path.Combine(Harness.DataPath, "Scenarios", MapName + ".colonistsmap"))) return;
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario",
			"MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddPlayer", "MapEditorPlayersPanelUI.ClickAddPlayer");
		List<ScenarioPlayer> scenarioPlayers = Game.instance.editorCurrentScenarioGame.scenarioData.players;
		Assert.Equal(new[] { true, false }, scenarioPlayers.Select(p => p.isPlayer));
		Harness.Click("MapEditorPlayersPanelRowUI[0].ClickSetStartingLocation");
		Program.PointAtTile("50,50");
		Harness.Click("MapEditorPlayersPanelRowUI[1].ClickSetStartingLocation");
		Program.PointAtTile("110,110");
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.All(scenarioPlayers, p => Assert.NotNull(p.GetStartMarker()));
		Harness.Click("MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickAddCondition",
			"SelectVictoryConditionTypeRowUI[5].Click",
			"MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=" + MapName, "SaveScenarioWindow.ClickSave");
		Harness.ToMainMenu();
	}

	internal const string MapName = "aiopponent";

	[Fact]
	public void AIOpponentPlacesItsFirstBuildingsThroughItsJobs()
	{
		EnsureMapWithAnAIPlayer();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMyScenarios");
		Object.FindObjectsOfType<PlayScenarioGameRowUI>().First(r => r.scenarioGameFile.filename.StartsWith(MapName + ".")).Click();
		Harness.WaitForTicks();
		Harness.Exceptions.Clear();

		Game game = Game.instance;
		Assert.Equal(2, game.playerManager.players.Count);
		Assert.Null(Player.me.ai2);
		Player ai = game.playerManager.players.Single(p => p != Player.me);
		Assert.NotNull(ai.ai2);
		Assert.NotNull(ai.headquarters);

		// The AI runs its jobs on its own timestamps and records its commands as its player.
		Harness.Click("GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed");
		List<Building> placed = new List<Building>();
		for (int i = 0; i < 40 && placed.Count < 3; i++)
		{
			Harness.Frames(100);
			placed = game.processedUserCommands.OfType<CreateBuildingUserCommand>().Where(c => c.playerId == ai.gameId && c.createdBuilding != null)
				.Select(c => c.createdBuilding).ToList();
		}
		Assert.True(placed.Count >= 3, "AI buildings placed: " + placed.Count);
		Assert.Contains(game.processedUserCommands, c => c.playerId == ai.gameId && (c is CreateRoadUserCommand || c is CreatePathUserCommand));
		foreach (Building building in placed)
		{
			Assert.Same(ai, building.ownerData.owner);
			Assert.Contains(building, ai.buildings);
			// The entrance lies one step along the rotation from the main tile, on the AI's own land.
			FloorTile entranceTile = game.floorData.GetFloorTile(building.occupierData.mainBaseLayer.coord + building.occupierData.rotation);
			Assert.Same(ai, entranceTile.owner);
		}
		Assert.DoesNotContain(game.processedUserCommands, c => c.playerId == Player.me.gameId && c is CreateBuildingUserCommand);
		// Their builders come to the sites and go idle there.
		Harness.Frames(1500);
		// A military expansion target surveyed fewer than 5000 ticks ago is deferred and keeps its tick.
		AI2MilitaryExpansionTarget target = ai.ai2.militaryExpansionTargets.OrderBy(t => t.lastProcessedTick).Last();
		int tick = target.lastProcessedTick;
		Assert.InRange(game.gameTick - tick, 0, 4999);
		Assert.Equal(AI2MilitaryExpansionTarget.ProcessResult.DEFERRED, target.Process(ai.ai2.GetJob<AI2CheckMilitaryJob>(AI2Job.Type.CheckMilitary)));
		Assert.Equal(tick, target.lastProcessedTick);
		Assert.Empty(Harness.LogicExceptions);
		Harness.ToMainMenu();
	}

	[Fact]
	public void BuildersOfAFlippedBuildingLeaveTheWorkSitesOfItsTypeAsTheyAre()
	{
		// The AI places mirrored buildings; a builder heading to a mirrored site once turned the type's own work site, so
		// builders at the next sites of that type (mirrored or not) looked for a tile outside their building (tick ~32500).
		EnsureMapWithAnAIPlayer();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMyScenarios");
		Object.FindObjectsOfType<PlayScenarioGameRowUI>().First(r => r.scenarioGameFile.filename.StartsWith(MapName + ".")).Click();
		Harness.WaitForTicks();
		Game game = Game.instance;
		List<FloorIntVector2> sites = BuildingID.Residence.ToInfo().constructionSiteWorkerSubLocs.Select(s => s.coord).ToList();

		Building flipped = Harness.Build(game, BuildingID.Residence, out FloorTileLayer spot, true);
		Harness.JoinToHeadquarters(game, spot);
		Building plain = Harness.Build(game, BuildingID.Residence, out spot);
		Harness.JoinToHeadquarters(game, spot);
		Assert.True(flipped.isFlipped);
		Harness.Click("GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed");
		for (int i = 0; i < 60 && !(flipped.state == Building.State.ACTIVE && plain.state == Building.State.ACTIVE) && !Harness.LogicExceptions.Any(); i++)
			Harness.Frames(100);

		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Assert.Equal(Building.State.ACTIVE, flipped.state);
		Assert.Equal(Building.State.ACTIVE, plain.state);
		Assert.Equal(sites, BuildingID.Residence.ToInfo().constructionSiteWorkerSubLocs.Select(s => s.coord));
		Harness.ToMainMenu();
	}

	[Fact]
	public void SandboxOnAnAIMapCreatesItsAIAtTheChosenLevel()
	{
		EnsureMapWithAnAIPlayer();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterUser(true)");
		Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(MapName + ".")).Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("PlaySandboxWindow.ClickAIHard(true)", "PlaySandboxWindow.ClickPlay");
		Harness.WaitForTicks();

		Game game = Game.instance;
		Assert.True(game.isSandbox);
		Assert.Equal(2, game.playerManager.players.Count);
		Player ai = game.playerManager.players.Single(p => p != Player.me);
		Assert.NotNull(ai.ai2);
		Assert.Equal(ScenarioDifficulty.HARD, ai.ai2.scenarioDifficulty);
		Harness.ToMainMenu();
	}
}
