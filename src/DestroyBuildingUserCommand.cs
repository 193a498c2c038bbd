/// <summary>
/// Removes a building found by uid; a uid that no longer resolves makes the command fail.
/// </summary>
public class DestroyBuildingUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Building; } set { } }

    public int buildingUId;

    public DestroyBuildingUserCommand() { }

    public DestroyBuildingUserCommand(Building building)
    {
        this.buildingUId = building.uid;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (building == null)
        {
            return false;
        }

        return Game.instance.DestroyBuilding(building);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}", base.ToString(), this.buildingUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
