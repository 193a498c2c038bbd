/*
 * Base class for scenario victory conditions. Subclasses override the checks, the final entity
 * lookup, the description and serialisation. This class stores the time limit and energy
 * generation multiplier and writes them after each subclass's own fields. Its defaults return
 * null, false or empty strings.
 */
using System.Collections.Generic;

public class ScenarioVictoryConditionInfo : IExtSerialisable, ISerialisable
{
    /// <summary>
    /// Version gate read by some subclasses' Deserialise; the base Deserialise below consults
    /// SaveGame.currentDeserialiseBundleVersion instead.
    /// </summary>
    public static int currentDeserialiseBundleVersion;
    public ScenarioVictoryID typeId;

    public int timeLimitTicks = -1; // -1 indicates it has no time limit
    public float energyGenerationMultipler = -1;

    public byte byteTypeId
    {
        // Narrowing to byte means only ids from 0 to 255 round-trip through this property.
        get { return (byte)typeId; }
        set { typeId = (ScenarioVictoryID)value; }
    }

    public virtual ScenarioVictoryConditionInfo Clone()
    {
        return null;
    }

    public virtual bool HasMet(Player player)
    {
        return false;
    }

    public virtual bool HasMet(Team team)
    {
        return false;
    }

    public virtual Entity GetFinalEntity(Player player)
    {
        return null;
    }

    protected string GetTimeLimitDescription()
    {
        // Any value of -1 or below means no limit and yields an empty suffix. Otherwise the result
        // starts with a space so it can be appended directly.
        if (timeLimitTicks <= -1)
        {
            return "";
        }
        return " within " + timeLimitTicks.FormatGameTimeRoundedWordy();
    }

    public virtual string GetShortDescription()
    {
        return "";
    }

    public virtual string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        return "";
    }

    public override string ToString()
    {
        return GetDescription();
    }

    public virtual int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(timeLimitTicks, buffer, offset);
        offset = DataEncoder.Encode(energyGenerationMultipler, buffer, offset);
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out timeLimitTicks, buffer, offset);
        // Data from bundle versions before 20 has no multiplier, so the field keeps its current
        // value, which is -1 on a fresh instance.
        if(SaveGame.currentDeserialiseBundleVersion >= 20)
        {
            offset = DataEncoder.Decode(out energyGenerationMultipler, buffer, offset);
        }
        return offset;
    }
}
