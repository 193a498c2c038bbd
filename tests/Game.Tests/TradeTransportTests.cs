using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Trains, research, boats and harbours, trade, and military and diplomacy in a sandbox game started from the main menu with the
/// sandbox's own options (free construction, techs researched), the commands recorded as the input states and panels
/// record them.
/// </summary>
[Collection("Game")]
public class TradeTransportTests
{
	/// <summary>Places a building as InputBuildState.DeployBuilding does in a free-construction sandbox.</summary>
	static Building Build(Game game, BuildingID id) => Harness.Build(game, id, out _);

	static void RunUntil(System.Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++) Harness.Frames(1);
	}

	/// <summary>The next straight piece at a free end of a track, placed as InputTrackState proposes it (the
	/// proposal worked out as EntityDebugTrackUI shows it).</summary>
	static TrackProposal ProposeStraight(Track track)
	{
		FloorIntVector2 end = track.neighbourTrackLocalConnections.ContainsKey(FloorIntVector2.NORTH) ? FloorIntVector2.SOUTH : FloorIntVector2.NORTH;
		TrackInfo info = track.GetInfo();
		var proposal = new TrackProposal { trackTypeId = TrackID.STANDARD, landMode = TrackLandMode.LAND };
		FloorIntVector2 localOffset;
		if (end == FloorIntVector2.NORTH)
		{
			proposal.worldRotation = FloorIntVector2.Rotate(track.occupierData.rotation, info.endRotation);
			localOffset = info.endOffset;
			proposal.height = track.startHeight + info.endHeightChange;
		}
		else
		{
			proposal.worldRotation = track.occupierData.rotation;
			localOffset = FloorIntVector2.SOUTH;
			proposal.height = track.startHeight;
		}
		proposal.layer = Game.instance.floorData.GetTopSolidLayer(track.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(localOffset, track.occupierData.rotation));
		return proposal;
	}

	[Fact]
	public void ABoatIsBuiltAtABoatYardGivenARouteAndAHarbourExpedition()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		Building harbour = Build(game, BuildingID.Harbour);
		Building yard = Build(game, BuildingID.Boat_Yard);
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, harbour.state);
		Assert.Equal(Building.State.ACTIVE, yard.state);

		// Boat: built at the yard's dock as the docks panel's Build button does; free construction launches it at once.
		BoatYardDock dock = yard.boatyardDocksData.docks[0];
		game.RecordUserCommand(new StartBoatConstructionUserCommand(yard, dock.dockIndex, dock.selectedBoatTypeId, false), me);
		TransportBoat boat = Assert.Single(me.boats.OfType<TransportBoat>());
		Assert.Equal(dock.selectedBoatTypeId, boat.typeId);
		Assert.Same(me, boat.ownerData.owner);

		// Route: the harbour as its stop, confirmed as the vehicle stops panel does, and a load rule at that stop.
		game.RecordUserCommand(new ChangeVehicleStopsModificationStateUserCommand(boat.uid, true), me);
		boat.AddModifyingVehicleStop(harbour);
		game.RecordUserCommand(new ConfirmBoatModifiedVehicleStops2UserCommand(boat, boat.modifyingVehicleStops), me);
		VehicleStop stop = Assert.Single(boat.vehicleStops);
		Assert.Same(harbour, stop.building);
		var rule = new AddBoatTransportRuleUserCommand(boat, stop, ItemID.LOGS, TransportRuleType.WHITELIST_FULL);
		game.RecordUserCommand(rule, me);
		Assert.Contains(rule, game.processedUserCommands);
		FloorTileLayer launched = boat.boatLocomotorData.currentLayer;
		Harness.Frames(60);
		Assert.NotSame(launched, boat.boatLocomotorData.currentLayer);

		// Expedition: the harbour's provisions are asked for and the boat assigned as its colony ship.
		game.RecordUserCommand(new PrepareColonyShipExpeditionProvisionsUserCommand(harbour, harbour.portExpeditionData.expeditionId), me);
		Assert.NotEmpty(harbour.portExpeditionData.colonyProvisionRunningCosts);
		game.RecordUserCommand(new AssignHarbourExpeditionShipUserCommand(harbour, 0, boat), me);
		Assert.Same(boat, harbour.portExpeditionData.targetBoat);
	}

	[Fact]
	public void AMarketContractIsEngagedAndUnengagedAtASpacePortAndAPurchaseOrderAdded()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		// The market offers no contract of its own (MarketData.CheckContracts spawns "0 - active" of them, as the first
		// commit has it): one is rolled by MarketData for the colony's reputation, as an older save would hold it.
		game.marketData.CreateContract();
		Building port = Build(game, BuildingID.Space_Port);
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, port.state);

		// Contract: engaged for one of its goods as the contract side panel's row does, then unengaged.
		MarketContract contract = game.marketData.activeContracts[0];
		ItemID good = contract.runningCosts[0].cost.itemTypeId;
		var engage = new EngageMarketContractUserCommand(port, contract.uid, good);
		game.RecordUserCommand(engage, me);
		Assert.Contains(engage, game.processedUserCommands);
		Assert.Contains(port.tradeTerminalData.marketContractItemEngagements, e => e.marketContract == contract && e.itemTypeId == good);
		game.RecordUserCommand(new UnengageMarketContractUserCommand(port, contract.uid, good), me);
		Assert.DoesNotContain(port.tradeTerminalData.marketContractItemEngagements, e => e.marketContract == contract);

		// Trade terminal: a one-off purchase order, as the purchase order side panel confirms it.
		game.RecordUserCommand(new AddTradeTerminalPurchaseOrderUserCommand(port, BuildingTradeTerminalPurchaseOrder.Type.ONE_OFF, ItemID.LOGS, 10), me);
		Assert.Contains(port.tradeTerminalData.purchaseOrders, o => o.itemTypeId == ItemID.LOGS);

		Harness.Frames(60);
	}

	[Fact]
	public void WarIsDeclaredOnTheAIAndAWatchtowerGivenItsHeadquartersAsTarget()
	{
		AITests.EnsureMapWithAnAIPlayer();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterUser(true)");
		Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(AITests.MapName + ".")).Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickTechResearchAll(true)", "PlaySandboxWindow.ClickPlay");
		Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
		RunUntil(() => Player.me.headquarters?.state == Building.State.ACTIVE, 1500);
		Game game = Game.instance;
		Player me = Player.me;
		Player ai = game.playerManager.players.Single(p => p != me);

		// Diplomacy: war declared from the players panel, then peace.
		game.RecordUserCommand(new ChangePlayerRelationshipUserCommand(me, ai, PlayerRelationship.Status.WAR), me);
		Assert.Equal(PlayerRelationship.Status.WAR, me.GetRelationship(ai).status);
		Assert.Equal(PlayerRelationship.Status.WAR, ai.GetRelationship(me).status);

		// Military: a watchtower given the enemy headquarters as its priority target, as the attack sub-panel does.
		Building tower = Build(game, BuildingID.Watchtower);
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, tower.state);
		var target = new SetBuildingMilitaryPriorityBuildingUserCommand(tower, ai.headquarters);
		game.RecordUserCommand(target, me);
		Assert.Contains(target, game.processedUserCommands);
		Assert.Same(ai.headquarters, tower.militaryData.priorityBuildingToAttack);
		game.RecordUserCommand(new RemoveBuildingMilitaryPriorityBuildingUserCommand(tower), me);
		Assert.Null(tower.militaryData.priorityBuildingToAttack);

		game.RecordUserCommand(new ChangePlayerRelationshipUserCommand(me, ai, PlayerRelationship.Status.PEACE), me);
		Assert.Equal(PlayerRelationship.Status.PEACE, me.GetRelationship(ai).status);
		Harness.ToMainMenu();
	}

	[Fact]
	public void ATrainIsBoughtAtAStationGivenAStopAndItsTrackExtended()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		Building station = Build(game, BuildingID.Small_Train_Station);
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, station.state);
		List<Track> platformTracks = new List<Track>();
		station.trainStationData.GetTracks(platformTracks);
		Assert.NotEmpty(platformTracks);

		// Track: the player picks an open end of the platform line and lays the next straight piece.
		Track end = platformTracks.First(t => t.neighbourTrackLocalConnections.Count < 2);
		TrackProposal proposal = ProposeStraight(end);
		ValidityResult vr = new ValidityResult();
		Assert.True(game.IsValidTrackPosition(me, proposal.trackTypeId, proposal.worldRotation, end, proposal.height, proposal.layer, false, ref vr), vr.type.ToString());
		var trackCmd = new CreateTrackUserCommand(proposal.trackTypeId, proposal.layer, proposal.worldRotation.ToRotationInt(), proposal.worldRotation.ToRotationInt(),
			proposal.height, proposal.landMode, end, proposal.bridgeTypeId);
		game.RecordUserCommand(trackCmd, me);
		Assert.NotNull(trackCmd.createdTrack);
		Assert.Contains(end, trackCmd.createdTrack.neighbourTrackLocalConnections.Values);

		// Train: bought at the station's first platform, as the create-train side panel does.
		var trainCmd = new CreateTrainUserCommand(station, 0, TrainID.STANDARD);
		game.RecordUserCommand(trainCmd, station.ownerData.owner);
		Train train = trainCmd.createdTrain;
		Assert.NotNull(train);
		Assert.Same(station, train.dockedStation);
		Assert.Contains(train, station.trainStationData.dockedTrains);

		// Stops: modify, add both stations, confirm, as the vehicle stops panel does. The second station is not joined
		// by track, so the track pathfinder finds no route and the train waits, stuck, at its station.
		Building other = Build(game, BuildingID.Small_Train_Station);
		Harness.Frames(3);
		game.RecordUserCommand(new ChangeVehicleStopsModificationStateUserCommand(train.uid, true), me);
		Assert.True(train.isModifyingVehicleStops);
		train.AddModifyingVehicleStop(station);
		train.AddModifyingVehicleStop(other);
		game.RecordUserCommand(new ConfirmTrainModifiedVehicleStops2UserCommand(train, train.modifyingVehicleStops), me);
		Harness.Frames(5);
		Assert.Equal(new[] { station, other }, train.vehicleStops.Select(v => v.building));
		Assert.False(train.isModifyingVehicleStops);
		Assert.True(train.isStuck);
		Assert.Same(station, train.dockedStation);
	}

	[Fact]
	public void ResearchStartsAtAnActiveWorkshopProgressesAndIsCancelled()
	{
		Game game = Harness.Sandbox(Harness.Seed, "PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickTechResearchNone(true)");
		Player me = Player.me;
		Building workshop = Harness.Build(game, BuildingID.Workshop, out FloorTileLayer spot);
		// Free construction completes the workshop on the next tick; it is then joined to the headquarters by a path.
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, workshop.state);
		Harness.JoinToHeadquarters(game, spot);

		// A tech the workshop may research whose costs the colony's stock (no stone at the start) can supply.
		TechInfo tech = Techs.techs.First(t => workshop.techResearchData.CanStartTechResearch(t.typeId)
			&& t.costs.All(c => me.items.Count(i => i.typeId == c.itemTypeId) >= c.quantity));
		game.RecordUserCommand(new StartTechResearchUserCommand(workshop, tech.typeId), me);
		Assert.True(me.IsResearchingTech(tech.typeId));
		BuildingTechResearchProject project = workshop.techResearchData.GetActiveResearchProject();
		Assert.Equal(tech.typeId, project.techId);

		// The project asks the colony for its costs at once; carriers bring them and the researcher works them.
		Assert.Contains(project.runningCosts, rc => workshop.GetItemDemandCountForItem(rc.cost.itemTypeId, ItemDemandBase.SourceType.Research) > 0);
		CoreManager.instance.SetGameSpeed(3);
		RunUntil(() => project.runningCosts.Any(rc => rc.currentAmount > 0), 3000);
		CoreManager.instance.SetGameSpeed(1);
		Assert.True(project.runningCosts.Any(rc => rc.currentAmount > 0 || workshop.incomingStorageData.GetAmountOfItem(rc.cost.itemTypeId) > 0), "nothing delivered by tick " + game.gameTick);

		game.RecordUserCommand(new CancelTechResearchUserCommand(workshop), me);
		Assert.False(me.IsResearchingTech(tech.typeId));
		Assert.Null(workshop.techResearchData.GetActiveResearchProject());
		Assert.False(me.HasResearchedTech(tech.typeId));
		Harness.ToMainMenu();
	}
}
