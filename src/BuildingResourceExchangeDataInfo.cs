/// <summary>
/// Resource exchange component holding a single floor offset coordinate. Serialise and Deserialise
/// handle that coordinate first, then pass the rest of the buffer to the base class.
/// </summary>
public class BuildingResourceExchangeDataInfo : EntityDataComponentInfo
{
    public FloorIntVector2 offsetCoord;

    public BuildingResourceExchangeDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Resource_Exchange;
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
