/*
 * Tracks one candidate layer for farm placement. Process tries sheep farm, orchard, cow farm and
 * wheat farm in that order, each only while its current count is below its limit. The first spec
 * whose TryAllocateBuilding succeeds is added to the logic data and returns RESERVED. Failed sheep
 * and orchard attempts store the spec's limitedReason, which can stop later tries of that type and
 * decides when the target should be removed. The layer is serialised as a reference and resolved
 * in OnPostDeserialise.
 */
using System.Collections.Generic;

public class AI2PotentialFarmTarget : ObjectCacheItem, ISerialisable
{
	public enum ProcessResult
	{
		RESERVED,
		DEFERRED,
		SHOULD_REMOVE,
	}

	/// <summary>
	/// Null after Deserialise until OnPostDeserialise resolves ppLayerRef.
	/// </summary>
	public FloorTileLayer layer;
	private FloorTileLayerRef ppLayerRef;
	private Player player;

	/// <summary>
	/// Only sheep and orchard are tracked. _Unset means that type has not failed yet, and
	/// _AnythingElse means it is no longer tried.
	/// </summary>
	private Dictionary<AI2BuildingPlacementSpec.Type, AI2BuildingPlacementSpec.LimitedReason> limitedReasonDict = new Dictionary<AI2BuildingPlacementSpec.Type, AI2BuildingPlacementSpec.LimitedReason>(AI2BuildingPlacementSpecTypeComparer.instance)
	{
		{ AI2BuildingPlacementSpec.Type.Sheep_Farm, AI2BuildingPlacementSpec.LimitedReason._Unset },
		{ AI2BuildingPlacementSpec.Type.Orchard, AI2BuildingPlacementSpec.LimitedReason._Unset },
	};

	/// <summary>
	/// Counts allocation attempts per type. Here it is only incremented and serialised.
	/// </summary>
	public Dictionary<AI2BuildingPlacementSpec.Type, int> processCountDict = new Dictionary<AI2BuildingPlacementSpec.Type, int>(AI2BuildingPlacementSpecTypeComparer.instance)
	{
		{ AI2BuildingPlacementSpec.Type.Sheep_Farm, 0 },
		{ AI2BuildingPlacementSpec.Type.Orchard, 0 },
		// we don't limit based on these because they're free, they don't cost resources, and it always makes sense to use them
		{ AI2BuildingPlacementSpec.Type.Cow_Farm , 0},
		{ AI2BuildingPlacementSpec.Type.Wheat_Farm , 0},
	};

	public void OnCreation(Player player, FloorTileLayer layer)
	{
		this.player = player;
		this.layer = layer;
	}
	public void OnPostDeserialise(Player player)
	{
		this.player = player;
		layer = ppLayerRef.GetLayer();
	}

	/// <summary>
	/// Both dictionaries must hold entries for all four types; a missing key makes the Dictionary
	/// indexer throw KeyNotFoundException.
	/// </summary>
	public AI2PotentialFarmTarget.ProcessResult Process(AI2LogicData logicData, Dictionary<AI2BuildingPlacementSpec.Type, int> currentFarmSpecCountDict, Dictionary<AI2BuildingPlacementSpec.Type, int> currentFarmLimitDict)
	{
		// sheep ===
		if (limitedReasonDict[AI2BuildingPlacementSpec.Type.Sheep_Farm] != AI2BuildingPlacementSpec.LimitedReason._AnythingElse)
		{
			var currentSheepFarmSpecCount = currentFarmSpecCountDict[AI2BuildingPlacementSpec.Type.Sheep_Farm];
			var farmSpecLimit = currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Sheep_Farm];
			if (currentSheepFarmSpecCount < farmSpecLimit)
			{
				processCountDict[AI2BuildingPlacementSpec.Type.Sheep_Farm]++;
				var spec = new AI2SheepFarmPlacementSpec();
				spec.OnCreation(player, layer.coord);
				if (spec.TryAllocateBuilding())
				{
					logicData.AddBuildingPlacementSpec(spec);
					spec.VerifyAsKeeping();
					return AI2PotentialFarmTarget.ProcessResult.RESERVED;
				}
				else
				{
					// The stored reason decides both whether sheep is tried again and the
					// allLimited result below.
					limitedReasonDict[AI2BuildingPlacementSpec.Type.Sheep_Farm] = spec.limitedReason;
				}
			}
		}

