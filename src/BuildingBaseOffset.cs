/*
 * Describes one tile of a building footprint, given by coord relative to the building. For that
 * tile it holds the placement requirements, flags for occupancy, territory, passability and
 * checks, a structure or floor layer to create, terrain auto-adjust settings, and track and
 * blocked directions. Serialise writes every field in one fixed order. Deserialise reads them back
 * in the same order, but it only reads later fields when Game.instance.currentBundleVersion is at
 * least the version that added them. Skipped fields keep their current values, which on a fresh
 * instance are the initialisers below.
 */
using System.Collections.Generic;

public class BuildingBaseOffset : ISerialisable
{
	public enum Type
	{
		OPEN,
		STORAGE
	}

	public enum AutoAdjustType
	{
		DEFAULT,
		NONE,
		ONLY_DOWN,
		ONLY_UP,
		FLATTEN
	}
	
	public Type type;

	public FloorIntVector2 coord;
	
	/// <summary>
	/// Encoded as a list of Requirement.
	/// </summary>
	public List<Requirement> requirements = new List<Requirement>();

	public bool isOccupy = true;
	// [Serialize=227]
	public bool isOwnedTerritoryRequired = true;
	/// <summary>
	/// None by default, so no structure is created unless one is set.
	/// </summary>
	public StructureID structureToCreate = StructureID.None;

	/// <summary>
	/// _NONE by default, so no floor layer is created unless one is set.
	/// </summary>
	public FloorTileLayer.Type layerTypeToCreate = FloorTileLayer.Type._NONE;

	/// <summary>
	/// Can be null; it is written and read with the nullable encoder so that a null array
	/// round-trips.
	/// </summary>
	public int[] customLayerHeights;

	/// <summary>
	/// Not given an initialiser, so the enum's first value, DEFAULT, applies.
	/// </summary>
	public AutoAdjustType autoAdjustType;

	// [Serialize=243]
	public bool isPassable = true;

	/// <summary>
	/// Serialised as plain lists of FloorIntVector2.
	/// </summary>
	public List<FloorIntVector2> sidesToAdjust = new List<FloorIntVector2>();

	public List<FloorIntVector2> trackDirections = new List<FloorIntVector2>();
	public List<FloorIntVector2> inaccessibleDirections = new List<FloorIntVector2>();

	public int heightOffset;

	public bool isBypassVerify;

	// [Serialize=280]
	public bool doesNeedUnoccupied = true;

	// [Serialize=290]
	public bool showFootprintHighlight = true;
	/// <summary>
	/// Starts at -1, and keeps that value when the bundle is older than 521, because Deserialise
	/// skips it then.
	/// </summary>
	public int heightOccupation = -1;
	// [Serialize=1404]
	public bool isBypassSteepnessCheck = false;
	// [Serialize=1408]
	public bool isPlatformTrack = false;
    // [Serialize=1423]
    public TerritoryOwnershipRequirementType territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwned;
	// [Serialize=1600]
	[UnityEngine.Serialization.FormerlySerializedAs("isSharedBuilding")] 
    public bool isMatchBuilding = false;
    /// <summary>
    /// Short debug text showing the coord and the number of requirements only.
    /// </summary>
    public override string ToString()
    {
        return "[BuildingBaseOffset, coord:" + coord + ", req:" + requirements.Count + "]";
    }

