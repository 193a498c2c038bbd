/*
 * Models one bot of a player as an Entity driven by a State machine. Timed actions are scheduled
 * through timestampData and come back through ProcessAction. Movement is handed to locomotorData
 * as a list of floor tile layers and ends in ReachDestination, which acts on the current state.
 * Carriers move items along a single land route between its two flags and block when the far flag
 * is full; utility units pick up and drop off in two timed shelf phases; other workers walk to and
 * from their worker building's work spots. Serialise writes entity links as uids, Deserialise
 * reads them into the pp...UId fields, and OnPostDeserialise turns them back into references, so
 * the read order must mirror the write order.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Lists taken with ReusableData.GetLayerList or GetItemList are handed back with
/// ReusableData.Release once the route or item list has been used. The shared tempLayers, tempItems
/// and tempOccupierUIdHash are cleared before use rather than released.
/// </summary>
public class Unit : Entity {
	/// <summary>
	/// Serialise writes the state as a single byte and Deserialise casts it back, so each member's
	/// numeric position is part of the save format. Inserting or reordering members changes what
	/// stored states decode to, and the enum must stay under 256 members.
	/// </summary>
	public enum State {
		IDLE,
		QUEUED,
		RETURNING_TO_IDLE,
		CARRIER_ASSIGNING,
		FETCHING_ITEM,
		TRANSPORTING_ITEM,
		zzz_DELIVERING_ITEM,
		CONSTRUCTION_PROCESSING,
		WORKER_ASSIGNING,
		WORKER_RECOLLECTING,
		WORKER_TO_PROCESSING,
		WORKER_PROCESSING,
		WORKER_FROM_PROCESSING,
		WORKER_PROCESSING_2,
		PROCESSING_2,
		WORKER_FROM_PROCESSING_2,
		RESEARCHING,
		UPGRADING,
		PICKING_UP_ITEM,
		PICKING_UP_ITEM_UTILITY_A,
		PICKING_UP_ITEM_UTILITY_B,
		DROPPING_OFF_ITEM,
		DROPPING_OFF_ITEM_UTILITY_A,
		DROPPING_OFF_ITEM_UTILITY_B,
		TO_CONSTRUCTING,
		WORKER_INTO_PROCESSING,
		WORKER_OUT_OF_PROCESSING,
		UNDER_DESTRUCTION_1,
		DESTROYED,
		RECYCLING,
		DECONSTRUCTION_PROCESSING,
	}

	/// <summary>
	/// Also saved as one byte and sent as an int argument with the UnitStartIdle and
	/// UnitStartWorkerProcessing events. The members with explicit numbers (20, 21, 25, 30) keep
	/// those values whatever is inserted above them. The implicitly numbered members run from 0 to
	/// 15 and shift if members are added before them.
	/// </summary>
	public enum SubState {
		_NONE,
		WORKER_PROCESSING_FARM_SEEDING,
		WORKER_PROCESSING_FARM_HARVESTING,
		SOLDIER_FIRING,
		SOLDIER_LOADING,
		IDLING_1,
		IDLING_2,
		IDLING_3,
		IDLING_4,
		IDLING_LOOK,
		SOLDIER_GAINING_TERRITORY,
		CARRIER_IDLE_DANCE,
		CARRIER_IDLE_SLEEP,
		CARRIER_IDLE_3,
		CARRIER_IDLE_DANCE_2,
		CARRIER_IDLE_WAVE,
		SOLDIER_PREPARING_FIRE = 20,
		SOLDIER_HIT = 21,
		VICTORY_DANCING = 25,
		FISHINGBOAT_BOT_FISHING = 30
	}

	public enum WorkerProcessingState {
		STAGE_1,
		STAGE_2,
		STAGE_3
	}

	/// <summary>
	/// The pp...UId fields hold entity uids read by Deserialise, with -1 meaning no link.
	/// OnPostDeserialise looks each one up once all entities exist and assigns the matching
	/// reference property. This class writes them only in Deserialise, so after loading only the
	/// reference properties are current.
	/// </summary>
	private int ppPrintingBuildingUId = -1;

	private int ppWorkerBuildingUId = -1;

	private int ppWorkerRoadBridgeUId = -1;

	private int ppCarryingItemUId = -1;

	private int ppTargetEntityUId = -1;

	private int ppTargetFlagUId = -1;

	private int ppTargetItemUId = -1;

	private int ppLandRouteUId = -1;

	private int ppCheckReplaceItemUId = -1;

	/// <summary>
	/// Generated once in OnCreation and saved. It builds the display name together with the type or
	/// worker-building name. GetShortName returns it unless a custom name is set.
	/// </summary>
	private string shortName = "";

	public int startedWholeWorkTick = -1;

	/// <summary>
	/// startedProcessingTick and completionProcessingTick bracket the current timed action. The
	/// start is the gameTick when the action began; the completion is the tick that
	/// MarkNextTimestamp returned. GetProgress, GetDestructionProgress and
	/// GetTicksSinceStartOfProgress read them.
	/// </summary>
	public int startedProcessingTick = -1;

	public int completionProcessingTick = -1;

	private float energyFactor = 1f;

	/// <summary>
	/// gameTick at which the carrier became blocked, or -1 while it is not blocked. GetBlockedTicks
	/// and UpdateBlockedTime subtract it from the current tick.
	/// </summary>
	private int startBlockedTick = -1;

	private int ppParentVehicleUId = -1;
	
	/// <summary>
	/// The Unity serialisation attribute maps data stored under the name rawMaterialItemTypeId onto
	/// this field. Serialise and Deserialise also write and read the value, and
	/// ToggleCarryRawMaterial sets it together with isCarryingRawMaterial.
	/// </summary>
	[UnityEngine.Serialization.FormerlySerializedAs("rawMaterialItemTypeId")]
	public ItemID carryingRawMaterialItemTypeId = ItemID._NONE;

	/// <summary>
	/// Change this only through SetSleeping, which also adjusts the worker building's idle unit
	/// count for this type. Setting the field directly would leave that count out of step.
	/// </summary>
	public bool isSleeping;

	private bool isIdling;

	/// <summary>
	/// Flag that FindRouteToFlag is heading for. Its onDestroyed event stays subscribed while the
	/// field is set, so RouteFlag_onDestroyed can recycle the unit. ReachDestination unsubscribes
	/// and clears it on every arrival.
	/// </summary>
	private Flag routeNextFlag;

	private int ppRouteNextFlagUId = -1;

	/// <summary>
	/// Slot index of this unit within workerBuilding, set by SetWorkerBuilding and saved with the
	/// unit.
	/// </summary>
	public int workerBuildingUnitIndex;

	public int workerRoadBridgeUnitIndex;

	/// <summary>
	/// An item at a full flag that a carrier has been assigned to swap with its own load. ReachFlag
	/// sets it. CheckCarrierPickUpAtFlag and CheckJobAtFlag try to pick it up next, and PickUpItem
	/// and CheckJobAtFlag clear it.
	/// </summary>
	private Item checkReplaceItem;

	/// <summary>
	/// Index given to OnCreation as workerBuildingUnitId, or -1 when none was given; saved and
	/// restored with the unit.
	/// </summary>
	public int buildingUnitId = -1;

	/// <summary>
	/// Idle spot in the middle of the carrier's land route, taken from ReusableData's pool by
	/// SetRoad. Carriers walk back to it in ReturnToCarrierIdle and may be placed on its layer in
	/// GoDropOffItem. OnDestroy releases it to the pool.
	/// </summary>
	private FloorTileLayerSubLocation pathIdleLayerSubLocation;

	/// <summary>
	/// gameTick at which the last pick-up completed. CompleteDropOffItem subtracts it from the
	/// drop-off tick to record how long a carrier took to cross the road.
	/// </summary>
	private int pickUpTimestamp = -1;

	public int victoryStartTick = -1;

	/// <summary>
	/// True while a carrier waits with its item because the far flag has no room. ToggleBlocked
	/// keeps it in step with the flags' and the owner's blocked-unit records and with the
	/// UNIT_UPDATE_BLOCKED_TIME timer.
	/// </summary>
	public bool isBlocked;

	/// <summary>
	/// Shelf level read when a utility pick-up starts; -1 until one has started. PickUpItem removes
	/// the item from storage straight after reading the level, so the second phase uses this stored
	/// value instead of asking the storage location again.
	/// </summary>
	private int currentUtilityPickUpShelfHeight = -1;

	/// <summary>
	/// If still set when the unit is destroyed, OnDestroy asks Game to demand a replacement unit of
	/// the same type for the demand's source entity and player. UnsetSourceDemand clears it once
	/// the unit reaches its assignment.
	/// </summary>
	public UnitDemand sourceDemand;

	public UnitLifetimeStatsData lifetimeStatsData;

	/// <summary>
	/// GetBoostFactor sums the three boosts with 1. Pick-up, drop-off and processing durations are
	/// divided by that factor, and the locomotor receives it as a speed factor.
	/// </summary>
	private float baseBoost;

	private float proximityBoost;

	private float blessingBoost;

	public bool isCarryingRawMaterial;

	public int rawMaterialIndex;

	/// <summary>
	/// Scratch fields for FetchItem: the pier layers next to a boat's storage, and the layer the
	/// unit must reach to take the target item.
	/// </summary>
	private List<FloorTileLayer> tempFetchLayers = new List<FloorTileLayer>();

	public Vector3 zzz_ppUnitRenderRotation;

	public UnitID typeId;

	private FloorTileLayer tempFetchLayer;

	private int lastCompletionTick = -1;
	
	/// <summary>
	/// Change it through SetState, which also marks the entity dirty for rendering, or through
	/// SetStateNoDirty; both ignore the change once the unit is destroyed. Deserialise writes it
	/// directly.
	/// </summary>
	public State state { get; protected set; }

	public SubState subState { get; protected set; }

	public Building printingBuilding { get; protected set; }

	public Building workerBuilding { get; protected set; }

	public RoadBridge workerRoadBridge { get; protected set; }

	public Item carryingItem { get; protected set; }

	public Entity zzz_targetEntity { get; protected set; }

	public Flag targetFlag { get; protected set; }

	public Item targetItem { get; protected set; }

	public LandRoute landRoute { get; protected set; }

	/// <summary>
	/// Vehicle the unit is riding in, restored from ppParentVehicleUId after loading and cleared by
	/// LeaveVehicle.
	/// </summary>
	public Entity parentEntity { get; private set; }

	/// <summary>
	/// typeId round-trips through a byte, so UnitID values above 255 would not survive the setter.
	/// </summary>
	public override byte byteTypeId {
		get {
			return (byte)typeId;
		}
		set {
			typeId = (UnitID)value;
		}
	}

	/// <summary>
	/// Sets up a newly made unit in this order: owner registration, a generated shortName, the
	/// default display name, a locomotor on layer with rotation, timestamp data and a
	/// lifetime-stats component. The creation event is queued before base.OnCreation runs.
	/// </summary>
	public void OnCreation(Player owner, FloorTileLayer layer, FloorIntVector2 rotation, int workerBuildingUnitId) {
		SetOwner(owner);
		owner.AddUnit(this);
		buildingUnitId = workerBuildingUnitId;
		shortName = ResourceSingleton<NameGenerator>.Instance.GetName(this);
		SetName(Lexicon.GetName(typeId) + " " + shortName, false);
		// Boat captains get no locomotor from this method, so locomotorData is not created for
		// them here.
		if (typeId != UnitID.BOAT_CAPTAIN) {
			CreateLocomotor(layer, rotation);
		}
		CreateTimestampData();
		CreateDataComponent(new UnitLifetimeStatsData());
		// Only owners with an ai2 whose scenarioDifficulty is HARD get the codex base boost; other
		// owners keep a base boost of 0.
		if (owner.ai2 != null && owner.ai2.scenarioDifficulty == ScenarioDifficulty.HARD) {
			SetBaseBoost(Game.instance.codex.globalInfo.aiHardModeBaseBoost);
		}
		AddEvent(EntityEvent.Type.OnCreation);
		base.OnCreation();
	}

	/// <summary>
	/// Runs after every entity has been deserialised. It turns the stored uids into references and
	/// re-subscribes the destroy handlers, which Serialise does not write. It repairs utility and
	/// carrier units left in a state that needs an item they no longer have, recording these
	/// repairs as user commands for the owner instead of applying them directly. Finally it
	/// restores completionProcessingTick from a pending pick-up or drop-off timestamp.
	/// </summary>
	public override void OnPostDeserialise() {
		base.OnPostDeserialise();
		// Re-adds the unit to the owner's units, as OnCreation does for a new unit; units.Count
		// also feeds the idle delay in OnCompleteIdleActivity.
		if (ownerData.owner != null) {
			ownerData.owner.AddUnit(this);
		}
		// Resubscribing means a flag destroyed after loading still sends the unit back to a
		// printer through RouteFlag_onDestroyed.
		if (ppRouteNextFlagUId > -1) {
			routeNextFlag = Game.instance.GetEntityByUId<Flag>(ppRouteNextFlagUId);
			if (routeNextFlag != null) {
				routeNextFlag.onDestroyed += RouteFlag_onDestroyed;
			}
		}
		if (ppPrintingBuildingUId > -1) {
			printingBuilding = Game.instance.GetEntityByUId<Building>(ppPrintingBuildingUId);
		}
		if (ppWorkerBuildingUId > -1) {
			workerBuilding = Game.instance.GetEntityByUId<Building>(ppWorkerBuildingUId);
		}
		if (ppWorkerRoadBridgeUId > -1) {
			workerRoadBridge = Game.instance.GetEntityByUId<RoadBridge>(ppWorkerRoadBridgeUId);
		}
		if (ppCarryingItemUId > -1) {
			Item i = Game.instance.GetEntityByUId<Item>(ppCarryingItemUId);
			if (i == null) {
				Debug.Log("Unit[" + uid + "].OnPostDes() null carrying item - ppCarryingItemUId:" + ppCarryingItemUId); 
			}
			// SetCarryingItem is called only when the lookup found the item, because it
			// dereferences the item to subscribe onDestroyed.
			if (i != null) {
				SetCarryingItem(i);
			}
		}
		// For saves with currentBundleVersion 435 or above, the target item is restored without
		// AssignUnit, so the item keeps its own assignment as loaded. Below 435, SetTargetItem
		// assigns this unit to the item again, and a missing item is only logged.
		if (ppTargetItemUId > -1) {
			Item targetItem = Game.instance.GetEntityByUId<Item>(ppTargetItemUId);
			if (Game.instance.currentBundleVersion >= 435) {
				this.targetItem = targetItem;
			} else if (targetItem != null) {
				SetTargetItem(targetItem);
			} else {
				Debug.LogError("NULL TARGET ITEM - ppTargetItemUId:" + ppTargetItemUId + ", unit:" + uid);
			}
		}
		// Utility units in TRANSPORTING_ITEM, DROPPING_OFF_ITEM_UTILITY_B or FETCHING_ITEM act on
		// an item in that state, so when that item is now null they are sent back to idle. Only
		// the first matching case records a ForceReturnToIdleProcessingUserCommand. The log
		// appears only in the editor and only for games created with bundle version 509 or later.
		if (workerBuilding != null && typeId == UnitID.UTILITY) {
			if (carryingItem == null && state == State.TRANSPORTING_ITEM) {
				if (Game.instance.creationBundleVersion >= 509 && Application.isEditor) {
					Debug.LogError("Unit[" + uid + "].OnPostDes() stuck TRANSPORTING_ITEM - force return to idle - ppCarryingItemUId:" + ppCarryingItemUId);
				}
				Game.instance.RecordUserCommand(new ForceReturnToIdleProcessingUserCommand(this), ownerData.owner);
			} else if (carryingItem == null && state == State.DROPPING_OFF_ITEM_UTILITY_B) {
				if (Game.instance.creationBundleVersion >= 509 && Application.isEditor) {
					Debug.LogError("Unit[" + uid + "].OnPostDes() stuck DROPPING_OFF_ITEM_UTILITY_B - force return to idle - ppCarryingItemUId:" + ppCarryingItemUId);
				}
				Game.instance.RecordUserCommand(new ForceReturnToIdleProcessingUserCommand(this), ownerData.owner);
			} else if (targetItem == null && state == State.FETCHING_ITEM) {
				if (Game.instance.creationBundleVersion >= 509 && Application.isEditor) {
					Debug.LogError("Unit[" + uid + "].OnPostDes() stuck FETCHING_ITEM - force return to idle - ppTargetItemUId:" + ppTargetItemUId);
				}
				Game.instance.RecordUserCommand(new ForceReturnToIdleProcessingUserCommand(this), ownerData.owner);
			}
		}
		// A carrier in DROPPING_OFF_ITEM with no load gets a ForceCarrierCheckUserCommand instead;
		// here the log does not depend on the editor.
		if (typeId == UnitID.CARRIER && carryingItem == null && state == State.DROPPING_OFF_ITEM) {
			if (Game.instance.creationBundleVersion >= 509) {
				Debug.LogError("Unit[" + uid + "].OnPostDes() stuck DROPPING_OFF_ITEM - force return to idle - ppCarryingItemUId:" + ppCarryingItemUId);
			}
			Game.instance.RecordUserCommand(new ForceCarrierCheckUserCommand(this), ownerData.owner);
		}
		if (ppTargetFlagUId > -1) {
			Flag flag = Game.instance.GetEntityByUId<Flag>(ppTargetFlagUId);
			if (flag != null) {
				SetTargetFlag(flag);
			} else {
				Debug.Log("NULL TARGET FLAG - ppTargetFlagUId:" + ppTargetFlagUId + ", unit:" + uid);
			}
		}
		// For an unblocked carrier in a game created before bundle version 1666, the route's
		// recorded blocked time is reset to 0 ticks.
		if (ppLandRouteUId > -1) {
			landRoute = Game.instance.GetEntityByUId<LandRoute>(ppLandRouteUId);
			if (!isBlocked && Game.instance.creationBundleVersion < 1666) {
				landRoute.UpdateBlockedTime(0);
			}
		}
		// The sub-location object is decoded fresh, so it is attached to the ReusableData pool
		// before its own post-deserialise step. OnDestroy can then Release it like one taken from
		// GetLayerSubLocation.
		if (pathIdleLayerSubLocation != null) {
			ReusableData.SetLayerSubLocationPool(pathIdleLayerSubLocation);
			pathIdleLayerSubLocation.OnPostDeserialise();
		}
		if (ppParentVehicleUId > -1) {
			parentEntity = Game.instance.GetEntityByUId<Entity>(ppParentVehicleUId);
		}
		if (ppCheckReplaceItemUId > -1) {
			checkReplaceItem = Game.instance.GetEntityByUId<Item>(ppCheckReplaceItemUId);
		}
		if (sourceDemand != null) {
			sourceDemand.OnPostDeserialise();
		}

		// Restores the end tick of an interrupted pick-up or drop-off so GetProgress shows the
		// right fraction after loading. The else-if chain stops at the first key found, in the
		// order pick-up, shelf A, shelf B, drop-off, drop-off shelf A, drop-off shelf B. A failed
		// TryGetValue sets utimestamp to 0. So when no key exists, the -2 start value is
		// overwritten and the > 0 test skips the assignment.
		int utimestamp = -2;
		if (timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM, out utimestamp)) {} else if (timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_A, out utimestamp)) {} else if (timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_B, out utimestamp)) {} else if (timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM, out utimestamp)) {} else if (timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_A, out utimestamp)) {} else if (timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_B, out utimestamp)) {}
		if (utimestamp > 0) {
			completionProcessingTick = utimestamp;
		}
		// Runs last, after workerBuilding and the timestamps are in place, because the check logs
		// the building and reads the timestamp table.
		ValidateWorkerProcessing();
	}

	/// <summary>
	/// Destroys the carried item and any live target item together with the unit, and demands a
	/// replacement while a source demand is still pending. It then detaches from the route, the
	/// worker building and the target item. UnsetLandRoute also removes the unit's blocked-unit
	/// entries from the flags and the owner.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		if (carryingItem != null) {
			Game.instance.DestroyItem(ownerData.owner, carryingItem);
		}
		if (targetItem != null && !targetItem.isDestroyed) {
			Game.instance.DestroyItem(ownerData.owner, targetItem);
		}
		if (sourceDemand != null) {
			Game.instance.DemandUnit(typeId, sourceDemand.sourcingEntity, sourceDemand.player, sourceDemand.buildingUnitId);
		}
		UnsetLandRoute();
		UnsetWorkerBuilding();
		UnsetTargetItem();
		// The pooled idle sub-location goes back to the pool and the field is nulled, so this unit
		// holds no reference to the pooled object afterwards.
		if (pathIdleLayerSubLocation != null) {
			pathIdleLayerSubLocation.Release();
			pathIdleLayerSubLocation = null;
		}
	}

	/// <summary>
	/// The carried item's render follows the unit's own: CreateRender creates it alongside the
	/// unit's render, and this method removes it first.
	/// </summary>
	public override void DestroyRender() {
		if (carryingItem != null) {
			carryingItem.DestroyRender();
		}
		base.DestroyRender();
	}

	/// <summary>
	/// Sets state and picks the render dirty flags by group. IDLE and QUEUED clear them. Walking
	/// states mark POSITION then ANIMATION, and in-place actions pass the same two with ANIMATION
	/// first. WORKER_RECOLLECTING, PROCESSING_2, WORKER_FROM_PROCESSING_2, UPGRADING and DESTROYED
	/// change no flags. A destroyed unit keeps its last state.
	/// </summary>
	public void SetState(State newState) {
		if (isDestroyed) {
			return;
		}
		state = newState;
		switch (state) {
		case State.IDLE:
		case State.QUEUED:
			ClearDirty();
			break;
		case State.RETURNING_TO_IDLE:
		case State.CARRIER_ASSIGNING:
		case State.FETCHING_ITEM:
		case State.TRANSPORTING_ITEM:
		case State.zzz_DELIVERING_ITEM:
		case State.WORKER_ASSIGNING:
		case State.WORKER_TO_PROCESSING:
		case State.WORKER_FROM_PROCESSING:
		case State.WORKER_PROCESSING_2:
		case State.TO_CONSTRUCTING:
		case State.RECYCLING:
			ChangeDirty(EntityDirtyType.POSITION, EntityDirtyType.ANIMATION);
			break;
		case State.CONSTRUCTION_PROCESSING:
		case State.WORKER_PROCESSING:
		case State.RESEARCHING:
		case State.PICKING_UP_ITEM:
		case State.PICKING_UP_ITEM_UTILITY_A:
		case State.PICKING_UP_ITEM_UTILITY_B:
		case State.DROPPING_OFF_ITEM:
		case State.DROPPING_OFF_ITEM_UTILITY_A:
		case State.DROPPING_OFF_ITEM_UTILITY_B:
		case State.WORKER_INTO_PROCESSING:
		case State.WORKER_OUT_OF_PROCESSING:
		case State.UNDER_DESTRUCTION_1:
		case State.DECONSTRUCTION_PROCESSING:
			ChangeDirty(EntityDirtyType.ANIMATION, EntityDirtyType.POSITION);
			break;
		}
	}

	/// <summary>
	/// Has the same destroyed-unit guard as SetState but leaves the dirty flags as they are.
	/// </summary>
	public void SetStateNoDirty(State newState) {
		if (!isDestroyed) {
			state = newState;
		}
	}

	public void SetSubState(SubState newSubState) {
		subState = newSubState;
	}

	/// <summary>
	/// Returns true only when the value actually changes. workerBuilding must be set, because its
	/// idle count for typeId is always adjusted. Its production idle check also runs for every type
	/// but BUILDER when the building has production data. Utility and military repairer units emit
	/// no sleep events. Other types emit start or end sleep, and on waking also cancel the idle
	/// activity with newSubState.
	/// </summary>
	public virtual bool SetSleeping(bool isOn, SubState newSubState = SubState._NONE) {
		if (isSleeping != isOn) {
			isSleeping = isOn;
			workerBuilding.AdjustIdleUnitCount(typeId, isSleeping);
			if (typeId != UnitID.BUILDER) {
				if (workerBuilding.productionData != null) {
					workerBuilding.productionData.CheckProductionIdle();
				}
			}
			if (typeId != UnitID.UTILITY && typeId != UnitID.MILITARY_REPAIRER) {
				EntityEvent.Type eventType = isSleeping ? EntityEvent.Type.UnitStartSleep : EntityEvent.Type.UnitEndSleep;
				AddEvent(eventType);
				if (!isSleeping) {
					OnCancelIdleActivity(newSubState);
				}
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Arms the idle cycle: UNIT_START_IDLE fires after a delay of 4, and ProcessAction routes it
	/// to OnDoIdleActivity.
	/// </summary>
	protected virtual void OnEnterIdle() {
		timestampData.MarkNextTimestamp(TimestampAction.UNIT_START_IDLE, 4f);
	}

	/// <summary>
	/// Returns false and changes nothing unless the unit is still IDLE, which guards against the
	/// timer firing after the unit has left IDLE; otherwise it clears the sub-state and returns
	/// true.
	/// </summary>
	protected virtual bool OnDoIdleActivity() {
		if (state != State.IDLE) {
			return false;
		}
		subState = SubState._NONE;
		return true;
	}

	/// <summary>
	/// Begins an idle animation of length animLength. It marks animation dirty, announces the
	/// current subState and schedules UNIT_COMPLETE_IDLE. It also keeps the start and completion
	/// ticks, so GetProgress works for IDLE.
	/// </summary>
	protected void StartIdleActivity(float animLength) {
		SetDirty(EntityDirtyType.ANIMATION);
		AddEvent(EntityEvent.Type.UnitStartIdle, (int)subState);
		startedProcessingTick = Game.instance.gameTick;
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_IDLE, animLength);
	}

	/// <summary>
	/// Sets the new sub-state. The idle-complete event is sent only when that sub-state is _NONE,
	/// so waking into a specific animation sends no idle-complete event.
	/// </summary>
	protected void OnCancelIdleActivity(SubState newSubState = SubState._NONE) {
		subState = newSubState;
		if (subState == SubState._NONE) {
			AddEvent(EntityEvent.Type.UnitCompleteIdle);
		}
	}

	/// <summary>
	/// Ends an idle animation and schedules the next one after a random delay that grows with the
	/// owner's unit count. units.Count / 20 is integer division, so 45 units add 2. That gives a
	/// range of 7 to 14 by default, or minRndLength+2 to maxRndLength+2 when a positive minimum is
	/// passed. isIdling is cleared even when the unit has since left IDLE.
	/// </summary>
	protected virtual void OnCompleteIdleActivity(float minRndLength = -1, float maxRndLength = -1) {
		isIdling = false;
		if (state != State.IDLE) {
			return;
		}
		subState = SubState._NONE;
		AddEvent(EntityEvent.Type.UnitCompleteIdle);
		UnsetDirty(EntityDirtyType.ANIMATION);
		int rndInt = Mathf.FloorToInt(Convert.ToInt32(ownerData.owner.units.Count / 20));
		if (minRndLength > 0) {
			timestampData.MarkNextTimestamp(TimestampAction.UNIT_START_IDLE, GameRender.instance.xxHash.Range(minRndLength + rndInt, maxRndLength + rndInt));
		} else {
			timestampData.MarkNextTimestamp(TimestampAction.UNIT_START_IDLE, GameRender.instance.xxHash.Range(5f + rndInt, 12f + rndInt));
		}
	}

	/// <summary>
	/// Records the victory tick and tells the event stream whether the unit was idle (1) or busy
	/// (0). Idle carriers and utility units lose their pending idle timestamps, so OnDoIdleActivity
	/// and OnCompleteIdleActivity cannot reset the VICTORY_DANCING sub-state.
	/// </summary>
	public void OnGameComplete() {
		victoryStartTick = Game.instance.gameTick;
		bool initialState = state == State.IDLE;
		AddEvent(EntityEvent.Type.UnitOnGameComplete, initialState ? 1 : 0);
		
		if (initialState) {
			if (typeId == UnitID.CARRIER || typeId == UnitID.UTILITY) {
				timestampData.RemoveNextTimestamp(TimestampAction.UNIT_START_IDLE);
				timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_IDLE);
				subState = SubState.VICTORY_DANCING;
				SetDirty(EntityDirtyType.ANIMATION);
			}
		}
	}

	/// <summary>
	/// Stores the carrier's road and places its idle spot at the middle of the route's layers. With
	/// an odd count, e.g. 5, it is the centre layer, index 2. With an even count, e.g. 4, mid is 2
	/// and dir points from layer 2 to layer 1. The spot then sits on layer 2 shifted half a tile
	/// toward layer 1, on the border of the two central tiles. Each call takes a new pooled
	/// sub-location.
	/// </summary>
	public void SetRoad(LandRoute newRoad) {
		landRoute = newRoad;
		pathIdleLayerSubLocation = ReusableData.GetLayerSubLocation();
		if (landRoute.layers.Count % 2 == 1) {
			pathIdleLayerSubLocation.layer = landRoute.layers[Mathf.FloorToInt(landRoute.layers.Count / 2)];
		} else {
			int mid = Mathf.FloorToInt(landRoute.layers.Count / 2);
			FloorIntVector2 dir = landRoute.layers[mid - 1].coord - landRoute.layers[mid].coord;
			pathIdleLayerSubLocation.layer = landRoute.layers[mid];
			pathIdleLayerSubLocation.subX = (dir.x / 2f);
			pathIdleLayerSubLocation.subY = (dir.y / 2f);
		}
	}

	/// <summary>
	/// Withdraws a blocked carrier from both flags' and the owner's blocked-unit records before
	/// dropping the route; isBlocked itself is left unchanged.
	/// </summary>
	public void UnsetLandRoute() {
		if (isBlocked && landRoute != null) {
			landRoute.flag1?.UpdateBlockedUnit(this, false);
			landRoute.flag2?.UpdateBlockedUnit(this, false);
			ownerData.owner.UpdateBlockedRoad(this, false);
		}
		landRoute = null;
	}

	/// <summary>
	/// On a flag, only that flag is checked, as the current position. Otherwise flag1 is tried
	/// first and flag2 only when flag1 yields no job, both as not being at the flag.
	/// </summary>
	public void ForceCarrierRecheck() {
		if (locomotorData.currentLayer.flag != null) {
			CheckJobAtFlag(locomotorData.currentLayer.flag, true);
		} else {
			if (!CheckJobAtFlag(landRoute.flag1, false)) {
				CheckJobAtFlag(landRoute.flag2, false);
			}
		}
	}

	/// <summary>
	/// Carriers and utility units first drop every pending pick-up and drop-off completion
	/// timestamp, so an interrupted action cannot complete after the unit has turned back. Carriers
	/// then walk to the road's idle spot and ignore overrideState. All other types go to their
	/// worker home in overrideState.
	/// </summary>
	public void ReturnToIdle(State overrideState = State.RETURNING_TO_IDLE) {
		switch (typeId) {
		case UnitID.CARRIER:
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_A);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_B);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_A);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_B);
			ReturnToCarrierIdle();
			break;
		case UnitID.BUILDER:
			ReturnToWorkerIdle(overrideState);
			break;
		case UnitID.UTILITY:
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_A);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_B);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_A);
			timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_B);
			ReturnToWorkerIdle(overrideState);
			break;
		default:
			ReturnToWorkerIdle(overrideState);
			break;
		}
	}

	/// <summary>
	/// The state is set even without a land route, which leaves such a carrier in RETURNING_TO_IDLE
	/// without movement. Otherwise the road's tiles between the idle layer and the current layer
	/// become the path, ending on the idle sub-location.
	/// </summary>
	private void ReturnToCarrierIdle() {
		SetState(State.RETURNING_TO_IDLE);

		
		if (landRoute == null) {
			return;
		}
		ReusableData.tempLayers.Clear();
		landRoute.GetTilesToTile(ReusableData.tempLayers, pathIdleLayerSubLocation.layer, locomotorData.currentLayer);
		locomotorData.SetFloorTileLayerSequence(ReusableData.tempLayers, pathIdleLayerSubLocation.Clone());
	}

	/// <summary>
	/// Sends the unit to a building that can create units; ReachDestination destroys units that
	/// arrive in RECYCLING. If no such building, or no route to it, can be found, the unit is
	/// destroyed on the spot. Every exit returns the pooled toLayers list. With
	/// shouldClearSourceDemand false the pending demand is kept, so OnDestroy still requests a
	/// replacement.
	/// </summary>
	public void RecycleToPrinter(bool shouldClearSourceDemand = true) {
		timestampData.ClearNextTimestamps();
		if (shouldClearSourceDemand) {
			UnsetSourceDemand();
		}
		targetItem = null;
		Building buildingToRecycle = null;
		Flag printerLandFlag = null;
		FloorTileLayer orgLayer = locomotorData.currentLayer;
		// Inside a building the search starts from its main entrance, and a building that can
		// create units is used directly.
		if (locomotorData.currentLayer.occupier != null && locomotorData.currentLayer.occupier.type == EntityInfo.Type.BUILDING) {
			Building occupier = locomotorData.currentLayer.occupier as Building;
			orgLayer = occupier.occupierData.GetMainEntranceLayer();
			if (occupier.CanCreateUnit()) {
				buildingToRecycle = occupier;
			}
		}
		List<FloorTileLayer> toLayers = ReusableData.GetLayerList();
		// Without such a building, the unit heads for a flag: the one on the origin layer, or else
		// the nearest available flag found by the pathfinder. toLayers is passed to that search,
		// and its contents are later placed before the road route. Finding no flag destroys the
		// unit. RecycleUnit then picks the building reached from that flag.
		if (buildingToRecycle == null && ownerData.owner != null) {
			printerLandFlag = orgLayer?.flag;
			if (printerLandFlag == null && orgLayer != null) {
				var layerHash = ReusableData.GetLayerHash();
				FloorTileLayerPathfinder.CalculateNearestAvailableFlag(toLayers, ownerData.owner, null, orgLayer, 50, 0, layerHash, ref printerLandFlag);
				ReusableData.Release(layerHash);
				if (printerLandFlag == null) {
					ReusableData.Release(toLayers);
					Game.instance.DestroyUnit(this);
					return;
				}
			}
			
			if (printerLandFlag != null) {
				RoutePathfinder.RecycleUnit(printerLandFlag, out buildingToRecycle);
			}
		}

		if (buildingToRecycle == null) {
			ReusableData.Release(toLayers);
			Game.instance.DestroyUnit(this);
			return;
		}
		
		// The road route starts at the flag when there is one, otherwise at the current layer, and
		// ends at the building's creation layer. An empty route destroys the unit.
		var routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes((printerLandFlag!=null) ? printerLandFlag.layer : locomotorData.currentLayer, buildingToRecycle.botCreationData.creationLayer);
		if (routeLayers.Count == 0) {
			ReusableData.Release(toLayers);
			Game.instance.DestroyUnit(this);
			return;
		}
		// Walking toLayers backwards and inserting each entry at index 0 keeps its order in front
		// of the road route. [a,b,c] before [x,y] becomes c,x,y, then b,c,x,y, then a,b,c,x,y.
		int i = toLayers.Count;
		while (i-->0) {
			routeLayers.Insert(0, toLayers[i]);
		}
		ReusableData.Release(toLayers);
		workerBuilding = null;
		SetState(State.RECYCLING);
		FloorTileLayerSubLocation hubLoc = ReusableData.GetLayerSubLocation();
		// The final stop is the centre of the creation layer, which is the last entry of the
		// route.
		hubLoc.layer = routeLayers[routeLayers.Count - 1];
		hubLoc.subX = 0;
		hubLoc.subY = 0;
		locomotorData.SetFloorTileLayerSequence(routeLayers, hubLoc);
	}

	/// <summary>
	/// Sends a worker back to its home spot, or a builder to its construction idle spot; does
	/// nothing without a worker building. If no route is found, the unit is teleported to the
	/// building's main base layer and the method retries once in WORKER_FROM_PROCESSING.
	/// recursiveCount stops further retries, so a second failure leaves the unit standing there in
	/// that state.
	/// </summary>
	private void ReturnToWorkerIdle(State overrideState = State.RETURNING_TO_IDLE, int recursiveCount = 0) {
		bool showDebug = false;
		if (workerBuilding == null) {
			return;
		}
		SetState(overrideState);
		// Builders have no unit position of their own (buildingUnitId -1): they wait at the construction site's idle spot.
		FloorTileLayerSubLocation hubLoc = typeId == UnitID.BUILDER ? GetBuilderHomeSubLoc() : GetWorkerHomeSubLoc();
		// Sets the pathfinder's shared debug switch to showDebug, which is false here, before
		// routing.
		FloorTileLayerPathfinder.isDebug = showDebug;
		List<FloorTileLayer> routeLayers = null;
		// Utility units prefer land routes and fall back to CalculateFloorTileLayerRoute.
		// Residents get an empty list, so only the final sub-location moves them. Other types
		// route with CalculateFloorTileLayerRoute directly.
		if (typeId == UnitID.UTILITY) {
			routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(locomotorData.currentLayer, hubLoc.layer);
			if (routeLayers.Count == 0) {
				routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, hubLoc.layer, 25000, false);
			}
		} else if (typeId == UnitID.RESIDENT) {
			routeLayers = ReusableData.tempLayers;
			routeLayers.Clear();
		} else {
			routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, hubLoc.layer, 25000, false);
		}
		// The leading layer is dropped only when another layer remains, so a one-layer route still
		// reaches the locomotor.
		if (routeLayers.Count > 1) {
			routeLayers.RemoveAt(0);
		}
		// Residents always take this branch, even with an empty route.
		if (routeLayers.Count > 0 || typeId == UnitID.RESIDENT) {
			locomotorData.SetFloorTileLayerSequence(routeLayers, hubLoc);
		} else {
			Debug.Log(ReusableData.FormatString("[{0}] Unit:{1} couldn't find a way home from {2} to {3}", Game.instance.gameTick, ToString(), locomotorData.currentLayer.ToString(), hubLoc.ToString()));
			locomotorData.SetInstantlyToLayer(workerBuilding.occupierData.mainBaseLayer);
			if (recursiveCount == 0) {
				ReturnToWorkerIdle(State.WORKER_FROM_PROCESSING, recursiveCount + 1);
			}
		}
	}

	public FloorTileLayerSubLocation GetWorkerHomeSubLoc() {
		return workerBuilding.GetHomeLayerSubLoc(this);
	}

	public FloorTileLayerSubLocation GetBuilderHomeSubLoc() {
		return workerBuilding.GetBuilderLayerSubLoc(this);
	}

	public FloorTileLayerSubLocation GetWorkerWorkSubLoc() {
		return workerBuilding.GetWorkLayerSubLoc(this);
	}

	/// <summary>
	/// Printer building while the unit is QUEUED. GetStatus shows its printing progress, and
	/// OnPrintingCompleted clears it.
	/// </summary>
	public void SetPrintingBuilding(Building building) {
		printingBuilding = building;
	}

	public void OnPrintingCompleted() {
		printingBuilding = null;
	}

	/// <summary>
	/// Records the building and the unit's slot in it. Every type except utility and builder is
	/// renamed to the building's worker name plus shortName, as a non-custom name.
	/// </summary>
	public void SetWorkerBuilding(Building building, int unitIndex) {
		workerBuilding = building;
		workerBuildingUnitIndex = unitIndex;
		if (typeId != UnitID.UTILITY && typeId!= UnitID.BUILDER) {
			SetName(Lexicon.GetBuildingWorkerName(workerBuilding.typeId) + " " + shortName, false);
		}
	}

	/// <summary>
	/// Tells the building through UnassignUnit before clearing the reference; a unit with no
	/// building is left unchanged.
	/// </summary>
	public void UnsetWorkerBuilding() {
		if (workerBuilding != null) {
			workerBuilding.UnassignUnit(this);
			workerBuilding = null;
		}
	}

	public void SetWorkerRoadBridge(RoadBridge roadBridge, int unitIndex) {
		workerRoadBridge = roadBridge;
		workerRoadBridgeUnitIndex = unitIndex;
	}

	public void SetTargetFlag(Flag flag) {
		targetFlag = flag;
	}

	/// <summary>
	/// targetItem must not be null, because the item is told through AssignUnit which unit is
	/// coming for it.
	/// </summary>
	public void SetTargetItem(Item targetItem) {
		this.targetItem = targetItem;
		this.targetItem.AssignUnit(this);
	}

	/// <summary>
	/// Releases the item's assignment, passing shouldResetUnit on, and clears the reference; does
	/// nothing when there is no target.
	/// </summary>
	public void UnsetTargetItem(bool shouldResetUnit = false) {
		if (targetItem != null) {
			targetItem.UnassignUnit(shouldResetUnit);
			targetItem = null;
		}
	}

	/// <summary>
	/// Starts walking to targetItem and stops beside its storage. A unit already holding an item
	/// with no next storage location first reserves a slot for it at targetFlag, with targetItem as
	/// the item it will replace, so targetFlag must be set in that case. The destination depends on
	/// what holds the item's storage: an adjacent pier for a boat, the adjacent platform for a
	/// train hopper, otherwise the storage block's own tile.
	/// </summary>
	public void FetchItem(Item targetItem, Flag targetFlag = null) {
		SetState(State.FETCHING_ITEM);
		SetTargetItem(targetItem);
		SetTargetFlag(targetFlag);
		if (carryingItem != null && carryingItem.nextStorageLocation == null) {
			targetFlag.storageData.AllocateItem(carryingItem, false, targetItem);
		}
		List<FloorTileLayer> routeLayers = ReusableData.GetLayerList();
		bool additionalStep = false;
		if (targetItem == null) {
			UnityEngine.Debug.LogError(ReusableData.FormatString("targetItem is null for unit:{0}, targetFlag:{1}, tick:{2}", this, (targetFlag != null) ? targetFlag.ToString() : "[null]", Game.instance.gameTick));
		} else if (targetItem.currentStorageLocation == null) {
			UnityEngine.Debug.LogError(ReusableData.FormatString("targetItem.currentStorageLocation is null for targetItem:{0}, unit:{1}, targetFlag:{2}, tick:{3}", targetItem, this, (targetFlag != null) ? targetFlag.ToString() : "[null]", Game.instance.gameTick));
		} else if (targetItem.currentStorageLocation.storageBlock.entityStorage.entity == null) {
			UnityEngine.Debug.LogError(ReusableData.FormatString("targetItem.currentStorageLocation.storageBlock.entityStorage.entity is null for targetItem:{3}, unit:{0}, targetFlag:{1}, tick:{2}", targetItem, this, (targetFlag != null) ? targetFlag.ToString() : "[null]", Game.instance.gameTick));
		} else if (targetItem.currentStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.BOAT) {
			// Pier layers are tried from last to first, and the first one with an internal route
			// wins; tempFetchLayer keeps the last layer tried.
			tempFetchLayers = workerBuilding.pierData.GetAdjacentPierLayers(targetItem.currentStorageLocation.storageBlock);
			int i = tempFetchLayers.Count;
			while (i-->0) {
				tempFetchLayer = tempFetchLayers[i];
				FloorTileLayerPathfinder.CalculateFloorTileLayerInternalRoute(routeLayers, locomotorData.currentLayer, tempFetchLayers[i]);
				if (routeLayers.Count > 0) {
					break;
				}
			}
		} else if (targetItem.currentStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.TRAIN_HOPPER) {
			// A hopper item is fetched from the station platform beside the hopper. That platform
			// becomes tempFetchLayer, with no route computed yet.
			TrainHopper hopper = targetItem.currentStorageLocation.storageBlock.entityStorage.entity as TrainHopper;
			tempFetchLayer = workerBuilding.trainStationData.GetAdjacentPlatform(hopper).occupierData.mainBaseLayer;
		} else {
			// For ordinary storage the route is computed to the storage tile, and additionalStep
			// later removes that tile, so the unit stops on the tile before it.
			tempFetchLayer = targetItem.currentStorageLocation.storageBlock.GetLayer();
			additionalStep = true;
		}

		// A unit with both a target flag and a land route walks the road's tiles to the flag.
		// Other carriers route over land routes, utility units over paths and then any ground, and
		// all remaining types directly.
		if (routeLayers == null || routeLayers.Count == 0) {
			if (targetFlag != null && landRoute != null) {
				landRoute.GetTilesToFlag(routeLayers, targetFlag, locomotorData.currentLayer);
			} else if (typeId == UnitID.CARRIER) {
				FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(routeLayers, locomotorData.currentLayer, tempFetchLayer);
			} else if (typeId == UnitID.UTILITY) {
				FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverPaths(routeLayers, locomotorData.currentLayer, tempFetchLayer);
				if (routeLayers.Count == 0) {
					FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(routeLayers, locomotorData.currentLayer, tempFetchLayer, 25000);
				}
			} else {
				FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(routeLayers, locomotorData.currentLayer, tempFetchLayer, 25000);
			}
		}
		// No route means the unit already stands where it must, so ReachDestination runs at once
		// and the arrival is handled immediately.
		if (routeLayers.Count == 0) {
			ReachDestination();
			ReusableData.Release(routeLayers);
			return;
		}
		if (additionalStep && routeLayers[routeLayers.Count - 1] == tempFetchLayer) {
			routeLayers.RemoveAt(routeLayers.Count - 1);
		}

		// If removing the storage tile emptied the route, the current layer is put back so the
		// locomotor still gets a last layer for the standing position.
		if (routeLayers.Count == 0) {
			routeLayers.Add(locomotorData.currentLayer);
		}
		// The standing position on the last layer faces the storage tile. Along the facing axis a
		// utility unit stands 0.1 from the layer centre and other units 0.5, at the tile edge;
		// across it the unit lines up with the slot's sub-location. For storage to the north (dir
		// 0,1) a carrier gets subX = slotSub.x and subY = 0.5. Any other dir leaves the sub values
		// as the pool supplied them.
		var lastLayer = routeLayers[routeLayers.Count - 1];
		FloorTileLayerSubLocation layerStorageLoc = ReusableData.GetLayerSubLocation();
		layerStorageLoc.layer = lastLayer;
		FloorIntVector2 dir = targetItem.currentStorageLocation.storageBlock.GetLayer().coord - lastLayer.coord;
		FloorVector2 slotSub = targetItem.currentStorageLocation.GetSlotSubLocation();

		if (typeId == UnitID.UTILITY) {
			if (dir.x == 0 && dir.y == 1) {
				layerStorageLoc.subX = slotSub.x;
				layerStorageLoc.subY = 10f / 100f;
			} else if (dir.x == 0 && dir.y == -1) {
				layerStorageLoc.subX = slotSub.x;
				layerStorageLoc.subY = -10f / 100f;
			} else if (dir.x == 1 && dir.y == 0) {
				layerStorageLoc.subY = slotSub.y;
				layerStorageLoc.subX = 10f / 100f;
			} else if (dir.x == -1 && dir.y == 0) {
				layerStorageLoc.subY = slotSub.y;
				layerStorageLoc.subX = -10f / 100f;
			}
		} else {
			if (dir.x == 0 && dir.y == 1) {
				layerStorageLoc.subX = slotSub.x;
				layerStorageLoc.subY = 50f / 100f;
			} else if (dir.x == 0 && dir.y == -1) {
				layerStorageLoc.subX = slotSub.x;
				layerStorageLoc.subY = -50f / 100f;
			} else if (dir.x == 1 && dir.y == 0) {
				layerStorageLoc.subY = slotSub.y;
				layerStorageLoc.subX = 50f / 100f;
			} else if (dir.x == -1 && dir.y == 0) {
				layerStorageLoc.subY = slotSub.y;
				layerStorageLoc.subX = -50f / 100f;
			}
		}
		// The current layer is stripped from the front when present, so the path starts at the
		// next tile.
		if (routeLayers[0] == locomotorData.currentLayer) {
			routeLayers.RemoveAt(0);
		}
		locomotorData.SetFloorTileLayerSequence(routeLayers, layerStorageLoc);
		ReusableData.Release(routeLayers);
	}

	/// <summary>
	/// Called after a carrier's drop-off at a flag and from ReachFlag. An item at the flag already
	/// assigned to this unit is picked up first, and any further items assigned to it are released.
	/// Otherwise the carrier tries, in order: a job at this flag, the swap item in
	/// checkReplaceItem, and an item at the opposite flag bound for this one. If none applies, it
	/// walks back to its idle spot.
	/// </summary>
	private void CheckCarrierPickUpAtFlag(Flag flag, bool isAtFlag = true) {
		ReusableData.tempItems.Clear();
		flag.storageData.GetAllStoredItems(ReusableData.tempItems);
		int rng = ReusableData.tempItems.Count;
		Item luckyItem = null;
		// Scanning from the end means the item kept is the matching one stored last in tempItems.
		while (rng-- > 0) {
			Item item = ReusableData.tempItems[rng];
			if (item.assignedUnit == this) {
				if (luckyItem == null) {
					luckyItem = item;
				} else {
					item.UnassignUnit();
				}
			}
		}
		if (luckyItem != null) {
			SetTargetItem(luckyItem);
			PickUpItem(luckyItem);
		} else {
			if (!CheckJobAtFlag(flag, isAtFlag)) {
				if (checkReplaceItem != null) {
					SetTargetItem(checkReplaceItem);
					PickUpItem(checkReplaceItem);
				} else {
					Flag otherFlag = landRoute.GetOppositeFlag(flag);
					Item otherItem = otherFlag.CheckItemJobForUnit(this, flag);
					if (otherItem != null) {
						FetchItem(otherItem, otherFlag);
					} else {
						ReturnToCarrierIdle();
					}
				}
			}
		}
	}

	/// <summary>
	/// A carrier can take a new item at flag only while idle or heading to idle. It must also be
	/// empty-handed, or carry a load whose next connection ends at this very flag.
	/// </summary>
	public bool IsCarrierAvailableForItemJob(Flag flag) {
		if (state == State.IDLE || state == State.RETURNING_TO_IDLE) {
			if (carryingItem == null) {
				return true;
			}
			if (carryingItem.nextTransportConnection != null && carryingItem.nextTransportConnection.GetEndFlag() == flag) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Does nothing unless the blocked value changes. Blocking records the start tick, arms the
	/// periodic UNIT_UPDATE_BLOCKED_TIME check and registers only with flag. Unblocking cancels the
	/// timer, reports the blocked time, and unregisters from both of the route's flags, whatever
	/// flag is passed. The owner's blocked-road record and an event follow either way.
	/// </summary>
	private void ToggleBlocked(bool isBlocked, Flag flag) {
		if (this.isBlocked != isBlocked) {
			this.isBlocked = isBlocked;
			if (isBlocked) {
				startBlockedTick = Game.instance.gameTick;
				timestampData.MarkNextTimestamp(TimestampAction.UNIT_UPDATE_BLOCKED_TIME, this.GetInfo<UnitInfo>().blockedCheckInterval);
			} else {
				// isBlocked is already false at this point, so UpdateBlockedTime reports 0 ticks
				// to the route.
				startBlockedTick = -1;
				timestampData.RemoveNextTimestamp(TimestampAction.UNIT_UPDATE_BLOCKED_TIME);
				UpdateBlockedTime();
			}
			if (isBlocked) {
				flag.UpdateBlockedUnit(this, isBlocked);
			} else {
				landRoute.flag1.UpdateBlockedUnit(this, isBlocked);
				landRoute.flag2.UpdateBlockedUnit(this, isBlocked);
			}
			ownerData.owner.UpdateBlockedRoad(this, isBlocked);
			AddEvent(EntityEvent.Type.UnitCarrierToggleBlocked, isBlocked ? 1 : 0);
		}
	}

	/// <summary>
	/// Ticks since the carrier became blocked, or 0 when it is not blocked: blocked at tick 1200
	/// and now at 1500 gives 300.
	/// </summary>
	public int GetBlockedTicks() {
		if (!isBlocked) {
			return 0;
		}
		return Game.instance.gameTick - startBlockedTick;
	}

	/// <summary>
	/// Reports how long this carrier has been blocked to its road, capped at 8000 ticks, and
	/// reschedules itself. Past 1200 ticks it reroutes waiting items at either flag, and also the
	/// load itself from the flag opposite the load's end flag if that flag has room. Blocked since
	/// tick 1000 and now at 2500 gives 1500, which is reported as is and triggers rerouting; at
	/// tick 10000 it would report 8000.
	/// </summary>
	private void UpdateBlockedTime() {
		int blockedTicks = isBlocked ? Game.instance.gameTick - startBlockedTick : 0;
		if (blockedTicks > 8000) {
			blockedTicks = 8000;
		}
		landRoute.UpdateBlockedTime(blockedTicks);
		timestampData.MarkNextTimestamp(TimestampAction.UNIT_UPDATE_BLOCKED_TIME, this.GetInfo<UnitInfo>().blockedCheckInterval);
		if (blockedTicks > 1200) {
			List<Item> storedItems = ReusableData.GetItemList();
			landRoute.flag1.storageData.GetAllStoredItems(storedItems);
			foreach (Item item in storedItems) {
				// At flag1, items with no next connection, or one ending at flag2, would need this
				// road, as would items whose building-flag connection has lost its building. These
				// get a new route from flag1; flag2 is handled the same way in reverse.
				if (item.nextTransportConnection == null || item.nextTransportConnection.GetEndFlag() == landRoute.flag2) {
					item.RefreshRoute(landRoute.flag1, null, null, null);
				} else if (item.nextTransportConnection.type == TransportConnection.Type.BUILDING_FLAG && item.nextTransportConnection.GetEndBuilding() == null) {
					item.RefreshRoute(landRoute.flag1, null, null, null);
				}
			}
			storedItems.Clear();
			landRoute.flag2.storageData.GetAllStoredItems(storedItems);
			foreach (Item item in storedItems) {
				if (item.nextTransportConnection == null || item.nextTransportConnection.GetEndFlag() == landRoute.flag1) {
					item.RefreshRoute(landRoute.flag2, null, null, null);
				} else if (item.nextTransportConnection.type == TransportConnection.Type.BUILDING_FLAG && item.nextTransportConnection.GetEndBuilding() == null) {
					item.RefreshRoute(landRoute.flag2, null, null, null);
				}
			}
			ReusableData.Release(storedItems);
			// carryingItem must be set here, since the load's own reroute starts from the flag
			// opposite its end flag.
			Flag endFlag = carryingItem.nextTransportConnection.GetEndFlag();
			Flag oppositeFlag = landRoute.GetOppositeFlag(endFlag);
			if (oppositeFlag.storageData.HasRoom()) {
				carryingItem.RefreshRoute(oppositeFlag, null, this, this);
			}
		}
	}

	/// <summary>
	/// CheckWhetherToContinueToFlag always runs first and may already send the carrier on. The
	/// block is lifted only when that check reports continuing and the carrier was blocked.
	/// </summary>
	public void OnCarryingItemRerouted(Item item, Flag flag) {
		if (CheckWhetherToContinueToFlag() && isBlocked) {
			ToggleBlocked(false, landRoute.GetOppositeFlag(flag));
		}
	}

	/// <summary>
	/// An available, empty-handed carrier fetches the new item at once. One still holding a load
	/// takes the item only when it is heading across the road to the opposite flag, and lifts its
	/// block first.
	/// </summary>
	public void OnNewCarrierJobItem(Item item, Flag flag) {
		if (IsCarrierAvailableForItemJob(flag)) {
			if (carryingItem == null) {
				FetchItem(item, flag);
				return;
			}
			if (item.nextTransportConnection.GetEndFlag() == landRoute.GetOppositeFlag(flag)) {
				ToggleBlocked(false, flag);
				FetchItem(item, flag);
			}
		}
	}

	/// <summary>
	/// The destroy handler is subscribed on every call. Callers must pair this with
	/// UnsetCarryingItem, or the handler stays subscribed more than once. The item is rendered only
	/// when the current tile's fog state for the local player is not hidden.
	/// </summary>
	private void SetCarryingItem(Item item) {
		carryingItem = item;
		carryingItem.onDestroyed += CarryingItem_onDestroyed;
		if (locomotorData.currentLayer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN) {
			carryingItem.CreateRender();
		}
	}

	/// <summary>
	/// Unsubscribes the destroy handler and releases the item's assignment, then clears the field;
	/// with nothing carried it only clears the field.
	/// </summary>
	public void UnsetCarryingItem() {
		if (carryingItem != null) {
			carryingItem.onDestroyed -= CarryingItem_onDestroyed;
			carryingItem.UnassignUnit();
		}
		carryingItem = null;
	}

	/// <summary>
	/// When the load is destroyed, a blocked carrier unblocks on whichever flag holds its block and
	/// looks for a job, trying the other flag first; e.g. blocked at flag1, it checks flag2 and
	/// then flag1. It returns to idle when no job set a target item. An unblocked carrier returns
	/// to idle directly.
	/// </summary>
	private void CarryingItem_onDestroyed(Entity item) {
		UnsetCarryingItem();
		if (isBlocked) {
			if (landRoute != null) {
				if (landRoute.flag1 != null && landRoute.flag1.HasBlockedUnit(this)) {
					ToggleBlocked(false, landRoute.flag1);
					if (!CheckForJobAtFlag(landRoute.flag2)) {
						CheckForJobAtFlag(landRoute.flag1);
					}
				}
				if (landRoute.flag2 != null && landRoute.flag2.HasBlockedUnit(this)) {
					ToggleBlocked(false, landRoute.flag2);
					if (!CheckForJobAtFlag(landRoute.flag1)) {
						CheckForJobAtFlag(landRoute.flag2);
					}
				}
			}
			if (targetItem == null) {
				ReturnToIdle();
			}
		} else {
			ReturnToIdle();
		}
	}

	/// <summary>
	/// flag1 is checked first, and flag2 only when flag1 starts no fetch.
	/// </summary>
	private bool CheckForJobsAtFlag() {
		if (landRoute == null) {
			return false;
		}
		return CheckForJobAtFlag(landRoute.flag1) || CheckForJobAtFlag(landRoute.flag2);
	}

	/// <summary>
	/// Picks the best unassigned item at flag that has no next connection or is heading to the
	/// opposite flag, and starts fetching it. Returns false with nothing fetched when the filtered
	/// list is empty or the flag has no opposite on this road.
	/// </summary>
	private bool CheckForJobAtFlag(Flag flag) {
		List<Item> itemList = ReusableData.GetItemList();
		Flag otherFlag = landRoute.GetOppositeFlag(flag);
		if (otherFlag == null) {
			return false;
		}
		flag.storageData.GetAllStoredItems(itemList);
		int rng = itemList.Count;
		while (rng-- > 0) {
			Item item = itemList[rng];
			// Iterating from the end lets items be removed by index without skipping the next one.
			if (item.assignedUnit != null) {
				itemList.RemoveAt(rng);
			} else if (itemList[rng].nextTransportConnection != null && item.nextTransportConnection.GetEndFlag() != otherFlag) {
				itemList.RemoveAt(rng);
			}
		}
		// Sort order: items for a prioritised destination building come first. Then lower
		// itemTransportPriorities values, so priority 1 comes before 3, since a larger value
		// returns 1. Then construction demands, then ascending uid, so ties always resolve the
		// same way.
		itemList.Sort(delegate(Item item1, Item item2) {
			bool isItem1Prioritised = false;
			bool isItem2Prioritised = false;
			if (item1.destinationBuilding != null) {
				isItem1Prioritised = item1.destinationBuilding.isPrioritised;
			}
			if (item2.destinationBuilding != null) {
				isItem2Prioritised = item2.destinationBuilding.isPrioritised;
			}
			if (isItem1Prioritised != isItem2Prioritised) {
				if (isItem1Prioritised) {
					return -1;
				}
				if (isItem2Prioritised) {
					return 1;
				}
			}
			int item1Priority = ownerData.owner.itemTransportPriorities[item1.typeId];
			int item2Priority = ownerData.owner.itemTransportPriorities[item2.typeId];
			if (item1Priority > item2Priority) {
				return 1;
			}
			if (item1Priority < item2Priority) {
				return -1;
			}
			ItemDemandBase.SourceType demandSourceType = item1.demandSourceType;
			ItemDemandBase.SourceType demandSourceType2 = item2.demandSourceType;
			if (demandSourceType != demandSourceType2) {
				if (demandSourceType == ItemDemandBase.SourceType.Construction) {
					return -1;
				}
				if (demandSourceType2 == ItemDemandBase.SourceType.Construction) {
					return 1;
				}
			}
			return item1.uid.CompareTo(item2.uid);
		});
		if (itemList.Count == 0) {
			ReusableData.Release(itemList);
			return false;
		}
		FetchItem(itemList[0], flag);
		return true;
	}

	/// <summary>
	/// Takes the item and starts the timed pick-up, or completes it at once when isInstant. An item
	/// that is destroyed or assigned to another unit sends the unit back to idle instead, and a
	/// wrong assignment is also logged beforehand. checkReplaceItem is cleared on every call.
	/// </summary>
	public void PickUpItem(Item item, bool isInstant = false) {
		if (item.assignedUnit != this) {
			Debug.LogError("WHAT! ["+uid+"] item assigned to someone else:" + item.assignedUnit + ", item:" + item);
		}
		checkReplaceItem = null;
		if (item.isDestroyed || item.assignedUnit != this) {
			ReturnToIdle();
		} else {
			SetCarryingItem(item);
			UnsetTargetItem();
			if (!isInstant) {
				startedProcessingTick = Game.instance.gameTick;
				// Utility pick-ups take the time configured for the item's shelf level: levels 0,
				// 1 and 2 have their own times, and any other level uses level 0's time. These are
				// the same values as for drop-offs. The time is divided by the layer's speed
				// multiplier on a road or path and by the boost factor. Level-1 time 2.0,
				// multiplier 1.25 and boost 1.6 give 2.0 / 1.25 / 1.6 = 1.0.
				if (typeId == UnitID.UTILITY) {
					currentUtilityPickUpShelfHeight = carryingItem.currentStorageLocation.GetShelfLevel();
					AddUnitItemInteractionEvent(EntityEvent.Type.UnitUtilityStartPickUpItemA, carryingItem, carryingItem.currentStorageLocation, currentUtilityPickUpShelfHeight);
					SetState(State.PICKING_UP_ITEM_UTILITY_A);
					float processTime;
					switch (currentUtilityPickUpShelfHeight) {
					case 0:
						processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
						break;
					case 1:
						processTime = this.GetInfo<UnitInfo>().utilityDropOff1Time;
						break;
					case 2:
						processTime = this.GetInfo<UnitInfo>().utilityDropOff2Time;
						break;
					default:
						processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
						break;
					}
					if (locomotorData.currentLayer.IsRoadOrPath()) {
						processTime /= locomotorData.currentLayer.speedMultiplier;
					}
					processTime /= GetBoostFactor();
					completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_A, processTime);
				} else {
					AddUnitItemInteractionEvent(EntityEvent.Type.UnitStartPickUpItem, carryingItem, null);
					SetState(State.PICKING_UP_ITEM);
					float pickUpTime = this.GetInfo<UnitInfo>().pickUpTime;
					// Carriers are sped up by the layer's multiplier only when the layer's land
					// route type is a road; every type is divided by the boost factor.
					if (typeId == UnitID.CARRIER) {
						if (CustomEnumExt.IsRoad(locomotorData.currentLayer.landRouteTypeId)) {
							pickUpTime /= locomotorData.currentLayer.speedMultiplier;
						}
						pickUpTime /= GetBoostFactor();
						completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM, pickUpTime);
					} else {
						pickUpTime /= GetBoostFactor();
						completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM, pickUpTime);
					}
				}
				// The item leaves its storage when the pick-up starts, after the shelf level has
				// been read, so it is already gone from that storage while the timed pick-up runs.
				if (carryingItem.currentStorageLocation != null) {
					carryingItem.currentStorageLocation.storageBlock.entityStorage.RemoveItem(carryingItem);
				} 
			} else {
				CompletePickUpItem();
			}
		}
	}

	/// <summary>
	/// Second half of a utility pick-up. It reuses the stored shelf height for the time and
	/// schedules UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_B, which ProcessAction sends to
	/// CompletePickUpItem.
	/// </summary>
	private void CompletePickUpItemUtility1A() {
		SetState(State.PICKING_UP_ITEM_UTILITY_B);
		startedProcessingTick = Game.instance.gameTick;
		float processTime;
		switch (currentUtilityPickUpShelfHeight) {
		case 0:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
			break;
		case 1:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff1Time;
			break;
		case 2:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff2Time;
			break;
		default:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
			break;
		}
		if (locomotorData.currentLayer.IsRoadOrPath()) {
			processTime /= locomotorData.currentLayer.speedMultiplier;
		}
		processTime /= GetBoostFactor();
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_B, processTime / GetBoostFactor());
		AddUnitItemInteractionEvent(EntityEvent.Type.UnitUtilityStartPickUpItemB, carryingItem, null);
	}

	/// <summary>
	/// Finishes any pick-up and sends the unit on according to its type. Carriers return to the
	/// road's idle spot, where ReachDestination with a load decides whether to continue to a flag;
	/// an item with no next connection is destroyed instead. Boat builders and researchers carry
	/// the item to processing, and fishers do so only when it is not an empty basket. Foresters,
	/// priests, road layers and preachers are not moved here.
	/// </summary>
	private void CompletePickUpItem() {
		if (carryingItem == null) {
			ReturnToIdle();
			return;
		}
		// Utility units announced the pick-up with their own A and B events, so the generic
		// completion event is left out for them.
		if (typeId != UnitID.UTILITY) {
			AddUnitItemInteractionEvent(EntityEvent.Type.UnitCompletePickUpItem, carryingItem, null);
		}
		// CompleteDropOffItem uses this tick to measure the road crossing time.
		pickUpTimestamp = Game.instance.gameTick;
		switch (typeId) {
		case UnitID.CARRIER:
			if (carryingItem.nextTransportConnection == null) {
				Game.instance.DestroyItem(ownerData.owner, carryingItem, false);
				carryingItem = null;
				ReturnToCarrierIdle();
			} else {
				ReturnToCarrierIdle();
			}
			break;
		case UnitID.BOAT_BUILDER:
			GoDropOffItem(State.WORKER_TO_PROCESSING);
			break;
		case UnitID.FISHER:
			if (carryingItem.typeId != ItemID.EMPTY_FISH_BASKET) {
				GoDropOffItem(State.TRANSPORTING_ITEM);
			}
			break;
		case UnitID.UTILITY:
			GoDropOffItem(State.TRANSPORTING_ITEM);
			break;
		case UnitID.RESEARCHER:
			GoDropOffItem(State.WORKER_TO_PROCESSING);
			break;
		case UnitID.FORESTER:
		case UnitID.PRIEST:
		case UnitID.ROAD_LAYER:
		case UnitID.PREACHER:
			break;
		default:
			GoDropOffItem(State.TRANSPORTING_ITEM);
			break;
		}
	}

	/// <summary>
	/// Sets customState, then routes towards the storage slot reserved for the load. A missing load
	/// returns the unit to idle, and a load with no reserved slot is destroyed as unroutable. Boats
	/// are reached through a boatyard's dock or a harbour pier, and train hoppers through the
	/// station platform. A target flag is reached along the unit's road, and other storage by
	/// pathfinding with a teleport-and-retry fallback.
	/// </summary>
	public void GoDropOffItem(State customState) {
		SetState(customState);
		if (carryingItem == null) {
			UnityEngine.Debug.LogError(ReusableData.FormatString("GoDropOffItem() - carryingItem is null for unit:{0}", this));
			ReturnToIdle();
		} else if (carryingItem.nextStorageLocation == null) {
			Game.instance.DestroyUnroutableItem(ownerData.owner, carryingItem, carryingItem.destinationBuilding, this);
			UnsetCarryingItem();
			ReturnToIdle();
		} else {
			FloorTileLayer storageLayer = null;
			List<FloorTileLayer> routeLayers = ReusableData.GetLayerList();
			
			if (carryingItem.nextStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.BOAT) {
				if (workerBuilding.boatyardDocksData != null) {
					storageLayer = carryingItem.nextStorageLocation.storageBlock.GetLayer();
					// The boatyard's walkable layer is found at the offset (1,1), rotated by the
					// building's rotation, from its main base layer.
					FloorTileLayerPathfinder.CalculateFloorTileLayerInternalRoute(routeLayers, locomotorData.currentLayer, Game.instance.floorData.GetTopWalkableLayer(workerBuilding.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(new FloorIntVector2(1, 1), workerBuilding.occupierData.rotation), workerBuilding.occupierData.mainBaseLayer.avgUpperHeight, FloorData.unitHeightLeewayNeeded));
				} else if (CustomEnumExt.IsHarbour(workerBuilding.typeId)) {
					storageLayer = carryingItem.nextStorageLocation.storageBlock.GetLayer();
					List<FloorTileLayer> docks = workerBuilding.pierData.GetAdjacentPierLayers(carryingItem.nextStorageLocation.storageBlock);
					int rng = docks.Count;
					while (rng-- > 0) {
						FloorTileLayerPathfinder.CalculateFloorTileLayerInternalRoute(routeLayers, locomotorData.currentLayer, docks[rng]);
						if (routeLayers.Count > 0) {
							break;
						}
					}
				}
			} else if (carryingItem.nextStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.TRAIN_HOPPER) {
				TrainHopper hopper = carryingItem.nextStorageLocation.storageBlock.entityStorage.entity as TrainHopper;
				// The hopper's storage layer is the track under it, while the unit walks to the
				// platform beside it.
				storageLayer = hopper.trainLocomotorData.currentTrackSubLoc.track.occupierData.mainBaseLayer;
				FloorTileLayer platformStorageLayer = workerBuilding.trainStationData.GetAdjacentPlatform(hopper).occupierData.mainBaseLayer;
				FloorTileLayerPathfinder.CalculateFloorTileLayerInternalRoute(routeLayers, locomotorData.currentLayer, platformStorageLayer);
			} else {
				if (targetFlag != null && landRoute != null) {
					storageLayer = targetFlag.layer;
					landRoute.GetTilesToFlag(routeLayers, targetFlag, locomotorData.currentLayer);
					// An empty road path means the unit is already at the target flag, so the
					// arrival is handled at once.
					if (routeLayers.Count == 0) {
						ReachDestination();
						ReusableData.Release(routeLayers);
						return;
					}
				} else {
					storageLayer = carryingItem.nextStorageLocation.storageBlock.GetLayer();
					if (typeId == UnitID.UTILITY) {
						FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverPaths(routeLayers, locomotorData.currentLayer, storageLayer);
						if (routeLayers.Count == 0) {
							FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(routeLayers, locomotorData.currentLayer, storageLayer, 25000);
						}
					} else if (typeId == UnitID.CARRIER) {
						FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(routeLayers, locomotorData.currentLayer, storageLayer);
					} else {
						FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(routeLayers, locomotorData.currentLayer, storageLayer, 25000);
					}
					// When no route exists, the unit is moved instantly to its worker building's
					// main base layer, or a carrier without one to its road's idle layer, and the
					// route is computed once more. If that also fails, the load is destroyed as
					// unroutable and the unit returns to idle.
					if (routeLayers.Count == 0) {
						if (workerBuilding != null) {
							locomotorData.SetInstantlyToLayer(workerBuilding.occupierData.mainBaseLayer);
						} else if (typeId == UnitID.CARRIER) {
							locomotorData.SetInstantlyToLayer(pathIdleLayerSubLocation.layer);
						}
						FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(routeLayers, locomotorData.currentLayer, storageLayer, 25000);
						if (routeLayers.Count == 0) {
							Game.instance.DestroyUnroutableItem(ownerData.owner, carryingItem, carryingItem.destinationBuilding, this);
							ReturnToIdle();
							ReusableData.Release(routeLayers);
							return;
						}
					}
				}
				
				
				// The storage tile itself is dropped so the unit stops beside it, and a route
				// reduced to nothing gets the current layer back.
				if (routeLayers[routeLayers.Count - 1] == storageLayer) {
					routeLayers.RemoveAt(routeLayers.Count - 1);
				}
				if (routeLayers.Count == 0) {
					routeLayers.Add(locomotorData.currentLayer);
				}
			}
			// The standing position is chosen as in FetchItem: 0.1 from the centre toward storage
			// for utility units and 0.5 for others, lined up with the reserved slot on the other
			// axis.
			var lastLayer = routeLayers[routeLayers.Count - 1];
			FloorTileLayerSubLocation layerStorageLoc = ReusableData.GetLayerSubLocation();
			layerStorageLoc.layer = lastLayer;
			FloorIntVector2 dir = storageLayer.coord - lastLayer.coord;
			FloorVector2 slotSub = carryingItem.nextStorageLocation.GetSlotSubLocation();

			if (typeId == UnitID.UTILITY) {
				if (dir.x == 0 && dir.y == 1) {
					layerStorageLoc.subX = slotSub.x;
					layerStorageLoc.subY = 10f / 100f;
				} else if (dir.x == 0 && dir.y == -1) {
					layerStorageLoc.subX = slotSub.x;
					layerStorageLoc.subY = -10f / 100f;
				} else if (dir.x == 1 && dir.y == 0) {
					layerStorageLoc.subY = slotSub.y;
					layerStorageLoc.subX = 10f / 100f;
				} else if (dir.x == -1 && dir.y == 0) {
					layerStorageLoc.subY = slotSub.y;
					layerStorageLoc.subX = -10f / 100f;
				}
			} else {
				if (dir.x == 0 && dir.y == 1) {
					layerStorageLoc.subX = slotSub.x;
					layerStorageLoc.subY = 50f / 100f;
				} else if (dir.x == 0 && dir.y == -1) {
					layerStorageLoc.subX = slotSub.x;
					layerStorageLoc.subY = -50f / 100f;
				} else if (dir.x == 1 && dir.y == 0) {
					layerStorageLoc.subY = slotSub.y;
					layerStorageLoc.subX = 50f / 100f;
				} else if (dir.x == -1 && dir.y == 0) {
					layerStorageLoc.subY = slotSub.y;
					layerStorageLoc.subX = -50f / 100f;
				}
			}
			// The first entry is always removed here, whereas FetchItem removes it only when it is
			// the current layer. A one-layer route therefore leaves an empty list plus the final
			// sub-location.
			if (routeLayers.Count > 0) {
				routeLayers.RemoveAt(0);
			}
			locomotorData.SetFloorTileLayerSequence(routeLayers, layerStorageLoc);
			ReusableData.Release(routeLayers);
		}
	}

	/// <summary>
	/// Starts the timed drop-off at the reserved slot, or completes it at once when isInstant.
	/// Without a load the unit returns to idle. A load with no reserved slot is destroyed as
	/// unroutable, passing false, and the unit returns to idle.
	/// </summary>
	public void DropOffItem(bool isInstant = false) {
		if (carryingItem == null) {
			UnityEngine.Debug.LogError(ReusableData.FormatString("DropOffItem() - carryingItem is null for unit:{0}", this));
			ReturnToIdle();
		} else if (carryingItem.nextStorageLocation == null) {
			Game.instance.DestroyUnroutableItem(ownerData.owner, carryingItem, carryingItem.destinationBuilding, this, false);
			ReturnToIdle();

		} else if (isInstant) {
			CompleteDropOffItem();
		} else {
			startedProcessingTick = Game.instance.gameTick;
			if (typeId == UnitID.UTILITY) {
				// TryOptimalSlot is given the unit's coordinate and may change the reservation, so
				// the shelf level is read only afterwards.
				carryingItem.nextStorageLocation.TryOptimalSlot(carryingItem, locomotorData.currentLayer.coord);
				var itemSlot = carryingItem.nextStorageLocation.GetShelfLevel();
				SetState(State.DROPPING_OFF_ITEM_UTILITY_A);
				AddUnitItemInteractionEvent(EntityEvent.Type.UnitUtilityStartDropOffItemA, carryingItem, null, itemSlot);
				float processTime = 0f;
				switch (itemSlot) {
				case 0:
					processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
					break;
				case 1:
					processTime = this.GetInfo<UnitInfo>().utilityDropOff1Time;
					break;
				case 2:
					processTime = this.GetInfo<UnitInfo>().utilityDropOff2Time;
					break;
				default:
					processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
					break;
				}
				if (locomotorData.currentLayer.IsRoadOrPath()) {
					processTime  /= locomotorData.currentLayer.speedMultiplier;
				}
				processTime /= GetBoostFactor();
				completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_A, processTime);
			} else {
				AddUnitItemInteractionEvent(EntityEvent.Type.UnitStartDropOffItem, carryingItem, null);
				SetState(State.DROPPING_OFF_ITEM);
				float dropOffTime = this.GetInfo<UnitInfo>().dropOffTime;
				// Carriers on a road or path are divided by the layer's speed multiplier, and all
				// types by the boost factor; e.g. dropOffTime 3, multiplier 1.5 and boost 1 give
				// 2.
				if (typeId == UnitID.CARRIER) {
					if (locomotorData.currentLayer.IsRoadOrPath()) {
						dropOffTime /= locomotorData.currentLayer.speedMultiplier;
					}
					dropOffTime /= GetBoostFactor();
					completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM, dropOffTime);
				} else {
					dropOffTime /= GetBoostFactor();
					completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM, dropOffTime);
				}
			}			
		}
	}

	/// <summary>
	/// Second half of a utility drop-off. The load is still held, so the shelf level is read again
	/// from its reserved slot. A missing load ends the drop-off, and a missing slot also destroys
	/// the item.
	/// </summary>
	private void CompleteDropOffItemUtility1A() {
		if (carryingItem == null) {
			ReturnToIdle();
			return;
		}
		if (carryingItem.nextStorageLocation == null) {
			Game.instance.DestroyItem(ownerData.owner, carryingItem, false);
			ReturnToIdle();
			return;
		}
		SetState(State.DROPPING_OFF_ITEM_UTILITY_B);
		startedProcessingTick = Game.instance.gameTick;
		var currrentItemSlotLevel = carryingItem.nextStorageLocation.GetShelfLevel();
		float processTime = 0f;
		switch (currrentItemSlotLevel) {
		case 0:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
			break;
		case 1:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff1Time;
			break;
		case 2:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff2Time;
			break;
		default:
			processTime = this.GetInfo<UnitInfo>().utilityDropOff0Time;
			break;
		}
		if (locomotorData.currentLayer.IsRoadOrPath()) {
			processTime  /= locomotorData.currentLayer.speedMultiplier;
		}
		processTime /= GetBoostFactor();
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_B, processTime);
		AddUnitItemInteractionEvent(EntityEvent.Type.UnitUtilityStartDropOffItemB, carryingItem, carryingItem.nextStorageLocation);
	}

	private void CompleteDropOffItemUtility1B() {
		CompleteDropOffItem();
	}

	/// <summary>
	/// Completes a drop-off: the load is released first, so the unit no longer holds it, and then
	/// added to its reserved storage. Carriers store it with their land route and, at a flag,
	/// record the crossing time (pick-up at tick 1000, drop-off at 1180 records 180). They then
	/// look for the next pick-up there and log the item in lifetime stats. Utility units store with
	/// their worker building and return to idle unless the building gives them more work; other
	/// types store and return to idle.
	/// </summary>
	private void CompleteDropOffItem() {
		Item droppedItem = carryingItem;
		UnsetCarryingItem();
		if (droppedItem == null) {
			ReturnToIdle();
			return;
		}
		if (droppedItem.nextStorageLocation == null) {
			Game.instance.DestroyItem(ownerData.owner, droppedItem, false);
			ReturnToIdle();
			return;
		}
		Entity nextStorageEntity = droppedItem.nextStorageLocation.storageBlock.entityStorage.entity;
		switch (typeId) {
		case UnitID.CARRIER: {
				AddUnitItemInteractionEvent(EntityEvent.Type.UnitCompleteDropOffItem, droppedItem, droppedItem.nextStorageLocation);
				droppedItem.nextStorageLocation.storageBlock.entityStorage.AddItem(droppedItem, false, landRoute);
				if (nextStorageEntity.type == EntityInfo.Type.FLAG) {
					landRoute.RecordRoadCostToFlag((nextStorageEntity as Flag), Game.instance.gameTick - pickUpTimestamp);
					CheckCarrierPickUpAtFlag((nextStorageEntity as Flag));
				} else {
					Debug.LogError("Carrier[" + uid + "].CompleteDropOffItem() - item:" + droppedItem + ", storageEntity:" + nextStorageEntity);
					ReturnToIdle();
				}
				lifetimeStatsData.RegisterItem(droppedItem);
				break;
			}
		case UnitID.UTILITY:
			AddUnitItemInteractionEvent(EntityEvent.Type.UnitCompleteDropOffItem, droppedItem, droppedItem.nextStorageLocation);
			droppedItem.nextStorageLocation.storageBlock.entityStorage.AddItem(droppedItem, false, null, workerBuilding);
			if (!workerBuilding.OnIdleUtilityUnit(this)) {
				ReturnToIdle();
			}
			break;
		default:
			droppedItem.nextStorageLocation.storageBlock.entityStorage.AddItem(droppedItem, false);
			ReturnToIdle();
			break;
		}
	}

	/// <summary>
	/// Walks to routeNextFlag with no final sub-location. From a flag it follows the shortest road,
	/// reversed when the road's layers start at the target flag, and uses the land-route pathfinder
	/// when there is no road. Off a flag it routes over land routes, passing a set with the uid of
	/// the current layer's occupier (-1 when none). It falls back to direct pathfinding when that
	/// route is empty.
	/// </summary>
	public void FindRouteToFlag(Flag routeNextFlag) {
		this.routeNextFlag = routeNextFlag;
		if (this.routeNextFlag != null) {
			this.routeNextFlag.onDestroyed += RouteFlag_onDestroyed;
		}
		if (locomotorData.currentLayer.flag != null) {
			LandRoute shortestRoadToFlag = locomotorData.currentLayer.flag.GetShortestRoadToOtherFlag(routeNextFlag);
			List<FloorTileLayer> routeLayers = ReusableData.GetLayerList();
			if (shortestRoadToFlag != null) {
				shortestRoadToFlag.GetLayers(routeLayers, locomotorData.currentLayer.flag);
			}
			if (routeLayers == null || routeLayers.Count == 0) {
				var routeLayers2 = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(locomotorData.currentLayer, routeNextFlag.occupierData.mainBaseLayer);
				locomotorData.SetFloorTileLayerSequence(routeLayers2, null, false);
			} else {
				if (routeNextFlag.layer == routeLayers[0]) {
					routeLayers.Reverse();
				}
				locomotorData.SetFloorTileLayerSequence(routeLayers, null, false);
			}
			ReusableData.Release(routeLayers);
		} else {
			int occupierUid = -1;
			if (locomotorData.currentLayer.occupier != null) {
				occupierUid = locomotorData.currentLayer.occupier.uid;
			}

			ReusableData.tempOccupierUIdHash.Clear();
			ReusableData.tempOccupierUIdHash.Add(occupierUid);
			var routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(locomotorData.currentLayer, routeNextFlag.occupierData.mainBaseLayer, ReusableData.tempOccupierUIdHash);
			if (routeLayers.Count > 0) {
				locomotorData.SetFloorTileLayerSequence(routeLayers, null, false);	
			} else {
				var routeLayers2 = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, routeNextFlag.layer, 25000, false);
				locomotorData.SetFloorTileLayerSequence(routeLayers2, null, false);
			}
			
		}
	}

	/// <summary>
	/// Works like the off-flag case of FindRouteToFlag, but the occupier set also holds the target
	/// building's uid.
	/// </summary>
	public void FindLandRouteToBuilding(Building targetBuilding, FloorTileLayer targetLayer) {
		int occupierUid = -1;
		if (locomotorData.currentLayer.occupier != null) {
			occupierUid = locomotorData.currentLayer.occupier.uid;
		}

		ReusableData.tempOccupierUIdHash.Clear();
		ReusableData.tempOccupierUIdHash.Add(occupierUid);
		ReusableData.tempOccupierUIdHash.Add(targetBuilding.uid);
		
		var routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(locomotorData.currentLayer, targetLayer, ReusableData.tempOccupierUIdHash);
		if (routeLayers.Count > 0) {
			locomotorData.SetFloorTileLayerSequence(routeLayers, null, false);	
		} else {
			var routeLayers2 = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, targetLayer, 25000, false);
			locomotorData.SetFloorTileLayerSequence(routeLayers2, null, false);
		}
	}

	

	public void UnsetSourceDemand() {
		sourceDemand = null;
	}

	/// <summary>
	/// Recycles only when the destroyed flag was where the current walk ends; the pending source
	/// demand is kept.
	/// </summary>
	private void RouteFlag_onDestroyed(Entity entity) {
		if (locomotorData.GetFinalTargetFloorTileLayer() == (entity as Flag).layer) {
			RecycleToPrinter(false);
		}
	}

	/// <summary>
	/// Called when the locomotor arrives. It clears the route-flag subscription, then acts on the
	/// state the unit arrived in. Most branches start the next step, which can call
	/// ReachDestination again through an empty route. The worker building, if any, is told after
	/// every branch.
	/// </summary>
	public override void ReachDestination() {
		if (routeNextFlag != null) {
			routeNextFlag.onDestroyed -= RouteFlag_onDestroyed;
			routeNextFlag = null;
		}
		
		switch (state) {
		case State.RETURNING_TO_IDLE:
			switch (typeId) {
			case UnitID.CARRIER:
				{
					// A carrier back at one of its road's flags, on a road longer than 2 layers,
					// handles that flag first. With a load it decides whether to carry on.
					// Otherwise it resets the road's path costs and looks for jobs at both flags,
					// arming the idle timer only when none is found.
					SetState(State.IDLE);
					if ((locomotorData.currentLayer.flag == landRoute.flag1 || locomotorData.currentLayer.flag == landRoute.flag2) && landRoute.layers.Count > 2) {
						ReachFlag(locomotorData.currentLayer.flag);
						break;
					}
					if (carryingItem != null) {
						CheckWhetherToContinueToFlag();
						break;
					}
					landRoute.ResetPathCosts();
					if (!CheckForJobsAtFlag()) {
						OnEnterIdle();
					}
					break;
				}
			case UnitID.SOLDIER:
				// Soldiers become idle only when the military data gives them no new work.
				if (!workerBuilding.militaryData.OnIdleWorkerUnit(this)) {
					SetState(State.IDLE);
					OnEnterIdle();
				}
				break;
			case UnitID.UTILITY:
				if (carryingItem != null) {
					Debug.Log("this shouldn't happen - item:" + carryingItem + ", unit:" + this);
					Game.instance.DestroyItem(ownerData.owner, carryingItem);
				}
				SetState(State.IDLE);
				OnEnterIdle();
				break;
			// Other workers returning with a load record it as produced by their building before
			// dropping it off.
			default:
				if (carryingItem != null) {
					if (workerBuilding != null) {
						workerBuilding.productionData.RecordItemProductionComplete(carryingItem.typeId, 1);
					}
					DropOffItem();
				} else {
					SetState(State.IDLE);
				}
				break;
			}
			break;
		case State.CARRIER_ASSIGNING: {
				// A newly assigned carrier that reaches one of its flags ends its demand and
				// starts work there. Elsewhere it walks on to flag1, and it is destroyed when no
				// route longer than one layer exists.
				if (locomotorData.currentLayer.flag == landRoute.flag1 || locomotorData.currentLayer.flag == landRoute.flag2) {
					UnsetSourceDemand();
					ReachFlag(locomotorData.currentLayer.flag);
				} else {
					var layersToLand1 = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(locomotorData.currentLayer, landRoute.flag1.layer);
					if (layersToLand1.Count > 1) {
						locomotorData.SetFloorTileLayerSequence(layersToLand1, null, false);
					} else {
						Debug.Log("   no land route for carrier unit:" + this + ", cur:" + locomotorData.currentLayer + ", to:" + landRoute.flag1.layer);
						Game.instance.DestroyUnit(this);
					}
				}
				break;
			}
		case State.FETCHING_ITEM:
			// Carriers fetch at a flag through ReachFlag; other units pick the item up directly.
			if (typeId == UnitID.CARRIER) {
				ReachFlag(targetFlag);
			} else {
				PickUpItem(targetItem);
			}
			break;
		case State.TRANSPORTING_ITEM:
			switch (typeId) {
			// Carriers without a target flag look at the storage their load is reserved at: a flag
			// is handled as an arrival there, and anything else gets a direct drop-off.
			case UnitID.CARRIER:
				if (carryingItem == null) {
					ReturnToIdle();
				} else if (targetFlag != null) {
					ReachFlag(targetFlag);
				} else {

					Entity targetEntity = carryingItem.nextStorageLocation.storageBlock.entityStorage.entity;
					Debug.Log("---targetEntity.type:" + targetEntity.type);
					if (targetEntity.type == EntityInfo.Type.FLAG) {
						ReachFlag(targetEntity as Flag);
					} else {
						DropOffItem();
					}
				}
				break;
			case UnitID.RESIDENT:
				Debug.LogError("Shouldn't be happening!");
				break;
			// Utility units with no load or no reserved slot return to idle, destroying the load
			// in the second case. A load bound for a flag goes through ReachFlag on that flag.
			case UnitID.UTILITY:
				if (carryingItem == null) {
					Debug.Log(ReusableData.FormatString("Utility bot[{0}] has no carryingItem on ReachDestination!!", this));
				}
				if (carryingItem == null || carryingItem.nextStorageLocation == null) {
					if (carryingItem != null) {
						Game.instance.DestroyItem(ownerData.owner, carryingItem, false);
					}
					ReturnToIdle();
				} else if (carryingItem.nextStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.FLAG) {
					ReachFlag(carryingItem.nextStorageLocation.storageBlock.entityStorage.entity.occupierData.mainBaseLayer.flag);
				} else {
					DropOffItem();
				}
				break;
			default:
				DropOffItem();
				break;
			}
			break;
		case State.WORKER_ASSIGNING:
			// Arrival counts when the current layer is occupied by the worker building or softly
			// occupied by the road bridge. Otherwise the unit routes again, trying a second
			// land-route variant before being destroyed. A bridge worker heads for
			// entranceLayers[1].
			if (workerBuilding != null && locomotorData.currentLayer.occupier as Building == workerBuilding) {
				UnsetSourceDemand();
				workerBuilding.OnWorkerUnitArrive(this);
			} else if (workerRoadBridge != null && locomotorData.currentLayer.HasSoftOccupier(workerRoadBridge)) {
				UnsetSourceDemand();
			} else if (workerBuilding != null) {
				var layersToB = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(locomotorData.currentLayer, workerBuilding.occupierData.mainBaseLayer);
				if (layersToB.Count > 0) {
					locomotorData.SetFloorTileLayerSequence(layersToB, null, false);
				} else {
					var layersToBFix2 = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutesHackFix(locomotorData.currentLayer, workerBuilding.occupierData.mainBaseLayer);
					if (layersToBFix2.Count > 0) {
						locomotorData.SetFloorTileLayerSequence(layersToBFix2, null, false);
					} else {
						Debug.LogError(ReusableData.FormatString("NO ROUTE {0} [{1}] from:{2}, to:{3}", typeId, uid, locomotorData.currentLayer, workerBuilding.occupierData.mainBaseLayer?.ToString() + ", building:" + workerBuilding.ToString()));
						Game.instance.DestroyUnit(this);
					}
				}
			} else if (workerRoadBridge != null) {
				var routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(locomotorData.currentLayer, workerRoadBridge.entranceLayers[1]);
				if (routeLayers.Count > 0) {
					locomotorData.SetFloorTileLayerSequence(routeLayers, null, false);
				}
			}
			break;
		case State.WORKER_RECOLLECTING:
			ReachFlag(locomotorData.currentLayer.flag);
			break;
		case State.TO_CONSTRUCTING:
			DropOffItem();
			break;
		// Each worker type hands its arrival to the building data that directs it; builders use
		// deconstruction data when present, otherwise construction data.
		case State.WORKER_TO_PROCESSING:
			switch (typeId) {
			case UnitID.BUILDER: {
				if (workerBuilding.deconstructionData != null) {
					workerBuilding.deconstructionData.OnDeconstructionUnitReachWork(this);
				} else {
					workerBuilding.constructionData.OnConstructionUnitReachWork(this);
				}
				break;
			}
			case UnitID.RESEARCHER:
				workerBuilding.techResearchData.OnWorkerUnitReachWork(this);
				break;
			case UnitID.SOLDIER:
				workerBuilding.militaryData.OnAttackUnitReachWork(this);
				break;
			case UnitID.MILITARY_REPAIRER:
				workerBuilding.militaryData.OnRepairUnitReachWork(this);
				break;
			case UnitID.BOAT_BUILDER: {
				workerBuilding.boatyardDocksData.OnWorkerUnitReachWork(this);
				break;
			}
			default:
				workerBuilding.productionData.OnWorkerUnitReachWork(this);
				break;
			}
			break;
		case State.WORKER_FROM_PROCESSING:
			// Production data is told first; then a load is dropped off, or without one the worker
			// becomes idle.
			if (workerBuilding != null && workerBuilding.productionData != null) {
				workerBuilding.productionData.OnWorkerReturnFromProcessing(this);
			}
			if (carryingItem != null) {
				DropOffItem();
			} else {
				SetState(State.IDLE);
			}
			break;
		case State.WORKER_PROCESSING_2:
			workerBuilding.productionData.OnCompleteWorkerProcessing(this);
			break;
		// Recycling ends by destroying the unit at the building it walked to.
		case State.RECYCLING:
			Game.instance.DestroyUnit(this);
			break;
		// Arriving while processing changes nothing, and any state not listed becomes IDLE.
		case State.WORKER_PROCESSING:
			break;
		default:
			SetState(State.IDLE);
			break;
		}
		if (workerBuilding != null) {
			workerBuilding.OnUnitUpdate(this);
		}
	}


	/// <summary>
	/// Handles arrival at flag. A load without a reserved slot is destroyed as unroutable. A
	/// carrier at a full flag looks for an item there to swap with. That item is assigned to this
	/// carrier, and the load's reservation moves to its slot, with the old slot id passed to the
	/// storage block. Then the load is dropped off. An empty carrier checks for pick-ups when on a
	/// route flag, or else walks to the nearer route flag in FETCHING_ITEM, so its arrival comes
	/// back here.
	/// </summary>
	private void ReachFlag(Flag flag) {
		targetFlag = null;
		if (carryingItem != null) {
			if (carryingItem.nextStorageLocation == null) {
				Game.instance.DestroyUnroutableItem(ownerData.owner, carryingItem, carryingItem.destinationBuilding, this, false);
				carryingItem = null;
				ReturnToIdle();
				return;
			}

			if (typeId == UnitID.CARRIER && !flag.storageData.HasRoom()) {
				Item replaceCandidate = FindJobItemAtFlag(flag);
				if (replaceCandidate != null) {
					checkReplaceItem = replaceCandidate;
					checkReplaceItem.AssignUnit(this);
					var itemSlotRm = carryingItem.nextStorageLocation.slotId;
					carryingItem.nextStorageLocation = checkReplaceItem.currentStorageLocation;
					carryingItem.nextStorageLocation.storageBlock.UpdateExpectedItemSlot(carryingItem, carryingItem.nextStorageLocation.slotId, itemSlotRm);
				}
			}
			DropOffItem();
		} else if (typeId == UnitID.CARRIER) {
			if (locomotorData.currentLayer.flag == landRoute.flag1 || locomotorData.currentLayer.flag == landRoute.flag2) {
				CheckCarrierPickUpAtFlag(locomotorData.currentLayer.flag);
			} else {
				List<FloorTileLayer> routeFlag1 = ReusableData.GetLayerList(); 
				List<FloorTileLayer> routeFlag2 = ReusableData.GetLayerList();
				FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(routeFlag1, locomotorData.currentLayer, landRoute.flag1.layer, 25000);
				FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(routeFlag2, locomotorData.currentLayer, landRoute.flag2.layer, 25000);
				// flag1 wins only with a non-empty route strictly shorter than flag2's, or when
				// flag2 is unreachable; equal lengths, e.g. 7 and 7, go to flag2. If neither is
				// reachable the carrier does not move but still enters FETCHING_ITEM.
				if (routeFlag1.Count > 0 && (routeFlag2.Count == 0 || routeFlag1.Count < routeFlag2.Count)) {
					FindRouteToFlag(landRoute.flag1);
				} else if (routeFlag2.Count > 0) {
					FindRouteToFlag(landRoute.flag2);
				}
				ReusableData.Release(routeFlag1);
				ReusableData.Release(routeFlag2);
				SetState(State.FETCHING_ITEM);
			}
		} else {
			Debug.Log("um wot - this:" + this);
		}
	}

	/// <summary>
	/// Returns an item already assigned to this carrier as soon as one is met. Otherwise it keeps
	/// unassigned items that have no next connection or are heading to the opposite flag. It
	/// returns the best of them by the same ordering as CheckForJobAtFlag, or null if none remain.
	/// </summary>
	private Item FindJobItemAtFlag(Flag flag) {
		Flag otherFlag = landRoute.GetOppositeFlag(flag);
		ReusableData.tempItems.Clear();
		flag.storageData.GetAllStoredItems(ReusableData.tempItems);
		int rng = ReusableData.tempItems.Count;
		while (rng-->0) {
			Item item = ReusableData.tempItems[rng];
			if (item.assignedUnit == this) {
				return item;
			}
			if (item.nextTransportConnection != null && item.nextTransportConnection.GetEndFlag() != otherFlag || item.assignedUnit != null && item.assignedUnit != this) {
				ReusableData.tempItems.RemoveAt(rng);
			}
		}
		if (ReusableData.tempItems.Count == 0) {
			return null;
		}
		// The sort runs in place on the shared tempItems list, and the returned item is read from
		// it before anything else clears it.
		ReusableData.tempItems.Sort(delegate(Item item1, Item item2) {
			bool isItem1Prioritised = false;
			bool isItem2Prioritised = false;
			if (item1.destinationBuilding != null) {
				isItem1Prioritised = item1.destinationBuilding.isPrioritised;
			}
			if (item2.destinationBuilding != null) {
				isItem2Prioritised = item2.destinationBuilding.isPrioritised;
			}
			if (isItem1Prioritised != isItem2Prioritised) {
				if (isItem1Prioritised) {
					return -1;
				}
				if (isItem2Prioritised) {
					return 1;
				}
			}
			int item1Priority = ownerData.owner.itemTransportPriorities[item1.typeId];
			int item2Priority = ownerData.owner.itemTransportPriorities[item2.typeId];
			if (item1Priority > item2Priority) {
				return 1;
			}
			if (item1Priority < item2Priority) {
				return -1;
			}
			ItemDemandBase.SourceType demandSourceType = item1.demandSourceType;
			ItemDemandBase.SourceType demandSourceType2 = item2.demandSourceType;
			if (demandSourceType != demandSourceType2) {
				if (demandSourceType == ItemDemandBase.SourceType.Construction) {
					return -1;
				}
				if (demandSourceType2 == ItemDemandBase.SourceType.Construction) {
					return 1;
				}
			}
			return item1.uid.CompareTo(item2.uid);
		});
		return ReusableData.tempItems[0];
	}

	/// <summary>
	/// Tries checkReplaceItem first and always clears it. It then takes the flag's unassigned items
	/// and keeps those with no next connection or heading to the opposite flag. It sorts them like
	/// CheckForJobAtFlag and picks up the first one that CheckItemAtFlagForPickUp accepts. Returns
	/// whether a pick-up started; the pooled list is released on both exits.
	/// </summary>
	private bool CheckJobAtFlag(Flag flag, bool isAtFlag) {
		Flag otherFlag = landRoute.GetOppositeFlag(flag);
		if (checkReplaceItem != null) {
			bool itemSuccess = CheckItemAtFlagForPickUp(checkReplaceItem, flag, otherFlag, isAtFlag);
			checkReplaceItem = null;
			if (itemSuccess) {
				return true;
			}
		}
		List<Item> itemList = ReusableData.GetItemList();
		flag.storageData.GetUnassignedItems(itemList);

		int rng = itemList.Count;
		while (rng-- > 0) {
			Item item = itemList[rng];
			if (itemList[rng].nextTransportConnection != null && item.nextTransportConnection.GetEndFlag() != otherFlag) {
				itemList.RemoveAt(rng);
			}
		}
		itemList.Sort(delegate(Item item1, Item item2) {
			bool isItem1Prioritised = false;
			bool isItem2Prioritised = false;
			if (item1.destinationBuilding != null) {
				isItem1Prioritised = item1.destinationBuilding.isPrioritised;
			}
			if (item2.destinationBuilding != null) {
				isItem2Prioritised = item2.destinationBuilding.isPrioritised;
			}
			if (isItem1Prioritised != isItem2Prioritised) {
				if (isItem1Prioritised) {
					return -1;
				}
				if (isItem2Prioritised) {
					return 1;
				}
			}
			int item1Priority = ownerData.owner.itemTransportPriorities[item1.typeId];
			int item2Priority = ownerData.owner.itemTransportPriorities[item2.typeId];
			if (item1Priority > item2Priority) {
				return 1;
			}
			if (item1Priority < item2Priority) {
				return -1;
			}
			ItemDemandBase.SourceType demandSourceType = item1.demandSourceType;
			ItemDemandBase.SourceType demandSourceType2 = item2.demandSourceType;
			if (demandSourceType != demandSourceType2) {
				if (demandSourceType == ItemDemandBase.SourceType.Construction) {
					return -1;
				}
				if (demandSourceType2 == ItemDemandBase.SourceType.Construction) {
					return 1;
				}
			}
			return item1.uid.CompareTo(item2.uid);
		});

		int count = itemList.Count;
		int itemIndex = 0;
		bool success = false;
		for (; itemIndex < count && !success; itemIndex++) {
			Item item = itemList[itemIndex];
			if (CheckItemAtFlagForPickUp(item, flag, otherFlag, isAtFlag)) {
				ReusableData.Release(itemList);
				return true;
			}
		}
		ReusableData.Release(itemList);
		return false;
	}

	/// <summary>
	/// Rejects items already assigned. When otherFlag is not one of this carrier's road flags, the
	/// carrier is sent toward one of its own flags and false is returned. It picks flag1 when that
	/// route has fewer layers, otherwise flag2 if reachable. Otherwise the item is assigned and
	/// picked up.
	/// </summary>
	private bool CheckItemAtFlagForPickUp(Item item, Flag itemFlag, Flag otherFlag, bool isAtFlag) {
		if (item.assignedUnit != null) {
			return false;
		}
		
		if (landRoute != null && otherFlag != landRoute.flag1 && otherFlag != landRoute.flag2) {
			var routesFlag1 = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, landRoute.flag1.layer, 25000, false);
			var routesFlag2 = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, landRoute.flag2.layer, 25000, false);
			if (routesFlag1.Count < routesFlag2.Count) {
				FindRouteToFlag(landRoute.flag1);
			} else if (routesFlag2.Count > 0) {
				FindRouteToFlag(landRoute.flag2);
			}
			return false;
		}
		SetTargetItem(item);
		PickUpItem(item);
		return true;
	}

	/// <summary>
	/// Decides whether a carrier holding a load can carry it on. The load's end flag must be on
	/// this road, or else its start flag. If neither is, the load is destroyed as unroutable and
	/// false is returned without blocking. The carrier continues when the end flag has an item to
	/// swap back or free room, except in one case; otherwise it blocks on the end flag and returns
	/// false.
	/// </summary>
	private bool CheckWhetherToContinueToFlag()	{
		Flag endFlag = carryingItem.nextTransportConnection.GetEndFlag();
		if (endFlag != landRoute.flag1 && endFlag != landRoute.flag2) {
			endFlag = carryingItem.nextTransportConnection.GetStartFlag();
			if (endFlag != landRoute.flag1 && endFlag != landRoute.flag2) {
				Game.instance.DestroyUnroutableItem(ownerData.owner, carryingItem, carryingItem.destinationBuilding, this, true);
				return false;
			}
		}
		Item lookForItem = null;

		var hasItemForFlag = endFlag.HasItemForFlag(landRoute.GetOppositeFlag(endFlag), out lookForItem);
		if (hasItemForFlag || endFlag.storageData.HasRoom()) {
			// The exception applies when there is nothing to swap. If a transport building owning
			// the end flag holds incoming items whose next connection starts at that flag, and the
			// load's following connection ends at that same building, the carrier blocks instead.
			// finalBuildingFm matters only when isMatch is true, as the building that produced the
			// match.
			Building finalBuildingFm = null;
			bool isMatch = false;
			foreach (var lookBuilding in endFlag.ownerTransportBuildings) {
				finalBuildingFm = lookBuilding;
				var itemStord = ReusableData.GetItemList();
				finalBuildingFm.transportIncomingStorageData.GetAllStoredItems(itemStord);
				
				foreach (var ste in itemStord) {
					if (ste.nextTransportConnection != null && ste.nextTransportConnection.GetStartFlag() == endFlag) {
						isMatch = true;
						break;
					}
				}
				
				ReusableData.Release(itemStord);
				if (isMatch) {
					break;
				}
			}
			if (lookForItem == null && isMatch && carryingItem.nextAfterTransportConnection.GetEndBuilding() != null && carryingItem.nextAfterTransportConnection.GetEndBuilding() == finalBuildingFm) {
				endFlag.storageData.IsEmpty();
			} else {
				ContinueToFlag(endFlag, lookForItem);
				return true;
			}
		}
		ToggleBlocked(true, endFlag);
		return false;
	}

	/// <summary>
	/// Called when flag gains room: lifts the block and carries on to the flag with no swap item.
	/// </summary>
	public void OnFlagSpaceOpened(Flag flag, Item matchItem) {
		ToggleBlocked(false,flag);
		ContinueToFlag(flag, null);
	}

	/// <summary>
	/// Reserves a slot at newTargetFlag if the load has none: a plain slot when the flag has room,
	/// or the slot of replaceItem when it is full. A replaceItem becomes the target item, so this
	/// carrier is assigned to it; then the load is carried to the flag.
	/// </summary>
	public void ContinueToFlag(Flag newTargetFlag, Item replaceItem = null) {
		if (carryingItem.nextStorageLocation == null) {
			newTargetFlag.storageData.AllocateItem(carryingItem, false, newTargetFlag.storageData.HasRoom() ? null : replaceItem);
		}
		if (replaceItem != null) {
			SetTargetItem(replaceItem);
		}
		SetTargetFlag(newTargetFlag);
		GoDropOffItem(State.TRANSPORTING_ITEM);
	}

	/// <summary>
	/// Creates the carried item's render only after the unit's own render was created, and returns
	/// the base result.
	/// </summary>
	public override bool CreateRender() {
		if (base.CreateRender()) {
			if (carryingItem != null) {
				carryingItem.CreateRender();
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Sends due timestamp actions to their handlers after the base class has processed the action.
	/// Utility shelf work runs in two steps each way: shelf A completion starts the B phase, and
	/// shelf B completion finishes through the same handlers as ordinary pick-up and drop-off.
	/// Always returns true.
	/// </summary>
	public override bool ProcessAction(int action) {
		base.ProcessAction(action);
		switch ((TimestampAction)action) {
		case TimestampAction.UNIT_COMPLETE_WORKER_PROCESSING:
			CompleteWorkerProcessing();
			break;
		case TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM:
			CompletePickUpItem();
			break;
		case TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM:
			CompleteDropOffItem();
			break;
		case TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_A:
			CompletePickUpItemUtility1A();
			break;
		case TimestampAction.UNIT_COMPLETE_PICK_UP_ITEM_UTILITY_SHELF_B:
			CompletePickUpItem();
			break;
		case TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_A:
			CompleteDropOffItemUtility1A();
			break;
		case TimestampAction.UNIT_COMPLETE_DROP_OFF_ITEM_UTILITY_SHELF_B:
			CompleteDropOffItemUtility1B();
			break;
		case TimestampAction.UNIT_COMPLETE_CONSTRUCTION_PROCESSING:
			CompleteConstructionProcessing();
			break;
		case TimestampAction.UNIT_COMPLETE_DECONSTRUCTION_PROCESSING:
			CompleteDeconstructionProcessing();
			break;
		case TimestampAction.UNIT_START_IDLE:
			OnDoIdleActivity();
			break;
		case TimestampAction.UNIT_COMPLETE_IDLE:
			OnCompleteIdleActivity();
			break;
		case TimestampAction.UNIT_COMPLETE_WORKER_INTO_PROCESSING:
			CompleteWorkerIntoProcessing();
			break;
		case TimestampAction.UNIT_COMPLETE_WORKER_OUT_OF_PROCESSING:
			CompleteWorkerOutOfProcessing();
			break;
		case TimestampAction.UNIT_COMPLETE_DESTRUCTION_1:
			CompleteDestruction1();
			break;
		case TimestampAction.UNIT_UPDATE_BLOCKED_TIME:
			UpdateBlockedTime();
			break;
		case TimestampAction.UNIT_RETURN_TO_IDLE:
			ReturnToIdle();
			break;
		case TimestampAction.UNIT_CARRIER_RECHECK:
			ForceCarrierRecheck();
			break;
		}
		return true;
	}

	/// <summary>
	/// Routes to the building's work spot. Residents get an empty route, so only the sub-location
	/// moves them, and a null work spot passes a null route.
	/// </summary>
	public void HeadToWork() {
		FloorTileLayerSubLocation workLayer = GetWorkerWorkSubLoc();
		List<FloorTileLayer> routeLayers = null;
		if (workLayer != null) {
			if (typeId == UnitID.RESIDENT) {
				routeLayers = ReusableData.tempLayers;
				routeLayers.Clear();
			} else {
				routeLayers = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, workLayer.layer, 25000, false);
			}
		}
		HeadToWork(routeLayers, workLayer);
	}

	/// <summary>
	/// With a route, the unit enters WORKER_TO_PROCESSING and walks it. The last layer is dropped
	/// when it equals the sub-location's layer, because the sub-location ends the walk there. A
	/// null route skips moving, but production start is still recorded whenever the building has
	/// production data.
	/// </summary>
	public void HeadToWork(List<FloorTileLayer> route, FloorTileLayerSubLocation extraLayerSub = null) {
		if (route != null) {
			SetState(State.WORKER_TO_PROCESSING);
			if (extraLayerSub!=null && route.Count > 0 && route[route.Count - 1] == extraLayerSub.layer) {
				route.RemoveAt(route.Count - 1);
			}
			locomotorData.SetFloorTileLayerSequence(route, extraLayerSub, false);
		}
		if (workerBuilding.productionData != null) {
			workerBuilding.productionData.RecordProductionStart();
		}
	}

	/// <summary>
	/// Walks a builder to one of the construction site's worker spots, or to the main base layer
	/// when the building type lists no spots.
	/// </summary>
	public void HeadToConstructionWork() {
		List<FloorIntVector2SubLocation> workerSites = workerBuilding.GetInfo().constructionSiteWorkerSubLocs;
		if (workerSites.Count > 0) {
			// The site is chosen with the owner's random range keyed by uid, so the pick repeats
			// for the same unit. A flipped building mirrors the site offset (a copy: the site is the
			// building type's own).
			FloorIntVector2SubLocation site = workerSites[ownerData.owner.GetRandomRange(0, workerSites.Count, uid)];
			FloorIntVector2 siteCoord = site.coord;
			if (workerBuilding.isFlipped) {
				siteCoord.Flip();
			}
			FloorTileLayer adjacentLayer = workerBuilding.occupierData.GetAdditionalLayerByOffset(siteCoord);
			var route = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, adjacentLayer, 25000, false);
			FloorTileLayerSubLocation workLayer = ReusableData.GetLayerSubLocation();
			workLayer.layer = adjacentLayer;
			workLayer.subX = site.subX;
			workLayer.subY = site.subY;
			HeadToWork(route, workLayer);
		} else {
			FloorTileLayer workLayer2 = workerBuilding.occupierData.mainBaseLayer;
			var route = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, workLayer2, 25000, false);
			HeadToWork(route);
		}
	}

	/// <summary>
	/// Starts a timed builder step and returns its completion tick to the caller; processTime 10
	/// with boost factor 1.25 finishes 8 later.
	/// </summary>
	public int StartConstructionProcessing(float processTime) {
		SetState(State.CONSTRUCTION_PROCESSING);
		startedProcessingTick = Game.instance.gameTick;
		AddEvent(EntityEvent.Type.UnitStartWorkerProcessing);
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_CONSTRUCTION_PROCESSING, processTime / GetBoostFactor());
		return completionProcessingTick;
	}

	/// <summary>
	/// Uses the same site list and uid-keyed pick as HeadToConstructionWork, including the
	/// mirroring for flipped buildings.
	/// </summary>
	public void HeadToDeconstructionWork() {
		List<FloorIntVector2SubLocation> workerSites = workerBuilding.GetInfo().constructionSiteWorkerSubLocs;
		if (workerSites.Count > 0) {
			FloorIntVector2SubLocation site = workerSites[ownerData.owner.GetRandomRange(0, workerSites.Count, uid)];
			FloorIntVector2 siteCoord = site.coord;
			if (workerBuilding.isFlipped) {
				siteCoord.Flip();
			}
			FloorTileLayer adjacentLayer = workerBuilding.occupierData.GetAdditionalLayerByOffset(siteCoord);
			var route = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, adjacentLayer, 25000, false);
			FloorTileLayerSubLocation workLayer = ReusableData.GetLayerSubLocation();
			workLayer.layer = adjacentLayer;
			workLayer.subX = site.subX;
			workLayer.subY = site.subY;
			HeadToWork(route, workLayer);
		} else {
			FloorTileLayer workLayer2 = workerBuilding.occupierData.mainBaseLayer;
			var route = FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(locomotorData.currentLayer, workLayer2, 25000, false);
			HeadToWork(route);
		}
	}

	public int StartDeconstructionProcessing(float processTime) {
		SetState(State.DECONSTRUCTION_PROCESSING);
		startedProcessingTick = Game.instance.gameTick;
		AddEvent(EntityEvent.Type.UnitStartWorkerProcessing);
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_DECONSTRUCTION_PROCESSING, processTime / GetBoostFactor());
		return completionProcessingTick;
	}

	/// <summary>
	/// Timed step of entering processing; ProcessAction routes its completion to the building's
	/// production data.
	/// </summary>
	public int StartWorkerIntoProcessing(float processTime) {
		SetState(State.WORKER_INTO_PROCESSING);
		startedProcessingTick = Game.instance.gameTick;
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_WORKER_INTO_PROCESSING, processTime / GetBoostFactor());
		return completionProcessingTick;
	}

	private void CompleteWorkerIntoProcessing() {
		workerBuilding.productionData.OnCompleteWorkerIntoProcessing(this);
	}


	/// <summary>
	/// Mirror of StartWorkerIntoProcessing for leaving processing.
	/// </summary>
	public int StartWorkerOutOfProcessing(float processTime) {
		SetState(State.WORKER_OUT_OF_PROCESSING);
		startedProcessingTick = Game.instance.gameTick;
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_WORKER_OUT_OF_PROCESSING, processTime / GetBoostFactor());
		return completionProcessingTick;
	}

	private void CompleteWorkerOutOfProcessing() {
		workerBuilding.productionData.OnCompleteWorkerOutOfProcessing(this);
	}

	/// <summary>
	/// The parameter shadows the property, hence this.subState. completionProcessingTick is set to
	/// -1 before the new timestamp is marked and then replaced by that timestamp's tick.
	/// </summary>
	public virtual void StartWorkerProcessing(float processTime, SubState subState = SubState._NONE) {
		completionProcessingTick = -1;
		SetState(State.WORKER_PROCESSING);
		this.subState = subState;
		startedProcessingTick = Game.instance.gameTick;
		AddEvent(EntityEvent.Type.UnitStartWorkerProcessing, (int)subState);
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_WORKER_PROCESSING, processTime / GetBoostFactor());
	}

	/// <summary>
	/// When the construction data has no next step for the builder, the builder idles and the
	/// building runs its construction idle check.
	/// </summary>
	private void CompleteConstructionProcessing() {
		if (!workerBuilding.constructionData.OnCompleteBuilderProcessing(this)) {
			SetState(State.IDLE);
			workerBuilding.ForceConstructionIdleCheck();
			AddEvent(EntityEvent.Type.UnitCompleteWorkerProcessing);
		}
	}

	/// <summary>
	/// Works the same way as construction, but once the deconstruction is complete the building
	/// finishes it and this builder is recycled to a printer.
	/// </summary>
	private void CompleteDeconstructionProcessing() {
		if (!workerBuilding.deconstructionData.OnCompleteBuilderProcessing(this)) {
			SetState(State.IDLE);
			workerBuilding.ForceConstructionIdleCheck();
			AddEvent(EntityEvent.Type.UnitCompleteWorkerProcessing);
			if (workerBuilding.deconstructionData.IsComplete()) {
				workerBuilding.CompleteDeconstruction();
				RecycleToPrinter();
			}
		}
	}
	
	/// <summary>
	/// A unit loaded in WORKER_PROCESSING without a pending completion timestamp has nothing to
	/// move it on through ProcessAction. So a force-complete command is recorded for the owner, and
	/// the timestamps are logged.
	/// </summary>
	public void ValidateWorkerProcessing() {
		if (state != State.WORKER_PROCESSING) return;
		if (!timestampData.HasActionTimestamp(TimestampAction.UNIT_COMPLETE_WORKER_PROCESSING)) {
			Debug.Log("#WORKER ERROR# - unit:" + this + ", building:" + workerBuilding + ", unit.completionProcessingTick:" + completionProcessingTick);
			Debug.Log("#WORKER ERROR# ----- timestamps:" + ArrayExtensions.PrintInlineList(timestampData.actionTimestampDict));
			Game.instance.RecordUserCommand(new ForceCompleteWorkerProcessingUserCommand(this), ownerData.owner);
		}
	}

	/// <summary>
	/// Removes the pending completion, so CompleteWorkerProcessing does not fire for the cancelled
	/// step.
	/// </summary>
	private void CancelWorkerProcessing() {
		AddEvent(EntityEvent.Type.UnitCancelWorkerProcessing);
		timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_WORKER_PROCESSING);
	}

	public void ForceCompleteWorkerProcessing() {
		CompleteWorkerProcessing();
	}

	/// <summary>
	/// Ends a processing step: the building is told, both entities emit the completion event, and
	/// the work goes to the data for the building type. Workshops also send the unit home, and
	/// Fishing_Station units are left as they are. Other buildings use the first of production,
	/// military, research or boatyard data they have. The sub-state is reset last, so those
	/// handlers still see it.
	/// </summary>
	protected virtual void CompleteWorkerProcessing() {
		lastCompletionTick = Game.instance.gameTick;
		workerBuilding.OnCompleteBuildingProcessing();
		AddEvent(EntityEvent.Type.UnitCompleteWorkerProcessing);
		workerBuilding.AddEvent(EntityEvent.Type.UnitCompleteWorkerProcessing);
		switch (workerBuilding.typeId) {
		case BuildingID.Watchtower:
			workerBuilding.militaryData.OnCompleteWorkerProcessing(this);
			break;
		case BuildingID.Workshop:
			workerBuilding.techResearchData.OnCompleteWorkerProcessing(this);
			ReturnToIdle(State.WORKER_FROM_PROCESSING);
			break;
		case BuildingID.Fishing_Station:
			break;
		default:
			if (workerBuilding.productionData != null) {
				workerBuilding.productionData.OnCompleteWorkerProcessing(this);
			} else if (workerBuilding.militaryData != null) {
				workerBuilding.militaryData.OnCompleteWorkerProcessing(this);
			} else if (workerBuilding.techResearchData != null) {
				workerBuilding.techResearchData.OnCompleteWorkerProcessing(this);
			} else if (workerBuilding.boatyardDocksData != null) {
				workerBuilding.boatyardDocksData.OnCompleteWorkerProcessing(this);
			}
			break;
		}
		subState = SubState._NONE;
	}

	/// <summary>
	/// Boosts add up: base 0.5, proximity 0.25 and blessing 0 give 1.75, so a duration of 7 becomes
	/// 4.
	/// </summary>
	private float GetBoostFactor() {
		return 1.0f + baseBoost + proximityBoost + blessingBoost;
	}

	/// <summary>
	/// Each boost setter pushes the full combined factor to the locomotor, not just its own part.
	/// </summary>
	public void SetBaseBoost(float boost) {
		baseBoost = boost;
		locomotorData.SetBaseBoostSpeedFactor(GetBoostFactor());
	}

	public void SetProximityBoost(float boost) {
		proximityBoost = boost;
		locomotorData.SetProximityBoostSpeedFactor(GetBoostFactor());
	}

	public void SetBlessingBoost(float boost) {
		blessingBoost = boost;
		locomotorData.SetProximityBoostSpeedFactor(GetBoostFactor());
		AddEvent(EntityEvent.Type.UnitBlessingChanged);
	}

	/// <summary>
	/// Fraction of the current timed action that has elapsed: started at tick 100, due at 300, now
	/// at 250 gives 0.75. The value is not clamped. Farm harvesting and seeding use the locomotor's
	/// progress, upgrading and researching ask the building, and other states report 0.
	/// </summary>
	public float GetProgress() {
		switch (state) {
		case State.IDLE:
		case State.PICKING_UP_ITEM:
		case State.PICKING_UP_ITEM_UTILITY_A:
		case State.PICKING_UP_ITEM_UTILITY_B:
		case State.DROPPING_OFF_ITEM:
		case State.DROPPING_OFF_ITEM_UTILITY_A:
		case State.DROPPING_OFF_ITEM_UTILITY_B:
		case State.CONSTRUCTION_PROCESSING:
		case State.WORKER_PROCESSING:
		case State.WORKER_INTO_PROCESSING:
		case State.WORKER_OUT_OF_PROCESSING:
		case State.DECONSTRUCTION_PROCESSING:
			return (Game.instance.gameTick - startedProcessingTick) / (float)(completionProcessingTick - startedProcessingTick);
		case State.WORKER_PROCESSING_2:
			if (subState == SubState.WORKER_PROCESSING_FARM_HARVESTING) {
				return locomotorData.GetProgress();
			} else if (subState == SubState.WORKER_PROCESSING_FARM_SEEDING) {
				return locomotorData.GetProgress();
			}
			return 0f;
		case State.UPGRADING:
			return workerBuilding.GetUpgradeProgress();
		case State.RESEARCHING:
			return workerBuilding.techResearchData.GetActiveResearchProject().GetProgress();
		}
		return 0f;
	}

	public int GetTicksSinceStartOfProgress() {
		return Game.instance.gameTick - startedProcessingTick;
	}
	
	/// <summary>
	/// Stops the current production job. A running processing step loses its completion timestamp,
	/// a carried sapling or any load of a road layer is destroyed, and the target item is released.
	/// Units that are not idle, heading home or being assigned walk back to their worker home.
	/// </summary>
	public void CancelProduction() {
		if (state == State.WORKER_PROCESSING) {
			CancelWorkerProcessing();
		}
		if (carryingItem != null) {
			if (carryingItem.typeId == ItemID.SAPLING || typeId == UnitID.ROAD_LAYER) {
				Game.instance.DestroyItem(ownerData.owner, carryingItem, false);
				UnsetCarryingItem();
			}
		}
		UnsetTargetItem();
		if (state != State.RETURNING_TO_IDLE && state != State.IDLE && state != State.WORKER_FROM_PROCESSING && state != State.WORKER_ASSIGNING) {
			ReturnToWorkerIdle();
		}
	}
	public void SetParentEntity(Entity vehicle) {
		parentEntity = vehicle;
	}

	public void LeaveVehicle() {
		parentEntity = null;
	}

	/// <summary>
	/// Clears every pending timestamp so no other completion fires during destruction, then
	/// schedules the end after a random time between the codex minimum and maximum. The start tick
	/// is set after marking, at the same gameTick, so GetDestructionProgress runs from 0.
	/// </summary>
	public override void StartDestruction(Player destroyer = null) {
		SetState(State.UNDER_DESTRUCTION_1);
		locomotorData.Cancel();
		AddEvent(EntityEvent.Type.UnitStartDestruction1);
		timestampData.ClearNextTimestamps();
		float destructionTime = ownerData.owner.GetRandomRange(Game.instance.codex.globalInfo.minUnitDestructionTime, Game.instance.codex.globalInfo.maxUnitDestructionTime);
		completionProcessingTick = timestampData.MarkNextTimestamp(TimestampAction.UNIT_COMPLETE_DESTRUCTION_1, destructionTime);
		startedProcessingTick = Game.instance.gameTick;
	}

	private void CompleteDestruction1() {
		AddEvent(EntityEvent.Type.UnitCompleteDestruction1);
		Game.instance.DestroyUnit(this);
	}

	/// <summary>
	/// DESTROYED reports 1; any other state uses the timed fraction set up by StartDestruction.
	/// </summary>
	public float GetDestructionProgress() {
		if (state == State.DESTROYED) {
			return 1f;
		}
		return (Game.instance.gameTick - startedProcessingTick) / (float)(completionProcessingTick - startedProcessingTick);
	}

	public override void CustomUpdate() {
		locomotorData.CustomUpdate();
	}

	/// <summary>
	/// Keeps a reference to the lifetime-stats component when it is assigned, so
	/// CompleteDropOffItem can record carried items in it.
	/// </summary>
	protected override void AssignDataComponent(EntityDataComponent dataComp) {
		base.AssignDataComponent(dataComp);
		if (dataComp.typeId == EntityDataComponent.TypeID.Unit_Lifetime_Stats) {
			lifetimeStatsData = (UnitLifetimeStatsData)dataComp;
		}
	}

	public override bool CanSetName() {
		return true;
	}

	/// <summary>
	/// A custom name for a worker other than utility or builder also renames its building, unless
	/// the building already has a custom name. The building name uses the localised
	/// EntityNameFormat with the unit's short name and the building type's name. The building's new
	/// name is itself marked custom.
	/// </summary>
	public override void SetName(string name, bool isCustom) {
		base.SetName(name, isCustom);
		if (isCustom && typeId != UnitID.UTILITY && typeId != UnitID.BUILDER && workerBuilding != null && !workerBuilding.HasCustomName()) {
			workerBuilding.SetName(ReusableData.FormatString(LocalizationManager.GetTranslation("EntityNameFormat"), GetShortName(), Lexicon.GetName(workerBuilding.typeId)), true);
		}
	}

	/// <summary>
	/// A custom name takes precedence over the generated shortName.
	/// </summary>
	public override string GetShortName() {
		if (HasCustomName()) {
			return customMetaData.name;
		}
		return shortName;
	}

	/// <summary>
	/// Both fields change together and an event is queued; with isOn false the type defaults to
	/// _NONE.
	/// </summary>
	public void ToggleCarryRawMaterial(bool isOn, ItemID itemTypeId = ItemID._NONE) {
		isCarryingRawMaterial = isOn;
		carryingRawMaterialItemTypeId = itemTypeId;
		AddEvent(EntityEvent.Type.UnitToggleRawMaterial);
	}
	
	/// <summary>
	/// Localised status line for the unit's state. Percentages truncate, e.g. progress 0.756 shows
	/// 75, and unmatched states show the enum name.
	/// </summary>
	public override string GetStatus() {
		switch (state) {
		case State.IDLE:
			return LocalizationManager.GetTranslation("UnitState_Idle");
		case State.RETURNING_TO_IDLE:
			if (workerBuilding == null) {
				return LocalizationManager.GetTranslation("UnitState_ReturningToIdle");
			}
			return LocalizationManager.GetTranslation("UnitState_GoingHome");
		case State.PICKING_UP_ITEM:
		case State.PICKING_UP_ITEM_UTILITY_A:
		case State.PICKING_UP_ITEM_UTILITY_B:
			return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_PickingUp"), (carryingItem != null) ? carryingItem.GetName() : "");
		case State.TRANSPORTING_ITEM:
		case State.DROPPING_OFF_ITEM:
		case State.DROPPING_OFF_ITEM_UTILITY_A:
		case State.DROPPING_OFF_ITEM_UTILITY_B:
			return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_DroppingOff"), (carryingItem != null) ? carryingItem.GetName() : "");
		case State.zzz_DELIVERING_ITEM:
			return ReusableData.FormatString("Delivering {0} to {1}", (carryingItem != null) ? carryingItem.GetName() : "", (carryingItem != null && carryingItem.destinationBuilding != null) ? carryingItem.destinationBuilding.GetName() : "-");
		case State.FETCHING_ITEM:
			return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_Fetching"), (targetItem != null) ? targetItem.GetName() : LocalizationManager.GetTranslation("UnknownItem"));
		case State.WORKER_PROCESSING:
		case State.WORKER_PROCESSING_2:
			// Military buildings report reloading or firing by attack state; other attack states
			// fall through to the production and boatyard checks.
			if (workerBuilding.militaryData != null) {
				switch (workerBuilding.militaryData.attackState) {
				case BuildingMilitaryData.AttackState.LOADING:
					return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_Reloading"), (int)(GetProgress() * 100));
				case BuildingMilitaryData.AttackState.FIRING:
					return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_Firing"), (int)(GetProgress() * 100));
				}
			}
			if (workerBuilding.productionData != null) {
				if (subState == SubState.WORKER_PROCESSING_FARM_HARVESTING) {
					// Farm states name the first item of the first produced stack group.
					ResourceInfo itemInGroup = CustomEnumExt.ToInfo(workerBuilding.productionData.GetInfo().itemStackGroupsProduced[0].stacks[0].itemTypeId);
					return ReusableData.FormatString("{0} {1} - {2}%", Lexicon.GetItemCreationPresentTense(itemInGroup.typeId), itemInGroup.GetName().ToLower(), (int)(GetProgress() * 100));
				} else if (subState == SubState.WORKER_PROCESSING_FARM_SEEDING) {
					ResourceInfo itemInGroup = CustomEnumExt.ToInfo(workerBuilding.productionData.GetInfo().itemStackGroupsProduced[0].stacks[0].itemTypeId);
					return ReusableData.FormatString("{0} {1} - {2}%", Lexicon.GetItemSowing(itemInGroup.typeId), itemInGroup.GetName().ToLower(), (int)(GetProgress() * 100));
				} else if (workerBuilding.productionData.typeId == EntityDataComponent.TypeID.Building_Production_Lumberjack) {
					return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_Chopping"), ((workerBuilding.productionData as BuildingProductionLumberjackData).targetTree.GetName()).ToLower(), (int)(GetProgress() * 100));
				} else if (workerBuilding.productionData.typeId == EntityDataComponent.TypeID.Building_Production_Forestry) {
					return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_Planting"), (carryingItem != null) ? carryingItem.GetName().ToLower() : "", (int)(GetProgress() * 100));
				} else if (workerBuilding.productionData.typeId == EntityDataComponent.TypeID.Building_Production_Road_Improver) {
					return LocalizationManager.GetTranslation("UnitState_ImprovingRoad");
				} else if (workerBuilding.productionData.typeId == EntityDataComponent.TypeID.Building_Production_Blessing_Bestower) {
					return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_BestowingBlessing"), (workerBuilding.productionData as BuildingProductionBlessingBestowerData).activeTargetEntity.GetName(), (int)(GetProgress() * 100));
				} else if (workerBuilding.productionData.typeId == EntityDataComponent.TypeID.Building_Production_Road_Bridge_Construction_Depot) {
					return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_RoadBridgeBuilding"), (int)(GetProgress() * 100));
				} else {
					// Generic production names the first item of the group in production, or else
					// of the first produced group; with neither, it shows a plain processing
					// percentage.
					ResourceInfo itemInGroup = null;
					if (workerBuilding.productionData.itemStackGroupInProduction != null && workerBuilding.productionData.itemStackGroupInProduction.stacks.Count > 0) {
						itemInGroup = CustomEnumExt.ToInfo(workerBuilding.productionData.itemStackGroupInProduction.stacks[0].itemTypeId);
					} else if (workerBuilding.productionData.itemStackGroupsProduced.Count > 0 && workerBuilding.productionData.itemStackGroupsProduced[0].stacks.Count > 0) {
						itemInGroup = CustomEnumExt.ToInfo(workerBuilding.productionData.itemStackGroupsProduced[0].stacks[0].itemTypeId);
					}
					if (itemInGroup != null) {
						return ReusableData.FormatString("{0} {1} - {2}%", Lexicon.GetItemCreationPresentTense(itemInGroup.typeId), itemInGroup.GetName().ToLower(), (int)(GetProgress() * 100));
					}
					return ReusableData.FormatString("{0} - {1}%", LocalizationManager.GetTranslation("UnitState_Processing"), (int)(GetProgress() * 100));
				}
			}
			if (workerBuilding.boatyardDocksData != null) {
				return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_ConstructingBoat"), (int)(GetProgress() * 100));
			}
			return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_Processing"), (int)(GetProgress() * 100));
		case State.WORKER_FROM_PROCESSING:
			return LocalizationManager.GetTranslation("UnitState_ReturningHome");
		case State.WORKER_TO_PROCESSING: {
				FloorTileLayer finalLayer = locomotorData.GetFinalTargetFloorTileLayer();
				if (finalLayer.occupier != null && finalLayer.occupier != workerBuilding) {
					return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_HeadingTo"), finalLayer.occupier.GetName());
				}
				return LocalizationManager.GetTranslation("UnitState_HeadingToJob");
			}
		case State.CONSTRUCTION_PROCESSING:
			return ReusableData.FormatString("{0} - {1}%", LocalizationManager.GetTranslation("UnitState_Constructing"), (int)(GetProgress() * 100));
		case State.RESEARCHING:
			return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_Researching"), (workerBuilding != null) ? CustomEnumExt.ToName(workerBuilding.techResearchData.GetActiveResearchProject().techId) : "-");
		case State.WORKER_ASSIGNING:
			return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_HeadingTo"), (workerBuilding != null) ? workerBuilding.GetShortName() : "-");
		case State.QUEUED:
			if (printingBuilding == null) {
				return LocalizationManager.GetTranslation("UnitState_Printed");
			}
			// Printing progress is floored, so 0.49 shows 49.
			return ReusableData.FormatString(LocalizationManager.GetTranslation("UnitState_BeingPrinting"), Mathf.FloorToInt(printingBuilding.GetBotCreationProgress(this) * 100f));
		case State.CARRIER_ASSIGNING:
			return LocalizationManager.GetTranslation("UnitStateHeadingToRoad");
		case State.WORKER_OUT_OF_PROCESSING:
			return LocalizationManager.GetTranslation("UnitState_ReturningHome");
		case State.WORKER_INTO_PROCESSING:
			return LocalizationManager.GetTranslation("UnitState_HeadingToJob");
		default:
			return state.ToString() ?? "";
		}
	}

	public override string ToString() {
		return ReusableData.FormatString("[UNIT:{0}({1}){2}] - workerBuilding: {3}", typeId.ToString(), uid, state.ToString(), (workerBuilding != null) ? workerBuilding.ToString() : "-");
	}

	/// <summary>
	/// Writes the unit's own fields before base.Serialise, threading offset through every call;
	/// entity links are written as a uid or -1. Deserialise must read the same fields in the same
	/// order, so new fields belong at the end of both.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode((byte)state, buffer, offset);
		offset = DataEncoder.Encode((byte)subState, buffer, offset);
		offset = DataEncoder.Encode(shortName, buffer, offset);
		// routeNextFlag comes first among the links, matching ppRouteNextFlagUId in Deserialise.
		offset = DataEncoder.Encode((routeNextFlag != null) ? routeNextFlag.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((printingBuilding != null) ? printingBuilding.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((workerBuilding != null) ? workerBuilding.uid : -1, buffer, offset);
		offset = DataEncoder.Encode(workerBuildingUnitIndex, buffer, offset);
		offset = DataEncoder.Encode((workerRoadBridge != null) ? workerRoadBridge.uid : -1, buffer, offset);
		offset = DataEncoder.Encode(workerRoadBridgeUnitIndex, buffer, offset);
		offset = DataEncoder.Encode((carryingItem != null) ? carryingItem.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((zzz_targetEntity != null) ? zzz_targetEntity.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((targetFlag != null) ? targetFlag.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((targetItem != null) ? targetItem.uid : -1, buffer, offset);
		offset = DataEncoder.Encode((landRoute != null) ? landRoute.uid : -1, buffer, offset);
		offset = DataEncoder.EncodeObj(pathIdleLayerSubLocation, buffer, offset);
		offset = DataEncoder.Encode(startedWholeWorkTick, buffer, offset);
		offset = DataEncoder.Encode(startedProcessingTick, buffer, offset);
		offset = DataEncoder.Encode(completionProcessingTick, buffer, offset);
		offset = DataEncoder.Encode(pickUpTimestamp, buffer, offset);
		offset = DataEncoder.Encode(victoryStartTick, buffer, offset);
		offset = DataEncoder.Encode(energyFactor, buffer, offset);
		offset = DataEncoder.Encode((parentEntity != null) ? parentEntity.uid : -1, buffer, offset);
		offset = DataEncoder.EncodeObj(sourceDemand, buffer, offset);

		offset = DataEncoder.Encode(buildingUnitId, buffer, offset);
		offset = DataEncoder.Encode(isSleeping, buffer, offset);
		offset = DataEncoder.Encode(currentUtilityPickUpShelfHeight, buffer, offset);
		// EncodeEntity pairs with DecodeEntity, which reads back only the uid, into
		// ppCheckReplaceItemUId.
		offset = DataEncoder.EncodeEntity(checkReplaceItem, buffer, offset);
		offset = DataEncoder.Encode(isBlocked, buffer, offset);
		offset = DataEncoder.Encode(startBlockedTick, buffer, offset);
		offset = DataEncoder.Encode(proximityBoost, buffer, offset);
		offset = DataEncoder.Encode(baseBoost, buffer, offset);
		offset = DataEncoder.Encode(isCarryingRawMaterial, buffer, offset);
		offset = DataEncoder.Encode(rawMaterialIndex, buffer, offset);
		offset = DataEncoder.Encode(carryingRawMaterialItemTypeId, buffer, offset);
		offset = DataEncoder.Encode(blessingBoost, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Reads fields in Serialise's order into the pp...UId slots and leaves reference resolution to
	/// OnPostDeserialise. Fields gated by currentBundleVersion are read only when the bundle is at
	/// least that version; otherwise they keep their initial values. E.g. at version 300
	/// victoryStartTick and startBlockedTick both stay -1.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset) {
		byte oenu = 0;
		offset = DataEncoder.Decode(out oenu, buffer, offset);
		state = (State)oenu;
		byte benu = 0;
		offset = DataEncoder.Decode(out benu, buffer, offset);
		subState = (SubState)benu;
		if (Game.instance.currentBundleVersion >= 315) {
			offset = DataEncoder.Decode(out shortName, buffer, offset);
		}
		offset = DataEncoder.Decode(out ppRouteNextFlagUId, buffer, offset);
		if (Game.instance.currentBundleVersion >= 248) {
			offset = DataEncoder.Decode(out ppPrintingBuildingUId, buffer, offset);
		}
		offset = DataEncoder.Decode(out ppWorkerBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out workerBuildingUnitIndex, buffer, offset);
		if (Game.instance.currentBundleVersion >= 1303) {
			offset = DataEncoder.Decode(out ppWorkerRoadBridgeUId, buffer, offset);
			offset = DataEncoder.Decode(out workerRoadBridgeUnitIndex, buffer, offset);
		}
		offset = DataEncoder.Decode(out ppCarryingItemUId, buffer, offset);
		offset = DataEncoder.Decode(out ppTargetEntityUId, buffer, offset);
		offset = DataEncoder.Decode(out ppTargetFlagUId, buffer, offset);
		offset = DataEncoder.Decode(out ppTargetItemUId, buffer, offset);
		offset = DataEncoder.Decode(out ppLandRouteUId, buffer, offset);
		offset = DataEncoder.DecodeObj(out pathIdleLayerSubLocation, buffer, offset);
		if (Game.instance.currentBundleVersion >= 244) {
			offset = DataEncoder.Decode(out startedWholeWorkTick, buffer, offset);
		}
		offset = DataEncoder.Decode(out startedProcessingTick, buffer, offset);
		offset = DataEncoder.Decode(out completionProcessingTick, buffer, offset);
		offset = DataEncoder.Decode(out pickUpTimestamp, buffer, offset);
		if (Game.instance.currentBundleVersion >= 314) {
			offset = DataEncoder.Decode(out victoryStartTick, buffer, offset);
		}
		offset = DataEncoder.Decode(out energyFactor, buffer, offset);
		offset = DataEncoder.Decode(out ppParentVehicleUId, buffer, offset);
		offset = DataEncoder.DecodeObj<UnitDemand>(out sourceDemand, buffer, offset);
		offset = DataEncoder.Decode(out buildingUnitId, buffer, offset);

		// The render rotation is present only below version 217 and is read there to keep the
		// offset aligned; Serialise never writes it.
		if (Game.instance.currentBundleVersion < 217) {
			offset = DataEncoder.Decode(out zzz_ppUnitRenderRotation, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 85) {
			offset = DataEncoder.Decode(out isSleeping, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 120) {
			offset = DataEncoder.Decode(out currentUtilityPickUpShelfHeight, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 268) {
			offset = DataEncoder.DecodeEntity(out ppCheckReplaceItemUId, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 270) {
			offset = DataEncoder.Decode(out isBlocked, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 436) {
			offset = DataEncoder.Decode(out startBlockedTick, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 637) {
			offset = DataEncoder.Decode(out proximityBoost, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 757) {
			offset = DataEncoder.Decode(out baseBoost, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 1035) {
			offset = DataEncoder.Decode(out isCarryingRawMaterial, buffer, offset);
			offset = DataEncoder.Decode(out rawMaterialIndex, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 1223) {
			offset = DataEncoder.Decode(out carryingRawMaterialItemTypeId, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 1325) {
			offset = DataEncoder.Decode(out blessingBoost, buffer, offset);
		}
		
		return base.Deserialise(buffer, offset);
	}
}
