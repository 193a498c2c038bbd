/*
 * Holds a building's proximity limits: a minimum distance, a single target offset and an optional
 * list of target offsets. The list goes through the nullable list encoder and is read only from
 * bundle version 1462 on.
 */
using System.Collections.Generic;

public class BuildingProximityLimitsDataInfo : EntityDataComponentInfo
{
    public int minDistance;
    public FloorIntVector2 zzz_targetOffset;
    /// <summary>
    /// Has no initialiser, so it stays null until it is decoded or assigned; this is why the
    /// nullable list encoding is used.
    /// </summary>
    public List<FloorIntVector2> targetOffsets;

    public BuildingProximityLimitsDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Proximity_Limits;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(minDistance, buffer, offset);
        offset = DataEncoder.Encode(zzz_targetOffset, buffer, offset);
        offset = DataEncoder.EncodeNullableList(targetOffsets, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out minDistance, buffer, offset);
        offset = DataEncoder.Decode(out zzz_targetOffset, buffer, offset);
        // Bundles before 1462 do not contain the list, so targetOffsets keeps its current value,
        // which is null on a new instance.
        if (Game.instance.currentBundleVersion >= 1462)
        {
            offset = DataEncoder.DecodeNullableList(out targetOffsets, buffer, offset);
        }
        
        return base.Deserialise(buffer, offset);
    }
}
