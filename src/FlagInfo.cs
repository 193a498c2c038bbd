/*
 * Flag definition whose FlagID is exposed as byteTypeId, with heightLeeway (10 by default) written
 * before the base entity data.
 */
using UnityEngine;

public class FlagInfo : EntityInfo
{
    public FlagID typeId;
    public int heightLeeway = 10;

    public override byte byteTypeId
    {
        get
        {
            return (byte)typeId;
        }

        set
        {
            typeId = (FlagID)value; 
        }
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(heightLeeway, buffer, offset); 
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // heightLeeway is read only for bundle version 521 or later; older data skips it and keeps
        // the default of 10.
        if (Game.instance.currentBundleVersion >= 521)
        {
            offset = DataEncoder.Decode(out heightLeeway, buffer, offset); 

        }
        return base.Deserialise(buffer, offset);
    }
}
