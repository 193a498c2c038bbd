/*
 * Holds a list of per-tech presets, each pairing a TechID with Default, Researched or Inactive.
 * Both classes write and read their fields in a fixed order through DataEncoder, returning the
 * offset past the last value. TechOverrideInfo only encodes or decodes its list of
 * TechOverrideTechInfo entries.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TechOverrideInfo : ISerialisable
{
    /// <summary>
    /// Starts empty. Deserialise replaces it with the decoded list.
    /// </summary>
    public List<TechOverrideTechInfo> overrideTechs = new List<TechOverrideTechInfo> { };

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList<TechOverrideTechInfo>(this.overrideTechs, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList<TechOverrideTechInfo>(out this.overrideTechs, buffer, offset);
        return offset;
    }
}

[Serializable]
public class TechOverrideTechInfo : ISerialisable
{
    public enum TechPresetType
    {
        Default,
        Researched,
        Inactive
    }
    public TechID techTypeId;
    public TechPresetType presetType;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.techTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.presetType, buffer, offset);

        return offset;
    }

    /// <summary>
    /// Reads techTypeId then presetType, the same order that Serialise writes them.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.techTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.presetType, buffer, offset);
        return offset;
    }
}
