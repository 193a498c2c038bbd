/*
 * Turns what a player sees and does into queued notifications, one-time tutorial overlays and
 * end-of-game results, and keeps several rolling colony statistics. Fog-of-war reveals come in
 * through OnRegisterNewFogOfWar, which decides which discovery notifications to raise. Each
 * Create...Notification method builds its object with CreateNotification and then passes it to
 * AddNotification, which stores it, advances the id counter, schedules expiry and informs the AI
 * and the local UI. Victory and defeat go through RegisterVictory or RegisterDefeat, which report
 * to the player manager, and CompleteGame then applies the outcome locally. The statistics and
 * advice methods re-arm themselves through Game.MarkNextPlayerTimestamp after each run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using I2.Loc;
using MiroRix.UI;

public partial class Player : ISerialisable
{
	/// <summary>
	/// Only the isOn case does any work here. The first block widens the bounding box of revealed
	/// tiles and forwards the tile to the team. The second block raises discovery notifications for
	/// whatever sits on the tile.
	/// </summary>
	public void OnRegisterNewFogOfWar(FloorTile tile, bool isOn)
	{
		if (isOn) 
		{
			// Widens the X range of tiles seen so far. With a range of 3..10, a tile at x=1 lowers
			// the minimum to 1 and a tile at x=12 raises the maximum to 12. The Y range below
			// follows the same rule.
			if (tile.coord.x < minFogOfWarX)
			{
				minFogOfWarX = tile.coord.x;
			}
			else if (tile.coord.x > maxFogOfWarX)
			{
				maxFogOfWarX = tile.coord.x;
			}

			if (tile.coord.y < minFogOfWarY)
			{
				minFogOfWarY = tile.coord.y;
			}
			else if (tile.coord.y > maxFogOfWarY)
			{
				maxFogOfWarY = tile.coord.y;
			}

			// A player without a team skips this step, so the team-level record only includes
			// players that have a team.
			if (team != null)
			{
				team.OnRegisterNewFogOfWar(tile);			
			}
		}

		if (isOn)
		{
			// Test if has been revealed by Decoy Rider.
			if (tile.owner != null && tile.owner != this)
			{
				// A visible tile owned by someone else reveals that owner to this player.
				OnRevealPlayer(tile.owner);
			}

			// Register significant land objects.
			FloorTileLayer layerBase = tile.GetLandLayer();

			// Natural Resources.
			NaturalResource naturalResource;
			// Natural resources and mountain mines are checked as alternatives. A tile holding a
			// natural resource is never checked for a mine.
			if (layerBase.HasOccupier(out naturalResource))
			{
				// Amounts are counted when there are no multiplayer settings or when the setting
				// makes hidden resource types visible. The group id is recorded either way.
				bool areResourcesVisible = Game.instance.multiplayerGameSettings == null || Game.instance.multiplayerGameSettings.mapHiddenNaturalResourceTypeVisible == MapHiddenNaturalResourceTypeVisible.VISIBLE;
				if (areResourcesVisible)
				{
					visibleNaturalResourceCount[naturalResource.typeId] += naturalResource.amount;
				}
				
				visibleNaturalResourceGroupIdDict[naturalResource.typeId].Add(naturalResource.groupId);

				// The group notification method refreshes an existing notification for the same
				// group instead of adding another, so repeated reveals in one group only update
				// the amount.
				if (Game.instance.naturalResourceGroupDict.TryGetValue(naturalResource.groupId, out NaturalResourceGroup naturalResourceGroup))
				{
					CreateNaturalResourceGroupVisibleNotification(naturalResourceGroup);
				}
			}
			else
			{
				// Mountain Natural Resource Mines.
				if (layerBase.HasOccupier(out MountainNaturalResourceMine mountainNaturalResourceMine))
				{
					// HashSet.Add returns false for a uid already recorded under this resource
					// type, so each mine raises its notification once.
					if (visibleMountainNaturalResourceMineUIdDict[mountainNaturalResourceMine.naturalResourceTypeId].Add(mountainNaturalResourceMine.uid))
					{
						CreateMountainNaturalResourceMineVisibleNotification(mountainNaturalResourceMine);
					}
				}
			}

			// Water Contents.
			// - A tile can only have one water content.
			WaterContent waterContent;
			// The top water layer is the only one inspected, so each tile yields at most one water
			// content.
			if (tile.GetTopWaterLayer().TryGetEnvironmentOccupier(out waterContent))
			{
				// A groupId of -1 or lower marks ungrouped content, which is tracked per uid
				// rather than per group.
				if (waterContent.groupId > -1)
				{
					// Because of the short-circuit, the group lookup runs only when the group id
					// is new. If the group is missing from the dictionary, its id stays recorded
					// and the notification is never raised on a later reveal.
					if (visibleWaterContentGroupIdDict[waterContent.typeId].Add(waterContent.groupId) 
						&& Game.instance.waterContentGroupDict.TryGetValue(waterContent.groupId, out WaterContentGroup waterContentGroup))
					{
						CreateWaterContentGroupVisibleNotification(waterContentGroup);
					}
				}
				else
				{
					// Ungrouped content raises one notification per uid.
					if (visibleWaterContentUIdDict[waterContent.typeId].Add(waterContent.uid))
					{
						CreateWaterContentVisibleNotification(waterContent);
					}
				}
			}

			// Land Masses.
			if (tile.landMassId > 0 && discoveredLandMasses.Add(tile.landMassId) && Game.instance.gameTick > 1)
			{
				CreateLandMassDiscoveredNotification(tile.coord);
			}
		}
	}

	public void PostUpdateFogOfWar()
	{

	}

	public void ClearFogOfWar()
	{

	}

	public void CheckFirstTransportRouteOverlay()
	{
		// Shown once per player, only in scenario C and never with challenge mode on; the flag
		// keeps later calls silent.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_C && !hasShownOverlayFirstBoatRouteCreated && !Game.instance.isChallengeEnabled)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_FirstBoatRouteCreated);
			hasShownOverlayFirstBoatRouteCreated = true;
		}
	}

	public void CreateBuldingConstructionCompleteNotification(Building building)
	{
		// Every notification method follows the same two steps: CreateNotification builds and
		// stamps the object, then AddNotification publishes it.
		Notification2BuildingConstructionComplete notification = CreateNotification<Notification2BuildingConstructionComplete>(Notification2.Type.BUILDING_CONSTRUCTION_COMPLETE, building);
		AddNotification(notification);
	}

	public void CreateBuldingUpgradeCompleteNotification(Building building)
	{
		// Upgrade completion has its own type id, so the factory decides the class from that id.
		Notification2BuildingUpgradeComplete notification = CreateNotification<Notification2BuildingUpgradeComplete>(Notification2.Type.BUILDING_UPGRADE_COMPLETE, building);
		// The building's age is copied when the notification is made, so later upgrades do not
		// change it.
		notification.age = building.age;
		AddNotification(notification);
	}

	public void CreateBoatConstructionNotification(Boat boat, Building boatyard)
	{
		// The boatyard is the entity the notification is tied to; the boat is stored separately.
		Notification2BoatConstructionComplete notification = CreateNotification<Notification2BoatConstructionComplete>(Notification2.Type.BOAT_CONSTRUCTION_COMPLETE, boatyard);
		notification.boat = boat;
		AddNotification(notification);

		// One-time scenario C overlay, skipped in challenge mode.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_C &&  !hasShownOverlayFirstBoatConstructed && !Game.instance.isChallengeEnabled)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_FirstBoatConstructed);
			hasShownOverlayFirstBoatConstructed = true;
		}
	}

	public void CreateColonyBoatProvisionsReadyNotification(Building harbour)
	{
		Notification2ColonyBoatProvisionsReady notification = CreateNotification<Notification2ColonyBoatProvisionsReady>(Notification2.Type.COLONY_BOAT_PROVISIONS_READY, harbour);
		AddNotification(notification);
	}

	public void CreateColonyBoatProvisionsLoadedNotification(Boat boat)
	{
		Notification2ColonyBoatProvisionsLoaded notification = CreateNotification<Notification2ColonyBoatProvisionsLoaded>(Notification2.Type.COLONY_BOAT_PROVISIONS_LOADED, boat);
		AddNotification(notification);

		// Scenario C - Canon Route.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_C && !hasShownOverlayFirstExpeditionLoaded && !Game.instance.isChallengeEnabled)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_FirstExpeditionLoaded);
			hasShownOverlayFirstExpeditionLoaded = true;
		}
	}

	public void CreateMilitaryBuildingOccupiedNotification(Building building)
	{
		// Uses the base Notification2 class, since this type carries no extra data.
		Notification2 notification = CreateNotification<Notification2>(Notification2.Type.MILITARY_BUILDING_OCCUPIED, building);
		AddNotification(notification);
	}

	public void CreateTerritoryLostNotification(FloorTile floorTile)
	{
		// Territory-lost notifications are grouped per other player. The search runs from newest
		// to oldest and stops at the first match, so repeated losses to the same owner add
		// nothing. floorTile.owner is dereferenced here and must be non-null.
		Notification2TerritoryLost existingNotification = null;
		int i = notifications2.Count;
		while (i-- > 0 && existingNotification == null)
		{
			Notification2 notification = notifications2[i];
			
			if (notification.type == Notification2.Type.TERRITORY_LOST && (notification as Notification2TerritoryLost).otherPlayerId == floorTile.owner.gameId)
			{
				existingNotification = notification as Notification2TerritoryLost;
			}
		}

		if (existingNotification == null)
		{
			// No entity is passed, so the location comes only from SetCoord with the tile
			// coordinate.
			Notification2TerritoryLost notification = CreateNotification<Notification2TerritoryLost>(Notification2.Type.TERRITORY_LOST, null);
			notification.SetCoord(floorTile.coord);
			notification.otherPlayerId = floorTile.owner.gameId;
			AddNotification(notification);
		}
	}

	public void CreateWatchtowerAttackedNotification(Building watchtower, Player player)
	{
		// Stores the attacking player as a reference on the notification.
		Notification2WatchtowerAttacked notification = CreateNotification<Notification2WatchtowerAttacked>(Notification2.Type.WATCHTOWER_ATTACKED, watchtower);
		notification.player = player;
		AddNotification(notification);

		// Scenario D - Defeated AI.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_D && !hasShownOverlayUnderAttack)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_UnderAttack);
			hasShownOverlayUnderAttack = true;
		}
	}

	public void CreateEnemyWatchtowerCapturedNotification(Building building, Player targetPlayer)
	{
		Notification2WatchtowerCaptured notification = CreateNotification<Notification2WatchtowerCaptured>(Notification2.Type.WATCHTOWER_CAPTURED, building);
		// Stores the other player's gameId rather than a reference.
		notification.otherPlayerGameId = targetPlayer.gameId;
		AddNotification(notification);

		// Scenario D - Defeated AI.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_D && !hasShownOverlayWatchtowerCaptured)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_WatchtowerCapture);
			hasShownOverlayWatchtowerCaptured = true;
		}
	}
	
	public void CreateWatchtowerLostNotification(Building building, Player targetPlayer)
	{
		Notification2WatchtowerLost notification = CreateNotification<Notification2WatchtowerLost>(Notification2.Type.WATCHTOWER_LOST, building);
		// The building name is captured as a string when the notification is created.
		notification.buildingName = building.GetName();
		notification.otherPlayerGameId = targetPlayer.gameId;
		AddNotification(notification);

		// Scenario D - Defeated AI.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_D && !hasShownOverlayWatchtowerLost)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_WatchtowerLost);
			hasShownOverlayWatchtowerLost = true;
		}
	}

	public void CreatePlayerHostileDiscoveredNotification(Player player)
	{
		// No entity is given, so the notification's entity uid becomes -1.
		Notification2PlayerHostileDiscovered notification = CreateNotification<Notification2PlayerHostileDiscovered>(Notification2.Type.PLAYER_HOSTILE_DISCOVERED, null);
		notification.player = player;
		AddNotification(notification);

		// Scenario D - Defeated AI overlay.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_D && !hasShownOverlayHostileColony)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_HostileColony);
			hasShownOverlayHostileColony = true;
		}
	}

	public void CreatePlayerFriendlyDiscoveredNotification(Player player)
	{
		Notification2PlayerFriendlyDiscovered notification = CreateNotification<Notification2PlayerFriendlyDiscovered>(Notification2.Type.PLAYER_FRIENDLY_DISCOVERED, null);
		notification.player = player;
		AddNotification(notification);
	}
	
	/// <summary>
	/// Creates notification on creation of new market contract.
	/// </summary>
	public void CreateNewTradeContractNotification(MarketContract marketContract)
	{
		Notification2TradeContractNew notification = CreateNotification<Notification2TradeContractNew>(Notification2.Type.TRADE_CONTRACT_NEW, null);
		// Keeps a reference to the contract itself, while the completion notice below copies the
		// reward values.
		notification.marketContract = marketContract;
		AddNotification(notification);
	}

	public void CreateCompletedTradeContractNotification(MarketContract marketContract)
	{
		Notification2TradeContractComplete notification = CreateNotification<Notification2TradeContractComplete>(Notification2.Type.TRADE_CONTRACT_COMPLETE, null);
		notification.rewardReputation = marketContract.reputationReward;
		notification.rewardCashMoney = marketContract.cashMoneyReward;
		AddNotification(notification);
	}

	public void CreateMountainNaturalResourceMineVisibleNotification(MountainNaturalResourceMine mountainNaturalResourceMine)
	{
		// Type and amount are copied at creation and do not follow later changes to the mine.
		Notification2MountainNaturalResourceMineVisible notification = CreateNotification<Notification2MountainNaturalResourceMineVisible>(Notification2.Type.MOUNTAIN_NATURAL_RESOURCE_MINE_VISIBLE, mountainNaturalResourceMine);
		notification.naturalResourceTypeId = mountainNaturalResourceMine.naturalResourceTypeId;
		notification.amount = mountainNaturalResourceMine.amount;
		AddNotification(notification);
	}

	public void CreateMountainNaturalResourceMineAvailableNotification(MountainNaturalResourceMine mountainNaturalResourceMine)
	{
		Notification2MountainNaturalResourceMineAvailable notification = CreateNotification<Notification2MountainNaturalResourceMineAvailable>(Notification2.Type.MOUNTAIN_NATURAL_RESOURCE_MINE_AVAILABLE, mountainNaturalResourceMine);
		notification.naturalResourceTypeId = mountainNaturalResourceMine.naturalResourceTypeId;
		notification.amount = mountainNaturalResourceMine.amount;
		AddNotification(notification);

		// Scenario B - Defeated AI.
		if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_B && !hasShownOverlayShaftMine)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_ShaftMineCanConstruct);
			hasShownOverlayShaftMine = true;
		}
	}

	public void CreateWaterContentVisibleNotification(WaterContent waterContent)
	{
		Notification2WaterContentVisible notification = CreateNotification<Notification2WaterContentVisible>(Notification2.Type.WATER_CONTENT_VISIBLE, waterContent);
		AddNotification(notification);
	}

	public void CreateWaterContentGroupVisibleNotification(WaterContentGroup waterContentGroup)
	{
		// The notification is placed at the group's centre coordinate rather than tied to an
		// entity.
		Notification2WaterContentGroupVisible notification = CreateNotification<Notification2WaterContentGroupVisible>(Notification2.Type.WATER_CONTENT_GROUP_VISIBLE, null);
		notification.waterContentTypeId = waterContentGroup.waterContentTypeId;
		notification.SetCoord(waterContentGroup.GetCentreCoord());
		AddNotification(notification);
	}

	public void CreateRunestoneGainedNotification(Player player, Runestone runestone)
	{
		Notification2PlayerGainedRunestone notification = CreateNotification<Notification2PlayerGainedRunestone>(Notification2.Type.PLAYER_GAINED_RUNESTONE, null);
		notification.player = player;
		notification.runestone = runestone;
		// The runestone's location is attached only when its tile is currently visible to this
		// player, so a notification about a runestone in fog carries no coordinate.
		if (runestone.occupierData.mainBaseLayer.parentTile.GetFogOfWar(this) == FloorTile.FogOfWar.VISIBLE)
		{
			notification.SetCoord(runestone.occupierData.mainBaseLayer.coord);
		}

		AddNotification(notification);
	}

	public void CreateSharedStoragePlacedNextToTerritoryNotification(Player player, Building resourceExchange)
	{
		// The resource exchange is passed both as the entity and as a field on the notification.
		Notification2SharedStoragePlacedNextToTerritory notification = CreateNotification<Notification2SharedStoragePlacedNextToTerritory>(Notification2.Type.SHARED_STORAGE_PLACED_NEXT_TO_TERRITORY, resourceExchange);
		notification.player = player;
		notification.resourceExchange = resourceExchange;

		AddNotification(notification);
	}

	public void CreateSharedStorageMatchBuildingConstructedNotification(Player player, Building resourceExchange)
	{
		Notification2SharedStorageMatchBuildingConstructed notification = CreateNotification<Notification2SharedStorageMatchBuildingConstructed>(Notification2.Type.SHARED_STORAGE_MATCH_BUILDING_CONSTRUCTED, resourceExchange);
		notification.player = player;
		notification.resourceExchange = resourceExchange;

		AddNotification(notification);
	}

	public void CreateTraderReputationIncreasedNotification(TraderReputation traderReputation)
	{
		Notification2TraderReputationIncreased notification = CreateNotification<Notification2TraderReputationIncreased>(Notification2.Type.TRADER_REPUTATION_INCREASED, null);
		notification.traderReputation = traderReputation;
		AddNotification(notification);
	}

	public void CreateLandMassDiscoveredNotification(FloorIntVector2 focusCoord)
	{
		Notification2LandMassDiscovered notification = CreateNotification<Notification2LandMassDiscovered>(Notification2.Type.LAND_MASS_DISCOVERED, null);
		notification.SetCoord(focusCoord);
		AddNotification(notification);
	}

	public void CreateFirstResourceGeneratedNotification(ItemID itemTypeId, Unit unit)
	{
		// The unit is the entity, and its name is copied into the notification as text.
		Notification2FirstResourceGenerated notification = CreateNotification<Notification2FirstResourceGenerated>(Notification2.Type.FIRST_RESOURCE_GENERATED, unit);
		notification.itemTypeId = itemTypeId;
		notification.botName = unit.GetName();
		
		AddNotification(notification);
	}

	public void CreateTeamStorageContributionNotification(Player player, ItemID itemTypeId)
	{
		Notification2TeamStorageContribution notification = CreateNotification<Notification2TeamStorageContribution>(Notification2.Type.TEAM_STORAGE_CONTRIBUTION, null);
		// Stores the contributing player's gameId, not the Player object.
		notification.playerId = player.gameId;
		notification.itemTypeId = itemTypeId;

		AddNotification(notification);
	}

	public void CreateNaturalResourceGroupVisibleNotification(NaturalResourceGroup naturalResourceGroup)
	{
		// Same grouping as territory lost, keyed on group id: newest to oldest, stopping at the
		// first match.
		Notification2NaturalResourceGroupVisible notification = null;

		int i = notifications2.Count;
		while (i-- > 0 && notification == null)
		{
			Notification2 test = notifications2[i];

			if (test.type == Notification2.Type.NATURAL_RESOURCE_GROUP_VISIBLE)
			{
				Notification2NaturalResourceGroupVisible notification2 = test as Notification2NaturalResourceGroupVisible;
				if (notification2.groupId == naturalResourceGroup.id)
				{
					notification = notification2;
					break;
				}
			}
		}

		if (notification != null)
		{
			// An existing notification for the group only has its amount refreshed to what this
			// player can currently see of the group.
			notification.UpdateAmount(naturalResourceGroup.GetVisibleAmount(this));
		}
		else
		{
			Notification2NaturalResourceGroupVisible newNotification = CreateNotification<Notification2NaturalResourceGroupVisible>(Notification2.Type.NATURAL_RESOURCE_GROUP_VISIBLE, null);
			newNotification.SetCoord(naturalResourceGroup.GetCentreCoord());
			newNotification.naturalResourceTypeId = naturalResourceGroup.naturalResourceTypeId;
			newNotification.groupId = naturalResourceGroup.id;
			newNotification.amount = naturalResourceGroup.GetVisibleAmount(this);
			AddNotification(newNotification);
		}
	}

	public void CreateNaturalResourceGroupAvailableNotification(NaturalResourceGroup naturalResourceGroup)
	{
		Notification2NaturalResourceGroupAvailable notification = null;

		int i = notifications2.Count;
		while (i-- > 0 && notification == null)
		{
			Notification2 test = notifications2[i];

			if (test.type == Notification2.Type.NATURAL_RESOURCE_GROUP_AVAILABLE)
			{
				Notification2NaturalResourceGroupAvailable notification2 = test as Notification2NaturalResourceGroupAvailable;
				if (notification2.groupId == naturalResourceGroup.id)
				{
					notification = notification2;
					break;
				}
			}
		}

		if (notification != null)
		{
			notification.UpdateAmount(naturalResourceGroup.GetAvailableAmount(this));
		}
		else
		{
			// A new notification is created only when no notification for this group is found in
			// the list.
			Notification2NaturalResourceGroupAvailable newNotification = CreateNotification<Notification2NaturalResourceGroupAvailable>(Notification2.Type.NATURAL_RESOURCE_GROUP_AVAILABLE, null);
			newNotification.SetCoord(naturalResourceGroup.GetCentreCoord());
			newNotification.naturalResourceTypeId = naturalResourceGroup.naturalResourceTypeId;
			newNotification.groupId = naturalResourceGroup.id;
			newNotification.amount = naturalResourceGroup.GetAvailableAmount(this);
			AddNotification(newNotification);
		}

		// Scenario B - Defeated AI.
		if (naturalResourceGroup.naturalResourceTypeId == NaturalResourceID.COAL && Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_B && !hasShownOverlayCoalDiscovered)
		{
			GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_CoalDiscovered);
			hasShownOverlayCoalDiscovered = true;
		}
	}

	public void CreateBuildingDismantledNotification(Building building)
	{
		Notification2BuildingDismantled notification = CreateNotification<Notification2BuildingDismantled>(Notification2.Type.BUILDING_DISMANTLED, building);
		AddNotification(notification);
	}

	public void CreateRoadBridgeCompletedNotification(RoadBridge roadBridge)
	{
		Notification2RoadBridgeCompleted notification = CreateNotification<Notification2RoadBridgeCompleted>(Notification2.Type.ROAD_BRIDGE_COMPLETED, roadBridge);
		AddNotification(notification);
	}


	public void CreateRecoveredCrashedColonyShipNotification(CrashedColonyShip crashedColonyShip)
	{
		Notification2RecoveredCrashedColonyShip notification = CreateNotification<Notification2RecoveredCrashedColonyShip>(Notification2.Type.RECOVERED_CRASHED_COLONY_SHIP, crashedColonyShip);
		AddNotification(notification);
	}

	/// <summary>
	/// Builds a notification of the given type and stamps it with the next id, owner, entity uid,
	/// creation tick and expiry tick. It does not add the notification to the list.
	/// </summary>
	public T CreateNotification<T>(Notification2.Type notificationType, Entity entity) where T : Notification2
	{
		// The concrete object comes from the serialisation factory, keyed by the type enum cast to
		// byte.
		T notification = SerialiseFactory.Create<T>((byte)notificationType);

		// An expiry of 0 means the notification never expires. Otherwise the length in seconds is
		// converted to ticks. For example, 4.5 s at 30 ticks per second at tick 1000 gives 1000 +
		// 135 = 1135.
		int expiryTime = 0;
		float defaultNotificationLength = Game.instance.codex.playerInfo.defaultNotificationLength;
		if (defaultNotificationLength > 0)
		{
			expiryTime = Game.instance.gameTick + Mathf.RoundToInt(defaultNotificationLength * CoreManager.ticksPerSecond);
		}

		// The id is currentNotificationId without incrementing it. AddNotification does the
		// increment, so two notifications created before either is added would share an id.
		notification.OnCreation(currentNotificationId, gameId, entity != null ? entity.uid : -1, Game.instance.gameTick, expiryTime);

		return notification;
	}

	public void AddNotification(Notification2 notification)
	{
		// Ids stay unique only if every CreateNotification call is followed by AddNotification
		// before the next creation.
		notifications2.Add(notification);
		currentNotificationId++;

		if (notification.expiryTime > 0)
		{
			// Schedules a wake-up at the expiry tick so CheckNotificationExpirations can remove
			// it.
			Game.instance.MarkNextPlayerTimestamp(this, notification.expiryTime, (int)Game.NextPlayerTimestampIntervals.NOTIFICATIONS);
		}

		if (ai2 != null)
		{
			// The AI sees every notification, including those for non-local players.
			ai2.OnNotification(notification);
		}

		if (IsMe())
		{
			// UI events are emitted only for the local player; other players' notifications stay
			// silent.
			GameEventAggregator.Emit<Notification2>("meNotificationCreated", notification);
		}
	}

	/// <summary>
	/// Removes every notification whose expiry tick has been reached. Notifications with an expiry
	/// of 0 are kept.
	/// </summary>
	private void CheckNotificationExpirations()
	{
		int i = notifications2.Count;
		// Iterating from the end means RemoveAt does not shift the entries still to be visited.
		while (i-- > 0)
		{
			Notification2 notification = notifications2[i];
			
			if (notification.expiryTime > 0 && notification.expiryTime <= Game.instance.gameTick)
			{
				notifications2.RemoveAt(i);
				
				if (IsMe())
				{
					GameEventAggregator.Emit<Notification2>("meNotificationDestroyed", notification);
				}
			}
		}
	}

	/// <summary>
	/// Removes a specific notification, for example one the UI dismisses, and tells the local UI.
	/// </summary>
	public void RemoveNotification(Notification2 doomedNotification)
	{
		notifications2.Remove(doomedNotification);

		if (IsMe())
		{
			GameEventAggregator.Emit<Notification2>("meNotificationDestroyed", doomedNotification);
		}
	}

	public void ToggleInWorldOverlay(InWorldEntityOverlayBaseUI.Type type, bool isOn)
	{
		// The indexer adds the key if it is absent, so any overlay type can be toggled without
		// earlier setup.
		inWorldOverlayToggleDict[type] = isOn;
	}

	/// <summary>
	/// victoryScore is assigned only in RegisterVictory, and only when the victory data has at
	/// least one measurement.
	/// </summary>
	public int GetVictoryScore()
	{
		return victoryScore;
	}

	public int GetVictoryTick()
	{
		return victoryTick;
	}

	public void SetVictoryTick(int victoryTick)
	{
		this.victoryTick = victoryTick;
	}

	/// <summary>
	/// Reports the win to the player manager, stamps the victory tick, computes the score and, if
	/// the local user is among the winners, records the result against the scenario, workshop map
	/// or frontier being played.
	/// </summary>
	public void RegisterVictory(Entity finalEntity = null)
	{
		Debug.LogFormat("Player[{0}].RegisterVictory()", this);

		Game.instance.playerManager.RegisterGameComplete(this, true, finalEntity);

		// Every player in team.players gets the same victory tick; without a team only this player
		// is stamped.
		if (team != null)
		{
			foreach (Player teamMate in team.players)
			{
				teamMate.SetVictoryTick(Game.instance.gameTick);
			}
		}
		else
		{
			victoryTick = Game.instance.gameTick;
		}

		// Calculate local victory score.
		bool isWinner = false;
		// isWinner is judged from the local user's view. In team mode, any win by the local
		// player's team counts; otherwise only this player being the local one counts.
		if (Game.instance.playerManager.isTeamMode)
		{
			// In Team Mode, I (and my team) represents the victor.
			if (me.team == team)
			{
				isWinner = true;
			}
		}
		else
		{
			// Else just this player is the victor.
			if (IsMe())
			{
				isWinner = true;
			}
		}

		// With no measurements the submitted value is the tick of the win, so a quicker win gives
		// a smaller number.
		int victoryScoreForUser = Game.instance.gameTick;
		Debug.LogFormat("Game.instance.victoryData.victoryMeasurements: {0}", Game.instance.victoryData.victoryMeasurements.PrintList());
		if (Game.instance.victoryData.victoryMeasurements != null)
		{
			if (Game.instance.victoryData.victoryMeasurements.Count > 0)
			{
				victoryScoreForUser = 0;

				// For this one frontier id the measured score starts from the current tick instead
				// of zero.
				if ( Game.instance.activeFrontierId == "frontier_202506")
				{
					victoryScoreForUser = Game.instance.gameTick; 
				}

				foreach (ScenarioVictoryMeasurementInfo victoryMeasurementInfo in Game.instance.victoryData.victoryMeasurements)
				{
					// Sums each measurement's score for this player.
					victoryScoreForUser += victoryMeasurementInfo.GetScore(this);
				}

				victoryScore = victoryScoreForUser;

				// The sum is inverted so a higher score gives a smaller submitted value, matching
				// the tick case. A sum of 500 becomes 2147483647 - 500 = 2147483147.
				victoryScoreForUser = int.MaxValue - victoryScoreForUser;
			}
		}

		if (isWinner)
		{
			// Only one record is made. A real scenario id comes first, then a published workshop
			// id, then an active frontier id. A game matching none of these records nothing, but
			// still emits the event below.
			if (Game.instance.scenarioData.scenarioId != ScenarioID._NO_SCENARIO 
				&& Game.instance.scenarioData.scenarioId != ScenarioID._UNASSIGNED
				&& Game.instance.scenarioData.scenarioId != ScenarioID._WORK_IN_PROGRESS
				&& Game.instance.scenarioData.scenarioId != ScenarioID._RANDOM)
			{
				// Only the scenario branch passes a medal type, derived from difficulty and the
				// current tick.
				ProjectRomeUser.me.RegisterScenarioVictory(Game.instance.scenarioData.scenarioId, 
				                                            Game.instance.scenarioData.difficulty,
				                                            victoryScoreForUser,
				                                            Game.instance.scenarioData.GetVictoryMedalType(Game.instance.scenarioData.difficulty, Game.instance.gameTick));
			}
			else if (Game.instance.publishedFileId > 0UL)
			{
				ProjectRomeUser.me.RegisterWorkshopMapVictory(Game.instance.publishedFileId,
				                                            Game.instance.scenarioData.difficulty,
				                                            victoryScoreForUser);
			}
			else if (!string.IsNullOrEmpty(Game.instance.activeFrontierId))
			{
				ProjectRomeUser.me.RegisterFrontierMapVictory(Game.instance.activeFrontierId, 
				                                            victoryScoreForUser);
			}

			// Emitted with true only for winners, while the state-change event below fires for
			// every call.
			GameEventAggregator.Emit<bool>("meGameCompleteRegistered", true);
		}

		GameEventAggregator.Emit<bool>("PLAYER_GAMEPLAY_STATE_CHANGED", false);
	}

	public void ConcedeDefeat()
	{
		// Marks the defeat as a concession before running the normal defeat path.
		didConcede = true;

		RegisterDefeat();
	}

	/// <summary>
	/// Marks this player defeated, defeats the team once nobody on it is still Active, reports to
	/// the player manager and notifies the AI and UI.
	/// </summary>
	public void RegisterDefeat(Entity finalEntity = null, Player vanquisher = null)
	{
		// Must be set before the team loop so this player no longer counts as Active there.
		gameplayState = GameplayState.Defeated;
		vanquisherPlayer = vanquisher;

		if (team != null)
		{
			// All players (on the team) must be defeated for the team to be defeated.
			bool wasTeamDefeated = true;
			// One Active teammate is enough to keep the team alive. A team where every player is
			// Defeated or in any other non-Active state is marked Defeated.
			foreach (Player teamMate in team.players)
			{
				if (teamMate.gameplayState == GameplayState.Active)
				{
					wasTeamDefeated = false;
				}
			}

			if (wasTeamDefeated)
			{
				team.gameplayState = Team.GameplayState.Defeated;
			}
		}

		// Reports completion with false, as opposed to true from RegisterVictory.
		Game.instance.playerManager.RegisterGameComplete(this, false, finalEntity);

		if (ai != null)
		{
			ai.OnPlayerDefeated();
		}

		GameEventAggregator.Emit<bool>("PLAYER_GAMEPLAY_STATE_CHANGED", false);

		// The completion event for the local user carries false, as opposed to true from a win.
		if (IsMe())
		{
			GameEventAggregator.Emit<bool>("meGameCompleteRegistered", false);
		}
	}

	/// <summary>
	/// Complete the game for this player at the given finishing position.
	/// </summary>
	public void CompleteGame(int position, Entity finalEntity = null)
	{
		Debug.Log(ReusableData.FormatString("{0}.CompleteGame() - position:{1}, finalEntity:{2}", this, position, finalEntity != null ? finalEntity.ToString() : "[null]"));

		gameCompleteData.RegisterGameComplete(position, finalEntity != null ? finalEntity.uid : -1);

		if (IsMe())
		{
			// _NO_SCENARIO games record the result but skip all local presentation.
			if (Game.instance.scenarioData.scenarioId == ScenarioID._NO_SCENARIO)
			{
				// Simulator - do nothing.
			}
			else
			{
				// A player who is not Defeated at this point takes the winning path below.
				if (gameplayState == GameplayState.Defeated)
				{
					// I have been defeated.
					if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
					{						
						// Networked games set speed 0 and hand over to the game UI. Offline games
						// set speed 1 and open the failure window.
						CoreManager.instance.SetGameSpeed(0, true);

						GameUI.instance.OnGameComplete();
					}
					else
					{
						CoreManager.instance.SetGameSpeed(1, false);

						WindowManager.instance.OpenWindowOverlay<GameFailedWindow>();
					}
				}
				else
				{
					// I have won.
					foreach (Unit unit in units)
					{
						unit.OnGameComplete();
					}

					if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
					{
						CoreManager.instance.SetGameSpeed(0, true);

						// The camera focuses on the final entity if one is given, otherwise on the
						// local player's headquarters.
						CameraManager.instance.OnGameComplete(finalEntity != null ? finalEntity : me.headquarters);

						InputManager.instance.OnGameComplete();

						GameUI.instance.OnGameComplete();
					}
					else
					{
						CoreManager.instance.SetGameSpeed(1, false);

						CameraManager.instance.OnGameComplete(finalEntity != null ? finalEntity : me.headquarters);

						InputManager.instance.OnGameComplete();

						GameUI.instance.OnGameComplete();
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks an incomplete tutorial as complete (without play). Rechecks victory for completed tutorial.
	/// </summary>
	public void CompleteTutorial()
	{
		// The flag is set before the recheck so the tutorial victory condition can see it.
		hasCompletedTutorial = true;

		Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Tutorial_Complete);
	}

	/// <summary>
	/// Tracks blocked units by uid in a set, so repeated reports for one unit count once and
	/// unblocking an unknown unit changes nothing.
	/// </summary>
	public void UpdateBlockedRoad(Unit unit, bool isBlocked)
	{
		if (isBlocked)
		{
			blockedRoadsUnitUIdsHash.Add(unit.uid);
		}

		if (!isBlocked)
		{
			blockedRoadsUnitUIdsHash.Remove(unit.uid);
		}

		// The current count is taken from the set, and the peak is kept for the whole game.
		blockedRoadsCount = blockedRoadsUnitUIdsHash.Count;
		if (blockedRoadsCount > maxBlockedRoadsCount)
		{
			maxBlockedRoadsCount = blockedRoadsCount;
		}

		// The blocked-roads advice is rechecked on every change, and the local UI is told
		// afterwards.
		CheckAdvice(AdviceType.CHECK_BLOCKED_ROADS);

		if (IsMe())
		{
			GameEventAggregator.Emit("meBlockedRoadsChanged");
		}
	}

	public void RecordProductionItemArrival(BuildingItemArrivalRecord buildingItemArrivalRecord)
	{
		// Used for Player.globalProductionItemJourneyTimeFactor.

		recentBuildingItemArrivalRecords.Enqueue(buildingItemArrivalRecord);

		// The flag passed to the UI is true when this arrival was not in time, meaning its factor
		// is 1 or more.
		bool isShortDeliveryNotification = true;

		if (buildingItemArrivalRecord.journeyTimeFactor < 1f)
		{
			// The running in-time count must stay in step with the queue;
			// CheckOldProductionItemArrivalRecords decrements it when in-time records expire.
			recentProductionItemArrivalInTimeCount++;

			isShortDeliveryNotification = false;
		}

		int totalCount = recentBuildingItemArrivalRecords.Count;
		if (totalCount > 0)
		{
			// The factor is the share of recent arrivals that were in time. Three in-time arrivals
			// out of four give 0.75.
			globalProductionItemJourneyTimeFactor = recentProductionItemArrivalInTimeCount / (float)totalCount;
		}
		else
		{
			globalProductionItemJourneyTimeFactor = 1;
		}
		
		if (IsMe())
		{
			GameEventAggregator.Emit<bool>("meColonyStatsGlobalProductionItemJourneyTimeChanged", isShortDeliveryNotification);
		}
	}
	
	/// <summary>
	/// Drops records older than 12600 ticks and recomputes the in-time ratio, falling back to 1
	/// when no records remain.
	/// </summary>
	private void CheckOldProductionItemArrivalRecords()
	{
		int currentTime = Game.instance.gameTick;

		// Records are enqueued as they arrive, so the oldest sits at the front. The loop stops at
		// the first record still inside the window.
		while (recentBuildingItemArrivalRecords.Count > 0)
		{
			BuildingItemArrivalRecord oldestRecord = recentBuildingItemArrivalRecords.Peek();

			if (currentTime - oldestRecord.arrivalTick > 12600)
			{
				// A record leaving the window that was counted as in time is subtracted, keeping
				// the count equal to the in-time records left in the queue.
				if (oldestRecord.journeyTimeFactor < 1)
				{
					recentProductionItemArrivalInTimeCount--;
				}

				recentBuildingItemArrivalRecords.Dequeue();
			}
			else
			{
				break;
			}
		}

		int totalCount = recentBuildingItemArrivalRecords.Count;
		if (totalCount > 0)
		{
			globalProductionItemJourneyTimeFactor = recentProductionItemArrivalInTimeCount / (float)totalCount;
		}
		else
		{
			globalProductionItemJourneyTimeFactor = 1;
		}

		if (IsMe())
		{
			GameEventAggregator.Emit("meColonyStatsGlobalProductionItemJourneyTimeChanged");
		}
	}

	/// <summary>
	/// Averages productivity over working buildings, totals their weighted output, keeps the
	/// running and peak figures, records history at intervals and reschedules itself.
	/// </summary>
	private void CalculateGlobalProductivity()
	{
		float globalProductivitySum = 0;
		globalResourceProductionRate = 0;
		int validBuildingProductionDatasCount = 0;

		int i = buildingProductionDatas.Count;
		while (i-- > 0)
		{
			BuildingProductionData buildingProductionData = buildingProductionDatas[i];
			
			// Only enabled buildings that are finished and whose worker has arrived are counted;
			// all others are left out of both the sum and the average.
			if (buildingProductionData.isEnabled && !buildingProductionData.building.IsUnderConstruction() && buildingProductionData.building.hasWorkerUnitArrived)
			{
				float productivity = buildingProductionData.GetProductivityFactor(ItemStatsMode.LAST_DAY);
				globalProductivitySum += productivity;

				foreach (float optimalProductionRate in buildingProductionData.optimalItemProductionRates.Values)
				{
					// Each optimal rate is scaled by productivity. Rates of 2 and 3 at 0.5
					// productivity add 2.5.
					globalResourceProductionRate += optimalProductionRate * productivity;
				}

				validBuildingProductionDatasCount++;
			}
		}

		if (validBuildingProductionDatasCount == 0)
		{
			globalProductivity = 0;
		}
		else
		{
			// Buildings at 0.5 and 1.0 give 0.75. With no qualifying buildings the result is 0,
			// avoiding a division by zero.
			globalProductivity = globalProductivitySum / validBuildingProductionDatasCount;
		}

		// Sum and count of every sample, kept so a whole-game average can be taken from them.
		wholeGameGlobalProductivityValue += globalProductivity;
		wholeGameGlobalProductivityCount++;

		if (globalResourceProductionRate > highestGlobalResourceProductionRate)
		{
			highestGlobalResourceProductionRate = globalResourceProductionRate;
		}

		// Ratio Record.
		if (Game.instance.gameTick - lastGlobalProductivityCheckTick >= CASH_MONEY_RECORDS_PROCESS_INTERVAL)
		{
			globalProductivityHistory.Add(globalProductivity);
			lastGlobalProductivityCheckTick = Game.instance.gameTick;
		}

		if (IsMe())
		{
			GameEventAggregator.Emit("meColonyStatsProductivityChanged");
		}

		// Set next check.
		Game.instance.MarkNextPlayerTimestamp(this, Game.instance.gameTick + CALCULATE_GLOBAL_PRODUCTIVITY_PROCESS_INTERVAL, (int)Game.NextPlayerTimestampIntervals.CALCULATE_GLOBAL_PRODUCTIVITY);

		// Pruning the arrival records here ties their expiry to the productivity schedule.
		CheckOldProductionItemArrivalRecords();
	}

	/// <summary>
	/// Records the income rate, tells the local UI and reschedules itself on the cash-money
	/// interval.
	/// </summary>
	private void ProcessCashMoneyRecords()
	{
		// Calculate Cash Money Income Rate
		cashMoneyData.RecordIncomeRate();

		if (IsMe())
		{
			GameEventAggregator.Emit("meCashMoneyIncomeRate");
		}

		// Set next check.
		Game.instance.MarkNextPlayerTimestamp(this, Game.instance.gameTick + CASH_MONEY_RECORDS_PROCESS_INTERVAL, (int)Game.NextPlayerTimestampIntervals.CASH_MONEY_RECORDS);
	}

	private void InitiateAdvice()
	{
		// Creates the queue that CheckNextAdvice cycles through. It must run before
		// CheckNextAdvice, because dequeuing from an empty or missing queue throws.
		adviceTypeQueue = new Queue<AdviceType>();

		// Check once only ASAP.
		adviceTypeQueue.Enqueue(AdviceType.BUILDING_UNCONNECTED);
		adviceTypeQueue.Enqueue(AdviceType.TREE_COUNT);
		adviceTypeQueue.Enqueue(AdviceType.FORESTRY_NO_TILES);

		// Check some adviceTypes ASAP.
		CheckAdvice(AdviceType.NO_LUMBERJACK);
		if (Game.instance.isTerritoryEnabled)
		{
			CheckAdvice(AdviceType.NO_WATCHTOWER);
		}
		
		CheckAdvice(AdviceType.NO_WORKSHOP);

		CheckAdvice(AdviceType.NO_RESIDENCES);

		CheckAdvice(AdviceType.FIND_IRON_ORE);

		CheckAdvice(AdviceType.BUILD_HARBOUR);

		if (Game.instance.isMarketEnabled)
		{
			CheckAdvice(AdviceType.BUILD_SPACE_PORT);
		}
	}

	/// <summary>
	/// Checks the advice type at the front of the queue and moves it to the back. With a queue of
	/// A, B, C, it checks A and leaves B, C, A.
	/// </summary>
	private void CheckNextAdvice()
	{
		// Check ONE advice at a time according to a queue.
		AdviceType adviceType = adviceTypeQueue.Dequeue();

		// Remember to call this before you 'Enqueue()' or you will re-call the same advice.
		CheckAdvice(adviceType);

		// Putting the type back keeps the rotation going; the queue never shrinks.
		adviceTypeQueue.Enqueue(adviceType);

		// Set next check.
		Game.instance.MarkNextPlayerTimestamp(this, Game.instance.gameTick + 60, (int)Game.NextPlayerTimestampIntervals.ADVICE);
	}

	/// <summary>
	/// Checks one advice type straight away, outside the queue, without changing the rotation or
	/// the schedule.
	/// </summary>
	public void ForceCheckAdvice(AdviceType adviceType)
	{
		CheckAdvice(adviceType);
	}
}
