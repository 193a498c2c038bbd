/*
 * Prints units one at a time at a creation floor layer, using a first-in, first-out queue.
 * CreateAndDeployUnit creates the unit at once in QUEUED state, binds it to the demanding building
 * or land route, and enqueues its deployment. If no print timer is running, it starts a
 * BUILDING_UNIT_PRINT_COMPLETE timestamp of creationDuration and shows the unit; otherwise the new
 * unit is hidden. OnPrintingComplete finalises the head of the queue, then starts the next
 * deployment whose source still exists, or marks printing as finished. startedUnitDeployTick and
 * the timestamp together give the animation progress.
 */
using System.Collections.Generic;

public class BuildingBotCreationData : EntityDataComponent
{
	public Queue<UnitDeployment> queuedDeployUnits = new Queue<UnitDeployment>();

	public FloorTileLayer creationLayer;

	/// <summary>
	/// -1 means no print is in progress.
	/// </summary>
	public int startedUnitDeployTick = -1;

	/// <summary>
	/// Layer reference read by Deserialise and turned back into creationLayer in OnPostDeserialise.
	/// </summary>
	FloorTileLayerRef ppCreationLayerRef;

	float creationDuration;

	public BuildingBotCreationData()
	{
		typeId = TypeID.Building_Bot_Creation;
	}

	public override void OnCreation(Entity entity)
	{
		var building = entity as Building;
		var info = GetInfo<BuildingBotCreationDataInfo>();

		creationLayer = building.occupierData.GetAdditionalLayerByOffset(info.floorCoord);
		creationDuration = info.creationDuration;

		base.OnCreation(entity);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		var building = entity as Building;
		var info = GetInfo<BuildingBotCreationDataInfo>();

		foreach(var deployment in queuedDeployUnits)
		{
			deployment.OnPostDeserialise();
		}

		// Bundles older than 251 have no stored reference. If the reference does not resolve, the
		// layer and duration are taken from the info again.
		if (ppCreationLayerRef != null)
		{
			creationLayer = ppCreationLayerRef.GetLayer();
		}

		if(creationLayer == null)
        {
			creationLayer = building.occupierData.GetAdditionalLayerByOffset(info.floorCoord);
			creationDuration = info.creationDuration;
		}

		base.OnPostDeserialise(entity);
	}

	public override void OnDestroy()
	{
		// Destroys every unit still in the queue, including ones not yet printed.
		foreach (var deployment in queuedDeployUnits)
		{
			Game.instance.DestroyUnit(deployment.unit);
		}

		queuedDeployUnits.Clear();

		base.OnDestroy();
	}

