/*
 * Tracks one storage cell of an entity: the items already in it, the items still on their way to
 * it, and which numbered slots they hold. Slot ids run from 0 to capacity minus one, in levels of
 * slotsPerLevel. ExpectItem reserves a slot and records the incoming item in destinedItems and
 * destinedItemUIdDict. AddItem then moves that item into storedItems and storedItemUIdDict, and
 * RemoveItem frees its slot and moves the items above it down one level. occupiedSlots and
 * nextAvailableSlotId are updated from the two slot dictionaries after each change. After
 * Deserialise, OnPostDeserialise must run to turn the saved uids back into items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serialise and Deserialise read and write the same fields in the same order, and the reads for
/// later fields depend on the save's bundle version.
/// </summary>
public class StorageBlock : ISerialisable
{
    /// <summary>
    /// Default number of slots per level, used by OnPostDeserialise when a save held no
    /// slotsPerLevel or capacity; with height 3 it gives a capacity of 12.
    /// </summary>
    private const int SLOTS = 4;

    /// <summary>
    /// Owning storage; it supplies the entity for GetLayer, the owner for destroying items and the
    /// uid for GetRef, and it is told when an item is un-expected.
    /// </summary>
    public EntityStorageData entityStorage;

    #region Data
		public int id;
		/// <summary>
		/// Offset of this block on its entity, mirrored by Flip when the entity is flipped;
		/// GetLayer uses it for buildings and boats.
		/// </summary>
		public FloorIntVector2 coord;
		public int rotationInt;

		public List<Item> storedItems = new List<Item>();
		/// <summary>
		/// -1 marks the count as unknown, and OnPostDeserialise replaces it with the list count.
		/// The search and count loops walk only the first storedItemAmount entries, not the whole
		/// list.
		/// </summary>
		public int storedItemAmount = -1;

		public List<Item> destinedItems = new List<Item>();
		/// <summary>
		/// Same -1 rule as storedItemAmount, applied to destinedItems.
		/// </summary>
		public int destinedItemAmount = -1;

		public int height;
		public float slotOffset;
		public float heightOffset;
		public FloorVector2 centreOffset;
		public ItemID restrictedItemTypeId;

		// Runtime...
		private int[] ppStoredItemUIds;
		/// <summary>
		/// Both pp arrays hold item uids read by Deserialise; OnPostDeserialise resolves them
		/// through Game.instance.GetEntityByUId and skips uids that have no item.
		/// </summary>
		private int[] ppDestinedItemUIds;
		/// <summary>
		/// Items per shelf level. With 4, slot 9 sits on level 2, so RemoveItem finds the item
		/// above a slot by adding 4.
		/// </summary>
		private int slotsPerLevel;
		/// <summary>
		/// Always slotsPerLevel times height; valid slot ids are 0 to capacity minus one.
		/// </summary>
		public int capacity;
		/// <summary>
		/// Union of slots reserved for incoming items and slots holding stored items;
		/// RecalculateNextAvailableSlot scans it.
		/// </summary>
		public HashSet<int> occupiedSlots = new HashSet<int>();
		/// <summary>
		/// Lowest free slot id, or -1 when every slot is taken; IsFull tests for -1.
		/// </summary>
		public int nextAvailableSlotId;
	#endregion
    
    /// <summary>
    /// Cached by GetLayer for buildings, flags and orchard fields only.
    /// </summary>
    private FloorTileLayer myLayer;

  
  // slotId => item uid
	public Dictionary<int, int> storedItemUIdDict = new Dictionary<int, int>();
	/// <summary>
	/// Slot id to uid of the item on its way into that slot.
	/// </summary>
	public Dictionary<int, int> destinedItemUIdDict = new Dictionary<int, int>();

	/// <summary>
	/// -1 means no mark. AddItem sets it when the arriving item's slot already had a stored entry;
	/// the next RemoveItem then keeps that slot's dictionary entry and resets the mark to -1.
	/// </summary>
	private int tempExistingItemUId = -1;

    // For positions...
    public static Dictionary<FloorIntVector2, List<int>[]> preferredSlotIds = new Dictionary<FloorIntVector2, List<int>[]>(FloorIntVector2IDComparer.instance)
    {
        {
            FloorIntVector2.EAST, new List<int>[]
            {
                new List<int> { 0, 1 },
                new List<int> { 0, 1 },
                new List<int> { 3, 2 },
                new List<int> { 3, 2 }
            }
        },
        {
            FloorIntVector2.WEST, new List<int>[]
            {
                new List<int> { 1, 0 },
                new List<int> { 1, 0 },
                new List<int> { 2, 3 },
                new List<int> { 2, 3 }
            }
        },
        {
            FloorIntVector2.NORTH, new List<int>[]
            {
                new List<int> { 3, 0 },
                new List<int> { 2, 1 },
                new List<int> { 2, 1 },
                new List<int> { 3, 0 }
            }
        },
        {
            FloorIntVector2.SOUTH, new List<int>[]
            {
                new List<int> { 0, 3 },
                new List<int> { 1, 2 },
                new List<int> { 1, 2 },
                new List<int> { 0, 3 }
            }
        },
    };


    #region initialize

    /// <summary>
    /// Sets up a fresh block from a StorageOffset, mirroring coord and centreOffset when isFlipped.
    /// For example, 4 slots per level and height 2 give capacity 8 with slot ids 0 to 7. Both
    /// counts start at 0 rather than at the -1 unknown marker.
    /// </summary>
    public void OnCreation(EntityStorageData entityStorage, int id, StorageOffset storageOffset, bool isFlipped, int rotationInt)
    {
        this.entityStorage = entityStorage;

        this.id = id;

        restrictedItemTypeId = storageOffset.restrictedItemTypeId;

        coord = storageOffset.coord;
        if (isFlipped)
        {
            coord.Flip();
        }

        this.rotationInt = rotationInt;

        height = storageOffset.height;

        centreOffset = storageOffset.centreOffset;
        if (isFlipped)
        {
            centreOffset.Flip();
        }

        slotOffset = storageOffset.slotOffset;
        heightOffset = storageOffset.heightOffset;


        slotsPerLevel = storageOffset.shelfItemSlotCount;
        capacity = slotsPerLevel * height;
        nextAvailableSlotId = 0;
		storedItemAmount = 0;
		destinedItemAmount = 0;
    }


    /// <summary>
    /// Must run after Deserialise, once items can be looked up by uid, to rebuild storedItems and
    /// destinedItems from the saved uid arrays.
    /// </summary>
    public void OnPostDeserialise()
    {
        // Saves read without slotsPerLevel or capacity leave them at 0, so both fall back to
        // SLOTS.
        if(capacity == 0)
        {
            capacity = SLOTS * height;
        }
        if (slotsPerLevel == 0)
        {
            slotsPerLevel = SLOTS;
        }

        storedItems.Clear();
		// A uid with no item is skipped and subtracted from storedItemAmount, unless that count is
		// -1, in which case it is set to the final list count after the loop.
		for (int i = 0, count = ppStoredItemUIds.Length; i < count; i++)
		{
			Item item = Game.instance.GetEntityByUId<Item>(ppStoredItemUIds[i]);
			if (item == null)
			{
				if(storedItemAmount > -1)
					storedItemAmount--;
				continue;
			}

			// Deserialise reads occupiedSlots only from bundle version 268 on, so for older saves
			// the set is rebuilt from each stored item's current slot.
			if (Game.instance.currentBundleVersion < 268)
				occupiedSlots.Add(item.currentStorageLocation.slotId);

			storedItems.Add(item);
		}
		if (storedItemAmount == -1)
			storedItemAmount = storedItems.Count;

		destinedItems.Clear();
		if (entityStorage.entity.uid == 3420)
		{
			Debug.Log(
					"OnpostDes           [" + entityStorage + ":" + id + "] - ppDestinedItemUIds:" + ArrayExtensions.PrintInlineList(ppDestinedItemUIds)
				);
		}
		for (int i = 0, count = ppDestinedItemUIds.Length; i < count; i++)
		{
			Item item = Game.instance.GetEntityByUId<Item>(ppDestinedItemUIds[i]);

			if (item == null)
			{
				Debug.Log("UHOH no item at " + this + " ppDestinedItemUId:" + ppDestinedItemUIds[i]);
				if(destinedItemAmount > -1)
					destinedItemAmount--;
				continue;
			}

			// Destined items with no destination location mark no slot here.
			if (Game.instance.currentBundleVersion < 268 && item.destinationStorageLocation != null)
				occupiedSlots.Add(item.destinationStorageLocation.slotId);

			destinedItems.Add(item);
		}
		if (destinedItemAmount == -1)
			destinedItemAmount = destinedItems.Count;
	}

	/// <summary>
	/// Recomputes capacity from the new height, e.g. 4 per level and height 3 give 12.
	/// occupiedSlots and nextAvailableSlotId are not recalculated here.
	/// </summary>
	public void SetCapacity(int newHeight)
	{
		height = newHeight;
		capacity = slotsPerLevel * height;
	}
	#endregion

	/// <summary>
	/// Destroys every stored item with redemand on, tells each destined item that this destination
	/// is gone, then empties all lists, dictionaries, counts and occupied slots.
	/// </summary>
	public void ClearItems(Player owner)
	{
        int i = storedItems.Count;
		while (i-- > 0)
		{
			Game.instance.DestroyItem(owner, storedItems[i], shouldRedemand: true);
		}
        i = destinedItems.Count;
		while (i-- > 0)
			destinedItems[i].OnDestinationInvalidated(this);

		storedItemUIdDict.Clear();
        storedItems.Clear();

		destinedItemUIdDict.Clear();
		destinedItems.Clear();

        storedItemAmount = 0;
        destinedItemAmount = 0;

        occupiedSlots.Clear();

        // With every slot free, this sets nextAvailableSlotId to 0, or to -1 if capacity is 0.
        RecalculateNextAvailableSlot();
	}

    /// <summary>
    /// Takes over another block's contents: the lists, slot set and dictionaries are copied, so
    /// later changes on one block don't show in the other. Each item's storage location is then
    /// pointed at this block, and destined items headed to a building are moved to this entity as a
    /// Building.
    /// </summary>
    public void CarryOver(StorageBlock otherStorageBlock)
    {
        storedItems = new List<Item>(otherStorageBlock.storedItems);
        // i starts at the list count and the loop counts down to index 0.
        int i = storedItemAmount = storedItems.Count;
        while(i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.currentStorageLocation != null)
            {
                storedItem.currentStorageLocation.storageBlock = this;
            }
        }
        storedItemAmount = storedItems.Count;

        destinedItems = new List<Item>(otherStorageBlock.destinedItems);
        i = destinedItemAmount = destinedItems.Count;
        while (i-- > 0)
        {
            Item destinedItem = destinedItems[i];
            if (destinedItem.destinationBuilding != null)
            {
                destinedItem.CarryOverDestinationBuilding(entityStorage.entity as Building);
            }
            if (destinedItem.destinationStorageLocation != null)
            {
                destinedItem.destinationStorageLocation.storageBlock = this;
            }
        }

        // occupiedSlots is copied but nextAvailableSlotId is not recalculated here.
        occupiedSlots = new HashSet<int>(otherStorageBlock.occupiedSlots);
		destinedItemUIdDict = new Dictionary<int, int>(otherStorageBlock.destinedItemUIdDict);
		storedItemUIdDict = new Dictionary<int, int>(otherStorageBlock.storedItemUIdDict);
    }

    /// <summary>
    /// Clears only the lists and occupied slots of this block; its counts, slot dictionaries and
    /// nextAvailableSlotId stay as they were.
    /// </summary>
    public void EmptyPostCarryingOver()
    {
        storedItems.Clear();
        destinedItems.Clear();
        occupiedSlots.Clear();
    }

	public FloorTileLayer GetLayer()
	{
		// Calculate it if we need to.
		if (myLayer == null)
		{
			// Buildings, flags and orchard fields store their layer in myLayer. Boats and trains
			// return a layer computed on every call without caching it. Any other type, or a
			// structure that isn't an orchard field, gets null.
			switch (entityStorage.entity.type)
			{
				case EntityInfo.Type.BUILDING:
					myLayer = entityStorage.entity.occupierData.GetAdditionalLayerByOffset(coord);
					break;
				case EntityInfo.Type.FLAG:
					myLayer = entityStorage.entity.occupierData.mainBaseLayer;
					break;
				case EntityInfo.Type.BOAT:
					BoatLocomotorData boatLocomotorData = (entityStorage.entity as Boat).boatLocomotorData;
					// The land layer at the boat's current layer coord plus this block's coord,
					// rotated by the reverse of the boat's direction.
					return Game.instance.floorData.GetLandLayer(boatLocomotorData.currentLayer.coord + FloorIntVector2.Rotate(this.coord, FloorIntVector2.Reverse(boatLocomotorData.direction)));
				case EntityInfo.Type.TRAIN_HOPPER:
					return (entityStorage.entity as TrainHopper).trainLocomotorData.currentTrackSubLoc.track.occupierData.mainBaseLayer;
				case EntityInfo.Type.TRAIN_ENGINE:
					return (entityStorage.entity as TrainEngine).trainLocomotorData.currentTrackSubLoc.track.occupierData.mainBaseLayer;
				case EntityInfo.Type.STRUCTURE:
					if (entityStorage.entity.Is(StructureID.Orchard_Field))
					{
						myLayer = entityStorage.entity.occupierData.mainBaseLayer;
					}
					break;
			}
		}
		return myLayer;
	}

    #region slots

    /// <summary>
    /// Picks the lowest id from 0 to capacity minus one that is not in occupiedSlots. With occupied
    /// {0, 1, 3} and capacity 4 it gives 2; with all four taken, or capacity 0, it gives -1.
    /// </summary>
    private void RecalculateNextAvailableSlot()
    {
        for (int i = 0; i < capacity; i++)
        {
            if (!occupiedSlots.Contains(i))
            {
                nextAvailableSlotId = i;
                return;
            }
        }
        nextAvailableSlotId = -1;
    }
    #endregion

    /// <summary>
    /// Reserves the lowest free slot for the incoming item.
    /// </summary>
    public ItemStorageLocation ExpectItem(Item item, Item replaceItem)
		{
			return ExpectItem(item, replaceItem, nextAvailableSlotId);
		}
		/// <summary>
		/// If the item is already destined here, it returns the item's next or destination location
		/// on this block, or null, without changing any count. Otherwise the item is added to
		/// destinedItems and counted.
		/// </summary>
		public ItemStorageLocation ExpectItem(Item item, Item replaceItem, int slotId)
		{
			if (destinedItems.Contains(item))
            {
                Debug.Log(ReusableData.FormatString("[{0}]Already expecting this item!! should happen!! item:{1} this:{2}", Game.instance.gameTick, item, this));
				Debug.Log(ReusableData.FormatString("---item.nextStorageLocation:{0}", item.nextStorageLocation != null ? item.nextStorageLocation.ToString() : "-"));

                if (item.nextStorageLocation != null && item.nextStorageLocation.storageBlock == this)
                    return item.nextStorageLocation;
                else if (item.destinationStorageLocation != null && item.destinationStorageLocation.storageBlock == this)
                    return item.destinationStorageLocation;
				else
					return null;
            }
            else
            {
                destinedItems.Add(item);
                destinedItemAmount++;

            }
			// With a replaceItem, the replaced item's current location is returned and no new slot
			// is reserved or recorded in destinedItemUIdDict, though the item is still counted as
			// destined.
			if (replaceItem != null)
            {
                return replaceItem.currentStorageLocation;
            }

            ItemStorageLocation itemStorageLocation = new ItemStorageLocation();
            itemStorageLocation.OnCreation(this, slotId);

			
			// Records the uid under the slot and marks the slot taken, so the next ExpectItem
			// without a slot id moves on to the next free one.
			destinedItemUIdDict[slotId] = item.uid;

			occupiedSlots.Add(slotId);
            RecalculateNextAvailableSlot();
			return itemStorageLocation;
        }

	/// <summary>
	/// Moves an item's record from prevSlotId to newSlotId. If newSlotId already held a uid, that
	/// uid moves to prevSlotId, so the two swap. Otherwise prevSlotId is freed, e.g. moving from 5
	/// to an empty 1 removes slot 5 from both the dictionary and occupiedSlots.
	/// RefreshOccupiedSlots only adds slots, so this removal is the only place the old slot is
	/// freed.
	/// </summary>
	public void UpdateStoredItemSlot(Item item, int newSlotId, int prevSlotId)
	{
		int existingUID = -1;

		// "Reserves" the location the item was in - so other items can take that slot
		if (storedItemUIdDict.TryGetValue(newSlotId, out existingUID))
			storedItemUIdDict[prevSlotId] = existingUID;
		else
		{
			occupiedSlots.Remove(prevSlotId);
			storedItemUIdDict.Remove(prevSlotId);
		}

		
		storedItemUIdDict[newSlotId] = item.uid;

		RefreshOccupiedSlots();
	}

	/// <summary>
	/// Same swap-or-free logic as UpdateStoredItemSlot, applied to the slots of incoming items.
	/// </summary>
	public void UpdateExpectedItemSlot(Item item, int newSlotId, int prevSlotId)
	{
		int existingUID = -1;

		if (destinedItemUIdDict.TryGetValue(newSlotId, out existingUID))
			destinedItemUIdDict[prevSlotId] = existingUID;
		else
		{
			occupiedSlots.Remove(prevSlotId);
			destinedItemUIdDict.Remove(prevSlotId);
		}

		destinedItemUIdDict[newSlotId] = item.uid;
		RefreshOccupiedSlots();
	}

	/// <summary>
	/// Ignores items not destined here; otherwise frees the slot named by the given location and
	/// tells the owning storage.
	/// </summary>
	public void UnExpectItem(Item item, ItemStorageLocation itemStorageLocation)
    {
        if (!destinedItems.Contains(item))
        {
            return;
        }
        destinedItems.Remove(item);
        destinedItemAmount--;

		destinedItemUIdDict.Remove(itemStorageLocation.slotId);
		occupiedSlots.Remove(itemStorageLocation.slotId);
		RecalculateNextAvailableSlot();

        entityStorage.UnExpectItem(item);
    }

    /// <summary>
    /// Compares by reference over the whole list, not just the first storedItemAmount entries.
    /// </summary>
    public bool HasItem(Item item)
    {
        int i = storedItems.Count;
        while(i-- > 0)
        {
            if (item == storedItems[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Expects item.currentStorageLocation to already name a slot on this block. The slot's entry
    /// moves from the destined dictionary to the stored one, and the item moves from destinedItems
    /// to storedItems.
    /// </summary>
    public void AddItem(Item item)
    {
		if (!this.destinedItems.Remove(item))
			Debug.LogFormat("Item being added isn't in the destined list! Item:{0}, this:{1}, destinedItems:{2}", item, entityStorage, destinedItems.PrintInlineList());

		this.destinedItemAmount--;

		storedItems.Add(item);
		storedItemAmount++;

		destinedItemUIdDict.Remove(item.currentStorageLocation.slotId);

		// Marks that this slot already had a stored entry, so the next RemoveItem keeps that
		// slot's dictionary entry.
		if (storedItemUIdDict.ContainsKey(item.currentStorageLocation.slotId))
		{
			tempExistingItemUId = item.currentStorageLocation.slotId;
		}
		storedItemUIdDict[item.currentStorageLocation.slotId] = item.uid;

		RefreshOccupiedSlots();
    }

    public void RemoveItem(Item item)
    {

		storedItems.Remove(item);
		storedItemAmount--;

		int removedSlotId = item.currentStorageLocation.slotId;
		// The slot's dictionary entry is removed only when no mark was left by AddItem; the mark
		// is used once either way.
		if (tempExistingItemUId == -1)
		{
			storedItemUIdDict.Remove(removedSlotId);
		}
		tempExistingItemUId = -1;

		occupiedSlots.Remove(removedSlotId);

		// Slots stack in columns slotsPerLevel apart, so the item directly above the freed slot sits
		// slotsPerLevel higher. Example: slotsPerLevel 4, removing slot 1 moves slot 5 to 1, then slot 9 to 5, and stops
		// at the first empty slot or at capacity.
		removedSlotId += slotsPerLevel;
		for (; removedSlotId < capacity; removedSlotId += slotsPerLevel)
		{
			int uid = -1;
			if(!storedItemUIdDict.TryGetValue(removedSlotId, out uid))
			{
				break;
			}
			// Each item found above is re-keyed one level down, gets its slot id lowered by
			// slotsPerLevel and is dropped within its new location.
			Item otherItem = Game.instance.GetEntityByUId<Item>(uid);
			UpdateStoredItemSlot(otherItem, removedSlotId - slotsPerLevel, removedSlotId);
			otherItem.currentStorageLocation.slotId = otherItem.currentStorageLocation.slotId - slotsPerLevel;

			otherItem.DropWithinStorageLocation();
		}

		// Re-adds every slot still in either dictionary, then finds the lowest free slot again.
		RefreshOccupiedSlots();
		RecalculateNextAvailableSlot();
	}

	/// <summary>
	/// Only adds slots from both dictionaries; freeing a slot is left to the callers, which remove
	/// it from occupiedSlots first.
	/// </summary>
	private void RefreshOccupiedSlots()
	{
		foreach (int key in destinedItemUIdDict.Keys)
		{
			occupiedSlots.Add(key);
		}
		foreach (int key in storedItemUIdDict.Keys)
		{
			occupiedSlots.Add(key);
		}
		RecalculateNextAvailableSlot();
	}

	/// <summary>
	/// Destroys every stored item whose type is not in the exception set, or every stored item when
	/// the set is null. The items are destroyed on behalf of the entity's owner, and the lists are
	/// not cleared here.
	/// </summary>
	public void DestroyStoredItems(bool shouldRedemand = false, HashSet<ItemID> exceptionItemTypesHash = null)
    {
        int i = storedItems.Count;
        while (i-- > 0)
        {
            Item item = storedItems[i];
            if (exceptionItemTypesHash == null || !exceptionItemTypesHash.Contains(item.typeId))
            {
                Game.instance.DestroyItem(entityStorage.entity.ownerData.owner, item, shouldRedemand);
            }
        }
    }

    /// <summary>
    /// Same filter as DestroyStoredItems, applied to the items still on their way.
    /// </summary>
    public void DestroyDestinedItems(bool shouldRedemand = false, HashSet<ItemID> exceptionItemTypesHash = null)
    {
        int i = destinedItems.Count;
        while (i-- > 0)
        {
            Item item = destinedItems[i];
            if (exceptionItemTypesHash == null || !exceptionItemTypesHash.Contains(item.typeId))
            {
                Game.instance.DestroyItem(entityStorage.entity.ownerData.owner, item, shouldRedemand);
            }
        }
    }

    /// <summary>
    /// Scans only the first destinedItemAmount entries.
    /// </summary>
    public bool IsDestined(Item item)
    {
        for(int i = 0; i < destinedItemAmount; i++)
        {
            if (destinedItems[i] == item)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends to foundItems without clearing it, taking the first storedItemAmount entries.
    /// </summary>
    public void GetStoredItems(List<Item> foundItems)
    {
        for (int i = 0; i < storedItemAmount; i++)
        {
            foundItems.Add(storedItems[i]);
        }
    }

    public void GetDestinedItems(List<Item> foundItems)
    {
        for (int i = 0; i < destinedItemAmount; i++)
        {
            foundItems.Add(destinedItems[i]);
        }
    }

    public void GetAllItems(List<Item> foundItems)
    {
        GetStoredItems(foundItems);
        GetDestinedItems(foundItems);
    }

    /// <summary>
    /// Scans from the end, so the last matching entry in the list is returned.
    /// </summary>
    public bool TryFindStoredItem(ItemID itemTypeId, out Item item)
    {
        item = null;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.typeId == itemTypeId)
            {
                item = storedItem;
                return true;
            }
        }
        return false;
    }

    public bool TryFindStoredItem(Item.Category itemCategory, out Item item)
    {
        item = null;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.category == itemCategory)
            {
                item = storedItem;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unassigned means assignedUnit is null.
    /// </summary>
    public bool TryFindUnassignedStoredItem(ItemID itemTypeId, out Item item)
    {
        item = null;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.typeId == itemTypeId && storedItem.assignedUnit == null)
            {
                item = storedItem;
                return true;
            }
        }
        return false;
    }

    public bool TryFindUnassignedStoredItem(Item.Category itemCategory, out Item item)
    {
        item = null;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.category == itemCategory && storedItem.assignedUnit == null)
            {
                item = storedItem;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each match lowers targetCount and is added to foundItems, and the method returns true once
    /// the count reaches 0. For example, a target of 3 with only 2 matches adds both, leaves
    /// targetCount at 1 and returns false.
    /// </summary>
    public bool TryFindUnassignedStoredItems(ItemID itemTypeId, ref int targetCount, List<Item> foundItems)
    {
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.typeId == itemTypeId && storedItem.assignedUnit == null)
            {
                foundItems.Add(storedItem);
                targetCount--;
            }
            if (targetCount == 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool TryFindUnassignedStoredItems(Item.Category itemCategory, ref int targetCount, List<Item> foundItems)
    {
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.category == itemCategory && storedItem.assignedUnit == null)
            {
                foundItems.Add(storedItem);
                targetCount--;
            }
            if (targetCount == 0)
            {
                return true;
            }
        }
        return false;
    }


    public bool TryFindStoredItems(ItemID itemTypeId, ref int targetCount, List<Item> foundItems)
    {
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.typeId == itemTypeId)
            {
                foundItems.Add(storedItem);
                targetCount--;
            }
            if (targetCount == 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool TryFindStoredItems(Item.Category itemCategory, ref int targetCount, List<Item> foundItems)
    {
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.category == itemCategory)
            {
                foundItems.Add(storedItem);
                targetCount--;
            }
            if (targetCount == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stored plus incoming, so reserved slots count toward the total.
    /// </summary>
    public int GetTotalAmount()
    {
        return storedItemAmount + destinedItemAmount;
    }

    public int GetStoredAmountOfItem(ItemID itemTypeId)
    {
        int total = 0;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            if (storedItems[i].typeId == itemTypeId)
            {
                total++;
            }
        }
        return total;
    }

    public int GetDestinedAmountOfItem(ItemID itemTypeId)
    {
        int total = 0;
        int i = destinedItemAmount;
        while (i-- > 0)
        {
            if (destinedItems[i].typeId == itemTypeId)
            {
                total++;
            }
        }
        return total;
    }

    public int GetTotalAmountOfItem(ItemID itemTypeId)
    {
        return GetStoredAmountOfItem(itemTypeId) + GetDestinedAmountOfItem(itemTypeId);
    }

    public int GetStoredAmountOfItem(Item.Category itemCategory)
    {
        int total = 0;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            if (storedItems[i].category == itemCategory)
            {
                total++;
            }
        }
        return total;
    }

    public int GetDestinedAmountOfItem(Item.Category itemCategory)
    {
        int total = 0;
        int i = destinedItemAmount;
        while (i-- > 0)
        {
            if (destinedItems[i].category == itemCategory)
            {
                total++;
            }
        }
        return total;
    }

    // Basic Revert With FIlter
    public List<Item> GetUnassignedItems(List<Item> foundItems, ItemID itemTypeId)
    {
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.assignedUnit == null && storedItem.typeId == itemTypeId)
            {
                foundItems.Add(storedItem);
            }
        }
        return foundItems;
    }

    // Basic Revert With FIlter
    public List<Item> GetUnassignedItems(List<Item> foundItems, Unit unit)
    {
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.assignedUnit == null || storedItem.assignedUnit == unit)
            {
                foundItems.Add(storedItem);
            }
        }
        return foundItems;
    }

    // Basic Revert With FIlter
    public List<Item> GetUnassignedItems(List<Item> foundItems)
    {
        int i = storedItemAmount;
        while (i-- > 0)
        {
            Item storedItem = storedItems[i];
            if (storedItem.assignedUnit == null)
            {
                foundItems.Add(storedItem);
            }
        }
        return foundItems;
    }

    public int GetUnassignedItemCount()
    {
        int count = 0;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            if (storedItems[i].assignedUnit == null)
            {
                count++;
            }
        }
        return count;
    }

    public int GetAssignedItemCount()
    {
        int count = 0;
        int i = storedItemAmount;
        while (i-- > 0)
        {
            if (storedItems[i].assignedUnit != null)
            {
                count++;
            }
        }
        return count;
    }

    public int GetTotalAmountOfItem(Item.Category itemCategory)
    {
        return GetStoredAmountOfItem(itemCategory) + GetDestinedAmountOfItem(itemCategory);
    }

    /// <summary>
    /// Divides in float and truncates, e.g. slot 6 with 4 per level gives 1.5, which becomes level
    /// 1.
    /// </summary>
    public int GetShelfLevel(int slotId)
    {
        return (int)(slotId / (float)slotsPerLevel);
    }

    /// <summary>
    /// Level plus heightOffset, e.g. level 1 with offset 0.25 gives 1.25.
    /// </summary>
    public float GetShelfHeight(int slotId)
    {
        return GetShelfLevel(slotId) + heightOffset;
    }

    public bool IsEmpty()
    {
        return storedItemAmount == 0;
    }

    /// <summary>
    /// Slots reserved for incoming items count as taken, so a block can be full while
    /// storedItemAmount is 0.
    /// </summary>
    public bool IsFull()
    {
        return nextAvailableSlotId == -1;
    }

    /// <summary>
    /// Identifies the block by its entity uid, its coord and its id.
    /// </summary>
    public StorageBlockRef GetRef()
    {
        return new StorageBlockRef(entityStorage.entity.uid, coord, id);
    }

    public override string ToString()
    {
        return ReusableData.FormatString("StorageBlock[{0}:{1}, nextAvSlotId:{2}", entityStorage, id, nextAvailableSlotId);
    }

    #region Serialisation
    /// <summary>
    /// The write order must match Deserialise field for field; items are written as entity
    /// references, each followed by its count.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(id, buffer, offset);
        offset = coord.Serialise(buffer, offset);
        offset = DataEncoder.Encode(rotationInt, buffer, offset);

        offset = DataEncoder.Encode(height, buffer, offset);
        offset = DataEncoder.Encode(slotOffset, buffer, offset);
        offset = DataEncoder.Encode(centreOffset, buffer, offset);
        offset = DataEncoder.Encode(heightOffset, buffer, offset);
        
        offset = DataEncoder.Encode(restrictedItemTypeId, buffer, offset);

        // 2. Items
        offset = DataEncoder.EncodeEntities<Item>(storedItems, buffer, offset);
        offset = DataEncoder.Encode(storedItemAmount, buffer, offset);

        offset = DataEncoder.EncodeEntities<Item>(destinedItems, buffer, offset);
        offset = DataEncoder.Encode(destinedItemAmount, buffer, offset);

        
        offset = DataEncoder.Encode(slotsPerLevel, buffer, offset);
        offset = DataEncoder.Encode(capacity, buffer, offset);
        offset = DataEncoder.Encode(occupiedSlots, buffer, offset);
        offset = DataEncoder.Encode(nextAvailableSlotId, buffer, offset);
		
		offset = DataEncoder.EncodeIntIntDict(storedItemUIdDict, buffer, offset);
		offset = DataEncoder.EncodeIntIntDict(destinedItemUIdDict, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Fields added in later bundle versions are read only when the save's currentBundleVersion is
    /// high enough: rotationInt and the slot dictionaries from 331, slotsPerLevel and capacity from
    /// 252, and occupiedSlots and nextAvailableSlotId from 268.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        // 1. Data
        offset = DataEncoder.Decode(out id, buffer, offset);
        coord = new FloorIntVector2();
        offset = coord.Deserialise(buffer, offset);

        if (Game.instance.currentBundleVersion >= 331)
        {
            offset = DataEncoder.Decode(out rotationInt, buffer, offset);
        }

        offset = DataEncoder.Decode(out height, buffer, offset);
        offset = DataEncoder.Decode(out slotOffset, buffer, offset);
        offset = DataEncoder.Decode(out centreOffset, buffer, offset);
        offset = DataEncoder.Decode(out heightOffset, buffer, offset);

        offset = DataEncoder.Decode(out restrictedItemTypeId, buffer, offset);

        // 2. Items
        offset = DataEncoder.DecodeEntities(out ppStoredItemUIds, buffer, offset);
        // Items come back only as uid arrays here; OnPostDeserialise turns them into items.
        offset = DataEncoder.Decode(out storedItemAmount, buffer, offset);

        offset = DataEncoder.DecodeEntities(out ppDestinedItemUIds, buffer, offset);
        offset = DataEncoder.Decode(out destinedItemAmount, buffer, offset);
        
        if (Game.instance.currentBundleVersion >= 252)
        {
            offset = DataEncoder.Decode(out slotsPerLevel, buffer, offset);
            offset = DataEncoder.Decode(out capacity, buffer, offset);
        }
        
        if (Game.instance.currentBundleVersion >= 268)
        {
            offset = DataEncoder.Decode(out occupiedSlots, buffer, offset);
            offset = DataEncoder.Decode(out nextAvailableSlotId, buffer, offset);
        }

		if (Game.instance.currentBundleVersion >= 331)
		{
			offset = DataEncoder.DecodeIntIntDict(out storedItemUIdDict, buffer, offset);
			offset = DataEncoder.DecodeIntIntDict(out destinedItemUIdDict, buffer, offset);
		}

		return offset;
    }
    #endregion
}
