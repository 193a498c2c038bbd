/// <summary>
/// Shared storage component holding one floor offset coordinate, which is encoded or decoded before
/// the base component data in both directions.
/// </summary>
public class BuildingSharedStorageDataInfo : EntityDataComponentInfo
{
    public FloorIntVector2 offsetCoord;

    public BuildingSharedStorageDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Shared_Storage;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(offsetCoord, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out offsetCoord, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
