/*
 * Builds the list of same-owner buildings that can be chosen as import sources for this building,
 * and runs the building's side of timed actions, deconstruction and data-component hookup.
 * GetValidImportBuildings works in two passes: first it collects the item ids this building wants
 * and the building type/age pairs that produce them, then it filters the owner's other buildings
 * against both sets. StartDeconstruction tears down work, connections and item routing before it
 * switches state, and OnDeconstructionResetItemDestinations releases items that were bound for
 * this building. AssignDataComponent caches each attached component in a typed field and hooks
 * storage events, and the other methods rely on those fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using I2.Loc;
using UnityEngine.Serialization;

public partial class Building : Entity
{
	//=========================================================================================
	//=========================================================================================

	public void GetValidImportBuildings(List<Entity> selectableEntities, EntityStorageData.StorageType storageType, 
		HashSet<BuildingAge> validBuildingAgeHash, Dictionary<BuildingAge, List<Building>> validBuildingAgeBuildingsDict)
	{
		// itemTypeIdsNeeded and validBuildingAges are per-building scratch collections, so they
		// are reset on each call. The caller's validBuildingAgeHash and
		// validBuildingAgeBuildingsDict are not cleared here, so results add to whatever they
		// already hold.
		itemTypeIdsNeeded.Clear();
		validBuildingAges.Clear();

		//Get Item needs from our building
		
		//Check if we are under construction
		if (storageType == EntityStorageData.StorageType.Construction_Incoming)
		{
			// In the construction-incoming view only what the build or upgrade costs is wanted. A
			// building that is neither under construction nor upgrading contributes nothing here
			// and falls through to the defaults.
			if (IsUnderConstruction())
			{
				var constructionInfo = constructionData.GetInfo();

				foreach (var cost in constructionInfo.costs)
				{
					itemTypeIdsNeeded.Add(cost.itemTypeId);

					// The codex writes the producing type/age pairs into the shared
					// validBuildingAges list, so each result must be copied into the caller's hash
					// before the next lookup reuses it. The same pattern repeats in every branch
					// below.
					Game.instance.codex.GetBuildingTypesByItemProduction(cost.itemTypeId, validBuildingAges);

					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}
			}
			else if (IsUpgrading())
			{
				var upgradeData = constructionData.GetUpgradeInfo();

				foreach (var cost in upgradeData.costs)
				{
					itemTypeIdsNeeded.Add(cost.itemTypeId);

					Game.instance.codex.GetBuildingTypesByItemProduction(cost.itemTypeId, validBuildingAges);

					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}
			}
		}
		//Are we harbour expedition select?
		else if(storageType == EntityStorageData.StorageType.Harbour_Expedition)
		{
			// An expedition harbour wants every expedition item, whatever this building's own
			// components are.
			foreach(ItemID expeditionItem in Game.instance.codex.GetAllExpeditionItems())
			{
				itemTypeIdsNeeded.Add(expeditionItem);

				Game.instance.codex.GetBuildingTypesByItemProduction(expeditionItem, validBuildingAges);
				
				foreach (var validBuilding in validBuildingAges)
				{
					validBuildingAgeHash.Add(validBuilding);
				}
			}
		}
		else
		{
			// In the general case every component present adds its wants, and they add up. A trade
			// building that also has production data wants its selling items, its supply items and
			// its production inputs.
			if (techResearchData != null)
			{
				foreach(ItemID claimItem in Game.instance.codex.GetAllResearchItems())
				{
					itemTypeIdsNeeded.Add(claimItem);

					Game.instance.codex.GetBuildingTypesByItemProduction(claimItem, validBuildingAges);
					
					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}
			}

			// Storage buildings want every item they have a rule for.
			if(IsStorageBuilding())
			{
				//Storage
				foreach (var rule in temporaryStorageData.rules)
				{
					itemTypeIdsNeeded.Add(rule.itemTypeId);

					Game.instance.codex.GetBuildingTypesByItemProduction(rule.itemTypeId, validBuildingAges);

					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}
			}

			// Both the selling and the supply rules of a trade terminal count as wants.
			if (typeId.IsTradeBuilding())
			{
				//Sales
				foreach (var rule in tradeTerminalData.sellingRules)
				{
					itemTypeIdsNeeded.Add(rule.itemTypeId);

					Game.instance.codex.GetBuildingTypesByItemProduction(rule.itemTypeId, validBuildingAges);

					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}

				//Supply
				foreach (var rule in tradeTerminalData.supplyRules)
				{
					itemTypeIdsNeeded.Add(rule.itemTypeId);

					Game.instance.codex.GetBuildingTypesByItemProduction(rule.itemTypeId, validBuildingAges);

					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}
			}

			if (typeId.IsAlliedTradeBuilding())
			{
				//Contributions
				foreach (var rule in alliedTradeTerminalData.contributionRules)
				{
					itemTypeIdsNeeded.Add(rule.itemTypeId);

					Game.instance.codex.GetBuildingTypesByItemProduction(rule.itemTypeId, validBuildingAges);

					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}
			}


			// A requirement that names a specific item is used as is. A requirement that names
			// only a category is expanded to every item in it. A requirement whose item id and
			// category are both _NONE adds nothing.
			if (productionData != null)
			{
				foreach (var requirement in productionData.itemRequirements)
				{
					//Specific Item
					if (requirement.itemTypeId != ItemID._NONE)
					{
						itemTypeIdsNeeded.Add(requirement.itemTypeId);

						Game.instance.codex.GetBuildingTypesByItemProduction(requirement.itemTypeId, validBuildingAges);

						foreach (var validBuilding in validBuildingAges)
						{
							validBuildingAgeHash.Add(validBuilding);
						}
					}
					//Category of items
					else if (requirement.itemCategory != Item.Category._NONE)
					{
						var itemTypesByCategory = Game.instance.codex.GetItemsByCategory(requirement.itemCategory);

						foreach (var itemType in itemTypesByCategory)
						{
							itemTypeIdsNeeded.Add(itemType);

							Game.instance.codex.GetBuildingTypesByItemProduction(itemType, validBuildingAges);

							foreach (var validBuilding in validBuildingAges)
							{
								validBuildingAgeHash.Add(validBuilding);
							}
						}
					}
				}
			}


			if (fuelConsumptionData != null)
			{
				foreach (var fuelRequirement in fuelConsumptionData.GetInfo().fuelRequirements)
				{
					//Specific Item
					if (fuelRequirement.itemTypeId != ItemID._NONE)
					{
						itemTypeIdsNeeded.Add(fuelRequirement.itemTypeId);

						Game.instance.codex.GetBuildingTypesByItemProduction(fuelRequirement.itemTypeId, validBuildingAges);

						foreach (var validBuilding in validBuildingAges)
						{
							validBuildingAgeHash.Add(validBuilding);
						}
					}
					//Category of items
					else if (fuelRequirement.itemCategory != Item.Category._NONE)
					{
						// Fuel categories are handled unlike production categories: each item is
						// added to the needed set, but producers are looked up once, by the
						// category itself, through the category overload.
						foreach (var itemType in Game.instance.codex.GetItemsByCategory(fuelRequirement.itemCategory))
						{
							itemTypeIdsNeeded.Add(itemType);
						}

						Game.instance.codex.GetBuildingTypesByItemProduction(fuelRequirement.itemCategory, validBuildingAges);

						foreach (var validBuilding in validBuildingAges)
						{
							validBuildingAgeHash.Add(validBuilding);
						}
					}
				}
			}

			if (militaryData != null)
			{
				var militaryInfo = militaryData.GetInfo();

				// The attack requirement may be null or _NONE, and either case is skipped. Repair
				// requirements below have no such check.
				if (militaryInfo.attackItemRequirement != null)
				{
					if (militaryInfo.attackItemRequirement.itemTypeId != ItemID._NONE)
					{
						itemTypeIdsNeeded.Add(militaryInfo.attackItemRequirement.itemTypeId);

						Game.instance.codex.GetBuildingTypesByItemProduction(militaryInfo.attackItemRequirement.itemTypeId, validBuildingAges);

						foreach (var validBuilding in validBuildingAges)
						{
							validBuildingAgeHash.Add(validBuilding);
						}
					}
				}


				foreach (var repairItemRequirement in militaryInfo.repairItemRequirements)
				{
					//Specific Item
					itemTypeIdsNeeded.Add(repairItemRequirement.itemTypeId);

					Game.instance.codex.GetBuildingTypesByItemProduction(repairItemRequirement.itemTypeId, validBuildingAges);

					foreach (var validBuilding in validBuildingAges)
					{
						validBuildingAgeHash.Add(validBuilding);
					}
				}
			}

			if (boatyardDocksData != null)
			{
				// A boatyard wants the build costs of every boat type its docks support. A cost
				// shared by several boat types is looked up once per boat.
				foreach(BoatID sBoat in boatyardDocksData.GetInfo().supportedBoatTypes)
				{
					foreach(Cost cost in sBoat.ToInfo().buildCosts)
					{
						itemTypeIdsNeeded.Add(cost.itemTypeId);

						Game.instance.codex.GetBuildingTypesByItemProduction(cost.itemTypeId, validBuildingAges);

						foreach (var validBuilding in validBuildingAges)
						{
							validBuildingAgeHash.Add(validBuilding);
						}
					}
				}
			}
		}

		//Add defaults
		foreach (var defaultAge in Game.instance.codex.defaultValidImportExportBuildingAges)
		{
			// Default type/age pairs are always valid import sources, except any Workshop entry.
			if (defaultAge.buildingTypeId != BuildingID.Workshop)
			{
				validBuildingAgeHash.Add(defaultAge);
			}
		}
		

		//=======================================

		selectableEntities.Clear();
		// Second pass: only buildings of the same owner are candidates, and this building is
		// excluded. The item filters below stack, so a building that is both a storage and a trade
		// building must pass both. If itemTypeIdsNeeded is empty, every storage, trade and allied
		// trade building is skipped.
		foreach (var building in ownerData.owner.buildings)
		{
			if (building != this)
			{
				//Storage buildings
				if (building.IsStorageBuilding())
				{
					// A storage building qualifies if, for any needed item, it has a rule or holds
					// at least one unit. For example, with needs {A, B}, a store with no rules
					// holding 0 A and 3 B qualifies on B.
					bool needItem = false;
					foreach (var itemTypeId in itemTypeIdsNeeded)
					{
						if (building.temporaryStorageData.HasRule(itemTypeId) || building.temporaryStorageData.GetTotalAmountOfItem(itemTypeId) > 0)
						{
							needItem = true;
							break;
						}
					}

					if (!needItem)
					{
						// A storage building that fails its own check can still qualify through
						// its shared-storage match building, tested the same way.
						if (building.sharedStorageData?.matchBuilding != null)
						{
							Building sparkedBuilding = building.sharedStorageData?.matchBuilding;
							foreach (var itemTypeId in itemTypeIdsNeeded)
							{
								if (sparkedBuilding.temporaryStorageData.HasRule(itemTypeId) || sparkedBuilding.temporaryStorageData.GetTotalAmountOfItem(itemTypeId) > 0)
								{
									needItem = true;
									break;
								}
							}
						}

						if (!needItem)
						{
							continue;
						}
					}
				}

				//Trade Buildings
				if (building.typeId.IsTradeBuilding())
				{
					bool needItem = false;
					foreach (var itemTypeId in itemTypeIdsNeeded)
					{
						// Trade buildings qualify through a purchase order for a needed item or
						// outgoing stock of one. Their temporary storage is not checked here.
						if (building.tradeTerminalData.HasPurchaseOrder(itemTypeId) || building.outgoingStorageData.GetTotalAmountOfItem(itemTypeId) > 0)
						{
							needItem = true;
							break;
						}
					}

					if (!needItem)
					{
						continue;
					}
				}

				//Allied Trade Buildings
				if (building.typeId.IsAlliedTradeBuilding())
				{
					bool needItem = false;
					foreach (var itemTypeId in itemTypeIdsNeeded)
					{
						// Allied trade buildings qualify through a withdrawal order or outgoing
						// stock, as trade buildings do.
						if (building.alliedTradeTerminalData.HasWithdrawalOrder(itemTypeId) || building.outgoingStorageData.GetTotalAmountOfItem(itemTypeId) > 0)
						{
							needItem = true;
							break;
						}
					}

					if (!needItem)
					{
						continue;
					}
				}


				// Besides the item filters, the candidate's exact type and age must be among the
				// collected pairs. A producer of the right type at another age is excluded.
				BuildingAge buildingAge = new BuildingAge(building.typeId, building.age);
				if (validBuildingAgeHash.Contains(buildingAge))
				{
					// Buildings are grouped by their type/age key, and a list is created the first
					// time a key appears.
					if (!validBuildingAgeBuildingsDict.TryGetValue(buildingAge, out List<Building> buildingsList))
					{
						buildingsList = new List<Building>();
						validBuildingAgeBuildingsDict[buildingAge] = buildingsList;
					}
					buildingsList.Add(building);

				   selectableEntities.Add(building);
				}
			}
		}
	}

	/// <summary>
	/// Dispatches building-level timed actions. The base entity handler always runs first, but its
	/// result is ignored. The return value is true only when one of the cases below handled the
	/// action, and false for any other action.
	/// </summary>
	public override bool ProcessAction(int action)
	{
		base.ProcessAction(action);

		switch ((TimestampAction)action)
		{
			// Most cases call a component field directly with no null check, so they assume the
			// action was scheduled only for buildings that own that component.
			case TimestampAction.BUILDING_PRODUCTION_RECORD_RATE:
				productionData.RecordProductionRate();
				return true;

			case TimestampAction.BUILDING_CHECK_IDLE_UTILITY_UNITS:
				CheckForIdleUtilityUnits();
				return true;

			case TimestampAction.BUILDING_CHECK_IDLE_WORKER_UNITS:
				CheckForIdleWorkerUnits();
				return true;

			case TimestampAction.BUILDING_CHECK_IDLE_CONSTRUCTION_UNITS:
				CheckForIdleConstructionUnits();
				return true;

			case TimestampAction.BUILDING_CHECK_ITEMS_FOR_EXPORT:
				CheckStoredItemsForDestination();
				return true;

			case TimestampAction.BUILDING_UNIT_PRINT_COMPLETE:
				botCreationData.OnPrintingComplete();
				return true;

			case TimestampAction.BUILDING_PRODUCTION_UPDATE_SCORE:
				productionData.UpdateProductivity();
				return true;

			case TimestampAction.BUILDING_RESEARCH_UPDATE_SCORE:
				techResearchData.UpdateProductivity();
				return true;

			case TimestampAction.BUILDING_RESEARCH_RECORD_RATE:
				techResearchData.RecordResearchRate();
				return true;

			case TimestampAction.BUILDING_CHECK_NEAREST_EXPORTS:
				CheckNearestExports();
				return true;

			// If the building has since left UNDER_FREE_CONSTRUCTION, the action is still consumed
			// but does nothing.
			case TimestampAction.BUILDING_COMPLETE_CONSTRUCTION:
				if (state == State.UNDER_FREE_CONSTRUCTION)
				{
					CompleteConstruction(State.UNDER_FREE_CONSTRUCTION, State.ACTIVE);
				}
				return true;

			case TimestampAction.BUILDING_COMPLETE_DESTRUCTION_1:
				CompleteDestruction1();
				return true;

			case TimestampAction.BUILDING_COMPLETE_DESTRUCTION_2:
				CompleteDestruction2();
				return true;

			case TimestampAction.BUILDING_MILITARY_OWNERSHIP_INIT_GROWTH:
				militaryData.OnOwnershipInitGrowth(); 
				return true;

			case TimestampAction.BUILDING_PRODUCTION_POST_UPGRADE_CHECK:
				productionData.PostUpgradeCheck();
				return true;

			case TimestampAction.BUILDING_REVALIDATE_DUE_FOR_EXPORT:
				RevalidateExportItems();
				return true;

			case TimestampAction.BUILDING_VALIDATE_MILITARY_STATE:
				militaryData.ValidateState();
				return true;

			case TimestampAction.BUILDING_CAPTURE_BURN_COMPLETE:
				militaryData.OnBurnComplete();
				return true;
			
			case TimestampAction.BUILDING_CAPTURE_RESTART_BURN:
				militaryData.RestartBurn();
				return true;

			case TimestampAction.FORCE_REPROCESS_LAND_OWNERSHIP:
				ProcessLandOwnership(true);
				return true;

			case TimestampAction.BUILDING_TRADE_TERMINAL_ACTION:
				tradeTerminalData.OnProcessAction();
				return true;

			case TimestampAction.BUILDING_ALLIED_TRADE_TERMINAL_ACTION:
				alliedTradeTerminalData.OnProcessAction();
				return true;

			// The three boatyard construction steps act only on the first dock.
			case TimestampAction.BUILDING_BOATYARD_INITIALISE_1_CONSTRUCTION:
				boatyardDocksData.docks[0].CompleteInitialise1Construction();
				return true;

			case TimestampAction.BUILDING_BOATYARD_INITIALISE_2_CONSTRUCTION:
				boatyardDocksData.docks[0].CompleteInitialise2Construction(false);
				return true;

			case TimestampAction.BUILDING_BOATYARD_FINALISE_CONSTRUCTION_STAGE:
				boatyardDocksData.docks[0].FinaliseConstructionStage();
				return true;

			case TimestampAction.FISHING_STATION_UNLOAD:
				(productionData as BuildingProductionFishingBoatData).ProcessUnloadComplete();
				return true;

			case TimestampAction.BLESSING_RECEIVER_EXPIRE:
				// The blessing receiver is fetched by type id with a null-conditional call, so an
				// expiry on a building without one is consumed silently.
				GetDataComponent<BuildingBlessingReceiverData>(EntityDataComponent.TypeID.Building_Blessing_Receiver)?.OnBlessingExpire();
				return true;
				
			default:
				return false;
		}
	}

	/// <summary>
	/// The future colony ship port gets a fixed localized name. Every other building uses the base
	/// naming.
	/// </summary>
	public override string GetName()
	{
		//COLONYSHIP
		if(typeId == BuildingID.Future_Colony_Ship_Port)
		{
			return LocalizationManager.GetTranslation("FutureExpeditionHarbour");
		}

		return base.GetName();
	}

	//Holder for "Future Colony Ship" UI
	public static Building CreateFutureColonyShipPort()
	{
		// Only uid, entity type and type id are set, with the fixed uid -2. No data components are
		// attached, so the component fields stay unset and the methods above that depend on them
		// cannot be used on this object.
		Building building = new Building();

		building.uid = -2;
		building.type = EntityInfo.Type.BUILDING;
		building.typeId = BuildingID.Future_Colony_Ship_Port;

		return building;
	}

	//=========================================================================================
	//=========================================================================================

	public void StartDeconstruction()
	{
		//Not valid? Return
		if (state != State.ACTIVE && !IsUnderConstruction())
		{
			// Only active buildings or buildings under construction can start deconstruction. Any
			// other state, including one already deconstructing, returns with nothing changed.
			return;
		}

		// A building under construction has its construction cancelled. Otherwise an in-progress
		// upgrade is cancelled, so that neither is left running when the state changes.
		if (constructionData != null && IsUnderConstruction())
		{
			CancelConstruction();
		}
		else if (IsUpgrading())
		{
			CancelUpgrade();
		}

		// Call deconstruction on data components that handle extra deconstruction steps like dropping production items
		if(productionData != null)
			productionData.StartDeconstruction();

		//Stop any research
		if (techResearchData != null)
		{
			techResearchData.CancelTechResearch();
		}

		// The building's ongoing links are cleared before deconstruction begins: priority layers,
		// structures and proximity-boost targets.
		if(priorityLayersData != null)
		{
			priorityLayersData.ClearAllPriorityLayers();
		}

		if(structuresData != null)
		{
			structuresData.ClearAllStructures();
		}

		if(proximityBoostData != null)
		{
			proximityBoostData.RemoveAllTargets();
		}

		//Recycle worker bots
		for (int i = workerUnits.Count; i-- > 0;)
		{
			// Walking from the end keeps the remaining indices valid if recycling a unit removes
			// it from workerUnits. The list is then cleared in any case.
			workerUnits[i].RecycleToPrinter(true);
		}

		workerUnits.Clear();

		// Storage rules are cleared so this building stops counting as a storage target for needed
		// items, as in the filter in GetValidImportBuildings.
		if(temporaryStorageData != null)
		{
			temporaryStorageData.ClearRules();
		}

		// Ensure that all items are not heading to deconstructing buildings and fork off to a different destination if possible
		OnDeconstructionResetItemDestinations();

		// Destroy sea and track transport connections
		ReusableData.tempTransportConnections.Clear();
		// Connections are copied into the shared temp list first, so the loop does not walk
		// outgoingTransportConnections while DestroyTransportConnection runs. Only SEA and TRACK
		// connections are destroyed, and other types are left in place.
		foreach (var transportConnection in outgoingTransportConnections)
		{
			ReusableData.tempTransportConnections.Add(transportConnection);
		}

		for (int i = ReusableData.tempTransportConnections.Count; i-- > 0;)
		{
			if (ReusableData.tempTransportConnections[i].type == TransportConnection.Type.SEA || ReusableData.tempTransportConnections[i].type == TransportConnection.Type.TRACK)
			{
				ownerData.owner.DestroyTransportConnection(ReusableData.tempTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
			}
		}

		// The same copy-then-destroy pass is repeated for incoming connections, and the shared
		// temp list is emptied again afterward for its next user.
		ReusableData.tempTransportConnections.Clear();
		foreach (var transportConnection in incomingTransportConnections)
		{
			ReusableData.tempTransportConnections.Add(transportConnection);
		}

		for (int i = ReusableData.tempTransportConnections.Count; i-- > 0;)
		{
			if (ReusableData.tempTransportConnections[i].type == TransportConnection.Type.SEA || ReusableData.tempTransportConnections[i].type == TransportConnection.Type.TRACK)
			{
				ownerData.owner.DestroyTransportConnection(ReusableData.tempTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
			}
		}
		ReusableData.tempTransportConnections.Clear();

		ClearLandOwnership();

		// The deconstruction component is created on first use. deconstructionData is filled by
		// the Building_Deconstruction case of AssignDataComponent, and Initiate depends on that
		// field being set by the time it is called.
		if (deconstructionData == null)
		{
			BuildingDeconstructionData newDeconstructionData = new BuildingDeconstructionData();
			CreateDataComponent(newDeconstructionData);
		}
		deconstructionData.Initiate();

		// The state changes only after all teardown, so the cancel and reset calls above still see
		// the building in its earlier state.
		SetState(State.UNDER_DECONSTRUCTION);

		//Inform our owner
		ownerData.owner.OnDeconstructionStarted(this);

		// Idle utility units are checked, and for a real owner (not Player.noone) all item demands
		// and exports are rechecked, because this building no longer takes or offers items.
		CheckForIdleUtilityUnits();

		//Recheck our demands/exports for our player
		if (ownerData.owner != Player.noone)
		{
			ownerData.owner.RecheckAllItemDemands();
			ownerData.owner.RecheckAllItemExports();
		}
	}

	/// <summary>
	/// Releases items routed to or held by this building, using one pooled list that is cleared
	/// between sources so that no batch is processed twice.
	/// </summary>
	protected virtual void OnDeconstructionResetItemDestinations()
	{
		List<Item> itemList = ReusableData.GetItemList();

		//All incoming/outgoing destinations should be dumped
		if (incomingStorageData != null)
		{
			// Items still on their way to incoming storage lose their destination and are told it
			// was invalidated, with null passed as the new destination.
			incomingStorageData.GetAllDestinedItems(itemList);
		}

		for (int n = itemList.Count; n-- > 0;)
		{
			itemList[n].ResetDestination();
			itemList[n].OnDestinationInvalidated(null);
		}

		itemList.Clear();

		if (constructionIncomingStorageData != null)
		{
			// Items on their way to construction-incoming storage get the same reset and notice.
			constructionIncomingStorageData.GetAllDestinedItems(itemList);
		}

		for (int n = itemList.Count; n-- > 0;)
		{
			itemList[n].ResetDestination();
			itemList[n].OnDestinationInvalidated(null);
		}

		itemList.Clear();

		if (incomingStorageData != null)
		{
			// Items already stored in incoming storage only have their destination reset, with no
			// invalidation notice.
			incomingStorageData.GetAllStoredItems(itemList);
		}

		for (int n = itemList.Count; n-- > 0;)
		{
			itemList[n].ResetDestination();
		}

		itemList.Clear();

		if (constructionIncomingStorageData != null)
		{
			// Stored construction-incoming items get the same reset-only treatment.
			constructionIncomingStorageData.GetAllStoredItems(itemList);
		}

		for (int n = itemList.Count; n-- > 0;)
		{
			itemList[n].ResetDestination();
		}

		itemList.Clear();

		//Harbour expedition buildings?
		if (harbourExpeditionStorageData != null)
		{
			// Stored harbour expedition items get both the reset and the invalidation notice.
			harbourExpeditionStorageData.GetAllStoredItems(itemList);
		}

		for(int n = itemList.Count; n-- > 0;)
		{
			itemList[n].ResetDestination();
			itemList[n].OnDestinationInvalidated(null);
		}

		// The pooled list goes back to ReusableData and must not be used after this line.
		ReusableData.Release(itemList);
	}

	public void CompleteDeconstruction()
	{
		// Only the state changes here. Any further cleanup is left to code that reacts to
		// DECONSTRUCTION_COMPLETE.
		SetState(State.DECONSTRUCTION_COMPLETE);
	}

	//=========================================================================================
	//=========================================================================================
	
	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		// The base entity assignment runs first. Then each component is cached in its typed field,
		// which the rest of Building reads directly.
		base.AssignDataComponent(dataComp);

		switch (dataComp.typeId)
		{
			case EntityDataComponent.TypeID.Building_Construction:
				constructionData = (BuildingConstructionData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Deconstruction:
				deconstructionData = (BuildingDeconstructionData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Tech_Research:
				techResearchData = (BuildingTechResearchData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Structures:
				structuresData = (BuildingStructuresData)dataComp;
				break;
			// Every listed production subtype shares the single productionData field. If a
			// building had two, the later one assigned would replace the earlier one.
			case EntityDataComponent.TypeID.Building_Production:
			case EntityDataComponent.TypeID.Building_Production_Lumberjack:
			case EntityDataComponent.TypeID.Building_Production_Resource_Collector:
			case EntityDataComponent.TypeID.Building_Production_Fishing_Hut:
			case EntityDataComponent.TypeID.Building_Production_Forestry:
			case EntityDataComponent.TypeID.Building_Production_Mountain_Mine:
			case EntityDataComponent.TypeID.Building_Production_Tree_Farm:
			case EntityDataComponent.TypeID.Building_Production_Plantable_Farm:
			case EntityDataComponent.TypeID.Building_Production_Road_Improver:
			case EntityDataComponent.TypeID.Building_Production_Vegetable_Farm:
			case EntityDataComponent.TypeID.Building_Production_Cocoa_Farm:
			case EntityDataComponent.TypeID.Building_Production_Blessing_Bestower:
			case EntityDataComponent.TypeID.Building_Production_Fishing_Boat:
			case EntityDataComponent.TypeID.Building_Production_Road_Bridge_Construction_Depot:
				productionData = (BuildingProductionData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Active_Needs:
				activeNeedsData = (BuildingActiveNeedsData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Lifetime_Stats:
				buildingLifetimeStatsData = (BuildingLifetimeStatsData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Incoming:
				incomingStorageData = (BuildingStorageIncomingData)dataComp;
				// Storage components hook both the add and remove handlers so the building sees
				// item changes in either direction.
				incomingStorageData.onAddItem += Storage_onAddItem;
				incomingStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Outgoing:
				outgoingStorageData = (BuildingStorageOutgoingData)dataComp;
				outgoingStorageData.onAddItem += Storage_onAddItem;
				outgoingStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Construction:
				constructionStorageData = (BuildingStorageConstructionData)dataComp;
				constructionStorageData.onAddItem += Storage_onAddItem;
				constructionStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Construction_Incoming:
				constructionIncomingStorageData = (BuildingStorageConstructionIncomingData)dataComp;
				constructionIncomingStorageData.onAddItem += Storage_onAddItem;
				constructionIncomingStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Production:
				productionStorageData = (BuildingStorageProductionData)dataComp;
				productionStorageData.onAddItem += Storage_onAddItem;
				productionStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Production_Incoming:
				productionIncomingStorageData = (BuildingStorageProductionIncomingData)dataComp;
				productionIncomingStorageData.onAddItem += Storage_onAddItem;
				productionIncomingStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Temporary:
				temporaryStorageData = (BuildingStorageTemporaryData)dataComp;
				temporaryStorageData.onAddItem += Storage_onAddItem;
				temporaryStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Transport_Outgoing:
				transportOutgoingStorageData = (BuildingStorageTransportOutgoingData)dataComp;
				transportOutgoingStorageData.onAddItem += Storage_onAddItem;
				transportOutgoingStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Transport_Incoming:
				transportIncomingStorageData = (BuildingStorageTransportIncomingData)dataComp;
				transportIncomingStorageData.onAddItem += Storage_onAddItem;
				transportIncomingStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Transport_Buffer:
				transportBufferStorageData = (BuildingStorageTransportBufferData)dataComp;
				transportBufferStorageData.onAddItem += Storage_onAddItem;
				transportBufferStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Trade_Ship_Sale:
				// The trade-ship sale and purchase stores hook only the add handler. The special
				// store below hooks neither.
				tradeSaleStorageData = (BuildingStorageData)dataComp;
				tradeSaleStorageData.onAddItem += Storage_onAddItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Trade_Ship_Purchase:
				tradePurchaseStorageData = (BuildingStorageData)dataComp;
				tradePurchaseStorageData.onAddItem += Storage_onAddItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Repair:
				repairStorageData = (BuildingStorageRepairData)dataComp;
				repairStorageData.onAddItem += Storage_onAddItem;
				repairStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Special:
				specialStorageData = (BuildingStorageSpecialData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Fuel_Consumption:
				fuelConsumptionData = (BuildingFuelConsumptionData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Military:
				militaryData = (BuildingMilitaryData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Pier:
				pierData = (BuildingPierData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Priority_Layers:
				priorityLayersData = (BuildingPriorityLayersData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Priority_Entities:
				priorityEntitiesData = (BuildingPriorityEntitiesData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Proximity_Boost:
				proximityBoostData = (BuildingProximityBoostData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Trade_Terminal:
				tradeTerminalData = (BuildingTradeTerminalData)dataComp;
				break;
			case EntityDataComponent.TypeID.Temp_Occupier:
				tempOccupierData = (EntityTemporaryOccupierData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Bot_Creation:
				botCreationData = (BuildingBotCreationData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Port:
				portData = (BuildingPortData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Train_Station:
				trainStationData = (BuildingTrainStationData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Port_Expedition:
				portExpeditionData = (BuildingPortExpeditionData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Boatyard_Docks:
				boatyardDocksData = (BuildingBoatyardDocksData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Storage_Harbour_Expedition:
				harbourExpeditionStorageData = (BuildingStorageHarbourExpeditionData)dataComp;
				harbourExpeditionStorageData.onAddItem += Storage_onAddItem;
				harbourExpeditionStorageData.onRemoveItem += Storage_onRemoveItem;
				break;
			case EntityDataComponent.TypeID.Building_Allied_Trade_Terminal:
				alliedTradeTerminalData = (BuildingAlliedTradeTerminalData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Blessing_Receiver:
				blessingReceiverData = (BuildingBlessingReceiverData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Resource_Exchange:
				resourceExchangeData = (BuildingResourceExchangeData)dataComp;
				break;
			case EntityDataComponent.TypeID.Building_Shared_Storage:
				sharedStorageData = (BuildingSharedStorageData)dataComp;
				break;
			default:
				// Any other production component subtype not listed above still lands in
				// productionData through this type test.
				if (dataComp is BuildingProductionData prodData)
				{
					productionData = prodData;
				}
				break;
		}

		// Do this last so that it can use the variables that the above switch statement assigned
		if (dataComp is IBuildingEntityDataComponent)
		{
			// Components implementing IBuildingEntityDataComponent are also kept in
			// buildingDataComponents, in the order they are assigned.
			buildingDataComponents.Add(dataComp as IBuildingEntityDataComponent);
		}

	}

	//=========================================================================================
	//=========================================================================================
}
