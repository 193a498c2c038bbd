/// <summary>
/// Removes all priority entities from one building. Only the building uid is written to the byte
/// stream, followed by the base fields. Process resolves the uid at run time and calls
/// ClearAllPriorityEntities, passing true, on the building's priority entities data. It returns
/// false when the building or that data is missing. GetFocusLayer returns the building's main base
/// layer, or null when the building is gone.
/// </summary>
public class ClearAllBuildingPriorityEntitiesUserCommand : UserCommand
{
    private int buildingUId;

    public override byte byteTypeId
    {
        get
        {
            return 134;
        }
        set
        {
        }
    }

    public ClearAllBuildingPriorityEntitiesUserCommand()
    {
    }

    public ClearAllBuildingPriorityEntitiesUserCommand(Building building)
    {
        this.buildingUId = building.uid;
    }

    public override bool Process()
    {
        Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Both checks are needed: a building can exist without priority entities data, and calling
        // through a null reference would throw.
        if (entityByUId == null || entityByUId.priorityEntitiesData == null)
        {
            return false;
        }
        // What the true argument controls is decided inside ClearAllPriorityEntities.
        entityByUId.priorityEntitiesData.ClearAllPriorityEntities(true);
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
        // Only the uid is written here, and it comes before the base fields that Deserialise reads
        // after it.
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
