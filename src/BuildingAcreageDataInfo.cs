/*
 * Stores a building's maxAcreage as an entity data component and writes or reads it at a buffer
 * offset, before the base component's data.
 */
using UnityEngine;

public class BuildingAcreageDataInfo : EntityDataComponentInfo
{
    public int maxAcreage;

    public BuildingAcreageDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Acreage;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The value goes first and the base data follows. Deserialise must read in this same
        // order, or every later field shifts.
        offset = DataEncoder.Encode(maxAcreage, buffer, offset);

        offset = base.Serialise(buffer, offset);

        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out maxAcreage, buffer, offset);

        offset = base.Deserialise(buffer, offset);

        return offset;
    }
}
