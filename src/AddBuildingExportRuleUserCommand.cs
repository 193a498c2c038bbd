/// <summary>
/// Adds an export link from a source building's storage to a target building, in two phases.
/// Prepare and Unprepare add and remove a pending export rule, and Process adds the real one. Every
/// phase resolves both uids again and does nothing if either is gone. Every phase also picks
/// temporary storage when present, else outgoing storage. As long as the building's storages don't
/// change in between, Unprepare undoes the entry on the same storage Prepare used.
/// </summary>
public class AddBuildingExportRuleUserCommand : UserCommand
{
	private int sourceBuildingUId;
	private int targetBuildingUId;
	public override byte byteTypeId
	{
		get => 41;
		set { }
	}

	// External constructor

	public AddBuildingExportRuleUserCommand(){}

	public AddBuildingExportRuleUserCommand(Building sourceBuilding, Building targetBuilding)
	{
		sourceBuildingUId = sourceBuilding.uid;
		targetBuildingUId = targetBuilding.uid;
	}

    // Create

    public override void Prepare()
    {
        base.Prepare();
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

		// Temporary storage takes priority. Outgoing storage is used only when the building has no
		// temporary storage.
		if (sourceBuilding.temporaryStorageData != null)
		{
            sourceBuilding.temporaryStorageData.AddAdditionPreparedExportBuildingRule(targetBuilding);
        }
        else if (sourceBuilding.outgoingStorageData != null)
		{
			sourceBuilding.outgoingStorageData.AddAdditionPreparedExportBuildingRule(targetBuilding);
        }
    }

    public override void Unprepare()
    {
        base.Unprepare();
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

        // Must choose the storage by the same rule as Prepare, so the pending entry removed is the
        // one that was added.
        if (sourceBuilding.temporaryStorageData != null)
        {
            sourceBuilding.temporaryStorageData.RemoveAdditionPreparedExportBuildingRule(targetBuilding);
        }
        else if (sourceBuilding.outgoingStorageData != null)
        {
            sourceBuilding.outgoingStorageData.RemoveAdditionPreparedExportBuildingRule(targetBuilding);
        }
    }

    // Update

    public override bool Process()
	{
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

        // Uses the same storage choice as Prepare. A source with neither storage still returns
        // true, with nothing added.
        if (sourceBuilding.temporaryStorageData != null)
		{
			sourceBuilding.temporaryStorageData.AddExportBuildingRule(targetBuilding);
		}
		else if (sourceBuilding.outgoingStorageData != null)
		{
			sourceBuilding.outgoingStorageData.AddExportBuildingRule(targetBuilding);
        }
		return true;
	}

	// Logic

	// Get

	// Interface

	// State

	// Utility

	public override string ToString()
	{
		return "{0} - sourceBuildingUId: {1}, targetBuildingUId: {2}".FormatString(base.ToString(), sourceBuildingUId, targetBuildingUId);
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(sourceBuildingUId, buffer, offset);
		offset = DataEncoder.Encode(targetBuildingUId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// The two uids are read back in the order Serialise wrote them.
		offset = DataEncoder.Decode(out sourceBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out targetBuildingUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
