/*
 * Tracks which slot an item occupies in a storage block and where that slot sits on the floor.
 * Four shelf corner positions are built from the block's slot and centre offsets.
 * GetSlotSubLocation picks one of them by slotId % 4 and rotates it to the facing that GetRotation
 * gives for the owning entity. TryOptimalSlot moves the reserved slot toward the corner preferred
 * for the direction an item arrives from, swapping with items already reserved or stored there.
 * Only the block reference and slot id are saved; after loading, OnPostDeserialise resolves the
 * block and rebuilds the corner positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemStorageLocation : ISerialisable
{
    /// <summary>
    /// Deserialise does not set this; OnPostDeserialise resolves it from ppStorageBlockRef.
    /// </summary>
    public StorageBlock storageBlock;
    private StorageBlockRef ppStorageBlockRef;//used in deserialisation
    /// <summary>
    /// Index within the block, where slotId % 4 is the corner on a shelf. TryOptimalSlot treats
    /// each run of four ids as one shelf level.
    /// </summary>
    public int slotId;
    /// <summary>
    /// Corner offsets in the block's unrotated frame. They are not saved and are rebuilt from the
    /// block.
    /// </summary>
    private FloorVector2 slot0;
    private FloorVector2 slot1;
    private FloorVector2 slot2;
    private FloorVector2 slot3;

    public void OnCreation(StorageBlock storageBlock, int slotId)
    {
        this.storageBlock = storageBlock;
        this.slotId = slotId;
        // Corners go clockwise from north-west. With slotOffset 0.2 and centreOffset (0.1, 0),
        // slot0 is (-0.1, 0.2), slot1 (0.3, 0.2), slot2 (0.3, -0.2) and slot3 (-0.1, -0.2).
        this.slot0 = new FloorVector2(-storageBlock.slotOffset, storageBlock.slotOffset);
        this.slot1 = new FloorVector2(storageBlock.slotOffset, storageBlock.slotOffset);
        this.slot2 = new FloorVector2(storageBlock.slotOffset, -storageBlock.slotOffset);
        this.slot3 = new FloorVector2(-storageBlock.slotOffset, -storageBlock.slotOffset);
        this.slot0 += storageBlock.centreOffset;
        this.slot1 += storageBlock.centreOffset;
        this.slot2 += storageBlock.centreOffset;
        this.slot3 += storageBlock.centreOffset;
    }

    public ItemStorageLocation Clone()
    {
        // The copy points at the same storage block; only the slot data is duplicated.
        return new ItemStorageLocation
        {
            storageBlock = this.storageBlock,
            slotId = this.slotId,
            slot0 = this.slot0,
            slot1 = this.slot1,
            slot2 = this.slot2,
            slot3 = this.slot3
        };
    }

    public void OnPostDeserialise(Item item)
    {
        // Each failure is logged and loading continues. The first two checks return before
        // storageBlock is touched, so it keeps its earlier value.
        if (ppStorageBlockRef == null)
        {
            UnityEngine.Debug.LogError(
                string.Format("Null ppStorageBlockRef - item:{0}", item)
            );
            return;
        }
        
        Entity entityParent = Game.instance.GetEntityByUId<Entity>(ppStorageBlockRef.entityUId);
        if (entityParent == null)
        {
            UnityEngine.Debug.LogError(
                string.Format("Null parent entity storage - ppStorageBlockRef.entityUId:{0}, item:{1}",
                    ppStorageBlockRef.entityUId,
                    item
                )
            );
            return;
        }
        
        // A ref names a block inside an entity, so the entity has to be found first.
        storageBlock = entityParent.FindStorageBlockByRef(ppStorageBlockRef);
        if (storageBlock == null)
        {
            UnityEngine.Debug.LogError(
                string.Format("Null storageBlock for parentEntity: {0}, item:{1}, ppStorageBlockRef:{2}", 
                    entityParent, item, ppStorageBlockRef)
            );
        }
        
        if (storageBlock != null)
        {
            // This is the same corner construction as OnCreation; keep the two in step so loaded
            // and newly created locations agree.
            this.slot0 = new FloorVector2(-storageBlock.slotOffset, storageBlock.slotOffset);
            this.slot1 = new FloorVector2(storageBlock.slotOffset, storageBlock.slotOffset);
            this.slot2 = new FloorVector2(storageBlock.slotOffset, -storageBlock.slotOffset);
            this.slot3 = new FloorVector2(-storageBlock.slotOffset, -storageBlock.slotOffset);
            this.slot0 += storageBlock.centreOffset;
            this.slot1 += storageBlock.centreOffset;
            this.slot2 += storageBlock.centreOffset;
            this.slot3 += storageBlock.centreOffset;
        }
    }

    public int GetShelfLevel()
    {
        return storageBlock.GetShelfLevel(slotId);
    }

    /// <summary>
    /// If the slot is taken, will try to find an alternative suitable slot near to the preferred rotation
    /// <br/>- The preferred rotation is determined by FloorIntVector2 rotDir = FloorIntVector2.RotateReverse(GetCurrentLayer().coord - coord, GetRotation().ToRotationInt()); 
    /// <br/>- This is also using the optimal rotation
    /// </summary>
    /// <param name="coord"></param>
    /// <param name="targetItem"></param>
    public void TryOptimalSlot(Item targetItem, FloorIntVector2 coord)
    {
        // Each shelf level holds four corners, so slotId 6 is corner 2 on the second level.
        int basePos = slotId % 4;//e.g. north east, south or west - the position of the slot on the shelf
        // Direction from coord to the block's layer, turned back into the entity's unrotated frame
        // so that it can index preferredSlotIds.
        FloorIntVector2 rotDir = FloorIntVector2.RotateReverse(
            storageBlock.GetLayer().coord - coord, 
            GetRotation().ToRotationInt()
        );//e.g. north(0), south(2), east(-1), west(1) reletive to rotPos
        // A direction missing from the table is logged and replaced with north, so the lookup
        // below still finds an entry.
        if (!StorageBlock.preferredSlotIds.ContainsKey(rotDir))//@Workaround - north/south/east/west should never happen but it does, see log
        {
            Debug.LogError(
                "TryOptimalSlot not valid - rotDir:" + 
                rotDir + 
                ", storageBlock:" + 
                storageBlock + 
                ", coord:" + 
                coord + 
                ", targetItem:" + 
                targetItem
            );
            rotDir = FloorIntVector2.NORTH;
        }

        #region Optimal Item Storage Slot
        // Walks the shelf levels with c = 0, 4, 8, ... below capacity. The next level is tried
        // only when neither preferred slot is free or held by an entry that can be swapped or
        // pushed aside.
        for (int c = 0; c < this.storageBlock.capacity; c += 4)
        {//c = offset for each shelf level
            // There are two candidates per corner: index 0 is the best slot, and index 1 is where
            // an item stored in the best slot gets pushed. A preferred id of 1 is checked as slot
            // 5 when c is 4.
            List<int> preferredSlots = StorageBlock.preferredSlotIds[rotDir][basePos];//preferred slot positions

            int checkSlot0 = preferredSlots[0] + c;
            // Reaching this item's own slot ends the whole search, and the current slot is kept.
            if (checkSlot0 == slotId)
            {//is the same slot so search ends here
                break;//abort and keep original slot
            }
            if (storageBlock.occupiedSlots.Contains(checkSlot0) == false)
            {
                // Moves this item's reservation from its old slot to the free one; slotId changes
                // only after the call, because the call needs both ids.
                storageBlock.UpdateExpectedItemSlot(targetItem, checkSlot0, slotId);
                slotId = checkSlot0;
                return;
            }

            { //check for destined items
                // A slot reserved by an item still on its way, with nothing stored there yet, is
                // swapped: that item takes the old slotId and this item takes checkSlot0.
                if (storageBlock.destinedItemUIdDict.TryGetValue(checkSlot0, out int destinedItemUId)
                    && !storageBlock.storedItemUIdDict.ContainsKey(checkSlot0))
                {
                    Item destinedItem = Game.instance.GetEntityByUId<Item>(destinedItemUId);
                    if (destinedItem == null)
                    {
                        Debug.Log(
                            string.Format("TryOptimalSlot ERROR 1: destinedItem should not really be null (1), destinedItemUId:{0}, storageBlock:{1}, checkSlot0:{2}",
                                destinedItemUId,
                                storageBlock,
                                checkSlot0
                            )
                        );
                        // A reservation whose item no longer exists is dropped, and the slot is
                        // still taken below.
                        storageBlock.destinedItemUIdDict.Remove(checkSlot0);
                    }
                    else
                    {

                        if (destinedItem.nextStorageLocation != null && destinedItem.nextStorageLocation.storageBlock == storageBlock)
                        {
                            storageBlock.UpdateExpectedItemSlot(targetItem, checkSlot0, slotId);
                            destinedItem.nextStorageLocation.slotId = slotId;
                        }

                        if (destinedItem.destinationStorageLocation != null && destinedItem.destinationStorageLocation.storageBlock == storageBlock)
                        {
                            // When next and destination are both in this block, the reservation
                            // was already moved above, so it is not moved a second time.
                            if (destinedItem.nextStorageLocation == null
                                || destinedItem.destinationStorageLocation.storageBlock != destinedItem.nextStorageLocation.storageBlock)
                                storageBlock.UpdateExpectedItemSlot(targetItem, checkSlot0, slotId);

                            destinedItem.destinationStorageLocation.slotId = slotId;
                        }
                    }
                    slotId = checkSlot0;
                    return;
                }
            }

            // Here checkSlot0 is occupied by something other than a bare reservation, so try
            // pushing its stored item into the second slot.
            int checkSlot1 = preferredSlots[1] + c;
            if (storageBlock.occupiedSlots.Contains(checkSlot1) == false)
            {
                // With nothing stored at checkSlot0 there is nothing to push aside, so the search
                // ends and the slot stays unchanged.
                if (storageBlock.storedItemUIdDict.TryGetValue(checkSlot0, out int storedItemUId) == false)
                {
                    break;
                }
                storageBlock.UpdateExpectedItemSlot(targetItem, checkSlot0, slotId);

                Item storedItem = Game.instance.GetEntityByUId<Item>(storedItemUId);
                // A stored entry for a missing item is removed, and its slot is taken without
                // moving anything.
                if (storedItem == null)
                {
                    //remove the invalid stored item
                    Debug.Log(
                        string.Format("TryOptimalSlot ERROR 4: storedItem should not really be null (1), storedItemUId:{0}, storageBlock:{1}, checkSlot0:{2}",
                            storedItemUId,
                            storageBlock,
                            checkSlot0
                        )
                    );
                    storageBlock.storedItemUIdDict.Remove(checkSlot0);
                    slotId = checkSlot0;
                    return;
                }

                //move stored item at slot positions 0 to 1
                storageBlock.UpdateStoredItemSlot(storedItem, checkSlot1, storedItem.currentStorageLocation.slotId);
                // The stored item is registered at checkSlot1, and once this item has taken
                // checkSlot0, MoveWithinStorageLocation sends it there.
                storedItem.currentStorageLocation.slotId = checkSlot1;

                slotId = checkSlot0;
                storedItem.MoveWithinStorageLocation();
                return;
            }

            { //check for destined items
                // The second slot is reserved by an incoming item. That item gets the old slotId
                // and this item takes checkSlot1; then, if an item is stored at checkSlot0, it is
                // pushed to checkSlot1 and this item moves on to checkSlot0.
                if (storageBlock.destinedItemUIdDict.TryGetValue(checkSlot1, out int destinedItemUId))
                {
                    Item destinedItem = Game.instance.GetEntityByUId<Item>(destinedItemUId);
                    if (destinedItem == null)
                    {
                        Debug.Log(
                            string.Format("TryOptimalSlot ERROR 2: destinedItem should not really be null (2), destinedItemUId:{0}, storageBlock:{1}, checkSlot1:{2}",
                                destinedItemUId,
                                storageBlock,
                                checkSlot1
                            )
                        );
                        storageBlock.destinedItemUIdDict.Remove(checkSlot1);
                    }
                    else
                    {
                        if (destinedItem.nextStorageLocation != null && destinedItem.nextStorageLocation.storageBlock == storageBlock)
                        {
                            storageBlock.UpdateExpectedItemSlot(targetItem, checkSlot1, slotId);
                            destinedItem.nextStorageLocation.slotId = slotId;
                        }

                        if (destinedItem.destinationStorageLocation != null && destinedItem.destinationStorageLocation.storageBlock == storageBlock)
                        {
                            if (destinedItem.nextStorageLocation == null
                                || destinedItem.destinationStorageLocation.storageBlock != destinedItem.nextStorageLocation.storageBlock)
                                storageBlock.UpdateExpectedItemSlot(targetItem, checkSlot1, slotId);

                            destinedItem.destinationStorageLocation.slotId = slotId;
                        }
                    }
                    slotId = checkSlot1;

                    //move stored item at slot positions 0 to 1
                    if (storageBlock.storedItemUIdDict.TryGetValue(checkSlot0, out int storedItemUId) == false)
                    {
                        // There is no stored item to push, so this item stays at checkSlot1.
                        break;
                    }

                    Item storedItem = Game.instance.GetEntityByUId<Item>(storedItemUId);
                    if (storedItem == null)
                    {
                        //remove the invalid stored item
                        Debug.Log(
                            string.Format("TryOptimalSlot ERROR 3: storedItem should not really be null (1), storedItemUId:{0}, storageBlock:{1}, checkSlot0:{2}",
                                storedItemUId,
                                storageBlock,
                                checkSlot0
                            )
                        );
                        storageBlock.storedItemUIdDict.Remove(checkSlot0);
                        slotId = checkSlot0;
                        return;
                    }

                    // A stored item without a current location can't be moved, so this item keeps
                    // checkSlot1.
                    if (storedItem.currentStorageLocation == null)
                        break;

                    storageBlock.UpdateStoredItemSlot(storedItem, checkSlot1, storedItem.currentStorageLocation.slotId);
                    storedItem.currentStorageLocation.slotId = checkSlot1;

                    // The reservation moves from checkSlot1, which slotId holds at this point, to
                    // checkSlot0.
                    storageBlock.UpdateExpectedItemSlot(targetItem, checkSlot0, slotId);
                    slotId = checkSlot0;
                    storedItem.MoveWithinStorageLocation();
                    return;
                }
            }
        }
        #endregion
    }

    public FloorIntVector2 GetRotation()
    {
        // Facing used to rotate slot corners and approach directions. Boats, train hoppers and
        // other entities each take it from a different source.
        switch (this.storageBlock.entityStorage.entity.type)
        {
            case EntityInfo.Type.BOAT:
                FloorIntVector2 dir = (this.storageBlock.entityStorage.entity as Boat).boatLocomotorData.direction;
                // A boat's travel direction is reversed, so moving east gives west; any other
                // direction falls back to north.
                if (dir == FloorIntVector2.EAST)
                {
                    return FloorIntVector2.WEST;
                }
                else if (dir == FloorIntVector2.WEST)
                {
                    return FloorIntVector2.EAST;
                }
                else if (dir == FloorIntVector2.NORTH)
                {
                    return FloorIntVector2.SOUTH;
                }
                else if (dir == FloorIntVector2.SOUTH)
                {
                    return FloorIntVector2.NORTH;
                }

                return FloorIntVector2.NORTH;

            case EntityInfo.Type.TRAIN_HOPPER:
                // A hopper takes the rotation of the track piece it currently sits on.
                return (this.storageBlock.entityStorage.entity as TrainHopper).trainLocomotorData.currentTrackSubLoc.track.GetRotation(this.storageBlock.entityStorage.entity as TrainHopper);

            default:
                return this.storageBlock.entityStorage.entity.occupierData.rotation;
        }
    }

    public FloorVector2 GetSlotSubLocation(bool ignoreRotation = false)
    {
        // The corner is chosen by slotId % 4 and rotated unless ignoreRotation is set; the
        // rotation is looked up only when it is needed.
        int basePos = this.slotId % 4;//e.g. north east, south or west - the position of the slot on the shelf
        FloorIntVector2 rot = FloorIntVector2.DEFAULT_ROTATION;
        if (ignoreRotation == false)
        {
            rot = GetRotation();
        }
        switch (basePos)
        {
            case 0://northwest
                return ignoreRotation ? this.slot0 : FloorVector2.Rotate(this.slot0, rot.ToRotationInt());
            case 1://northeast
                return ignoreRotation ? this.slot1 : FloorVector2.Rotate(this.slot1, rot.ToRotationInt());
            case 2://southeast
                return ignoreRotation ? this.slot2 : FloorVector2.Rotate(this.slot2, rot.ToRotationInt());
            case 3://southwest
                return ignoreRotation ? this.slot3 : FloorVector2.Rotate(this.slot3, rot.ToRotationInt());
            default:
                // Reached only for a negative slotId, since the C# % operator then gives a
                // negative remainder, for example -1 % 4 = -1.
                return new FloorVector2(0f, 0f);
        }
    }

    /// <summary>
    /// Two locations match on owning entity uid, block id and slot id, and a null location never
    /// matches.
    /// </summary>
    public bool Equals(ItemStorageLocation p)
    {
        if (p == null) {
            return false;
        }
        return this.storageBlock.entityStorage.entity.uid == p.storageBlock.entityStorage.entity.uid 
            && this.storageBlock.id == p.storageBlock.id 
            && this.slotId == p.slotId;
    }

    public override string ToString()
    {
        if (storageBlock == null)
        {
            return "ItemStorageLocation[null]";
        }

        return string.Format(
            "ItemStorageLocation[{0}:{1}:{2}] - height:{3}, slotId:{4}",
            storageBlock.entityStorage,
            storageBlock.entityStorage.entity.GetName(),
            storageBlock.entityStorage.entity.uid,
            storageBlock.height,
            slotId
        );
    }

    public int Serialise(byte[] buffer, int offset)
    {
        // Saving without a block queues a bug report, and the ref written is then null.
        if (this.storageBlock == null)
        {
            BugReportManager.QueueRegisterBug();
        }
        // The ref is cached in ppStorageBlockRef as well as written.
        this.ppStorageBlockRef = this.storageBlock?.GetRef();
        offset = DataEncoder.EncodeObj(this.ppStorageBlockRef, buffer, offset);
        offset = DataEncoder.Encode(this.slotId, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        // Bundles from version 228 on store the ref through DecodeObj; earlier ones hold its
        // fields inline, which StorageBlockRef.Deserialise reads.
        if (Game.instance.currentBundleVersion >= 228)
        {
            offset = DataEncoder.DecodeObj<StorageBlockRef>(out ppStorageBlockRef, buffer, offset);
        }
        else
        {
            this.ppStorageBlockRef = new StorageBlockRef();
            offset = this.ppStorageBlockRef.Deserialise(buffer, offset);
        }

        // The slot id follows the ref, matching Serialise.
        offset = DataEncoder.Decode(out this.slotId, buffer, offset);
        return offset;
    }
}
