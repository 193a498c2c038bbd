/*
 * Evaluates lists of gameplay requirements against a player and, for placement checks, a floor
 * tile layer, and reports why a check failed. The CheckRequirements overloads funnel into one loop
 * that calls CheckRequirement on each entry and stops at the first failure, leaving that failure's
 * reason and often its tile coordinate in a ValidityResult passed by reference. Overloads without
 * that argument use the shared ReusableData.tempValidityResult, so its contents describe only the
 * most recent check. Each Requirement also writes its fields to a byte buffer, reads them back,
 * and renders itself as debug text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using I2.Loc;
using UnityEngine;

/// <summary>
/// A single condition whose type selects the check; targetId, amount and matchIdHash are read
/// differently per type, for example as a BuildingID, TechID or Age, as a minimum count, or as a
/// set of allowed terrain values.
/// </summary>
public class Requirement : ISerialisable
{
	/// <summary>
	/// Matches on type and targetId only, so an entry with any amount counts; returns false for an
	/// empty list.
	/// </summary>
	public static bool DoesHaveRequirement(List<Requirement> requirements, Requirement.Type type, int targetId)
	{
		for (int i = requirements.Count - 1; i >= 0; i--)
		{
			Requirement requirement = requirements[i];
			if (requirement.type == type && requirement.targetId == targetId)
			{
				return true;
			}
		}
		return false;
	}

	public static bool CheckRequirements(Player player, List<Requirement> requirements)
	{
		// Resetting first keeps a reason left by an earlier call from being read as this call's
		// result, since passing checks never write to it.
		ReusableData.tempValidityResult.Reset();
		return Requirement.CheckRequirements(player, requirements, ref ReusableData.tempValidityResult);
	}

	public static bool CheckRequirements(Player player, List<Requirement> requirements, ref ValidityResult validityResult)
	{
		// A null tile layer is passed on, so the list given here should hold only requirement
		// types that read the player alone.
		return Requirement.CheckRequirements(player, null, requirements, ref validityResult);
	}

	public static bool CheckRequirements(Player player, FloorTileLayer floorTileLayer, List<Requirement> requirements)
	{
		ReusableData.tempValidityResult.Reset();
		return Requirement.CheckRequirements(player, floorTileLayer, requirements, ref ReusableData.tempValidityResult);
	}

	public static bool CheckRequirements(Player player, FloorTileLayer floorTileLayer, List<Requirement> requirements, ref ValidityResult validityResult)
	{
		// A null list passes, as does an empty one, since the loop then never runs.
		if (requirements == null)
		{
			return true;
		}
		int count = requirements.Count;
		for (int i = 0; i < count; i++)
		{
			Requirement requirement = requirements[i];
			// Stops at the first failing entry, so validityResult holds that entry's reason and
			// later entries are not evaluated.
			if (!Requirement.CheckRequirement(player, floorTileLayer, requirement, ref validityResult))
			{
				return false;
			}
		}
		return true;
	}

	public static bool CheckRequirement(Player player, FloorTileLayer floorTileLayer, Requirement requirement)
	{
		// Unlike the list overloads, this one does not reset the shared scratch result before
		// checking.
		return Requirement.CheckRequirement(player, floorTileLayer, requirement, ref ReusableData.tempValidityResult);
	}

	public static bool CheckRequirement(Player player, FloorTileLayer floorTileLayer, Requirement requirement, ref ValidityResult validityResult)
	{
		// Player-based cases return without writing validityResult, so a failure there leaves its
		// previous contents in place.
		switch (requirement.type)
		{
		case Requirement.Type.Terrain_Type:
			switch ((Requirement.TerrainType)requirement.targetId)
			{
			case Requirement.TerrainType.LAND:
				if (floorTileLayer.type != FloorTileLayer.Type.LAND)
				{
					validityResult.type = ValidityResultType.Incorrect_Land_Type;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
				// amount picks the water test: 0 and 1 both reject a layer fully below water but
				// report Below_Water or Fully_Below_Water, while any other value also rejects
				// layers that are only partly below water or below fresh water.
				if (requirement.amount == 0)
				{
					if (floorTileLayer.IsFullyBelowWater())
					{
						validityResult.type = ValidityResultType.Below_Water;
						validityResult.coord = floorTileLayer.coord;
						return false;
					}
				}
				else if (requirement.amount == 1)
				{
					if (floorTileLayer.IsFullyBelowWater())
					{
						validityResult.type = ValidityResultType.Fully_Below_Water;
						validityResult.coord = floorTileLayer.coord;
						return false;
					}
				}
				else if (floorTileLayer.IsBelowWater() || floorTileLayer.IsBelowFreshWater())
				{
					validityResult.type = ValidityResultType.Below_Water;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
				return true;
			case Requirement.TerrainType.WATER:
				// Passes for a water layer, or for a land layer that is fully submerged.
				if (floorTileLayer.type != FloorTileLayer.Type.WATER && !floorTileLayer.IsFullyBelowWater())
				{
					validityResult.type = ValidityResultType.Not_Below_Water;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
				return true;
			case Requirement.TerrainType.BOTH:
				return true;
			default:
				// An unrecognised terrain value fails without setting a reason.
				return false;
			}
		case Requirement.Type.Has_Constructed_Buildings:
		{
			// Buildings still under construction are subtracted: with 5 counted and 2 in the
			// construction list, 3 are constructed, which meets an amount of 3.
			int constructedCount = player.buildingCountDict[(BuildingID)requirement.targetId] - player.buildingsConstructionDict[(BuildingID)requirement.targetId].Count;
			return constructedCount >= requirement.amount;
		}
		case Requirement.Type.Occupied_Military_Buildings:
		{
			// Counts only military buildings that have a soldier in them.
			int count = player.militaryBuildingDatas.FindAll((BuildingMilitaryData _data) => _data.hasSoldierOccupied).Count;
			return count >= requirement.amount;
		}
		case Requirement.Type.Land_Type:
			// Both terrain types of the layer must be in matchIdHash; either one missing fails.
			if (!requirement.matchIdHash.Contains((int)floorTileLayer.terrainType1))
			{
				validityResult.type = ValidityResultType.Incorrect_Land_Type;
				return false;
			}
			if (!requirement.matchIdHash.Contains((int)floorTileLayer.terrainType2))
			{
				validityResult.type = ValidityResultType.Incorrect_Land_Type;
				return false;
			}
			// Only an amount of 2 adds the below-water test here.
			if (requirement.amount == 2 && floorTileLayer.IsBelowWater())
			{
				validityResult.type = ValidityResultType.Below_Water;
				validityResult.coord = floorTileLayer.coord;
				return false;
			}
			// Leaving the switch reaches the final return, so a layer passing all Land_Type tests
			// is accepted.
			break;
		case Requirement.Type.Has_Buildings:
			return player.buildingCountDict[(BuildingID)requirement.targetId] >= requirement.amount;
		case Requirement.Type.Road_Count:
			return player.landRoutes.Count >= requirement.amount;
		case Requirement.Type.Has_Sheep_Fields:
		{
			// Sums structures over every sheep farm the player owns, counting down from the last
			// index.
			int buildingIndex = player.buildingsDict[BuildingID.Sheep_Farm].Count;
			int fieldCount = 0;
			while (buildingIndex-- > 0)
			{
				fieldCount += player.buildingsDict[BuildingID.Sheep_Farm][buildingIndex].structuresData.structures.Count;
			}
			return fieldCount >= requirement.amount;
		}
		case Requirement.Type.Has_Forestry_Tiles:
		{
			// Counts priority layers across all forestry buildings; the lumberjack case below does
			// the same for its huts.
			int buildingIndex = player.buildingsDict[BuildingID.Forestry].Count;
			int tileCount = 0;
			while (buildingIndex-- > 0)
			{
				tileCount += player.buildingsDict[BuildingID.Forestry][buildingIndex].priorityLayersData.GetLayers().Count;
			}
			return tileCount >= requirement.amount;
		}
		case Requirement.Type.Has_Lumberjack_Tiles:
		{
			int buildingIndex = player.buildingsDict[BuildingID.Lumberjack_Hut].Count;
			int tileCount = 0;
			while (buildingIndex-- > 0)
			{
				tileCount += player.buildingsDict[BuildingID.Lumberjack_Hut][buildingIndex].priorityLayersData.GetLayers().Count;
			}
			return tileCount >= requirement.amount;
		}
		case Requirement.Type.Known_Players:
			return player.GetKnownRelationshipCount() >= requirement.amount;
		case Requirement.Type.Tech_Researched:
			return player.HasResearchedTech((TechID)requirement.targetId);
		case Requirement.Type.Has_Produced_Item:
			return player.HasProducedItem((ItemID)requirement.targetId);
		case Requirement.Type.Mountain_Mine_Occupier:
		{
			Flora flora = null;
			// The reason is set in advance so that any early miss, such as no mountain-mine
			// occupier, reports misalignment.
			validityResult.type = ValidityResultType.Not_Aligned_With_Mineable_Tile;
			if (floorTileLayer.HasOccupier<Flora>(out flora) && flora.GetInfo().category == Flora.Category.MountainMine)
			{
				MountainNaturalResourceMine mine = flora as MountainNaturalResourceMine;
				if (mine.mineableLayerCoords.Contains(floorTileLayer.coord))
				{
					Age age = (Age)requirement.targetId;
					BuildingProductionMountainMineDataInfo mineInfo = BuildingID.Shaft_Mine.ToInfo()?.GetAgeCompInfo<BuildingProductionMountainMineDataInfo>(age);
					// Passes when targetId gives Age._NONE, when the shaft mine has no info for
					// that age, or when that age's mine can extract this resource; otherwise a
					// higher-level mine is reported.
					if (age == Age._NONE || mineInfo == null || mineInfo.CanMineMineableNaturalResource(mine.naturalResourceTypeId))
					{
						return true;
					}
					validityResult.type = ValidityResultType.Higher_Level_Mine_Required;
				}
				else
				{
					validityResult.type = ValidityResultType.Not_Aligned_With_Mineable_Tile;
				}
			}
			validityResult.coord = floorTileLayer.coord;
			return false;
		}
		case Requirement.Type.Fish:
		{
			// Looks at the top water layer of the parent tile, not the given layer, for water
			// content such as fish.
			FloorTileLayer topWaterLayer = floorTileLayer.parentTile.GetTopWaterLayer();
			if (topWaterLayer.HasEnvironmentOccupier(EntityInfo.Type.WATER_CONTENT))
			{
				return true;
			}
			validityResult.type = ValidityResultType.Not_Aligned_With_Fish;
			return false;
		}
		case Requirement.Type.Has_Military_Space:
			// Both this type and Special_Tile pass unconditionally here.
			return true;
		case Requirement.Type.Flag_Count:
			return player.flags.Count >= requirement.amount;
		case Requirement.Type.Trade_Reputation:
			// Compares the reputation with targetId rather than amount.
			return (int)player.traderData.traderReputation >= requirement.targetId;
		case Requirement.Type.Scenario_Complete:
			return ProjectRomeUser.me.HasCompletedScenario((ScenarioID)requirement.targetId);
		case Requirement.Type.Special_Tile:
			return true;
		case Requirement.Type.Sheep_Field_Slope:
			// Only a slope strictly above the limit fails; a slope equal to it passes, and the
			// same holds for the other field-slope cases.
			if (floorTileLayer.maxSlope > FloorData.maxSheepFieldSlope)
			{
				validityResult.type = ValidityResultType.Too_Steep;
				return false;
			}
			return true;
		case Requirement.Type.Cow_Field_Slope:
			if (floorTileLayer.maxSlope > FloorData.maxCowFieldSlope)
			{
				validityResult.type = ValidityResultType.Too_Steep;
				return false;
			}
			return true;
		case Requirement.Type.Orchard_Field_Slope:
			if (floorTileLayer.maxSlope > FloorData.maxOrchardFieldSlope)
			{
				validityResult.type = ValidityResultType.Too_Steep;
				return false;
			}
			return true;
		case Requirement.Type.Wheat_Field_Slope:
			if (floorTileLayer.maxSlope > FloorData.maxWheatFieldSlope)
			{
				validityResult.type = ValidityResultType.Too_Steep;
				return false;
			}
			return true;
		case Requirement.Type.Is_Xmas:
			return ResourceSingleton<ProjectRomeSettings>.Instance.isXmas;
		case Requirement.Type.Is_Pumpkin_Harvest:
			return ResourceSingleton<ProjectRomeSettings>.Instance.isPumpkinHarvest;
		case Requirement.Type.IsTerrainCategory:
			if (!requirement.matchIdHash.Contains((int)floorTileLayer.fullTerrainCategory))
			{
				validityResult.type = ValidityResultType.Incorrect_Land_Type;
				return false;
			}
			return true;
		case Requirement.Type.OtherOwner:
			// Requires the tile to be owned by someone other than this player; unowned tiles fail.
			if (floorTileLayer.parentTile.owner != player && floorTileLayer.parentTile.owner != null)
			{
				return true;
			}
			validityResult.type = ValidityResultType.Not_In_Other_Players_Territory;
			return false;
		case Requirement.Type.IsNotTerrainCategory:
			if (requirement.matchIdHash.Contains((int)floorTileLayer.fullTerrainCategory))
			{
				validityResult.type = ValidityResultType.Incorrect_Land_Type;
				return false;
			}
			return true;
		case Requirement.Type.MeOrOtherOwner:
			// Any owner passes, this player included; only unowned tiles fail.
			if (floorTileLayer.parentTile.owner != null)
			{
				return true;
			}
			validityResult.type = ValidityResultType.Outside_Territory;
			return false;
		// Types with no case here, such as Temperature or Citizen_Count, always fail.
		default:
			return false;
		}
		return true;
	}

	public static string GetDebugText(List<Requirement> requirements)
	{
		// Joins each entry's text with ", ", for example "Road_Count:0:5, <res>…</res>"; an empty
		// list gives an empty string.
		StringBuilder stringBuilder = new StringBuilder();
		int count = requirements.Count;
		for (int i = 0; i < count; i++)
		{
			Requirement requirement = requirements[i];
			if (i > 0)
			{
				stringBuilder.Append(", ");
			}
			stringBuilder.Append(Requirement.GetDebugText(requirement));
		}
		return stringBuilder.ToString();
	}

	public static string GetDebugText(Requirement requirement)
	{
		switch (requirement.type)
		{
		case Requirement.Type.Tech_Researched:
			// Wrapped in res tags around the tech's name, while the default case prints type,
			// targetId and amount separated by colons.
			return "<res>" + ((TechID)requirement.targetId).ToName() + "</res>";
		case Requirement.Type.Trade_Reputation:
			return "Trader reputation: " + ((TraderReputation)requirement.targetId).ToName();
		default:
			return string.Concat(new string[]
			{
				requirement.type.ToString(),
				":",
				requirement.targetId.ToString(),
				":",
				requirement.amount.ToString()
			});
		}
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// Field order must match Deserialise exactly; type, targetId and compareType are each
		// written as one byte.
		offset = DataEncoder.Encode((byte)this.type, buffer, offset);
		offset = DataEncoder.Encode((byte)this.targetId, buffer, offset);
		offset = DataEncoder.Encode(this.matchIdHash, buffer, offset);
		offset = DataEncoder.Encode(this.amount, buffer, offset);
		offset = DataEncoder.Encode((byte)this.compareType, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		byte typeByte = 0;
		// Each byte is read into a local and then cast back to its enum or int field.
		offset = DataEncoder.Decode(out typeByte, buffer, offset);
		this.type = (Requirement.Type)typeByte;
		byte targetIdByte = 0;
		offset = DataEncoder.Decode(out targetIdByte, buffer, offset);
		this.targetId = targetIdByte;
		offset = DataEncoder.Decode(out this.matchIdHash, buffer, offset);
		offset = DataEncoder.Decode(out this.amount, buffer, offset);
		byte compareTypeByte = 0;
		offset = DataEncoder.Decode(out compareTypeByte, buffer, offset);
		this.compareType = (Requirement.CompareType)compareTypeByte;
		return offset;
	}

	public Requirement.Type type;

	public Requirement.CompareType compareType;

	public int targetId;

	/// <summary>
	/// Set of terrain values used by Land_Type, IsTerrainCategory and IsNotTerrainCategory; the
	/// check casts the layer's enum to int before looking it up.
	/// </summary>
	public HashSet<int> matchIdHash;

	/// <summary>
	/// Minimum count for the counting types, and a mode selector for Terrain_Type and Land_Type.
	/// </summary>
	public int amount;

	public enum Type
	{
		Empty,
		Temperature,
		Terrain_Type,
		Has_Constructed_Buildings,
		Occupied_Military_Buildings,
		Citizen_Count,
		Tech_Researched,
		Owned_Tiles,
		Land_Type,
		Has_Buildings,
		Road_Count,
		Click_Resource_Storage_Icon,
		Has_Sheep_Fields,
		Has_Forestry_Tiles,
		Has_Lumberjack_Tiles,
		Known_Players,
		Has_Produced_Item,
		Game_Over,
		Mountain_Mine_Occupier,
		Fish,
		Has_Military_Space,
		Flag_Count,
		Trade_Reputation,
		Special_Tile,
		Sheep_Field_Slope,
		Cow_Field_Slope,
		Orchard_Field_Slope,
		Wheat_Field_Slope,
		Is_Xmas,
		Is_Pumpkin_Harvest,
		IsTerrainCategory,
		OtherOwner,
		IsNotTerrainCategory,
		MeOrOtherOwner,
		/// <summary>
		/// These explicit values, like all others here, fit in the single byte that Serialise
		/// writes for type.
		/// </summary>
		Scenario_Complete = 200,
		Wait_For_External_Trigger = 255
	}

	public enum TerrainType
	{
		LAND,
		WATER,
		BOTH
	}

	public enum CompareType
	{
		Equal,
		LessThan,
		GreaterThan
	}
}
