/*
 * Serves unit demands for only one restricted unit type, handing out a single held queuedUnit
 * rather than creating a new unit for each demand. On creation it schedules
 * BUILDING_DEPLOY_UNIT_SPECIAL one tick ahead. When no such timestamp is pending, a demand deploys
 * queuedUnit to the demanding building at once and restarts the timer for creationDuration.
 * Otherwise the demand is stored as a deferred deployment. OnBotCreationComplete marks the unit
 * printed and then serves the next deferred demand, or stops the timer and announces completion.
 */
using System.Collections.Generic;

public class BuildingBotCreationSpecialData : EntityDataComponent 
{
    /// <summary>
    /// Restored after loading either from the saved uid or by a search of the loaded units.
    /// </summary>
    Unit queuedUnit;

    public Queue<UnitDeferredDeployment> queuedUnitDeployments = new Queue<UnitDeferredDeployment>();

    FloorTileLayer creationLayer;

    public int startedUnitDeployTick = -1;

    FloorTileLayerRef ppCreationLayerRef;

    /// <summary>
    /// -1 means no saved uid, which also applies to bundles older than 251.
    /// </summary>
    int ppQueuedUnitUId = -1;

    float creationDuration;

    public BuildingBotCreationSpecialData() 
    {
        typeId = TypeID.Building_Bot_Creation_Special;
    }

