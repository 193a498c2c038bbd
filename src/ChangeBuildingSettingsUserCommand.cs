/*
 * Carries a building's export, import and construction-import partner lists as sets of uids, and
 * on Process turns them into Building sets that are applied to that building's storage data. The
 * constructor copies each input set, so later edits by the caller do not change the command.
 * Serialise writes the building uid and the three sets in a fixed order before the base
 * UserCommand fields. Deserialise reads them back in that same order, but reads the construction
 * set only from bundle version 990 onward.
 */
using System.Collections.Generic;

public class ChangeBuildingSettingsUserCommand : UserCommand
{
	/// <summary>
	/// Starts at -1 until the constructor or Deserialise sets it.
	/// </summary>
	private int buildingUId = -1;
	private HashSet<int> exportBuildingUIds;
	private HashSet<int> importBuildingUIds;
    private HashSet<int> constructionImportBuildingUIds;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeBuildingSettingsUserCommand()
	{
	}

	/// <summary>
	/// All three sets must be non-null here, because the HashSet copy constructor throws on null.
	/// Process still copes with null sets, which a deserialised command can hold.
	/// </summary>
	public ChangeBuildingSettingsUserCommand(int buildingUId, HashSet<int> exportBuildingUIds, HashSet<int> importBuildingUIds, HashSet<int> constructionImportBuildingUIds)
	{
		this.buildingUId = buildingUId;
		this.exportBuildingUIds = new HashSet<int>(exportBuildingUIds);
		this.importBuildingUIds = new HashSet<int>(importBuildingUIds);
        this.constructionImportBuildingUIds = new HashSet<int>(constructionImportBuildingUIds);
    }

	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);

		if (building == null)
			return false;

		// A null set skips this whole step and leaves the current export rules unchanged. An empty
		// set applies an empty Building set.
		if (this.exportBuildingUIds != null)
		{
			HashSet<Building> exportBuildings = new HashSet<Building>();
			foreach (int uid in this.exportBuildingUIds)
			{
				Building exportBuilding = Game.instance.GetEntityByUId<Building>(uid);
				// Uids that no longer resolve to a building are dropped without error. For
				// example, uids {4, 9} with 9 gone give a one-building set.
				if (exportBuilding != null)
					exportBuildings.Add(exportBuilding);
			}

            // Temporary storage wins: when it exists, the rules go there and outgoing storage is
            // left alone. If neither store exists, the resolved set is discarded.
            if (building.temporaryStorageData != null)
                building.temporaryStorageData.SetExportBuildingRules(exportBuildings);
            else if (building.outgoingStorageData != null)
                building.outgoingStorageData.SetExportBuildingRules(exportBuildings);
        }

		if (this.importBuildingUIds != null)
		{
			HashSet<Building> importBuildings = new HashSet<Building>();
			foreach (int uid in this.importBuildingUIds)
			{
				Building importBuilding = Game.instance.GetEntityByUId<Building>(uid);
				if (importBuilding != null)
					importBuildings.Add(importBuilding);
			}

			// Same order as for export. The StorageType passed always names the store that
			// receives the rules.
			if (building.temporaryStorageData != null)
				building.temporaryStorageData.SetImportBuildingRules(importBuildings, EntityStorageData.StorageType.Temporary);
			else if (building.incomingStorageData != null)
				building.incomingStorageData.SetImportBuildingRules(importBuildings, EntityStorageData.StorageType.Incoming);
		}

        if (this.constructionImportBuildingUIds != null)
        {
            HashSet<Building> constructionImportBuildings = new HashSet<Building>();
            foreach (int uid in this.constructionImportBuildingUIds)
            {
                Building constructionImportBuilding = Game.instance.GetEntityByUId<Building>(uid);
                if (constructionImportBuilding != null)
                    constructionImportBuildings.Add(constructionImportBuilding);
            }

            // Construction import rules only go to the construction incoming store. If the
            // building has none, the set is discarded.
            if (building.constructionIncomingStorageData != null)
                building.constructionIncomingStorageData.SetImportBuildingRules(constructionImportBuildings, EntityStorageData.StorageType.Construction_Incoming);
        }

        // True whenever the building exists, even if every list was skipped or discarded.
        return true;
	}

    public override FloorTileLayer GetFocusLayer()
    {
		return Game.instance.GetEntityByUId<Building>(this.buildingUId).occupierData.mainBaseLayer;
    }

    public override string ToString()
	{
		// Only the import and export sets are printed, with "-" for a null set.
		return string.Format("{0} - buildingUId: {1}, importBuildingUIds: {2}, exportBuildingUIds: {3}", base.ToString(), buildingUId, importBuildingUIds != null ? importBuildingUIds.PrintInlineList() : "-", exportBuildingUIds != null ? exportBuildingUIds.PrintInlineList() : "-");
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Field order must match Deserialise exactly, because each call returns the offset the
		// next one starts from.
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(exportBuildingUIds, buffer, offset);
		offset = DataEncoder.Encode(importBuildingUIds, buffer, offset);
        offset = DataEncoder.Encode(constructionImportBuildingUIds, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out exportBuildingUIds, buffer, offset);
		offset = DataEncoder.Decode(out importBuildingUIds, buffer, offset);

        // Older streams carry no construction set. The field then keeps its current value, which
        // is null for a command made with the parameterless constructor, so Process skips that
        // step.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 990)
            offset = DataEncoder.Decode(out constructionImportBuildingUIds, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
		return offset;
	}

    public const byte Guid = 116;
}
