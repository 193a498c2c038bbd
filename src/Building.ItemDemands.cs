using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Base component for all buildings
/// </summary>
public partial class Building : Entity {
    #region Item Demands
    /// <summary>
    /// This is called when an item demand with a specific SourceType no longer exists, what was used for consumption i.e. we are smithing and need to remove the smithing item consumption stats because the item demand is no longer needed
    /// </summary>
    public void OnRemoveConsumptionStats(ItemDemandBase.SourceType sourceType, Item.Category itemCategory) {
        // The inner dictionary is keyed by category, so at most one stat matches here. The entry
        // is removed only after the loop because removing it while enumerating Values would
        // invalidate the enumerator.
        if (itemCategoryConsumptionStatsDict.ContainsKey(sourceType)) {
            //Remove all consumption stats on this building with the same source type
            foreach (ItemConsumptionStat stat in itemCategoryConsumptionStatsDict[sourceType].Values) {
                if (stat.itemCategory == itemCategory) {
                    // The owner is told about each stat before it leaves this building's
                    // dictionary, so the owner's totals stay in step with what this building
                    // holds.
                    ownerData.owner.OnRemoveItemConsumptionStat(this, stat);
                }
            }
            //now remove the value in the dictionary
            itemCategoryConsumptionStatsDict[sourceType].Remove(itemCategory);
        }
    }
    /// <summary>
    /// Pausing only flips isActive on both the per-type and per-category stats. Nothing is removed,
    /// so OnResumeConsumptionStats can turn the same objects back on. A source type with no stats
    /// is a no-op.
    /// </summary>
    public void OnPauseConsumptionStats(ItemDemandBase.SourceType sourceType) {
        if (itemCategoryConsumptionStatsDict.ContainsKey(sourceType)) {
            foreach (ItemConsumptionStat stat in itemCategoryConsumptionStatsDict[sourceType].Values) {
                stat.isActive = false;
            }
        }
        if (itemConsumptionStatsDict.ContainsKey(sourceType)) {
            foreach (ItemConsumptionStat stat in itemConsumptionStatsDict[sourceType].Values) {
                stat.isActive = false;
            }
        }
    }
    /// <summary>
    /// This mirrors OnPauseConsumptionStats and acts on the same stat objects, so pause and resume
    /// can alternate any number of times.
    /// </summary>
    public void OnResumeConsumptionStats(ItemDemandBase.SourceType sourceType) {
        if (itemCategoryConsumptionStatsDict.ContainsKey(sourceType)) {
            foreach (ItemConsumptionStat stat in itemCategoryConsumptionStatsDict[sourceType].Values) {
                stat.isActive = true;
            }
        }
        if (itemConsumptionStatsDict.ContainsKey(sourceType)) {
            foreach (ItemConsumptionStat stat in itemConsumptionStatsDict[sourceType].Values) {
                stat.isActive = true;
            }
        }
    }
    /// <summary>
    /// Returns null when the source type has no dictionary or when the item type has no stat under
    /// it.
    /// </summary>
    public ItemConsumptionStat GetItemConsumptionStat(ItemDemandBase.SourceType sourceType, ItemID itemTypeId) {
        if (!itemConsumptionStatsDict.ContainsKey(sourceType)) { return null; }
        foreach (KeyValuePair<ItemID, ItemConsumptionStat> stat in itemConsumptionStatsDict[sourceType]) {
            if (stat.Key == itemTypeId) {
                return stat.Value;
            }
        }
        return null;
    }
    public ItemConsumptionStat GetItemConsumptionStat(ItemDemandBase.SourceType sourceType, Item.Category itemCategory) {
        if (!itemCategoryConsumptionStatsDict.ContainsKey(sourceType)) { return null; }
        foreach (KeyValuePair<Item.Category, ItemConsumptionStat> stat in itemCategoryConsumptionStatsDict[sourceType]) {
            if (stat.Key == itemCategory) {
                return stat.Value;
            }
        }
        return null;
    }    
    /// <summary>
    /// Without a source type, this returns the first match in dictionary enumeration order. If the
    /// same item type has stats under several source types, which one comes back is not fixed.
    /// </summary>
    public ItemConsumptionStat GetItemConsumptionStat(ItemID itemTypeId) {
        foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> dict in itemConsumptionStatsDict) {
            foreach (KeyValuePair<ItemID, ItemConsumptionStat> stat in dict.Value) {
                if (stat.Key == itemTypeId) {
                    return stat.Value;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Same first-match rule as the ItemID overload, applied to category stats.
    /// </summary>
    public ItemConsumptionStat GetItemConsumptionStat(Item.Category itemCategory) {
        foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> dict in itemCategoryConsumptionStatsDict) {
            foreach (KeyValuePair<Item.Category, ItemConsumptionStat> stat in dict.Value) {
                if (stat.Key == itemCategory) {
                    return stat.Value;
                }
            }
        }
        return null;
    }

    public bool IsStorageBuilding() {
        return typeId.IsStorageBuilding();
    }

    /// <summary>
    /// Gets the item demands that this building needs a given item too
    /// </summary>
    /// <param name="item">The item object</param>
    /// <param name="demands">The list of item demands</param>
    /// <returns>True if this building has demands for given item. false if no demands for given item</returns>
    public virtual bool DoesNeedItem(Item item, ref List<ItemDemandBase> demands, Building sourceBuilding) {
        // Cheap building-wide refusals come first, so no demand lists are touched for a building
        // that cannot take anything right now.
        if (!doesAcceptItems) { return false; }
        if (temporaryStorageData != null && !temporaryStorageData.HasRoom()) { return false; }
        //If this is a trade terminal and the incoming storage data does not have room, consider the demand invalid because the export worker/unit will not be able to fit this item into this storage when they arrive.
        //This only applies to trade terminals that have incoming storage filled up on them because it can only hold a specific amount of storage at maximum capacity
        if (tradeTerminalData != null && !incomingStorageData.HasRoom()) { return false; }
        // The count caches are indexed directly, so they must already hold an entry for every item
        // type and category that can arrive. They are kept equal to the matching list's Count by
        // AddItemDemand, RemoveItemDemand and the category versions.
        int typeCount = itemTypeDemandDictCount[item.typeId];
        int categoryCount = itemCategoryDemandDictCount[item.category];
        if (typeCount == 0 && categoryCount == 0) { return false; }
        int demandsCount = 0;

        ItemDemandBase demand;
        // Walks the list from the end, using the cached count as the index. Removal keeps that
        // count equal to the list length, so every index stays valid.
        while (typeCount-- > 0) {
            demand = itemTypeDemandDictList[item.typeId][typeCount];
            switch (demand.sourceType) {
                // An importBuildingHash of null means no import filter, and any source building is
                // accepted. Otherwise sourceBuilding must be in the hash of the storage that would
                // receive this kind of demand.
                case ItemDemandBase.SourceType.Storage:
                    if (temporaryStorageData?.importBuildingHash == null || temporaryStorageData.importBuildingHash.Contains(sourceBuilding)) {
                        demands.Add(demand);
                        demandsCount++;
                    }
                    break;
                // Construction and Upgrade demands for an item type are both filtered against
                // construction incoming storage.
                case ItemDemandBase.SourceType.Construction:
                case ItemDemandBase.SourceType.Upgrade:
                    if (constructionIncomingStorageData?.importBuildingHash == null || constructionIncomingStorageData.importBuildingHash.Contains(sourceBuilding)) {
                        demands.Add(demand);
                        demandsCount++;
                    }
                    break;
                case ItemDemandBase.SourceType.Expedition:
                    if (harbourExpeditionStorageData?.importBuildingHash == null || harbourExpeditionStorageData.importBuildingHash.Contains(sourceBuilding)) {
                        demands.Add(demand);
                        demandsCount++;
                    }
                    break;
                default:
                    if (incomingStorageData?.importBuildingHash == null || incomingStorageData.importBuildingHash.Contains(sourceBuilding)) {
                        demands.Add(demand);
                        demandsCount++;
                    }
                    break;
            }
        }

        // In the category loop, Storage is handled inside default, and Upgrade is not listed. A
        // category Upgrade demand therefore reaches default and is filtered against
        // incomingStorageData.
        while (categoryCount-- > 0) {
            ItemDemandBase categoryDemand = itemCategoryDemandDictList[item.category][categoryCount];
            switch (categoryDemand.sourceType) {
                case ItemDemandBase.SourceType.Construction:
                    if (constructionIncomingStorageData?.importBuildingHash == null || constructionIncomingStorageData.importBuildingHash.Contains(sourceBuilding)) {
                        demands.Add(categoryDemand);
                        demandsCount++;
                    }
                    break;
                case ItemDemandBase.SourceType.Expedition:
                    if (harbourExpeditionStorageData?.importBuildingHash == null || harbourExpeditionStorageData.importBuildingHash.Contains(sourceBuilding)) {
                        demands.Add(categoryDemand);
                        demandsCount++;
                    }
                    break;
                default:
                    // A Storage category demand uses the temporary storage filter, just as a
                    // Storage type demand does.
                    if (categoryDemand.sourceType == ItemDemandBase.SourceType.Storage) {
                        if (temporaryStorageData?.importBuildingHash == null || temporaryStorageData.importBuildingHash.Contains(sourceBuilding)) {
                            demands.Add(categoryDemand);
                            demandsCount++;
                        }
                    } else {
                        if (incomingStorageData?.importBuildingHash == null || incomingStorageData.importBuildingHash.Contains(sourceBuilding)) {
                            demands.Add(categoryDemand);
                            demandsCount++;
                        }
                    }

                    break;
            }
        }

        //Need to take out the demand from Storage, or demand will look higher than it is
        //Deconstruction for example will show "Storage" demand, but storage will NOT be imported because of this code here - that said, the workers will sTILl be created
        if (temporaryStorageData != null) {
            // Temporary storage is checked for room again here, after the demands have already
            // been appended to the caller's list. A false return at this point leaves those
            // entries in the list.
            if (!temporaryStorageData.HasRoom()) { return false; }
            if (IsUnderConstruction()) {
                // The backward walk lets RemoveAt run without skipping entries. It scans the whole
                // caller list, including entries that were already there before this call.
                for (int i = demands.Count - 1; i >= 0; i--) {
                    if (demands[i].sourceType == ItemDemandBase.SourceType.Storage) {
                        demands.RemoveAt(i);
                    }
                }
                //if only demand was a storage demand, then do not add it so we don't create a worker with no demand
                if (demands.Count == 0) {
                    return false;
                }
            }
        }

        // demandsCount counts every demand added in this call, including any Storage demands
        // removed above. The true result relies on the list check above once storage removal has
        // happened.
        if (demandsCount > 0) { return true; }
        return false;
    }
    /// <summary>
    /// The caller's list is appended to, never cleared. Type demands come first, each group in
    /// reverse order of addition.
    /// </summary>
    public void GetAllItemDemands(List<ItemDemandBase> demands) {
        int count = itemDemands.Count;
        while (count-- > 0) {
            demands.Add(itemDemands[count]);
        }
        count = itemCategoryDemands.Count;
        while (count-- > 0) {
            demands.Add(itemCategoryDemands[count]);
        }
    }
    /// <summary>
    /// Sums the amount of every demand. The sourceType overload of GetAllDemandCount counts demand
    /// entries instead of amounts.
    /// </summary>
    public int GetAllDemandCount() {
        int count = 0;
        foreach (ItemDemand demand in itemDemands) {
            count += demand.amount;
        }
        foreach (ItemCategoryDemand demand in itemCategoryDemands) {
            count += demand.amount;
        }
        return count;
    }
    /// <summary>
    /// This resets an existing cache unconditionally, so any demands already recorded for the type
    /// are dropped from the dictionaries and the list. The category version only creates a cache
    /// when one is absent. ItemID._NONE never gets a cache.
    /// </summary>
    public void CreateItemDemandCache(ItemID itemTypeId) {
        if (itemTypeId == ItemID._NONE) { return; }
        itemTypeDemandDict[itemTypeId] = new Dictionary<ItemDemandBase.SourceType, ItemDemand>(new ItemDemandBaseSourceTypeComparer());
        itemTypeDemandDictList[itemTypeId] = new List<ItemDemandBase>();
        itemTypeDemandDictCount[itemTypeId] = 0;
    }
    public void CreateItemCategoryDemandCache(Item.Category itemCategory) {
        if (!itemCategoryDemandDict.ContainsKey(itemCategory)) {
            itemCategoryDemandDict[itemCategory] = new Dictionary<ItemDemandBase.SourceType, ItemCategoryDemand>(new ItemDemandBaseSourceTypeComparer());
            itemCategoryDemandDictList[itemCategory] = new List<ItemDemandBase>();
            itemCategoryDemandDictCount[itemCategory] = 0;
        }
    }
    public List<ItemDemand> GetItemDemands(ItemDemandBase.SourceType sourceType) {
        List<ItemDemand> demands = new List<ItemDemand>();
        int count = itemDemands.Count;
        while (count-- > 0) {
            if (itemDemands[count].sourceType == sourceType) {
                demands.Add(itemDemands[count]);
            }
        }
        return demands;
    }
    /// <summary>
    /// Sums amounts, for example two Storage demands of 3 and 5 give 8.
    /// GetAllDemandCount(sourceType) would give 2 for the same pair.
    /// </summary>
    public int GetItemDemandCount(ItemDemandBase.SourceType sourceType) {
        int count = 0;
        int length = itemDemands.Count;
        while (length-- > 0) {
            if (itemDemands[length].sourceType == sourceType) {
                count += itemDemands[length].amount;
            }
        }
        return count;
    }
    public int GetItemCategoryDemandCount(ItemDemandBase.SourceType sourceType) {
        int count = 0;
        int length = itemCategoryDemands.Count;
        while (length-- > 0) {
            if (itemCategoryDemands[length].sourceType == sourceType) {
                count += itemCategoryDemands[length].amount;
            }
        }
        return count;
    }
    public List<ItemDemandBase> GetAllDemands(ItemDemandBase.SourceType sourceType) {
        List<ItemDemandBase> demands = new List<ItemDemandBase>();
        int count = itemDemands.Count;
        while (count-- > 0) {
            if (itemDemands[count].sourceType == sourceType) {
                demands.Add(itemDemands[count]);
            }
        }
        count = itemCategoryDemands.Count;
        while (count-- > 0) {
            if (itemCategoryDemands[count].sourceType == sourceType) {
                demands.Add(itemCategoryDemands[count]);
            }
        }
        return demands;
    }
    /// <summary>
    /// Counts demand entries, not amounts, across both type and category demands.
    /// </summary>
    public int GetAllDemandCount(ItemDemandBase.SourceType sourceType) {
        int count = 0;
        int length = itemDemands.Count;
        while (length-- > 0) {
            if (itemDemands[length].sourceType == sourceType) {
                count++;
            }
        }
        length = itemCategoryDemands.Count;
        while (length-- > 0) {
            if (itemCategoryDemands[length].sourceType == sourceType) {
                count++;
            }
        }
        return count;
    }
    public bool HasDemand(ItemDemandBase.SourceType sourceType) {
        int count = itemDemands.Count;
        while (count-- > 0) {
            if (itemDemands[count].sourceType == sourceType) {
                return true;
            }
        }
        count = itemCategoryDemands.Count;
        while (count-- > 0) {
            if (itemCategoryDemands[count].sourceType == sourceType) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Counts urgent demands, not the units they ask for.
    /// </summary>
    public int GetUrgentDemandCount(ItemDemandBase.SourceType sourceType) {
        int count = 0;
        foreach (ItemDemand demand in itemDemands) {
            if (demand.urgency == ItemDemandUrgency.URGENT && demand.sourceType == sourceType) {
                count++;
            }
        }
        foreach (ItemCategoryDemand demand in itemCategoryDemands) {
            if (demand.urgency == ItemDemandUrgency.URGENT && demand.sourceType == sourceType) {
                count++;
            }
        }
        return count;
    }
    public int GetUrgentDemandCount(ItemDemandBase.SourceType sourceType, ItemID itemTypeId) {
        int count = 0;
        foreach (ItemDemand demand in itemDemands) {
            if (demand.urgency == ItemDemandUrgency.URGENT && demand.sourceType == sourceType && demand.itemTypeId == itemTypeId) {
                count++;
            }
        }
        return count;
    }
    public int GetUrgentDemandCount(ItemDemandBase.SourceType sourceType, Item.Category itemCategory) {
        int count = 0;
        foreach (ItemCategoryDemand demand in itemCategoryDemands) {
            if (demand.urgency == ItemDemandUrgency.URGENT && demand.sourceType == sourceType && demand.category == itemCategory) {
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// The per-source slot holds only the latest demand for a type and source, but the list gets
    /// every demand added. Two demands with the same type and source both count toward typeCount in
    /// DoesNeedItem, while GetItemDemand returns only the second.
    /// </summary>
    public virtual void AddItemDemand(ItemDemand itemDemand) {
        if (!itemTypeDemandDict.ContainsKey(itemDemand.itemTypeId)) {
            itemTypeDemandDict[itemDemand.itemTypeId] = new Dictionary<ItemDemandBase.SourceType, ItemDemand>(new ItemDemandBaseSourceTypeComparer());
            itemTypeDemandDictList[itemDemand.itemTypeId] = new List<ItemDemandBase>();
            itemTypeDemandDictCount[itemDemand.itemTypeId] = 0;
        }
        itemTypeDemandDict[itemDemand.itemTypeId][itemDemand.sourceType] = itemDemand;
        itemTypeDemandDictList[itemDemand.itemTypeId].Add(itemDemand);
        // The cached count is set from the list itself, so it cannot drift from the list length.
        itemTypeDemandDictCount[itemDemand.itemTypeId] = itemTypeDemandDictList[itemDemand.itemTypeId].Count;
        itemDemands.Add(itemDemand);
        if (this.onItemDemandAdded != null) {
            this.onItemDemandAdded(itemDemand);
        }
    }
    /// <summary>
    /// A wrong-source demand on a storage building is logged but still added.
    /// </summary>
    public virtual void AddItemCategoryDemand(ItemCategoryDemand itemCategoryDemand) {
        //NOTE: Storage buildings policing demands for itemCategories
        if (typeId.IsStorageBuilding() && itemCategoryDemand.sourceType != ItemDemandBase.SourceType.Storage) {
            Debug.LogError(ReusableData.FormatString("Building:{0} shouldn't be having this demand: {1}", ToString() , itemCategoryDemand.ToString()));
        }
        if (!itemCategoryDemandDict.ContainsKey(itemCategoryDemand.category)) {
            itemCategoryDemandDict[itemCategoryDemand.category] = new Dictionary<ItemDemandBase.SourceType, ItemCategoryDemand>(new ItemDemandBaseSourceTypeComparer());
            itemCategoryDemandDictList[itemCategoryDemand.category] = new List<ItemDemandBase>();
            itemCategoryDemandDictCount[itemCategoryDemand.category] = 0;
        }
        itemCategoryDemandDict[itemCategoryDemand.category][itemCategoryDemand.sourceType] = itemCategoryDemand;
        itemCategoryDemandDictList[itemCategoryDemand.category].Add(itemCategoryDemand);
        itemCategoryDemandDictCount[itemCategoryDemand.category] = itemCategoryDemandDictList[itemCategoryDemand.category].Count;
        itemCategoryDemands.Add(itemCategoryDemand);
        if (this.onItemCategoryDemandAdded != null) {
            this.onItemCategoryDemandAdded(itemCategoryDemand);
        }
    }
    public ItemDemand GetItemDemand(ItemID itemTypeId, ItemDemandBase.SourceType sourceType) {
        Dictionary<ItemDemandBase.SourceType, ItemDemand> demandDict;
        ItemDemand actualDemand;
        if (itemTypeDemandDict.TryGetValue(itemTypeId, out demandDict)) {
            if (demandDict.TryGetValue(sourceType, out actualDemand)) {
                return actualDemand;
            }
        }
        return null;
    }
    public ItemCategoryDemand GetItemCategoryDemand(Item.Category itemCategory, ItemDemandBase.SourceType sourceType) {
        Dictionary<ItemDemandBase.SourceType, ItemCategoryDemand> demandDict;
        ItemCategoryDemand actualDemand;
        if (itemCategoryDemandDict.TryGetValue(itemCategory, out demandDict)) {
            if (demandDict.TryGetValue(sourceType, out actualDemand)) {
                return actualDemand;
            }
        }
        return null;
    }
    /// <summary>
    /// Removal leaves a null in the per-source slot instead of deleting the key, so a present key
    /// can still mean no demand. That is why the null check is needed.
    /// </summary>
    public int GetItemDemandCountForItem(ItemID itemTypeId, ItemDemandBase.SourceType sourceType) {
        if (!itemTypeDemandDict.ContainsKey(itemTypeId)) { return 0; }
        if (!itemTypeDemandDict[itemTypeId].ContainsKey(sourceType)) { return 0; }
        if (itemTypeDemandDict[itemTypeId][sourceType] == null) { return 0; }
        return itemTypeDemandDict[itemTypeId][sourceType].amount;
    }
    public int GetItemCategoryDemandCountForCategory(Item.Category itemCategory, ItemDemandBase.SourceType sourceType) {
        if (!itemCategoryDemandDict.ContainsKey(itemCategory)) { return 0; }
        if (!itemCategoryDemandDict[itemCategory].ContainsKey(sourceType)) { return 0; }
        if (itemCategoryDemandDict[itemCategory][sourceType] == null) { return 0; }
        return itemCategoryDemandDict[itemCategory][sourceType].amount;
    }
    /// <summary>
    /// Caches and the removed event are only touched when the demand was actually in itemDemands.
    /// Removing twice, or removing a demand never added, does nothing.
    /// </summary>
    public virtual void RemoveItemDemand(ItemDemand itemDemand) {
        if (itemDemands.Remove(itemDemand)) {
            // The slot is nulled rather than removed, so later lookups must treat null as absent.
            itemTypeDemandDict[itemDemand.itemTypeId][itemDemand.sourceType] = null;
            itemTypeDemandDictList[itemDemand.itemTypeId].Remove(itemDemand);
            itemTypeDemandDictCount[itemDemand.itemTypeId] = itemTypeDemandDictList[itemDemand.itemTypeId].Count;
            if (this.onItemDemandRemoved != null) {
                this.onItemDemandRemoved(itemDemand);
            }
        }
    }
    public virtual void RemoveItemCategoryDemand(ItemCategoryDemand itemCategoryDemand) {
        if (itemCategoryDemands.Remove(itemCategoryDemand)) {
            itemCategoryDemandDict[itemCategoryDemand.category][itemCategoryDemand.sourceType] = null;
            itemCategoryDemandDictList[itemCategoryDemand.category].Remove(itemCategoryDemand);
            itemCategoryDemandDictCount[itemCategoryDemand.category] = itemCategoryDemandDictList[itemCategoryDemand.category].Count;
            if (this.onItemCategoryDemandRemoved != null) {
                this.onItemCategoryDemandRemoved(itemCategoryDemand);
            }
        }
    }
    /// <summary>
    /// The building reference is set on the item before any routing runs below, so route and
    /// destination checks see it as being at this building.
    /// </summary>
    protected virtual void Storage_onAddItem(EntityStorageData storageData, Item item) {
        //add reference to building on item
        item.OnBuildingArrival(this);
        if (storageData == productionIncomingStorageData) {
            CheckForIdleWorkerUnits();
            CheckForIdleUtilityUnits();
        } else if (storageData == incomingStorageData) {
            if (productionData != null) {
                UpdateItemDemandsUrgency();
                CheckForIdleUtilityUnits();
            } else if (boatyardDocksData != null) {
                CheckForIdleUtilityUnits();
                CheckForIdleWorkerUnits();
            } else {
                CheckForIdleUtilityUnits();
            }

        } else if (storageData == productionStorageData) {
            CheckForIdleUtilityUnits();
        } else if (storageData == transportIncomingStorageData || storageData == transportOutgoingStorageData) {
            // Transport items are queued for export only when a route to a next connection is
            // found. Otherwise the item stays in storage and no utility unit is woken.
            if (item.RefreshRoute(null, this, null, null)) {
                AddItemToExportQueue(item);
                CheckForIdleUtilityUnits();
            }
        } else if (storageData == transportBufferStorageData) {
            CheckForIdleUtilityUnits();
        } else if (storageData == temporaryStorageData) {
            CheckStoredItemForDestination(item, null);
            CheckForIdleUtilityUnits();
        } else if (storageData == outgoingStorageData) {
            if(tradeTerminalData != null) {
                tradeTerminalData.OnCompleteWorkerAction(item); //if we are a trade terminal, let this building handle the action concerning the item because other Import/Export Variables need to updated
            } else if (alliedTradeTerminalData != null) {
                alliedTradeTerminalData.OnCompleteWorkerAction(item);
            } else if (resourceExchangeData != null && item.ownerData.owner != ownerData.owner) {
                // An item the neighbour's half of the exchange carried over becomes this owner's.
                resourceExchangeData.OnExchangeItem(item, ownerData.owner);
            }

            CheckStoredItemForDestination(item); //this check should happen after storage operations
            CheckForIdleUtilityUnits();

        } else if (storageData == constructionStorageData) {
            // A worker is woken only when no construction unit took up the new material.
            if (!CheckForIdleConstructionUnits()) {
                CheckForIdleWorkerUnits();
            }
        } else if (storageData == constructionIncomingStorageData) {
            // During deconstruction, items arriving in construction incoming storage are sent
            // straight on to a destination rather than being used.
            if (IsUnderDeconstruction()) {
                CheckStoredItemForDestination(item);
            }
            CheckForIdleUtilityUnits();
        } else if (storageData == tradeSaleStorageData || storageData == tradePurchaseStorageData) {
            if (tradeTerminalData != null) {
                tradeTerminalData.OnCompleteWorkerAction(item);
            } else if (alliedTradeTerminalData != null) {
                alliedTradeTerminalData.OnCompleteWorkerAction(item);
            }
        } else if (storageData == harbourExpeditionStorageData) {
            // Every item added to harbour expedition storage is passed to portExpeditionData, so
            // that field must be set whenever harbourExpeditionStorageData is.
            portExpeditionData.CheckIfNeededProvision(item);
        } else if (storageData == repairStorageData) {
            if (!CheckForIdleConstructionUnits()) {
                CheckForIdleWorkerUnits();
            }
        }
    }
    /// <summary>
    /// Removal events during destruction are ignored so that emptying storage does not wake units
    /// or queue exports for a building that is going away.
    /// </summary>
    protected virtual void Storage_onRemoveItem(EntityStorageData storageData, Item item, bool prevWasFull) {
        if (state == State.UNDER_DESTRUCTION_1 || state == State.DESTROYED) {
            return;
        }
        if (storageData == outgoingStorageData) {
            // A producer whose outgoing storage was full may have stopped. Freeing a slot forces
            // an idle check so production can restart.
            if (prevWasFull || productionData != null) {
                ForceIdleCheck();
            }
        } else if (storageData == incomingStorageData) {
            if (productionData != null) {
                productionData.CheckProductionItemNeeds();
            }
            if (fuelConsumptionData != null) {
                fuelConsumptionData.CheckFuelDemands();
            }
        } else if (storageData == productionStorageData) {
            if (typeId == BuildingID.Well || typeId.IsShaftMine()) {
                CheckForIdleWorkerUnits();
            }
        } else if (storageData == temporaryStorageData) {
            // Exports are searched for again only on a full-to-not-full change, and only if the
            // rules have room, which avoids a search on every removal.
            if (prevWasFull) {
                if (temporaryStorageData.HasRoomForRules()) {
                    CheckNearestExports();
                }
            }
        } else if (storageData == constructionStorageData || storageData == constructionIncomingStorageData) {
            CheckForIdleConstructionUnits();
        } else if (storageData == harbourExpeditionStorageData) {
            portExpeditionData.CheckColonyProvisionRemoved(item, harbourExpeditionStorageData.GetStoredItemCount());
        } else if (storageData == repairStorageData) {
            CheckForIdleConstructionUnits();
        }
    }
    /// <summary>
    /// Removing a rule cannot create new imports, so only added or changed rules queue a search.
    /// </summary>
    public void OnStorageRuleChanged(BuildingStorageData temporaryStorageData, BuildingStorageRule rule, BuildingStorageData.RuleChange ruleChange) {
        if (ruleChange == BuildingStorageData.RuleChange.REMOVED) {
            return;
        }
        QueueCheckNearestOtherExports();
    }
    /// <summary>
    /// ReplaceNextTimestamp coalesces repeated requests into one pending check. With no
    /// timestampData, nothing is queued.
    /// </summary>
    public void QueueCheckItemExports() {
        timestampData?.ReplaceNextTimestamp(TimestampAction.BUILDING_CHECK_ITEMS_FOR_EXPORT, 1);
    }
    public void QueueCheckNearestOtherExports() {
        timestampData?.ReplaceNextTimestamp(TimestampAction.BUILDING_CHECK_NEAREST_EXPORTS, 1);
    }


    
    /// <summary>
    /// ReusableData.checkNearestExportsItemTypeIdHash is a shared buffer, so it is cleared first
    /// and must not be used by another caller during this method.
    /// </summary>
    private void CheckNearestExports() {
        ReusableData.checkNearestExportsItemTypeIdHash.Clear();

        if (this.temporaryStorageData != null) {
            //need to get our accepted items and check for matches with another building that // REMEMBER - This does not happen if building is underconstruction
            foreach (ItemID acceptedItemTypeId in this.temporaryStorageData.acceptedItemTypeIdHash) {
                //only get the exports if our building has room for the item, because if we don't then we should not export this item
                if (this.temporaryStorageData.HasRoom(acceptedItemTypeId)) {
                    ReusableData.checkNearestExportsItemTypeIdHash.Add(acceptedItemTypeId);
                }
            }
            RoutePathfinder.FindNearestExportsForBuilding(ReusableData.checkNearestExportsItemTypeIdHash, this, temporaryStorageData);
        } else {
            ReusableData.checkNearestExportsItemTypeIdHash.Clear();
            //need to get our demands items and check for matches with another building that // REMEMBER - This does not happen if building is underconstruction
            foreach (ItemDemand itemDemand in this.itemDemands) {
                ReusableData.checkNearestExportsItemTypeIdHash.Add(itemDemand.itemTypeId);
            }
            // With no item-type demands, the pathfinder is not called at all. Category demands are
            // not included in this search.
            if (ReusableData.checkNearestExportsItemTypeIdHash.Count > 0) {
                //the third argument, we want to specify which building we are finding the closest other building to, so we use ourself and we don't pass in a BuildingStorageData
                RoutePathfinder.FindNearestExportsForBuilding(ReusableData.checkNearestExportsItemTypeIdHash, this, null);
            }
        }
    }

    public void AddItemForExport(Item item, Flag flag, Building building) {
        // The export entry comes from ReusableData rather than being built new. Exactly one of
        // flag or building is expected to be set, following AddItemToExportQueue.
        FlagItemExport flagItemExport = ReusableData.GetFlagItemExport();
        flagItemExport.item = item;
        flagItemExport.flag = flag;
        flagItemExport.building = building;

        dueForFlagExportItems.Add(flagItemExport);
    }

    /// <summary>
    /// Attempts to requests a specific item category demand
    /// </summary>
    /// <param name="itemCategoryDemand"></param>
    /// <param name="foundItems">Success: foundItem will hold all found items matching the requested item demand   Fail: empty list</param>
    /// <returns>True if matches found</returns>
    public bool TryRequestCategoryItem(ItemCategoryDemand itemCategoryDemand, ref List<Item> foundItems, int currentCapacity) {
        int requestCount = 0;

        //If building has "Outgoing" Storage, that means temporary storage needs to be excluded because members must have non-reserved and ready items
        //Example -                    Iron mine 
        //Iron mine has an outgoing storage, the production storage flows to the outgoing storage. if the iron mine is sourcing the temporary storaeg
        //I will end up picking up iron ore that is in production when the iron mine was NOT configured to use temporary storage, 
        //enabling that would cause a backlog of stone workers, since they have to be picking up items that are ready
        if (this.outgoingStorageData != null) {
            // Only one of outgoing or temporary storage is searched. Outgoing wins when both
            // exist.
            requestCount += RequestCategoryItem(outgoingStorageData, itemCategoryDemand, ref foundItems, currentCapacity);
        } else if (this.temporaryStorageData != null) { //leftover supplies for trade buildings so that the gold import amount is exact
            requestCount += RequestCategoryItem(temporaryStorageData, itemCategoryDemand, ref foundItems, currentCapacity);
        }

        if (deconstructionData != null) {
            if (constructionIncomingStorageData != null) {
                //deconstruction gets items from construction storage if there is any, hence why i did not allow exporting from construction storage data
                requestCount += RequestCategoryItem(constructionIncomingStorageData, itemCategoryDemand, ref foundItems, currentCapacity);
            }
            if (incomingStorageData != null) { //deconstruction gets excess items from incoming                
                requestCount += RequestCategoryItem(incomingStorageData, itemCategoryDemand, ref foundItems, currentCapacity);
            }
        }

        return requestCount > 0;
    }
    /// <summary>
    /// Returns 0 when an export filter exists and does not hold the sourcing building.
    /// </summary>
    private int RequestCategoryItem(BuildingStorageData targetStorageData, ItemCategoryDemand itemCategoryDemand, ref List<Item> foundItems, int currentCapacity) {
        //check filtering
        if (targetStorageData.exportBuildingHash != null) {
            if (!targetStorageData.exportBuildingHash.Contains(itemCategoryDemand.sourcingBuilding)) {
                return 0;
            }
        }
        // ReusableData.tempItems is shared by RequestItem and TryRequestItem, so none of these may
        // run inside another while the snapshot is in use.
        ReusableData.tempItems.Clear();
        targetStorageData.GetAllStoredItems(ReusableData.tempItems); //If we don't create a new list with Items, and we used incomingStorageData.items, we would be iterating through the list of items in storage and it will updated as we take items out
        int totalTempItemsCount = ReusableData.tempItems.Count;

        int reqCount = 0;
        // The cap applies per storage searched, not across the calls. For example, with a capacity
        // of 3, outgoing and deconstruction storages together can add up to 6 items.
        while (totalTempItemsCount-- > 0 && reqCount < itemCategoryDemand.amount && reqCount < currentCapacity) {
            Item item = ReusableData.tempItems[totalTempItemsCount];
            // NeedsDestination skips items already claimed, so repeated requests do not hand the
            // same item out twice.
            if (item.category == itemCategoryDemand.category && item.NeedsDestination()) {
                foundItems.Add(item);
                reqCount++;
            }
        }
        return reqCount;
    }
    
    public virtual bool TryRequestItem(ItemDemand itemDemand, ref List<Item> foundItems, int currentCapacity) {
        int requestCount = 0;

        //If building has "Outgoing" Storage, that means temporary storage needs to be excluded because members must have non-reserved and ready items
        //Example -                    Iron mine 
        //Iron mine has an outgoing storage, the production storage flows to the outgoing storage. if the iron mine is sourcing the temporary storaeg
        //I will end up picking up iron ore that is in production when the iron mine was NOT configured to use temporary storage, 
        //enabling that would cause a backlog of stone workers, since they have to be picking up items that are ready
        if (this.outgoingStorageData != null) {
            requestCount += RequestItem(outgoingStorageData, itemDemand, ref foundItems, currentCapacity);
        } else if (this.temporaryStorageData != null) { //leftover supplies for trade buildings so that the gold import amount is exact
            //If this is a trade handling building, we need the Outgoing Storage Data instead of the temporaryStorageData
            //however we still want to seek items from incoming
            if(sharedStorageData != null) {
                // A shared building's temporary storage is searched first, so its items fill
                // foundItems before this building's own items.
                if(!IsUnderConstruction() && sharedStorageData?.matchBuilding != null) { //this part of the code is not applicable to buildings that are under construction because these this building does not have access to the linked building's temporary storage
                    if(!sharedStorageData.matchBuilding.IsUnderConstruction() && !sharedStorageData.matchBuilding.isDestroyed) { //if the matching shared building hasnt started construction or hasnt been destroyed, but only been located
                        requestCount += RequestItem(sharedStorageData.matchBuilding.temporaryStorageData, itemDemand, ref foundItems, currentCapacity);
                    }
                }
            }
            requestCount += RequestItem(temporaryStorageData, itemDemand, ref foundItems, currentCapacity);
        }

        //We need to be carefull if a trade terminal tries to import both the production on incomingStorageData
        //In addition, we need to be careful if a trade terminal tries to export from production byproducts out
        if (tradeTerminalData != null) {
            ReusableData.tempItems.Clear();
            //why do we need a temporary list pulled from incomingStorageData, we cant access the incomingStorageData.items while we are looping
            //through and changing as we access it.
            incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
            int totalTempItemsCount = ReusableData.tempItems.Count;
            // As in RequestItem, this loop is capped for this storage by the demand amount and
            // by currentCapacity.
            int tradeReqCount = 0;
            while (totalTempItemsCount-- > 0 && tradeReqCount < itemDemand.amount && tradeReqCount < currentCapacity) {
                Item item = ReusableData.tempItems[totalTempItemsCount];
                if (item.typeId == itemDemand.itemTypeId) {
                    //we want the items in incoming to be imported and then be moved into outgoing storage later, if a trade handling building has a selling rule for
                    //an item that is a raw material being imported, this will cause the storaeg worker to bypass production storaeg, which might cause worker idle while waiting for items to be produced
                    //we don't want that to happen, we want good continious flow of items through trade buildings
                    if (!tradeTerminalData.HasSellingRule(itemDemand.itemTypeId) && item.NeedsDestination()) {
                        foundItems.Add(item);
                        requestCount++;
                        tradeReqCount++;
                    }                
                }
            }
        }

        if (deconstructionData != null) {

            // For deconstruction, the export filter comes from outgoing storage when present,
            // otherwise from temporary storage. With no filter on either, the request goes ahead.
            bool shouldRequest = true;
            if (outgoingStorageData != null) {
                if (outgoingStorageData.exportBuildingHash != null) {
                    if (!outgoingStorageData.exportBuildingHash.Contains(itemDemand.sourcingBuilding)) {
                        shouldRequest = false;
                    }
                }
            } else if (temporaryStorageData != null) {
                if (temporaryStorageData.exportBuildingHash != null) {
                    if (!temporaryStorageData.exportBuildingHash.Contains(itemDemand.sourcingBuilding)) {
                        shouldRequest = false;
                    }
                }
            }

            if (shouldRequest) {
                //deconstruction gets items from construction storage if there is any, hence why i did not allow exporting from construction storage data
                RequestAdditionalDeconstructionItems(itemDemand, ref foundItems, currentCapacity, ref requestCount);
            }

        }
        return requestCount > 0;
    }

    /// <summary>
    /// Searches construction incoming, then incoming, then harbour expedition storage, each under
    /// its own amount and capacity cap. The count is added to the caller's sourcedItems.
    /// </summary>
    protected virtual void RequestAdditionalDeconstructionItems(ItemDemand itemDemand, ref List<Item> foundItems, int currentCapacity, ref int sourcedItems) {
        if (constructionIncomingStorageData != null) {
            sourcedItems += RequestItem(constructionIncomingStorageData, itemDemand, ref foundItems, currentCapacity);
        }
        if(incomingStorageData != null) {
            sourcedItems += RequestItem(incomingStorageData, itemDemand, ref foundItems, currentCapacity);
        }
        if (harbourExpeditionStorageData != null) {
            sourcedItems += RequestItem(harbourExpeditionStorageData, itemDemand, ref foundItems, currentCapacity);
        }
    }

    /// <summary>
    /// Same contract as RequestCategoryItem, matching on exact item type instead of category.
    /// </summary>
    protected int RequestItem(BuildingStorageData targetStorageData, ItemDemand itemDemand, ref List<Item> foundItems, int currentCapacity) {
        //check filtering
        if (targetStorageData.exportBuildingHash != null) {
            if (!targetStorageData.exportBuildingHash.Contains(itemDemand.sourcingBuilding)) {
                return 0;
            }
        }
        ReusableData.tempItems.Clear();
        targetStorageData.GetAllStoredItems(ReusableData.tempItems); //If we don't create a new list with Items, and we used incomingStorageData.items, we would be iterating through the list of items in storage and it will updated as we take items out
        int totalTempItemsCount = ReusableData.tempItems.Count;

        int reqCount = 0;
        while (totalTempItemsCount-- > 0 && reqCount < itemDemand.amount && reqCount < currentCapacity) {
            Item item = ReusableData.tempItems[totalTempItemsCount];
            if (item.typeId == itemDemand.itemTypeId && item.NeedsDestination()) {
                foundItems.Add(item);
                reqCount++;
            }
        }
        return reqCount;
    }


    public void AddItemToExportQueue(Item item) {
        // An item without a next connection is neither queued nor triggers an idle check.
        // Connection types other than BUILDING and BUILDING_FLAG are not queued, but still force
        // the idle check.
        if (item.nextTransportConnection != null) {
            if (item.nextTransportConnection.type == TransportConnection.Type.BUILDING) {
                AddItemForExport(item, null, item.nextTransportConnection.GetEndBuilding());
            } else if (item.nextTransportConnection.type == TransportConnection.Type.BUILDING_FLAG) {
                AddItemForExport(item, item.nextTransportConnection.GetEndFlag(), null);
            }
            ForceUtilityIdleCheck();
        }
    }
    #endregion

    #region Item Storage
    /// <summary>
    /// Refuses when there is no temporary storage, no room, forced export, a non-active state or
    /// construction in progress. Only then do the storage's own rules decide.
    /// </summary>
    public virtual bool WillAcceptItemForStorage(Item newItem, Building building) {
        if (temporaryStorageData == null) { return false; }
        if (!temporaryStorageData.HasRoom()) { return false; }
        if (temporaryStorageData.isForceExport) { return false; } //don't accept forced exports
        if (state != State.ACTIVE) { return false; }
        if (IsUnderConstruction()) { return false; }
        return temporaryStorageData.WillAcceptItem(newItem, building);
    }
    #endregion
    #region Outgoing Storage
    /// <summary>
    /// This needs outgoingStorageData to be set, since it is called without a null check.
    /// </summary>
    public bool TryFindStoredItem(ItemID itemTypeId, out Item item) {
        return outgoingStorageData.TryFindStoredItem(itemTypeId, out item);
    }
    #endregion
    #region Incoming Storage
    /// <summary>
    /// This needs incomingStorageData to be set. targetCount is passed by reference so the storage
    /// can change it.
    /// </summary>
    public bool TryFindIncomingStoredItems(ItemID itemTypeId, ref int targetCount, List<Item> foundItems) {
        return incomingStorageData.TryFindStoredItems(itemTypeId, ref targetCount, foundItems);
    }
    #endregion
}