		// orchard ===
		if (limitedReasonDict[AI2BuildingPlacementSpec.Type.Orchard] != AI2BuildingPlacementSpec.LimitedReason._AnythingElse)
		{
			var currentOrchardSpecCount = currentFarmSpecCountDict[AI2BuildingPlacementSpec.Type.Orchard];
			var farmSpecLimit = currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Orchard];
			if (currentOrchardSpecCount < farmSpecLimit)
			{
				processCountDict[AI2BuildingPlacementSpec.Type.Orchard]++;
				var spec = new AI2OrchardPlacementSpec();
				spec.OnCreation(player, layer.coord);
				if (spec.TryAllocateBuilding())
				{
					logicData.AddBuildingPlacementSpec(spec);
					spec.VerifyAsKeeping();
					return AI2PotentialFarmTarget.ProcessResult.RESERVED;
				}
				else
				{
					limitedReasonDict[AI2BuildingPlacementSpec.Type.Orchard] = spec.limitedReason;
				}
			}
		}

		// cow
		{
			var farmSpecLimit = currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Cow_Farm];
			var currentCowFarmCount = currentFarmSpecCountDict[AI2BuildingPlacementSpec.Type.Cow_Farm];
			if (currentCowFarmCount < farmSpecLimit)
			{
				processCountDict[AI2BuildingPlacementSpec.Type.Cow_Farm]++;
				var spec = new AI2CowFarmPlacementSpec();
				spec.OnCreation(player, layer.coord);
				if (spec.TryAllocateBuilding())
				{
					logicData.AddBuildingPlacementSpec(spec);
					spec.VerifyAsKeeping();
					return AI2PotentialFarmTarget.ProcessResult.RESERVED;
				}
			}
		}

		// wheat
		{
			var farmSpecLimit = currentFarmLimitDict[AI2BuildingPlacementSpec.Type.Wheat_Farm];
			var currentWheatFarmCount = currentFarmSpecCountDict[AI2BuildingPlacementSpec.Type.Wheat_Farm];
			if (currentWheatFarmCount < farmSpecLimit)
			{
				processCountDict[AI2BuildingPlacementSpec.Type.Wheat_Farm]++;
				var spec = new AI2WheatFarmPlacementSpec();
				spec.OnCreation(player, layer.coord);
				if (spec.TryAllocateBuilding())
				{
					logicData.AddBuildingPlacementSpec(spec);
					spec.VerifyAsKeeping();
					return AI2PotentialFarmTarget.ProcessResult.RESERVED;
				}
			}
		}

		var allLimited = true;
		foreach (var kvp in this.limitedReasonDict)
		{
			// Removal requires both sheep and orchard to hold a reason other than _Unset and
			// _AnythingElse. Example: sheep limited with orchard still _Unset gives DEFERRED.
			if (kvp.Value == AI2BuildingPlacementSpec.LimitedReason._Unset ||
				kvp.Value == AI2BuildingPlacementSpec.LimitedReason._AnythingElse)
			{
				allLimited = false;
				break;
			}
		}
		if (allLimited)
		{
			// after enough checks, if all of our spaces are fully dedicated to being limited in some way
			// then this instance is probably not necessary
			return AI2PotentialFarmTarget.ProcessResult.SHOULD_REMOVE;
		}

		return AI2PotentialFarmTarget.ProcessResult.DEFERRED;
	}
	private void Reset()
	{

	}
	/// <summary>
	/// Only the player is dropped; layer and both dictionaries keep their values.
	/// </summary>
	public override void Release()
	{
		Reset();
		player = null;
		base.Release();
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeFloorTileLayer(layer, buffer, offset);
		offset = DataEncoder.Encode(processCountDict, buffer, offset);
		offset = DataEncoder.Encode(limitedReasonDict, buffer, offset);
		return offset;
	}
	/// <summary>
	/// Reads in the order Serialise writes, replacing both dictionaries with the decoded ones.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeFloorTileLayer(out ppLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out processCountDict, buffer, offset);
		offset = DataEncoder.Decode(out limitedReasonDict, buffer, offset);
		return offset;
	}
}
