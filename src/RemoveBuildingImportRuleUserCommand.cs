/// <summary>
/// Removes an import rule linking a target building to a source building, in the storage of the
/// source chosen by storageType. Prepare marks the rule as pending removal, Unprepare clears that
/// mark, and Process removes the rule. Each of the three first resolves both buildings and returns
/// early when either is gone. They then run the same switch, so they address the same storage.
/// storageType is read back only from bundles of version 983 and above.
/// </summary>
public class RemoveBuildingImportRuleUserCommand  : UserCommand
{
    private int sourceBuildingUId;

    private int targetBuildingUId;

    /// <summary>
    /// Selects which storage of the source building holds the rule; Default means temporary storage
    /// if present, otherwise incoming storage.
    /// </summary>
    private EntityStorageData.StorageType storageType;

    public override byte byteTypeId { get => 34; set { } }

    public RemoveBuildingImportRuleUserCommand() { }

    /// <summary>
    /// Records the storage type along with both uids, so Prepare, Unprepare and Process all address
    /// the storage chosen when the command was created.
    /// </summary>
    public RemoveBuildingImportRuleUserCommand(Building sourceBuilding, Building targetBuilding, EntityStorageData.StorageType storageType)
    {
        this.sourceBuildingUId = sourceBuilding.uid;
        this.targetBuildingUId = targetBuilding.uid;
        this.storageType = storageType;
    }
    
    /// <summary>
    /// Returns without marking anything when either building is gone, and Unprepare's early returns
    /// mirror this.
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

        // Default checks for null storage, but the explicit cases assume the chosen storage exists
        // on the source building.
        switch (this.storageType)
        {
            // Default picks temporary storage first and falls back to incoming storage, matching the
            // export command.
            case EntityStorageData.StorageType.Default:
            {
                // The temporary-then-incoming order must match the Default case in Unprepare and
                // Process; changing it in one method alone would split the mark from the rule it
                // belongs to.
                if (sourceBuilding.temporaryStorageData != null)
                {
                    sourceBuilding.temporaryStorageData.AddRemovalPreparedImportBuildingRule(targetBuilding);
                }
                else if (sourceBuilding.incomingStorageData != null)
                {
                    sourceBuilding.incomingStorageData.AddRemovalPreparedImportBuildingRule(targetBuilding);
                }

                break;
            }
            case EntityStorageData.StorageType.Temporary:
                sourceBuilding.temporaryStorageData.AddRemovalPreparedImportBuildingRule(targetBuilding);
                break;
            case EntityStorageData.StorageType.Incoming:
                sourceBuilding.incomingStorageData.AddRemovalPreparedImportBuildingRule(targetBuilding);
                break;
            // Construction and harbour expedition storages are reached only through an explicit
            // storageType; Default never selects them.
            case EntityStorageData.StorageType.Construction_Incoming:
                sourceBuilding.constructionIncomingStorageData.AddRemovalPreparedImportBuildingRule(targetBuilding);
                break;
            case EntityStorageData.StorageType.Harbour_Expedition:
                sourceBuilding.harbourExpeditionStorageData.AddRemovalPreparedImportBuildingRule(targetBuilding);
                break;
        }
    }

    /// <summary>
    /// Undoes Prepare's mark; its early returns and switch cases match Prepare's case by case, so
    /// the mark is cleared on the storage that received it.
    /// </summary>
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

        switch (this.storageType)
        {
            case EntityStorageData.StorageType.Default:
            {
                if (sourceBuilding.temporaryStorageData != null)
                {
                    sourceBuilding.temporaryStorageData.RemoveRemovalPreparedImportBuildingRule(targetBuilding);
                }
                else if (sourceBuilding.incomingStorageData != null)
                {
                    sourceBuilding.incomingStorageData.RemoveRemovalPreparedImportBuildingRule(targetBuilding);
                }
                break;
            }
            case EntityStorageData.StorageType.Temporary:
                sourceBuilding.temporaryStorageData.RemoveRemovalPreparedImportBuildingRule(targetBuilding);
                break;
            case EntityStorageData.StorageType.Incoming:
                sourceBuilding.incomingStorageData.RemoveRemovalPreparedImportBuildingRule(targetBuilding);
                break;
            case EntityStorageData.StorageType.Construction_Incoming:
                sourceBuilding.constructionIncomingStorageData.RemoveRemovalPreparedImportBuildingRule(targetBuilding);
                break;
            case EntityStorageData.StorageType.Harbour_Expedition:
                sourceBuilding.harbourExpeditionStorageData.RemoveRemovalPreparedImportBuildingRule(targetBuilding);
                break;
        }
    }

    /// <summary>
    /// As in the export command, the result is false only when a building is missing; the return
    /// value doesn't say whether a rule was actually removed.
    /// </summary>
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
        
        // A storageType with no case here skips the switch, so Process still returns true with
        // nothing removed.
        switch (this.storageType)
        {
            case EntityStorageData.StorageType.Default:
            {
                if (sourceBuilding.temporaryStorageData != null)
                {
                    sourceBuilding.temporaryStorageData.RemoveImportBuildingRule(targetBuilding, false);
                }
                else if (sourceBuilding.incomingStorageData != null)
                {
                    sourceBuilding.incomingStorageData.RemoveImportBuildingRule(targetBuilding, false);
                }
                break;
            }
            case EntityStorageData.StorageType.Temporary:
                sourceBuilding.temporaryStorageData.RemoveImportBuildingRule(targetBuilding, false);
                break;
            case EntityStorageData.StorageType.Incoming:
                sourceBuilding.incomingStorageData.RemoveImportBuildingRule(targetBuilding, false);
                break;
            case EntityStorageData.StorageType.Construction_Incoming:
                sourceBuilding.constructionIncomingStorageData.RemoveImportBuildingRule(targetBuilding, false);
                break;
            case EntityStorageData.StorageType.Harbour_Expedition:
                sourceBuilding.harbourExpeditionStorageData.RemoveImportBuildingRule(targetBuilding, false);
                break;
        }
        
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - sourceBuildingUId: {1}, targetBuildingUId: {2}, storageType: {3}", base.ToString(), 
            this.sourceBuildingUId, this.targetBuildingUId, this.storageType);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(sourceBuildingUId, buffer, offset);
        offset = DataEncoder.Encode(targetBuildingUId, buffer, offset);
        // storageType goes after both uids, and Deserialise must read it in the same position.
        offset = DataEncoder.Encode(this.storageType, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.sourceBuildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.targetBuildingUId, buffer, offset);

        // Bundles below version 983 carry no storageType, so the field keeps its default value and
        // the offset stays where the uids ended.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 983)
        {
            offset = DataEncoder.Decode(out this.storageType, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