    public override void OnCreation(Entity entity) 
    {
        creationLayer = (entity as Building).occupierData.GetAdditionalLayerByOffset(this.GetInfo<BuildingBotCreationSpecialDataInfo>().buildingOffset);
        creationDuration = this.GetInfo<BuildingBotCreationSpecialDataInfo>().creationDuration;

        base.OnCreation(entity);

        entity.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_DEPLOY_UNIT_SPECIAL, 1);
    }

    public override void OnPostDeserialise(Entity entity)
	{
        foreach (var deployment in queuedUnitDeployments)
        {
            deployment.OnPostDeserialise();
        }

        if (ppQueuedUnitUId > -1)
        {
            queuedUnit = Game.instance.GetEntityByUId<Unit>(ppQueuedUnitUId);
        }
        else
        {
            // Without a saved uid, scans loaded units from the end and takes the first SOLDIER in
            // QUEUED state.
            var compareUnits = Game.instance.allLoadedUnits;
            var numEntries = compareUnits.Count;

            while (numEntries-- > 0)
            {
                var compareUnit = compareUnits[numEntries];
                if (compareUnit.typeId == UnitID.SOLDIER && compareUnit.state == Unit.State.QUEUED)
                {
                    queuedUnit = compareUnit;
                    break;
                }
            }
        }

        // With no layer reference, the layer and duration are rebuilt from the info.
        if (ppCreationLayerRef != null)
        {
            creationLayer = ppCreationLayerRef.GetLayer();
        }
        else
        {
            creationLayer = (entity as Building).occupierData.GetAdditionalLayerByOffset(this.GetInfo<BuildingBotCreationSpecialDataInfo>().buildingOffset);
            creationDuration = this.GetInfo<BuildingBotCreationSpecialDataInfo>().creationDuration; 
        }

        base.OnPostDeserialise(entity);
	}

    /// <summary>
    /// Only the single unit type named in the info is accepted.
    /// </summary>
    public bool CanCreateUnit(UnitID unitTypeId)
    {
        return GetInfo<BuildingBotCreationSpecialDataInfo>().restrictedUnitTypeId == unitTypeId;
    }

    void QueueInitialUnit() 
    {
    }

    void StartCreationProcess()
    {
        // Replaces any pending timestamp rather than adding another, so there is only one deploy
        // timer.
        entity.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_DEPLOY_UNIT_SPECIAL, creationDuration);
        startedUnitDeployTick = Game.instance.gameTick;

        var botCreation = entity as Building;
        botCreation.UpdateBotCreationDirtyState();
        botCreation.AddEvent(EntityEvent.Type.BuildingBotCreationSpecialStarted);
    }

    /// <summary>
    /// Clears the timer and resets the progress tick to -1.
    /// </summary>
    void StopCreationProcess()
    {
        entity.timestampData.RemoveNextTimestamp(TimestampAction.BUILDING_DEPLOY_UNIT_SPECIAL);
        startedUnitDeployTick = -1;

        var botCreation = entity as Building;
        botCreation.UpdateBotCreationDirtyState();
        botCreation.AddEvent(EntityEvent.Type.BuildingBotCreationSpecialCompleted);
    }

    /// <summary>
    /// Returns false only for a disallowed unit type. A demand that is accepted is either served
    /// now or deferred, and the method returns true either way.
    /// </summary>
    public bool CreateAndDeployUnit (UnitDemand unitDemand) 
    {
        if (!CanCreateUnit(unitDemand.unitTypeId))
            return false;

        // No pending timestamp means the building is free, so the held unit is deployed at once.
        if (!entity.timestampData.HasActionTimestamp(TimestampAction.BUILDING_DEPLOY_UNIT_SPECIAL))
        {
            DeployUnit(queuedUnit, unitDemand.sourcingEntity as Building);
        }
        else
        {     
            var deployment = new UnitDeferredDeployment();
            deployment.workerBuilding = unitDemand.sourcingEntity as Building;
            // The deferred entry stores this building's own flag.
            deployment.flag = (entity as Building).flag;
            queuedUnitDeployments.Enqueue(deployment);
        }

        return true;
    }

    public void OnBotCreationComplete()
    {
        if (queuedUnit == null)
        {
            QueueInitialUnit();
        }

        queuedUnit.OnPrintingCompleted();

        // Deferred demands are served one per completion, in arrival order.
        if (queuedUnitDeployments.Count > 0)
        {
            var deployment = queuedUnitDeployments.Dequeue();
            DeployUnit(queuedUnit, deployment.workerBuilding);
        }
        else
        {
            StopCreationProcess();
        }  
    }

    void DeployUnit(Unit unit, Building workerBuilding)
    {
        // A null or destroyed target building is skipped, but the creation timer still restarts.
        if (workerBuilding != null && !workerBuilding.isDestroyed)
        {
            workerBuilding.AssignUnit(unit);

            // Only a unit bound elsewhere sets off, routing to this building's flag.
            if (unit.workerBuilding != this.entity)
            {
                unit.SetState(Unit.State.WORKER_ASSIGNING);
                unit.FindRouteToFlag((entity as Building).flag);
            }
        }

        StartCreationProcess();
    }

    /// <summary>
    /// Gets the bot Creation progress from Start (0) to End (1) for animation purposes..
    /// </summary>
    public float GetBotCreationUnitProgress()
    {
        var building = entity as Building;

        int nextTimeStamp;
        if (building.timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.BUILDING_DEPLOY_UNIT_SPECIAL, out nextTimeStamp))
        {
            // For example, started at tick 40 with the timestamp at 100: at tick 70 this gives 30
            // / 60 = 0.5.
            return (Game.instance.gameTick - startedUnitDeployTick) / (float)(nextTimeStamp - startedUnitDeployTick);
        }

        return 0;
    }

    public override int Serialise(byte[] buffer, int offset) 
    {
        offset = DataEncoder.Encode(startedUnitDeployTick, buffer, offset);
        offset = DataEncoder.Encode(queuedUnitDeployments, buffer, offset);

        // [Deprecate=251]
        offset = DataEncoder.EncodeObj(creationLayer.GetRef(), buffer, offset);
        offset = DataEncoder.Encode(creationDuration, buffer, offset);

        // Saves the held unit by uid, or -1 when there is none, so OnPostDeserialise can look it
        // up.
        offset = DataEncoder.Encode(queuedUnit != null ? queuedUnit.uid : -1, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) 
    {
        offset = DataEncoder.Decode(out startedUnitDeployTick, buffer, offset);
        offset = DataEncoder.Decode(out queuedUnitDeployments, buffer, offset);

        // From 251 on, the layer reference, duration and unit uid are all present. Older bundles
        // leave the uid at -1, which triggers the search on load.
        if(Game.instance.currentBundleVersion >= 251)
        {
            offset = DataEncoder.DecodeObj<FloorTileLayerRef>(out ppCreationLayerRef, buffer, offset);
            offset = DataEncoder.Decode(out creationDuration, buffer, offset);
            offset = DataEncoder.Decode(out ppQueuedUnitUId, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
