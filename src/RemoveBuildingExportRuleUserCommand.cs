/// <summary>
/// Removes the export rule from a source building to a target building, both held by uid. Prepare
/// marks the rule as pending removal on the source's storage, Unprepare takes that mark off again,
/// and Process removes the rule itself. All three pick the storage the same way, temporary storage
/// first with outgoing storage as fallback. That keeps the mark Unprepare clears on the storage
/// Prepare used, as long as the building's storages don't change in between.
/// </summary>
public class RemoveBuildingExportRuleUserCommand : UserCommand
{
    public int sourceBuildingUId;
    public int targetBuildingUId;

    public override byte byteTypeId { get => 42; set { } }

    public RemoveBuildingExportRuleUserCommand() { }

    public RemoveBuildingExportRuleUserCommand(Building sourceBuilding, Building targetBuilding)
    {
        this.sourceBuildingUId = sourceBuilding.uid;
        this.targetBuildingUId = targetBuilding.uid;
    }

    /// <summary>
    /// Does nothing when either building is gone, and Unprepare's matching early returns keep the
    /// two calls balanced.
    /// </summary>
    public override void Prepare()
    {
        base.Prepare();
        
        var sourceBuilding = Game.instance.GetEntityByUId<Building>(this.sourceBuildingUId);
        var targetBuilding = Game.instance.GetEntityByUId<Building>(this.targetBuildingUId);

        if (sourceBuilding == null)
        {
            return;
        }

        if (targetBuilding == null)
        {
            return;
        }

        // Temporary storage takes priority, so a building with both storages only gets the mark on
        // its temporary storage; with neither, nothing is marked.
        if (sourceBuilding.temporaryStorageData != null)
        {
            sourceBuilding.temporaryStorageData.AddRemovalPreparedExportBuildingRule(targetBuilding);
        }
        else if (sourceBuilding.outgoingStorageData != null)
        {
            sourceBuilding.outgoingStorageData.AddRemovalPreparedExportBuildingRule(targetBuilding);
        }
    }

    public override void Unprepare()
    {
        base.Unprepare();

        var sourceBuilding = Game.instance.GetEntityByUId<Building>(this.sourceBuildingUId);
        var targetBuilding = Game.instance.GetEntityByUId<Building>(this.targetBuildingUId);

        if (sourceBuilding == null)
        {
            return;
        }

        if (targetBuilding == null)
        {
            return;
        }

        // Must make exactly the same choice as Prepare; otherwise the pending-removal mark would
        // stay on one storage while the removal targets another.
        if (sourceBuilding.temporaryStorageData != null)
        {
            sourceBuilding.temporaryStorageData.RemoveRemovalPreparedExportBuildingRule(targetBuilding);
        }
        else if (sourceBuilding.outgoingStorageData != null)
        {
            sourceBuilding.outgoingStorageData.RemoveRemovalPreparedExportBuildingRule(targetBuilding);
        }
    }

    public override bool Process()
    {
        var sourceBuilding = Game.instance.GetEntityByUId<Building>(this.sourceBuildingUId);
        var targetBuilding = Game.instance.GetEntityByUId<Building>(this.targetBuildingUId);

        if (sourceBuilding == null)
        {
            return false;
        }

        if (targetBuilding == null)
        {
            return false;
        }

        if (sourceBuilding.temporaryStorageData != null)
        {
            sourceBuilding.temporaryStorageData.RemoveExportBuildingRule(targetBuilding, false);
        }
        else if (sourceBuilding.outgoingStorageData != null)
        {
            sourceBuilding.outgoingStorageData.RemoveExportBuildingRule(targetBuilding, false);
        }

        // Succeeds whenever both buildings exist, even if the source has neither storage and no
        // rule was removed.
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - sourceBuildingUId: {1}, targetBuildingUId: {2}", base.ToString(), 
            this.sourceBuildingUId, this.targetBuildingUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(sourceBuildingUId, buffer, offset);
        offset = DataEncoder.Encode(targetBuildingUId, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.sourceBuildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.targetBuildingUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
