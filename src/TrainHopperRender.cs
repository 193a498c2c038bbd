/*
 * Shows a train hopper's stored items by parenting each item's render under the hopper's item
 * holder at its storage slot position. On creation it places every item already stored and squares
 * their rotations. A live item-added event places just that one item and keeps its current
 * rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainHopperRender : TrainEntityRender
{
	public Transform itemTransformHolder;

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);

		// The temp list is shared through ReusableData, so it is cleared before being filled.
		ReusableData.tempItems.Clear();
		((TrainHopper)entity).storageData.GetAllStoredItems(ReusableData.tempItems);
		UpdateItems(ReusableData.tempItems);

		// Base OnCreation already placed the hopper; this places it again after the items have
		// been attached.
		InstantRefresh();
	}

	public override bool ProcessEvent(EntityEvent entityEvent)
	{
		if (!base.ProcessEvent(entityEvent))
		{
			switch ((entityEvent).type)
			{
				case EntityEvent.Type.TrainItemAddedToStorage:
					UpdateItem((( TrainItemAddedToStorageEvent)entityEvent).item, ((TrainItemAddedToStorageEvent)entityEvent).itemStorageLocation, true);
					return true;
			}
		}
		return false;
	}

	public static void ResolveItem(TrainHopperRender trainHopperRender, EntityRender itemRender, ItemStorageLocation itemStorageLocation, bool isLiveAdd)
    {
		itemRender.transform.SetParent(trainHopperRender.itemTransformHolder);
		// The storage slot becomes a local offset inside the item holder.
		itemRender.transform.localPosition = ItemRender.GetStoragePosition(itemStorageLocation, false, Space.Self, itemRender.entity as Item);
		
		// Only non-live placements have their rotation snapped; a live add keeps its rotation.
		if (!isLiveAdd)
        {
			Vector3 newEuler = itemRender.transform.localRotation.eulerAngles;
			newEuler.x = 0;
			// Rounds yaw to the nearest multiple of 90 and clears tilt; for example, 130 gives a
			// remainder of 40 and becomes 90, while 150 gives 60 and becomes 180.
			float modY = newEuler.y % 90;
			if (modY < 45)
			{
				newEuler.y -= modY;
			}
			else
			{
				newEuler.y += (90 - modY);
			}
			newEuler.z = 0;

			itemRender.transform.localRotation = Quaternion.Euler(newEuler);
		}
	}

	/// <summary>
	/// Maps points through the item holder, so storage positions are read in the holder's space.
	/// </summary>
	public override Vector3 GetTransformPoint(Vector3 pos)
    {
		return itemTransformHolder.TransformPoint(pos);
    }

	private void UpdateItems(List<Item> dirtyItems)
    {
		for (int i = 0, a = dirtyItems.Count; i < a; i++)
		{
			UpdateItem(dirtyItems[i], dirtyItems[i].currentStorageLocation, false);
		}
	}

	private void UpdateItem(Item item, ItemStorageLocation storageLocation, bool isLiveAdd)
    {
		// Items that are null or have no render are skipped.
		EntityRender itemRender = (item != null) ? item.GetRender() : null;
		if (itemRender == null)
        {
			return;
        }
		ResolveItem(this, itemRender, storageLocation, isLiveAdd);
	}
}
