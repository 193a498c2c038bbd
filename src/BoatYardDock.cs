/*
 * Runs one dock of a boatyard building through a boat-building cycle. StartConstruction records
 * the boat's running costs and consumption stats, then two timed initialise stages lower the dock
 * water, and the boat is spawned docked at the pier in an under-construction state. Worker units
 * each consume one delivered item and add to a completed count; when that count equals the total
 * cost amount, three timed finalise stages raise the water and the boat is handed to its owner.
 * Each timed stage records its end as a building timestamp and advances only through the public
 * Complete and Finalise calls, with CustomUpdate animating the water between them. Workers and the
 * boat are saved by uid and resolved again in OnPostDeserialise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using UnityEngine;

public class BoatYardDock : ISerialisable
{
	/// <summary>
	/// In this class a build moves IDLE, INITIALISING_CONSTRUCTION_1, INITIALISING_CONSTRUCTION_2,
	/// CONSTRUCTING, FINALISING_CONSTRUCTION and back to IDLE. Only the second initialise stage and
	/// the finalising stage get per-tick work in CustomUpdate.
	/// </summary>
	public enum State {
		IDLE,
		CONSTRUCTING,
		INITIALISING_CONSTRUCTION_1,
		INITIALISING_CONSTRUCTION_2,
		FINALISING_CONSTRUCTION
	}

	/// <summary>
	/// Sent as a byte with a BuildingSubAction event; in this class only ConstructionCancelled is
	/// raised, by CancelConstruction.
	/// </summary>
	public enum SubAction {
		ConstructionStarted,
		ConstructionCancelled,
		ConstructionCompleted
	}

	public Building parentBuilding {
		get;
		private set;
	}

	/// <summary>
	/// Index into the building's dockInfos list, used by GetInfo to read this dock's offsets and
	/// stage lengths.
	/// </summary>
	public int dockIndex {
		get;
		private set;
	}

	public State state;

	public List<RunningCost> runningCosts = new List<RunningCost> ();

	/// <summary>
	/// Clipper stays selected only if OnCreation finds no supported type. boatTypeIdToBuild is None
	/// while no build is under way, and StartConstruction refuses to start unless it is None.
	/// </summary>
	public BoatID selectedBoatTypeId = BoatID.Clipper;
	public BoatID boatTypeIdToBuild = BoatID.None;

	public Boat occupyingBoat {
		get;
		private set;
	}

	/// <summary>
	/// -1 means not yet computed; GetTotalAmount fills it on demand, and it is set back to -1
	/// whenever the running costs are cleared.
	/// </summary>
	int totalAmount = -1;
	/// <summary>
	/// Count of finished worker jobs, one per consumed item unit; construction completes when it
	/// equals GetTotalAmount.
	/// </summary>
	int completedCostCount;
	byte priority;
	List<Unit> currentWorkers = new List<Unit> ();
	Boat boatUnderConstruction;
	/// <summary>
	/// Worker uids, filled just before saving and resolved back into currentWorkers after loading.
	/// </summary>
	int[] ppCurrentWorkerUIds;
	/// <summary>
	/// Indices into pierAccessLayers already handed to workers; an index is freed when a worker
	/// standing on that layer finishes processing.
	/// </summary>
	HashSet<int> occupiedPierLocations = new HashSet<int> ();

	//private vars
	int ppOccupyingBoatUId = -1;
	/// <summary>
	/// Water tiles of the dock whose heights are lowered and raised during construction; each
	/// tile's west, east and two-west neighbours are changed along with it.
	/// </summary>
	public List<FloorTileLayer> dockLayers = new List<FloorTileLayer> ();
	List<FloorTileLayerRef> ppDockLayerRefs = new List<FloorTileLayerRef> ();
	List<FloorTileLayer> pierAccessLayers = new List<FloorTileLayer> ();
	/// <summary>
	/// Tick at which the current timed stage began; together with the completion tick it gives
	/// GetInterimProgress.
	/// </summary>
	int startInterimTimestamp;
	int completionInterimTimestamp;
	/// <summary>
	/// 0 before finalising, then 1 to 3 for the timed finalise stages; the step to 4 completes the
	/// build.
	/// </summary>
	public int finaliseStage;

	public BoatYardDock ()
	{
		Debug.LogFormat ("BoatYardDock - hash: {0}", GetHashCode ());
	}

	/// <summary>
	/// Binds the dock to its building and turns this dock's configured offsets into tiles. Each
	/// offset is flipped first for flipped buildings and then rotated to the building's rotation;
	/// swapping the two steps would put tiles on the wrong side for rotated, flipped buildings.
	/// </summary>
	public void OnCreation (Building building, int dockUId)
	{
		Debug.LogFormat ("BoatYardDock.OnCreation - hash: {0}", GetHashCode ());
		this.parentBuilding = building;
		this.dockIndex = dockUId;

		// Takes the first supported boat type as the default selection; the break stops after one
		// item, and an empty list leaves the previous value.
		foreach (BoatID id in building.boatyardDocksData.GetInfo<BuildingBoatyardDocksDataInfo> ().supportedBoatTypes) {
			selectedBoatTypeId = id;
			break;
		}

		BoatYardDockDataInfo info = GetInfo ();

		int i = 0;
		List<FloorIntVector2> locations = info.pierAccessOffsets;
		i = 0;
		for (; i < locations.Count; i++)
		{
			FloorIntVector2 coord = locations[i];

			if (parentBuilding.isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(parentBuilding.occupierData.rotation.ToRotationInt());

			// Pier access tiles are looked up below the main base layer's upper height, whereas
			// dock tiles below take the top water layer at each coordinate.
			pierAccessLayers.Add(Game.instance.floorData.GetFloorTileLayerBelow(building.occupierData.mainBaseLayer.coord + coord, building.occupierData.mainBaseLayer.upperHeightData [0]));
		}

		locations = info.dockOffsets;
		i = 0;
		for (; i < locations.Count; i++)
		{
			FloorIntVector2 coord = locations[i];

			if (parentBuilding.isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(parentBuilding.occupierData.rotation.ToRotationInt());

			dockLayers.Add(Game.instance.floorData.GetTopWaterLayer(building.occupierData.mainBaseLayer.coord + coord));
		}
	}

	/// <summary>
	/// Must run after Deserialise, once the entities these uids refer to exist. Dock tiles are
	/// rebuilt from the stored layer refs, and the boat's handlers are attached again because event
	/// subscriptions are not part of the saved data.
	/// </summary>
	public void OnPostDeserialise (Building boatyard, int dockIndex)
	{
		Debug.LogFormat ("BoatYardDock.OnPostDeserialise - hash: {0}", GetHashCode ());

		this.parentBuilding = boatyard;
		this.dockIndex = dockIndex;


		foreach (FloorTileLayerRef reference in ppDockLayerRefs) {
			dockLayers.Add (reference.GetLayer ());
		}

		for (int i = 0; i < ppCurrentWorkerUIds.Length; i++) {
			currentWorkers.Add (Game.instance.GetEntityByUId<Unit> (ppCurrentWorkerUIds [i]));
		}

		// -1 is the saved marker for no occupying boat.
		if (ppOccupyingBoatUId > -1) {
			this.occupyingBoat = Game.instance.GetEntityByUId<Boat> (ppOccupyingBoatUId);
			this.occupyingBoat.onDockedStateChanged += OccupyingBoat_onUndock;
			this.occupyingBoat.onDestroyed += OccupyingBoat_onDestroyed;
		}
	}

	/// <summary>
	/// Destroys any docked boat and restores the water tiles before asking the owner to apply
	/// consumption changes.
	/// </summary>
	public void OnDestroy ()
	{
		if (this.occupyingBoat != null) {
			Game.instance.DestroyBoat (this.occupyingBoat);
		}
		ResetDockWater ();
		this.parentBuilding.ownerData.owner.FinaliseConsumptionChanges ();
	}

	BoatYardDockDataInfo GetInfo ()
	{
		return parentBuilding.boatyardDocksData.GetInfo<BuildingBoatyardDocksDataInfo> ().dockInfos [dockIndex];
	}

	/// <summary>
	/// Claims the lowest free slot and marks it taken before returning its tile; returns null when
	/// every slot is taken or none exist.
	/// </summary>
	public FloorTileLayer GetAvailablePierAccessLocation ()
	{
		for (int i = 0; i < pierAccessLayers.Count; i++) {
			if (!occupiedPierLocations.Contains (i)) {
				occupiedPierLocations.Add(i);
				return pierAccessLayers [i];
			}
		}
		return null;
	}

	public float GetInterimProgress ()
	{
		// Fraction of the current timed stage elapsed. With start 100, completion 200 and tick 150
		// it returns 0.5. The result is not clamped, so it can pass 1 once the tick runs beyond
		// completion.
		return (Game.instance.gameTick - startInterimTimestamp) / (float)(completionInterimTimestamp - startInterimTimestamp);
	}

	/// <summary>
	/// Notifies the docks data so it can react to the new selection; no build is started here.
	/// </summary>
	public void ChangeSelectedBoatTypeId (BoatID boatTypeId)
	{
		this.selectedBoatTypeId = boatTypeId;

		this.parentBuilding.boatyardDocksData.OnDockSelectionChanged (this);
	}

	/// <summary>
	/// Returns false and changes nothing while a build is already set or a boat still occupies the
	/// dock. Auto builds and free construction skip every timed stage; otherwise costs are recorded
	/// and the first initialise stage begins.
	/// </summary>
	public bool StartConstruction (BoatID boatTypeId, bool isAutoBuild)
	{
		//do not allow if it containts a boat
		if (boatTypeIdToBuild != BoatID.None || occupyingBoat != null) {
			return false;
		}


		boatTypeIdToBuild = boatTypeId;

		if (!isAutoBuild && !Game.instance.isFreeConstruction) {
			runningCosts = Cost.CreateRunningCosts (boatTypeId.ToInfo ().buildCosts);

			float total = boatTypeIdToBuild.ToInfo ().buildTime;
				
			int i = runningCosts.Count;
			while (i-- > 0)
			{
				RunningCost runningCost = runningCosts[i];
				ItemID itemId = runningCost.cost.itemTypeId;

				// The rate expression reduces to buildTime divided by this item's amountNeeded.
				// With buildTime 60, total amount 10 and 4 needed: 60/10 = 6, 4/10 = 0.4, 6/0.4 =
				// 15 seconds per item, which is then converted with ToGameDayRateFromSeconds.
				this.parentBuilding.OnAddConsumptionStat(new ItemConsumptionStat
					{ sourceType = ItemDemandBase.SourceType.Boat_Construction, itemTypeId = itemId, building = parentBuilding, consumptionRate = (total / GetTotalAmount() / ((float)runningCost.amountNeeded / GetTotalAmount()))
						.ToGameDayRateFromSeconds(), amountRequired = runningCost.amountNeeded });
			}
			// Demands are issued now so deliveries can start during the initialise stages, before
			// any worker can use them.
			this.CheckItemDemands ();
			this.state = State.INITIALISING_CONSTRUCTION_1;
			this.startInterimTimestamp = Game.instance.gameTick;
			// MarkNextTimestamp returns the tick at which this stage ends, which
			// GetInterimProgress uses as the end of its range.
			this.completionInterimTimestamp = parentBuilding.timestampData.MarkNextTimestamp (TimestampAction.BUILDING_BOATYARD_INITIALISE_1_CONSTRUCTION,
				GetInfo ().initialise1Length);

			//update visible model
			Game.instance.CustomAddDirtyEntity (parentBuilding);
			// Marks the building for animation updates while the dock is in a timed stage; the
			// dirty flag is removed again when the water settles.
			this.parentBuilding.SetDirty (EntityDirtyType.ANIMATION);

			this.parentBuilding.boatyardDocksData.OnDockStateChanged (this);
		} else { //builds boat immediately
			//skip to stage two
			CompleteInitialise2Construction (true);
			//skip to stage complete
			OnCompleteConstruction (true);
			//skip to complete all
			FinaliseConstructionComplete (true);
		}

		return true;
	}

	/// <summary>
	/// Ends the first timed stage and starts the second, during which CustomUpdate lowers the
	/// water.
	/// </summary>
	public void CompleteInitialise1Construction ()
	{
		//move to stage 2
		this.state = State.INITIALISING_CONSTRUCTION_2;
		this.startInterimTimestamp = Game.instance.gameTick;
		this.completionInterimTimestamp = parentBuilding.timestampData.MarkNextTimestamp (TimestampAction.BUILDING_BOATYARD_INITIALISE_2_CONSTRUCTION,
			GetInfo ().initialise2Length);
	}

	/// <summary>
	/// Lowers every dock tile and its west, east and two-west neighbours by 10 times the stage
	/// progress, so at progress 0.3 each gets a sub-height of -3. Neighbour offsets are flipped and
	/// rotated like the offsets in OnCreation.
	/// </summary>
	public void OnUpdateInitialise2Construction ()
	{
		float progress = GetInterimProgress ();
		FloorIntVector2 offset;

		int i = dockLayers.Count;
		while (i-- > 0) {
			dockLayers [i].SetSubHeights (-10 * progress);

			offset = FloorIntVector2.WEST;
			if (parentBuilding.isFlipped) {
				offset = FloorIntVector2.Flip (offset);
			}
			offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
			FloorTileLayer layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
			layer.SetSubHeights (-10 * progress);

			offset = FloorIntVector2.EAST;
			if (parentBuilding.isFlipped) {
				offset = FloorIntVector2.Flip (offset);
			}
			offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
			layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
			layer.SetSubHeights (-10 * progress);

			offset = FloorIntVector2.WEST * 2;
			if (parentBuilding.isFlipped) {
				offset = FloorIntVector2.Flip (offset);
			}
			offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
			layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
			layer.SetSubHeights (-10 * progress);
		}
	}

	/// <summary>
	/// Spawns the boat under construction and docks it at the pier. When not automatic, it also
	/// fixes the lowered tiles at 10 below the base height and clears the animation flag.
	/// </summary>
	public void CompleteInitialise2Construction (bool isAuto)
	{
		//move to stage 3
		this.state = State.CONSTRUCTING;

		//create boat
		occupyingBoat = Game.instance.CreateBoat (boatTypeIdToBuild, parentBuilding.occupierData.mainBaseLayer, 
			parentBuilding.occupierData.rotation, parentBuilding.ownerData.owner, Boat.State.UNDER_CONSTRUCTION);
		occupyingBoat.SetState (Boat.State.UNDER_CONSTRUCTION);
		occupyingBoat.OnStartConstruction (this);

		//dock boat
		parentBuilding.pierData.ExpectBoat (occupyingBoat);
		// The boat is placed facing the first docking location's direction, rotated to the
		// building.
		occupyingBoat.SetInstantlyToTargetPier (FloorIntVector2.Rotate (parentBuilding.pierData.GetInfo<BuildingPierDataInfo> ().dockingLocations [0].direction, 
			parentBuilding.occupierData.rotation));

		// These handlers clear the dock and its cost tracking when the boat leaves the pier or is
		// destroyed.
		this.occupyingBoat.onDockedStateChanged += OccupyingBoat_onUndock;
		this.occupyingBoat.onDestroyed += OccupyingBoat_onDestroyed;
		parentBuilding.pierData.DockBoat (this.occupyingBoat, false);

		//undate visible model
		if (!isAuto) {
			int i = dockLayers.Count;
			while (i-- > 0) {
				dockLayers [i].SetTileHeight (parentBuilding.occupierData.mainBaseLayer.avgUpperHeight - 10);
				
				FloorIntVector2 offset = FloorIntVector2.WEST;
				if (parentBuilding.isFlipped) {
					offset = FloorIntVector2.Flip (offset);
				}
				offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
				FloorTileLayer layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
				layer.SetTileHeight (parentBuilding.occupierData.mainBaseLayer.avgUpperHeight - 10);
				
				offset = FloorIntVector2.EAST;
				if (parentBuilding.isFlipped) {
					offset = FloorIntVector2.Flip (offset);
				}
				offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
				layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
				layer.SetTileHeight (parentBuilding.occupierData.mainBaseLayer.avgUpperHeight - 10);
				
				offset = FloorIntVector2.WEST * 2;
				if (parentBuilding.isFlipped) {
					offset = FloorIntVector2.Flip (offset);
				}
				offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
				layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
				layer.SetTileHeight (parentBuilding.occupierData.mainBaseLayer.avgUpperHeight - 10);
			}
			
			//update visible model
			this.parentBuilding.UnsetDirty (EntityDirtyType.ANIMATION);
			Game.instance.CustomRemoveDirtyEntity (parentBuilding);
			
			this.parentBuilding.ForceUtilityIdleCheck ();
			
			this.parentBuilding.boatyardDocksData.OnDockStateChanged (this);
		}
	}

	/// <summary>
	/// Requests single items from the owner until each cost is covered or incoming storage would be
	/// full. For each cost the outstanding count is amountNeeded minus stored minus already
	/// demanded: with 5 needed, 1 stored, 2 demanded and 10 spaces free, two demands are made and 8
	/// spaces remain.
	/// </summary>
	void CheckItemDemands (Item itemJustUsed = null)
	{
		int i = 0;
		int j = 0;
		int c = runningCosts.Count;

		if (itemJustUsed != null) {
			for (; i < c; i++)
			{
				if (runningCosts[i].cost.itemTypeId != itemJustUsed.typeId)
				{
					j = i;
					break;
				}
			}
		}
		i = j;

		// Free incoming spaces minus outstanding construction demands, so items already on their
		// way are not given space twice.
		int available = this.parentBuilding.incomingStorageData.GetSpacesAvailable () - 
		                parentBuilding.GetItemDemandCount (ItemDemandBase.SourceType.Boat_Construction);
		for (; i < c && available > 0; i++) {
			for (int j2 = runningCosts [i].amountNeeded - 
				parentBuilding.incomingStorageData.GetAmountOfItem (runningCosts [i].cost.itemTypeId) - parentBuilding.GetItemDemandCountForItem (runningCosts [i].cost.itemTypeId, ItemDemandBase.SourceType.Boat_Construction); 
				j2 > 0 && available > 0; available--, j2--) {
				this.parentBuilding.ownerData.owner.DemandItem (this.parentBuilding, runningCosts [i].cost.itemTypeId, 1, 
					ItemDemandBase.SourceType.Boat_Construction, -1);
			}
		}
	}

	/// <summary>
	/// Detaches the boat from this dock and resets cost tracking so the next build recomputes its
	/// total.
	/// </summary>
	void OccupyingBoat_onUndock (Building building, bool isDocked)
	{
		Debug.Log ("OccupyingBoat_onUndock - building:" + building + "< isDocked:" + isDocked);
		this.occupyingBoat.onDockedStateChanged -= OccupyingBoat_onUndock;
		this.occupyingBoat.onDestroyed -= OccupyingBoat_onDestroyed;
		this.parentBuilding.pierData.UndockBoat (this.occupyingBoat);
		occupyingBoat = null;
		runningCosts.Clear ();
		completedCostCount = 0;
		totalAmount = -1;
	}

	/// <summary>
	/// Same cleanup as the undock handler, run when the docked boat is destroyed elsewhere.
	/// </summary>
	void OccupyingBoat_onDestroyed (Entity entity)
	{
		this.occupyingBoat.onDockedStateChanged -= OccupyingBoat_onUndock;
		this.occupyingBoat.onDestroyed -= OccupyingBoat_onDestroyed;
		this.parentBuilding.pierData.UndockBoat (this.occupyingBoat);
		occupyingBoat = null;
		runningCosts.Clear ();
		completedCostCount = 0;
		totalAmount = -1;
	}

	/// <summary>
	/// Rolls the dock back to idle by clearing costs, boat, workers, demands, consumption stats,
	/// water heights and pending timestamps, then raises the cancelled event. The handlers are
	/// removed before DestroyBoat, so the dock's own destroyed handler does not run for this
	/// destroy. Always returns true.
	/// </summary>
	public bool CancelConstruction ()
	{
		this.state = State.IDLE;
		runningCosts.Clear ();
		completedCostCount = 0;
		totalAmount = -1;

		if (this.occupyingBoat != null) {
			this.occupyingBoat.onDockedStateChanged -= OccupyingBoat_onUndock;
			this.occupyingBoat.onDestroyed -= OccupyingBoat_onDestroyed;
			this.parentBuilding.pierData.UndockBoat (this.occupyingBoat);
			Game.instance.DestroyBoat (this.occupyingBoat);
			occupyingBoat = null;
		}
		boatTypeIdToBuild = BoatID.None;

		parentBuilding.boatyardDocksData.OnCancelConstruction ();

		foreach (Unit unit in currentWorkers) {
			unit.ReturnToIdle (Unit.State.RETURNING_TO_IDLE);
		}

		List<ItemDemand> itemDemands = parentBuilding.GetItemDemands (ItemDemandBase.SourceType.Boat_Construction);

		int i = itemDemands.Count;
		while (i-- > 0) {
			parentBuilding.ownerData.owner.RemoveItemDemand (itemDemands [i]);
		}
		parentBuilding.OnRemoveConsumptionStats (ItemDemandBase.SourceType.Boat_Construction);

		ResetDockWater ();

		parentBuilding.timestampData.ClearNextTimestamps ();

		parentBuilding.AddEvent (EntityEvent.Type.BuildingSubAction, (byte)SubAction.ConstructionCancelled);

		//update visible model
		this.parentBuilding.UnsetDirty (EntityDirtyType.ANIMATION);
		Game.instance.CustomRemoveDirtyEntity (parentBuilding);
		return true;
	}

	/// <summary>
	/// Puts every dock tile and its west, east and two-west neighbours back at one below the base
	/// height and clears their sub-heights.
	/// </summary>
	void ResetDockWater ()
	{
		int y = parentBuilding.occupierData.mainBaseLayer.avgUpperHeight - 1;
		int i = dockLayers.Count;
		while (i-- > 0) {
			FloorTileLayer layer = dockLayers [i];
			layer.SetTileHeight (y);
			layer.ClearSubHeights ();
			FloorIntVector2 offset = FloorIntVector2.WEST;
			if (parentBuilding.isFlipped) {
				offset = FloorIntVector2.Flip (offset);
			}
			offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
			FloorTileLayer layer2 = Game.instance.floorData.GetTopWaterLayer (layer.coord + offset);
			layer2.SetTileHeight (y);
			layer2.ClearSubHeights ();
			
			offset = FloorIntVector2.EAST;
			if (parentBuilding.isFlipped) {
				offset = FloorIntVector2.Flip (offset);
			}
			offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
			FloorTileLayer layer3 = Game.instance.floorData.GetTopWaterLayer (layer.coord + offset);
			layer3.SetTileHeight (y);
			layer3.ClearSubHeights ();
			
			offset = FloorIntVector2.WEST * 2;
			if (parentBuilding.isFlipped) {
				offset = FloorIntVector2.Flip (offset);
			}
			offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
			FloorTileLayer layer4 = Game.instance.floorData.GetTopWaterLayer (layer.coord + offset);
			layer4.SetTileHeight (y);
			layer4.ClearSubHeights ();
		}
	}

	public bool IsWorking ()
	{
		return this.occupyingBoat != null;
	}

	/// <summary>
	/// Registers the worker and gives the time for one item unit: buildTime divided by the total
	/// amount, so 60 over 12 units gives 5. Returns false with a time of 0 when no boat is docked.
	/// </summary>
	public bool StartWorkerProcessing (Unit unit, out float processTime)
	{
		processTime = 0;
		
		if (this.occupyingBoat == null) {
			return false;
		}

		this.currentWorkers.Add (unit);
		processTime = this.occupyingBoat.GetInfo ().buildTime / GetTotalAmount ();
		return true;
	}

	public bool HasWorker (Unit unit)
	{
		return this.currentWorkers.Contains (unit);
	}

	/// <summary>
	/// Consumes one item from the production storage; the loop breaks on its first pass, so the
	/// last stored item is taken. Returns false without touching the worker when nothing is stored,
	/// and otherwise counts the item against its matching cost and starts the worker's processing.
	/// </summary>
	public bool OnWorkerUnitReachWork (Unit unit)
	{
		Item usedItemRef = null;
		if (parentBuilding.productionIncomingStorageData != null) {
			// ReusableData.tempItems is a shared list, so it is cleared before being filled here.
			ReusableData.tempItems.Clear ();
			parentBuilding.productionIncomingStorageData.GetAllStoredItems (ReusableData.tempItems);
			int i = ReusableData.tempItems.Count;
			while (i-- > 0) {
				Item item = ReusableData.tempItems [i];
				parentBuilding.ConsumeItem (item);
				usedItemRef = item;
				break;
			}
		}

		if (usedItemRef == null) {
			return false;
		}

		int j = runningCosts.Count;
		while (j-- > 0) {
			RunningCost runningCost = runningCosts[j];
			ItemID itemId = runningCost.cost.itemTypeId;
			
			if (itemId == usedItemRef.typeId) {
				runningCost.currentAmount++;

				if (runningCost.amountNeeded == 0) {
					//remove demand from being added next update
					parentBuilding.OnRemoveConsumptionStats (ItemDemandBase.SourceType.Boat_Construction, itemId);
				}

				break;
			}
		}

		float processTime = 0;
		if (StartWorkerProcessing (unit, out processTime)) {
			unit.StartWorkerProcessing (processTime, Unit.SubState._NONE);
		} else {
			unit.ReturnToIdle (Unit.State.RETURNING_TO_IDLE);
		}

		this.CheckItemDemands ();

		return true;
	}

	/// <summary>
	/// Ignores units that are not current workers but still returns true. A finished worker frees
	/// its pier slot and adds one completed unit.
	/// </summary>
	public bool OnCompleteWorkerProcessing (Unit unit)
	{
		if (this.currentWorkers.Contains (unit)) {
			currentWorkers.Remove (unit);

			// Frees the pier access slot the worker is standing on.
			for (int i = 0; i < pierAccessLayers.Count; i++) {
				FloorTileLayer layer = pierAccessLayers [i];
				if (unit.locomotorData.currentLayer == layer) {
					occupiedPierLocations.Remove (i);
					break;
				}
			}

			this.completedCostCount++;

			// With a total of 12, the twelfth finished unit starts finalising; until then, new
			// demands may be issued.
			if (this.completedCostCount == GetTotalAmount ()) {
				this.OnCompleteConstruction (false);
			} else {
				//check demands again
				this.CheckItemDemands ();
			}
		}

		return true;
	}
		
	/// <summary>
	/// Creates a captain unit attached to the boat, runs the challenge achievement checks and
	/// clears the cost tracking. When not automatic, it starts the first timed finalise stage by
	/// moving finaliseStage from 0 to 1.
	/// </summary>
	public void OnCompleteConstruction (bool isAuto)
	{
		this.state = State.FINALISING_CONSTRUCTION;
		finaliseStage = 0;

		Unit captain = Game.instance.CreateUnit (UnitID.BOAT_CAPTAIN, parentBuilding.occupierData.mainBaseLayer, 
			parentBuilding.ownerData.owner, null, -1);
		captain.SetParentEntity (occupyingBoat);
		occupyingBoat.AddWorkerUnit (captain);

		occupyingBoat.OnCompleteConstruction ();


		// Under challenges in this scenario, each achievement is registered only if the current
		// tick is below its time limit.
		if (Game.instance.isChallengeEnabled) {
			if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_C) {
				if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict [AchievementID.CHALLENGE_M3_BOAT_B_1])
					ProjectRomeUser.me.RegisterAchievement (AchievementID.CHALLENGE_M3_BOAT_B_1,
						Game.instance.gameTick);  
				if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict [AchievementID.CHALLENGE_M3_BOAT_B_2])
					ProjectRomeUser.me.RegisterAchievement (AchievementID.CHALLENGE_M3_BOAT_B_2,
						Game.instance.gameTick);
				if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict [AchievementID.CHALLENGE_M3_BOAT_B_3])
					ProjectRomeUser.me.RegisterAchievement (AchievementID.CHALLENGE_M3_BOAT_B_3,
						Game.instance.gameTick);
				if (!Game.instance.hasShownChallengeCompleteScreen) {
					WindowManager.instance.OpenWindowOverlay<ChallengeCompleteWindow> ();
				}
			}
		}

		runningCosts.Clear ();
		completedCostCount = 0;
		totalAmount = -1;

		if (!isAuto) {
			//update visible model
			this.parentBuilding.SetDirty (EntityDirtyType.ANIMATION);
			Game.instance.CustomAddDirtyEntity (parentBuilding);

			FinaliseConstructionStage ();

			this.parentBuilding.boatyardDocksData.OnDockStateChanged (this);
		}
	}

	/// <summary>
	/// Only the second finalise stage animates, raising the tiles by 9 times the progress; the
	/// first and third stages are waits.
	/// </summary>
	void OnUpdateFinaliseConstruction ()
	{
		if (finaliseStage == 2) {
			float progress = GetInterimProgress ();
			FloorIntVector2 offset;

			int i = dockLayers.Count;
			while (i-- > 0) {
				dockLayers [i].SetSubHeights (9 * progress);

				offset = FloorIntVector2.WEST;
				if (parentBuilding.isFlipped) {
					offset = FloorIntVector2.Flip (offset);
				}
				offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
				FloorTileLayer layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
				layer.SetSubHeights (9 * progress);

				offset = FloorIntVector2.EAST;
				if (parentBuilding.isFlipped) {
					offset = FloorIntVector2.Flip (offset);
				}
				offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
				layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
				layer.SetSubHeights (9 * progress);

				offset = FloorIntVector2.WEST * 2;
				if (parentBuilding.isFlipped) {
					offset = FloorIntVector2.Flip (offset);
				}
				offset = FloorIntVector2.Rotate (offset, parentBuilding.occupierData.rotation);
				layer = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + offset);
				layer.SetSubHeights (9 * progress);
			}
		}
	}

	/// <summary>
	/// The call from OnCompleteConstruction moves 0 to 1; the next three calls move to 2, 3 and
	/// then 4, which completes the build.
	/// </summary>
	public void FinaliseConstructionStage ()
	{
		finaliseStage ++;
		if (finaliseStage < 4) {
			OnNextFinaliseStage ();
		} else {
			FinaliseConstructionComplete (false);
		}
	}

	/// <summary>
	/// Stages outside 1 to 3 get a length of 0.
	/// </summary>
	void OnNextFinaliseStage ()
	{
		float length = 0;
		if (finaliseStage == 1) {
			length = GetInfo ().finalise1Length;
		} else if (finaliseStage == 2) {
			length = GetInfo ().finalise2Length;
		} else if (finaliseStage == 3) {
			length = GetInfo ().finalise3Length;
		}

		this.startInterimTimestamp = Game.instance.gameTick;
		this.completionInterimTimestamp = parentBuilding.timestampData.MarkNextTimestamp (TimestampAction.BUILDING_BOATYARD_FINALISE_CONSTRUCTION_STAGE, length);
	}

	/// <summary>
	/// Settles the water at one below the base height, finalises the boat, clears the build type
	/// and reports the finished boat to its owner. The neighbour offsets here are rotated only.
	/// </summary>
	void FinaliseConstructionComplete (bool isAuto)
	{
		this.state = State.IDLE;
		int y = parentBuilding.occupierData.mainBaseLayer.avgUpperHeight - 1;

		int i = dockLayers.Count;
		while (i-- > 0) {
			dockLayers [i].SetTileHeight (y);
			dockLayers [i].ClearSubHeights ();

			FloorTileLayer layer3 = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + 
			                                                                  FloorIntVector2.Rotate (FloorIntVector2.WEST, parentBuilding.occupierData.rotation));
			layer3.SetTileHeight (y);
			layer3.ClearSubHeights ();

			FloorTileLayer layer4 = Game.instance.floorData.GetTopWaterLayer (dockLayers [i].coord + 
			                                                                  FloorIntVector2.Rotate (FloorIntVector2.EAST, parentBuilding.occupierData.rotation));
			layer4.SetTileHeight (y);
			layer4.ClearSubHeights ();
		}

		occupyingBoat.OnFinaliseConstruction ();

		boatTypeIdToBuild = BoatID.None;

		parentBuilding.ownerData.owner.OnBoatConstructionComplete (occupyingBoat, parentBuilding);

		//update visible model
		this.parentBuilding.UnsetDirty (EntityDirtyType.ANIMATION);
		Game.instance.CustomRemoveDirtyEntity (parentBuilding);

		this.parentBuilding.boatyardDocksData.OnDockStateChanged (this);
	}

	/// <summary>
	/// Computed values of zero or less are recomputed on each call, so an empty cost list is summed
	/// again every time.
	/// </summary>
	int GetTotalAmount ()
	{
		if (totalAmount <= 0) {
			totalAmount = RunningCost.GetTotalAmount (runningCosts);
		}

		return totalAmount;
	}

	/// <summary>
	/// Counts finished units plus each active worker's partial progress. With 3 completed, two
	/// workers at 0.5 each and a total of 12, it gives (3 + 1) / 12 ≈ 0.33. A zero total reports 1.
	/// </summary>
	public float GetProgress ()
	{
		int total = GetTotalAmount ();
		if (total == 0) {
			return 1;
		} else {
			float workerProgress = 0;
			for (int i = 0; i < this.currentWorkers.Count; i++) {
				workerProgress += currentWorkers [i].GetProgress ();
			}

			return (float)(completedCostCount + workerProgress) / total;
		}
	}

	/// <summary>
	/// Searches from the end of the list, returning the last matching cost or null.
	/// </summary>
	public RunningCost GetRunningCost (ItemID itemTypeId)
	{
		int i = runningCosts.Count;
		while (i-- > 0) {
			if (runningCosts [i].cost.itemTypeId == itemTypeId) {
				return runningCosts [i];
			}
		}

		return null;
	}

	public bool IsItemForRunningCost(ItemID itemTypeId)
	{
		int i = runningCosts.Count;
		while (i-- > 0) {
			if (runningCosts [i].cost.itemTypeId == itemTypeId) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Matches only costs of the item's type that still have a positive amountNeeded.
	/// </summary>
	public bool DoesNeedItem (Item item)
	{
		int i = runningCosts.Count;
		while (i-- > 0) {
			RunningCost runningCost = runningCosts [i];
			if (runningCost.cost.itemTypeId == item.typeId && runningCost.amountNeeded > 0) {
				return true;
			}
		}

		return false;
	}

	public void CustomUpdate ()
	{
		if (state == State.INITIALISING_CONSTRUCTION_2) {
			OnUpdateInitialise2Construction ();
		} else if (state == State.FINALISING_CONSTRUCTION) {
			OnUpdateFinaliseConstruction ();
		}
	}

	#region ISerialisable implementation

	/// <summary>
	/// Field order must match Deserialise exactly. Worker uids are refreshed here, and the boat is
	/// written as its uid or -1.
	/// </summary>
	public int Serialise (Byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (state, buffer, offset);
		offset = DataEncoder.EncodeList<RunningCost> (this.runningCosts, buffer, offset);
		offset = DataEncoder.Encode (completedCostCount, buffer, offset);
		offset = DataEncoder.Encode (priority, buffer, offset);
		
		ppCurrentWorkerUIds = new int[currentWorkers.Count];
		for (int i = 0; i < currentWorkers.Count; i++) {
			ppCurrentWorkerUIds[i] = currentWorkers[i].uid;
		}

		offset = DataEncoder.Encode (ppCurrentWorkerUIds, buffer, offset);
		offset = DataEncoder.Encode (occupiedPierLocations, buffer, offset);
		offset = DataEncoder.Encode (boatTypeIdToBuild, buffer, offset);
		offset = DataEncoder.Encode (occupyingBoat != null ? occupyingBoat.uid : -1, buffer, offset);
		offset = DataEncoder.Encode (startInterimTimestamp, buffer, offset);
		offset = DataEncoder.Encode (completionInterimTimestamp, buffer, offset);
		offset = DataEncoder.Encode (finaliseStage, buffer, offset);
		// Written as the dock tiles and read back as ppDockLayerRefs, which OnPostDeserialise
		// turns into layers.
		offset = DataEncoder.Encode (this.dockLayers, buffer, offset);

		return offset;
	}

	/// <summary>
	/// Fields read only when the bundle version is high enough keep their defaults on older
	/// bundles. Entity references stay as uids until OnPostDeserialise.
	/// </summary>
	public int Deserialise (Byte[] buffer, int offset)
	{
		if (Game.instance.currentBundleVersion >= 207) {
			offset = DataEncoder.Decode (out this.state, buffer, offset);
		}
		offset = DataEncoder.DecodeList<RunningCost> (out this.runningCosts, buffer, offset);
		offset = DataEncoder.Decode (out this.completedCostCount, buffer, offset);
		offset = DataEncoder.Decode (out priority, buffer, offset);
		
		offset = DataEncoder.Decode (out ppCurrentWorkerUIds, buffer, offset);

		offset = DataEncoder.Decode (out occupiedPierLocations, buffer, offset);
		if (Game.instance.currentBundleVersion >= 207) {
			offset = DataEncoder.Decode (out boatTypeIdToBuild, buffer, offset);
		}
		offset = DataEncoder.Decode (out ppOccupyingBoatUId, buffer, offset);
		if (Game.instance.currentBundleVersion >= 207) {
			offset = DataEncoder.Decode (out startInterimTimestamp, buffer, offset);
			offset = DataEncoder.Decode (out completionInterimTimestamp, buffer, offset);
			offset = DataEncoder.Decode (out finaliseStage, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 275) {
			offset = DataEncoder.Decode (out this.ppDockLayerRefs, buffer, offset);
		}
		return offset;
	}

	#endregion
}
