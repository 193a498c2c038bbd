/*
 * Holds a building's proximity boost settings: a range, a list of range offsets, a boost value and
 * several zzz-prefixed fields. Serialise writes them in a fixed order ahead of the base component
 * data, and Deserialise reads them back in the same order. Older bundles that have no offset list
 * are handled by skipping that one read.
 */
using System.Collections.Generic;

public class BuildingProximityBoostDataInfo : EntityDataComponentInfo
{
    public int range;
    /// <summary>
    /// Starts as an empty list, so bundles that skip the decode still have a non-null list.
    /// </summary>
    public List<FloorIntVector2> rangeOffsets = new List<FloorIntVector2>();
    public FloorIntVector2 zzz_centreOffset;
    public PlayerPointsData.Type zzz_pointsType;
    public float boost;

    public List<BuildingActiveNeedInfo> zzz_activeNeeds = new List<BuildingActiveNeedInfo>();

    public BuildingProximityBoostDataInfo()
    {
        typeId = EntityDataComponent.TypeID.Building_Proximity_Boost;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The range offsets come first on the wire, before range, even though range is declared
        // first; the decode order below follows the wire order.
        offset = DataEncoder.EncodeList(rangeOffsets, buffer, offset);
        offset = DataEncoder.Encode(zzz_centreOffset, buffer, offset);
        offset = DataEncoder.Encode(range, buffer, offset);
        offset = DataEncoder.Encode(zzz_pointsType, buffer, offset);
        offset = DataEncoder.Encode(boost, buffer, offset);
        offset = DataEncoder.EncodeList(zzz_activeNeeds, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Bundles before 637 did not store the offset list.
        if (Game.instance.currentBundleVersion >= 637)
        {
            offset = DataEncoder.DecodeList(out rangeOffsets, buffer, offset);
        }
        offset = DataEncoder.Decode(out zzz_centreOffset, buffer, offset);
        offset = DataEncoder.Decode(out range, buffer, offset);
        offset = DataEncoder.Decode(out zzz_pointsType, buffer, offset);
        offset = DataEncoder.Decode(out boost, buffer, offset);
        offset = DataEncoder.DecodeList(out zzz_activeNeeds, buffer, offset);
        
        return base.Deserialise(buffer, offset);
    }
}
