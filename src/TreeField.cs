/*
 * Runs a tree field that a worker unit harvests and that then regrows over a set number of ticks.
 * Growth progress lives in two game ticks, start and complete, with -1 meaning unset. A scheduled
 * timestamp action fires CompleteGrowth, which prompts the parent building to look for idle
 * workers. A worker calls CompleteHarvest, which clears the unit and restarts growth. The assigned
 * unit is saved by uid and resolved back to a Unit in OnPostDeserialise.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreeField : Structure
{
    public int startGrowthTimestamp = -1;
    public int completeGrowthTimestamp = -1;
    /// <summary>
    /// Holds the unit uid read by Deserialise until OnPostDeserialise can look the unit up. A value
    /// of -1 means no unit is assigned.
    /// </summary>
    private int ppAssignedUnitUId = -1;
    public int lastHarvestedTick = -1;

    public int sortWeight = 0;
    public Unit assignedUnit { get; private set; } = null;

    public override void OnCreation(Player owner, Building parentBuilding, FloorTileLayer layer, FloorIntVector2 rotation)
    {
        base.OnCreation(owner, parentBuilding, layer, rotation);

        // The FloorTiles spanned by this room
        List<FloorTileLayer> roomLayer = new List<FloorTileLayer>();
        roomLayer.Add(occupierData.mainBaseLayer);
        roomLayer.AddRange(occupierData.additionalBaseLayers);

        // Setting completeGrowthTimestamp to 1 makes IsFullyGrown true from tick 1 onward, so a
        // new field starts out ready to harvest without waiting out a growth period.
        CreateTimestampData();
        completeGrowthTimestamp = 1;
        CompleteGrowth();

        RefreshNeighbours(true, true);
    }

    public override void OnPostDeserialise()
    {
        base.OnPostDeserialise();

        if (ppAssignedUnitUId > -1)
        {
            // This lookup is deferred to post-deserialise because the unit entity may not exist
            // yet while this field is being decoded.
            assignedUnit = Game.instance.GetEntityByUId<Unit>(ppAssignedUnitUId);
        }

        RefreshNeighbours(false, true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // This runs after the base teardown. A worker still assigned has its production cancelled,
        // and the building's processing is cancelled with it.
        if (assignedUnit != null)
        {
            assignedUnit.CancelProduction();

            if (parentBuilding != null)
            {
                parentBuilding.productionData.OnCancelBuildingProcessing();
            }
        }
    }

    /// <summary>
    /// Overrides destruction without calling the base. It releases any worker first, then runs
    /// OnLose, which does not destroy the field because ShouldDestroyOnLose returns false, and then
    /// begins destruction.
    /// </summary>
    public override void StartDestruction(Player destroyer = null)
    {
        if (assignedUnit != null)
        {
            assignedUnit.CancelProduction();

            if (parentBuilding != null)
            {
                parentBuilding.productionData.OnCancelBuildingProcessing();
            }
        }

        OnLose();
        OnDestructionStart();
    }

    public override bool ShouldDestroyOnLose()
    {
        return false;
    }

    public Unit.SubState StartUnitProcessAction()
    {
        return Unit.SubState.WORKER_PROCESSING_FARM_HARVESTING;
    }

    #region STRUCTURE STATE CHANGES
    public override bool ProcessAction(int action)
    {
        // The base handler gets the first chance at the action, and the growth actions are
        // dispatched only if it declines.
        bool ret = base.ProcessAction(action);
        if (!ret)
        {
            switch ((TimestampAction)action)
            {
                case TimestampAction.STRUCTURE_START_GROWTH:            { StartGrowth();            break; }
                case TimestampAction.STRUCTURE_COMPLETE_GROWTH:         { CompleteGrowth();         break; }
            }
        }

        // Returns the base result, so an action handled only here still returns false.
        return ret;
    }

    private void StartGrowth()
    {
        startGrowthTimestamp = Game.instance.gameTick;
        // Schedules the completion action growthTime ticks from now and stores the tick returned
        // as the completion time that IsFullyGrown and GetGrowth compare against.
        completeGrowthTimestamp = timestampData.MarkNextTimestamp((int)TimestampAction.STRUCTURE_COMPLETE_GROWTH, GetInfo<TreeFieldInfo>().growthTime / 1f);

        AddEvent(EntityEvent.Type.StateChange);
    }

    private void CompleteGrowth()
    {
        parentBuilding.CheckForIdleWorkerUnits();

        AddEvent(EntityEvent.Type.StateChange);
    }

    public bool CompleteHarvest(Unit unit)
    {
        // A field that is being or has been destroyed refuses the harvest, so the caller gets
        // false and growth is not restarted.
        if(state == State.UNDER_DESTRUCTION_1 || state == State.DESTRUCTION_COMPLETE)
        {
            return false;
        }

        startGrowthTimestamp = -1;
        completeGrowthTimestamp = -1;
        AddEvent(EntityEvent.Type.StateChange);

        UnassignUnit();
        StartGrowth();

        lastHarvestedTick = Game.instance.gameTick;

        return true;
    }
    #endregion

    // Get how grown it is (from 0.0f to 1.0f)
    public float GetGrowth()
    {
        if(IsFullyGrown())
        {
            return 1.0f;
        }
        else if(startGrowthTimestamp > 0)
        {
            if (Game.instance.gameTick < completeGrowthTimestamp)
            {
                return (Game.instance.gameTick - startGrowthTimestamp) / (float)(completeGrowthTimestamp - startGrowthTimestamp);
            }
            else
            {
                return 1.0f;
            }
        }

        return 0;
    }

    public bool IsFullyGrown()
    {
        // A completion timestamp of -1 means none is scheduled, so the field is not grown.
        return completeGrowthTimestamp > 0 && Game.instance.gameTick >= completeGrowthTimestamp;
    }

    public override string GetStatus()
    {
        // Returns an empty status when no growth is scheduled. The percentage is truncated, so a
        // growth of 0.499 shows as 49.
        if(completeGrowthTimestamp > 0)
        {
            return ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("FloraGrowthProgress"), (int)(GetGrowth() * 100.0f));
        }

        return "";
    }

    public void AssignUnit(Unit unit)
    {
        assignedUnit = unit;
    }

    public void UnassignUnit()
    {
        assignedUnit = null;
    }

    protected override void AssignDataComponent(EntityDataComponent dataComp)
    {
        base.AssignDataComponent(dataComp);

        switch (dataComp.typeId)
        {
            case EntityDataComponent.TypeID.Storage: { storageData.onAddItem += StorageData_onAddItem; break; }
        }
    }

    private void StorageData_onAddItem(EntityStorageData storageData, Item item)
    {
    }

    #region SERIALISATION
    /// <summary>
    /// Fields are written in a fixed order that Deserialise must read back identically. The
    /// assigned unit is stored as its uid, or -1 when there is none.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(startGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Encode(completeGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Encode(assignedUnit != null ? assignedUnit.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(lastHarvestedTick, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out startGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Decode(out completeGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Decode(out ppAssignedUnitUId, buffer, offset);

        // Bundles older than version 252 carry no harvest tick, so lastHarvestedTick keeps its
        // current value, -1 unless already changed.
        if(Game.instance.currentBundleVersion >= 252)
        {
            offset = DataEncoder.Decode(out lastHarvestedTick, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
    #endregion
}