    /// <summary>
    /// Each encoder returns the offset just past what it wrote, and that offset feeds the next
    /// call. Any new field must be added at the end here, and behind a matching version check at
    /// the end of Deserialise, so that older bundles stay readable.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(type, buffer, offset);
		offset = coord.Serialise(buffer, offset);
		offset = DataEncoder.EncodeList<Requirement>(requirements, buffer, offset);
		offset = DataEncoder.Encode(isOccupy, buffer, offset);
		offset = DataEncoder.Encode(isOwnedTerritoryRequired, buffer, offset);
		offset = DataEncoder.Encode(structureToCreate, buffer, offset);
		offset = DataEncoder.Encode(layerTypeToCreate, buffer, offset);
		offset = DataEncoder.EncodeNullable(customLayerHeights, buffer, offset);
		offset = DataEncoder.Encode(autoAdjustType, buffer, offset);
		offset = DataEncoder.Encode(isPassable, buffer, offset);
		offset = DataEncoder.EncodeList<FloorIntVector2>(sidesToAdjust, buffer, offset);
		offset = DataEncoder.Encode(heightOffset, buffer, offset);
		offset = DataEncoder.Encode(isBypassVerify, buffer, offset);
		offset = DataEncoder.EncodeList<FloorIntVector2>(trackDirections, buffer, offset);
		offset = DataEncoder.EncodeList<FloorIntVector2>(inaccessibleDirections, buffer, offset);
		offset = DataEncoder.Encode(doesNeedUnoccupied, buffer, offset);
		offset = DataEncoder.Encode(showFootprintHighlight, buffer, offset);
		offset = DataEncoder.Encode(heightOccupation, buffer, offset);
		offset = DataEncoder.Encode(isBypassSteepnessCheck, buffer, offset);
		offset = DataEncoder.Encode(isPlatformTrack, buffer, offset);
		offset = DataEncoder.Encode(territoryOwnershipRequirementType, buffer, offset);
		offset = DataEncoder.Encode(isMatchBuilding, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out type, buffer, offset);
		// coord is reset to its default before it reads itself in place from the buffer.
		coord = default(FloorIntVector2);
		offset = coord.Deserialise(buffer, offset);
		offset = DataEncoder.DecodeList<Requirement>(out requirements, buffer, offset);
		offset = DataEncoder.Decode(out isOccupy, buffer, offset);

		// Bundles older than 227 never wrote this flag. Reading it anyway would shift every later
		// field by its size, so the guard keeps the offset aligned and the true default stands.
		if(Game.instance.currentBundleVersion >= 227)
		{
			offset = DataEncoder.Decode(out isOwnedTerritoryRequired, buffer, offset);
		}

		offset = DataEncoder.Decode(out structureToCreate, buffer, offset);
		offset = DataEncoder.Decode(out layerTypeToCreate, buffer, offset);
		// Mirrors EncodeNullable, so a stored null comes back as null.
		offset = DataEncoder.DecodeNullable(out customLayerHeights, buffer, offset);
		offset = DataEncoder.Decode(out autoAdjustType, buffer, offset);

		// The remaining guarded reads follow the same rule, each tied to the version that added
		// that field, and they run in ascending order to match the write order.
		if (Game.instance.currentBundleVersion >= 243)
		{
			offset = DataEncoder.Decode(out isPassable, buffer, offset);
		}

		offset = DataEncoder.DecodeList<FloorIntVector2>(out sidesToAdjust, buffer, offset);
		offset = DataEncoder.Decode(out heightOffset, buffer, offset);
		offset = DataEncoder.Decode(out isBypassVerify, buffer, offset);
		offset = DataEncoder.DecodeList<FloorIntVector2>(out trackDirections, buffer, offset);
		offset = DataEncoder.DecodeList<FloorIntVector2>(out inaccessibleDirections, buffer, offset);

		if (Game.instance.currentBundleVersion >= 280)
		{
			offset = DataEncoder.Decode(out doesNeedUnoccupied, buffer, offset);
		}
		
		if (Game.instance.currentBundleVersion >= 290)
		{
			offset = DataEncoder.Decode(out showFootprintHighlight, buffer, offset);
		}
		
		// Below 521 the field is skipped, so heightOccupation stays -1.
		if (Game.instance.currentBundleVersion >= 521)
		{
			offset = DataEncoder.Decode(out heightOccupation, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 1404)
		{
			offset = DataEncoder.Decode(out isBypassSteepnessCheck, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 1408)
		{
			offset = DataEncoder.Decode(out isPlatformTrack, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 1423)
		{
			offset = DataEncoder.Decode(out territoryOwnershipRequirementType, buffer, offset);
		}

		if (Game.instance.currentBundleVersion >= 1600)
		{
			offset = DataEncoder.Decode(out isMatchBuilding, buffer, offset);
		}

		// Returns the offset just past this record, so the caller can read whatever follows.
		return offset;
	}
}
