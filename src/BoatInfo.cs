/*
 * Boat entity description that adds footprint offsets, build costs and time, size, docking length,
 * expedition buildings and requirements to EntityInfo. Serialise writes these to a byte buffer in
 * a fixed order, ahead of the base entity fields. Deserialise reads the same order. It reads the
 * expedition building set only when the loaded bundle version is at least 549, and requirements
 * only from 677, so older buffers without them still line up. JSON skips the zzz_ fields and
 * byteTypeId, but the binary format includes the zzz_ fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class BoatInfo : EntityInfo
{
	[JsonIgnore]
	public List<FloorIntVector2> zzz_baseOffsets = new List<FloorIntVector2>();

	public List<Cost> buildCosts = new List<Cost>();

	public List< Requirement> requirements = new List< Requirement>();

	public float buildTime;

	public int breadth;

	public int length;

	public int height;

	[JsonIgnore]
	public int zzz_lengthCentreOffset = 1;

	public int defaultMaximumDockedLength;

	[JsonIgnore]
	public float zzz_energyCost = -1f;

	/// <summary>
	/// Set lookups compare BuildingID values through BuildingIDComparer.
	/// </summary>
	public HashSet<BuildingID> validExpeditionBuildingHash = new HashSet<BuildingID>(BuildingIDComparer.instance);

	/// <summary>
	/// Order -100 puts typeId ahead of the other properties in JSON output.
	/// </summary>
	[JsonProperty(Order = -100)]
	public BoatID typeId;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (BoatID)value;
		}
	}

	/// <summary>
	/// Both the expedition set and requirements are always written, so this output reads back
	/// correctly only when currentBundleVersion is 677 or higher.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		// Each call returns the offset just past what it wrote, which feeds the next call; the
		// sequence must match Deserialise field for field.
		offset = DataEncoder.EncodeList(zzz_baseOffsets, buffer, offset);
		offset = DataEncoder.EncodeList(buildCosts, buffer, offset);
		offset = DataEncoder.Encode(buildTime, buffer, offset);
		offset = DataEncoder.Encode(breadth, buffer, offset);
		offset = DataEncoder.Encode(length, buffer, offset);
		offset = DataEncoder.Encode(height, buffer, offset);
		offset = DataEncoder.Encode(zzz_lengthCentreOffset, buffer, offset);
		offset = DataEncoder.Encode(defaultMaximumDockedLength, buffer, offset);
		offset = DataEncoder.Encode(zzz_energyCost, buffer, offset);
		offset = DataEncoder.Encode(validExpeditionBuildingHash, buffer, offset);
		offset = DataEncoder.EncodeList(requirements, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out zzz_baseOffsets, buffer, offset);
		offset = DataEncoder.DecodeList(out buildCosts, buffer, offset);
		offset = DataEncoder.Decode(out buildTime, buffer, offset);
		offset = DataEncoder.Decode(out breadth, buffer, offset);
		offset = DataEncoder.Decode(out length, buffer, offset);
		offset = DataEncoder.Decode(out height, buffer, offset);
		offset = DataEncoder.Decode(out zzz_lengthCentreOffset, buffer, offset);
		offset = DataEncoder.Decode(out defaultMaximumDockedLength, buffer, offset);
		offset = DataEncoder.Decode(out zzz_energyCost, buffer, offset);
		// For bundle versions below 549 the expedition set is absent and keeps its initialiser;
		// below 677 requirements are likewise skipped.
		if (Game.instance.currentBundleVersion >= 549)
		{
			offset = DataEncoder.Decode(out validExpeditionBuildingHash, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 677)
		{
			offset = DataEncoder.DecodeList(out requirements, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
