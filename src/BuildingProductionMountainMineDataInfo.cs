/*
 * Mountain mine production data: mining radius and amount, entry and exit timing, an entrance tile
 * with track offsets, per-resource process-time multipliers and a list of mineable resource infos.
 * Two private dictionaries index that list lazily, one by resource id and one by group id, and are
 * filled on first query rather than on load. Because they are never rebuilt once filled,
 * Deserialise has to finish before any lookup, or the indexes will reflect the old list. Serialise
 * and Deserialise share one field order, with later fields gated by bundle version.
 */
using System.Collections.Generic;

public class BuildingProductionMountainMineDataInfo : BuildingProductionDataInfo {

	public float intoProcessTime;
	public float outOfProcessTime;
	public int radius;
	public int removeAmount;
	public FloorIntVector2 entranceTileOffset;
	public Dictionary< NaturalResourceID, float> naturalResourceTypeProcessTimeMultiplier = new Dictionary<NaturalResourceID, float>( NaturalResourceIDComparer.instance);
	public HashSet< NaturalResourceID> mineableNaturalResourceTypesHash = new HashSet<NaturalResourceID>( NaturalResourceIDComparer.instance);
	public List< FloorIntVector2> externalTrackOffsets = new List<FloorIntVector2>();
	public List< BuildingProductionMountainMineDataMineableNaturalResourceInfo> mineableNaturalResourceInfos = new List<BuildingProductionMountainMineDataMineableNaturalResourceInfo>();
	/// <summary>
	/// Index of mineableNaturalResourceInfos by resource id; if two infos share an id, the later
	/// one in the list wins.
	/// </summary>
	Dictionary< NaturalResourceID, BuildingProductionMountainMineDataMineableNaturalResourceInfo> mineableNaturalResourceInfoDict = new Dictionary<NaturalResourceID, BuildingProductionMountainMineDataMineableNaturalResourceInfo>( NaturalResourceIDComparer.instance);
	/// <summary>
	/// Per-group cache; a group with no infos is stored as an empty list, so lookups of unknown
	/// groups are cached too.
	/// </summary>
	Dictionary< int, List< BuildingProductionMountainMineDataMineableNaturalResourceInfo>> mineableNaturalResourceInfosGroupIdDict = new Dictionary<int, List<BuildingProductionMountainMineDataMineableNaturalResourceInfo>>();

	public BuildingProductionMountainMineDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production_Mountain_Mine;
	}

	public List< BuildingProductionMountainMineDataMineableNaturalResourceInfo> GetMineableNaturalResourceInfosByGroupId (
		int groupId
	)
	{
		// Example: infos with group ids 1, 2, 1 make group 1 return the first and third info in
		// list order. The returned list is the cached instance, so changes a caller makes to it
		// persist.
		if ( !this.mineableNaturalResourceInfosGroupIdDict.ContainsKey( groupId)) {
			this.mineableNaturalResourceInfosGroupIdDict[ groupId] = new List<BuildingProductionMountainMineDataMineableNaturalResourceInfo>();
			foreach ( var info in this.mineableNaturalResourceInfos) {
				if ( info.groupId != groupId) {
					continue;
				}
				this.mineableNaturalResourceInfosGroupIdDict[ groupId].Add( info);
			}
		}
		return this.mineableNaturalResourceInfosGroupIdDict[ groupId];
	}

	public bool CanMineMineableNaturalResource (
		NaturalResourceID naturalResourceTypeId
	)
	{
		// The dictionary is built only while empty, so an empty info list repeats this loop on
		// every call, and infos added after the first build are never indexed.
		if ( this.mineableNaturalResourceInfoDict.Count == 0) {
			foreach ( var info in this.mineableNaturalResourceInfos) {
				this.mineableNaturalResourceInfoDict[ info.naturalResourceTypeId] = info;
			}
		}
		return this.mineableNaturalResourceInfoDict.ContainsKey( naturalResourceTypeId);
	}

	public BuildingProductionMountainMineDataMineableNaturalResourceInfo GetMineableNaturalResourceInfo (
		NaturalResourceID naturalResourceTypeId
	)
	{
		if ( this.mineableNaturalResourceInfoDict.Count == 0) {
			foreach ( var info in this.mineableNaturalResourceInfos) {
				this.mineableNaturalResourceInfoDict[ info.naturalResourceTypeId] = info;
			}
		}
		// The Dictionary indexer throws KeyNotFoundException for a resource this mine cannot mine;
		// call CanMineMineableNaturalResource first when that is possible.
		return this.mineableNaturalResourceInfoDict[ naturalResourceTypeId];
	}

	public override int Serialise (byte[] buffer, int offset) {
		// This order differs from the field declarations, with the timing values after the lists;
		// Deserialise must match it exactly.
		offset = DataEncoder.Encode( this.radius, buffer, offset);
		offset = DataEncoder.Encode( this.removeAmount, buffer, offset);
		offset = DataEncoder.Encode( this.naturalResourceTypeProcessTimeMultiplier, buffer, offset);
		offset = DataEncoder.Encode( this.mineableNaturalResourceTypesHash, buffer, offset);
		offset = DataEncoder.EncodeList< BuildingProductionMountainMineDataMineableNaturalResourceInfo>( this.mineableNaturalResourceInfos, buffer, offset);
		offset = DataEncoder.Encode( this.intoProcessTime, buffer, offset);
		offset = DataEncoder.Encode( this.outOfProcessTime, buffer, offset);
		offset = DataEncoder.Encode( this.entranceTileOffset, buffer, offset);
		offset = DataEncoder.EncodeList< FloorIntVector2>( this.externalTrackOffsets, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (byte[] buffer, int offset) {
		offset = DataEncoder.Decode( out this.radius, buffer, offset);
		offset = DataEncoder.Decode( out this.removeAmount, buffer, offset);
		// Older bundles skip the multipliers, the resource hash and info list, the timings, and
		// the entrance and track offsets, leaving their initial empty collections or zero values.
		if ( Game.instance.currentBundleVersion >= 227) {
			offset = DataEncoder.Decode( out this.naturalResourceTypeProcessTimeMultiplier, buffer, offset);
		}
		if ( Game.instance.currentBundleVersion >= 248) {
			offset = DataEncoder.Decode( out this.mineableNaturalResourceTypesHash, buffer, offset);
		}
		if ( Game.instance.currentBundleVersion >= 248) {
			offset = DataEncoder.DecodeList< BuildingProductionMountainMineDataMineableNaturalResourceInfo>( out this.mineableNaturalResourceInfos, buffer, offset);
		}

		if ( Game.instance.currentBundleVersion >= 280) {
			offset = DataEncoder.Decode( out this.intoProcessTime, buffer, offset);
			offset = DataEncoder.Decode( out this.outOfProcessTime, buffer, offset);
		}

		if ( Game.instance.currentBundleVersion >= 1053) {
			offset = DataEncoder.Decode( out this.entranceTileOffset, buffer, offset);
			offset = DataEncoder.DecodeList< FloorIntVector2>( out this.externalTrackOffsets, buffer, offset);
		}

		return base.Deserialise( buffer, offset);
	}

}
