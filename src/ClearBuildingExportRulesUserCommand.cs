/// <summary>
/// Removes a building's export rules. Only the building uid is written to the byte stream. Process
/// looks the building up when it runs and calls ClearExportBuildings on it, or returns false if the
/// building no longer exists. GetFocusLayer gives the building's main base layer, or null once it
/// is gone.
/// </summary>
public class ClearBuildingExportRulesUserCommand : UserCommand
{
    public int buildingUId;

    public override byte byteTypeId
    {
        get
        {
            return 121;
        }
        set
        {
        }
    }

    public ClearBuildingExportRulesUserCommand()
    {
    }

    public ClearBuildingExportRulesUserCommand(Building building)
    {
        this.buildingUId = building.uid;
    }

    public override bool Process()
    {
        // The uid is resolved at process time, so the command acts on whatever building holds the
        // uid then.
        Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (entityByUId == null)
        {
            return false;
        }
        // Any building that resolves counts as success; this command checks for nothing beyond its
        // existence.
        entityByUId.ClearExportBuildings();
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int>("{0} - buildingUId: {1}", base.ToString(), this.buildingUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid goes before the base fields, matching Deserialise.
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
