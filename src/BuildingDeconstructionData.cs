/*
 * Recovers a building's construction items when it is taken apart, reversing construction.
 * Initiate sets, for each cost type, the cost quantity less what construction still needed, then
 * asks for a builder. An idle builder heads over when construction storage is empty and incoming
 * storage is short of a type with items left, and each finished work step creates one item in
 * construction storage. Idle utility units then move unassigned items from construction storage
 * into incoming storage, one at a time. A dismantled notification is raised once every stack
 * reaches zero.
 */
using System;
using System.Collections.Generic;

public class BuildingDeconstructionData : EntityDataComponent
{
    public State state;
    /// <summary>
    /// Items still to recover per type, decremented by one for each finished work step.
    /// </summary>
    public List<ItemStack> remainingItemStacks = new List<ItemStack>();

    /// <summary>
    /// Total items to recover at the start, used as the denominator in GetProgress.
    /// </summary>
    int totalItemCount;
    readonly List<Unit> workingUnits = new List<Unit>();

    /// <summary>
    /// Unit UIds decoded by Deserialise and resolved in OnPostDeserialise.
    /// </summary>
    private int[] ppWorkingUnitsUIds;
    private Building building;

    public event Action<bool> onStateChanged;

    /// <summary>
    /// Type picked when a builder is sent and read again when its step completes; it is saved so a
    /// step in progress survives a reload.
    /// </summary>
    ItemID nextItemTypeIdToRecover = ItemID._NONE;

    public enum State
    {
        INACTIVE,
        IDLE,
        PREPARING,
        PROCESSING
    }

