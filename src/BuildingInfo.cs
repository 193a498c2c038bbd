/*
 * Defines a building type's data: per-age component lists plus placement, limits, requirements and
 * construction-site locations, with lookups over the age lists and a binary encoding. Serialise
 * writes the fields in one fixed order and ends with the base class. Deserialise first skips
 * building-specific data that older bundles stored here, then reads the same fields, gating later
 * additions on the bundle version from Game.instance. Fields marked JsonIgnore still go through
 * the binary encoding but not through JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

/** The game's blueprint for a building.
 */
public class BuildingInfo : EntityInfo {

	/// <summary>
	/// Each age maps to the components that apply at that age. AgeComparer.instance supplies key
	/// equality, and HasAge and both GetAgeCompInfo overloads read from this dictionary.
	/// </summary>
	public Dictionary<Age, List<EntityDataComponentInfo>> ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>(AgeComparer.instance);

	[JsonIgnore]
	public int zzz_maxFlags;

	[JsonProperty(Order = 2)]
	public Building.Category category = Building.Category.None;
	public List<BuildingBaseOffset> baseOffsets = new List<BuildingBaseOffset>();
	public bool doesHeightRequireModulus2;
	public FloorIntVector2SubLocation constructionSiteIdleLoc;
	public List<FloorIntVector2Direction> customEntranceDirections = new List<FloorIntVector2Direction>();
	/// <summary>
	/// The default of -1 applies until JSON or binary data sets a value.
	/// </summary>
	public int maxAmount = -1;
	public List<UnitPositionInfo> unitPositions = new List<UnitPositionInfo>();
	public List< Requirement> requirements = new List< Requirement>();
	public bool isAvailable = true;
	[JsonIgnore]
	public int zzz_unlockEnergyCost;
	[JsonIgnore]
	public float zzz_destructionTime1 = 3f;
	[JsonIgnore]
	public float zzz_destructionTime2 = 5f;
	public List<FloorIntVector2SubLocation> constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>();
	public TerritoryOwnershipRequirementType territoryOwnershipRequirementType;
	public bool zzz_doesRequireLandOwnership = true;

