/*
 * Extends the production component with requiredBlessingAmount, which is written and read before
 * all of the inherited production data.
 */
using UnityEngine;

public class BuildingBlessingReceiverDataInfo : BuildingProductionDataInfo
{
    public int requiredBlessingAmount;

    public BuildingBlessingReceiverDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Blessing_Receiver;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The amount goes first and the base production fields follow, matching Deserialise's read
        // order.
        offset = DataEncoder.Encode(requiredBlessingAmount, buffer, offset);

        offset = base.Serialise(buffer, offset);

        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out requiredBlessingAmount, buffer, offset);

        offset = base.Deserialise(buffer, offset);

        return offset;
    }
}
