/*
 * Describes one kind of flora as a data record: scale ranges, footprint offsets, terrain rules,
 * yield and growth settings, and an id that the base class sees as a byte. Serialise writes every
 * field into a byte buffer in a fixed order and then passes the advanced offset to EntityInfo.
 * Deserialise reads the same order back, but skips any field that the stream's bundle version
 * predates. Subclasses handle their own fields before calling these methods, so the layout is
 * subclass fields, then these fields, then the base fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Serialization;

public class FloraInfo : EntityInfo
{
	public Flora.Category category;

	public Flora.ColourPaletteCategory colourPaletteCategory;

	/// <summary>
	/// Registrations in this document set -1 for entries such as rocks, stumps and snowmen; the 60
	/// applies only when an entry leaves the field unset.
	/// </summary>
	public float growthTime = 60f;

	public float initGrowth;

	public float minScale = 1f;

	public float maxScale = 1f;

	public float minPlantScale = 1f;

	public float maxPlantScale = 1f;

	public float maxSubPositionOffset;

	public bool can360Rotate = true;

	public bool canHaveSubLoc = true;

	public FloorTileLayer.OccupierType occupierType;

	public List<BuildingBaseOffset> baseOffsets = new List<BuildingBaseOffset>();

	public bool isPerpendicular;

	/// <summary>
	/// FormerlySerializedAs lets Unity load data saved under the old field name into this field;
	/// JsonIgnore keeps it out of Newtonsoft JSON, though Serialise still writes it in binary.
	/// </summary>
	[FormerlySerializedAs("zzz_itemYield")]
	[JsonIgnore]
	public ItemStack baseItemYield;

	public HashSet<TerrainId> validTerrainTypes = new HashSet<TerrainId>();

	/// <summary>
	/// This field is left out of JSON and also out of the Serialise/Deserialise pair below, so
	/// neither path stores it.
	/// </summary>
	[JsonIgnore]
	public ItemStack chopTime;

	public float plantTimeFactor = 1f;

	[FormerlySerializedAs("heightLeeway")]
	public int heightOccupation = -1;

	public bool isMapEditorPlaceable;

	/// <summary>
	/// Membership is tested through TerrainCategoryComparer.instance; registrations that build
	/// their own set pass the same comparer.
	/// </summary>
	public HashSet<TerrainCategory> validTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance);

	/// <summary>
	/// May be null, because it is written and read with the nullable list encoder.
	/// </summary>
	public List<ItemStack> customResourceYields;

	public FloraID typeId;

	[JsonIgnore]
	public override byte byteTypeId
	{
		// Outside a checked context the cast keeps only the low 8 bits, so typeId survives a trip
		// through byteTypeId only for ids from 0 to 255.
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (FloraID)value;
		}
	}

	/// <summary>
	/// Returns the offset just past everything written, including the EntityInfo fields; unlike
	/// Deserialise, no field here is version-gated.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(category, buffer, offset);
		offset = DataEncoder.Encode(growthTime, buffer, offset);
		offset = DataEncoder.Encode(initGrowth, buffer, offset);
		offset = DataEncoder.Encode(maxSubPositionOffset, buffer, offset);
		offset = DataEncoder.Encode(minScale, buffer, offset);
		offset = DataEncoder.Encode(maxScale, buffer, offset);
		offset = DataEncoder.Encode(minPlantScale, buffer, offset);
		offset = DataEncoder.Encode(maxPlantScale, buffer, offset);
		offset = DataEncoder.Encode(can360Rotate, buffer, offset);
		offset = DataEncoder.Encode(canHaveSubLoc, buffer, offset);
		offset = DataEncoder.Encode(occupierType, buffer, offset);
		offset = DataEncoder.EncodeList(baseOffsets, buffer, offset);
		offset = DataEncoder.Encode(isPerpendicular, buffer, offset);
		offset = DataEncoder.EncodeObj(baseItemYield, buffer, offset);
		offset = DataEncoder.Encode(validTerrainTypes, buffer, offset);
		offset = DataEncoder.Encode(plantTimeFactor, buffer, offset);
		offset = DataEncoder.Encode(heightOccupation, buffer, offset);
		offset = DataEncoder.Encode(isMapEditorPlaceable, buffer, offset);
		offset = DataEncoder.Encode(validTerrainCategoryHash, buffer, offset);
		offset = DataEncoder.Encode(colourPaletteCategory, buffer, offset);
		offset = DataEncoder.EncodeNullableList(customResourceYields, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// The gates below compare against the game's current bundle version, which has to match
		// the buffer being read. A field whose gate fails is not read and keeps the value already
		// on the instance; for example, a stream older than 317 leaves minPlantScale and
		// maxPlantScale at their initialisers of 1.
		int currentDataPackVersion = Game.instance.currentBundleVersion;
		offset = DataEncoder.Decode(out category, buffer, offset);
		offset = DataEncoder.Decode(out growthTime, buffer, offset);
		offset = DataEncoder.Decode(out initGrowth, buffer, offset);
		offset = DataEncoder.Decode(out maxSubPositionOffset, buffer, offset);
		offset = DataEncoder.Decode(out minScale, buffer, offset);
		offset = DataEncoder.Decode(out maxScale, buffer, offset);
		if (currentDataPackVersion >= 317)
		{
			offset = DataEncoder.Decode(out minPlantScale, buffer, offset);
			offset = DataEncoder.Decode(out maxPlantScale, buffer, offset);
		}
		if (currentDataPackVersion >= 95)
		{
			offset = DataEncoder.Decode(out can360Rotate, buffer, offset);
		}
		if (currentDataPackVersion >= 125)
		{
			offset = DataEncoder.Decode(out canHaveSubLoc, buffer, offset);
		}
		offset = DataEncoder.Decode(out occupierType, buffer, offset);
		offset = DataEncoder.DecodeList<BuildingBaseOffset>(out baseOffsets, buffer, offset);
		offset = DataEncoder.Decode(out isPerpendicular, buffer, offset);
		offset = DataEncoder.DecodeObj<ItemStack>(out baseItemYield, buffer, offset);
		if (currentDataPackVersion >= 490)
		{
			offset = DataEncoder.Decode(out validTerrainTypes, buffer, offset);
		}
		if (currentDataPackVersion >= 493)
		{
			offset = DataEncoder.Decode(out plantTimeFactor, buffer, offset);
		}
		if (currentDataPackVersion >= 523)
		{
			offset = DataEncoder.Decode(out heightOccupation, buffer, offset);
		}
		if (currentDataPackVersion >= 1062)
		{
			offset = DataEncoder.Decode(out isMapEditorPlaceable, buffer, offset);
		}
		if (currentDataPackVersion >= 1120)
		{
			offset = DataEncoder.Decode(out validTerrainCategoryHash, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 1318)
		{
			offset = DataEncoder.Decode(out colourPaletteCategory, buffer, offset);
		}
		// The list is read in two version ranges only: 1280 and 1400 read it, while 1200 and 1320
		// skip it and leave the field unchanged.
		if ((currentDataPackVersion >= 1250 && currentDataPackVersion < 1300) || currentDataPackVersion >= 1360)
		{
			offset = DataEncoder.DecodeNullableList<ItemStack>(out customResourceYields, buffer, offset);
		}
		// Base fields are read last, mirroring the order in Serialise.
		return base.Deserialise(buffer, offset);
	}
}
