/*
 * Fills a building's remaining structure allowance by placing fields automatically. Only the first
 * allowance is consulted. For sheep, cow or orchard fields, the code repeatedly searches for the
 * nearest suitable empty layer and creates a structure there, owned by the building's owner and
 * linked to the building. This continues until the free slots are used up or no layer is found. AI
 * owners pass their reserved coordinates so those tiles are excluded from the search.
 */
using System;
using System.Collections.Generic;

public class AutoDrawStructuresUserCommand : UserCommand
{
	private int buildingUId;

	public override byte byteTypeId
	{
		get
		{
			return 81;
		}
		set
		{
		}
	}

	public AutoDrawStructuresUserCommand()
	{
	}

	public AutoDrawStructuresUserCommand(Building building)
	{
		this.buildingUId = building.uid;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		// Fails only when the building is missing or has no structures data; every later path
		// returns true, even when nothing is placed.
		if (((entityByUId != null) ? entityByUId.structuresData : null) == null)
		{
			return false;
		}
		BuildingStructuresDataInfo info = entityByUId.structuresData.GetInfo();
		// Only allowance 0 is read, so the allowance list must be non-empty.
		StructureID structureTypeId = info.structureAllowances[0].structureTypeId;
		// Free slots are computed once from the current count. Example: an allowance of 4 with 1
		// existing structure gives 3, so at most three fields are placed; a result of 0 or less
		// places none.
		int freeSlots = info.structureAllowances[0].amount - entityByUId.structuresData.structures.Count;
		FloorTileLayer closestLayer = null;
		if (structureTypeId == StructureID.Sheep_Field)
		{
			// Post-decrement runs the body exactly freeSlots times when it is positive.
			while (freeSlots-- > 0)
			{
				closestLayer = null;
				HashSet<FloorIntVector2> coordsToIgnore = null;
				// Only AI owners supply reserved coordinates; for other owners the ignore set
				// stays null.
				if (entityByUId.ownerData.owner.ai != null)
				{
					coordsToIgnore = entityByUId.ownerData.owner.ai.GetReservedCoords();
				}
				HashSet<TerrainCategory> wantedTerrainCategories = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance);
				wantedTerrainCategories.Clear();
				// Wanted terrain categories come from the IsTerrainCategory requirement of the
				// sheep field's first base offset; without one, the set stays empty.
				Requirement requirement = StructureID.Sheep_Field.ToInfo().baseOffsets[0].requirements.Find((Requirement _req) => _req.type == Requirement.Type.IsTerrainCategory);
				if (requirement != null)
				{
					foreach (int categoryId in requirement.matchIdHash)
					{
						wantedTerrainCategories.Add((TerrainCategory)categoryId);
					}
				}
				// The search starts from the entry structure's main base layer, and closestLayer
				// is filled by reference.
				FloorTileLayerPathfinder.CalculateNearestEmptySheepFieldLayer(entityByUId.ownerData.owner, entityByUId, entityByUId.structuresData.entryStructure.occupierData.mainBaseLayer, wantedTerrainCategories, 20, ref closestLayer, coordsToIgnore, null);
				// When no layer is found, the loop ends early and the remaining slots stay
				// unfilled.
				if (closestLayer == null)
				{
					break;
				}
				Game.instance.CreateStructure(structureTypeId, closestLayer, FloorIntVector2.DEFAULT_ROTATION, entityByUId.ownerData.owner, entityByUId);
			}
		}
		else if (structureTypeId == StructureID.Cow_Field)
		{
			while (freeSlots-- > 0)
			{
				closestLayer = null;
				HashSet<FloorIntVector2> coordsToIgnore2 = null;
				if (entityByUId.ownerData.owner.ai != null)
				{
					// Unlike the sheep branch, reserved coordinates here are requested for this
					// building's type id.
					coordsToIgnore2 = entityByUId.ownerData.owner.ai.GetReservedCoords(entityByUId.typeId);
				}
				// Cow fields take no terrain set; they use the same starting layer and the value
				// 20 as sheep fields.
				FloorTileLayerPathfinder.CalculateNearestEmptyCowFieldLayer(entityByUId.ownerData.owner, entityByUId, entityByUId.structuresData.entryStructure.occupierData.mainBaseLayer, 20, ref closestLayer, coordsToIgnore2, null);
				if (closestLayer == null)
				{
					break;
				}
				Game.instance.CreateStructure(structureTypeId, closestLayer, FloorIntVector2.DEFAULT_ROTATION, entityByUId.ownerData.owner, entityByUId);
			}
		}
		else if (structureTypeId == StructureID.Orchard_Field)
		{
			while (freeSlots-- > 0)
			{
				closestLayer = null;
				HashSet<FloorIntVector2> coordsToIgnore3 = null;
				if (entityByUId.ownerData.owner.ai != null)
				{
					coordsToIgnore3 = entityByUId.ownerData.owner.ai.GetReservedCoords(entityByUId.typeId);
				}
				// Orchards search from the building's main entrance layer instead of the entry
				// structure.
				FloorTileLayerPathfinder.TryBuildOrchardFieldClosestTo(entityByUId.ownerData.owner, entityByUId, StructureID.Orchard_Field, entityByUId.occupierData.GetMainEntranceLayer(), 20, ref closestLayer, coordsToIgnore3, null);
				if (closestLayer == null)
				{
					break;
				}
				Game.instance.CreateStructure(structureTypeId, closestLayer, FloorIntVector2.DEFAULT_ROTATION, entityByUId.ownerData.owner, entityByUId);
			}
		}
		// Any other structure type falls through to here and places nothing.
		return true;
	}

	public override FloorTileLayer GetFocusLayer()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		return entityByUId?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int>("{0} - buildingUId: {1}", base.ToString(), this.buildingUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset		= DataEncoder.Encode(this.buildingUId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset	= DataEncoder.Decode(out this.buildingUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
