/// <summary>
/// Adds an import link into a storage of the source building; StorageType.Default picks temporary
/// storage first, then incoming.
/// </summary>
public class AddBuildingImportRuleUserCommand : UserCommand
{
	private int sourceBuildingUId;
	private int targetBuildingUId;
	/// <summary>
	/// Picks the storage in Prepare, Process and Unprepare alike. A value other than Default and
	/// the four explicit switch cases leads to no change.
	/// </summary>
	private EntityStorageData.StorageType storageType;
	public override byte byteTypeId
	{
		get => 40;
		set { }
	}

	// External constructor

	public AddBuildingImportRuleUserCommand(){}

	public AddBuildingImportRuleUserCommand(Building sourceBuilding, Building targetBuilding, EntityStorageData.StorageType storageType)
	{
		sourceBuildingUId = sourceBuilding.uid;
		targetBuildingUId = targetBuilding.uid;
		this.storageType = storageType;
	}

	// Create

	public override void Prepare()
	{
        // Registers a pending import rule on the chosen storage of the source building. Returns
        // silently if either building uid no longer resolves.
        var sourceBuilding = Game.instance.GetEntityByUId<Building>(sourceBuildingUId);
        var targetBuilding = Game.instance.GetEntityByUId<Building>(targetBuildingUId);
		if (sourceBuilding == null)
		{
			return;
		}
		if (targetBuilding == null)
		{
			return;
		}

		// With Default, the first storage found handles the rule and returns; if neither exists, the
		// switch below has no case for Default and does nothing.
		if (storageType == EntityStorageData.StorageType.Default)
		{
			if (sourceBuilding.temporaryStorageData != null)
			{
				sourceBuilding.temporaryStorageData.AddAdditionPreparedImportBuildingRule(targetBuilding);
				return;
			}
			else if (sourceBuilding.incomingStorageData != null)
			{
				sourceBuilding.incomingStorageData.AddAdditionPreparedImportBuildingRule(targetBuilding);
				return;
			}
		}
        // Explicit storage types go straight to the matching storage with no null check, so the
        // source building is expected to own that storage.
        switch (storageType)
        {
			case EntityStorageData.StorageType.Temporary:
				sourceBuilding.temporaryStorageData.AddAdditionPreparedImportBuildingRule(targetBuilding);
				break;
			case EntityStorageData.StorageType.Incoming:
				sourceBuilding.incomingStorageData.AddAdditionPreparedImportBuildingRule(targetBuilding);
                break;
			case EntityStorageData.StorageType.Construction_Incoming:
				sourceBuilding.constructionIncomingStorageData.AddAdditionPreparedImportBuildingRule(targetBuilding);
                break;
			case EntityStorageData.StorageType.Harbour_Expedition:
				sourceBuilding.harbourExpeditionStorageData.AddAdditionPreparedImportBuildingRule(targetBuilding);
                break;
        }
    }

	// Update

	public override bool Process()
	{
        // Adds the real import rule, choosing the storage exactly as Prepare does. Once both
        // buildings resolve it returns true, even when Default finds neither temporary nor
        // incoming storage.
        var sourceBuilding = Game.instance.GetEntityByUId<Building>(sourceBuildingUId);
        var targetBuilding = Game.instance.GetEntityByUId<Building>(targetBuildingUId);
        if (sourceBuilding == null)
		{
			return false;
		}
		if (targetBuilding == null)
		{
			return false;
		}

        if (storageType == EntityStorageData.StorageType.Default)
		{
			if (sourceBuilding.temporaryStorageData != null)
			{
				sourceBuilding.temporaryStorageData.AddImportBuildingRule(targetBuilding);
			}
			else if (sourceBuilding.incomingStorageData != null)
			{
				sourceBuilding.incomingStorageData.AddImportBuildingRule(targetBuilding);
			}
        }
		else
		{
			switch (storageType)
			{
                case EntityStorageData.StorageType.Temporary:
                    sourceBuilding.temporaryStorageData.AddImportBuildingRule(targetBuilding);
					break;
				case EntityStorageData.StorageType.Incoming:
					sourceBuilding.incomingStorageData.AddImportBuildingRule(targetBuilding);
					break;
				case EntityStorageData.StorageType.Construction_Incoming:
					sourceBuilding.constructionIncomingStorageData.AddImportBuildingRule(targetBuilding);
					break;
                case EntityStorageData.StorageType.Harbour_Expedition:
					sourceBuilding.harbourExpeditionStorageData.AddImportBuildingRule(targetBuilding);
                    break;
            }
        }

        return true;
	}

    public override void Unprepare()
    {
        // Removes the pending rule that Prepare added. It uses the same Default-then-switch
        // selection; otherwise the removal would target a storage that never got the entry.
        var sourceBuilding = Game.instance.GetEntityByUId<Building>(sourceBuildingUId);
        var targetBuilding = Game.instance.GetEntityByUId<Building>(targetBuildingUId);
		if (sourceBuilding == null)
		{
			return;
		}
		if (targetBuilding == null)
		{
			return;
		}

		if (storageType == EntityStorageData.StorageType.Default)
		{
			if (sourceBuilding.temporaryStorageData != null)
			{
				sourceBuilding.temporaryStorageData.RemoveAdditionPreparedImportBuildingRule(targetBuilding);
				return;
			}
			else if (sourceBuilding.incomingStorageData != null)
			{
				sourceBuilding.incomingStorageData.RemoveAdditionPreparedImportBuildingRule(targetBuilding);
				return;
			}
		}
		switch (storageType)
		{
			case EntityStorageData.StorageType.Temporary:
				sourceBuilding.temporaryStorageData.RemoveAdditionPreparedImportBuildingRule(targetBuilding);
				break;
			case EntityStorageData.StorageType.Incoming:
				sourceBuilding.incomingStorageData.RemoveAdditionPreparedImportBuildingRule(targetBuilding);
				break;
			case EntityStorageData.StorageType.Construction_Incoming:
				sourceBuilding.constructionIncomingStorageData.RemoveAdditionPreparedImportBuildingRule(targetBuilding);
				break;
			case EntityStorageData.StorageType.Harbour_Expedition:
				sourceBuilding.harbourExpeditionStorageData.RemoveAdditionPreparedImportBuildingRule(targetBuilding);
				break;
		}
    }

	// Utility

	public override string ToString()
	{
		return "{0} - sourceBuildingUId: {1}, targetBuildingUId: {2}, storageType: {3}".FormatString(base.ToString(), sourceBuildingUId, targetBuildingUId, storageType);
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(sourceBuildingUId, buffer, offset);
		offset = DataEncoder.Encode(targetBuildingUId, buffer, offset);
		// storageType is written last, after both uids. Deserialise depends on this position
		// because it decodes the field only for newer bundles.
		offset = DataEncoder.Encode(storageType, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out sourceBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out targetBuildingUId, buffer, offset);
        // For bundles with a version below 983, only the two uids are read here. storageType is
        // not decoded and keeps whatever value the field already holds, and the base class reads
        // from just after the target uid.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 983)
		{
			offset = DataEncoder.Decode(out storageType, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
