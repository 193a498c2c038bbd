/// <summary>
/// Debug command that adds a carrier unit to a building. The unit is created on the building's main
/// base layer for the building's owner, placed instantly on that layer, and then assigned to the
/// building.
/// </summary>
public class DebugAddUnitUserCommand : UserCommand {
    private int buildingUId;

    public override byte byteTypeId { get { return 200; } set { } }

    public DebugAddUnitUserCommand() { }
	public DebugAddUnitUserCommand(Building building) {
        this.buildingUId = building.uid;
    }

    public override bool Process()
    {
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if(building == null) {
			return false;
        }
		// The unit type is fixed to UnitID.CARRIER. Once the building exists, Process returns true
		// without checking the created unit.
		Unit unit = Game.instance.CreateUnit(UnitID.CARRIER, building.occupierData.mainBaseLayer, building.ownerData.owner, building, -1);
		unit.locomotorData.SetInstantlyToLayer(building.occupierData.mainBaseLayer);
		building.AssignUnit(unit);
		return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}", base.ToString(), buildingUId);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}

}
