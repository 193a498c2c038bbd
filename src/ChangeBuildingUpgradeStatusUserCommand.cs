/// <summary>
/// Pauses or resumes an upgrade that is already running. Starting or cancelling an upgrade belongs
/// to ChangeBuildingUpgradeUserCommand.
/// </summary>
public class ChangeBuildingUpgradeStatusUserCommand : UserCommand
{
    private int buildingUId;
    private bool isPaused = false;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeBuildingUpgradeStatusUserCommand()
    {
    }

    /// <summary>
    /// The building must be non-null. Only its uid is kept, so the command does not hold the
    /// object.
    /// </summary>
    public ChangeBuildingUpgradeStatusUserCommand(Building building, bool isPaused)
    {
        this.buildingUId = building.uid;
        this.isPaused = isPaused;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(buildingUId);

        if (building == null)
            return false;

        // true calls PauseUpgrade and false calls ResumeUpgrade. No state check is made here.
        if (this.isPaused)
            building.PauseUpgrade();
        else
            building.ResumeUpgrade();

        return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - buildingUId: {1}, isPaused: {2}", base.ToString(), buildingUId, isPaused);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid comes first and then the flag, matching the order in Deserialise.
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        offset = DataEncoder.Encode(isPaused, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out isPaused, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 113;
}
