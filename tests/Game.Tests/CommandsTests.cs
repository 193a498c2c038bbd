using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using Xunit;

/// <summary>
/// Player actions in a running generated game, recorded as the input states record them: building placement (refused
/// where the game's validation refuses it), paths, deconstruction, the economy's first deliveries, research, and the
/// user-command pipeline's tick queue.
/// </summary>
[Collection("Game")]
public class CommandsTests
{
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
	}

	/// <summary>A running generated game whose colony ship has landed (the headquarters active).</summary>
	static Game RunningGame()
	{
		if (Game.instance == null || CoreManager.instance.mode != CoreManager.Mode.GAMEPLAY || Player.me?.headquarters?.state != Building.State.ACTIVE)
		{
			ToMainMenu();
			Harness.Click("MainMenuWindow.ClickRandomGame", "PlayRandomGameWindow.DoPlay");
			Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
			Harness.Frames(800);
		}
		Assert.Equal(Building.State.ACTIVE, Player.me.headquarters.state);
		return Game.instance;
	}

	/// <summary>The first spot near the headquarters where the game's own check lets the player build, as the build
	/// state finds it while the mouse moves.</summary>
	static FloorTileLayer FindValidSpot(Game game, BuildingID id, out int rotation)
	{
		FloorIntVector2 c = Player.me.headquarters.occupierData.mainBaseLayer.coord;
		ValidityResult vr = new ValidityResult();
		for (int r = 3; r < 14; r++)
			for (int dx = -r; dx <= r; dx++)
				for (int dy = -r; dy <= r; dy++)
				{
					FloorTileLayer layer = game.floorData.GetLandLayer(new FloorIntVector2(c.x + dx, c.y + dy));
					if (layer == null) continue;
					for (rotation = 0; rotation < 4; rotation++)
					{
						vr.Reset();
						if (game.IsValidBuildingPosition(Player.me, layer, id, Age.LEVEL_1, FloorIntVector2.CreateFromRotationInt(rotation), false, 0,
							TerritoryOwnershipRequirementType.PlayerOwned, false, ref vr)) return layer;
					}
				}
		rotation = 0;
		return null;
	}

	/// <summary>Places a building as InputBuildState.DeployBuilding does, then draws a path from its entrance to the
	/// headquarters' flag as InputPathState does.</summary>
	static Building BuildJoinedToHeadquarters(Game game, BuildingID id)
	{
		FloorTileLayer spot = FindValidSpot(game, id, out int rotation);
		Assert.NotNull(spot);
		var cmd = new CreateBuildingUserCommand(id, Age.LEVEL_1, rotation, false, 0, spot);
		game.RecordUserCommand(cmd, Player.me);
		Building building = cmd.createdBuilding;
		Assert.NotNull(building);

		FloorTileLayer hqFlag = Player.me.headquarters.flag.layer;
		ValidityResult vr = new ValidityResult();
		game.StartLandRouteDraw(Player.me.GetCurrentPathTypeId(), spot);
		game.UpdatePathEnd(Player.me, hqFlag, null);
		Assert.True(game.TryCompletePathDraw(Player.me.GetCurrentPathTypeId(), Player.me, hqFlag, ref vr), vr.type.ToString());
		return building;
	}

	[Fact]
	public void BuildingIsPlacedJoinedAndDeconstructed()
	{
		Game game = RunningGame();
		Player me = Player.me;
		int count = me.buildings.Count;

		Building building = BuildJoinedToHeadquarters(game, BuildingID.Lumberjack_Hut);
		Assert.Equal(Building.State.UNDER_CONSTRUCTION, building.state);
		Assert.Contains(building, me.buildings);
		Assert.Equal(count + 1, me.buildings.Count);
		Assert.Contains(game.processedUserCommands, c => c is CreatePathUserCommand);

		game.RecordUserCommand(new DestroyBuildingUserCommand(building), me);
		Harness.Frames(5);
		Assert.DoesNotContain(building, me.buildings.Where(b => b.state == Building.State.UNDER_CONSTRUCTION));
	}

	[Fact]
	public void AnInvalidSpotIsRefusedWithItsReasonAndNothingIsPlaced()
	{
		Game game = RunningGame();
		Player me = Player.me;
		FloorTileLayer onHeadquarters = me.headquarters.occupierData.mainBaseLayer;
		ValidityResult vr = new ValidityResult();
		Assert.False(game.IsValidBuildingPosition(me, onHeadquarters, BuildingID.Lumberjack_Hut, Age.LEVEL_1, FloorIntVector2.CreateFromRotationInt(0), false, 0,
			TerritoryOwnershipRequirementType.PlayerOwned, false, ref vr));
		Assert.NotEqual(ValidityResultType.Success, vr.type);

		int count = me.buildings.Count;
		var cmd = new CreateBuildingUserCommand(BuildingID.Lumberjack_Hut, Age.LEVEL_1, 0, false, 0, onHeadquarters);
		game.RecordUserCommand(cmd, me);
		Assert.Null(cmd.createdBuilding);
		Assert.Equal(count, me.buildings.Count);
		Assert.DoesNotContain(cmd, game.processedUserCommands);
	}

	[Fact]
	public void BuildersWalkToANewBuildingAndCarriersBringItsLogs()
	{
		Game game = RunningGame();
		Building building = BuildJoinedToHeadquarters(game, BuildingID.Workshop);
		RunningCost logs = building.constructionData.runningCosts.Single(rc => rc.cost.itemTypeId == ItemID.LOGS);
		CoreManager.instance.SetGameSpeed(3);
		for (int i = 0; i < 60 && logs.currentAmount == 0; i++) Harness.Frames(50);
		CoreManager.instance.SetGameSpeed(1);

		Assert.True(logs.currentAmount > 0, "no logs delivered by tick " + game.gameTick + ", speed " + CoreManager.instance.GetGameSpeed() + ", mode " + CoreManager.instance.mode + ", state " + building.state + ", windows " + Program.Screen());
		Assert.Contains(Player.me.units, u => u.typeId == UnitID.BUILDER && u.workerBuilding == building && u.state != Unit.State.WORKER_ASSIGNING);
	}

	[Fact]
	public void ResearchNeedsAnActiveWorkshop()
	{
		Game game = RunningGame();
		Building workshop = BuildJoinedToHeadquarters(game, BuildingID.Workshop);
		Assert.NotNull(workshop.techResearchData);
		TechID tech = Techs.techs.First(t => t.researchBuildingAges.Any(a => a.buildingTypeId == BuildingID.Workshop)).typeId;

		var start = new StartTechResearchUserCommand(workshop, tech);
		game.RecordUserCommand(start, Player.me);
		Assert.DoesNotContain(start, game.processedUserCommands);
		Assert.False(Player.me.IsResearchingTech(tech));
	}

	[Fact]
	public void ACommandQueuedForALaterTickRunsAtThatTick()
	{
		Game game = RunningGame();
		CoreManager.instance.SetGameSpeed(1);
		FloorIntVector2 c = Player.me.headquarters.occupierData.mainBaseLayer.coord;
		ValidityResult vr = new ValidityResult();
		FloorTileLayer spot = Enumerable.Range(-8, 17).SelectMany(dx => Enumerable.Range(-8, 17).Select(dy => game.floorData.GetLandLayer(new FloorIntVector2(c.x + dx, c.y + dy))))
			.First(l => l != null && l.flag == null && game.IsValidFlagPosition(Player.me, l, ref vr));
		var cmd = new CreateFlagUserCommand(spot) { timestamp = game.gameTick + 10, playerId = Player.me.gameId };
		game.RegisterUserCommand(cmd);
		game.QueueMultiplayerUserCommand(cmd);
		Harness.Frames(3);
		Assert.Null(spot.flag);
		Harness.Frames(20);
		Assert.NotNull(spot.flag);
		Assert.Contains(cmd, game.processedUserCommands);
	}
}
