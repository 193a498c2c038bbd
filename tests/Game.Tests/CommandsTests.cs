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
	/// <summary>Places a building as InputBuildState.DeployBuilding does, then draws a path from its entrance to the
	/// headquarters' flag as InputPathState does.</summary>
	static Building BuildJoinedToHeadquarters(Game game, BuildingID id)
	{
		Building building = Harness.Build(game, id, out FloorTileLayer spot);
		Harness.JoinToHeadquarters(game, spot);
		return building;
	}

	[Fact]
	public void BuildingIsPlacedJoinedAndDeconstructed()
	{
		Game game = Harness.RandomGame(playOn: true);
		Player me = Player.me;
		int count = me.buildings.Count;

		Building building = BuildJoinedToHeadquarters(game, BuildingID.Lumberjack_Hut);
		Assert.Equal(Building.State.UNDER_CONSTRUCTION, building.state);
		Assert.Contains(building, me.buildings);
		Assert.Equal(count + 1, me.buildings.Count);
		Assert.Contains(game.processedUserCommands, c => c is CreatePathUserCommand);
		Harness.Frames(5);
		Assert.Same(me.headquarters.flag, building.flag);

		game.RecordUserCommand(new DestroyBuildingUserCommand(building), me);
		Harness.Frames(5);
		Assert.DoesNotContain(building, me.buildings.Where(b => b.state == Building.State.UNDER_CONSTRUCTION));
	}

	[Fact]
	public void AnEntranceIsLevelledToItsBuildingSoAPathOnTheCoastJoinsTheHeadquarters()
	{
		Game game = Harness.FreeSandbox();
		Building headquarters = Player.me.headquarters;
		FloorTileLayer entrance = headquarters.occupierData.entranceLayers[0];
		int ground = headquarters.occupierData.mainBaseLayer.topHeight;
		Assert.All(FloorIntVector2.GetEntranceCornerIndicesFromRotation(headquarters.occupierData.rotation), c => Assert.Equal(ground, entrance.upperHeightData[c]));

		Building building = BuildJoinedToHeadquarters(game, BuildingID.Lumberjack_Hut);
		Harness.Frames(5);
		Assert.Same(headquarters.flag, building.flag);
	}

	[Fact]
	public void AnInvalidSpotIsRefusedWithItsReasonAndNothingIsPlaced()
	{
		Game game = Harness.RandomGame(playOn: true);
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
		Game game = Harness.RandomGame(playOn: true);
		Building building = BuildJoinedToHeadquarters(game, BuildingID.Workshop);
		RunningCost logs = building.constructionData.runningCosts.Single(rc => rc.cost.itemTypeId == ItemID.LOGS);
		CoreManager.instance.SetGameSpeed(3);
		for (int i = 0; i < 60 && logs.currentAmount == 0; i++) Harness.Frames(50);
		CoreManager.instance.SetGameSpeed(1);

		Assert.True(logs.currentAmount > 0, "no logs delivered by tick " + game.gameTick + ", speed " + CoreManager.instance.GetGameSpeed() + ", mode " + CoreManager.instance.mode + ", state " + building.state + ", windows " + Program.Screen());
		Assert.Contains(Player.me.units, u => u.typeId == UnitID.BUILDER && u.workerBuilding == building && u.state != Unit.State.WORKER_ASSIGNING);
	}

	[Fact]
	public void ALumberjackMovesIntoHisHutAndFellsATreeWithoutAnException()
	{
		Game game = Harness.FreeSandbox();
		Building hut = BuildJoinedToHeadquarters(game, BuildingID.Lumberjack_Hut);
		CoreManager.instance.SetGameSpeed(3);
		Unit lumberjack = null;
		bool processed = false;
		for (int i = 0; i < 5000 && !(processed && lumberjack.state != Unit.State.WORKER_PROCESSING); i++)
		{
			Harness.Frames(1);
			lumberjack ??= Player.me.units.FirstOrDefault(u => u.typeId == UnitID.LUMBERJACK && u.workerBuilding == hut);
			processed |= lumberjack?.state == Unit.State.WORKER_PROCESSING;
		}
		CoreManager.instance.SetGameSpeed(1);

		Assert.True(processed, "no lumberjack at work by tick " + game.gameTick + ": " + lumberjack?.state);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
	}

	[Fact]
	public void ASurfaceMineGivesTheAgeThatMinesAResource()
	{
		Harness.RandomGame(playOn: true);
		var collector = BuildingID.Surface_Mine.ToInfo().GetAgeCompInfo<BuildingProductionResourceCollectorDataInfo>(Age.LEVEL_3);
		Assert.Equal(Age.LEVEL_3, collector.GetBuildingAgeForNaturalResourceTypeId(NaturalResourceID.SALT));
	}

	[Fact]
	public void ResearchNeedsAnActiveWorkshop()
	{
		Game game = Harness.RandomGame(playOn: true);
		Building workshop = BuildJoinedToHeadquarters(game, BuildingID.Workshop);
		Assert.NotNull(workshop.techResearchData);
		TechID tech = Techs.techs.First(t => t.researchBuildingAges.Any(a => a.buildingTypeId == BuildingID.Workshop)).typeId;

		var start = new StartTechResearchUserCommand(workshop, tech);
		game.RecordUserCommand(start, Player.me);
		Assert.DoesNotContain(start, game.processedUserCommands);
		Assert.False(Player.me.IsResearchingTech(tech));
	}

	[Fact]
	public void ThePrintingPressIsOfferedAndBuiltOnceItsTechsAreResearched()
	{
		// The sandbox's research-all option researches every tech the codex registers.
		Game game = Harness.FreeSandbox();
		Assert.True(Player.me.CanPlaceBuildingAtAge(BuildingID.Printing_Press, Age.LEVEL_1));

		Building press = Harness.Build(game, BuildingID.Printing_Press, out _);
		Harness.Frames(5);
		Assert.Equal(Building.State.ACTIVE, press.state);
	}

	[Fact]
	public void ACommandQueuedForALaterTickRunsAtThatTick()
	{
		Game game = Harness.RandomGame(playOn: true);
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

	// ---- Building in a free-construction sandbox with every tech: roads, bridges, tunnels, sculpting, upgrades,
	// deconstruction, and the logistics rules and priorities.

	/// <summary>Owned land layers around the headquarters, nearest rings first.</summary>
	static IEnumerable<FloorTileLayer> OwnedLayersNearHeadquarters(Game game, int maxRadius)
	{
		FloorIntVector2 c = Player.me.headquarters.occupierData.mainBaseLayer.coord;
		for (int r = 1; r <= maxRadius; r++)
			for (int dx = -r; dx <= r; dx++)
				for (int dy = -r; dy <= r; dy++)
				{
					if (System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) != r) continue;
					FloorTileLayer layer = game.floorData.GetLandLayer(new FloorIntVector2(c.x + dx, c.y + dy));
					if (layer != null && layer.parentTile.owner == Player.me) yield return layer;
				}
	}

	/// <summary>Places a building in the free-construction sandbox, where it completes on the next tick.</summary>
	static Building BuildFree(Game game, BuildingID id)
	{
		Building building = Harness.Build(game, id, out _);
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, building.state);
		return building;
	}

	[Fact]
	public void ARoadABridgeAndATunnelAreLaidWhereTheGameAllowsThem()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;

		// Road: a road post placed as InputFlagState places it, then a road drawn from it as InputRoadState draws one,
		// to the first cursor tile whose drawn road has a length the game accepts.
		FloorTileLayer hqFlag = me.headquarters.flag.layer;
		var error = new FloorTileLayerLandRoutePlacementError();
		ValidityResult vr = new ValidityResult();
		int routes = game.landRoutes.Count;
		FloorTileLayer end = null;
		foreach (FloorTileLayer post in OwnedLayersNearHeadquarters(game, 10).Where(l => l.flag == null && game.IsValidFlagPosition(me, l, ref vr)).Take(20).ToList())
		{
			game.RecordUserCommand(new CreateFlagUserCommand(post), me);
			Assert.NotNull(post.flag);
			Assert.True(game.floorData.IsValidRoadStartLayer(me, post, ref error), error.type.ToString());
			game.StartLandRouteDraw(LandRouteID.DIRT_ROAD, post);
			foreach (FloorTileLayer cursor in OwnedLayersNearHeadquarters(game, 16))
			{
				FloorTileLayer last = game.UpdateRoadEnd(me, cursor, null);
				int length = game.tempDrawingLandRoute.layers.Count;
				if (last == cursor && length >= game.minFixedRoadLength && length <= game.maxFixedRoadLength) { end = cursor; break; }
			}
			if (end != null) break;
			game.CancelPathDraw();
		}
		Assert.NotNull(end);
		Assert.True(game.TryCompleteRoadDraw(LandRouteID.DIRT_ROAD, me, out FloorTileLayer roadEnd, ref vr), vr.type.ToString());
		Assert.Equal(routes + 1, game.landRoutes.Count);
		Assert.Contains(game.processedUserCommands, c => c is CreateRoadUserCommand);
		Assert.True(end.landRouteTypeId.IsRoad());
		Assert.NotNull(end.flag);

		// Road bridge: a wooden bridge from the first start and direction whose span ValidateRoadBridge accepts, the
		// deck height found by the state's own search (2, 4, ... 12); a diagonal drag is refused with its reason.
		RoadBridgeInfo info = RoadBridgeID.Wood.ToInfo();
		var segments = new List<RoadBridgeSegmentLayerResult>();
		FloorTileLayer start = null, bridgeEnd = null;
		int height = 0;
		foreach (FloorTileLayer layer in OwnedLayersNearHeadquarters(game, 12))
		{
			foreach (FloorIntVector2 dir in new[] { FloorIntVector2.NORTH, FloorIntVector2.EAST, FloorIntVector2.SOUTH, FloorIntVector2.WEST })
				for (int len = System.Math.Max(1, info.minLength); len <= info.maxLength && bridgeEnd == null; len++)
				{
					FloorTileLayer target = game.floorData.GetLandLayer(layer.coord + new FloorIntVector2(dir.x * len, dir.y * len));
					if (target == null) continue;
					for (int h = 2; h <= 12 && bridgeEnd == null; h += 2)
					{
						game.ValidateRoadBridge(me, RoadBridgeID.Wood, layer, target, true, h, out _, out _, ref segments, ref vr);
						if (vr.type == ValidityResultType.Success) { start = layer; bridgeEnd = target; height = h; }
					}
				}
			if (bridgeEnd != null) break;
		}
		Assert.NotNull(bridgeEnd);
		var bridgeCmd = new CreateRoadBridgeUserCommand(RoadBridgeID.Wood, FloorIntVector2.Normalise(bridgeEnd.coord - start.coord), start, bridgeEnd, height, false);
		game.RecordUserCommand(bridgeCmd, me);
		Assert.Contains(bridgeCmd, game.processedUserCommands);
		Assert.Contains(game.roadBridges, b => b.ownerData.owner == me);

		FloorTileLayer diagonal = game.floorData.GetLandLayer(hqFlag.coord + new FloorIntVector2(3, 3));
		game.ValidateRoadBridge(me, RoadBridgeID.Wood, hqFlag, diagonal, false, 2, out _, out _, ref segments, ref vr);
		Assert.NotEqual(ValidityResultType.Success, vr.type);

		// Tunnel: InputTrainTunnelState's check refuses a tunnel from flat ground (the generated maps' relief, 90 to 127,
		// holds no hill the 20 units a tunnel needs; AHillIsRaisedWithTheSculptToolsAndATunnelLaidThroughIt raises one).
		var coords = new List<FloorIntVector2>();
		Assert.False(game.IsValidTunnel(me, TunnelID.Brick, hqFlag, 0, ref coords, out _, out _));
	}

	[Fact]
	public void GroundIsSculptedASideMatchedAndResetAsTheSculptToolsDo()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		FloorTileLayer hqLayer = me.headquarters.occupierData.mainBaseLayer;
		Assert.False(game.IsValidSideSculpt(me, hqLayer, 0));

		// Raise a free tile by one step as InputSculptWholeState does.
		FloorTileLayer layer = OwnedLayersNearHeadquarters(game, 12).First(l => l.CanSculpt() && l.occupier == null && l.flag == null
			&& l.GetRoadCount() == 0 && Enumerable.Range(0, 4).All(i => l.CanAdjustCornerHeight(me, i, l.upperHeightData[i] + 1)));
		int[] before = layer.upperHeightData.ToArray();
		int[] raised = before.Select(h => h + 1).ToArray();
		game.RecordUserCommand(new DoSculptUserCommand(new List<FloorTileLayerHeightRef> { new FloorTileLayerHeightRef { layerRef = layer.GetRef(), cornerHeights = raised } }), me);
		Assert.Equal(raised, layer.upperHeightData.ToArray());

		// Match its north side to the neighbour's edge as InputSculptSideResetState does.
		int side = Enumerable.Range(0, 4).First(s => game.IsValidSideSculpt(me, layer, s));
		game.RecordUserCommand(new DoSculptSideResetUserCommand(layer, side), me);
		Assert.False(game.IsValidSideSculpt(me, layer, side));

		// Back to the original heights as InputSculptResetState does.
		game.RecordUserCommand(new DoSculptResetUserCommand(layer), me);
		Assert.Equal(before, layer.upperHeightData.ToArray());
	}

	/// <summary>Moves one corner (or, with corner -1, the whole tile) of an owned tile by one step per click, as
	/// InputSculptCornerState and InputSculptWholeState do: each step checked by CanAdjustCornerHeight, then recorded.</summary>
	static void SculptTo(Game game, FloorTileLayer layer, int corner, int height)
	{
		while ((corner < 0 ? layer.upperHeightData.Max() : layer.upperHeightData[corner]) != height)
		{
			int step = (corner < 0 ? layer.upperHeightData.Max() : layer.upperHeightData[corner]) < height ? 1 : -1;
			int[] heights = layer.upperHeightData.ToArray();
			for (int i = 0; i < 4; i++)
				if (corner < 0 || i == corner)
				{
					heights[i] += step;
					Assert.True(layer.CanAdjustCornerHeight(Player.me, i, heights[i]), "corner " + i + " of " + layer.coord + " to " + heights[i]);
				}
			game.RecordUserCommand(new DoSculptUserCommand(new List<FloorTileLayerHeightRef> { new FloorTileLayerHeightRef { layerRef = layer.GetRef(), cornerHeights = heights } }), Player.me);
		}
	}

	[Fact]
	public void AHillIsRaisedWithTheSculptToolsAndATunnelLaidThroughIt()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		// Three free tiles in a row going north, well above the sea: the entrance, the hill and the exit, near the lowest corner of the hill.
		bool Free(FloorTileLayer l) => l != null && l.parentTile.owner == me && l.occupier == null && l.flag == null && l.GetRoadCount() == 0
			&& l.CanSculpt() && !l.IsBelowWater() && l.upperHeightData.SequenceEqual(l.origHeightData);
		FloorTileLayer start = null, hill = null, exit = null;
		int floor = 0;
		foreach (FloorTileLayer layer in OwnedLayersNearHeadquarters(game, 14))
		{
			hill = game.floorData.GetLandLayer(layer.coord + FloorIntVector2.NORTH);
			exit = game.floorData.GetLandLayer(layer.coord + FloorIntVector2.NORTH * 2);
			if (!Free(layer) || !Free(hill) || !Free(exit)) continue;
			floor = hill.lowHeight - hill.lowHeight % 2;
			if (layer.upperHeightData.Concat(exit.upperHeightData).All(h => System.Math.Abs(h - floor) <= 4 && h >= FloorData.seaLevel + 8)) { start = layer; break; }
		}
		Assert.NotNull(start);

		// The hill is raised as far as the sculpt tools allow (20 steps), the entrance sloped (its highest corner and the
		// one InputTrainTunnelState's rotation picks give the direction, its third the tunnel's floor) and the exit dug below that floor.
		var coords = new List<FloorIntVector2>();
		Assert.False(game.IsValidTunnel(me, TunnelID.Brick, start, 0, ref coords, out _, out _));
		SculptTo(game, hill, -1, hill.upperHeightData.Max() + FloorData.maxAdjustFromCoreHeight);
		Assert.True(hill.lowHeight >= floor + game.codex.globalInfo.minTunnelHeight);
		int[] slope = { floor + 2, floor, floor + 1, floor - 1 };
		for (int corner = 0; corner < 4; corner++) SculptTo(game, start, corner, slope[corner]);
		SculptTo(game, exit, -1, exit.upperHeightData.Max() - System.Math.Max(1, System.Math.Max(exit.upperHeightData[0], exit.upperHeightData[1]) - floor + 1));

		// The tunnel tool's check, refused west along the entrance's high side, then rotated once towards the hill, and its
		// command as InputTrainTunnelState.MakeTunnel records it, read back as another client or a replay reads it.
		Assert.False(game.IsValidTunnel(me, TunnelID.Brick, start, 0, ref coords, out _, out _));
		Assert.True(game.IsValidTunnel(me, TunnelID.Brick, start, 1, ref coords, out int baseHeight, out int ceilingHeight));
		Assert.Equal(new[] { start.coord, hill.coord, exit.coord }, coords);
		Assert.Equal(floor, baseHeight);
		int tunnels = game.tunnels.Count;
		CoreManager.instance.currentDeserialiseBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
		DataEncoder.Decode(out UserCommand cmd, new CreateTunnelUserCommand(TunnelID.Brick, 1, coords, baseHeight, ceilingHeight).GetSerialisation(), 0);
		game.RecordUserCommand(cmd, me);
		Assert.Contains(cmd, game.processedUserCommands);
		Assert.Equal(tunnels + 1, game.tunnels.Count);
		Assert.Same(me, game.tunnels.Last().ownerData.owner);
		Assert.True(hill.parentTile.HasLayer(FloorTileLayer.Type.TUNNEL));
		// The same line again is refused: the tunnel is already there.
		Assert.False(game.IsValidTunnel(me, TunnelID.Brick, start, 1, ref coords, out _, out _));
		Harness.Frames(30);
		Assert.Contains(game.tunnels, t => t.ownerData.owner == me);
	}

	[Fact]
	public void AnUpgradeStartsAndIsCancelledADeconstructionStartsAndADestructionRemoves()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		Building hut = BuildFree(game, BuildingID.Lumberjack_Hut);
		Assert.True(hut.CanUpgrade());
		game.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(hut, true), me);
		Assert.True(hut.IsUpgrading());
		Assert.Equal(Age.LEVEL_2, hut.GetUpgradeAge());
		game.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(hut, false), me);
		Assert.False(hut.IsUpgrading());
		Assert.Equal(Age.LEVEL_1, hut.age);

		game.RecordUserCommand(new StartBuildingDeconstructionUserCommand(hut), me);
		Assert.Contains(hut, me.buildings);
		Assert.NotEqual(Building.State.ACTIVE, hut.state);

		Building other = BuildFree(game, BuildingID.Lumberjack_Hut);
		game.RecordUserCommand(new DestroyBuildingUserCommand(other), me);
		Harness.Frames(3);
		Assert.DoesNotContain(other, me.buildings);

		// A residence's auto-upgrade turned off starts no upgrade, and the command fails once the residence is gone.
		Building residence = BuildFree(game, BuildingID.Residence);
		Assert.True(residence.CanUpgrade());
		game.RecordUserCommand(new ChangeResidenceAutoUpgradeUserCommand(residence, false), me);
		Assert.False(residence.IsUpgrading());
		game.RecordUserCommand(new DestroyBuildingUserCommand(residence), me);
		Harness.Frames(3);
		var autoUpgrade = new ChangeResidenceAutoUpgradeUserCommand(residence, true);
		game.RecordUserCommand(autoUpgrade, me);
		Assert.DoesNotContain(autoUpgrade, game.processedUserCommands);
	}

	[Fact]
	public void StorageRulesExportRulesAndPrioritiesTakeEffect()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		Building store = BuildFree(game, BuildingID.Storehouse);
		Building other = BuildFree(game, BuildingID.Storehouse);
		Assert.NotNull(store.temporaryStorageData);

		// A storage rule makes the storehouse ask the colony for the item.
		game.RecordUserCommand(new AddBuildingStorageRuleUserCommand(store, ItemID.LOGS, 10), me);
		Assert.True(store.temporaryStorageData.HasRule(ItemID.LOGS));
		Assert.True(store.GetItemDemandCountForItem(ItemID.LOGS, ItemDemandBase.SourceType.Storage) > 0);

		// An export rule from one storehouse to the other.
		game.RecordUserCommand(new AddBuildingExportRuleUserCommand(store, other), me);
		Assert.Contains(game.processedUserCommands, c => c is AddBuildingExportRuleUserCommand);

		// Construction priority: the lumberjack's hut moved to the top of the player's list.
		game.RecordUserCommand(new ChangeBuildingConstructionPriorityUserCommand(BuildingID.Lumberjack_Hut, 0), me);
		Assert.Equal(BuildingID.Lumberjack_Hut, me.GetOrderedBuildingConstructionPrioritiesList()[0]);
		Assert.Equal(0, me.buildingConstructionPriorityDict[BuildingID.Lumberjack_Hut]);

		// Transport priority: logs moved to the top.
		game.RecordUserCommand(new ChangeItemTransportPriorityUserCommand { itemId = ItemID.LOGS, newIndex = 0 }, me);
		Assert.Contains(game.processedUserCommands, c => c is ChangeItemTransportPriorityUserCommand);
	}

	[Fact]
	public void AnAllowAllTransportRuleLetsEveryItemInAndOut()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		Building store = BuildFree(game, BuildingID.Storehouse);

		// The rules panel's "all items" entry on the full allow list, incoming and outgoing.
		game.RecordUserCommand(new AddBuildingTransportRuleUserCommand(store, ItemID._ALL_ITEMS, TransportRuleType.WHITELIST_FULL, TransportRuleDirection.Incoming), me);
		game.RecordUserCommand(new AddBuildingTransportRuleUserCommand(store, ItemID._ALL_ITEMS, TransportRuleType.WHITELIST_FULL, TransportRuleDirection.Outgoing), me);
		Assert.True(store.HasIncomingRuleFor(ItemID.LOGS));
		Assert.True(store.DoesAcceptIncomingItemAtAll(ItemID.LOGS));
		Assert.True(store.DoesAcceptOutgoingItemAtAll(ItemID.LOGS));
	}

	/// <summary>A category's consumption priority changed by command before its ordered list was first asked for (as after a
	/// load, or on the host for another player): the source type moves to the top.</summary>
	[Fact]
	public void ACategoryConsumptionPriorityChangesBeforeItsOrderedListWasBuilt()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		// A blast furnace burns fuel, a category, so the colony gets that category's consumption priorities.
		BuildFree(game, BuildingID.Blast_Furnace);
		var priorities = me.itemCategoryConsumptionSourceTypePrioritiesDict[Item.Category.FUEL];
		ItemDemandBase.SourceType last = priorities.OrderBy(kv => kv.Value).Last().Key;

		game.RecordUserCommand(new ChangeItemCategoryDemandSourceTypePriorityUserCommand(Item.Category.FUEL, last, 0), me);

		Assert.Empty(Harness.LogicExceptions);
		Assert.Equal(0, priorities[last]);
		Assert.Equal(last, me.GetOrderedItemCategoryConsumptionPrioritiesList(Item.Category.FUEL)[0]);
	}
}
