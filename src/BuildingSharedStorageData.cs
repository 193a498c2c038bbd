/*
 * Pairs a building with the building on a configured tile offset, as the resource exchange
 * component does, but keeps no requests. After creation it links both sides. Idle units carry
 * unassigned items from this building's incoming storage into the partner's outgoing storage, at
 * most one item per call. When construction finishes, unassigned items in the partner's temporary
 * storage that need a destination are routed and queued for export from this building. Only the
 * partner is saved, as a uid that is resolved after loading.
 */
using System;
using System.Collections.Generic;

public class BuildingSharedStorageData : EntityDataComponent, IBuildingEntityDataComponent, ISerialisable
{
	public Building matchBuilding;

	private int ppMatchBuildingUId;

	public event Action<BuildingResourceExchangeRequest> onRequestsChanged;

	public Building building { get; private set; }

	public BuildingSharedStorageDataInfo GetInfo()
	{
		return GetInfo<BuildingSharedStorageDataInfo>();
	}

	public BuildingSharedStorageData()
	{
		typeId = EntityDataComponent.TypeID.Building_Shared_Storage;
	}

	public override void OnCreation(Entity entity)
	{
		building = entity as Building;
		base.OnCreation(entity);
	}

	public override void OnPostCreation()
	{
		base.OnPostCreation();
		matchBuilding = null;
		// The offset is flipped, then rotated, then added to the main coordinate. An occupant
		// found on that tile becomes the partner and is linked back to this building.
		FloorIntVector2 offsetCoord = GetInfo().offsetCoord;
		Building building = entity as Building;
		if (building.isFlipped)
		{
			offsetCoord.Flip();
		}
		FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(offsetCoord, building.occupierData.rotation);
		FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(building.occupierData.mainBaseLayer.coord + rotatedOffset);
		if (landLayer.HasOccupier(out matchBuilding))
		{
			BuildingSharedStorageData dataComponent = matchBuilding.GetDataComponent<BuildingSharedStorageData>(EntityDataComponent.TypeID.Building_Shared_Storage);
			dataComponent.SetMatchBuilding(building);
		}
		if (landLayer.parentTile.owner != null)
		{
			landLayer.parentTile.owner.CreateSharedStoragePlacedNextToTerritoryNotification(building.ownerData.owner, building);
		}
	}

	public override void OnPostDeserialise(Entity entity)
	{
		building = entity as Building;
		base.OnPostDeserialise(entity);
		matchBuilding = Game.instance.GetEntityByUId<Building>(ppMatchBuildingUId);
	}

	public void SetMatchBuilding(Building building)
	{
		matchBuilding = building;
	}

	public bool OnIdleUnit(Unit unit)
	{
		if (matchBuilding == null || matchBuilding.isDestroyed || matchBuilding.IsUnderConstruction())
		{
			return false;
		}
		if (!matchBuilding.outgoingStorageData.HasRoom())
		{
			return false;
		}
		Building building = entity as Building;
		ReusableData.tempItems.Clear();
		building.incomingStorageData.GetUnassignedItems(ReusableData.tempItems, unit);
		// The loop returns on its first pass, so the unit fetches only the last unassigned item.
		int count = ReusableData.tempItems.Count;
		while (count-- > 0)
		{
			Item item = ReusableData.tempItems[count];
			matchBuilding.outgoingStorageData.AllocateItem(item, true);
			unit.FetchItem(item);
			return true;
		}
		return false;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Writes the partner before the base data; Deserialise reads the uid in the same order,
		// and OnPostDeserialise resolves it.
		offset = DataEncoder.EncodeEntity(matchBuilding, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeEntity(out ppMatchBuildingUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}

	public void OnConstructionComplete()
	{
		// Runs only when the partner exists, is finished and is not destroyed.
		if (matchBuilding != null && !matchBuilding.IsUnderConstruction() && !matchBuilding.isDestroyed)
		{
			List<Item> itemList = ReusableData.GetItemList();
			matchBuilding.temporaryStorageData.GetUnassignedItems(itemList);
			int count = itemList.Count;
			while (count-- > 0)
			{
				Item item = itemList[count];
				// Items are checked from the end of the list. Each one that needs a destination
				// and gets one, with this building's exportBuildingHash passed in, goes onto this
				// building's export queue.
				if (item.NeedsDestination() && item.CalculateDestination(null, building, building.temporaryStorageData.exportBuildingHash))
				{
					building.AddItemToExportQueue(item);
				}
			}
			// The pooled list is handed back through ReusableData.Release.
			ReusableData.Release(itemList);
		}
	}

	public void OnDestructionStart()
	{
	}

	public void OnDestructionComplete()
	{
	}

	public void OnCaptured()
	{
	}
}
