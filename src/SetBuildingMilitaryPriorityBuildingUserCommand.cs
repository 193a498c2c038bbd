/*
 * Makes one building treat another as its military priority building. Process looks up both
 * buildings by uid, returns false if either is missing, and otherwise returns
 * SetPriorityBuilding's result. Serialise always writes both uids. Deserialise reads the target
 * uid only for bundle versions at or above 1347 and otherwise leaves it unchanged.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class SetBuildingMilitaryPriorityBuildingUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 77; } set { } }

    private int buildingUId;
    private int targetBuildingUId;

    public SetBuildingMilitaryPriorityBuildingUserCommand() { }

    /// <summary>
    /// Both buildings must be non-null; only their uids are kept.
    /// </summary>
    public SetBuildingMilitaryPriorityBuildingUserCommand(Building building, Building targetBuilding)
    {
        this.buildingUId = building.uid;
        this.targetBuildingUId = targetBuilding.uid;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        Building targetBuilding = Game.instance.GetEntityByUId<Building>(this.targetBuildingUId);
        // Either building disappearing is enough to fail, since a priority needs both ends.
        if (building == null || targetBuilding == null)
        {
            return false;
        }

        return building.militaryData.SetPriorityBuilding(targetBuilding);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Focus follows the building whose setting changes, not the target.
        return building?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - buildingUId: {1}, targetBuildingUId: {2}",
            base.ToString(),
            this.buildingUId,
            this.targetBuildingUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.targetBuildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        // Older buffers hold no target uid, and skipping the read keeps the base class data
        // aligned.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 1347)
        {
            offset = DataEncoder.Decode(out this.targetBuildingUId, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
