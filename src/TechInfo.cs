/*
 * Base record for a research tech: id, category, research time, availability, grid placement,
 * research buildings, requirements and costs. Subclasses add effect fields, register instances
 * into Techs.techs and put their own fields ahead of this block when serialising. Serialise writes
 * every field unconditionally. Deserialise reads each field only if
 * Game.instance.currentBundleVersion is new enough, so older bundles leave later fields at their
 * current values. GetDescription looks up Lexicon text and passes it through the virtual
 * PopulateDescription, where subclasses replace placeholders.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class TechInfo : IExtSerialisable, ISerialisable
{
    public TechID typeId;

    public TechCategory category;

    public float researchTime;

    public bool isAvailable = false;

    public bool isPreResearched;

    public int repeatAmount;

    public FloorIntVector2 gridPos;

    public List<TechGridLine> gridLines;

    /// <summary>
    /// JsonIgnore keeps this out of JSON export only. The field is still written and read in the
    /// binary format, which keeps the offsets of the following fields aligned.
    /// </summary>
    [JsonIgnore]
    public List<BuildingID> zzz_researchBuildings = new List<BuildingID>();

    public List<BuildingAge> researchBuildingAges = new List<BuildingAge>();

    public List<Requirement> requirements = new List<Requirement>();

    public List<Cost> costs = new List<Cost>();

    [JsonIgnore]
    public float zzz_energyCost = -1f;

    /// <summary>
    /// The cast keeps only the low byte, so a TechID above 255 would not round-trip through this
    /// property.
    /// </summary>
    [JsonIgnore]
    public byte byteTypeId
    {
        get
        {
            return (byte)typeId;
        }
        set
        {
            typeId = (TechID)value;
        }
    }
    
    public string GetName() => Lexicon.GetName(typeId);
    
    /// <summary>
    /// Subclasses fill placeholders such as "&lt;amount&gt;" through the PopulateDescription
    /// override.
    /// </summary>
    public string GetDescription() => PopulateDescription(Lexicon.GetDescription(typeId));

    protected virtual string PopulateDescription(string description)
    {
        return description;
    }

    /// <summary>
    /// typeId is not written here. The field order must match Deserialise exactly, or every later
    /// field would decode from the wrong bytes.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.category, buffer, offset);
        offset = DataEncoder.Encode(this.zzz_researchBuildings, buffer, offset);
        offset = DataEncoder.EncodeList<BuildingAge>(this.researchBuildingAges, buffer, offset);
        offset = DataEncoder.EncodeList<Requirement>(this.requirements, buffer, offset);
        offset = DataEncoder.EncodeList<Cost>(this.costs, buffer, offset);
        offset = DataEncoder.Encode(this.researchTime, buffer, offset);
        offset = DataEncoder.Encode(this.zzz_energyCost, buffer, offset);
        offset = DataEncoder.Encode(this.isAvailable, buffer, offset);
        offset = DataEncoder.Encode(this.isPreResearched, buffer, offset);
        offset = DataEncoder.Encode(this.gridPos, buffer, offset);
        // The nullable variant lets gridLines stay null. The trade tech subclasses never set
        // gridLines, for example.
        offset = DataEncoder.EncodeNullableList<TechGridLine>(this.gridLines, buffer, offset);
        offset = DataEncoder.Encode(this.repeatAmount, buffer, offset);
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        // Each gate marks the bundle version at which a field entered the format. Fields missing
        // from older data are skipped and keep their existing values.
        if (Game.instance.currentBundleVersion >= 96)
        {
            offset = DataEncoder.Decode(out this.category, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.zzz_researchBuildings, buffer, offset);
        if (Game.instance.currentBundleVersion >= 205)
        {
            offset = DataEncoder.DecodeList<BuildingAge>(out this.researchBuildingAges, buffer, offset);
        }
        offset = DataEncoder.DecodeList<Requirement>(out this.requirements, buffer, offset);
        offset = DataEncoder.DecodeList<Cost>(out this.costs, buffer, offset);
        offset = DataEncoder.Decode(out this.researchTime, buffer, offset);
        offset = DataEncoder.Decode(out this.zzz_energyCost, buffer, offset);
        if (Game.instance.currentBundleVersion >= 259)
        {
            offset = DataEncoder.Decode(out this.isAvailable, buffer, offset);
        }
        // The gates follow the write order, not the numeric order: isPreResearched (1006) is still
        // read before gridPos (1000) because Serialise writes it first.
        if (Game.instance.currentBundleVersion >= 1006)
        {
            offset = DataEncoder.Decode(out this.isPreResearched, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1000)
        {
            offset = DataEncoder.Decode(out this.gridPos, buffer, offset);
            offset = DataEncoder.DecodeNullableList<TechGridLine>(out this.gridLines, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1399)
        {
            offset = DataEncoder.Decode(out this.repeatAmount, buffer, offset);
        }
        return offset;
    }
}
