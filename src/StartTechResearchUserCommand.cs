/*
 * Starts researching a technology at a building. Process returns false if the building uid no
 * longer resolves or the building has no techResearchData. Otherwise it returns
 * InitiateTechResearch's result for techId. The building uid and tech id are serialised in that
 * order before the base class data.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class StartTechResearchUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 4; } set { } }

    private int buildingUId;
    private TechID techId;

    public StartTechResearchUserCommand() { }

    /// <summary>
    /// The building must be non-null, since only its uid is stored.
    /// </summary>
    public StartTechResearchUserCommand(Building building, TechID techId)
    {
        this.buildingUId = building.uid;
        this.techId = techId;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (building == null)
        {
            return false;
        }

        // Only buildings with research data can run research, so others fail here.
        if (building.techResearchData == null)
        {
            return false;
        }

        return building.techResearchData.InitiateTechResearch(this.techId);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Null when the building has been removed.
        return building != null ? building.occupierData.mainBaseLayer : null;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - buildingUId: {1}, techId: {2}",
            base.ToString(),
            this.buildingUId,
            this.techId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.techId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.techId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
