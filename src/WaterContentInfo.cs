/*
 * Water content definition whose WaterContentID is exposed as byteTypeId, with a tile footprint, a
 * fishing coordinate and an availability flag. Serialise writes baseOffsets, fishingCoord and
 * isAvailable before the base entity data.
 */
using System.Collections.Generic; 


using UnityEngine; 

public class WaterContentInfo : EntityInfo {

    public List<WaterContentBaseOffset> baseOffsets = new List<WaterContentBaseOffset>(); 

	public WaterContentID typeId;
    public FloorIntVector2 fishingCoord; 

    public bool isAvailable;

    public override byte byteTypeId
    {
        get
        {
            return (byte)typeId;
        }

        set
        {
            typeId = (WaterContentID) value; 
        }
    }
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList(baseOffsets, buffer, offset);
        offset = DataEncoder.Encode(fishingCoord, buffer, offset);
        offset = DataEncoder.Encode(isAvailable, buffer, offset); 

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Each field is read only when currentBundleVersion reaches the version that added it
        // (1200, 1314, 1413); otherwise it keeps its default. For example, version 1300 reads
        // baseOffsets but not fishingCoord or isAvailable, which stays false.
        if (Game.instance.currentBundleVersion >= 1200)
        {
            offset = DataEncoder.DecodeList(out baseOffsets, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 1314)
        {
            offset = DataEncoder.Decode(out fishingCoord, buffer, offset); 
        }

        if (Game.instance.currentBundleVersion >= 1413)
        {
            offset = DataEncoder.Decode(out isAvailable, buffer, offset); 

        }


        return base.Deserialise(buffer, offset);
    }
}
