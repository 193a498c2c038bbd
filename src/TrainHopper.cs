/*
 * Train car that carries items. Creating or destroying its render also creates or destroys the
 * render of each stored item. It can search storage for an item to unload. Once the storage
 * component is assigned it subscribes to storage events: each added item raises a train event, and
 * removals are left to the train.
 */
using UnityEngine;
using Newtonsoft.Json;

public class TrainHopper : TrainEntity
{
	public TrainHopperID typeId;

	public override byte byteTypeId {get{return (byte)this.typeId;}set{this.typeId = (TrainHopperID)value;}}
	
	#region Ownership

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	#endregion

	#region Render

	public override bool CreateRender()
	{
		if (base.CreateRender())
		{
			// ReusableData.tempItems is a shared scratch list, so it is cleared before filling,
			// and its contents last only until another caller refills it.
			ReusableData.tempItems.Clear();
			storageData.GetAllStoredItems(ReusableData.tempItems);

			int i = ReusableData.tempItems.Count;
			while(i-->0)
			{
				ReusableData.tempItems[i].CreateRender();
			}
			return true;
		}
		return false;
	}

	public override void DestroyRender()
	{
		base.DestroyRender();
		
		ReusableData.tempItems.Clear();
		storageData.GetAllStoredItems(ReusableData.tempItems);

		int i = ReusableData.tempItems.Count;
		while(i-->0)
		{
			ReusableData.tempItems[i].DestroyRender();
		}
	}
	#endregion

	#region Function

	/// <summary>
	/// Scans the stored items of the requested type from the end. Each item already assigned to a
	/// unit adds one to assignedItemsLeftToUnload, and the first unassigned item met becomes the
	/// result. Example: A (assigned), B (free), C (free) gives C, and the counter rises by 1. The
	/// counter is added to, never reset, so a caller can keep a running total across hoppers.
	/// </summary>
	public bool TryFindItemToUnload(ItemID itemTypeId, out Item item, ref int assignedItemsLeftToUnload)
	{
		item = null;
		ReusableData.tempItems.Clear();
		this.storageData.GetAllStoredItems(ReusableData.tempItems);
		int i = ReusableData.tempItems.Count;
		while(i-->0)
		{
			Item loopItem = ReusableData.tempItems[i];
			if(loopItem.typeId == itemTypeId)
			{
				if(loopItem.assignedUnit != null)
				{
					assignedItemsLeftToUnload ++;
				}

				if(item == null && loopItem.assignedUnit == null)
				{
					item = loopItem;
				}
			}
		}

		return item != null;
	}

	#endregion

	#region Storage

	protected virtual void StorageData_onAddItem(EntityStorageData storageData, Item item)
	{
		this.AddTrainItemAddedToStorageEvent(item, item.currentStorageLocation);
	}


	protected virtual void StorageData_onRemoveItem(EntityStorageData storageData, Item item, bool wasFull)
	{
		// done by train
	}
	#endregion

	#region Data

	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		base.AssignDataComponent(dataComp);
		if(dataComp.typeId == EntityDataComponent.TypeID.Storage)
		{
			// Subscribing here, when the storage component is assigned, means the handlers are
			// attached only if this car has storage.
			this.storageData.onAddItem += StorageData_onAddItem;
			this.storageData.onRemoveItem += StorageData_onRemoveItem;
		}
	}
	#endregion

	#region Update

	public void CustomUpdate(float speed)
	{
		this.trainLocomotorData.CustomUpdate(speed);
	}

	public override void ReachDestination()
	{
		// nothing to do here
	}
	#endregion

	#region Serialisation

	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}
	#endregion
}
