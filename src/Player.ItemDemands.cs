/*
 * Keeps a player's open item and item-category demands, the urgent-demand building counts drawn
 * from them, cached priority orderings, and rolling day and week histories of item rates and
 * quantities. New demands go through DemandItem or DemandCategoryItem, which either adjust the
 * building's existing demand or create one, register it with the player, the building and the
 * game's check schedule, and record urgency. Completion, removal and urgency changes undo or
 * update the same registrations, so the per-item and per-category sets of urgent building uids
 * stay in step with the demand lists. The history methods run on timestamps they reschedule
 * themselves, each pushing one sample per call and, every quarter of a day's records, a week
 * average.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Player : ISerialisable
{
    /// <summary>
    /// Rebuilds the ordered list for one item type and source type from its priority map, which
    /// maps an int key to an int priority. The keys are sorted by ascending priority, so {5:2, 3:0,
    /// 7:1} becomes [3, 7, 5]. The outer dictionary must already hold an inner dictionary for
    /// itemTypeId.
    /// </summary>
    void CreateOrderedItemConsumptionSourceTypeBuildingTypePrioritiesList(ItemID itemTypeId, ItemDemandBase.SourceType sourceType)
    {
        // A fresh list replaces any cached one, so repeated calls never append to old results.
        orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType] =
             new List<int>();
        // The pairs are copied into a list because a dictionary cannot be sorted in place.
        var tempList = new List<KeyValuePair<int, int>>();
        foreach (var entry in itemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType])
        {
            tempList.Add(entry);
        }
        // List.Sort is not stable, so keys with equal priority may come out in any order.
        tempList.Sort(delegate (KeyValuePair<int, int> entry1, KeyValuePair<int, int> entry2)
        {
            return entry1.Value.CompareTo(entry2.Value);
        });
        for (int i = 0; i < tempList.Count; i++)
        {
            orderedItemConsumptionSourceTypeBuildingTypePrioritiesDict[itemTypeId][sourceType].Add(tempList[i].Key);
        }
    }

    /// <summary>
    /// Returns the category's keys in ascending priority order, building and caching the list on
    /// first use. Null means no priority map exists for this category or source type. An empty
    /// cached list counts as not built, so it is rebuilt on every call; a non-empty cached list is
    /// never rebuilt here.
    /// </summary>
    public List<int> GetOrderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesList(Item.Category itemCategory, ItemDemandBase.SourceType sourceType)
    {
        if (!itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemCategory))
        {
            return null;
        }
        if (!itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory].ContainsKey(sourceType))
        {
            return null;
        }
        // An absent or empty inner dictionary is replaced by a new one using the custom
        // source-type comparer before the list lookup below.
        if (!orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict.ContainsKey(itemCategory)
        || orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory].Count == 0)
        {
            orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory] =
             new Dictionary<ItemDemandBase.SourceType, List<int>>(ItemDemandBaseSourceTypeComparer.instance);
        }
        if (!orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory].ContainsKey(sourceType)
        || orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Count == 0)
        {
            CreateOrderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesList(itemCategory, sourceType);
        }

        return orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType];
    }
    /// <summary>
    /// Builds the cached ordered list for a category and source type the same way the item-type
    /// version does. Callers must first ensure the inner dictionary for itemCategory exists, as the
    /// getter above does.
    /// </summary>
    void CreateOrderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesList(Item.Category itemCategory, ItemDemandBase.SourceType sourceType)
    {
        orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType] =
             new List<int>();
        var tempList = new List<KeyValuePair<int, int>>();
        foreach (var entry in itemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType])
        {
            tempList.Add(entry);
        }
        tempList.Sort(delegate (KeyValuePair<int, int> entry1, KeyValuePair<int, int> entry2)
        {
            return entry1.Value.CompareTo(entry2.Value);
        });
        for (int i = 0; i < tempList.Count; i++)
        {
            orderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesDict[itemCategory][sourceType].Add(tempList[i].Key);
        }
    }


    /// <summary>
    /// Creates or updates the building's demand for itemTypeId from sourceType and returns it. When
    /// upToAmount is given (above -1) on an existing demand, the amount becomes the gap to that
    /// target: a demand of 3 with upToAmount 5 is changed by 2, and with upToAmount 2 by -1. For a
    /// new demand upToAmount is ignored and amount is used as given.
    /// </summary>
    public ItemDemand DemandItem(Building building, ItemID itemTypeId, int amount, ItemDemandBase.SourceType sourceType, int upToAmount = -1)
    {
        var itemCategory = itemTypeId.ToInfo().category;
        // The AI hook is told about every request, including ones that only change an existing
        // demand.
        if (ai2 != null)
        {
            ai2.OnDemandItem(itemTypeId);
        }
        var itemDemand = building.GetItemDemand(itemTypeId, sourceType);
        if (itemDemand != null)
        {
            // Reusing the existing demand keeps one demand per building, item and source type, and
            // leaves its urgency and the urgent sets unchanged.
            if (upToAmount > -1)
            {
                amount = upToAmount - itemDemand.amount;
            }
            itemDemand.ChangeAmount(amount);
            return itemDemand;
        }

        // Urgency is chosen by the building only when the demand is first created.
        var urgency = building.ShouldDemandBeUrgent(sourceType, itemTypeId);
        itemDemand = new ItemDemand()
        {
            createdTick = Game.instance.gameTick,
            player = this,
            sourceType = sourceType,
            sourcingBuilding = building,
            itemTypeId = itemTypeId,
            amount = amount,
            urgency = urgency
        };

        // The demand is registered in four places: this player's list, the urgent sets, the
        // building, and the game's check schedule. Removal paths below undo each of these.
        itemDemands.Add(itemDemand);

        // Items without a set in either urgent dictionary simply skip that registration.
        if (urgency == ItemDemandUrgency.URGENT)
        {
            HashSet<int> uIdHash;
            if (itemUrgentDemandBuildingUIdHashDict.TryGetValue(itemTypeId, out uIdHash))
            {
                // HashSet.Add returns false for a building already counted, so a second urgent
                // demand from the same building does not raise the count.
                if (uIdHash.Add(building.uid))
                {
                    itemUrgentDemandBuildingCountDict[itemTypeId] = uIdHash.Count;
                }
            }
            HashSet<int> uIdHash2;
            if (itemCategoryUrgentDemandBuildingUIdHashes.TryGetValue(itemCategory, out uIdHash2))
            {
                if (uIdHash2.Add(building.uid))
                {
                    // Here the category count takes the category set's size alone, not the union
                    // of item and category sets that UpdateItemCategoryUrgentBuildingCounts
                    // computes.
                    itemCategoryUrgentDemandBuildingCounts[itemCategory] = uIdHash2.Count;
                }
            }
        }
        building.AddItemDemand(itemDemand);

        // The first check is scheduled for the next tick, not the current one.
        Game.instance.MarkItemDemand(itemDemand, Game.instance.gameTick + 1);
        return itemDemand;
    }
    /// <summary>
    /// Moves the sourcing building into or out of the urgent sets after a demand's urgency changes.
    /// An ItemDemand updates both its item's set and its category's set; an ItemCategoryDemand
    /// updates only its category's set, since itemTypeId stays _NONE.
    /// </summary>
    public void OnItemDemandBaseUrgencyChanged(ItemDemandBase itemDemandBase)
    {
        var itemTypeId = ItemID._NONE;
        var itemCategory = Item.Category._NONE;
        if (itemDemandBase as ItemDemand != null)
        {
            itemTypeId = (itemDemandBase as ItemDemand).itemTypeId;
            itemCategory = (itemDemandBase as ItemDemand).itemTypeId.ToInfo().category;
        }
        else if (itemDemandBase as ItemCategoryDemand != null)
        {
            itemCategory = (itemDemandBase as ItemCategoryDemand).category;
        }
        // Item-level counts are set straight from the set size, as in DemandItem.
        if (itemTypeId != ItemID._NONE)
        {
            if (itemDemandBase.urgency == ItemDemandUrgency.URGENT)
            {
                HashSet<int> uIdHash;
                if (itemUrgentDemandBuildingUIdHashDict.TryGetValue(itemTypeId, out uIdHash))
                {
                    if (uIdHash.Add(itemDemandBase.sourcingBuilding.uid))
                    {
                        itemUrgentDemandBuildingCountDict[itemTypeId] = uIdHash.Count;
                    }
                }
            }
            else
            {
                HashSet<int> uIdHash;
                if (itemUrgentDemandBuildingUIdHashDict.TryGetValue(itemTypeId, out uIdHash))
                {
                    // Removal drops the building uid whatever other urgent demands that building
                    // holds for the same item.
                    if (uIdHash.Remove(itemDemandBase.sourcingBuilding.uid))
                    {
                        itemUrgentDemandBuildingCountDict[itemTypeId] = uIdHash.Count;
                    }
                }
            }
        }
        // Category counts are recomputed as a union only when a set actually changed.
        if (itemCategory != Item.Category._NONE)
        {
            if (itemDemandBase.urgency == ItemDemandUrgency.URGENT)
            {
                HashSet<int> uIdHash;
                if (itemCategoryUrgentDemandBuildingUIdHashes.TryGetValue(itemCategory, out uIdHash))
                {
                    if (uIdHash.Add(itemDemandBase.sourcingBuilding.uid))
                    {
                        UpdateItemCategoryUrgentBuildingCounts(itemTypeId, itemCategory);
                    }
                }
            }
            else
            {
                HashSet<int> uIdHash;
                if (itemCategoryUrgentDemandBuildingUIdHashes.TryGetValue(itemCategory, out uIdHash))
                {
                    if (uIdHash.Remove(itemDemandBase.sourcingBuilding.uid))
                    {
                        UpdateItemCategoryUrgentBuildingCounts(itemTypeId, itemCategory);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sets the category's urgent building count to the number of distinct building uids across
    /// every item set in the category plus the category's own set. For example, item sets {1,2} and
    /// {2,3} with category set {4} give {1,2,3,4}, a count of 4. Every item in the category must
    /// have an entry in the item urgent dictionary, and the category must have one in the category
    /// dictionary, or the lookups throw.
    /// </summary>
    void UpdateItemCategoryUrgentBuildingCounts(ItemID itemTypeId, Item.Category itemCategory)
    {
        // The shared scratch set is cleared first because it persists between calls.
        tempBuildingUIdHash.Clear();
        var categoryItems = Game.instance.codex.GetItemsByCategory(itemCategory);
        foreach (var itemID in categoryItems)
        {
            var buildingUIdHash = itemUrgentDemandBuildingUIdHashDict[itemID];
            foreach (var buildingUId in buildingUIdHash)
            {
                tempBuildingUIdHash.Add(buildingUId);
            }
        }
        var buildingUIdHash2 = itemCategoryUrgentDemandBuildingUIdHashes[itemCategory];
        foreach (var buildingUId in buildingUIdHash2)
        {
            tempBuildingUIdHash.Add(buildingUId);
        }
        itemCategoryUrgentDemandBuildingCounts[itemCategory] = tempBuildingUIdHash.Count;
    }
    /// <summary>
    /// Closes a fulfilled item demand, undoing every registration DemandItem made. The urgent item
    /// and category sets and the category count are updated before the demand leaves the building
    /// and the game's schedule.
    /// </summary>
    public void CompleteItemDemand(ItemDemand itemDemand)
    {
        var itemTypeId = itemDemand.itemTypeId;
        var itemCategory = itemDemand.itemTypeId.ToInfo().category;

        itemDemands.Remove(itemDemand);

        bool needsUpdatingItemCategoryBuildingCount = false;
        // A logs demand from a sawmill always triggers a category recount, even when neither
        // urgent set changed.
        if (itemTypeId == ItemID.LOGS && itemDemand.sourcingBuilding.typeId == BuildingID.Sawmill)
        {
            needsUpdatingItemCategoryBuildingCount = true;
        }
        // Indexing directly assumes both urgent dictionaries hold entries for this item and its
        // category.
        if (itemUrgentDemandBuildingUIdHashDict[itemTypeId].Remove(itemDemand.sourcingBuilding.uid))
        {
            itemUrgentDemandBuildingCountDict[itemTypeId] = itemUrgentDemandBuildingUIdHashDict[itemTypeId].Count;
            needsUpdatingItemCategoryBuildingCount = true;
        }
        if (itemCategoryUrgentDemandBuildingUIdHashes[itemCategory].Remove(itemDemand.sourcingBuilding.uid))
        {
            needsUpdatingItemCategoryBuildingCount = true;
        }
        if (needsUpdatingItemCategoryBuildingCount)
        {
            UpdateItemCategoryUrgentBuildingCounts(itemTypeId, itemCategory);
        }

        itemDemand.sourcingBuilding.RemoveItemDemand(itemDemand);

        Game.instance.RemoveItemDemand(itemDemand);

        return;
    }
    /// <summary>
    /// Each RemoveItemDemands overload walks the list from the end, because RemoveItemDemand
    /// deletes from itemDemands and a reverse index keeps the entries still to visit at their
    /// positions.
    /// </summary>
    public void RemoveItemDemands(Building building)
    {
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            if (itemDemands[i].sourcingBuilding == building)
            {
                RemoveItemDemand(itemDemands[i]);
            }
        }
    }
    /// <summary>
    /// Removes every demand with this source type across all of this player's buildings.
    /// </summary>
    public void RemoveItemDemands(ItemDemandBase.SourceType sourceType)
    {
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            if (itemDemands[i].sourceType == sourceType)
            {
                RemoveItemDemand(itemDemands[i]);
            }
        }
    }
    public void RemoveItemDemands(ItemDemandBase.SourceType sourceType, Building building)
    {
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            if (itemDemands[i].sourceType == sourceType
            && itemDemands[i].sourcingBuilding == building)
            {
                RemoveItemDemand(itemDemands[i]);
            }
        }
    }
    /// <summary>
    /// Matches one building, source type and item; unlike AdjustItemDemand it removes every match,
    /// not just the first.
    /// </summary>
    public void RemoveItemDemands(ItemDemandBase.SourceType sourceType, Building building, ItemID itemTypeId)
    {
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            if (itemDemands[i].sourceType == sourceType
            && itemDemands[i].sourcingBuilding == building
            && itemDemands[i].itemTypeId == itemTypeId)
            {
                RemoveItemDemand(itemDemands[i]);
            }
        }
    }
    /// <summary>
    /// Sets the matching demand to an absolute amount and schedules it for a check next tick, or
    /// creates a new demand with that amount if none matches. Only the last matching demand in the
    /// list is changed, because the loop breaks on the first hit from the end.
    /// </summary>
    public void AdjustItemDemand(ItemDemandBase.SourceType sourceType, Building building, ItemID itemTypeId, int newAmount)
    {
        bool wasDemand = false;
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            if (itemDemands[i].sourceType == sourceType
            && itemDemands[i].sourcingBuilding == building
            && itemDemands[i].itemTypeId == itemTypeId)
            {
                // SetAmount sets the value outright, whereas DemandItem passes a change to
                // ChangeAmount.
                itemDemands[i].SetAmount(newAmount);
                Game.instance.MarkItemDemand(itemDemands[i], Game.instance.gameTick + 1);
                wasDemand = true;
                break;
            }
        }
        if (!wasDemand)
        {
            // No upToAmount is passed, so the new demand starts at exactly newAmount.
            DemandItem(building, itemTypeId, newAmount, sourceType);
        }
    }
    /// <summary>
    /// Removes a demand without completing it, undoing the same registrations as
    /// CompleteItemDemand. A demand missing from the list is logged, but the cleanup of the urgent
    /// sets, the building and the game still runs.
    /// </summary>
    public void RemoveItemDemand(ItemDemand itemDemand)
    {
        var itemTypeId = itemDemand.itemTypeId;
        var itemCategory = itemDemand.itemTypeId.ToInfo().category;

        if (!itemDemands.Remove(itemDemand))
        {
            Debug.LogErrorFormat("ItemDemand[{0}] not in list for player: {1}", itemDemand, name);
        }
        // If both sets drop the building, the category count is recomputed twice; the second
        // result is the one kept.
        if (itemUrgentDemandBuildingUIdHashDict[itemTypeId].Remove(itemDemand.sourcingBuilding.uid))
        {
            itemUrgentDemandBuildingCountDict[itemTypeId] = itemUrgentDemandBuildingUIdHashDict[itemTypeId].Count;
            UpdateItemCategoryUrgentBuildingCounts(itemTypeId, itemCategory);
        }
        if (itemCategoryUrgentDemandBuildingUIdHashes[itemCategory].Remove(itemDemand.sourcingBuilding.uid))
        {
            UpdateItemCategoryUrgentBuildingCounts(itemTypeId, itemCategory);
        }

        itemDemand.sourcingBuilding.RemoveItemDemand(itemDemand);

        Game.instance.RemoveItemDemand(itemDemand);
    }
    /// <summary>
    /// Schedules a check for every item, category and unit demand that has none pending, shown by a
    /// checkTick of -1. The checks are spread one per tick, with one counter shared across all
    /// three lists: at tick 100 with two idle item demands and one idle category demand, they are
    /// marked for 101, 102 and 103.
    /// </summary>
    public void RecheckAllItemDemands()
    {
        int nextCheckTick = Game.instance.gameTick + 1;
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            var itemDemand = itemDemands[i];
            if (itemDemand.checkTick == -1)
            {
                Game.instance.MarkItemDemand(itemDemand, nextCheckTick);
                nextCheckTick++;
            }
        }
        for (int i = itemCategoryDemands.Count - 1; i >= 0; i--)
        {
            var itemCategoryDemand = itemCategoryDemands[i];
            if (itemCategoryDemand.checkTick == -1)
            {
                Game.instance.MarkItemCategoryDemand(itemCategoryDemand, nextCheckTick);
                nextCheckTick++;
            }
        }
        for (int i = unitDemands.Count - 1; i >= 0; i--)
        {
            var unitDemand = unitDemands[i];
            if (unitDemand.checkTick == -1)
            {
                Game.instance.MarkUnitDemand(unitDemand, nextCheckTick);
                nextCheckTick++;
            }
        }
    }
    /// <summary>
    /// Like RecheckAllItemDemands, but only for demands on this item or on its category, and unit
    /// demands are left alone.
    /// </summary>
    public void RecheckItemDemands(ItemID itemTypeId)
    {
        var itemCategory = itemTypeId.ToInfo().category;
        int nextCheckTick = Game.instance.gameTick + 1;
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            var itemDemand = itemDemands[i];
            if (itemDemand.itemTypeId == itemTypeId && itemDemand.checkTick == -1)
            {
                Game.instance.MarkItemDemand(itemDemand, nextCheckTick);
                nextCheckTick++;
            }
        }
        for (int i = itemCategoryDemands.Count - 1; i >= 0; i--)
        {
            var itemCategoryDemand = itemCategoryDemands[i];
            if (itemCategoryDemand.category == itemCategory && itemCategoryDemand.checkTick == -1)
            {
                Game.instance.MarkItemCategoryDemand(itemCategoryDemand, nextCheckTick);
                nextCheckTick++;
            }
        }
    }
    /// <summary>
    /// Creates or adds to the building's demand for any item in itemCategory and returns it. An
    /// existing demand only has its amount changed by amount; urgency is fixed when the demand is
    /// created.
    /// </summary>
    public ItemCategoryDemand DemandCategoryItem(Building building, Item.Category itemCategory, int amount, ItemDemandBase.SourceType sourceType)
    {
        // The existing demand is looked up before the AI hook runs, and the hook runs whether or
        // not one exists.
        var itemCategoryDemand = building.GetItemCategoryDemand(itemCategory, sourceType);
        if (ai2 != null)
        {
            ai2.OnDemandItemCategory(itemCategory);
        }
        if (itemCategoryDemand != null)
        {
            itemCategoryDemand.ChangeAmount(amount);
            return itemCategoryDemand;
        }

        var urgency = building.ShouldDemandBeUrgent(sourceType, itemCategory);
        itemCategoryDemand = new ItemCategoryDemand()
        {
            createdTick = Game.instance.gameTick,
            player = this,
            sourceType = sourceType,
            sourcingBuilding = building,
            category = itemCategory,
            amount = amount,
            urgency = urgency
        };

        itemCategoryDemands.Add(itemCategoryDemand);

        HashSet<int> uIdHash;
        // Only the category set is touched, so the recount passes _NONE as the item.
        if (urgency == ItemDemandUrgency.URGENT
        && itemCategoryUrgentDemandBuildingUIdHashes.TryGetValue(itemCategory, out uIdHash))
        {
            if (uIdHash.Add(building.uid))
            {
                UpdateItemCategoryUrgentBuildingCounts(ItemID._NONE, itemCategory);
            }
        }

        // Here the demand is scheduled before it is added to the building, the reverse of
        // DemandItem's order.
        Game.instance.MarkItemCategoryDemand(itemCategoryDemand, Game.instance.gameTick + 1);

        building.AddItemCategoryDemand(itemCategoryDemand);
        return itemCategoryDemand;
    }
    public void OnSourcedItemCategoryDemand(ItemCategoryDemand itemCategoryDemand)
    {

    }
    /// <summary>
    /// Closes a fulfilled category demand. The body matches RemoveItemCategoryDemand: it drops the
    /// demand from the list, the urgent category set, the building and the game's schedule, and
    /// recounts the category when its set changed.
    /// </summary>
    public void CompleteItemCategoryDemand(ItemCategoryDemand itemCategoryDemand)
    {
        itemCategoryDemands.Remove(itemCategoryDemand);
        if (itemCategoryUrgentDemandBuildingUIdHashes[itemCategoryDemand.category].Remove(itemCategoryDemand.sourcingBuilding.uid))
        {
            UpdateItemCategoryUrgentBuildingCounts(ItemID._NONE, itemCategoryDemand.category);
        }

        itemCategoryDemand.sourcingBuilding.RemoveItemCategoryDemand(itemCategoryDemand);
        Game.instance.RemoveItemCategoryDemand(itemCategoryDemand);

        return;
    }
    /// <summary>
    /// Like the item overloads, these walk backwards because each removal shrinks
    /// itemCategoryDemands.
    /// </summary>
    public void RemoveItemCategoryDemands(Building building)
    {
        for (int i = itemCategoryDemands.Count - 1; i >= 0; i--)
        {
            if (itemCategoryDemands[i].sourcingBuilding == building)
            {
                RemoveItemCategoryDemand(itemCategoryDemands[i]);
            }
        }
    }
    public void RemoveItemCategoryDemands(ItemDemandBase.SourceType sourceType)
    {
        for (int i = itemCategoryDemands.Count - 1; i >= 0; i--)
        {
            if (itemCategoryDemands[i].sourceType == sourceType)
            {
                RemoveItemCategoryDemand(itemCategoryDemands[i]);
            }
        }
    }
    public void RemoveItemCategoryDemands(ItemDemandBase.SourceType sourceType, Building building)
    {
        for (int i = itemCategoryDemands.Count - 1; i >= 0; i--)
        {
            if (itemCategoryDemands[i].sourceType == sourceType
            && itemCategoryDemands[i].sourcingBuilding == building)
            {
                RemoveItemCategoryDemand(itemCategoryDemands[i]);
            }
        }
    }
    public void RemoveItemCategoryDemands(ItemDemandBase.SourceType sourceType, Building building, Item.Category category)
    {
        for (int i = itemCategoryDemands.Count - 1; i >= 0; i--)
        {
            if (itemCategoryDemands[i].sourceType == sourceType
            && itemCategoryDemands[i].sourcingBuilding == building
            && itemCategoryDemands[i].category == category)
            {
                RemoveItemCategoryDemand(itemCategoryDemands[i]);
            }
        }
    }
    /// <summary>
    /// Unlike RemoveItemDemand, a demand missing from the list is not logged; the rest of the
    /// cleanup runs regardless.
    /// </summary>
    public void RemoveItemCategoryDemand(ItemCategoryDemand itemCategoryDemand)
    {
        itemCategoryDemands.Remove(itemCategoryDemand);
        if (itemCategoryUrgentDemandBuildingUIdHashes[itemCategoryDemand.category].Remove(itemCategoryDemand.sourcingBuilding.uid))
        {
            UpdateItemCategoryUrgentBuildingCounts(ItemID._NONE, itemCategoryDemand.category);
        }

        itemCategoryDemand.sourcingBuilding.RemoveItemCategoryDemand(itemCategoryDemand);
        Game.instance.RemoveItemCategoryDemand(itemCategoryDemand);
    }
    /// <summary>
    /// Returns the player's own list, not a copy, so changes by callers alter this player's
    /// demands.
    /// </summary>
    public List<ItemDemand> GetItemDemands()
    {
        return itemDemands;
    }
    /// <summary>
    /// Counts demand entries for the item, not their amounts: two demands of 10 and 1 give 2.
    /// </summary>
    public int GetItemDemandCount(ItemID itemTypeId)
    {
        var count = 0;
        for (int i = itemDemands.Count - 1; i >= 0; i--)
        {
            if (itemDemands[i].itemTypeId == itemTypeId)
            {
                count++;
            }
        }
        return count;
    }
    public int GetItemCategoryDemandCount(Item.Category itemCategory)
    {
        var count = 0;
        for (int i = itemCategoryDemands.Count - 1; i >= 0; i--)
        {
            if (itemCategoryDemands[i].category == itemCategory)
            {
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Finds this player's buildings and road bridges reachable along paths from the layer, up to
    /// the codex's maximum path-to-flag length, and has each one reassign its transport
    /// connections. The two lists come from the ReusableData pool and are released at the end, so
    /// they must not be kept after this call.
    /// </summary>
    public void RecheckBuildingTransportConnectionsFromLayer(FloorTileLayer layer)
    {
        var buildingList = ReusableData.GetBuildingList();
        var roadBridgeList = ReusableData.GetRoadBridgeList();
        // The shared scratch sets are cleared at both start and end, so stale entries from another
        // caller cannot skip a building here.
        ReusableData.tempPlayerBuildingHash.Clear();
        ReusableData.tempPlayerRoadBridgeHash.Clear();

        FloorTileLayerPathfinder.CalculateEntitiesOnPathFromLayer(
            this, layer, Game.instance.codex.globalInfo.maxPathToFlagLength, 
            ref buildingList, ref roadBridgeList
        );
        foreach (var building in buildingList)
        {
            // The set lets each building reassign only once, even if the pathfinder returns it
            // several times.
            if (ReusableData.tempPlayerBuildingHash.Add(building))
            {
                building.ReassignTransportConnections();
            }
        }
        foreach (var roadBridge in roadBridgeList)
        {
            if (ReusableData.tempPlayerRoadBridgeHash.Add(roadBridge))
            {
                roadBridge.ReassignTransportConnections();
            }
        }
        
        ReusableData.Release(buildingList);
        ReusableData.Release(roadBridgeList);
        ReusableData.tempPlayerBuildingHash.Clear();
        ReusableData.tempPlayerRoadBridgeHash.Clear();
    }

    public void OnAddItem(Item item)
    {
        items.Add(item);
    }
    public void OnDestroyItem(Item item)
    {
        items.Remove(item);
    }

    /// <summary>
    /// Pushes one sample of each item's and category's current and maximum production and
    /// consumption scores into its day queue, which holds at most recordsPerDay samples with the
    /// oldest dropped. When the week counter rolls over, it also pushes each day queue's average
    /// into a week queue capped at 28 entries. It then reschedules itself through the game's player
    /// timestamps.
    /// </summary>
    public void ProcessItemRateHistory()
    {
        var recordsPerDay = Game.instance.codex.playerInfo.playerItemRateRecordsPerDay;

        bool processWeek = false;
        // The counter runs from 0 up to recordsPerDay / 4 (integer division), so with 48 records
        // per day a week sample is taken on every 13th call. This check needs an exact match,
        // unlike the >= in ProcessItemQuantityHistory.
        if (countSinceItemCurrentRateLastWeekRecord == recordsPerDay / 4)
        {
            countSinceItemCurrentRateLastWeekRecord = 0;
            processWeek = true;
        }
        else
        {
            countSinceItemCurrentRateLastWeekRecord++;
        }
        foreach (var entry in itemProductionDatas)
        {
            var itemTypeId = entry.Key;
            float currentItemProductionRateScore;
            float maximumItemProductionRateScore;
            // Item samples use ItemStatsMode.NOW, while the category loop below uses LAST_DAY.
            CalculateGlobalItemProductionScores(itemTypeId, out currentItemProductionRateScore, out maximumItemProductionRateScore, ItemStatsMode.NOW);

            float currentItemConsumptionRateScore;
            float maximumItemConsumptionRateScore;
            CalculateGlobalItemConsumptionScores(itemTypeId, out currentItemConsumptionRateScore, out maximumItemConsumptionRateScore, ItemStatsMode.NOW);

            if (!itemCurrentProductionRateDayHistoryDict.ContainsKey(itemTypeId))
            {
                Debug.Log("-NOPE--itemTypeId:" + itemTypeId);
            }
            // Each item in itemProductionDatas must already have all four day queues and four week
            // queues; only the production day queue is checked first, and the check only logs.
            itemCurrentProductionRateDayHistoryDict[itemTypeId].Enqueue(currentItemProductionRateScore);
            if (itemCurrentProductionRateDayHistoryDict[itemTypeId].Count > recordsPerDay)
            {
                itemCurrentProductionRateDayHistoryDict[itemTypeId].Dequeue();
            }

            itemMaximumProductionRateDayHistoryDict[itemTypeId].Enqueue(maximumItemProductionRateScore);
            if (itemMaximumProductionRateDayHistoryDict[itemTypeId].Count > recordsPerDay)
            {
                itemMaximumProductionRateDayHistoryDict[itemTypeId].Dequeue();
            }

            itemCurrentConsumptionRateDayHistoryDict[itemTypeId].Enqueue(currentItemConsumptionRateScore);
            if (itemCurrentConsumptionRateDayHistoryDict[itemTypeId].Count > recordsPerDay)
            {
                itemCurrentConsumptionRateDayHistoryDict[itemTypeId].Dequeue();
            }

            itemMaximumConsumptionRateDayHistoryDict[itemTypeId].Enqueue(maximumItemConsumptionRateScore);
            if (itemMaximumConsumptionRateDayHistoryDict[itemTypeId].Count > recordsPerDay)
            {
                itemMaximumConsumptionRateDayHistoryDict[itemTypeId].Dequeue();
            }

            if (processWeek)
            {
                float totalHistoryRates = 0f;
                foreach (var rate in itemCurrentProductionRateDayHistoryDict[itemTypeId])
                {
                    totalHistoryRates += rate;
                }
                // The sum is divided by recordsPerDay even if the queue holds fewer samples: 12
                // samples totalling 600 with 48 records per day give 12.5, which Mathf.RoundToInt
                // rounds to the even 12.
                int avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemCurrentProductionRateWeekHistoryDict[itemTypeId].Enqueue(avg);
                if (itemCurrentProductionRateWeekHistoryDict[itemTypeId].Count > 28)
                {
                    itemCurrentProductionRateWeekHistoryDict[itemTypeId].Dequeue();
                }

                totalHistoryRates = 0f;
                foreach (var rate in itemMaximumProductionRateDayHistoryDict[itemTypeId])
                {
                    totalHistoryRates += rate;
                }
                avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemMaximumProductionRateWeekHistoryDict[itemTypeId].Enqueue(avg);
                if (itemMaximumProductionRateWeekHistoryDict[itemTypeId].Count > 28)
                {
                    itemMaximumProductionRateWeekHistoryDict[itemTypeId].Dequeue();
                }

                totalHistoryRates = 0f;
                foreach (var rate in itemCurrentConsumptionRateDayHistoryDict[itemTypeId])
                {
                    totalHistoryRates += rate;
                }
                avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemCurrentConsumptionRateWeekHistoryDict[itemTypeId].Enqueue(avg);
                if (itemCurrentConsumptionRateWeekHistoryDict[itemTypeId].Count > 28)
                {
                    itemCurrentConsumptionRateWeekHistoryDict[itemTypeId].Dequeue();
                }

                totalHistoryRates = 0f;
                foreach (var rate in itemMaximumConsumptionRateDayHistoryDict[itemTypeId])
                {
                    totalHistoryRates += rate;
                }
                avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemMaximumConsumptionRateWeekHistoryDict[itemTypeId].Enqueue(avg);
                if (itemMaximumConsumptionRateWeekHistoryDict[itemTypeId].Count > 28)
                {
                    itemMaximumConsumptionRateWeekHistoryDict[itemTypeId].Dequeue();
                }
            }
        }

        // Same sampling and week averaging as the item loop, for each category in
        // itemCategoryProductionDatas.
        foreach (var entry in itemCategoryProductionDatas)
        {
            float currentItemCategoryProductionRateScore = 0f;
            float maximumItemCategoryProductionRateScore = 0f;
            float currentItemCategoryConsumptionRateScore = 0f;
            float maximumItemCategoryConsumptionRateScore = 0f;

            CalculateGlobalItemCategoryProductionScores(entry.Key, out currentItemCategoryProductionRateScore, out maximumItemCategoryProductionRateScore, ItemStatsMode.LAST_DAY);
            CalculateGlobalItemCategoryConsumptionScores(entry.Key, out currentItemCategoryConsumptionRateScore, out maximumItemCategoryConsumptionRateScore, ItemStatsMode.LAST_DAY);

            itemCategoryCurrentProductionRateDayHistoryDict[entry.Key].Enqueue(currentItemCategoryProductionRateScore);
            if (itemCategoryCurrentProductionRateDayHistoryDict[entry.Key].Count > recordsPerDay)
            {
                itemCategoryCurrentProductionRateDayHistoryDict[entry.Key].Dequeue();
            }

            itemCategoryMaximumProductionRateDayHistoryDict[entry.Key].Enqueue(maximumItemCategoryProductionRateScore);
            if (itemCategoryMaximumProductionRateDayHistoryDict[entry.Key].Count > recordsPerDay)
            {
                itemCategoryMaximumProductionRateDayHistoryDict[entry.Key].Dequeue();
            }

            itemCategoryCurrentConsumptionRateDayHistoryDict[entry.Key].Enqueue(currentItemCategoryConsumptionRateScore);
            if (itemCategoryCurrentConsumptionRateDayHistoryDict[entry.Key].Count > recordsPerDay)
            {
                itemCategoryCurrentConsumptionRateDayHistoryDict[entry.Key].Dequeue();
            }

            itemCategoryMaximumConsumptionRateDayHistoryDict[entry.Key].Enqueue(maximumItemCategoryConsumptionRateScore);
            if (itemCategoryMaximumConsumptionRateDayHistoryDict[entry.Key].Count > recordsPerDay)
            {
                itemCategoryMaximumConsumptionRateDayHistoryDict[entry.Key].Dequeue();
            }

            if (processWeek)
            {
                float totalHistoryRates = 0f;
                foreach (var rate in itemCategoryCurrentProductionRateDayHistoryDict[entry.Key])
                {
                    totalHistoryRates += rate;
                }
                int avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemCategoryCurrentProductionRateWeekHistoryDict[entry.Key].Enqueue(avg);
                if (itemCategoryCurrentProductionRateWeekHistoryDict[entry.Key].Count > 28)
                {
                    itemCategoryCurrentProductionRateWeekHistoryDict[entry.Key].Dequeue();
                }

                totalHistoryRates = 0f;
                foreach (var rate in itemCategoryMaximumProductionRateDayHistoryDict[entry.Key])
                {
                    totalHistoryRates += rate;
                }
                avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemCategoryMaximumProductionRateWeekHistoryDict[entry.Key].Enqueue(avg);
                if (itemCategoryMaximumProductionRateWeekHistoryDict[entry.Key].Count > 28)
                {
                    itemCategoryMaximumProductionRateWeekHistoryDict[entry.Key].Dequeue();
                }

                totalHistoryRates = 0f;
                foreach (var rate in itemCategoryCurrentConsumptionRateDayHistoryDict[entry.Key])
                {
                    totalHistoryRates += rate;
                }
                avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemCategoryCurrentConsumptionRateWeekHistoryDict[entry.Key].Enqueue(avg);
                if (itemCategoryCurrentConsumptionRateWeekHistoryDict[entry.Key].Count > 28)
                {
                    itemCategoryCurrentConsumptionRateWeekHistoryDict[entry.Key].Dequeue();
                }

                totalHistoryRates = 0f;
                foreach (var rate in itemCategoryMaximumConsumptionRateDayHistoryDict[entry.Key])
                {
                    totalHistoryRates += rate;
                }
                avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemCategoryMaximumConsumptionRateWeekHistoryDict[entry.Key].Enqueue(avg);
                if (itemCategoryMaximumConsumptionRateWeekHistoryDict[entry.Key].Count > 28)
                {
                    itemCategoryMaximumConsumptionRateWeekHistoryDict[entry.Key].Dequeue();
                }
            }
        }


        // The next run is CASH_MONEY_RECORDS_PROCESS_INTERVAL / recordsPerDay ticks ahead, so
        // recordsPerDay runs span one interval.
        Game.instance.MarkNextPlayerTimestamp(this, Game.instance.gameTick + CASH_MONEY_RECORDS_PROCESS_INTERVAL / recordsPerDay, 50);
    }
    /// <summary>
    /// Records each item's and category's current quantity into day queues capped at recordsPerDay,
    /// with week averages of 28 entries at most, reschedules itself, and notifies listeners when
    /// this player is the local one.
    /// </summary>
    public void ProcessItemQuantityHistory()
    {
        var recordsPerDay = Game.instance.codex.playerInfo.playerItemQuantityRecordsPerDay;
        bool processWeek = false;
        // A count past the interval, as older saves can hold, also starts over.
        if (countSinceItemQuantityLastWeekRecord >= recordsPerDay / 4)
        {
            countSinceItemQuantityLastWeekRecord = 0;
            processWeek = true;
        }
        else
        {
            countSinceItemQuantityLastWeekRecord++;
        }

        // Day queues are created here on first use, but the week queue must already exist when
        // processWeek is set.
        foreach (var entry in itemQuantityDict)
        {
            if (!itemQuantityDayHistoryDict.ContainsKey(entry.Key))
            {
                itemQuantityDayHistoryDict[entry.Key] = new Queue<int>();
            }
            itemQuantityDayHistoryDict[entry.Key].Enqueue(entry.Value);
            if (itemQuantityDayHistoryDict[entry.Key].Count > recordsPerDay)
            {
                itemQuantityDayHistoryDict[entry.Key].Dequeue();
            }

            if (processWeek)
            {
                float totalHistoryRates = 0f;
                foreach (var history in itemQuantityDayHistoryDict[entry.Key])
                {
                    totalHistoryRates += history;
                }
                // As with rates, the average always divides by recordsPerDay, so a queue that is
                // not yet full gives a lower average.
                int avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemQuantityWeekHistoryDict[entry.Key].Enqueue(avg);
                if (itemQuantityWeekHistoryDict[entry.Key].Count > 28)
                {
                    itemQuantityWeekHistoryDict[entry.Key].Dequeue();
                }
            }
        }
        foreach (var entry in itemCategoryQuantityDict)
        {
            if (!itemCategoryQuantityDayHistoryDict.ContainsKey(entry.Key))
            {
                itemCategoryQuantityDayHistoryDict[entry.Key] = new Queue<int>();
            }
            itemCategoryQuantityDayHistoryDict[entry.Key].Enqueue(entry.Value);
            if (itemCategoryQuantityDayHistoryDict[entry.Key].Count > recordsPerDay)
            {
                itemCategoryQuantityDayHistoryDict[entry.Key].Dequeue();
            }

            if (processWeek)
            {
                float totalHistoryRates = 0f;
                foreach (var history in itemCategoryQuantityDayHistoryDict[entry.Key])
                {
                    totalHistoryRates += history;
                }
                int avg = Mathf.RoundToInt(totalHistoryRates / recordsPerDay);
                itemCategoryQuantityWeekHistoryDict[entry.Key].Enqueue(avg);
                if (itemCategoryQuantityWeekHistoryDict[entry.Key].Count > 28)
                {
                    itemCategoryQuantityWeekHistoryDict[entry.Key].Dequeue();
                }
            }
        }

        // Scheduled as in ProcessItemRateHistory, but using the quantity records-per-day setting.
        Game.instance.MarkNextPlayerTimestamp(this, Game.instance.gameTick + CASH_MONEY_RECORDS_PROCESS_INTERVAL / recordsPerDay, 2);

        // The history-changed event goes out only for the player this game instance controls.
        if (IsMe())
        {
            GameEventAggregator.Emit("ME_ITEM_QUANTITY_HISTORY_CHANGED");
        }
    }
}
