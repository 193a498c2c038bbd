/*
 * Describes where one unit of a building lives and works and writes itself to a byte stream.
 * Lookups try the per-age dictionary first and fall back to the default offsets; a work offset
 * also falls back to the home offset. Serialise and Deserialise must keep the same field order,
 * with a presence flag before each optional dictionary.
 */
using System.Collections.Generic;

/// <summary>
/// Where one of a building's units lives and works, as offsets from the building for rotation 0.
/// An age may override either offset through its dictionary.
/// </summary>
public class UnitPositionInfo : ISerialisable
{
	public UnitID unitTypeId;

	public bool isInitial;

	public FloorIntVector2SubLocation homeLayerOffset;

	public FloorIntVector2SubLocation workLayerOffset;

	public Dictionary<Age, FloorIntVector2SubLocation> homeLayerOffsetDict;

	public Dictionary<Age, FloorIntVector2SubLocation> workLayerOffsetDict;

	public FloorIntVector2SubLocation GetHomeLayerOffset(Age age)
	{
		FloorIntVector2SubLocation offset;
		// The age override wins even when a default home offset is set.
		if (homeLayerOffsetDict != null && homeLayerOffsetDict.TryGetValue(age, out offset))
		{
			return offset;
		}
		return homeLayerOffset;
	}

	/// <summary>
	/// Falls back to the home offset when no work offset is given.
	/// </summary>
	public FloorIntVector2SubLocation GetWorkLayerOffset(Age age)
	{
		FloorIntVector2SubLocation offset;
		if (workLayerOffsetDict != null && workLayerOffsetDict.TryGetValue(age, out offset))
		{
			return offset;
		}
		// With no work entry for the age and no default work offset, the home lookup decides, so
		// its own age override still applies.
		return workLayerOffset ?? GetHomeLayerOffset(age);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(unitTypeId, buffer, offset);
		offset = DataEncoder.Encode(isInitial, buffer, offset);
		offset = DataEncoder.EncodeObj(homeLayerOffset, buffer, offset);
		offset = DataEncoder.EncodeObj(workLayerOffset, buffer, offset);
		// The flag lets Deserialise know whether a dictionary follows; without it a null
		// dictionary could not be told apart from a present one.
		offset = DataEncoder.Encode(homeLayerOffsetDict != null, buffer, offset);
		if (homeLayerOffsetDict != null)
		{
			offset = DataEncoder.Encode(homeLayerOffsetDict, buffer, offset);
		}
		offset = DataEncoder.Encode(workLayerOffsetDict != null, buffer, offset);
		if (workLayerOffsetDict != null)
		{
			offset = DataEncoder.Encode(workLayerOffsetDict, buffer, offset);
		}
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out unitTypeId, buffer, offset);
		offset = DataEncoder.Decode(out isInitial, buffer, offset);
		offset = DataEncoder.DecodeObj(out homeLayerOffset, buffer, offset);
		offset = DataEncoder.DecodeObj(out workLayerOffset, buffer, offset);
		bool hasDict;
		offset = DataEncoder.Decode(out hasDict, buffer, offset);
		if (hasDict)
		{
			offset = DataEncoder.Decode(out homeLayerOffsetDict, buffer, offset);
		}
		offset = DataEncoder.Decode(out hasDict, buffer, offset);
		if (hasDict)
		{
			offset = DataEncoder.Decode(out workLayerOffsetDict, buffer, offset);
		}
		return offset;
	}
}