	/// <summary>
	/// Exposes typeId to the base class as a byte, casting in both directions.
	/// </summary>
	[JsonIgnore] public override byte byteTypeId { get { return (byte)typeId; } set { typeId = (BuildingID)value; } }
	[JsonProperty(Order = -100)]
	public BuildingID typeId;
	/// <summary>
	/// Scans the age's list from the end, so when two components share a typeId the one stored
	/// later wins. A missing age or no match returns null. The match is cast to T, so T must be the
	/// class behind that typeId or the cast throws.
	/// </summary>
	public T GetAgeCompInfo<T>(Age age, EntityDataComponent.TypeID typeId) where T : EntityDataComponentInfo {
		if( !ageComponentsDict.ContainsKey(age) ) {
			return null;
		}
		List<EntityDataComponentInfo> list = ageComponentsDict[age];
		int length = list.Count;
		while(length-- > 0) {
			if( list[length].typeId == typeId ) {
				return (T)list[length];
			}
		}
		return null;
	}
	/// <summary>
	/// Uses the same backward scan but matches with is T, so a subclass of T also counts. When an
	/// age list holds two T components, the later one is returned.
	/// </summary>
	public T GetAgeCompInfo<T>(Age age) where T : EntityDataComponentInfo {
		if( !ageComponentsDict.ContainsKey(age) ) {
			return null;
		}
		List<EntityDataComponentInfo> list = ageComponentsDict[age];
		int length = list.Count;
		while(length-- > 0) {
			if( list[length] is T ) {
				return (T)list[length];
			}
		}
		return null;
	}
	public bool HasAge(Age age) {
		return ageComponentsDict.ContainsKey(age);
	}
	public override string ToString() {
		return ReusableData.FormatString("[{0}]: {1}", GetType(), typeId);
	}
	/// <summary>
	/// Field order here is the wire format, and Deserialise reads the same sequence. Adding or
	/// moving a field means changing both methods and gating the new read on a bundle version.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode(ageComponentsDict, buffer, offset);
		offset = DataEncoder.Encode(category, buffer, offset);
		offset = DataEncoder.EncodeList(baseOffsets, buffer, offset);
		offset = DataEncoder.Encode(doesHeightRequireModulus2, buffer, offset);
		offset = DataEncoder.EncodeList(customEntranceDirections, buffer, offset);
		offset = DataEncoder.Encode(zzz_maxFlags, buffer, offset);
		offset = DataEncoder.Encode(maxAmount, buffer, offset);
		offset = DataEncoder.EncodeList(unitPositions, buffer, offset);
		offset = DataEncoder.EncodeList(requirements, buffer, offset);
		offset = DataEncoder.Encode(isAvailable, buffer, offset);
		offset = DataEncoder.Encode(zzz_unlockEnergyCost, buffer, offset);
		offset = DataEncoder.Encode(zzz_destructionTime1, buffer, offset);
		offset = DataEncoder.Encode(zzz_destructionTime2, buffer, offset);
		// EncodeObj is used for the sub-location, matching the DecodeObj call in Deserialise.
		offset = DataEncoder.EncodeObj(constructionSiteIdleLoc, buffer, offset);
		offset = DataEncoder.EncodeList(constructionSiteWorkerSubLocs, buffer, offset);
		offset = DataEncoder.Encode(zzz_doesRequireLandOwnership, buffer, offset);
		offset = DataEncoder.Encode(territoryOwnershipRequirementType, buffer, offset);
		return base.Serialise(buffer, offset);
	}
	public override int Deserialise(byte[] buffer, int offset) {
		// typeId must already be set before this runs, because it is not read from the buffer yet
		// it chooses which legacy block to skip. Each block reads values into locals that are
		// thrown away, only to move offset past data that older bundles stored ahead of the shared
		// fields.
		if( typeId == BuildingID.Forestry && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.Decode(out List<FloraID> zzz_growableFloraHash, buffer, offset);
			offset = DataEncoder.Decode(out int bundleVersion, buffer, offset);
			offset = DataEncoder.Decode(out int maxDevelopmentPoints, buffer, offset);
		} else if( typeId == BuildingID.Lumberjack_Hut && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.Decode(out int maxDevelopmentPoints, buffer, offset);
		} else if( typeId == BuildingID.Orchard && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.Decode(out float reproductionRate, buffer, offset);
		} else if( typeId == BuildingID.Surface_Mine && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.DecodeList(out List<ResourceCollectorProductionAbility> repeatingItemDepositQueue, buffer, offset);
		} else if( typeId == BuildingID.Shaft_Mine && Game.instance.currentBundleVersion < 1053 ) {
			offset = DataEncoder.Decode(out FloorIntVector2 mineDepthOffset, buffer, offset);
			offset = DataEncoder.DecodeList(out List<FloorIntVector2> digLocations, buffer, offset);
		} else if( typeId == BuildingID.Small_Train_Station && Game.instance.currentBundleVersion < 1068 ) {
			// For a Small_Train_Station bundle at version 700, maxStorage is read (700 ≥ 364) and
			// so is the depth offset (632 ≤ 700 < 1050). At 1049 both still apply; from 1050 only
			// maxStorage does.
			if( Game.instance.currentBundleVersion >= 364 ) {
				offset = DataEncoder.Decode(out int maxStorage, buffer, offset);
			}
			if( Game.instance.currentBundleVersion >= 632 && Game.instance.currentBundleVersion < 1050 ) {
				offset = DataEncoder.Decode(out FloorIntVector2 mineDepthOffset, buffer, offset);
			}
		} else if( typeId == BuildingID.Well && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.DecodeObj(out FloorIntVector2 workerCuri, buffer, offset);
		} else if( typeId == BuildingID.Wheat_Farm && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.Decode(out float reproductionRate, buffer, offset);
		} else if( typeId == BuildingID.Storehouse && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.Decode(out int capacityPerItem, buffer, offset);
			offset = DataEncoder.Decode(out int datumUnits, buffer, offset);
			offset = DataEncoder.DecodeList(out List<ItemStack> itemStackArray, buffer, offset);
			offset = DataEncoder.Decode(out int version, buffer, offset);
		} else if( typeId == BuildingID.Residence && Game.instance.currentBundleVersion < 1068 ) {
			offset = DataEncoder.Decode(out bool supportsAllAges, buffer, offset);
			offset = DataEncoder.Decode(out Dictionary<Age, int> agesSupported, buffer, offset);
		} else if( typeId == BuildingID.Boat_Yard && Game.instance.currentBundleVersion < 1053 ) {
			offset = DataEncoder.DecodeList(out List<BoatYardDockDataInfo> dockInfos, buffer, offset);
			offset = DataEncoder.Decode(out List<BoatID> supportedBoatTypes, buffer, offset);
		} else if( typeId == BuildingID.Fishing_Hut && Game.instance.currentBundleVersion < 1070 ) {
			offset = DataEncoder.Decode(out FloorIntVector2 mineDepthOffset, buffer, offset);
			offset = DataEncoder.Decode(out int maxDevelopmentPoints, buffer, offset);
		} else if( typeId == BuildingID.Harbour || typeId == BuildingID.Harbour_Large ) {
			if( Game.instance.currentBundleVersion < 1070 ) {
				if( Game.instance.currentBundleVersion >= 322 ) {
					offset = DataEncoder.Decode(out int capacity, buffer, offset);
				}
				offset = DataEncoder.DecodeList(out List<ItemStack> colonyShipProvisionItems, buffer, offset);
				if( Game.instance.currentBundleVersion >= 538 ) {
					offset = DataEncoder.Decode(out FloorIntVector2 queueBuoyStartOffset, buffer, offset);
				}
				if( Game.instance.currentBundleVersion >= 548 ) {
					offset = DataEncoder.Decode(out HashSet<BoatID> supportedBoatTypeHash, buffer, offset);
				}
				if( Game.instance.currentBundleVersion >= 555 ) {
					offset = DataEncoder.Decode(out int maxSupportedBoats, buffer, offset);
				}
				if( Game.instance.currentBundleVersion >= 936 ) {
					offset = DataEncoder.Decode(out FloorIntVector2 zzz_queueBuoyCustomSearchOffset, buffer, offset);
				}
			}
		}
		// From here every building type reads the same fields that Serialise writes, in the same
		// order.
		offset = DataEncoder.Decode(out ageComponentsDict, buffer, offset);
		offset = DataEncoder.Decode(out category, buffer, offset);
		offset = DataEncoder.DecodeList(out baseOffsets, buffer, offset);
		offset = DataEncoder.Decode(out doesHeightRequireModulus2, buffer, offset);
		offset = DataEncoder.DecodeList(out customEntranceDirections, buffer, offset);
		offset = DataEncoder.Decode(out zzz_maxFlags, buffer, offset);
		offset = DataEncoder.Decode(out maxAmount, buffer, offset);
		offset = DataEncoder.DecodeList(out unitPositions, buffer, offset);
		offset = DataEncoder.DecodeList(out requirements, buffer, offset);
		offset = DataEncoder.Decode(out isAvailable, buffer, offset);
		// When a gate fails, the field keeps its initialiser value. A bundle below 241, for
		// example, leaves zzz_destructionTime1 at 3 and zzz_destructionTime2 at 5.
		if( Game.instance.currentBundleVersion >= 152 ) {
			offset = DataEncoder.Decode(out zzz_unlockEnergyCost, buffer, offset);
		}
		if( Game.instance.currentBundleVersion >= 241 ) {
			offset = DataEncoder.Decode(out zzz_destructionTime1, buffer, offset);
		}
		if( Game.instance.currentBundleVersion >= 241 ) {
			offset = DataEncoder.Decode(out zzz_destructionTime2, buffer, offset);
		}
		// Both construction-site fields share the 267 gate, so they are either both read or both
		// left at their defaults.
		if( Game.instance.currentBundleVersion >= 267 ) {
			offset = DataEncoder.DecodeObj(out constructionSiteIdleLoc, buffer, offset);
			offset = DataEncoder.DecodeList(out constructionSiteWorkerSubLocs, buffer, offset);
		}
		if( Game.instance.currentBundleVersion >= 1012 ) {
			offset = DataEncoder.Decode(out zzz_doesRequireLandOwnership, buffer, offset);
		}
		// Bundles below 1372 leave territoryOwnershipRequirementType at the enum's default zero
		// value.
		if( Game.instance.currentBundleVersion >= 1372 ) {
			offset = DataEncoder.Decode(out territoryOwnershipRequirementType, buffer, offset);
		}
		return base.Deserialise(buffer, offset); 
	}
}
