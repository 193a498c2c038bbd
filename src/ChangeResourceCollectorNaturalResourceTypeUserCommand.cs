/// <summary>
/// Switches the natural resource type that a building's production data targets. The building uid
/// and the resource id are written to the byte stream and read back in that order, followed by the
/// base command fields. Process resolves the uid when it runs. It returns false without calling
/// anything if the building is gone or has no production data. Otherwise it returns whatever
/// SetTargetNaturalResourceType reports, so a refused switch also counts as a failed command. There
/// is no focus layer override here, so the base behaviour applies.
/// </summary>
public class ChangeResourceCollectorNaturalResourceTypeUserCommand : UserCommand
{
    private int buildingUId;

    private NaturalResourceID naturalResourceTypeId;

    public override byte byteTypeId
    {
        get
        {
            return 86;
        }
        set
        {
        }
    }

    public ChangeResourceCollectorNaturalResourceTypeUserCommand()
    {
    }

    public ChangeResourceCollectorNaturalResourceTypeUserCommand(Building building, NaturalResourceID naturalResourceTypeId)
    {
        this.buildingUId = building.uid;
        this.naturalResourceTypeId = naturalResourceTypeId;
    }

    public override bool Process()
    {
        Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        return (((entityByUId != null) ? entityByUId.productionData : null) != null) && entityByUId.productionData.SetTargetNaturalResourceType(this.naturalResourceTypeId);
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int, NaturalResourceID>("{0} - buildingUId: {1}, naturalResourceTypeId: {2}", base.ToString(), this.buildingUId, this.naturalResourceTypeId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.naturalResourceTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.naturalResourceTypeId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
