using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class CommandsTests
{
	readonly ITestOutputHelper output;
	public CommandsTests(ITestOutputHelper output) { this.output = output; }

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

	static void StartRandomGame()
	{
		ToMainMenu();
		Harness.Click("MainMenuWindow.ClickRandomGame", "PlayRandomGameWindow.DoPlay");
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		Harness.Frames(800);
	}

	[Fact]
	public void Explore()
	{
		StartRandomGame();
		var sw = System.Diagnostics.Stopwatch.StartNew();
		Game game = Game.instance;
		Player me = Player.me;
		Building hq = me.headquarters;
		output.WriteLine("hq " + hq.typeId + " state " + hq.state + " at " + hq.occupierData.mainBaseLayer.coord + " flag " + hq.flag?.layer?.coord + " tick " + game.gameTick);
		output.WriteLine("research " + (hq.techResearchData != null) + " speed " + CoreManager.instance.GetGameSpeed());
		output.WriteLine("stock " + string.Join(", ", me.team.availableItemDict.Where(kv => kv.Value > 0).Select(kv => kv.Key + " " + kv.Value)));
		output.WriteLine("units " + string.Join(", ", me.units.Select(u => u.typeId + ":" + u.GetType().Name)));
		foreach (BuildingID id in new[] { BuildingID.Lumberjack_Hut, BuildingID.Workshop, BuildingID.Harbour, BuildingID.Small_Train_Station, BuildingID.Storehouse })
		{
			var info = id.ToInfo();
			bool req = Requirement.CheckRequirements(me, info.GetAgeCompInfo<BuildingConstructionDataInfo>(Age.LEVEL_1, EntityDataComponent.TypeID.Building_Construction).requirements);
			output.WriteLine(id + " requirements " + req);
		}
		FloorIntVector2 c = hq.occupierData.mainBaseLayer.coord;
		ValidityResult vr = new ValidityResult();
		FloorTileLayer found = null; int foundRot = 0;
		for (int r = 3; r < 12 && found == null; r++)
			for (int dx = -r; dx <= r && found == null; dx++)
				for (int dy = -r; dy <= r && found == null; dy++)
				{
					FloorTileLayer l = game.floorData.GetLandLayer(new FloorIntVector2(c.x + dx, c.y + dy));
					if (l == null) continue;
					for (int rot = 0; rot < 4; rot++)
					{
						vr.Reset();
						if (game.IsValidBuildingPosition(me, l, BuildingID.Workshop, Age.LEVEL_1, FloorIntVector2.CreateFromRotationInt(rot), false, 0, TerritoryOwnershipRequirementType.PlayerOwned, false, ref vr)) { found = l; foundRot = rot; break; }
					}
				}
		output.WriteLine("found " + found?.coord + " rot " + foundRot);
		vr.Reset();
		bool onHq = game.IsValidBuildingPosition(me, hq.occupierData.mainBaseLayer, BuildingID.Workshop, Age.LEVEL_1, FloorIntVector2.CreateFromRotationInt(0), false, 0, TerritoryOwnershipRequirementType.PlayerOwned, false, ref vr);
		output.WriteLine("on hq " + onHq + " " + vr.type);
		var cmd = new CreateBuildingUserCommand(BuildingID.Workshop, Age.LEVEL_1, foundRot, false, 0, found);
		game.RecordUserCommand(cmd, me);
		Building b = cmd.createdBuilding;
		output.WriteLine("created " + b?.typeId + " " + b?.state + " flag " + b?.flag?.layer?.coord + " buildings " + me.buildings.Count);
		game.StartLandRouteDraw(me.GetCurrentPathTypeId(), b.flag.layer);
		game.UpdatePathEnd(me, hq.flag.layer, null);
		vr.Reset();
		bool path = game.TryCompletePathDraw(me.GetCurrentPathTypeId(), me, hq.flag.layer, ref vr);
		output.WriteLine("path " + path + " " + vr.type);
		CoreManager.instance.SetGameSpeed(4);
		output.WriteLine("speed " + CoreManager.instance.GetGameSpeed() + " t=" + sw.ElapsedMilliseconds);
		for (int i = 0; i < 30; i++)
		{
			Harness.Frames(100);
			output.WriteLine("tick " + game.gameTick + " state " + b.state + " progress " + b.constructionData?.GetProgress() + " builders " + b.constructionUnits.Count + " workers " + b.workerUnits.Count
				+ " cstore " + b.constructionStorageData?.storedItemCount + " expecting " + b.constructionStorageData?.IsExpectingItem() + " t=" + sw.ElapsedMilliseconds);
			if (b.state == Building.State.ACTIVE) break;
		}
	}
}
