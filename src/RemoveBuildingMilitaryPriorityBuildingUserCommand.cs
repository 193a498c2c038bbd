/// <summary>
/// Clears the military priority building of a building identified by uid. It returns false when the
/// building can't be found, and otherwise whatever militaryData.RemovePriorityBuilding reports.
/// </summary>
public class RemoveBuildingMilitaryPriorityBuildingUserCommand : UserCommand
{
    private int buildingUId;

    public override byte byteTypeId { get => 78; set { } }

    public RemoveBuildingMilitaryPriorityBuildingUserCommand() { }

    public RemoveBuildingMilitaryPriorityBuildingUserCommand(Building building)
    {
        this.buildingUId = building.uid;
    }

    public override bool Process()
    {
        var building = Game.instance.GetEntityByUId<Building>(buildingUId);
        if (building == null)
        {
            return false;
        }

        return building.militaryData.RemovePriorityBuilding();
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Focus goes to the building's main base layer; null if the building is gone.
        return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}", base.ToString(), 
            this.buildingUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Only the uid is written before the base fields, and Deserialise reads it back from the
        // same place.
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
