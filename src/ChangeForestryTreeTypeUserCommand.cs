/// <summary>
/// Sets which tree type a forestry building plants.
/// </summary>
public class ChangeForestryTreeTypeUserCommand : UserCommand
{
    int buildingUId;
	FloraID floraTypeId;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeForestryTreeTypeUserCommand()
    {
    }

	/// <summary>
	/// The building must be non-null. Only its uid is kept.
	/// </summary>
	public ChangeForestryTreeTypeUserCommand(Building building, FloraID floraTypeId)
    {
	    this.buildingUId = building.uid;
	    this.floraTypeId = floraTypeId;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(buildingUId);

        // Buildings without production data fail the command.
        if (building?.productionData == null)
            return false;

        BuildingProductionForestryData forrestryData = building.productionData as BuildingProductionForestryData;
        forrestryData.SetTreeTypeId(this.floraTypeId);

        return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - buildingUId: {1}, floraTypeId: {2}", base.ToString(), this.buildingUId, this.floraTypeId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid comes first and then the flora id, in the same order as Deserialise.
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.floraTypeId, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.floraTypeId, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 107;
}
