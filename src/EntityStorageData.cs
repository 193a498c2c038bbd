/*
 * Stores items for one entity, split over storage blocks made from the entity info's offsets at
 * creation or rebuilt after loading. Blocks can be restricted to one item type; if any block is,
 * every slot lookup goes by item type through per-type dictionaries instead of the single
 * next-free block. An item moves in two calls: AllocateItem reserves a location in a block, and
 * AddItem later places it there. RemoveItem and UnExpectItem undo placements and reservations.
 * Each of these calls rescans for free space, updates the stored count and raises events. The
 * other methods sum or search across the blocks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityStorageData : EntityDataComponent {
    public enum StorageType { Default, Incoming, Outgoing, Special, Production, Construction, Temporary, Construction_Incoming, Production_Incoming, Trade_Ship_Sale, Trade_Ship_Purchase, Transport_Outgoing, Transport_Incoming, Harbour_Expedition, Transport_Buffer, Road_Bridge_Construction_Yard, Allied_Resource_Exchange_Incoming, Allied_Resource_Exchange_Outgoing, Repair }
	public StorageType type;

	public List<StorageBlock> storageBlocks = new List<StorageBlock>();
	private int storageBlockCount;
	/// <summary>
	/// Lists every block restricted to a given item type; HasRoom(ItemStackGroup) sums capacity per
	/// type from it.
	/// </summary>
	private Dictionary<ItemID, List<StorageBlock>> storageBlockItemDict = new Dictionary<ItemID, List<StorageBlock>>(ItemIDComparer.instance);
	public StorageBlock nextAvailableStorageBlock;
	/// <summary>
	/// Block id of the next free block as read from a save, turned back into a reference in
	/// OnPostDeserialise; -1 means none.
	/// </summary>
	private int ppNextStorageBlockId = -1;
	public Dictionary<ItemID, StorageBlock> nextAvailableStorageBlockItemDict = new Dictionary<ItemID, StorageBlock>(ItemIDComparer.instance);
	/// <summary>
	/// Per-type block ids read from a save, turned into block references in OnPostDeserialise.
	/// </summary>
	private Dictionary<ItemID, int> ppNextAvailableStorageBlockItemDict;
	private HashSet<ItemID> restrictedItemsHash = new HashSet<ItemID>(ItemIDComparer.instance);
	/// <summary>
	/// Set if any block is restricted to an item type; it switches allocation and free-space
	/// lookups to the per-type dictionary.
	/// </summary>
	private bool hasSpecificItemTypeSlots;

	public int capacity;
	/// <summary>
	/// Running count kept by AdjustStoredItemCount on add and remove, not recounted from the blocks
	/// on each call.
	/// </summary>
	public int storedItemCount;

	private const int maxHistoryCount = 10;
	public Dictionary<ItemID, Queue<int>> itemQuantityHistories = new Dictionary<ItemID, Queue<int>>(ItemIDComparer.instance);

	/// <summary>
	/// Scratch counts shared by GetStoredItemStacks and GetDestinedItemStacks and cleared at the
	/// start of each.
	/// </summary>
	private Dictionary<ItemID, int> itemDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);

	public enum ExpectChangeType { EXPECTING, DELIVERED, CANCELLED }
	public event Action<EntityStorageData, Item> onAddItem;
	public event Action<EntityStorageData, Item, ExpectChangeType> onExpectItemChanged;
	public event Action<EntityStorageData, Item, bool> onRemoveItem;

	public EntityStorageData() {
		typeId = TypeID.Storage;
	}

	public new EntityStorageDataInfo GetInfo() {
		return GetInfo<EntityStorageDataInfo>();
	}

	public override void OnCreation(Entity entity) {
		base.OnCreation(entity);

		var dataInfo = GetInfo<EntityStorageDataInfo>();
		type = dataInfo.storageType;

		var storageOffsets = dataInfo.storageOffsets;
		var storageOffsetCount = storageOffsets.Count;
		var storageIdOffset = entity.GetStorageIdOffset();

		// Block ids are storageIdOffset + i, so offsets in order 0, 1, 2 with an id offset of 10
		// give ids 10, 11, 12; FindStorageBlockById relies on these ids.
		for(var i = 0; i < storageOffsetCount; i++) {
			var newStorageBlock = new StorageBlock();
			var storageOffset = storageOffsets[i];
			if(storageOffset.restrictedItemTypeId != ItemID._NONE) {
				hasSpecificItemTypeSlots = true;
				restrictedItemsHash.Add(storageOffset.restrictedItemTypeId);
				// When several offsets share a restricted type, this ends up pointing at the last
				// of them until RefreshNextAvailableStorage rescans.
				nextAvailableStorageBlockItemDict[storageOffset.restrictedItemTypeId] = newStorageBlock;

				if(!storageBlockItemDict.ContainsKey(storageOffset.restrictedItemTypeId)) {
					storageBlockItemDict[storageOffset.restrictedItemTypeId] = new List<StorageBlock>() { newStorageBlock };
				} else {
					storageBlockItemDict[storageOffset.restrictedItemTypeId].Add(newStorageBlock);
				}
			}

			// Only buildings pass their rotation and flip to the block; any other entity uses
			// rotation 0, not flipped.
			var rotation = 0;
			if(entity.type == EntityInfo.Type.BUILDING) {
				rotation = (entity as Building).occupierData.rotation.ToRotationInt();
			}

			newStorageBlock.OnCreation(this, storageIdOffset + i, storageOffset, entity.type == EntityInfo.Type.BUILDING && (entity as Building).isFlipped, rotation);
			storageBlocks.Add(newStorageBlock);
			capacity += newStorageBlock.capacity;
		}

		storageBlockCount = storageBlocks.Count;

		// Needs at least one storage offset, since indexing an empty list throws.
		nextAvailableStorageBlock = storageBlocks[0];
	}

	public override void OnPostDeserialise(Entity entity) {
		base.OnPostDeserialise(entity);

		// The count must be set before FindStorageBlockById runs below, because that search loops
		// only up to storageBlockCount.
		storageBlockCount = storageBlocks.Count;
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].OnPostDeserialise();

			// Rebuilds the restricted-type lookups, which are not saved themselves.
			if(storageBlocks[i].restrictedItemTypeId != ItemID._NONE) {
				restrictedItemsHash.Add(storageBlocks[i].restrictedItemTypeId);
				if(!storageBlockItemDict.ContainsKey(storageBlocks[i].restrictedItemTypeId)) {
					storageBlockItemDict[storageBlocks[i].restrictedItemTypeId] = new List<StorageBlock>() { storageBlocks[i] };
				} else {
					storageBlockItemDict[storageBlocks[i].restrictedItemTypeId].Add(storageBlocks[i]);
				}
			}
		}

		if(ppNextStorageBlockId > -1) {
			nextAvailableStorageBlock = FindStorageBlockById(ppNextStorageBlockId);
		}

		if(ppNextAvailableStorageBlockItemDict != null) {
			foreach(var diag in ppNextAvailableStorageBlockItemDict) {
				nextAvailableStorageBlockItemDict[diag.Key] = FindStorageBlockById(diag.Value);
			}
		}

		// Older saves carry neither capacity nor storedItemCount, so both are rebuilt from the
		// blocks.
		if (Game.instance.currentBundleVersion < 223) {
			RefreshStoredItemCount();
			capacity = 0;
			foreach(var storageBlock in storageBlocks) {
				capacity += storageBlock.capacity;
			}
		}
	}

	public override void OnDestroy() {
		onAddItem = null;
		onRemoveItem = null;

		var i = storageBlocks.Count;
		while(i-- > 0) {
			// Each block is cleared with the entity's owner passed in.
			storageBlocks[i].ClearItems(entity.ownerData.owner);
		}

		storageBlocks.Clear();
		storageBlockCount = 0;

		nextAvailableStorageBlock = null;

		base.OnDestroy();
	}

	/// <summary>
	/// Every block gets the same height, and the total capacity is then summed again from the
	/// blocks' new capacities.
	/// </summary>
	public void SetCapacity(int newHeight) {
		capacity = 0;
		foreach(var storageBlock in storageBlocks) {
			storageBlock.SetCapacity(newHeight);
			capacity += storageBlock.capacity;
		}
	}

	public void ClearItems() {
		var i = storageBlocks.Count;
		while(i-- > 0) {
			storageBlocks[i].ClearItems(entity.ownerData.owner);
		}

		RefreshNextAvailableStorage();
	}

	/// <summary>
	/// Pairs blocks by index, so the other storage needs at least as many blocks as this one; each
	/// of its blocks is emptied right after its contents are carried over.
	/// </summary>
	public virtual void CarryOverFromOtherStorageData(EntityStorageData storageData) {
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].CarryOver(storageData.storageBlocks[i]);
			storageData.storageBlocks[i].EmptyPostCarryingOver();
		}
	}

	/// <summary>
	/// Reserves and delivers in one step. Only the reservation is flagged auto-added, so it skips
	/// the count-change hook and the expecting event; the delivery runs the hook and fires the
	/// delivered event as usual.
	/// </summary>
	public void AutoAddItem(Item item) {
		AllocateItem(item, true, null, true);
		item.FinaliseDestinationDelivery();
		AddItem(item, true, null, null, false);
	}


	/// <summary>
	/// Picks the block by item type if blocks are restricted, otherwise by the replaced item's
	/// block, otherwise by the next free block. With restricted blocks, an item type that no block
	/// is restricted to is not a key, and the dictionary indexer throws. A null block is logged
	/// with the stored items and returns null.
	/// </summary>
	public ItemStorageLocation AllocateItem(Item item, bool isDestination = true, Item replaceItem = null, bool wasAutoAdded = false) {
		StorageBlock allocatedStorageBlock;

		if(hasSpecificItemTypeSlots) {
			allocatedStorageBlock = nextAvailableStorageBlockItemDict[item.typeId];
		} else if(replaceItem != null) {
			allocatedStorageBlock = replaceItem.currentStorageLocation.storageBlock;
		} else {
			allocatedStorageBlock = nextAvailableStorageBlock;
		}
		if(allocatedStorageBlock == null) {
			var items = new List<Item>();
			GetAllStoredItems(items);
			Debug.LogError(string.Format("allocatedStorageBlock is null! {0}, item:{1}, replaceItem:{2}:{3}", ToString(), item.ToString(), replaceItem != null ? replaceItem.ToString() : "null", replaceItem?.currentStorageLocation != null ? replaceItem.currentStorageLocation.ToString() : "-"));
			Debug.LogError(string.Format("--items:{0}", items.PrintInlineList()));
			return null;
		}
		var allocatedItemStorageLocation = allocatedStorageBlock.ExpectItem(item, replaceItem);
		item.nextStorageLocation = allocatedItemStorageLocation;
		if(isDestination) {
			// A copy is stored, so later changes to the returned location do not change the
			// destination.
			item.destinationStorageLocation = allocatedItemStorageLocation.Clone();
		}

		// The reservation may have filled the block, so the next free block is found again before
		// anyone else allocates.
		RefreshNextAvailableStorage();

		if(!wasAutoAdded) {
			OnItemCountChanged(item.typeId);

			onExpectItemChanged?.Invoke(this, item, ExpectChangeType.EXPECTING);
		}

		return allocatedItemStorageLocation;
	}

	public void ForceItemCountChange(ItemID itemTypeId) {
		OnItemCountChanged(itemTypeId);
	}

	protected virtual void OnItemCountChanged(ItemID itemTypeId) {
		//Interface for Processors
	}

	/// <summary>
	/// Needs nextStorageLocation to have been set by AllocateItem, because it becomes the current
	/// location with no null check.
	/// </summary>
	public void AddItem(Item item, bool isCreated = false, LandRoute road = null, Building building = null, bool wasAutoAdded = false) {
		if(item.isDestroyed) {
			return;
		}

		item.currentStorageLocation = item.nextStorageLocation;
		item.lastCurrentStorageSetTick = Game.instance.gameTick;

		if(item.currentStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.FLAG) {
			item.OnFlagArrival(item.currentStorageLocation.storageBlock.entityStorage.entity as Flag, road, building);
		}

		item.previousTransportConnection = item.nextTransportConnection;
		item.nextStorageLocation = null;

		//Check if any other entity in this parentLayer is the same as destination, then remove destination cos it has arrived.
		if(item.destinationStorageLocation != null && item.currentStorageLocation.storageBlock.entityStorage.entity == item.destinationStorageLocation.storageBlock.entityStorage.entity) {
			item.destinationStorageLocation = null;
		}

		item.currentStorageLocation.storageBlock.AddItem(item);

		AdjustStoredItemCount(item, 1);

		RefreshNextAvailableStorage();

		if(!wasAutoAdded) {
			OnItemCountChanged(item.typeId);

			onExpectItemChanged?.Invoke(this, item, ExpectChangeType.DELIVERED);
		}

		if(isCreated) {
			// The item is rendered only when the tile is not hidden in fog of war for the local
			// player; the storage event is added either way.
			if(item.currentStorageLocation.storageBlock.GetLayer().parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN) {
				item.CreateRender();
			}
			item.AddItemAddedToStorageEvent(item.currentStorageLocation);
		}

		// Fires even for auto-added items, unlike the count hook and expect event above.
		onAddItem?.Invoke(this, item);
	}

	public void RemoveItem(Item item) {
		if(entity.isDestroyed) {
			//Game already ending
			return;
		}

		if(item.currentStorageLocation == null) {
			//Item taken out of storage and destroyed already
			return;
		}

		// Read before removal, so listeners learn whether the storage was full just before this
		// item left.
		var wasFull = IsFull(item);

		item.currentStorageLocation.storageBlock.RemoveItem(item);
		item.currentStorageLocation = null;

		AdjustStoredItemCount(item, -1);

		RefreshNextAvailableStorage();

		OnItemCountChanged(item.typeId);
		onRemoveItem?.Invoke(this, item, wasFull);
	}

	/// <summary>
	/// Only rescans and raises the cancel event; it does not call OnItemCountChanged or change
	/// storedItemCount.
	/// </summary>
	public void UnExpectItem(Item item) {
		RefreshNextAvailableStorage();

		onExpectItemChanged?.Invoke(this, item, ExpectChangeType.CANCELLED);
	}

	private void RefreshNextAvailableStorage() {
		var i = 0;
		var storageBlockCount = this.storageBlockCount;

		// Restricted mode clears every per-type entry and then sets each to the first non-full
		// block of that type, in list order.
		if (hasSpecificItemTypeSlots) {
			foreach (var restrictedItemID in restrictedItemsHash) {
				nextAvailableStorageBlockItemDict[restrictedItemID] = null;
			}

			for (; i < storageBlockCount; i++) {
				var storageBlock = storageBlocks[i];
				if (!storageBlock.IsFull() && nextAvailableStorageBlockItemDict[storageBlock.restrictedItemTypeId] == null) {
					nextAvailableStorageBlockItemDict[storageBlock.restrictedItemTypeId] = storageBlock;
				}
			}
		} else if (nextAvailableStorageBlock == null || nextAvailableStorageBlock.IsFull()) {
			nextAvailableStorageBlock = null;
			for (; i < storageBlockCount; i++) {
				if (!storageBlocks[i].IsFull()) {
					nextAvailableStorageBlock = storageBlocks[i];
					break;
				}
			}
		}
	}

	/// <summary>
	/// Capacity 10 with 4 stored gives 6; unlike GetSpacesAvailable, reserved items are not
	/// subtracted.
	/// </summary>
	public int GetUnfilledStorage() {
		return capacity - GetStoredItemCount();
	}

	/// <summary>
	/// Capacity 10, 4 stored and 3 destined gives 3.
	/// </summary>
	public int GetSpacesAvailable() {
		return capacity - GetStoredItemCount() - GetDestinedItemCount();
	}

	/// <summary>
	/// Counts only stored items, not destined ones, unlike HasRoom(ItemStackGroup).
	/// </summary>
	public bool HasRoom(int amount) {
		return (amount + GetStoredItemCount() <= capacity);
	}

	/// <summary>
	/// Restricted mode checks each stack against the blocks of its own type: two blocks of capacity
	/// 4 holding 3 in all fail a stack of 6, since 6 + 3 &gt; 8. Unrestricted mode compares the sum
	/// of all stacks plus stored and destined items with the total capacity.
	/// </summary>
	public bool HasRoom(ItemStackGroup itemStackGroup) {
		if(hasSpecificItemTypeSlots) {
			var j = itemStackGroup.stacks.Count;
			while(j-- > 0) {
				var itemStack = itemStackGroup.stacks[j];

				var storageBlockCount = storageBlockItemDict[itemStack.itemTypeId].Count;
				var totalCapacity = 0;
				var totalStored = 0;
				while (storageBlockCount-- > 0) {
					var storageBlock = storageBlockItemDict[itemStack.itemTypeId][storageBlockCount];
					totalCapacity += storageBlock.capacity;
					totalStored += storageBlock.GetTotalAmount();
				}

				if(itemStack.quantity + totalStored > totalCapacity) {
					return false;
				}
			}

			return true;
		} else {
			var requestedQuantity = 0;
			var j = itemStackGroup.stacks.Count;
			while(j-- > 0) {
				requestedQuantity += itemStackGroup.stacks[j].quantity;
			}

			return (requestedQuantity + GetStoredItemCount() + GetDestinedItemCount() <= capacity);
		}
	}

	/// <summary>
	/// Returns the block that the next allocation of this type would use, or null when there is no
	/// room.
	/// </summary>
	public bool HasRoom(ref StorageBlock availableStorageBlock, ItemID itemTypeId = ItemID._NONE) {
		if(hasSpecificItemTypeSlots) {
			availableStorageBlock = nextAvailableStorageBlockItemDict[itemTypeId];
		} else {
			availableStorageBlock = nextAvailableStorageBlock;
		}

		return availableStorageBlock != null;
	}

	/// <summary>
	/// Compares one type's stored and destined total against the whole storage capacity.
	/// </summary>
	public virtual bool HasRoom(ItemID itemTypeId) {
		return GetTotalAmountOfItem(itemTypeId) < capacity;
	}

	public bool IsExpectingItem() {
		var i = storageBlockCount;
		while(i-- > 0) {
			if(storageBlocks[i].destinedItemAmount > 0) {
				return true;
			}
		}

		return false;
	}

	protected virtual void AdjustStoredItemCount(Item item, int change) {
		storedItemCount += change;
	}

	private void RefreshStoredItemCount() {
		storedItemCount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			storedItemCount += storageBlocks[i].storedItems.Count;
		}
	}

	public int GetStoredItemCount() {
		return storedItemCount;
	}

	public StorageBlock FindStorageBlockById(int blockId) {
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			if(storageBlocks[i].id == blockId)
				return storageBlocks[i];
		}
		return null;
	}

	public bool HasRoom() {
		return nextAvailableStorageBlock != null;
	}

	/// <summary>
	/// The base version ignores the item; subclasses may override it.
	/// </summary>
	public virtual bool IsFull(Item item = null) {
		return nextAvailableStorageBlock == null;
	}

	public bool IsEmpty() {
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			if(!storageBlocks[i].IsEmpty())
				return false;
		}

		return true;
	}

	public bool HasItem(Item item) {
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			if(storageBlocks[i].HasItem(item))
				return true;
		}

		return false;
	}

	public bool TryFindStoredItem(ItemID itemTypeId, out Item item) {
		item = null;
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			if(storageBlocks[i].TryFindStoredItem(itemTypeId, out item)) {
				return true;
			}
		}

		return false;
	}

	public bool TryFindStoredItem(Item.Category itemCategory, out Item item) {
		item = null;
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			if(storageBlocks[i].TryFindStoredItem(itemCategory, out item)) {
				return true;
			}
		}

		return false;
	}

	public bool TryFindUnassignedStoredItem(ItemID itemTypeId, out Item item) {
		item = null;
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			if(storageBlocks[i].TryFindUnassignedStoredItem(itemTypeId, out item)) {
				return true;
			}
		}

		return false;
	}

	public bool TryFindUnassignedStoredItem(Item.Category itemCategory, out Item item) {
		item = null;
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			if(storageBlocks[i].TryFindUnassignedStoredItem(itemCategory, out item)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// targetCount is passed by reference to each block in turn, and the search stops once it
	/// reaches zero. foundItems is not cleared, so any items the blocks add stay in it even when
	/// false is returned.
	/// </summary>
	public bool TryFindUnassignedStoredItems(ItemID itemTypeId, ref int targetCount, List<Item> foundItems) {
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			storageBlocks[i].TryFindUnassignedStoredItems(itemTypeId, ref targetCount, foundItems);
			if(targetCount == 0) {
				return true;
			}
		}

		return false;
	}

	public bool TryFindUnassignedStoredItems(Item.Category itemCategory, ref int targetCount, List<Item> foundItems) {
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			storageBlocks[i].TryFindUnassignedStoredItems(itemCategory, ref targetCount, foundItems);
			if(targetCount == 0) {
				return true;
			}
		}

		return false;
	}

	public bool TryFindStoredItems(ItemID itemTypeId, ref int targetCount, List<Item> foundItems) {
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			storageBlocks[i].TryFindStoredItems(itemTypeId, ref targetCount, foundItems);
			if(targetCount == 0) {
				return true;
			}
		}

		return false;
	}

	public bool TryFindStoredItems(Item.Category itemCategory, ref int targetCount, List<Item> foundItems) {
		for(int i = 0, count = storageBlockCount; i < count; i++) {
			storageBlocks[i].TryFindStoredItems(itemCategory, ref targetCount, foundItems);
			if(targetCount == 0) {
				return true;
			}
		}

		return false;
	}

	public int GetTotalAmount() {
		return GetStoredItemCount() + GetDestinedItemCount();
	}

	public int GetAmountOfItem(ItemID itemTypeId) {
		return GetStoredAmountOfItem(itemTypeId) + GetDestinedAmountOfItem(itemTypeId);
	}

	public int GetStoredAmountOfItem(ItemID itemTypeId) {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetStoredAmountOfItem(itemTypeId);
		}

		return amount;
	}

	public int GetDestinedAmountOfItem(ItemID itemTypeId) {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetDestinedAmountOfItem(itemTypeId);
		}

		return amount;
	}

	public int GetTotalAmountOfItem(ItemID itemTypeId) {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetTotalAmountOfItem(itemTypeId);
		}

		return amount;
	}

	public int GetAmountOfItem(Item.Category itemCategory) {
		return GetStoredAmountOfItem(itemCategory) + GetDestinedAmountOfItem(itemCategory);
	}

	public int GetStoredAmountOfItem(Item.Category itemCategory) {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetStoredAmountOfItem(itemCategory);
		}

		return amount;
	}

	public int GetDestinedAmountOfItem(Item.Category itemCategory) {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetDestinedAmountOfItem(itemCategory);
		}

		return amount;
	}

	public int GetTotalAmountOfItem(Item.Category itemCategory) {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetTotalAmountOfItem(itemCategory);
		}

		return amount;
	}

	public void DestroyDestinedItems(bool shouldRedemand = false, HashSet<ItemID> exceptionItemTypesHash = null) {
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].DestroyDestinedItems(shouldRedemand, exceptionItemTypesHash);
		}
	}

	public void DestroyStoredItems(bool shouldRedemand = false, HashSet<ItemID> exceptionItemTypesHash = null) {
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].DestroyStoredItems(shouldRedemand, exceptionItemTypesHash);
		}
	}

	public bool IsDestined(Item item, out StorageBlock storageBlock) {
		var i = storageBlockCount;
		while(i-- > 0) {
			if(storageBlocks[i].IsDestined(item)) {
				storageBlock = storageBlocks[i];
				return true;
			}
		}

		storageBlock = null;
		return false;
	}

	public void GetAllItems(List<Item> foundItems) {
		GetAllStoredItems(foundItems);
		GetAllDestinedItems(foundItems);
	}

	public void GetAllStoredItems(List<Item> foundItems) {
		var storageBlockCount = this.storageBlockCount;

		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].GetStoredItems(foundItems);
		}
	}

	public void GetAllDestinedItems(List<Item> foundItems) {
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].GetDestinedItems(foundItems);
		}
	}

	public int GetDestinedItemCount() {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].destinedItemAmount;
		}

		return amount;
	}

	public void GetUnassignedItems(List<Item> foundItems, ItemID itemTypeId) {
		var storageBlockCount = this.storageBlockCount;
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].GetUnassignedItems(foundItems, itemTypeId);
		}
	}

	public void GetUnassignedItems(List<Item> foundItems, Unit unit) {
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].GetUnassignedItems(foundItems, unit);
		}
	}

	public void GetUnassignedItems(List<Item> foundItems) {
		var i = storageBlockCount;
		while(i-- > 0) {
			storageBlocks[i].GetUnassignedItems(foundItems);
		}
	}

	public int GetUnassignedItemCount() {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetUnassignedItemCount();
		}

		return amount;
	}

	public int GetAssignedItemCount() {
		var amount = 0;
		var i = storageBlockCount;
		while(i-- > 0) {
			amount += storageBlocks[i].GetAssignedItemCount();
		}

		return amount;
	}

	/// <summary>
	/// A value is dropped only when the queue already holds more than maxHistoryCount, so after
	/// this enqueue it can hold up to 11 stored amounts.
	/// </summary>
	public void ProcessItemHistory(ItemID itemTypeId) {
		Queue<int> historyQueue;
		if(itemQuantityHistories.TryGetValue(itemTypeId, out historyQueue)) {
			if(historyQueue.Count > maxHistoryCount) {
				historyQueue.Dequeue();
			}
		} else {
			historyQueue = new Queue<int>(maxHistoryCount);
			itemQuantityHistories[itemTypeId] = historyQueue;
		}

		historyQueue.Enqueue(GetStoredAmountOfItem(itemTypeId));
	}

	/// <summary>
	/// Counts the stored items by type, so wood, wood, stone gives stacks wood 2 and stone 1. It
	/// appends to itemStacks without clearing it, and uses the shared itemDict and
	/// ReusableData.tempItems, so it must not be nested with GetDestinedItemStacks.
	/// </summary>
	public void GetStoredItemStacks(List<ItemStack> itemStacks) {
		itemDict.Clear();

		ReusableData.tempItems.Clear();
		GetAllStoredItems(ReusableData.tempItems);
		for(var i = 0; i < ReusableData.tempItems.Count; i++) {
			var previousAmount = 0;
			if(itemDict.TryGetValue(ReusableData.tempItems[i].typeId, out previousAmount)) {
				itemDict[ReusableData.tempItems[i].typeId] = previousAmount + 1;
			} else {
				itemDict.Add(ReusableData.tempItems[i].typeId, 1);
			}
		}

		foreach(var kvp in itemDict) {
			itemStacks.Add(new ItemStack() { itemTypeId = kvp.Key, quantity = kvp.Value });
		}
	}

	public void GetDestinedItemStacks(List<ItemStack> itemStacks) {
		itemDict.Clear();

		ReusableData.tempItems.Clear();
		GetAllDestinedItems(ReusableData.tempItems);
		for(var i = 0; i < ReusableData.tempItems.Count; i++) {
			int previousAmount;
			if(itemDict.TryGetValue(ReusableData.tempItems[i].typeId, out previousAmount)) {
				itemDict[ReusableData.tempItems[i].typeId] = previousAmount + 1;
			} else {
				itemDict.Add(ReusableData.tempItems[i].typeId, 1);
			}
		}

		foreach(var kvp in itemDict) {
			itemStacks.Add(new ItemStack() { itemTypeId = kvp.Key, quantity = kvp.Value });
		}
	}

	public override string ToString() {
		return ReusableData.FormatString("[{0}] {1}", type.ToString(), base.ToString());
	}

	/// <summary>
	/// The field order must match Deserialise exactly. The next free block is written as its id, or
	/// -1 when there is none.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode(type, buffer, offset); //EntityStorageData.StorageType type;
		offset = DataEncoder.Encode(capacity, buffer, offset);

		offset = DataEncoder.EncodeList(storageBlocks, buffer, offset); //List<StorageBlock> storageBlocks = new List<StorageBlock> ();

		offset = DataEncoder.Encode(storedItemCount, buffer, offset); //public int storedItemCount;
		offset = DataEncoder.Encode(hasSpecificItemTypeSlots, buffer, offset);
		offset = DataEncoder.Encode(nextAvailableStorageBlock != null ? nextAvailableStorageBlock.id : -1, buffer, offset); //public StorageBlock nextAvailableStorageBlock;
		offset = DataEncoder.EncodeStorageBlockDict(nextAvailableStorageBlockItemDict, buffer, offset);
		offset = DataEncoder.Encode(itemQuantityHistories, buffer, offset);

		return base.Serialise(buffer, offset);
	}


	public override int Deserialise(byte[] buffer, int offset) {
		offset = DataEncoder.Decode(out type, buffer, offset); //EntityStorageData.StorageType type;
		// Saves older than this version lack capacity and stored count; OnPostDeserialise rebuilds
		// both from the blocks.
		if(Game.instance.currentBundleVersion >= 223) {
			offset = DataEncoder.Decode(out capacity, buffer, offset);
		}

		offset = DataEncoder.DecodeList(out storageBlocks, buffer, offset); //List<StorageBlock> storageBlocks = new List<StorageBlock> ();

		var i = storageBlocks.Count;
		while(i-- > 0) {
			// Blocks decoded from a save get their owning storage set back here before
			// OnPostDeserialise uses them.
			storageBlocks[i].entityStorage = this;
		}
		if(Game.instance.currentBundleVersion >= 223) {
			offset = DataEncoder.Decode(out storedItemCount, buffer, offset); //public int storedItemCount;
		}

		// Older saves leave hasSpecificItemTypeSlots false and have no per-type dictionary.
		if(Game.instance.currentBundleVersion >= 111) {
			offset = DataEncoder.Decode(out hasSpecificItemTypeSlots, buffer, offset);
		}

		offset = DataEncoder.Decode(out ppNextStorageBlockId, buffer, offset); //public StorageBlock nextAvailableStorageBlock;

		if(Game.instance.currentBundleVersion >= 111) {
			offset = DataEncoder.DecodeStorageBlockDict(out ppNextAvailableStorageBlockItemDict, buffer, offset);
		}

		offset = DataEncoder.Decode(out itemQuantityHistories, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