    public BuildingDeconstructionData()
        : base()
    {
        this.typeId = EntityDataComponent.TypeID.Building_Deconstruction;
    }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        building = entity as Building;
    }

    /// <summary>
    /// Rebuilds workingUnits from the saved UIds, skipping -1 entries and unresolved ones.
    /// </summary>
    public override void OnPostDeserialise(Entity entity)
    {
        building = entity as Building;

        for (int i = 0; i < ppWorkingUnitsUIds.Length; i++)
        {
            var uid = ppWorkingUnitsUIds[i];
            if (uid > -1)
            {
                var unit = Game.instance.GetEntityByUId<Unit>(uid);
                if (unit != null)
                    workingUnits.Add(unit);
            }
        }

        base.OnPostDeserialise(entity);
    }

    /// <summary>
    /// For a cost of 10 with 3 still needed by construction, 7 are recovered.
    /// </summary>
    public void Initiate()
    {
        foreach (var cost in building.GetInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(building.age).costs)
        {
            var itemCount = cost.quantity;
            var runningCost = building.constructionData.GetRunningCost(cost.itemTypeId);

            if (runningCost != null)
            {
                itemCount -= runningCost.amountNeeded;
            }

            remainingItemStacks.Add(new ItemStack { itemTypeId = cost.itemTypeId, quantity = itemCount });

            totalItemCount += itemCount;
        }

        Game.instance.DemandUnit(UnitID.BUILDER, building, building.ownerData.owner, -1);
    }

    public bool OnIdleUtilityUnit(Unit unit)
    {
        if (TryRecoverConstructionItem(unit)) return true;

        return false;
    }

    /// <summary>
    /// Moves the earliest-arrived unassigned item from construction storage into incoming storage,
    /// but only when incoming storage has room.
    /// </summary>
    bool TryRecoverConstructionItem(Unit unit)
    {
        if (this.state == State.IDLE) //  only allow one item at a time for now
        {
            ReusableData.tempItems.Clear();

            if (building.constructionIncomingStorageData.HasRoom())
            {
                building.constructionStorageData.GetUnassignedItems(ReusableData.tempItems);

                ReusableData.tempItems.Sort(delegate (Item item1, Item item2)
                {
                    return item2.destinationArrivalTick.CompareTo(item1.destinationArrivalTick);
                });

                var count = ReusableData.tempItems.Count;
                while (count-- > 0)
                {
                    var item = ReusableData.tempItems[count];
                    if (item.nextStorageLocation == null)
                    {
                        building.constructionIncomingStorageData.AllocateItem(item);
                        unit.FetchItem(item);
                        this.state = State.PREPARING;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public bool OnIdleDeconstructionUnit(Unit unit)
    {
        return TryDeconstructionUnitHeadToDeconstruction(unit);
    }

    /// <summary>
    /// A builder is sent only when construction storage is empty, so each recovered item must be
    /// carried off before the next is made.
    /// </summary>
    bool TryDeconstructionUnitHeadToDeconstruction(Unit unit)
    {
        if (building.constructionStorageData == null || !building.constructionStorageData.IsEmpty())
            return false;

        var anyItemForDeconstruction = false;

        var itemTypesWithRemainingCount = 0;

        {
            var count = this.remainingItemStacks.Count;
            while (count-- > 0)
            {
                if (this.remainingItemStacks[count].quantity > 0)
                    itemTypesWithRemainingCount++;
            }
        }

        // The per-type cap on items waiting in incoming storage grows as fewer types remain: 8 for
        // one type, 4 for two, and 2 for three or more.
        var maxItemAmount = 2;
        if (itemTypesWithRemainingCount == 1)
            maxItemAmount = 8;
        else if (itemTypesWithRemainingCount == 2)
            maxItemAmount = 4;

        {
            var count = this.remainingItemStacks.Count;
            while (count-- > 0)
            {
                // Picks the first type, scanning from the end, that still has items left and is
                // under the cap.
                if (this.remainingItemStacks[count].quantity > 0 && building.constructionIncomingStorageData.GetAmountOfItem(remainingItemStacks[count].itemTypeId) < maxItemAmount)
                {
                    this.nextItemTypeIdToRecover = this.remainingItemStacks[count].itemTypeId;
                    anyItemForDeconstruction = true;
                    break;
                }
            }
        }

        if (!anyItemForDeconstruction)
            return false;

        unit.HeadToDeconstructionWork();

        return true;
    }

    public bool OnDeconstructionUnitReachWork(Unit unit)
    {
        this.workingUnits.Add(unit);

        // Every step takes the same fixed time of 5.
        var time = 5;
        unit.StartDeconstructionProcessing(time);
        this.state = State.PROCESSING;

        return true;
    }

    /// <summary>
    /// Returns false even when the last item is recovered.
    /// </summary>
    public bool OnCompleteBuilderProcessing(Unit unit)
    {
        this.workingUnits.Remove(unit);

        this.state = State.IDLE;

        //  recover the item
        var item = Game.instance.CreateItem(this.nextItemTypeIdToRecover, building.ownerData.owner, building, unit);

        // The new item goes straight into construction storage, where TryRecoverConstructionItem
        // can hand it to a utility unit.
        building.constructionStorageData.AllocateItem(item);
        building.constructionStorageData.AddItem(item);

        {
            foreach (var stack in this.remainingItemStacks)
            {
                if (stack.itemTypeId == this.nextItemTypeIdToRecover)
                {
                    stack.quantity--;
                    break;
                }
            }
        }

        if (IsComplete())
        {
            building.ownerData.owner.CreateBuildingDismantledNotification(building);
        }

        // Prompts utility units so the new item gets carried away.
        building.ForceUtilityIdleCheck();

        return false;
    }

    public bool IsComplete()
    {
        foreach (var itemStack in this.remainingItemStacks)
        {
            if (itemStack.quantity > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Progress counts removed items plus working units' partial progress; with 10 total, 4 left
    /// and one unit at 0.5, it gives 1 - 3.5/10 = 0.65.
    /// </summary>
    public float GetProgress()
    {
        var totalAmount = 0;

        foreach (var itemStack in remainingItemStacks)
        {
            totalAmount += itemStack.quantity;
        }

        var additionalFromWorkingUnits = 0f;
        for (int i = 0; i < workingUnits.Count; i++)
        {
            additionalFromWorkingUnits += workingUnits[i].GetProgress();
        }

        return 1f - ((totalAmount - additionalFromWorkingUnits) / totalItemCount);
    }

    /// <summary>
    /// Field order must match Deserialise, which reads every field unconditionally.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.state, buffer, offset);
        offset = DataEncoder.EncodeList<ItemStack>(this.remainingItemStacks, buffer, offset);
        offset = DataEncoder.Encode(this.totalItemCount, buffer, offset);
        offset = DataEncoder.EncodeEntities<Unit>(this.workingUnits, buffer, offset);
        offset = DataEncoder.Encode(nextItemTypeIdToRecover, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.state, buffer, offset);
        offset = DataEncoder.DecodeList<ItemStack>(out this.remainingItemStacks, buffer, offset);
        offset = DataEncoder.Decode(out this.totalItemCount, buffer, offset);
        offset = DataEncoder.DecodeEntities(out this.ppWorkingUnitsUIds, buffer, offset);
        offset = DataEncoder.Decode(out nextItemTypeIdToRecover, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
