/*
 * Holds a building's incoming and outgoing item transport rules: full bans, bans that still let
 * storage through, a full allow list and a storage-only allow list. The private evaluators work
 * the rules out for one item id, and the Update methods store each result in a per-item hash so
 * other code can read it without working it out again. AddIncomingTransportRule and
 * RemoveIncomingTransportRule change the incoming sets, refresh those hashes, ask the owner to
 * recheck exports and send change notifications. The getters pick which storage-data object
 * answers an import or export link query. GetValidExportBuildings gathers the owner's other
 * buildings that can take this building's items.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public partial class Building : Entity
{
	/// <summary>
	/// True when either outgoing ban set names the item or _ALL_ITEMS, or when either allow list
	/// exists at all. An existing allow list counts for every item, even one it does not list.
	/// </summary>
	public bool HasOutgoingRuleFor(ItemID itemTypeId)
	{
		if (outgoingBannedExceptStorageItemTypeIds.Contains (itemTypeId) 
			|| outgoingBannedExceptStorageItemTypeIds.Contains (ItemID._ALL_ITEMS)) {
			return true;
		}
		if (outgoingBannedFullItemTypeIds.Contains (itemTypeId)
			|| outgoingBannedFullItemTypeIds.Contains (ItemID._ALL_ITEMS)) {
			return true;
		}
		// Only whether the list exists matters here, not what it holds. Example: a full allow list
		// of {A} still makes this return true for item C.
		if (outgoingAllowedFullItemTypeIds != null) {
			return true;
		}
		if (outgoingAllowedOnlyStorageItemTypeIds != null) {
			return true;
		}

		return false;
	}

    /// <summary>
    /// Works the answer out from the rule sets on every call; it does not read
    /// outgoingDoesntAcceptItemAtAllHash.
    /// </summary>
    public bool DoesAcceptOutgoingItemAtAll(ItemID itemTypeId)
    {
        return _DoesAcceptOutgoingItemAtAll(itemTypeId);
    }

    /// <summary>
    /// Stores one item's current outgoing acceptance in outgoingDoesntAcceptItemAtAllHash, so the
    /// hash holds exactly the ids that were refused when they were last evaluated.
    /// </summary>
    void UpdateOutgoingAcceptItemAtAll(ItemID itemTypeId)
    {
        var result = _DoesAcceptOutgoingItemAtAll(itemTypeId);

        if (!result)
        {
            // The hash records refusals, so a refused item is added and an accepted item is
            // removed.
            outgoingDoesntAcceptItemAtAllHash.Add(itemTypeId);
        }
        else
        {
            outgoingDoesntAcceptItemAtAllHash.Remove(itemTypeId);
        }
    }

    /// <summary>
    /// An item is accepted unless a full ban covers it (by its own id or by _ALL_ITEMS), or unless
    /// an allow list exists and leaves it out. When both allow lists exist, only the first branch
    /// runs, and there _ALL_ITEMS in the storage-only list lets nothing extra through. Example: full allow
    /// list {A}, storage-only list {B}; A and B pass, C is refused.
    /// </summary>
    bool _DoesAcceptOutgoingItemAtAll(ItemID itemTypeId)
    {
        if (outgoingBannedFullItemTypeIds.Contains(itemTypeId))
        {
            return false;
        }

        if (outgoingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return false;
        }

        if (outgoingAllowedFullItemTypeIds != null)
        {
            if (outgoingAllowedFullItemTypeIds.Contains(itemTypeId) ||
                outgoingAllowedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) ||
                (outgoingAllowedOnlyStorageItemTypeIds != null && outgoingAllowedOnlyStorageItemTypeIds.Contains(itemTypeId)))
            {
                // allow
            }
            else
            {
                return false;
            }
        }
        else if (outgoingAllowedOnlyStorageItemTypeIds != null)
        {
            if (outgoingAllowedOnlyStorageItemTypeIds.Contains(itemTypeId) ||
                outgoingAllowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
            {
                // allow
            }
            else if (outgoingAllowedFullItemTypeIds != null && 
                     outgoingAllowedFullItemTypeIds.Contains(itemTypeId))
            {
                // allow
            }
            else
            {
                return false;
            }
        }

        // Reached when no ban matched and any allow list that exists let the item through. With
        // all sets empty and both allow lists null, every item ends here.
        return true;
    }

    public bool IsOutgoingBannedExceptForStorage(ItemID itemTypeId)
    {
        // Works the answer out from the rule sets on every call; it does not read
        // outgoingIsBannedExceptForStorageHash.
        return _IsOutgoingBannedExceptForStorage(itemTypeId);
    }

    /// <summary>
    /// Stores one item's current storage-only state in outgoingIsBannedExceptForStorageHash: the id
    /// is added when the state is true and removed otherwise.
    /// </summary>
    void UpdateOutgoingIsBannedExceptForStorage(ItemID itemTypeId)
    {
        var result = _IsOutgoingBannedExceptForStorage(itemTypeId);

        if (result)
        {
            outgoingIsBannedExceptForStorageHash.Add(itemTypeId);
        }
        else
        {
            outgoingIsBannedExceptForStorageHash.Remove(itemTypeId);
        }
    }

    /// <summary>
    /// This check ignores the full-ban set, so an item can be storage-only here and still be
    /// refused by _DoesAcceptOutgoingItemAtAll.
    /// </summary>
    bool _IsOutgoingBannedExceptForStorage(ItemID itemTypeId)
    {
        if (outgoingBannedExceptStorageItemTypeIds.Contains(itemTypeId))
        {
            return true;
        }

        if (outgoingBannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return true;
        }

        // A storage-only allow entry gives the same storage-only result as a ban-except-storage
        // entry. Example: storage-only list {B} makes B return true and C return false.
        if (outgoingAllowedOnlyStorageItemTypeIds != null)
        {
            if (outgoingAllowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS) ||
               outgoingAllowedOnlyStorageItemTypeIds.Contains(itemTypeId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds one incoming rule, then refreshes the cached results for the given id and for
    /// _ALL_ITEMS before it notifies anyone. A rule type the switch does not handle changes
    /// nothing, but the refresh and the notifications still run.
    /// </summary>
    public void AddIncomingTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        Debug.Log("AddIncomingTransportRule - itemTypeId:" + itemTypeId);

        switch (transportRuleType)
        {
            case TransportRuleType.BLACKLIST_FULL:
                // Adding _ALL_ITEMS replaces the ban set, so it ends up as {_ALL_ITEMS} and not as
                // a mix with single ids.
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingBannedFullItemTypeIds.Clear();
                }
                incomingBannedFullItemTypeIds.Add(itemTypeId);
                // Adding a ban drops both allow lists entirely, while adding an allow entry leaves
                // the ban sets as they are.
                incomingAllowedFullItemTypeIds = null;
                incomingAllowedOnlyStorageItemTypeIds = null;
                break;
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingBannedExceptStorageItemTypeIds.Clear();
                }
                incomingBannedExceptStorageItemTypeIds.Add(itemTypeId);
                incomingAllowedFullItemTypeIds = null;
                incomingAllowedOnlyStorageItemTypeIds = null;
                break;
            case TransportRuleType.WHITELIST_FULL:
                // An allow list exists only once something is added to it, because a null list
                // means "no allow rule" to the evaluators and to HasIncomingRuleAtAll. The new set
                // uses ItemIDComparer.instance to compare ids.
                if (incomingAllowedFullItemTypeIds == null)
                {
                    incomingAllowedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
                }
                // As with the bans, allowing _ALL_ITEMS replaces the list's contents with that
                // single entry.
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingAllowedFullItemTypeIds.Clear();
                }
                incomingAllowedFullItemTypeIds.Add(itemTypeId);
                break;
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                if (incomingAllowedOnlyStorageItemTypeIds == null)
                {
                    incomingAllowedOnlyStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
                }
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingAllowedOnlyStorageItemTypeIds.Clear();
                }
                incomingAllowedOnlyStorageItemTypeIds.Add(itemTypeId);
                break;
        }

        // Only the cached entries for this id and for _ALL_ITEMS are refreshed. Cached entries for
        // other ids keep their last stored value.
        UpdateIncomingAcceptItemAtAll(itemTypeId);
        UpdateIncomingAcceptItemAtAll(ItemID._ALL_ITEMS);

        UpdateIncomingIsBannedExceptForStorage(itemTypeId);
        UpdateIncomingIsBannedExceptForStorage(ItemID._ALL_ITEMS);

        // The owner rechecks its exports only after the caches are updated, so that recheck sees
        // the new state.
        ownerData.owner.RecheckAllItemExports();

        // The global "meFlagRulesChanged" event is sent only when the owner is the local player;
        // the per-building event below fires for every owner.
        if (ownerData.owner.IsMe())
        {
            GameEventAggregator.Emit("meFlagRulesChanged", this);
        }

        onTransportRulesUpdated?.Invoke(this);
    }

    /// <summary>
    /// Removes one incoming rule and then refreshes caches and sends notifications in the same
    /// order as AddIncomingTransportRule.
    /// </summary>
    public void RemoveIncomingTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        switch (transportRuleType)
        {
            case TransportRuleType.BLACKLIST_FULL:
                // Removing _ALL_ITEMS empties the whole set, so every single-id ban of that kind
                // goes with it.
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingBannedFullItemTypeIds.Clear();
                }

                incomingBannedFullItemTypeIds.Remove(itemTypeId);
                break;
            case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingBannedExceptStorageItemTypeIds.Clear();
                }

                incomingBannedExceptStorageItemTypeIds.Remove(itemTypeId);
                break;
            case TransportRuleType.WHITELIST_FULL:
                // The full allow list must exist when a WHITELIST_FULL rule is removed, because it
                // is read here without a null check.
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingAllowedFullItemTypeIds.Clear();
                }

                incomingAllowedFullItemTypeIds.Remove(itemTypeId);

                // An empty list is set back to null because an existing but empty allow list would
                // refuse every item. Example: after removing the last entry A, item C would be
                // refused instead of accepted.
                if (incomingAllowedFullItemTypeIds.Count == 0)
                {
                    incomingAllowedFullItemTypeIds = null;
                }

                break;
            case TransportRuleType.WHITELIST_ONLY_STORAGE:
                // The storage-only allow list must exist when this rule type is removed, because
                // it is read without a null check.
                if (itemTypeId == ItemID._ALL_ITEMS)
                {
                    incomingAllowedOnlyStorageItemTypeIds.Clear();
                }

                incomingAllowedOnlyStorageItemTypeIds.Remove(itemTypeId);

                // As with the full list, it goes back to null when empty so that it no longer
                // restricts any item.
                if (incomingAllowedOnlyStorageItemTypeIds.Count == 0)
                {
                    incomingAllowedOnlyStorageItemTypeIds = null;
                }
                break;
        }

        UpdateIncomingAcceptItemAtAll(itemTypeId);
        UpdateIncomingAcceptItemAtAll(ItemID._ALL_ITEMS);

        UpdateIncomingIsBannedExceptForStorage(itemTypeId);
        UpdateIncomingIsBannedExceptForStorage(ItemID._ALL_ITEMS);

        ownerData.owner.RecheckAllItemExports();

        if (ownerData.owner.IsMe())
        {
            GameEventAggregator.Emit("meFlagRulesChanged", this);
        }

        onTransportRulesUpdated?.Invoke(this);
    }

    #region Get
    /// <summary>
    /// Temporary storage data is checked first and outgoing storage data second. The set is
    /// returned as the object itself, so changes made by a caller affect the building. Returns null
    /// if neither object has a set.
    /// </summary>
    public HashSet<Building> GetExportBuildings()
    {
		if(temporaryStorageData != null && 
			temporaryStorageData.exportBuildingHash != null) {
			return temporaryStorageData.exportBuildingHash;
		} 

		if(outgoingStorageData != null && 
			outgoingStorageData.exportBuildingHash != null) {
			return outgoingStorageData.exportBuildingHash;
		} 

		return null;
	}

    /// <summary>
    /// Uses the same order as GetExportBuildings (temporary storage first, then outgoing storage)
    /// but returns the set of prepared additions.
    /// </summary>
    public HashSet<Building> GetPreparedAdditionExportBuildings()
    {
        if (temporaryStorageData != null && 
            temporaryStorageData.mpPreparedAdditionExportBuildingHash != null) 
        {
            return temporaryStorageData.mpPreparedAdditionExportBuildingHash;
        } 

        if(outgoingStorageData != null && 
            outgoingStorageData.mpPreparedAdditionExportBuildingHash != null) 
        {
            return outgoingStorageData.mpPreparedAdditionExportBuildingHash;
        } 

        return null;
    }

    /// <summary>
    /// Uses the same order as GetExportBuildings but returns the set of prepared removals.
    /// </summary>
    public HashSet<Building> GetPreparedRemovalExportBuildings()
    {
        if (temporaryStorageData != null && 
            temporaryStorageData.mpPreparedRemovalExportBuildingHash != null) 
        {
            return temporaryStorageData.mpPreparedRemovalExportBuildingHash;
        } 

        if(outgoingStorageData != null && 
            outgoingStorageData.mpPreparedRemovalExportBuildingHash != null) 
        {
            return outgoingStorageData.mpPreparedRemovalExportBuildingHash;
        } 

        return null;
    }

    /// <summary>
    /// Clears the export rules on both storage-data objects that exist, while GetExportBuildings
    /// reads only the first one that has a set.
    /// </summary>
    public void ClearExportBuildings()
    {
        if (temporaryStorageData != null)
        {
            temporaryStorageData.ClearExportBuildingRules();
        }
        
        if (outgoingStorageData != null)
        {
            outgoingStorageData.ClearExportBuildingRules();
        }
    }

    /// <summary>
    /// Each source type reads exactly one storage-data object, with no fallback to the others.
    /// Construction and Upgrade share the construction storage data. If the chosen object or its
    /// set is missing, the result is null.
    /// </summary>
    public HashSet<Building> GetImportBuildings(ItemDemandBase.SourceType sourceType)
    {
        switch(sourceType)
        {
            case ItemDemandBase.SourceType.Construction:
            case ItemDemandBase.SourceType.Upgrade:
			{
				if(constructionIncomingStorageData?.importBuildingHash != null) {
					return constructionIncomingStorageData.importBuildingHash;
				}
				break;
			}
            case ItemDemandBase.SourceType.Storage:
			{
				if(temporaryStorageData?.importBuildingHash != null) {
					return temporaryStorageData.importBuildingHash;
				}
				break;
			}
            case ItemDemandBase.SourceType.Expedition:
            {
                if(harbourExpeditionStorageData?.importBuildingHash != null) {
                    return harbourExpeditionStorageData.importBuildingHash;
                }
                break;
            }
            // Any source type not listed above uses the general incoming storage data.
            default:      
			{        
				if(incomingStorageData?.importBuildingHash != null) {
					return incomingStorageData.importBuildingHash;
				}
				break;
			}
        }

        return null;
    }

    /// <summary>
    /// Uses the same source-type mapping as GetImportBuildings but returns the prepared-addition
    /// set.
    /// </summary>
    public HashSet<Building> GetPreparedAdditionImportBuildings(ItemDemandBase.SourceType sourceType)
    {
        switch(sourceType)
        {
            case ItemDemandBase.SourceType.Construction:
            case ItemDemandBase.SourceType.Upgrade:
            {
                if(constructionIncomingStorageData?.mpPreparedAdditionImportBuildingHash != null) {
                    return constructionIncomingStorageData.mpPreparedAdditionImportBuildingHash;
                }
                break;
            }
            case ItemDemandBase.SourceType.Storage:
            {
                if(temporaryStorageData?.mpPreparedAdditionImportBuildingHash != null) {
                    return temporaryStorageData.mpPreparedAdditionImportBuildingHash;
                }
                break;
            }
            case ItemDemandBase.SourceType.Expedition:
            {
                if(harbourExpeditionStorageData?.mpPreparedAdditionImportBuildingHash != null) {
                    return harbourExpeditionStorageData.mpPreparedAdditionImportBuildingHash;
                }
                break;
            }
            default:      
            {        
                if(incomingStorageData?.mpPreparedAdditionImportBuildingHash != null) {
                    return incomingStorageData.mpPreparedAdditionImportBuildingHash;
                }
                break;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same source-type mapping as GetImportBuildings but returns the prepared-removal
    /// set.
    /// </summary>
    public HashSet<Building> GetPreparedRemovalImportBuildings(ItemDemandBase.SourceType sourceType)
    {
        switch(sourceType)
        {
            case ItemDemandBase.SourceType.Construction:
            case ItemDemandBase.SourceType.Upgrade:
            {
                if(constructionIncomingStorageData?.mpPreparedRemovalImportBuildingHash != null) {
                    return constructionIncomingStorageData.mpPreparedRemovalImportBuildingHash;
                }
                break;
            }
            case ItemDemandBase.SourceType.Storage:
            {
                if(temporaryStorageData?.mpPreparedRemovalImportBuildingHash != null) {
                    return temporaryStorageData.mpPreparedRemovalImportBuildingHash;
                }
                break;
            }
            case ItemDemandBase.SourceType.Expedition:
            {
                if(harbourExpeditionStorageData?.mpPreparedRemovalImportBuildingHash != null) {
                    return harbourExpeditionStorageData.mpPreparedRemovalImportBuildingHash;
                }
                break;
            }
            default:      
            {        
                if(incomingStorageData?.mpPreparedRemovalImportBuildingHash != null) {
                    return incomingStorageData.mpPreparedRemovalImportBuildingHash;
                }
                break;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the construction storage data no matter what the source type is; returns null when
    /// that data or its set is missing.
    /// </summary>
    public HashSet<Building> GetConstructionImportBuildings()
    {
        if(constructionIncomingStorageData?.importBuildingHash != null) {
            return constructionIncomingStorageData.importBuildingHash;
        }

        return null;
    }

    /// <summary>
    /// Only the first of temporary, incoming and construction storage data that has an import set
    /// is asked, plus the expedition storage data. Example: if temporary storage has a set with no
    /// rule and incoming storage has a rule, the result is false unless expedition storage has a
    /// rule.
    /// </summary>
    public bool HasImportRule()
    {
        BuildingStorageData searchTermStorage = null;
        BuildingStorageData expeditionStorage = null;

        // -----------

        if(temporaryStorageData != null && temporaryStorageData.importBuildingHash != null) {
            searchTermStorage = temporaryStorageData;
        }
        else
        if(incomingStorageData != null && incomingStorageData.importBuildingHash != null) {
            searchTermStorage = incomingStorageData;
        }
        else
        if(constructionIncomingStorageData != null && constructionIncomingStorageData.importBuildingHash != null) {
            searchTermStorage = constructionIncomingStorageData;
        }

        // Expedition storage is checked separately from the first choice above, so it can answer
        // true even when one of the other storage objects was selected.
        if(harbourExpeditionStorageData != null && harbourExpeditionStorageData.importBuildingHash != null) {
            expeditionStorage = harbourExpeditionStorageData;
        }

        // -----------

        if(searchTermStorage == null && expeditionStorage == null) {
            // No import set on any of the storage objects means there is no import rule.
            return false;
        }

        // -----------

        if(searchTermStorage != null && searchTermStorage.HasImportBuildingRule()) {
            return true;
        }

        if(expeditionStorage != null && expeditionStorage.HasImportBuildingRule()) {
            return true;
        }

        // -----------

        return false;
    }

    /// <summary>
    /// True when any ban set holds an entry or either allow list exists. Because removal sets an
    /// emptied allow list back to null, an existing list always has at least one entry.
    /// </summary>
    public bool HasIncomingRuleAtAll()
	{
        if (incomingBannedFullItemTypeIds.Count > 0)
        {
            return true;
        }

        if (incomingBannedExceptStorageItemTypeIds.Count > 0)
        {
            return true;
        }

        if (incomingAllowedFullItemTypeIds != null)
        {
            return true;
        }

        if (incomingAllowedOnlyStorageItemTypeIds != null)
        {
            return true;
        }

		return false;
	}

    /// <summary>
    /// Mirrors HasOutgoingRuleFor for the incoming sets: an existing allow list counts for every
    /// item.
    /// </summary>
    public bool HasIncomingRuleFor(ItemID itemTypeId)
    {
        if (incomingBannedExceptStorageItemTypeIds.Contains(itemTypeId)
            || incomingBannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return true;
        }

        if (incomingBannedFullItemTypeIds.Contains(itemTypeId)
            || incomingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return true;
        }

        if (incomingAllowedFullItemTypeIds != null)
        {
            return true;
        }

        if (incomingAllowedOnlyStorageItemTypeIds != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Works the answer out live; incomingDoesntAcceptItemAtAllHash holds the stored copy that only
    /// the Update method writes.
    /// </summary>
    public bool DoesAcceptIncomingItemAtAll(ItemID itemTypeId)
    {
        return _DoesAcceptIncomingItemAtAll(itemTypeId);
    }

    /// <summary>
    /// The hash records refusals: an id is added when it is refused and removed when it is
    /// accepted.
    /// </summary>
    void UpdateIncomingAcceptItemAtAll(ItemID itemTypeId)
    {
        var result = _DoesAcceptIncomingItemAtAll(itemTypeId);

        if (!result)
        {
            incomingDoesntAcceptItemAtAllHash.Add(itemTypeId);
        }
        else
        {
            incomingDoesntAcceptItemAtAllHash.Remove(itemTypeId);
        }
    }

    /// <summary>
    /// Uses the same rules as the outgoing evaluator: a full ban on the id or on _ALL_ITEMS refuses
    /// the item. When a full allow list exists, the item must be in it, be covered by its
    /// _ALL_ITEMS entry, or be in the storage-only list. Example: full {A}, storage-only {B}: A and
    /// B pass, C is refused.
    /// </summary>
    bool _DoesAcceptIncomingItemAtAll(ItemID itemTypeId)
    {
        if (incomingBannedFullItemTypeIds.Contains(itemTypeId))
        {
            return false;
        }

        if (incomingBannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return false;
        }

        if (incomingAllowedFullItemTypeIds != null)
        {
            if (incomingAllowedFullItemTypeIds.Contains(itemTypeId) ||
                incomingAllowedFullItemTypeIds.Contains(ItemID._ALL_ITEMS) ||
                (incomingAllowedOnlyStorageItemTypeIds != null && incomingAllowedOnlyStorageItemTypeIds.Contains(itemTypeId)))
            {
                // allow
            }
            else
            {
                return false;
            }
        }
        else if (incomingAllowedOnlyStorageItemTypeIds != null)
        {
            if (incomingAllowedOnlyStorageItemTypeIds.Contains(itemTypeId) 
                || incomingAllowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
            {
                // allow
            }
            else if (incomingAllowedFullItemTypeIds != null && 
                incomingAllowedFullItemTypeIds.Contains(itemTypeId))
            {
                // allow
            }
            else
            {
                return false;
            }
        }

        // Reached when no ban matched and no existing allow list refused the item.
        return true;
    }

    public bool IsIncomingBannedExceptForStorage(ItemID itemTypeId)
    {
        return _IsIncomingBannedExceptForStorage(itemTypeId);
    }

    /// <summary>
    /// Stores one item's storage-only state in incomingIsBannedExceptForStorageHash: the id is
    /// added when the state is true and removed otherwise.
    /// </summary>
    void UpdateIncomingIsBannedExceptForStorage(ItemID itemTypeId)
    {
        var result = _IsIncomingBannedExceptForStorage(itemTypeId);

        if (result)
        {
            incomingIsBannedExceptForStorageHash.Add(itemTypeId);
        }
        else
        {
            incomingIsBannedExceptForStorageHash.Remove(itemTypeId);
        }
    }

    /// <summary>
    /// True through a ban-except-storage entry or a storage-only allow entry, either for the id or
    /// for _ALL_ITEMS. Full bans are not considered here.
    /// </summary>
    bool _IsIncomingBannedExceptForStorage(ItemID itemTypeId)
    {
        if (incomingBannedExceptStorageItemTypeIds.Contains(itemTypeId))
        {
            return true;
        }

        if (incomingBannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
        {
            return true;
        }

        if (incomingAllowedOnlyStorageItemTypeIds != null)
        {
            if (incomingAllowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS) ||
               incomingAllowedOnlyStorageItemTypeIds.Contains(itemTypeId))
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region Export target calculation data
    /// <summary>
    /// Fills selectableEntities and validBuildingAgeBuildingsDict with the owner's other buildings
    /// that can receive this building's items. validBuildingAgeHash, extraValidBuildingAgeHash and
    /// the dictionary are only added to, never cleared here, so results from earlier calls remain.
    /// </summary>
    public void GetValidExportBuildings(List<Entity> selectableEntities, 
        HashSet<BuildingAge> validBuildingAgeHash,
        HashSet<BuildingAge> extraValidBuildingAgeHash,
        Dictionary<BuildingAge, List<Building>> validBuildingAgeBuildingsDict)
    {
        // validBuildingAges and itemTypeIdsProduced are member fields reused as scratch space, so
        // they are reset at the start of each call.
        validBuildingAges.Clear();
        itemTypeIdsProduced.Clear();

        // A production building offers what it produces. For each produced item, the codex gives
        // the building types that consume it, and those go into the valid set.
        if(productionData != null) {
            productionData.GetItemTypesProduced(itemTypeIdsProduced);

            foreach(var itemTypeIdProduced in itemTypeIdsProduced) {
                validBuildingAges.Clear();
                    
                Game.instance.codex.GetBuildingTypesByItemConsumption(itemTypeIdProduced, validBuildingAges);

                foreach(var validBuildingAge in validBuildingAges) {
                    validBuildingAgeHash.Add(validBuildingAge);
                }
            }
        } 
        else if(IsStorageBuilding()) {
            // A storage building offers both the item types it has rules for and the item types it
            // currently holds. This branch expects temporaryStorageData to exist for any storage
            // building.
            foreach (var rule in temporaryStorageData.rules) {
                itemTypeIdsProduced.Add(rule.itemTypeId);
            }

            // The list is borrowed from ReusableData and must be given back with Release once the
            // loop is done.
            var items = ReusableData.GetItemList();
            temporaryStorageData.GetAllItems(items);

            foreach(var item in items) {
                // The Contains check keeps an item type that already came from a rule from being
                // added a second time.
                if (!itemTypeIdsProduced.Contains(item.typeId)) {   
                    itemTypeIdsProduced.Add(item.typeId);
                }
            }

            ReusableData.Release(items);

            foreach(var itemTypeIdProduced in itemTypeIdsProduced) {
                validBuildingAges.Clear();
                    
                Game.instance.codex.GetBuildingTypesByItemConsumption(itemTypeIdProduced, validBuildingAges);

                foreach(var validBuildingAge in validBuildingAges) {
                    validBuildingAgeHash.Add(validBuildingAge);
                }
            }
        }

        // The codex default ages are always valid targets, whatever this building produces.
        foreach(var defaultValidImportExportBuildingAge in Game.instance.codex.defaultValidImportExportBuildingAges) {
            validBuildingAgeHash.Add(defaultValidImportExportBuildingAge);
        }

        // While being deconstructed, consumers of the construction cost items also count. These
        // items only widen the valid age set; they are not added to itemTypeIdsProduced.
        if(IsUnderDeconstruction()) {
            foreach(var cost in constructionData.GetInfo().costs) {
                validBuildingAges.Clear();
                
                Game.instance.codex.GetBuildingTypesByItemConsumption(cost.itemTypeId, validBuildingAges);

                foreach(var validBuildingAge in validBuildingAges) {
                    validBuildingAgeHash.Add(validBuildingAge);
                }
            }
        }

        // The output list is cleared, while the dictionary passed in is not.
        selectableEntities.Clear();
        
        // Every building of the owner except this one is tested. The first test that succeeds
        // decides, in this order: storage rule, trade selling rule, allied contribution rule,
        // valid age, construction material.
        foreach(var building in ownerData.owner.buildings) {
            if(building == this) {
                continue;
            }

            var age = new BuildingAge(building.typeId, building.age);

            var isValid = false;

            // A storage, trade or allied trade building is accepted directly if one of its rules
            // names any offered item type. If none does, it can still qualify through the age
            // checks below.
            if(building.IsStorageBuilding()) {
                foreach(var itemTypeIdProduced in itemTypeIdsProduced) {
                    if(building.temporaryStorageData.HasRule(itemTypeIdProduced)) {
                        isValid = true;
                        break;
                    }
                }
            }
            else if(building.typeId.IsTradeBuilding()) {
                foreach(var itemTypeIdProduced in itemTypeIdsProduced) {
                    if(building.tradeTerminalData.HasSellingRule(itemTypeIdProduced)) {
                        isValid = true;
                        break;
                    }
                }
            }
            else if(building.typeId.IsAlliedTradeBuilding()) 
            {
                foreach(var itemTypeIdProduced in itemTypeIdsProduced) 
                {
                    if(building.alliedTradeTerminalData.HasContributionRule(itemTypeIdProduced)) 
                    {
                        isValid = true;
                        break;
                    }
                }
            }

            // The age fallback accepts any building whose type and age are in
            // validBuildingAgeHash, including the defaults added above.
            if(!isValid) {
                if(validBuildingAgeHash.Contains(age)) {
                    isValid = true;
                } 
                else if(building.IsUnderConstruction() || 
                        building.IsUpgrading()) {
                    // A building under construction or upgrading also qualifies if any offered
                    // item type is one of its running construction costs.
                    bool hasValidBuildingMaterial = false;

                    foreach(var itemTypeIdProduced in itemTypeIdsProduced) {
                        if(building.constructionData.IsItemForRunningCost(itemTypeIdProduced)) {
                            hasValidBuildingMaterial = true;
                            break;
                        }
                    }
                    
                    if(hasValidBuildingMaterial) {
                        isValid = true;
                        
                        // Buildings accepted only because of construction material are also
                        // recorded in extraValidBuildingAgeHash, kept apart from the normal valid
                        // ages.
                        extraValidBuildingAgeHash.Add(age);
                    }
                }
            }

            // -----------

            if(isValid) {
                List<Building> buildings;

                // Creates the list for an age the first time a building of that age is accepted,
                // then adds the building to it.
                if(!validBuildingAgeBuildingsDict.TryGetValue(age, out buildings)) {
                    buildings = new List<Building>();

                    validBuildingAgeBuildingsDict[age] = buildings;
                }

                buildings.Add(building);

                // -----------

                selectableEntities.Add(building);
            }
        }
    }
    #endregion
}
