/// <summary>
/// Asks the game to create a test transport boat for a building identified by uid, and reports
/// success when a boat object comes back. Only the building uid is serialised, ahead of the base
/// command fields.
/// </summary>
public class CreateTestTransportBoatUserCommand : UserCommand
{
	private int buildingUId;

    public override byte byteTypeId { get { return 33; } set { } }

    public CreateTestTransportBoatUserCommand() { }
	public CreateTestTransportBoatUserCommand(Building building) {
        this.buildingUId = building.uid;
    }

    public override bool Process()
    {
		// If the building was removed since the command was made, Process returns false without
		// calling the game.
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if(building == null) {
			return false;
        }
        var createdBoat = Game.instance.CreateTestTransportBoat(building);
        return createdBoat != null;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}", base.ToString(), buildingUId);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out buildingUId, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}

}
