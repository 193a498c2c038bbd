using System.Collections.Generic;
using System.IO;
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

	[Fact]
	public void ABoatIsBuiltAtABoatYardGivenARouteAndAHarbourExpedition()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		Building harbour = Build(game, BuildingID.Harbour);
		Building yard = Build(game, BuildingID.Boat_Yard);
		Building harbour2 = Build(game, BuildingID.Harbour);
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, harbour.state);
		Assert.Equal(Building.State.ACTIVE, yard.state);

		// Boat: built at the yard's dock as the docks panel's Build button does; free construction launches it at once.
		BoatYardDock dock = yard.boatyardDocksData.docks[0];
		game.RecordUserCommand(new StartBoatConstructionUserCommand(yard, dock.dockIndex, dock.selectedBoatTypeId, false), me);
		TransportBoat boat = Assert.Single(me.boats.OfType<TransportBoat>());
		Assert.Equal(dock.selectedBoatTypeId, boat.typeId);
		Assert.Same(me, boat.ownerData.owner);

		// Route: from the boat's own panel (its ready tab's Create route, with two harbours), the harbour picked from the
		// stop list and the other after it, confirmed; then a load rule at the first stop.
		FloorTileLayer launched = boat.boatLocomotorData.currentLayer;
		GameUI.instance.entityInfoPanel2UI.Activate(boat, EntityInfo2PanelUI.Section._AUTO);
		Assert.True(GameUI.instance.entityInfoPanel2UI.transportBoatReadyUI.createRouteBtn.interactable);
		Harness.Click("EntityTransportBoatReadyUI.ClickCreateRoute", "EntityTransportVehicleStopsUI.ClickAddVehicleStop");
		foreach (Building h in new[] { harbour, harbour2 })
			Object.FindObjectsOfType<EntityInfoSelectVehicleStopBuildingSidePanelRowUI>().Single(r => r.targetBuilding == h).ClickAdd();
		Harness.Click("EntityTransportVehicleStopsUI.ClickConfirmModifications");
		Assert.Equal(new[] { harbour, harbour2 }, boat.vehicleStops.Select(v => v.building));
		VehicleStop stop = boat.vehicleStops[0];
		var rule = new AddBoatTransportRuleUserCommand(boat, stop, ItemID.LOGS, TransportRuleType.WHITELIST_FULL);
		game.RecordUserCommand(rule, me);
		Assert.Contains(rule, game.processedUserCommands);
		Harness.Frames(60);
		Assert.NotSame(launched, boat.boatLocomotorData.currentLayer);
		// It docks at the first stop, stays its time and sails on to dock at the second.
		RunUntil(() => boat.dockedPort == harbour2, 6000);
		Assert.Same(harbour2, boat.dockedPort);

		// Expedition: the harbour's provisions are asked for and the boat assigned as its colony ship.
		game.RecordUserCommand(new PrepareColonyShipExpeditionProvisionsUserCommand(harbour, harbour.portExpeditionData.expeditionId), me);
		Assert.NotEmpty(harbour.portExpeditionData.colonyProvisionRunningCosts);
		// Cancelled, and asked for again when the expedition storage already holds all of the first provision and one of
		// each other (as carriers still on their way when it was cancelled bring them): those are claimed, and only what
		// is still needed is asked for.
		List<Cost> costs = harbour.portExpeditionData.colonyProvisionRunningCosts.Select(rc => rc.cost.Clone()).ToList();
		game.RecordUserCommand(new CancelColonyShipProvisionsUserCommand(harbour), me);
		for (int i = 0; i < costs.Count; i++)
			for (int n = i == 0 ? costs[i].quantity : 1; n-- > 0; )
				harbour.harbourExpeditionStorageData.AutoAddItem(game.CreateItem(costs[i].itemTypeId, me, harbour));
		game.RecordUserCommand(new PrepareColonyShipExpeditionProvisionsUserCommand(harbour, harbour.portExpeditionData.expeditionId), me);
		Assert.Equal(costs.Select(c => c.quantity - (c == costs[0] ? c.quantity : 1)),
			costs.Select(c => harbour.GetItemDemandCountForItem(c.itemTypeId, ItemDemandBase.SourceType.Expedition)));
		game.RecordUserCommand(new AssignHarbourExpeditionShipUserCommand(harbour, 0, boat), me);
		Assert.Same(boat, harbour.portExpeditionData.targetBoat);
	}

	[Fact]
	public void AnIdleBoatPickedInTheHarboursExpeditionPanelIsAssignedAsItsColonyShip()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		Building harbour = Build(game, BuildingID.Harbour);
		Building yard = Build(game, BuildingID.Boat_Yard);
		Harness.Frames(3);
		BoatYardDock dock = yard.boatyardDocksData.docks[0];
		game.RecordUserCommand(new StartBoatConstructionUserCommand(yard, dock.dockIndex, dock.selectedBoatTypeId, false), me);
		TransportBoat boat = Assert.Single(me.boats.OfType<TransportBoat>());
		Harness.Frames(3);
		Assert.Equal(Boat.State.IDLE, boat.state);

		// The harbour's expedition tab: provisions asked for, the boat picked in the dropdown and assigned.
		GameUI.instance.entityInfoPanel2UI.Activate(harbour, EntityInfo2PanelUI.Section.BUILDING_PORT_COLONY_SHIP);
		Harness.Click("EntityPortExpeditionUI.ClickPrepareColonyShipProvisions", "EntityPortExpeditionUI.targetBoatDrp=1", "EntityPortExpeditionUI.ClickAssignColonyShip");
		Assert.Same(boat, harbour.portExpeditionData.targetBoat);
		Assert.True(boat.isColonyShip);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
	}

	[Fact]
	public void AMarketContractIsEngagedAndUnengagedAtASpacePortAndAPurchaseOrderAdded()
	{
		Game game = Harness.FreeSandbox();
		Player me = Player.me;
		// A new game holds no contract, so the market's check never runs: one is rolled by MarketData for the colony's
		// reputation, as an older save would hold it.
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
		// At its expiry the market's check finishes it and rolls new contracts in its place.
		contract.expirationTick = game.gameTick;
		game.marketData.CheckContracts();
		Assert.Equal(MarketContract.Status.EXPIRED, contract.status);
		Assert.NotEmpty(game.marketData.activeContracts);

		// Trade terminal: a one-off purchase order, as the purchase order side panel confirms it.
		game.RecordUserCommand(new AddTradeTerminalPurchaseOrderUserCommand(port, BuildingTradeTerminalPurchaseOrder.Type.ONE_OFF, ItemID.LOGS, 10), me);
		Assert.Contains(port.tradeTerminalData.purchaseOrders, o => o.itemTypeId == ItemID.LOGS);

		Harness.Frames(60);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
	}

	[Fact]
	public void LogsSoldAtASpacePortEarnCashThatALaterPurchaseOrderIsPaidFrom()
	{
		// A fresh sandbox of its own (free construction, every tech), as the start plays it: the shared one keeps what the tests before it built and ordered.
		Game game = Harness.Sandbox(Harness.CoastSeed, "PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickTechResearchAll(true)");
		Player me = Player.me;
		Building port = Harness.Build(game, BuildingID.Space_Port, out FloorTileLayer spot);
		Harness.Frames(3);
		Harness.JoinToHeadquarters(game, spot);

		// The port's orders section: a selling rule for logs (row 7); the ship's first visit buys the log the colony brings.
		GameUI.instance.entityInfoPanel2UI.Activate(port, EntityInfo2PanelUI.Section.BUILDING_TRADE_TERMINAL_ORDERS);
		Harness.Click("EntityTradeTerminalOrdersUI.ClickAddSellRule", "EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI[7].Click",
			"EntityInfoSelectTradeTerminalSellingRuleSidePanelUI.ClickConfirm");
		Assert.True(port.tradeTerminalData.HasSellingRule(ItemID.LOGS));
		CoreManager.instance.SetGameSpeed(3);
		RunUntil(() => me.cashMoneyData.GetAmount() > 0, 6000);
		Assert.Equal(1, me.cashMoneyData.GetSoldCount(ItemID.LOGS));

		// A one-off purchase order for logs (row 7, its type switched), paid from the cash on a later visit.
		Harness.Click("EntityTradeTerminalOrdersUI.ClickAddPurchaseOrder", "EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI[7].Click",
			"EntityInfoSelectTradeTerminalPurchaseOrderSidePanelUI.ClickIncType", "EntityInfoSelectTradeTerminalPurchaseOrderSidePanelUI.ClickConfirm");
		Assert.Equal(BuildingTradeTerminalPurchaseOrder.Type.ONE_OFF, Assert.Single(port.tradeTerminalData.purchaseOrders).type);
		float cash = 0f;
		RunUntil(() => { bool bought = !port.tradeTerminalData.HasPurchaseOrder(ItemID.LOGS); if (!bought) cash = me.cashMoneyData.GetAmount(); return bought; }, 12000);
		CoreManager.instance.SetGameSpeed(1);
		Assert.False(port.tradeTerminalData.HasPurchaseOrder(ItemID.LOGS));
		Assert.True(me.cashMoneyData.GetAmount() < cash);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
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

	/// <summary>A watchtower placed by the player's own command (free construction) at the valid spot nearest a point.</summary>
	static Building BuildTowerNear(Game game, Player owner, FloorIntVector2 near)
	{
		var vr = new ValidityResult();
		for (int r = 0; r < 12; r++)
			for (int dx = -r; dx <= r; dx++)
				for (int dy = -r; dy <= r; dy++)
				{
					FloorTileLayer layer = System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) == r ? game.floorData.GetLandLayer(new FloorIntVector2(near.x + dx, near.y + dy)) : null;
					for (int rotation = 0; layer != null && rotation < 4; rotation++)
						if (game.IsValidBuildingPosition(owner, layer, BuildingID.Watchtower, Age.LEVEL_1, FloorIntVector2.CreateFromRotationInt(rotation), false, 0, TerritoryOwnershipRequirementType.PlayerOwned, false, ref vr))
						{
							var cmd = new CreateBuildingUserCommand(BuildingID.Watchtower, Age.LEVEL_1, rotation, false, 0, layer, TerritoryOwnershipRequirementType.PlayerOwned, Building.State.UNDER_FREE_CONSTRUCTION);
							game.RecordUserCommand(cmd, owner);
							return cmd.createdBuilding;
						}
				}
		return null;
	}

	[Fact]
	public void WarIsDeclaredFromAWatchtowersPanelAndTheNeighboursTowerInRangeGivenAsTarget()
	{
		EnsureMapWithANeighbour();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterUser(true)");
		Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(NeighbourMap + ".")).Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickTechResearchAll(true)", "PlaySandboxWindow.ClickAINormal(true)", "PlaySandboxWindow.ClickPlay");
		Game game = Game.instance;
		Player me = Player.me;
		Player neighbour = game.playerManager.players.Single(p => p != me);
		RunUntil(() => me.headquarters?.state == Building.State.ACTIVE && neighbour.headquarters?.state == Building.State.ACTIVE, 1500);
		Building tower = BuildTowerNear(game, me, new FloorIntVector2(60, 72));
		Building enemyTower = BuildTowerNear(game, neighbour, new FloorIntVector2(60, 72));
		Harness.Frames(3);
		Assert.Equal(Building.State.ACTIVE, enemyTower.state);
		// The towers' land meets, so each has discovered the other; a neighbour that is not at full belligerence is met in peace.
		Assert.Equal(PlayerRelationship.Status.PEACE, me.GetRelationship(neighbour).status);

		// The tower's panel: attacking switched off and on again rescans its range; the neighbour's row declares war (if the
		// neighbour has not) and the neighbour's tower is picked as the target; then the row starts the attacks on the neighbour.
		GameUI.instance.entityInfoPanel2UI.Activate(tower, EntityInfo2PanelUI.Section.BUILDING_MILITARY);
		// The panel shows the tower's armour as soon as it opens, not only after a later research.
		Assert.StartsWith("Damage reduction: ", GameUI.instance.entityInfoPanel2UI.militaryUI.armourStatusLbl.text);
		Harness.Click("EntityBuildingMilitarySubPanelAttackUI.ClickDisableAttacking", "EntityBuildingMilitarySubPanelAttackUI.ClickEnableAttacking",
			"EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI.ClickDeclareWar", "EntityBuildingMilitarySubPanelAttackUI.ClickSelectTargetBuilding",
			"EntityInfoSelectMilitaryTargetSidePanelRowUI.Click");
		Assert.Equal(PlayerRelationship.Status.WAR, me.GetRelationship(neighbour).status);
		Assert.Same(enemyTower, tower.militaryData.priorityBuildingToAttack);
		Harness.Click("EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI.ClickStartAttacking");
		Assert.True(tower.militaryData.IsAttackingPlayer(neighbour));
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
		Harness.ToMainMenu();
	}

	/// <summary>
	/// Makes (once per run) a map in the editor with a second, AI player whose headquarters stand close enough for the two
	/// territories to meet, and saves it to My Scenarios.
	/// </summary>
	static void EnsureMapWithANeighbour()
	{
		Harness.Boot();
		if (File.Exists(Path.Combine(Harness.DataPath, "Scenarios", NeighbourMap + ".colonistsmap"))) return;
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario",
			"MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddPlayer", "MapEditorPlayersPanelUI.ClickAddPlayer");
		Harness.Click("MapEditorPlayersPanelRowUI[0].ClickSetStartingLocation");
		Program.PointAtTile("60,60");
		Harness.Click("MapEditorPlayersPanelRowUI[1].ClickSetStartingLocation");
		Program.PointAtTile("60,85");
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.All(Game.instance.editorCurrentScenarioGame.scenarioData.players, p => Assert.NotNull(p.GetStartMarker()));
		Harness.Click("MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickAddCondition",
			"SelectVictoryConditionTypeRowUI[5].Click",
			"MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=" + NeighbourMap, "SaveScenarioWindow.ClickSave");
		Harness.ToMainMenu();
	}

	const string NeighbourMap = "neighbours";

	/// <summary>
	/// The resource exchange and the allied space port are in the codex but not available (the multiplayer teams core mod
	/// enables them in a team game): a local mod enables them as a mod's buildings.json does, and is chosen in the mod
	/// browser of the window given.
	/// </summary>
	static string ChooseModEnablingAlliedBuildings(string chooseModsClick)
	{
		string dir = Path.Combine(ResourceSingleton<ModManager>.Instance.GetLocalModDirectory(), "test_allied_buildings");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "meta.json"), "{\"title\":\"test_allied_buildings\",\"description\":\"test\",\"version\":\"1.0\",\"versionBundle\":1}");
		File.WriteAllText(Path.Combine(dir, "buildings.json"), "{\"enabledBuildingIds\":[" + (int)BuildingID.Allied_Space_Port + "," + (int)BuildingID.Resource_Exchange + "]}");
		Harness.Click(chooseModsClick, "ModBrowserWindow.ClickRefresh");
		Object.FindObjectsOfType<ModBrowserManageRowUI>().First(r => r.isActiveAndEnabled && r.modEntry?.GetUniqueId() == "test_allied_buildings").ClickActiveToggle(true);
		Program.RunUntilIdle(Harness.MaxFrames);
		Harness.Click("ModBrowserWindow.ClickClose");
		return dir;
	}

	static void ClearChosenMods(string dir)
	{
		ProjectRomeUser.me.GetLastSelectedModIds().Clear();
		ProjectRomeUser.me.GetLastSelectedMultiplayerModIds().Clear();
		ProjectRomeUser.me.Save();
		Directory.Delete(dir, true);
	}

	[Fact]
	public void AResourceExchangeIsBuiltAtTheBorderWithItsNeighboursAndGoodsAreRequested()
	{
		EnsureMapWithANeighbour();
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickSandbox", "PlaySandboxWindow.ClickChooseScenario", "PlaySandboxChooseScenarioWindow.OnToggleFilterUser(true)");
		Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(NeighbourMap + ".")).Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		string mod = ChooseModEnablingAlliedBuildings("PlaySandboxWindow.ClickChooseMods");
		try
		{
			Harness.Click("PlaySandboxWindow.ClickFreeConstructionOn(true)", "PlaySandboxWindow.ClickTechResearchAll(true)", "PlaySandboxWindow.ClickFogOfWarOff(true)", "PlaySandboxWindow.ClickPlay");
			Assert.Equal(CoreManager.Mode.GAMEPLAY, CoreManager.instance.mode);
			Game game = Game.instance;
			Player me = Player.me;
			Player neighbour = game.playerManager.players.Single(p => p != me);
			RunUntil(() => me.headquarters?.state == Building.State.ACTIVE && neighbour.headquarters?.state == Building.State.ACTIVE, 1500);
			Assert.Contains(BuildingID.Resource_Exchange, me.buildingAvailabilityHash);

			// The player's half at the border, its far rows on the neighbour's land; the neighbour's half placed facing it by the
			// neighbour's own command (as its client records it), where every match tile of it lies on the player's half, as
			// InputBuildState.UpdateMatchBuilding snaps it. Each half then knows the other.
			Building exchange = Build(game, BuildingID.Resource_Exchange);
			Harness.Frames(3);

			// Before its partner is placed, the player's half shows its outgoing section (goods leaving for the partner), empty.
			Assert.Null(exchange.resourceExchangeData.matchBuilding);
			GameUI.instance.SelectEntity(exchange, EntityInfo2PanelUI.Section.BUILDING_RESOURCE_EXCHANGE_OUTGOING);
			Program.RunUntilIdle(Harness.MaxFrames);
			Assert.True(GameUI.instance.entityInfoPanel2UI.resourceExchangeOutgoingUI.gameObject.activeInHierarchy);
			Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));

			FloorTileLayer spot = null;
			int rotation = 0;
			ValidityResult vr = new ValidityResult();
			FloorIntVector2 c = exchange.occupierData.mainBaseLayer.coord;
			BuildingInfo info = BuildingID.Resource_Exchange.ToInfo();
			for (int dx = -5; dx <= 5 && spot == null; dx++) for (int dy = -5; dy <= 5 && spot == null; dy++) for (int r = 0; r < 4 && spot == null; r++)
			{
				FloorTileLayer l = game.floorData.GetLandLayer(new FloorIntVector2(c.x + dx, c.y + dy));
				FloorIntVector2 rot = FloorIntVector2.CreateFromRotationInt(r);
				bool matches = info.baseOffsets.Where(o => o.isMatchBuilding).All(o => game.floorData.GetLandLayer(l.coord - rot + FloorIntVector2.Rotate(o.coord, rot)).occupier == exchange);
				if (matches && game.IsValidBuildingPosition(neighbour, l, BuildingID.Resource_Exchange, Age.LEVEL_1, rot, false, 0, TerritoryOwnershipRequirementType.PlayerOwned, false, ref vr)) { spot = l; rotation = r; }
			}
			Assert.NotNull(spot);
			var partnerCmd = new CreateBuildingUserCommand(BuildingID.Resource_Exchange, Age.LEVEL_1, rotation, false, 0, spot, TerritoryOwnershipRequirementType.PlayerOwned, Building.State.UNDER_FREE_CONSTRUCTION);
			game.RecordUserCommand(partnerCmd, neighbour);
			Building partner = partnerCmd.createdBuilding;
			Assert.NotNull(partner);
			Harness.Frames(3);
			Assert.Same(exchange, partner.resourceExchangeData.matchBuilding);
			Assert.Same(partner, exchange.resourceExchangeData.matchBuilding);

			// Request: ten logs from the neighbour, as the exchange's request side panel confirms it. The neighbour's colony is
			// asked to bring them to its half; its workers carry each over to this half, where the log becomes the player's.
			var request = new AddResourceExchangeRequestUserCommand(exchange, BuildingResourceExchangeRequest.Type.ONE_OFF, ItemID.LOGS, 10);
			game.RecordUserCommand(request, me);
			Assert.Contains(request, game.processedUserCommands);
			Assert.True(exchange.resourceExchangeData.HasRequest(ItemID.LOGS));
			Assert.Equal(10, partner.GetItemDemandCountForItem(ItemID.LOGS, ItemDemandBase.SourceType.Resource_Exchange));
			var stored = new List<Item>();
			bool Arrived() { stored.Clear(); exchange.outgoingStorageData.GetAllStoredItems(stored); return stored.Any(x => x.typeId == ItemID.LOGS); }
			CoreManager.instance.SetGameSpeed(3);
			RunUntil(Arrived, 6000);
			CoreManager.instance.SetGameSpeed(1);
			Item log = stored.Single(x => x.typeId == ItemID.LOGS);
			Assert.Same(me, log.ownerData.owner);
			Assert.Equal(9, exchange.resourceExchangeData.requestDict[ItemID.LOGS].currentAmount);

			// The amount raised by five from the exchange's request row, then the request removed: the neighbour's colony is
			// asked for the rest and then for nothing; the player's half never asks.
			game.RecordUserCommand(new ChangeResourceExchangeRequestAmountUserCommand(exchange, ItemID.LOGS, 5), me);
			Assert.Equal(14, exchange.resourceExchangeData.requestDict[ItemID.LOGS].currentAmount);
			Assert.True(partner.GetItemDemandCountForItem(ItemID.LOGS, ItemDemandBase.SourceType.Resource_Exchange) > 0);
			Assert.Equal(0, exchange.GetItemDemandCountForItem(ItemID.LOGS, ItemDemandBase.SourceType.Resource_Exchange));
			game.RecordUserCommand(new RemoveResourceExchangeRequestUserCommand(exchange, ItemID.LOGS), me);
			Assert.False(exchange.resourceExchangeData.HasRequest(ItemID.LOGS));
			Assert.Equal(0, partner.GetItemDemandCountForItem(ItemID.LOGS, ItemDemandBase.SourceType.Resource_Exchange));
		}
		finally
		{
			ClearChosenMods(mod);
			Harness.ToMainMenu();
		}
	}

	/// <summary>
	/// Makes (once per run) a map in the editor with one team of two players, and saves it to My Scenarios. Teams play only
	/// in multiplayer (PlayerManager sets team mode for a networked game with team seats).
	/// </summary>
	static void EnsureMapWithATeam()
	{
		Harness.Boot();
		if (File.Exists(Path.Combine(Harness.DataPath, "Scenarios", TeamMap + ".colonistsmap"))) return;
		Harness.ToMainMenu();
		Harness.Click("MainMenuWindow.ClickMapEditor", "MapEditorMenuWindow.ClickNewScenario", "NewScenarioWindow.ClickCreateScenario",
			"MapEditorUI.OnTogglePlayersPanel(true)", "MapEditorPlayersPanelUI.ClickAddTeam", "MapEditorPlayersPanelTeamRowUI.ClickAddPlayer");
		ScenarioTeam team = Assert.Single(Game.instance.editorCurrentScenarioGame.scenarioData.teams);
		Assert.Equal(2, team.players.Count);
		Harness.Click("MapEditorPlayersPanelRowUI[0].ClickSetStartingLocation");
		Program.PointAtTile("60,60");
		Harness.Click("MapEditorPlayersPanelRowUI[1].ClickSetStartingLocation");
		Program.PointAtTile("60,90");
		Program.RunUntilIdle(Harness.MaxFrames);
		Assert.All(team.players, p => Assert.NotNull(p.GetStartMarker()));
		Harness.Click("MapEditorUI.OnToggleVictoryConditionsPanel(true)", "MapEditorVictoryConditionsPanelUI.ClickAddCondition",
			"SelectVictoryConditionTypeRowUI[5].Click",
			"MapEditorUI.ClickMenu", "ScenarioMenuWindow.ClickSave", "SaveScenarioWindow.nameIpt=" + TeamMap, "SaveScenarioWindow.ClickSave");
		Harness.ToMainMenu();
	}

	const string TeamMap = "allies";

	/// <summary>Allied trade: a multiplayer game on the team map hosted alone, the ally's seat played by the AI, as the room
	/// window starts it; its core mods, found, make the allied space port available.</summary>
	[Fact]
	public void AnAlliedSpacePortContributesToItsTeamAndWithdrawsFromIt()
	{
		EnsureMapWithATeam();
		Harness.ToMainMenu();
		System.Environment.SetEnvironmentVariable("PHOTON_LOCAL_PORT", MultiplayerTests.FreePort().ToString());
		MiroRix.UI.WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
		Harness.Click("MultiplayerMenuWindow.ClickFreePlay", "PlayMultiplayerWindow.ClickHostPublicGame", "HostMultiplayerMenuWindow.ClickHostCustomGame",
			"HostMultiplayerWindow.ClickChooseScenario", "HostMultiplayerChooseScenarioWindow.OnToggleFilterUser(true)");
		Object.FindObjectsOfType<PlaySandboxChooseScenarioRowUI>().First(r => r.scenarioFile.filename.StartsWith(TeamMap + ".")).Click();
		Program.RunUntilIdle(Harness.MaxFrames);
		try
		{
			Harness.Click("HostMultiplayerWindow.ClickHostGame");
			Program.WaitFor("PlayMultiplayerRoomPlayerRowUI");
			Harness.Click("PlayMultiplayerRoomPlayerRowUI[1].ClickSetToAI", "PlayMultiplayerRoomWindow.ClickStart");
			Harness.WaitForTicks();
			Game game = Game.instance;
			Player me = Player.me;
			Assert.True(game.playerManager.isTeamMode);
			Assert.DoesNotContain(Harness.Errors, e => e.StartsWith("Mod not found"));
			Assert.Contains(BuildingID.Allied_Space_Port, me.buildingAvailabilityHash);
			Player ally = me.team.players.Single(p => p != me);
			Assert.NotNull(ally.ai2);
			// Team mates are allies from the start, each in the other's eyes.
			Assert.Equal(PlayerRelationship.Status.ALLIES, me.GetRelationship(ally).status);
			Assert.Equal(PlayerRelationship.Status.ALLIES, ally.GetRelationship(me).status);

			// The allied space port (it costs nothing; builders raise it), joined to the headquarters by a path.
			Building port = Harness.Build(game, BuildingID.Allied_Space_Port, out FloorTileLayer spot);
			Harness.JoinToHeadquarters(game, spot);
			int TeamLogs() => me.team.availableItemDict.TryGetValue(ItemID.LOGS, out int n) ? n : 0;

			// Contribution: two logs once, as the contribution rule side panel confirms it. The port asks the colony for them;
			// its workers load them onto the next allied ship, and at its departure they are the team's.
			var rule = new AddAlliedTradeTerminalContributionRuleUserCommand(port, BuildingAlliedTradeTerminalContributionRule.Type.ONE_OFF, ItemID.LOGS, 2);
			game.RecordUserCommand(rule, me);
			Assert.Contains(rule, game.processedUserCommands);
			Assert.True(port.alliedTradeTerminalData.HasContributionRule(ItemID.LOGS));
			Assert.Equal(2, port.GetItemDemandCountForItem(ItemID.LOGS, ItemDemandBase.SourceType.Team_Storage));
			Harness.Click("GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed", "GameSpeedWidgetUI.ClickIncSpeed");
			RunUntil(() => TeamLogs() == 2, 6000);
			Assert.Equal(2, TeamLogs());
			Assert.Equal(Building.State.ACTIVE, port.state);
			Assert.False(port.alliedTradeTerminalData.HasContributionRule(ItemID.LOGS));

			// Withdrawal: one log back, as the withdrawal order side panel confirms it; the next ship takes it from the team.
			var order = new AddAlliedTradeTerminalWithdrawalOrderUserCommand(port, BuildingAlliedTradeTerminalWithdrawalOrder.Type.ONE_OFF, ItemID.LOGS, 1);
			game.RecordUserCommand(order, me);
			Assert.True(port.alliedTradeTerminalData.HasWithdrawalOrder(ItemID.LOGS));
			RunUntil(() => TeamLogs() == 1, 6000);
			Assert.Equal(1, TeamLogs());
			// Its workers unload the log into the colony's side of the port; the order is then done, and the ship after takes
			// nothing more from the team.
			RunUntil(() => port.alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP, 6000);
			Assert.False(port.alliedTradeTerminalData.HasWithdrawalOrder(ItemID.LOGS));
			RunUntil(() => port.alliedTradeTerminalData.shipState != BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP, 6000);
			RunUntil(() => port.alliedTradeTerminalData.shipState == BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP, 6000);
			Assert.Equal(1, TeamLogs());
		}
		finally
		{
			Harness.ToMainMenu();
		}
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

		// Track: laid as the player lays it, through the construction panel's tracks category: the open end of the platform line
		// is picked (as a click on it in the track mode picks it), and the track panel's place button lays the proposed straight
		// piece at the line's free end.
		Track end = platformTracks.First(t => t.neighbourTrackLocalConnections.Count < 2);
		Harness.Click("ConstructionPanelUI.ClickChangeModeBuild(true)", "ConstructionPanelBuildCategoryEntryUI[8].ClickToggle(true)", "ConstructionEntityIconUI[0].Toggle(true)");
		InputTrackState trackState = InputManager.instance.GetInputState<InputTrackState>(InputManager.InputMode.TRACK);
		Assert.Same(trackState, InputManager.instance.currentInputState);
		trackState.SetSourceTrack(end);
		Harness.Click("TrackConstructionPanel2UI.ClickPlace");
		Track laid = trackState.GetSourceTrack();
		Assert.NotSame(end, laid);
		Assert.Contains(end, laid.neighbourTrackLocalConnections.Values);
		// The new piece is the selection, so placing again continues the line, until a piece is refused: no track is laid and
		// the state says why.
		int count;
		do
		{
			count = me.tracks.Count;
			Harness.Click("TrackConstructionPanel2UI.ClickPlace");
		} while (me.tracks.Count > count && count < 40);
		Assert.Equal(count, me.tracks.Count);
		Assert.False(trackState.isValidTrackPlacement);
		Assert.NotEqual(ValidityResultType.Success, trackState.validityResult.type);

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

		// The engine's smoke starts and stops with the train's own start and stop events.
		TrainEngineRender render = (TrainEngineRender)train.engine.GetRender();
		train.engine.AddEvent(EntityEvent.Type.TrainStartMoving, 0);
		Harness.Frames(2);
		Assert.True(render.smokePrt.isPlaying);
		train.engine.AddEvent(EntityEvent.Type.TrainStopMoving, 0);
		Harness.Frames(2);
		Assert.False(render.smokePrt.isPlaying);
		Assert.True(!Harness.LogicExceptions.Any(), string.Join("\n", Harness.LogicExceptions.Distinct().Take(3)));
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

		// The first printing speed tech, completed as a workshop's research completes it, speeds up the printing press.
		Assert.Equal(1f, me.GetBuildingProductionSpeedMultiplier(BuildingID.Printing_Press));
		me.AddResearchedTech(TechID.PRINTING_1a, workshop);
		Assert.Equal(1.25f, me.GetBuildingProductionSpeedMultiplier(BuildingID.Printing_Press));
		Harness.ToMainMenu();
	}
}
