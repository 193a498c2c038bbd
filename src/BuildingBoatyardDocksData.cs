/*
 * A boatyard component that owns a list of docks, one per dock info, and runs a single shared
 * production cycle. The idle utility unit fetches a stored item into production storage only when
 * some dock needs it, the state is IDLE and production storage is empty. The idle worker then
 * heads to work and the state becomes WORKING. When processing completes, the docks are offered
 * the worker in order. The first that accepts sets the state back to IDLE and forces another
 * utility check, which repeats the cycle. Dock state and selection changes are forwarded as
 * events.
 */
using System;
using System.Collections.Generic;

public class BuildingBoatyardDocksData : EntityDataComponent, IBuildingEntityDataComponent, ISerialisable
{
	public enum ProductionState
    {
		IDLE,
		WORKING
	};

	public List<BoatYardDock> docks = new List<BoatYardDock>();

	private ProductionState productionState;

	/// <summary>
	/// Cached dock count, reset each time the docks list is rebuilt, loaded or cleared.
	/// </summary>
	private int ccNumDocks;

	private Building building;

	public event Action onDockChangeState;
	public event Action onDockChangeSelection;

	public BuildingBoatyardDocksData()
	{
		typeId = EntityDataComponent.TypeID.Building_Boatyard_Docks;
	}

	/// <summary>
	/// Reads from the owning building, so it only works after building has been set by OnCreation,
	/// OnPostDeserialise or the backwards-compatibility path.
	/// </summary>
	public BuildingBoatyardDocksDataInfo GetInfo()
	{
		return building.GetInfo().GetCompInfo<BuildingBoatyardDocksDataInfo>(EntityDataComponent.TypeID.Building_Boatyard_Docks);
	}

	public override void OnCreation(Entity entity)
	{
		building = entity as Building;

		// Needs at least one dock info, since docks[0] is read below to set up the pier layers.
		var dockInfos = GetInfo<BuildingBoatyardDocksDataInfo>().dockInfos;

		for(int i = 0; i < dockInfos.Count; i++)
		{
			var dock = new BoatYardDock();
			dock.OnCreation(building, i);

			docks.Add(dock);
		}

		ccNumDocks = docks.Count;

		// Populate docks layers to pierdata for first layout
		building.pierData.PrepopulateDockingLayers(docks[0].dockLayers);

		base.OnCreation(entity);
	}

	/// <summary>
	/// Adopts a list of docks built elsewhere instead of creating new ones. Each dock is re-bound
	/// to the building with its index, in the same way as after loading.
	/// </summary>
	public void OnBackwardsCompabitilityCreation(Entity entity, ProductionState productionState, List<BoatYardDock> oldDocks)
    {
		building = entity as Building;

		this.productionState = productionState;

		this.docks.Clear();
		for (int i = 0; i < oldDocks.Count; i++)
        {
			BoatYardDock dock = oldDocks[i];

			dock.OnPostDeserialise(building, i);

			docks.Add(dock);
		}

		ccNumDocks = docks.Count;

		building.pierData.PrepopulateDockingLayers(docks[0].dockLayers);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);

		building = entity as Building;

		for (int i = 0; i < docks.Count; i++)
		{	
			docks[i].OnPostDeserialise(entity as Building, i);
		}

		ccNumDocks = docks.Count;
	}

	public override void OnDestroy()
	{
		for(int i = 0; i < docks.Count; i++)
		{
			docks[i].OnDestroy();
		}
		
		docks.Clear();
		ccNumDocks = 0;

		base.OnDestroy();	
	}

	public void OnConstructionComplete()
	{

	}

	public void OnDestructionStart()
	{
		
	}

	public void OnDestructionComplete()
	{

	}

	public void OnCaptured()
	{

	}

	public void OnCancelConstruction()
	{
		productionState = ProductionState.IDLE;
	}

	public void OnDockStateChanged(BoatYardDock dock)
	{
		if(onDockChangeState != null)
			onDockChangeState();
	}

	public void OnDockSelectionChanged(BoatYardDock dock)
	{
		if (onDockChangeSelection != null)
        {
			onDockChangeSelection();
        }
	}

	/// <summary>
	/// Walks the stored items from the last one back. The state and storage conditions do not
	/// depend on the item, so if the boatyard is working or production storage holds anything,
	/// nothing is fetched. On the first match it allocates the item, sends the unit to fetch it,
	/// wakes the unit and returns true.
	/// </summary>
	public bool OnIdleUtilityUnit(Unit unit)
	{
		int numDocks = docks.Count;

		ReusableData.tempItems.Clear();
		building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
		int numItems = ReusableData.tempItems.Count;

		for(int i = numItems - 1; i >= 0; i--)
        {
			Item item = ReusableData.tempItems[i];
			for (int j = 0; j < numDocks; j++)
            {
				if(docks[j].DoesNeedItem(item) && productionState == ProductionState.IDLE && building.productionIncomingStorageData.storedItemCount == 0)
                {
					building.productionIncomingStorageData.AllocateItem(item, true, null);

					unit.FetchItem(item);

					unit.SetSleeping(false);

					return true;
				}
            }
        }

		return false;
	}

	/// <summary>
	/// A unit that is not IDLE is reported as handled (true) without any change. Otherwise work
	/// starts only when production storage holds an item.
	/// </summary>
	public bool OnIdleWorkerUnit(Unit unit)
	{
		if(unit.state != Unit.State.IDLE)
        {
			return true;
        }
		else if(building.productionIncomingStorageData.storedItemCount > 0)
		{
			productionState = ProductionState.WORKING;

			unit.HeadToWork();

			return true;
		}
		else
        {
			return false;
        }
	}

	/// <summary>
	/// Arrival at work is always handled by the first dock.
	/// </summary>
	public void OnWorkerUnitReachWork(Unit unit)
	{
		docks[0].OnWorkerUnitReachWork(unit);
	}

	public void OnCompleteWorkerProcessing(Unit unit)
	{
		// Stops at the first dock that reports it processed the work, so at most one dock
		// completes per call.
		for(int i = 0; i < ccNumDocks; i++)
        {
			bool wasProcessed = docks[i].OnCompleteWorkerProcessing(unit);
			if(wasProcessed)
            {
				productionState = ProductionState.IDLE;

				unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);

				building.ForceUtilityIdleCheck();

				break;
			}
		}
	}

	public void CustomUpdate()
	{
		int numDocks = docks.Count;

		// Updates the docks from last to first.
		while(numDocks-- > 0)
        {
			docks[numDocks].CustomUpdate();
		}
	}

	/// <summary>
	/// Field order must match Deserialise.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
    {
		offset = DataEncoder.EncodeList(this.docks, buffer, offset);
		offset = DataEncoder.Encode(this.productionState, buffer, offset);
		return base.Serialise(buffer, offset);
    }

	public override int Deserialise(byte[] buffer, int offset)
    {
		offset = DataEncoder.DecodeList(out this.docks, buffer, offset);
		offset = DataEncoder.Decode(out this.productionState, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
