/*
 * Keeps one player's per-building, per-entity and per-priority bookkeeping in step as game events
 * arrive, and answers queries about it. The building callbacks update the upgrade, construction
 * and age indexes, then send advice checks, UI refreshes and AI hooks. Most advice and UI notices
 * fire only when IsMe() is true. Each priority set is stored twice: as a dictionary from type to
 * rank, and as a list ordered by rank. The list is rebuilt from the dictionary on demand. The
 * Change* methods edit the list and then rebuild the dictionary, so after any change each rank
 * equals the type's index in the list. Item production records keep counts, first-production ticks
 * and has-produced flags. These drive advice, achievements and events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*
 * The player class contains all necessary data on a per-player basis, from e.g. score, inventory, buildings and population.
*/

public partial class Player : ISerialisable {
	#region Buildings
	/// <summary>
	/// Handles a finished upgrade, when building.age already holds the new age. The age indexes are
	/// moved from ToPreviousAge() to the current age, so calling this before the age is set would
	/// move the building the wrong way.
	/// </summary>
	public void OnBuildingUpgradeComplete (Building building) {
		// Takes the building out of the in-progress upgrade index for its type. The lookup throws
		// KeyNotFoundException if that type has no entry.
		this.buildingsUpgradeDict[building.typeId].Remove(building);

		// The building's count moves from the age it came from to its new age; the lists below
		// move it from the old age to the new one.
		this.ageBuildingCountDict[building.age.ToPreviousAge()][building.typeId]--;
		this.ageBuildingCountDict[building.age][building.typeId]++;

		// Same move as the counts above, but for the per-age lists of actual building instances,
		// so counts and lists stay consistent.
		this.ageBuildingsDict[building.age.ToPreviousAge()][building.typeId].Remove(building);
		this.ageBuildingsDict[building.age][building.typeId].Add(building);

		// The upgrade event is for the local player's UI only; other players skip it but still get
		// the advice checks and AI hook below.
		if (this.IsMe()) {
			GameEventAggregator.Emit("meBuildingUpgraded", building);
		}

		if (building.typeId == BuildingID.Residence) {
			this.CheckAdvice(AdviceType.UPGRADE_RESIDENCE);

			// Each tutorial overlay is shown at most once per player, tracked by its own flag, and
			// only in SCENARIO_B.
			if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_B && this.hasShownOverlayResidenceUpgraded == false) {
				GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_ResidenceUpgraded);
				this.hasShownOverlayResidenceUpgraded = true;
            }
		} else if (building.typeId == BuildingID.Workshop) {
			this.CheckAdvice(AdviceType.UPGRADE_WORKSHOP);
		} else if (building.typeId == BuildingID.Surface_Mine) {
			if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_B && this.hasShownOverlaySurfaceMineUpgraded == false) {
				GameUI.instance.ShowTutorialOverlay(TutorialDialogueID._Overlay_SurfaceMineUpgraded);
				this.hasShownOverlaySurfaceMineUpgraded = true;
			}
		}

		// The idle-workshop alert is refreshed after every upgrade, whatever the building type.
		GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();

		// The AI hook runs last, after all player-side bookkeeping for this upgrade is done.
		if (this.ai2 != null) {
			this.ai2.OnBuildingUpgradeComplete(building);
		}
	}

	/// <summary>
	/// Handles a finished construction. A building whose typeId is None skips the
	/// construction-index and counter updates and the victory recheck. It still gets the transport,
	/// event, advice and callback steps.
	/// </summary>
	public void OnBuildingConstructionComplete (Building building) {
		// buildingsUnderConstructionCount is only decremented here, paired with removal from the
		// per-type construction index.
		if (building.typeId != BuildingID.None) {
			this.buildingsConstructionDict[building.typeId].Remove(building);
			this.buildingsUnderConstructionCount--;
			
			Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Construct_Building);
		}

		// A finished transport building can open new delivery routes, so every item demand is
		// re-evaluated.
		if (building.IsTransportBuilding()) {
			this.RecheckAllItemDemands();
		}

		GameEventAggregator.Emit("meBuildingConstructionComplete", building);

		this.CheckAdviceAndAlerts(building);

		// The optional callback fires after the advice and AI handling in CheckAdviceAndAlerts.
		if (onBuildingConstructionCompleted != null) {
			onBuildingConstructionCompleted(building);
		}
	}

	/// <summary>
	/// Runs when deconstruction starts, and does all its work only for the local player. For a
	/// military building it re-evaluates nearby tiles and removes the building's uid from the
	/// military ban sets within the minimum-distance square.
	/// </summary>
	public void OnDeconstructionStarted (Building building) {
		if (this.IsMe()) {
			if (building.militaryData != null) {
				// The minimum distance is rounded up, so the scan covers every tile that could
				// fall inside it. For example, 2.3 becomes 3, and the loops below visit a 7 by 7
				// square of 49 tiles centred on the core coordinate.
				int range = Mathf.CeilToInt(Game.instance.codex.globalInfo.militaryBuildingMinimumDistanceFixedAmount);
				FloorIntVector2 coreCoord = building.militaryData.coreLayer.coord;

				// Both axes run from -range to +range inclusive, giving (2*range+1) squared tiles.
				for (int x = -range; x <= range; x++) {
					for (int y = -range; y <= range; y++) {
						FloorIntVector2 checkCoord = coreCoord + new FloorIntVector2(x, y);
						this.RecheckTileForMilitaryAvailability(checkCoord);

						HashSet<int> bannedBuildingUids;
						if (this.bannedMilitaryCoordBuildingUIdDict.TryGetValue(checkCoord, out bannedBuildingUids)) {
							// Remove returns false when this building had not banned the tile, and
							// then the set is left untouched.
							if (bannedBuildingUids.Remove(building.uid)) {
								// Once no building bans the coordinate, its entry is dropped so
								// the dictionary holds no empty sets.
								if (bannedBuildingUids.Count == 0) {
									this.bannedMilitaryCoordBuildingUIdDict.Remove(checkCoord);
                                }
                            }
						}
					}
				}
			}
			
			// Losing a workshop can change whether any workshop is idle.
			if (building.typeId == BuildingID.Workshop) {
				GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();
			}

			Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Construct_Building);

			GameEventAggregator.Emit("meBuildingDeconstructionStarted", building);
		}
	}

	/// <summary>
	/// Runs the per-type advice checks after a building completes, refreshes the research alert and
	/// forwards to the AI. The AI is notified on both paths, so callers should not notify it again.
	/// </summary>
	public void CheckAdviceAndAlerts (Building building) {
		// Advice and alerts are only for the local player. Other players only pass on the AI
		// notification.
		if (!this.IsMe()) {
			if (this.ai2 != null) {
				this.ai2.OnBuildingConstructionComplete(building);
			}
			return;
		}

		// Each type checks the advice that its absence or upgrade state could have triggered.
		// Types not listed here run no advice check.
		if (building.typeId == BuildingID.Lumberjack_Hut) {
			this.CheckAdvice(AdviceType.NO_LUMBERJACK);
			this.CheckAdvice(AdviceType.CHECK_PRIORTY_LUMBERJACK);
		} else if (building.typeId == BuildingID.Watchtower) {
			this.CheckAdvice(AdviceType.NO_WATCHTOWER);
		} else if (building.typeId == BuildingID.Workshop) {
			this.CheckAdvice(AdviceType.NO_WORKSHOP);
			this.CheckAdvice(AdviceType.UPGRADE_WORKSHOP);
		} else if (building.typeId == BuildingID.Residence) {
			this.CheckAdvice(AdviceType.NO_RESIDENCES);
			this.CheckAdvice(AdviceType.UPGRADE_RESIDENCE);
		} else if (building.typeId == BuildingID.Well) {
			this.CheckAdvice(AdviceType.NO_WELL);
		} else if (building.typeId == BuildingID.Blast_Furnace) {
			this.CheckAdvice(AdviceType.BUILD_BLAST_FURNACE);
			this.CheckAdvice(AdviceType.CREATE_FUEL);
		} else if (building.typeId == BuildingID.Harbour) {
			this.CheckAdvice(AdviceType.BUILD_HARBOUR);
		} else if (building.typeId == BuildingID.Space_Port) {
			this.CheckAdvice(AdviceType.BUILD_SPACE_PORT);
		}

		// Research buildings affect the idle-workshop alert, which is refreshed here as well as in
		// the upgrade and deconstruction paths.
		if (building.typeId.IsResearchBuilding()) {
			GameUI.instance.notificationsPanelUI.RefreshIdleWorkshopAlert();
		}

		if (this.ai2 != null) {
			this.ai2.OnBuildingConstructionComplete(building);
		}
	}

	/// <summary>
	/// Counts with a linear scan over all buildings, walking backwards. Returns 0 when none match.
	/// </summary>
	public int GetAmountOfBuildingsByType (BuildingID typeId) {
		int result = 0;
		int i = this.buildings.Count;

		while (i-- > 0) {
			if (this.buildings[i].typeId == typeId) {
				result++;
			}
		}

		return result;
	}

	/// <summary>
	/// Appends matches to the caller's list without clearing it, so repeated calls accumulate. The
	/// cast throws InvalidCastException if a matching building is not a T.
	/// </summary>
	public void GetBuildingsByType<T> (BuildingID typeId, List<T> matchList) where T : Building {
		for (int i = 0, count = this.buildings.Count; i < count; i++) {
			Building building = this.buildings[i];

			if (building.typeId == typeId) {
				// Throws if the building is not actually a T, so T must match the runtime class
				// used for this type.
				matchList.Add((T) building);
			}
		}
	}

	/// <summary>
	/// Same as the overload above, but also requires an exact age match. Buildings of that type at
	/// other ages are skipped.
	/// </summary>
	public void GetBuildingsByType<T> (BuildingID typeId, Age age, List<T> matchList) where T : Building {
		for (int i = 0, count = this.buildings.Count; i < count; i++) {
			Building building = this.buildings[i];

			if (building.typeId == typeId && building.age == age) {
				matchList.Add((T) building);
			}
		}
	}

	/// <summary>
	/// Appends every building whose type gives a proximity boost. The caller's list is not cleared
	/// first.
	/// </summary>
	public void GetProximityBoostBuildings (List<Building> matchList) {
		for (int i = 0, count = this.buildings.Count; i < count; i++) {
			Building building = this.buildings[i];

			if (building.typeId.DoesGiveProximityBoost()) {
				matchList.Add(building);
			}
		}
	}

	/// <summary>
	/// Appends every storage building. The caller owns and clears the list.
	/// </summary>
	public void GetStorageBuildings (List<Building> matchList) {
		for (int i = 0, count = this.buildings.Count; i < count; i++) {
			Building building = this.buildings[i];

			if (building.IsStorageBuilding()) {
				matchList.Add(building);
			}
		}
	}
	#endregion

	#region Entities
	/// <summary>
	/// Registers the flag. Item demands are rechecked only for a newly created flag, not when flags
	/// are added back in another way.
	/// </summary>
	public void OnAddFlag (Flag flag, bool isOnCreation) {
		this.flags.Add(flag);

		if (isOnCreation == true) {
			RecheckAllItemDemands();
		}
	}

	/// <summary>
	/// After the flag goes, each building that owned it rebuilds its transport connections, and
	/// only then are demands rechecked, so the recheck sees the new connections.
	/// </summary>
	public void OnDestroyFlag (Flag flag) {
		this.flags.Remove(flag);

		// Walks backwards by index, so the loop runs over the ownerBuildings count taken at the
		// start.
		int i = flag.ownerBuildings.Count;

		while (i-- > 0) {
			flag.ownerBuildings[i].ReassignTransportConnections();
		}

		this.RecheckAllItemDemands();
	}
	
	/// <summary>
	/// Carriers are also tracked in their own list for quick access, alongside the full unit list.
	/// </summary>
	public void AddUnit (Unit unit) {
		this.units.Add(unit);

		if (unit.typeId == UnitID.CARRIER) {
			this.carrierUnits.Add(unit);
		}
	}

	public void OnDestroyUnit (Unit unit) {
		this.units.Remove(unit);
	}

	public void AddUnitDemand (UnitDemand unitDemand) {
		this.unitDemands.Add(unitDemand);
	}

	public void RemoveUnitDemand (UnitDemand unitDemand) {
		this.unitDemands.Remove(unitDemand);
	}

	/// <summary>
	/// Returns the live internal list, so changes made by the caller affect the player's demand
	/// tracking.
	/// </summary>
	public List<UnitDemand> GetUnitDemands () {
		return this.unitDemands;
	}
	#endregion

	#region Building Construction Priorities
	/// <summary>
	/// Moves one building type to a new rank in the construction priority order. For example,
	/// [A,B,C,D] moving C to 0 removes C to give [A,B,D], inserts it to give [C,A,B,D], and
	/// rebuilds ranks C=0, A=1, B=2, D=3. A type not yet in the list is simply inserted.
	/// </summary>
	public void ChangeBuildingConstructionPriority (BuildingID buildingTypeId, int newIndex) {
		// Called for its side effect: the ordered list must be filled from the dictionary before
		// it is edited, or the rebuild below would drop every other type.
		this.GetOrderedBuildingConstructionPrioritiesList();

		int i = 0;

		// Only the first match is removed. The list holds each type once because it is built from
		// dictionary keys.
		for (int max = this.orderedBuildingConstructionPriorities.Count; i < max; i++) {
			if ( this.orderedBuildingConstructionPriorities[i] == buildingTypeId ) {
				this.orderedBuildingConstructionPriorities.RemoveAt(i);
				break;
			}
		}

		// The index is clamped after removal, so any value past the end appends. For example, 10
		// on a three-item list becomes 3.
		if (newIndex < 0) {
			newIndex = 0;
		} else if ( newIndex > this.orderedBuildingConstructionPriorities.Count ) {
			newIndex = this.orderedBuildingConstructionPriorities.Count;
		}

		this.orderedBuildingConstructionPriorities.Insert(newIndex, buildingTypeId);

		// The rank dictionary is rebuilt from scratch, so each rank equals the type's index in the
		// list and ranks run 0 to Count-1 with no gaps.
		this.buildingConstructionPriorityDict.Clear();

		i = 0;

		for (int max = this.orderedBuildingConstructionPriorities.Count; i < max; i++) {
			this.buildingConstructionPriorityDict.Add(this.orderedBuildingConstructionPriorities[i], i);
		}
	}

	/// <summary>
	/// Builds the ordered list lazily when it is empty and returns the live list. If the dictionary
	/// is also empty, the list stays empty and the rebuild is tried again on each call.
	/// </summary>
	public List<BuildingID> GetOrderedBuildingConstructionPrioritiesList () {
		if (this.orderedBuildingConstructionPriorities.Count == 0) {
			this.CreateOrderedBuildingConstructionPrioritiesList();
		}

		return this.orderedBuildingConstructionPriorities;
	}

	/// <summary>
	/// Copies the rank dictionary into pairs, sorts them by rank in ascending order (lowest rank
	/// first), and refills the shared ordered list with the keys.
	/// </summary>
	private void CreateOrderedBuildingConstructionPrioritiesList () {
		List<KeyValuePair<BuildingID, int>> tempList = new List<KeyValuePair<BuildingID, int>>();

		foreach (KeyValuePair<BuildingID, int> pair in this.buildingConstructionPriorityDict) {
			tempList.Add(pair);
		}

		// List.Sort is not stable, so types with equal ranks come out in no fixed order.
		tempList.Sort(
			delegate (KeyValuePair<BuildingID, int> entry1, KeyValuePair<BuildingID, int> entry2) {
				return entry1.Value.CompareTo(entry2.Value);
			}
		);

		this.orderedBuildingConstructionPriorities.Clear();

		for (int i = 0; i < tempList.Count; i++) {
			this.orderedBuildingConstructionPriorities.Add(tempList[i].Key);
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException for a type with no rank. There is no default, unlike the
	/// consumption lookups below.
	/// </summary>
	public int GetBuildingConstructionPriority (BuildingID buildingGroupId) {
		return this.buildingConstructionPriorityDict[buildingGroupId];
	}
	#endregion

	#region Item Transport Priorities
	/// <summary>
	/// Same remove, clamp, insert and rebuild sequence as ChangeBuildingConstructionPriority,
	/// applied to item transport order. Afterwards each item's rank is its list index.
	/// </summary>
	public void ChangeItemTransportPriority (ItemID itemTypeId, int newIndex) {
		this.GetOrderedItemTransportPrioritiesList();

		int i = 0;

		for (int max = this.orderedItemTransportPriorities.Count; i < max; i++) {
			if ( this.orderedItemTransportPriorities[i] == itemTypeId ) {
				this.orderedItemTransportPriorities.RemoveAt(i);
				break;
			}
		}

		if (newIndex < 0) {
			newIndex = 0;
		} else if ( newIndex > this.orderedItemTransportPriorities.Count ) {
			newIndex = this.orderedItemTransportPriorities.Count;
		}

		this.orderedItemTransportPriorities.Insert(newIndex, itemTypeId);

		this.itemTransportPriorities.Clear();

		i = 0;

		for (int max = this.orderedItemTransportPriorities.Count; i < max; i++) {
			this.itemTransportPriorities.Add(this.orderedItemTransportPriorities[i], i);
		}
	}

	/// <summary>
	/// Builds the ordered transport list from the rank dictionary when it is empty, then returns
	/// the live list.
	/// </summary>
	public List<ItemID> GetOrderedItemTransportPrioritiesList () {
		if (this.orderedItemTransportPriorities.Count == 0) {
			this.CreateOrderedItemTransportPrioritiesList();
		}

		return this.orderedItemTransportPriorities;
	}

	/// <summary>
	/// Sorts the transport ranks in ascending order and refills the existing ordered list in place,
	/// so references held by callers stay valid.
	/// </summary>
	private void CreateOrderedItemTransportPrioritiesList () {
		List<KeyValuePair<ItemID, int>> tempList = new List<KeyValuePair<ItemID, int>>();

		foreach (KeyValuePair<ItemID, int> pair in this.itemTransportPriorities) {
			tempList.Add(pair);
		}

		tempList.Sort(
			delegate (KeyValuePair<ItemID, int> entry1, KeyValuePair<ItemID, int> entry2) {
				return entry1.Value.CompareTo(entry2.Value);
			}
		);

		this.orderedItemTransportPriorities.Clear();

		for (int i = 0; i < tempList.Count; i++) {
			this.orderedItemTransportPriorities.Add(tempList[i].Key);
		}
	}
	#endregion

	#region Item Production Records
	/// <summary>
	/// Returns false both when the item has never been recorded and when its flag is stored as
	/// false.
	/// </summary>
	public bool HasProducedItem (ItemID itemTypeId) {
		bool result;

		if (this.itemHasProducedDict.TryGetValue(itemTypeId, out result) == true && result == true) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Same rule as HasProducedItem, keyed by item category instead of item type.
	/// </summary>
	public bool HasProducedItemByCategory (Item.Category itemCategory) {
		bool result;

		if (this.itemCategoryHasProducedDict.TryGetValue(itemCategory, out result) == true && result == true) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Records one produced item. It bumps the per-item and overall totals and sets the
	/// first-production tick. The first time an item type or category is seen, it also raises
	/// flags, events, advice, AI hooks and achievements.
	/// </summary>
	public void RecordItemProduction (ItemID itemTypeId, Item.Category itemCategory, Unit unit, Building building) {
		int _Value;

		// TryGetValue leaves _Value at 0 for a new key, so the first production stores 1.
		itemTotalProducedDict.TryGetValue(itemTypeId, out _Value);

		itemTotalProducedDict[itemTypeId] = _Value + 1;

		// The first tick is set only for production at a real building. Production with no
		// building leaves it unset, so a later production at a building can still set it.
		if (!itemFirstProducedTickDict.ContainsKey(itemTypeId))
		{
			if (building != null && building.typeId != BuildingID.None)
			{
				itemFirstProducedTickDict[itemTypeId] = Game.instance.gameTick;
			}
		}

		totalItemsProduced += 1;

		bool itemHasProduced;

		// Runs once per item type: a missing entry or a false flag both count as not yet produced,
		// and the flag is set before the notices are raised.
		if (this.itemHasProducedDict.TryGetValue(itemTypeId, out itemHasProduced) == false || itemHasProduced == false) {
			this.itemHasProducedDict[itemTypeId] = true;

			if (IsMe()) {
				GameEventAggregator.Emit<ItemID>("meItemHasProducedChanged", itemTypeId);
			}

			if (unit != null) {
				this.CreateFirstResourceGeneratedNotification(itemTypeId, unit);
			}

			// These advice checks depend on which items exist, so they are rechecked only when a
			// new item type first appears.
			this.CheckAdvice(AdviceType.MINE_IRON_ORE);
			this.CheckAdvice(AdviceType.MINE_COAL);
			this.CheckAdvice(AdviceType.GENERATE_IRON);
			this.CheckAdvice(AdviceType.GENERATE_ENERGY_L2);
			this.CheckAdvice(AdviceType.CREATE_FUEL);

			if (this.ai != null) {
				this.ai.OnItemProductionRecorded(itemTypeId);
			}

			// Achievements are registered only for the local player's user.
			if (this.IsMe()) {
				// Achievements
				if (itemTypeId == ItemID.ENERGY_L2) {
					ProjectRomeUser.me.RegisterAchievement(AchievementID.FIRST_ENERGY_L2);
				} else if (itemTypeId == ItemID.ENERGY_L3) {
					ProjectRomeUser.me.RegisterAchievement(AchievementID.FIRST_ENERGY_L3);
				}
			}
		} else if (this.IsMe() && itemTypeId == ItemID.ENERGY_L1 && this.hasProducedEnergyL1AtHouseYet == false && building != null && building.typeId == BuildingID.Residence) {
			// Achievement
			ProjectRomeUser.me.RegisterAchievement(AchievementID.FIRST_ENERGY_L1);
			// The flag stops the ENERGY_L1 residence achievement from being registered more than
			// once.
			this.hasProducedEnergyL1AtHouseYet = true;
		}

		bool itemCategoryHasProduced;

		// Category flags are tracked separately from item flags. An item already produced can
		// still be the first of its category here, and the reverse.
		if (this.itemCategoryHasProducedDict.TryGetValue(itemCategory, out itemCategoryHasProduced) == false || itemCategoryHasProduced == false) {
			this.itemCategoryHasProducedDict[itemCategory] = true;

			if (this.IsMe()) {
				GameEventAggregator.Emit<Item.Category>("meItemCategoryHasProducedChanged", itemCategory);
			}
		}
	}
	#endregion

	#region Single Building Prioritisation
	/// <summary>
	/// Queues a prioritisation command that is not yet applied, creating the list on first use.
	/// IsPreparedPrioritisedBuilding reads this queue so the UI can show the pending state.
	/// </summary>
	public void AddPreparedChangePrioritisationCommand (ChangeBuildingPrioritisationUserCommand cmd) {
		if (this.mpPreparedPrioritisationStateCommands == null) {
			this.mpPreparedPrioritisationStateCommands = new List<ChangeBuildingPrioritisationUserCommand>();
		}

		this.mpPreparedPrioritisationStateCommands.Add(cmd);

		if (this.IsMe()) {
			GameEventAggregator.Emit("mePrioritisedBuildingsChanged");
		}
	}

	public void RemovePreparedChangePrioritisationCommand (ChangeBuildingPrioritisationUserCommand cmd) {
		this.mpPreparedPrioritisationStateCommands.Remove(cmd);

		if (this.IsMe()) {
			GameEventAggregator.Emit("mePrioritisedBuildingsChanged");
		}
	}
	#endregion
	
	#region Single Building Prioritisation
	/// <summary>
	/// Reports the state the building will have: the most recent queued command for its uid wins,
	/// because the scan runs from newest to oldest. With no queued command, it falls back to the
	/// applied state.
	/// </summary>
	public bool IsPreparedPrioritisedBuilding (Building building) {
		if (this.mpPreparedPrioritisationStateCommands != null && this.mpPreparedPrioritisationStateCommands.Count > 0) {
			int i = this.mpPreparedPrioritisationStateCommands.Count;

			while (i-- > 0) {
				ChangeBuildingPrioritisationUserCommand cmd = this.mpPreparedPrioritisationStateCommands[i];

				if (cmd.buildingUId == building.uid) {
					return cmd.isOn;
				}
			}
		}

		// Reached when nothing is queued or no command targets this building.
		return this.IsPrioritisedBuilding(building);
	}

	/// <summary>
	/// At most one building per type is prioritised. Any current holder is demoted first, which
	/// also emits its own change event.
	/// </summary>
	public void PrioritiseBuilding (Building building) {
		Building prioritisedBuilding;

		// If the same building is already prioritised, it is demoted and then promoted again, so
		// it gets both callbacks.
		if (this.prioritisedBuildingDict.TryGetValue(building.typeId, out prioritisedBuilding) == true) {
			this.DeprioritiseBuilding(prioritisedBuilding);
		}

		this.prioritisedBuildingDict[building.typeId] = building;

		building.OnPrioritisationChanged(true);

		if (this.IsMe()) {
			GameEventAggregator.Emit("mePrioritisedBuildingsChanged");
		}
	}
	
	/// <summary>
	/// Notifies the building, then removes the prioritised entry for its type.
	/// </summary>
	public void DeprioritiseBuilding (Building building) {
		building.OnPrioritisationChanged(false);

		this.prioritisedBuildingDict.Remove(building.typeId);

		if (this.IsMe()) {
			GameEventAggregator.Emit("mePrioritisedBuildingsChanged");
		}
	}

	/// <summary>
	/// True only if this exact instance is the one stored for its type. Another building of the
	/// same type gives false.
	/// </summary>
	public bool IsPrioritisedBuilding (Building building) {
		Building prioritisedBuilding;

		return this.prioritisedBuildingDict.TryGetValue(building.typeId, out prioritisedBuilding) == true && prioritisedBuilding == building;
	}
	#endregion

	#region Item Consumption Priorities
	/// <summary>
	/// Moves a source type within one item's consumption order, then rebuilds that item's rank
	/// dictionary from list indexes. The item must already have an entry in the rank dictionary.
	/// Otherwise the getter returns null without creating a list, and the indexing below throws.
	/// </summary>
	public void ChangeItemConsumptionPriority (ItemID itemTypeId, ItemDemandBase.SourceType sourceType, int newIndex) {
		this.GetOrderedItemConsumptionSourceTypePrioritiesList(itemTypeId);

		int i = 0;

		// The nested lookup is repeated on each use. The list is the same object throughout,
		// because the getter above has already created it.
		for (int max = this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].Count; i < max; i++) {
			if ( this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId][i] == sourceType ) {
				this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].RemoveAt(i);
				break;
			}
		}

		if (newIndex < 0) {
			newIndex = 0;
		} else if ( newIndex > this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].Count ) {
			newIndex = this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].Count;
		}

		this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].Insert(newIndex, sourceType);

		// Clears and refills the existing inner dictionary in place, rather than replacing it, so
		// other references to it stay in step.
		this.itemConsumptionSourceTypePrioritiesDict[itemTypeId].Clear();

		i = 0;

		for (int max = this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].Count; i < max; i++) {
			this.itemConsumptionSourceTypePrioritiesDict[itemTypeId].Add(this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId][i], i);
		}
	}

	/// <summary>
	/// Category-level version of the source-type reorder. Same remove, clamp, insert and rebuild
	/// steps, and the category must already have a rank dictionary.
	/// </summary>
	public void ChangeItemConsumptionPriority (Item.Category itemCategory, ItemDemandBase.SourceType sourceType, int newIndex) {
		// Called for its side effect: the ordered category list is built first if it is missing
		// or empty.
		this.GetOrderedItemCategoryConsumptionPrioritiesList(itemCategory);

		int i = 0;

		for (int max = this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Count; i < max; i++) {
			if ( this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory][i] == sourceType ) {
				this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].RemoveAt(i);
				break;
			}
		}

		if (newIndex < 0) {
			newIndex = 0;
		} else if ( newIndex > this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Count ) {
			newIndex = this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Count;
		}

		this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Insert(newIndex, sourceType);

		this.itemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Clear();

		i = 0;

		for (int max = this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Count; i < max; i++) {
			this.itemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Add(this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory][i], i);
		}
	}

	/// <summary>
	/// Building types are stored as int entity ids, so this overload casts and shares one key space
	/// with the other entity ids.
	/// </summary>
	public void ChangeItemConsumptionPriority (ItemID itemTypeId, ItemDemandBase.SourceType sourceType, BuildingID buildingTypeId, int newIndex) {
		this.ChangeItemConsumptionPriority(itemTypeId, sourceType, (int)buildingTypeId, newIndex);
	}

	/// <summary>
	/// Reorders one entity type inside the list for an item and source type, then rebuilds its
	/// ranks. The getter must have both levels in place, since it returns null and creates nothing
	/// if the item or source type is missing from the rank dictionaries.
	/// </summary>
	public void ChangeItemConsumptionPriority (ItemID itemTypeId, ItemDemandBase.SourceType sourceType, int entityTypeId, int newIndex) {
		// Called for its side effect of building the ordered list. Its null return is ignored.
		this.GetOrderedItemConsumptionSourceTypeBuildingTypePrioritiesList(itemTypeId, sourceType);

		int i = 0;

		for (int max = this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Count; i < max; i++) {
			if ( this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType][i] == entityTypeId ) {
				this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].RemoveAt(i);
				break;
			}
		}

		if (newIndex < 0) {
			newIndex = 0;
		} else if ( newIndex > this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Count ) {
			newIndex = this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Count;
		}

		this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Insert(newIndex, entityTypeId);

		this.itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Clear();

		i = 0;

		for (int max = this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Count; i < max; i++) {
			this.itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Add(this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType][i], i);
		}
	}

	/// <summary>
	/// Casts the building type to its int entity id and forwards to the category overload below.
	/// </summary>
	public void ChangeItemCategoryConsumptionPriority (Item.Category itemCategory, ItemDemandBase.SourceType sourceType, BuildingID buildingTypeId, int newIndex) {
		this.ChangeItemCategoryConsumptionPriority(itemCategory, sourceType, (int)buildingTypeId, newIndex);
	}

	/// <summary>
	/// Category version of the per-entity reorder, using the same remove, clamp, insert and rebuild
	/// steps. It relies on the getter having built the ordered list first.
	/// </summary>
	public void ChangeItemCategoryConsumptionPriority (Item.Category itemCategory, ItemDemandBase.SourceType sourceType, int entityTypeId, int newIndex) {
		this.GetOrderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesList(itemCategory, sourceType);

		int i = 0;

		for (int max = this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Count; i < max; i++) {
			if ( this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType][i] == entityTypeId ) {
				this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].RemoveAt(i);
				break;
			}
		}

		if (newIndex < 0) {
			newIndex = 0;
		} else if ( newIndex > this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Count ) {
			newIndex = this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Count;
		}

		this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Insert(newIndex, entityTypeId);

		this.itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Clear();

		i = 0;

		for (int max = this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Count; i < max; i++) {
			this.itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Add(this.orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType][i], i);
		}
	}

	/// <summary>
	/// Returns null for an item with no rank dictionary. Otherwise it builds the ordered list when
	/// missing or empty and returns the live list.
	/// </summary>
	public List<ItemDemandBase.SourceType> GetOrderedItemConsumptionSourceTypePrioritiesList (ItemID itemTypeId) {
		if (this.itemConsumptionSourceTypePrioritiesDict.ContainsKey(itemTypeId) == false) {
			return null;
		}

		// An empty list is treated like a missing one and rebuilt from the ranks.
		if (this.orderedItemConsumptionSourceTypePrioritiesDict.ContainsKey(itemTypeId) == false || this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].Count == 0) {
			this.CreateOrderedItemConsumptionPrioritiesList(itemTypeId);
		}

		return this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId];
	}

	/// <summary>
	/// Category counterpart of the item getter, with the same null and lazy-build rules.
	/// </summary>
	public List<ItemDemandBase.SourceType> GetOrderedItemCategoryConsumptionPrioritiesList (Item.Category itemCategory) {
		if (this.itemCategoryConsumptionSourceTypePrioritiesDict.ContainsKey(itemCategory) == false) {
			return null;
		}

		if (this.orderedItemCategoryConsumptionSourceTypePrioritiesDict.ContainsKey(itemCategory) == false || this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Count == 0) {
			this.CreateOrderedItemCategoryConsumptionPrioritiesList(itemCategory);
		}

		return this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory];
	}

	/// <summary>
	/// Sorts one item's source-type ranks in ascending order into a fresh list. Unlike the
	/// transport list, this replaces the stored list object, so lists held earlier by callers go
	/// stale.
	/// </summary>
	private void CreateOrderedItemConsumptionPrioritiesList (ItemID itemTypeId) {
		List<KeyValuePair<ItemDemandBase.SourceType, int>> tempList = new List<KeyValuePair<ItemDemandBase.SourceType, int>>();

		foreach (KeyValuePair<ItemDemandBase.SourceType, int> pair in this.itemConsumptionSourceTypePrioritiesDict[itemTypeId]) {
			tempList.Add(pair);
		}

		tempList.Sort(
			delegate (KeyValuePair<ItemDemandBase.SourceType, int> entry1, KeyValuePair<ItemDemandBase.SourceType, int> entry2) {
				return entry1.Value.CompareTo(entry2.Value);
			}
		);

		// A new list is assigned rather than cleared, so this also covers items that had no
		// ordered entry yet.
		this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId] = new List<ItemDemandBase.SourceType>();

		for (int i = 0; i < tempList.Count; i++) {
			this.orderedItemConsumptionSourceTypePrioritiesDict[itemTypeId].Add(tempList[i].Key);
		}
	}

	/// <summary>
	/// Category version: sorts ranks in ascending order and stores a new list under the category.
	/// </summary>
	private void CreateOrderedItemCategoryConsumptionPrioritiesList (Item.Category itemCategory) {
		List<KeyValuePair<ItemDemandBase.SourceType, int>> tempList = new List<KeyValuePair<ItemDemandBase.SourceType, int>>();

		foreach (KeyValuePair<ItemDemandBase.SourceType, int> pair in this.itemCategoryConsumptionSourceTypePrioritiesDict[itemCategory]) {
			tempList.Add(pair);
		}

		tempList.Sort(
			delegate (KeyValuePair<ItemDemandBase.SourceType, int> entry1, KeyValuePair<ItemDemandBase.SourceType, int> entry2) {
				return entry1.Value.CompareTo(entry2.Value);
			}
		);

		this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory] = new List<ItemDemandBase.SourceType>();

		for (int i = 0; i < tempList.Count; i++) {
			this.orderedItemCategoryConsumptionSourceTypePrioritiesDict[itemCategory].Add(tempList[i].Key);
		}
	}

	/// <summary>
	/// Never throws for a missing item or source type. Both cases return 15, so unranked sources
	/// get a fixed rank instead of an exception.
	/// </summary>
	public int GetItemConsumptionSourceTypePriority (ItemID itemTypeId, ItemDemandBase.SourceType sourceType) {
		if (this.itemConsumptionSourceTypePrioritiesDict.ContainsKey(itemTypeId) == false) {
			return 15;
		}

		if (this.itemConsumptionSourceTypePrioritiesDict[itemTypeId].ContainsKey(sourceType) == false) {
			return 15;
		}

		return this.itemConsumptionSourceTypePrioritiesDict[itemTypeId][sourceType];
	}

	/// <summary>
	/// Casts the building type to its int entity id for the private lookup.
	/// </summary>
	public int GetItemConsumptionSourceTypeBuildingTypePriority (ItemID itemTypeId, ItemDemandBase.SourceType sourceType, BuildingID buildingTypeId) {
		return this.GetItemConsumptionSourceTypeBuildingTypePriority(itemTypeId, sourceType, (int)buildingTypeId);
	}

	/// <summary>
	/// Returns 10 when any level of the item, source type and entity lookup is missing. It also
	/// returns 10 for the Storage source type even when a rank is stored, because that check comes
	/// after the lookups.
	/// </summary>
	private int GetItemConsumptionSourceTypeBuildingTypePriority (ItemID itemTypeId, ItemDemandBase.SourceType sourceType, int entityTypeId) {
		if (this.itemConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemTypeId) == false) {
			return 10;
		}

		if (this.itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId].ContainsKey(sourceType) == false) {
			return 10;
		}

		if (this.itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].ContainsKey(entityTypeId) == false) {
			return 10;
		}

		// Storage sources all share one fixed rank, whatever the per-building ordering says.
		if (sourceType == ItemDemandBase.SourceType.Storage) {
			return 10;
		}

		return this.itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType][entityTypeId];
	}

	/// <summary>
	/// Returns null unless the item and source type both have rank dictionaries. It then makes sure
	/// the ordered nested dictionary and list exist, creating them lazily, and returns the live
	/// list.
	/// </summary>
	public List<int> GetOrderedItemConsumptionSourceTypeBuildingTypePrioritiesList (ItemID itemTypeId, ItemDemandBase.SourceType sourceType) {
		if (this.itemConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemTypeId) == false) {
			return null;
		}

		if (this.itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId].ContainsKey(sourceType) == false) {
			return null;
		}

		// A missing or empty per-item dictionary is replaced with a new one that uses the shared
		// source-type comparer.
		if (this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemTypeId) == false || this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId].Count == 0) {
			this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId] = new Dictionary<ItemDemandBase.SourceType, List<int>>(ItemDemandBaseSourceTypeComparer.instance);
		}

		// The per-source list is rebuilt only when it is missing or empty. Otherwise the existing
		// order is kept.
		if (this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId].ContainsKey(sourceType) == false || this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Count == 0) {
			this.CreateOrderedItemConsumptionSourceTypeBuildingTypePrioritiesList(itemTypeId, sourceType);
		}

		return this.orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType];
	}
	#endregion
}
