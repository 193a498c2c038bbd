/*
 * Starts deconstruction of a building identified by uid. Process returns false if the building
 * can't be found and true after calling StartDeconstruction, without reporting that call's
 * outcome. GetFocusLayer returns the building's main base layer or null. Only the building uid is
 * serialised.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class StartBuildingDeconstructionUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 120; } set { } }

    private int buildingUId;

    public StartBuildingDeconstructionUserCommand() { }

    public StartBuildingDeconstructionUserCommand(Building building)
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

        // Returns nothing, so success here means only that the building was found.
        building.StartDeconstruction();
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Null when the uid no longer resolves to a building.
        return building != null ? building.occupierData.mainBaseLayer : null;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - buildingUId: {1}",
            base.ToString(),
            this.buildingUId);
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
