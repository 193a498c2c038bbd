/// <summary>
/// Starts an upgrade when isOn is true and cancels it when isOn is false.
/// </summary>
public class ChangeBuildingUpgradeUserCommand : UserCommand
{
    private int buildingUId;
    private bool isOn = false;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeBuildingUpgradeUserCommand()
    {
    }

    /// <summary>
    /// The building must be non-null. Storing only the uid lets every client resolve its own
    /// instance.
    /// </summary>
    public ChangeBuildingUpgradeUserCommand(Building building, bool isOn)
    {
        this.buildingUId = building.uid;
        this.isOn = isOn;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(buildingUId);

        // A removed building fails the command rather than throwing.
        if (building == null)
            return false;

        if (this.isOn)
            building.StartUpgrade();
        else
            building.CancelUpgrade();

        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
		// Returns null when the building is gone, because of the null-conditional access.
		return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return string.Format("{0} - buildingUId: {1}, isOn: {2}", base.ToString(), buildingUId, isOn);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The order must match Deserialise: uid, then flag, then the base fields.
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(isOn, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out isOn, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 69;
}
