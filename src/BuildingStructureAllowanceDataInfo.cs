/*
 * One structure allowance entry: a structure id, an amount, a minimum amount, a reduction in
 * process time, a base coordinate and a continuity flag. It is encoded field by field in a fixed
 * wire order. Deserialise skips two fields for bundles older than 252, and those fields keep their
 * defaults.
 */
using Newtonsoft.Json;

public class BuildingStructureAllowanceDataInfo : ISerialisable
{
    public StructureID structureTypeId;
    public int amount;
    /// <summary>
    /// Defaults to -1, the value kept when a bundle older than 252 is decoded.
    /// </summary>
    public int minAmount = -1;

    /// <summary>
    /// Left out of Json.NET output, but still written to and read from the binary buffer.
    /// </summary>
    [JsonIgnore]
    public float zzz_additionalEnergy;
    
    public float reductionInProcessTime;

    public bool doesRequiresContinuous;

    public FloorIntVector2 baseCoord;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(structureTypeId, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        offset = DataEncoder.Encode(minAmount, buffer, offset);
        offset = DataEncoder.Encode(zzz_additionalEnergy, buffer, offset);
        offset = DataEncoder.Encode(reductionInProcessTime, buffer, offset);
        // The base coordinate goes through the object encoder, and doesRequiresContinuous is
        // written after it, last.
        offset = DataEncoder.EncodeObj(baseCoord, buffer, offset);
        offset = DataEncoder.Encode(doesRequiresContinuous, buffer, offset);
        
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
	    offset = DataEncoder.Decode(out structureTypeId, buffer, offset);
	    offset = DataEncoder.Decode(out amount, buffer, offset);
	    
	    if (Game.instance.currentBundleVersion >= 252)
	    {
		    offset = DataEncoder.Decode(out minAmount, buffer, offset);
	    }

	    offset = DataEncoder.Decode(out zzz_additionalEnergy, buffer, offset);
	    offset = DataEncoder.Decode(out reductionInProcessTime, buffer, offset);
	    offset = DataEncoder.DecodeObj(out baseCoord, buffer, offset);
	    
	    // Bundles older than 252 have no continuity flag, so doesRequiresContinuous stays false.
	    if (Game.instance.currentBundleVersion >= 252)
	    {
		    offset = DataEncoder.Decode(out doesRequiresContinuous, buffer, offset);
	    }
        
        return offset;
    }
}