	public void CreateAndDeployUnit(UnitDemand unitDemand, Flag startFlag)
	{
		var botCreation = entity as Building;

		// The building's creation layer is where every unit is spawned.
		var unit = Game.instance.CreateUnit(unitDemand.unitTypeId, creationLayer, unitDemand.player, entity as Building, unitDemand.buildingUnitId);
		if (unitDemand.sourcingEntity.type == EntityInfo.Type.BUILDING)
        {
			(unitDemand.sourcingEntity as Building).AssignUnit(unit);
        }
		else if(unitDemand.sourcingEntity.type == EntityInfo.Type.LAND_ROUTE)
        {
			(unitDemand.sourcingEntity as LandRoute).SetUnit(unit);
        }

		unit.sourceDemand = unitDemand;
		unit.SetState(Unit.State.QUEUED);
		unit.SetPrintingBuilding(botCreation);

		var deployArgs = new UnitDeployment();
		deployArgs.unit = unit;
		deployArgs.flag = startFlag;
		deployArgs.sourcingEntity = unitDemand.sourcingEntity;
		deployArgs.buildingUnitUId = unitDemand.buildingUnitId;
		queuedDeployUnits.Enqueue(deployArgs);

		// A running timestamp means another unit is printing, so the new one waits hidden.
		// Otherwise this unit starts printing and is made visible.
		if(!botCreation.timestampData.HasActionTimestamp(TimestampAction.BUILDING_UNIT_PRINT_COMPLETE))
        {
			botCreation.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_UNIT_PRINT_COMPLETE, creationDuration);		
			startedUnitDeployTick = Game.instance.gameTick;

			botCreation.UpdateBotCreationDirtyState();

			botCreation.AddEvent(EntityEvent.Type.BuildingBotCreationStarted);

			// The head of the queue is the unit now being printed, and it is made visible.
			queuedDeployUnits.Peek().unit.AddEvent(EntityEvent.Type.EntityToggleVisibility, 1);
		}
        else
        {
			unit.AddEvent(EntityEvent.Type.EntityToggleVisibility, 0);
        }
	}

	public void OnPrintingComplete()
	{
		if (queuedDeployUnits.Count > 0)
		{
			var args = queuedDeployUnits.Dequeue();

			FinalisePrintedUnit(args);

			var botCreation = entity as Building;

			bool processedNewDeploy = false;

			// Deployments whose source entity is null or destroyed are dropped unprinted. The loop
			// stops at the first valid one, which restarts the timer and becomes visible.
			while (!processedNewDeploy && queuedDeployUnits.Count > 0)
			{
				var deployment = queuedDeployUnits.Peek();
				if(deployment.sourcingEntity == null || deployment.sourcingEntity.isDestroyed)
                {
					queuedDeployUnits.Dequeue();
					continue;
				}
                else
                {
					processedNewDeploy = true;
					botCreation.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_UNIT_PRINT_COMPLETE, creationDuration);
					startedUnitDeployTick = Game.instance.gameTick;

					botCreation.UpdateBotCreationDirtyState();
					botCreation.AddEvent(EntityEvent.Type.BuildingBotCreationStarted);

					if (deployment.unit != null)
					{
						deployment.unit.AddEvent(EntityEvent.Type.EntityToggleVisibility, 1);
					}
				}
			}

			// The queue ran dry, so progress is reset and completion is announced.
			if(!processedNewDeploy)
			{
				this.startedUnitDeployTick = -1;

				botCreation.UpdateBotCreationDirtyState();
				botCreation.AddEvent(EntityEvent.Type.BuildingBotCreationCompleted);
			}
		}
	}

	/// <summary>
	/// A unit without a worker building or land route only has OnPrintingCompleted called on it.
	/// </summary>
	private void FinalisePrintedUnit(UnitDeployment unitDeployment)
	{
		if (unitDeployment.unit == null)
			return;

		unitDeployment.unit.OnPrintingCompleted();

		if (unitDeployment.unit.workerBuilding != null)
		{
            // A worker bound to another building travels to the start flag if one was given, or
            // else to its work location in that building. A worker bound to this building just
            // goes idle.
            if (unitDeployment.unit.workerBuilding != this.entity)
			{
				unitDeployment.unit.SetState(Unit.State.WORKER_ASSIGNING);
				if (unitDeployment.flag != null)
				{
					unitDeployment.unit.FindRouteToFlag(unitDeployment.flag);
				}
				else
				{
					unitDeployment.unit.FindLandRouteToBuilding(unitDeployment.unit.workerBuilding, unitDeployment.unit.GetWorkerHomeSubLoc().layer);
				}
				
			}
			else
            {
				unitDeployment.unit.ReturnToIdle(Unit.State.WORKER_ASSIGNING);
			}
		}
		else if (unitDeployment.unit.landRoute != null)
		{
			unitDeployment.unit.SetState(Unit.State.CARRIER_ASSIGNING);
			unitDeployment.unit.FindRouteToFlag(unitDeployment.unit.landRoute.flag1);
		}
    }

	/// <summary>
	/// Gets the bot Creation progress from Start (0) to End (1) for animation purposes..
	/// </summary>
	public float GetBotCreationProgress()
	{
		var building = entity as Building;

		int nextTickTimeStamp;
		if(building.timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.BUILDING_UNIT_PRINT_COMPLETE, out nextTickTimeStamp))
        {
			// For example, started at tick 100 with the timestamp at 160: at tick 130 this gives
			// 30 / 60 = 0.5.
			return (Game.instance.gameTick - startedUnitDeployTick) / (float)(nextTickTimeStamp - startedUnitDeployTick);
		}

		return 0;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(startedUnitDeployTick, buffer, offset);
		// Field order must match Deserialise.
		offset = DataEncoder.Encode(queuedDeployUnits, buffer, offset);

		// [Deprecate=251]
		offset = DataEncoder.EncodeObj(creationLayer.GetRef(), buffer, offset);
		offset = DataEncoder.Encode(creationDuration, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out startedUnitDeployTick, buffer, offset);
		offset = DataEncoder.Decode(out queuedDeployUnits, buffer, offset);

		// Bundles from 251 on hold the layer reference and duration. For older ones,
		// OnPostDeserialise rebuilds both from the info.
		if(Game.instance.currentBundleVersion >= 251)
		{
			offset = DataEncoder.DecodeObj<FloorTileLayerRef>(out ppCreationLayerRef, buffer, offset);
			offset = DataEncoder.Decode(out creationDuration, buffer, offset);
		}
		
		return base.Deserialise(buffer, offset);
	}
}
