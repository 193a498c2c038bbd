/*
 * Holds a building's storage state: its item rules, the buildings it imports from and exports to,
 * and pending multiplayer changes to both. Rule edits go through AddRule, UpdateRule, RemoveRule
 * and ClearRules. These keep rules, acceptedItemTypeIdHash and hasRules in step and, in DEMAND
 * mode, register or drop the owner's item demands before notifying the building and listeners.
 * Import and export links are building sets that are null when empty, and each change is also
 * registered on the target building. Pending changes sit in the mp collections, which raise events
 * and feed merged rule views, while links are saved as UIDs and resolved again in
 * OnPostDeserialise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class BuildingStorageData : EntityStorageData, IBuildingEntityDataComponent, ISerialisable
{	
	/// <summary>
	/// Mirrors rules.Count &gt; 0; AddRule, RemoveRule and ClearRules keep it current, and IsFull
	/// uses it to skip the rule scan.
	/// </summary>
	private bool hasRules = false;
	/// <summary>
	/// Counter for rule uids, incremented before use so the first rule gets uid 1; it is serialised
	/// so uids keep rising after a load.
	/// </summary>
	private int zzz_currentRuleUId = 0;
	
	/// <summary>
	/// Set by AddRule and never cleared in this class, so it stays true after all rules are
	/// removed.
	/// </summary>
	public bool hasEverSetRules = false;

	/// <summary>
	/// Buildings this one exports to; kept null rather than empty by the set, remove and clear
	/// methods.
	/// </summary>
	[NonSerialized] public HashSet<Building> exportBuildingHash;
	/// <summary>
	/// Export UIDs read by Deserialise, turned into exportBuildingHash in OnPostDeserialise.
	/// </summary>
	private int [] ppExportBuildingUIds = null;

	[NonSerialized] public HashSet<Building> importBuildingHash;
	private int [] ppImportBuildingUIds = null;

	public bool isForceExport = false;

	/// <summary>
	/// Pending export and import link changes; not serialised, and here they only raise the
	/// matching change events.
	/// </summary>
	[NonSerialized] public HashSet<Building> mpPreparedAdditionExportBuildingHash;
	[NonSerialized] public HashSet<Building> mpPreparedRemovalExportBuildingHash;
	[NonSerialized] public HashSet<Building> mpPreparedAdditionImportBuildingHash;
	[NonSerialized] public HashSet<Building> mpPreparedRemovalImportBuildingHash;

	/// <summary>
	/// Pending add, remove and change rule commands, replayed in order by GetPreparedStorageRules
	/// and HasPreparedRule.
	/// </summary>
	[NonSerialized] public List<UserCommand> mpPreparedStorageRuleCommands;

	public enum DefaultMode
	{
		NOTHING,
		EVERYTHING
	}

	/// <summary>
	/// Passed to building.OnStorageRuleChanged to say how a rule changed.
	/// </summary>
	public enum RuleChange
	{
		ADDED,
		REMOVED,
		UPDATED
	}

	/// <summary>
	/// In DEMAND mode, rule changes create, update or remove owner item demands and consumption
	/// stats; in RESERVE mode those steps are skipped.
	/// </summary>
	public enum TemporaryStorageMode
	{
		RESERVE,
		DEMAND
	}

	public event Action onRulesChanged;
	/// <summary>
	/// Arguments are this building and the target that changed, or null when the whole set was
	/// replaced or cleared.
	/// </summary>
	public event Action<Building, Building> onImportBuildingsRulesChanged;
	public event Action<Building, Building> onExportBuildingsRulesChanged;

	public Building building { get; private set; }
	public List<BuildingStorageRule> rules = new List<BuildingStorageRule> ();
	/// <summary>
	/// Item ids that have a rule, kept in step with rules and checked by HasRule and
	/// HasPreparedRule.
	/// </summary>
	public HashSet<ItemID> acceptedItemTypeIdHash = new HashSet<ItemID> (ItemIDComparer.instance);

	public TemporaryStorageMode temporaryStorageMode = TemporaryStorageMode.DEMAND;

	public Dictionary<Item.Category, int> zzz_storedItemCategoryAmountCache = new Dictionary<Item.Category, int>(new ItemCategoryComparer());

	public BuildingStorageData()
	{
		typeId = EntityDataComponent.TypeID.Building_Storage;
	}
	
	public BuildingStorageDataInfo GetInfo ()
	{
		return GetInfo<BuildingStorageDataInfo> ();
	}
	
	public override void OnCreation (Entity entity)
	{
		base.OnCreation (entity);
		// Cached so the rule and link methods can reach the owning building without casting.
		building = entity as Building;
		
		// For each starting stack, production is recorded once and then one item is created per
		// unit. A stack with quantity 5 makes one RecordItemProduction call and five CreateItem
		// calls.
		if (GetInfo().startingItems.Count > 0)
		{
			var startingItems = GetInfo().startingItems;
			for (var sii = 0; sii < startingItems.Count; sii += 1)
			{
				var itemStack = startingItems[sii];
				(entity as Building).ownerData.owner.RecordItemProduction (itemStack.itemTypeId, CustomEnumExt.ToInfo(itemStack.itemTypeId).category, null, null);
				for (var i = 0; i < itemStack.quantity; i += 1)
				{
					AutoAddItem (Game.instance.CreateItem (itemStack.itemTypeId, entity.ownerData.owner, entity as Building, null));
				}
			}
		}
	}
	
	public override void OnPostDeserialise (Entity entity)
	{
		base.OnPostDeserialise (entity);
		building = entity as Building;
		
		Building foundEntity;

		// UIDs that no longer resolve to a building are dropped, and the set is only created once
		// a building is found, so it stays null when none resolve.
		if (ppExportBuildingUIds != null)
		{
			foreach (var parentUid in ppExportBuildingUIds)
			{
				foundEntity = Game.instance.GetEntityByUId<Building>(parentUid);
				
				if (foundEntity != null)
				{
					if (exportBuildingHash == null)
					{
						exportBuildingHash = new HashSet<Building> ();
					}

					exportBuildingHash.Add (foundEntity);
				}
			}
		}
	
		if (ppImportBuildingUIds != null)
		{
			foreach (var parentUid in ppImportBuildingUIds)
			{
				foundEntity = Game.instance.GetEntityByUId<Building>(parentUid);
				
				if (foundEntity != null)
				{
					if (importBuildingHash == null)
					{
						importBuildingHash = new HashSet<Building> ();
					}

					importBuildingHash.Add (foundEntity);
				}
			}
		}

		// For temporary storage, every stored item loaded with isFinalDestination set has the flag
		// cleared; the pooled list is handed back through ReusableData.Release.
		if (type == StorageType.Temporary)
		{
			var items = ReusableData.GetItemList ();
			GetAllItems (items);
			foreach (var item in items)
			{
				if (item.isFinalDestination)
				{
					item.isFinalDestination = false;
				}
			}
			ReusableData.Release (items);
		}
	}

	public override void OnDestroy ()
	{
		base.OnDestroy ();
	}

	public void OnConstructionComplete ()
	{
		// Only temporary storage that already has rules queues an export check on completion.
		if (typeId == TypeID.Building_Storage_Temporary)
		{
			// only queue checking items on completion of construction, if we have initial rules
			if (rules.Count > 0)
			{
				building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_CHECK_NEAREST_EXPORTS, 1);
			}
		}
	}

	public void OnDestructionStart ()
	{
		// if this is a basic temp storage, return (to prevent DestroyAllItems triggering CheckForNewStorageRouting in Building.ClearItemFromStor
		// and therefore adding the IncomingData next timestamp after destruction completes)
		if (building.typeId == 0)
		{
			return;
		}

		DestroyAllItems ();
	}

	public void OnDestructionComplete ()
	{
	}

	public void OnCaptured ()
	{
		// if this is a basic temp storage, return (to prevent DestroyAllItems triggering CheckForNewStorageRouting in Building.ClearItemFromStor
		// and therefore adding the IncomingData next timestamp after destruction completes)
		if (building.typeId == 0)
		{
			return;
		}

		DestroyAllItems ();
	}

	/// <summary>
	/// Walks the storage blocks from last to first, clearing each one on behalf of the owning
	/// player.
	/// </summary>
	private void DestroyAllItems ()
	{
		for (int i = storageBlocks.Count - 1; i >= 0; i--)
		{
			// force immediate
			storageBlocks[i].ClearItems(entity.ownerData.owner);
		}
	}

	/// <summary>
	/// Each change in an item count recomputes the demand for that item; UpdateDemands ignores
	/// non-temporary storage.
	/// </summary>
	protected override void OnItemCountChanged (ItemID itemTypeId)
	{
		UpdateDemands (itemTypeId);
	}
	
	protected override void AdjustStoredItemCount (Item item, int change)
	{
		// had to check for building type because 2020.3 couldn't find hash and i couldnt debug if this is a fix
		// Stockpile will need it now but for now it doesnt
		base.AdjustStoredItemCount (item, change);
		// The owner's stored totals follow this building only for storage buildings, type 0,
		// producers whose optimal rates list the item, and residences; items held in other
		// buildings are not added to them.
		if (building.IsStorageBuilding () || building.typeId == 0 || (building.productionData != null && building.productionData.optimalItemProductionRates.ContainsKey (item.typeId)))
		{
			entity.ownerData.owner.AdjustStoredItem (item, change);
		}
		else if (building.IsResidence())
		{
			entity.ownerData.owner.AdjustStoredItem (item, change);
		}
	}
	
	public override bool IsFull (Item item = null)
	{
		// The base capacity check wins first; rules are only consulted when rules exist and the
		// base says there is still room.
		bool result = base.IsFull (item);
		
		if (!hasRules || result)
		{
			return result;
		}
		
		// Scans from the end, so the rule nearest the end of the list that matches decides. With a
		// rule of max 20 and 20 held, the result is true; an unlimited match returns false; no
		// match at all also returns false.
		for (var i = rules.Count - 1; i >= 0; i -= 1)
		{
			var rule = rules[i];
			
			if (rule.itemTypeId == item.typeId)
			{
				if (rule.maxAmount == -1)
				{
					// -1 means unlimited
					return false;
				}
				
				if (GetAmountOfItem (rule.itemTypeId) >= rule.maxAmount)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The three Add and three Remove methods for prepared commands only edit the pending list and
	/// raise onRulesChanged so listeners can redraw the merged view.
	/// </summary>
	public void AddAdditionPreparedStorageRule (AddBuildingStorageRuleUserCommand cmd)
	{
		if (mpPreparedStorageRuleCommands == null)
		{
			mpPreparedStorageRuleCommands = new List<UserCommand> ();
		}
		mpPreparedStorageRuleCommands.Add (cmd);
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
	}
	
	public void RemoveAdditionPreparedStorageRule (AddBuildingStorageRuleUserCommand cmd)
	{
		mpPreparedStorageRuleCommands.Remove (cmd);
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
	}
	
	public void AddRemovalPreparedStorageRule (RemoveBuildingStorageRuleUserCommand cmd)
	{
		if (mpPreparedStorageRuleCommands == null)
		{
			mpPreparedStorageRuleCommands = new List<UserCommand> ();
		}
		mpPreparedStorageRuleCommands.Add (cmd);
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
	}
	
	public void RemoveRemovalPreparedStorageRule (RemoveBuildingStorageRuleUserCommand cmd)
	{
		mpPreparedStorageRuleCommands.Remove (cmd);
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
	}
	
	public void AddChangePreparedStorageRule (ChangeBuildingStorageRuleUserCommand cmd)
	{
		if (mpPreparedStorageRuleCommands == null)
		{
			mpPreparedStorageRuleCommands = new List<UserCommand> ();
		}
		mpPreparedStorageRuleCommands.Add (cmd);
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
	}
	
	public void RemoveChangePreparedStorageRule (ChangeBuildingStorageRuleUserCommand cmd)
	{
		mpPreparedStorageRuleCommands.Remove (cmd);
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
	}
	
	/// <summary>
	/// Appends to the caller's list without clearing it, cloning each live rule so edits to the
	/// merged copy never touch rules. Pending commands are then replayed in order. For example,
	/// rules {wood:10} with pending "add wood 30" then "remove stone" give {wood:30}.
	/// </summary>
	public void GetPreparedStorageRules (ref List<BuildingStorageRule> mergedRules)
	{
		foreach (var rule in rules)
		{
			mergedRules.Add (rule.Clone ());
		}
		
		if (mpPreparedStorageRuleCommands == null)
		{
			return;
		}
		
		foreach (var preparedStorageRuleCommand in mpPreparedStorageRuleCommands)
		{
			var addCmd = preparedStorageRuleCommand as AddBuildingStorageRuleUserCommand;
			
			if (addCmd != null)
			{
				// An add for an item that already has a rule only overwrites its max, so no
				// duplicate appears in the merged list.
				var matchingRule = mergedRules.Find (r => r.itemTypeId == addCmd.itemTypeId);
				
				if (matchingRule != null)
				{
					// overwrite max amount
					matchingRule.maxAmount = addCmd.maxAmount;
				}
				else
				{
					// add as new rule
					mergedRules.Add (new BuildingStorageRule {
						itemTypeId = addCmd.itemTypeId,
						maxAmount = addCmd.maxAmount
					});
				}
				
				continue;
			}
			
			var removeCmd = preparedStorageRuleCommand as RemoveBuildingStorageRuleUserCommand;
			
			if (removeCmd != null)
			{
				// Removes every merged rule for the item, including any added by earlier pending
				// commands.
				mergedRules.RemoveAll (r => r.itemTypeId == removeCmd.itemTypeId);
				continue;
			}
			
			var changeCmd = preparedStorageRuleCommand as ChangeBuildingStorageRuleUserCommand;
			
			if (changeCmd != null)
			{
				// A change for an item with no rule is ignored rather than creating one.
				var matchingRule = mergedRules.Find (r => r.itemTypeId == changeCmd.itemTypeId);
				
				if (matchingRule != null)
				{
					matchingRule.maxAmount = changeCmd.maxAmount;
				}
				
				continue;
			}
		}
	}
	
	public BuildingStorageRule AddRule (ItemID itemTypeId, int maxAmount)
	{
		var newRule = new BuildingStorageRule {
			itemTypeId = itemTypeId,
			maxAmount = maxAmount
		};
		// The uid is assigned before the rule is stored so RemoveRule(int) can find it at once.
		zzz_currentRuleUId += 1;
		newRule.zzz_uid = zzz_currentRuleUId;
		rules.Add (newRule);
		acceptedItemTypeIdHash.Add (itemTypeId);
		hasRules = true;
		hasEverSetRules = true;
		
		// The amount demanded is the rule's max, or the whole storage capacity when max is -1; a
		// -1 rule with capacity 50 demands 50.
		if (temporaryStorageMode == TemporaryStorageMode.DEMAND)
		{
			building.OnAddConsumptionStat (new ItemConsumptionStat {
				sourceType = ItemDemandBase.SourceType.Storage,
				itemTypeId = itemTypeId,
				building = building,
				consumptionRate = 0f,
				amountRequired = maxAmount == -1 ? capacity : maxAmount
			});
			building.ownerData.owner.DemandItem (building, itemTypeId, maxAmount == -1 ? capacity : maxAmount, ItemDemandBase.SourceType.Storage);
		}
		
		// Adding a rule switches force export off; since turning force export on clears all rules,
		// the two never hold at once.
		SetForceExport (false);
		building.OnStorageRuleChanged (this, newRule, RuleChange.ADDED);
		
		// The global event is only emitted for buildings the local player owns.
		if (building.ownerData.owner.IsMe ())
		{
			GameEventAggregator.Emit ("meStorageRulesChanged");
		}
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}

		return newRule;
	}
	
	/// <summary>
	/// Returns false when no rule has the uid; otherwise it delegates to the shared removal path.
	/// </summary>
	public bool RemoveRule (int uid)
	{
		var doomedRule = FindRule (uid);
		
		if (doomedRule == null)
		{
			return false;
		}
		
		return RemoveRule (doomedRule);
	}
	
	/// <summary>
	/// FindRule scans from the end, so if one item has two rules, the one nearest the end is
	/// removed.
	/// </summary>
	public bool RemoveRule (ItemID itemTypeId)
	{
		var doomedRule = FindRule (itemTypeId);
		
		if (doomedRule == null)
		{
			return false;
		}
		
		return RemoveRule (doomedRule);
	}
	
	private bool RemoveRule (BuildingStorageRule doomedRule)
	{
		rules.Remove (doomedRule);
		// The item id leaves the accepted set even if another rule for the same item remains in
		// rules.
		acceptedItemTypeIdHash.Remove (doomedRule.itemTypeId);
		hasRules = rules.Count > 0;
		
		if (temporaryStorageMode == TemporaryStorageMode.DEMAND)
		{
			building.OnRemoveConsumptionStats (ItemDemandBase.SourceType.Storage, doomedRule.itemTypeId);
			building.ownerData.owner.RemoveItemDemands (ItemDemandBase.SourceType.Storage, building, doomedRule.itemTypeId);
		}
		
		building.OnStorageRuleChanged (this, doomedRule, RuleChange.REMOVED);
		
		if (building.ownerData.owner.IsMe ())
		{
			GameEventAggregator.Emit ("meStorageRulesChanged");
		}
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
		
		return true;
	}
	
	public bool UpdateRule (ItemID itemTypeId, int maxAmount)
	{
		var rule = FindRule (itemTypeId);
		
		if (rule == null)
		{
			return false;
		}
		
		// Only the max and the DEMAND-mode stat change; the consumption stat looked up by item
		// gets the new required amount, and the demand is recomputed against the amount currently
		// held.
		rule.itemTypeId = itemTypeId;
		rule.maxAmount = maxAmount;
		
		if (temporaryStorageMode == TemporaryStorageMode.DEMAND)
		{
			building.GetItemConsumptionStat (ItemDemandBase.SourceType.Storage, itemTypeId).amountRequired = maxAmount == -1 ? capacity : maxAmount;
			UpdateDemands (itemTypeId);
		}
		
		building.OnStorageRuleChanged (this, rule, RuleChange.UPDATED);
		
		if (building.ownerData.owner.IsMe ())
		{
			GameEventAggregator.Emit ("meStorageRulesChanged");
		}
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
		
		return true;
	}
	
	/// <summary>
	/// Passes null as the rule, so OnStorageRuleChanged gets a single REMOVED notice for the whole
	/// clear.
	/// </summary>
	public void ClearRules ()
	{
		rules.Clear ();
		acceptedItemTypeIdHash.Clear ();
		hasRules = false;
		
		building.OnStorageRuleChanged (this, null, RuleChange.REMOVED);
		
		if (building.ownerData.owner.IsMe ())
		{
			GameEventAggregator.Emit ("meStorageRulesChanged");
		}
		
		if (onRulesChanged != null)
		{
			onRulesChanged.Invoke ();
		}
	}
	
	/// <summary>
	/// Both FindRule overloads return the match nearest the end of rules, or null when none
	/// matches.
	/// </summary>
	private BuildingStorageRule FindRule (ItemID itemTypeId)
	{
		BuildingStorageRule rule = null;
		for (var i = rules.Count - 1; i >= 0; i -= 1)
		{
			if (rules[i].itemTypeId == itemTypeId)
			{
				rule = rules[i];
				break;
			}
		}
		return rule;
	}
	
	private BuildingStorageRule FindRule (int uid)
	{
		BuildingStorageRule rule = null;
		for (var i = rules.Count - 1; i >= 0; i -= 1)
		{
			if (rules[i].zzz_uid == uid)
			{
				rule = rules[i];
				break;
			}
		}
		return rule;
	}

	// used after loosing permanent trait to create demands for all rules
	public void ForceCreateDemands ()
	{
		// Switches to DEMAND first, then registers one consumption stat per rule and recomputes
		// each demand from the amount held.
		temporaryStorageMode = TemporaryStorageMode.DEMAND;
		// force create all demands
        foreach (var rule in rules)
        {
			building.OnAddConsumptionStat (new ItemConsumptionStat {
				sourceType = ItemDemandBase.SourceType.Storage,
				itemTypeId = rule.itemTypeId,
				building = building,
				consumptionRate = 0f,
				amountRequired = rule.maxAmount == -1 ? capacity : rule.maxAmount
			});
            UpdateDemands (rule.itemTypeId);
        }
    }
    
	/// <summary>
	/// Only temporary storage places demands. The target starts at 0, so an item with no rule ends
	/// up with a negative value and its demand is removed. Because the loop has no break, the
	/// matching rule nearest the start of the list sets the target.
	/// </summary>
	private void UpdateDemands (ItemID itemTypeId)
	{
		if (type != StorageType.Temporary)
		{
			return;
		}
		
		var maxAmount = 0;
		
		for (var i = rules.Count - 1; i >= 0; i -= 1)
		{
			var rule = rules[i];
			
			if (rule.itemTypeId == itemTypeId)
			{
				if (rule.maxAmount == -1)
				{
					maxAmount = capacity;
				}
				else
				{
					maxAmount = rule.maxAmount;
				}
			}
		}
		
		// The target minus the amount held is the outstanding demand. With a rule of max 30 and 12
		// held, the demand becomes 18; with 30 held it becomes 0.
		maxAmount -= GetAmountOfItem (itemTypeId);
		
		building.ownerData.owner.AdjustItemDemand (ItemDemandBase.SourceType.Storage, building, itemTypeId, maxAmount);
		
		// A demand at or below zero is first adjusted and then removed, so no empty demand stays
		// registered.
		if (maxAmount <= 0)
		{
			building.ownerData.owner.RemoveItemDemands (ItemDemandBase.SourceType.Storage, building, itemTypeId);
		}
	}

	public int GetCapacityForItem (Item.Category itemCategory)
	{
		// In temporary storage, capacity comes from rules. Any matching unlimited rule returns the
		// building's whole capacity; otherwise the max is added once per item in the category that
		// the rule matches. An _ALL_ITEMS rule with max 10 over a category of 3 items adds 30.
		if (type == StorageType.Temporary)
		{
			int capacity = 0;
			for (var i = rules.Count - 1; i >= 0; i -= 1)
			{
				var rule = rules[i];
				var items = Game.instance.codex.GetItemsByCategory (itemCategory);
				
				foreach (var itemTypeId in items)
				{
					if (rule.itemTypeId == itemTypeId || rule.itemTypeId == ItemID._ALL_ITEMS)
					{
						if (rule.maxAmount == -1)
						{
							return this.capacity;
						}
						
						capacity += rule.maxAmount;
					}
				}
			}
			return capacity;
		}
		else
		{
			var capacity = 0;
			// In other storage, capacity comes from blocks: unrestricted blocks count fully, and a
			// restricted block counts once if its item is in the category.
			foreach (var sb in storageBlocks)
			{
				if (sb.restrictedItemTypeId == ItemID._NONE)
				{
					// can store any item
					capacity += sb.capacity;
				}
				else
				{
					// can store for items this block is restricted to
					var items = Game.instance.codex.GetItemsByCategory (itemCategory);
					foreach (var itemTypeId in items)
					{
						if (sb.restrictedItemTypeId == itemTypeId)
						{
							capacity += sb.capacity;
							break;
						}
					}
				}
			}
			return capacity;
		}
	}
	
	public int GetCapacityForItem (ItemID itemTypeId)
	{
		// Sums the max of every rule for the item or for _ALL_ITEMS, so rules wood:10 and
		// _ALL_ITEMS:5 give wood 15; any matching -1 rule returns full capacity.
		if (type == StorageType.Temporary)
		{
			var capacity = 0;
			for (var i = rules.Count - 1; i >= 0; i -= 1)
			{
				var rule = rules[i];
				
				if (rule.itemTypeId == itemTypeId || rule.itemTypeId == ItemID._ALL_ITEMS)
				{
					if (rule.maxAmount == -1)
					{
						return this.capacity;
					}
					
					capacity += rule.maxAmount;
				}
			}
			
			return capacity;
		}
		else
		{
			var capacity = 0;
			// A block counts if it is unrestricted or restricted to exactly this item.
			foreach (var sb in storageBlocks)
			{
				if (sb.restrictedItemTypeId == ItemID._NONE)
				{
					// can store any item
					capacity += sb.capacity;
				}
				else if (sb.restrictedItemTypeId == itemTypeId)
				{
					// can store this item
					capacity += sb.capacity;
				}
			}
			return capacity;
		}
	}
	
	public bool HasPreparedRule (ItemID itemTypeId)
	{
		// Starts from the committed rules, then lets each later pending add or remove override the
		// earlier result; change commands do not affect presence.
		bool result = acceptedItemTypeIdHash.Contains (itemTypeId);
		
		if (mpPreparedStorageRuleCommands == null)
		{
			return result;
		}
		
		foreach (var preparedStorageRuleCommand in mpPreparedStorageRuleCommands)
		{
			var addCmd = preparedStorageRuleCommand as AddBuildingStorageRuleUserCommand;
			
			if (addCmd != null)
			{
				if (addCmd.itemTypeId == itemTypeId)
				{
					result = true;
				}
				continue;
			}
			
			var removeCmd = preparedStorageRuleCommand as RemoveBuildingStorageRuleUserCommand;
			
			if (removeCmd != null)
			{
				if (removeCmd.itemTypeId == itemTypeId)
				{
					result = false;
				}
				continue;
			}
		}
		
		return result;
	}
	
	public bool HasRule (ItemID itemTypeId)
	{
		return acceptedItemTypeIdHash.Contains (itemTypeId);
	}
	
	public override bool HasRoom (ItemID itemTypeId)
	{
		// Compares against the rule- or block-based capacity for this item, not the building's
		// total capacity.
		return GetTotalAmountOfItem (itemTypeId) < GetCapacityForItem (itemTypeId);
	}
	
	public bool WillAcceptItem (Item newItem, Building fromBuilding)
	{
		// The checks run in order: overall room, then the import filter, then rules. The import
		// filter applies only when an import set exists and a source building is given.
		if (!HasRoom ())
		{
			return false;
		}
		
		if (importBuildingHash != null && fromBuilding != null)
		{
			if (!importBuildingHash.Contains (fromBuilding))
			{
				return false;
			}
		}
		
		// Rules are scanned from the end, and the first _NONE rule or the first rule matching the
		// item or _ALL_ITEMS decides. With no rules at all, the item is refused.
		for (var i = rules.Count - 1; i >= 0; i -= 1)
		{
			var rule = rules[i];
			
			if (rule.itemTypeId == ItemID._NONE)
			{
				return false;
			}
			
			if (rule.itemTypeId == newItem.typeId || rule.itemTypeId == ItemID._ALL_ITEMS)
			{
				if (rule.maxAmount == -1)
				{
					// -1 for rule means unlimited
					return true;
				}
				
				return GetAmountOfItem (newItem.typeId) < rule.maxAmount;
			}
		}
		
		return false;
	}
	
	public bool HasRoomForRules ()
	{
		if (!HasRoom ())
		{
			return false;
		}
		
		// _ALL_ITEMS rules are skipped here. The result is true as soon as any specific rule is
		// unlimited or still under its max.
		foreach (var rule in rules)
		{
			if (rule.itemTypeId == ItemID._ALL_ITEMS)
			{
				continue;
			}
			
			if (rule.maxAmount == -1)
			{
				// -1 for rule means unlimited
				return true;
			}
			
			if (GetAmountOfItem (rule.itemTypeId) < rule.maxAmount)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool HasImportBuildingRule ()
	{
		return importBuildingHash != null && importBuildingHash.Count > 0;
	}
	
	public void SetImportBuildingRules (HashSet<Building> targetBuildings, StorageType storageType)
	{
		// A null or empty request just drops the set, without deregistering at the previous
		// targets.
		if (targetBuildings == null || targetBuildings.Count == 0)
		{
			importBuildingHash = null;
			return;
		}
		
		if (importBuildingHash != null)
		{
			importBuildingHash.Clear ();
		}
		
		ReusableData.tempValidEntityList.Clear ();
		ReusableData.validBuildingAgeHash.Clear ();
		ReusableData.extraValidBuildingAgeHash.Clear ();
		
		// Only targets found in the building's current list of valid import sources are kept. Each
		// kept target registers this building and rechecks its stored items so they can be routed
		// here.
		building.GetValidImportBuildings (ReusableData.tempValidEntityList, storageType, ReusableData.validBuildingAgeHash, ReusableData.validBuildingAgeBuildingsDict);
		
		if (targetBuildings != null)
		{
			if (importBuildingHash == null)
			{
				importBuildingHash = new HashSet<Building> ();
			}
			
			foreach (var targetBuilding in targetBuildings)
			{
				if (ReusableData.tempValidEntityList.Contains (targetBuilding))
				{
					importBuildingHash.Add (targetBuilding);
					targetBuilding.RegisterImportBuilding (building);
					targetBuilding.CheckStoredItemsForDestination ();
				}
			}
			
			// Keeps the null-when-empty rule when none of the requested buildings are valid.
			if (importBuildingHash.Count == 0)
			{
				importBuildingHash = null;
			}
			
			if (onImportBuildingsRulesChanged != null)
			{
				onImportBuildingsRulesChanged.Invoke (building, null);
			}
		}
	}
	
	public void AddAdditionPreparedImportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedAdditionImportBuildingHash == null)
		{
			mpPreparedAdditionImportBuildingHash = new HashSet<Building> ();
		}
			
		// Adding a pending link cancels a pending removal of the same building. The event fires
		// only when the set actually changed, since HashSet.Add returns false for a building
		// already present.
		if (mpPreparedRemovalImportBuildingHash != null)
		{
			mpPreparedRemovalImportBuildingHash.Remove (targetBuilding);
		}

		if (mpPreparedAdditionImportBuildingHash.Add (targetBuilding))
		{
			if (onImportBuildingsRulesChanged != null)
			{
				onImportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	public void RemoveAdditionPreparedImportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedAdditionImportBuildingHash == null)
		{
			return;
		}

		if (mpPreparedAdditionImportBuildingHash.Remove (targetBuilding))
		{
			if (onImportBuildingsRulesChanged != null)
			{
				onImportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	/// <summary>
	/// The pending removal set is independent of the addition set here, so one building can sit in
	/// both.
	/// </summary>
	public void AddRemovalPreparedImportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedRemovalImportBuildingHash == null)
		{
			mpPreparedRemovalImportBuildingHash = new HashSet<Building> ();
		}
			
		if (mpPreparedRemovalImportBuildingHash.Add (targetBuilding))
		{
			if (onImportBuildingsRulesChanged != null)
			{
				onImportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	public void RemoveRemovalPreparedImportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedRemovalImportBuildingHash == null)
		{
			return;
		}

		if (mpPreparedRemovalImportBuildingHash.Remove (targetBuilding))
		{
			if (onImportBuildingsRulesChanged != null)
			{
				onImportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	/// <summary>
	/// Links without checking validity. The target registers this building and rechecks its stored
	/// items so they can start moving here.
	/// </summary>
	public void AddImportBuildingRule (Building targetBuilding)
	{
		if (importBuildingHash == null)
		{
			importBuildingHash = new HashSet<Building> ();
		}
		
		if (importBuildingHash.Add (targetBuilding))
		{
			targetBuilding.RegisterImportBuilding (building);
			targetBuilding.CheckStoredItemsForDestination ();
			
			if (onImportBuildingsRulesChanged != null)
			{
				onImportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	public void RemoveImportBuildingRule (Building targetBuilding, bool isCalledFromTargetBuilding)
	{
		// Does nothing if the building was not linked.
		if (importBuildingHash != null && importBuildingHash.Remove (targetBuilding))
		{
			if (importBuildingHash.Count == 0)
			{
				importBuildingHash = null;
			}
			
			// When the target started the removal, it is not asked to deregister again.
			if (!isCalledFromTargetBuilding)
			{
				targetBuilding.DeregisterImportBuilding (building);
			}
			
			// Once no import sources remain, the building is queued to look for exports from other
			// buildings again.
			if (importBuildingHash == null)
			{
				building.QueueCheckNearestOtherExports ();
			}
			
			if (onImportBuildingsRulesChanged != null)
			{
				onImportBuildingsRulesChanged.Invoke (building, null);
			}
		}
	}
	
	/// <summary>
	/// Drops the whole import set and raises one event with a null target.
	/// </summary>
	public void ClearImportBuildingRules ()
	{
		importBuildingHash = null;
		
		if (onImportBuildingsRulesChanged != null)
		{
			onImportBuildingsRulesChanged.Invoke (building, null);
		}
	}

	// this supports MP, it takes the received info
	public void SetExportBuildingRules (HashSet<Building> targetBuildings)
	{
		// A null or empty request drops the set without deregistering at the previous targets and
		// without queuing an export check.
		if (targetBuildings == null || targetBuildings.Count == 0)
		{
			exportBuildingHash = null;
			return;
		}
		
		// always get all valid buildings
		foreach (var kvp in ReusableData.validBuildingAgeBuildingsDict)
		{
			kvp.Value.Clear ();
		}
		
		ReusableData.tempValidEntityList.Clear ();
		ReusableData.validBuildingAgeHash.Clear ();
		ReusableData.extraValidBuildingAgeHash.Clear ();
		building.GetValidExportBuildings (ReusableData.tempValidEntityList, ReusableData.validBuildingAgeHash, ReusableData.extraValidBuildingAgeHash, ReusableData.validBuildingAgeBuildingsDict);
		
		if (exportBuildingHash != null)
		{
			exportBuildingHash.Clear ();
		}
		
		if (exportBuildingHash == null)
		{
			exportBuildingHash = new HashSet<Building> ();
		}
		
		// Only currently valid targets are linked, and each one registers this building as an
		// exporter to it.
		foreach (var targetBuilding in targetBuildings)
		{
			if (ReusableData.tempValidEntityList.Contains (targetBuilding))
			{
				exportBuildingHash.Add (targetBuilding);
				targetBuilding.RegisterExportBuilding (building);
			}
		}
		
		if (exportBuildingHash.Count == 0)
		{
			exportBuildingHash = null;
		}
		
		// regardless of result, check export rules since since rules have changed
		building.QueueCheckItemExports ();
		
		if (onExportBuildingsRulesChanged != null)
		{
			onExportBuildingsRulesChanged.Invoke (building, null);
		}
	}
	
	/// <summary>
	/// Same pattern as the import side: adding cancels a pending removal, and events fire only on a
	/// real change.
	/// </summary>
	public void AddAdditionPreparedExportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedAdditionExportBuildingHash == null)
		{
			mpPreparedAdditionExportBuildingHash = new HashSet<Building> ();
		}
		
		if (mpPreparedRemovalExportBuildingHash != null)
		{
			mpPreparedRemovalExportBuildingHash.Remove (targetBuilding);
		}

		if (mpPreparedAdditionExportBuildingHash.Add (targetBuilding))
		{
			if (onExportBuildingsRulesChanged != null)
			{
				onExportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	public void RemoveAdditionPreparedExportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedAdditionExportBuildingHash == null)
		{
			return;
		}

		if (mpPreparedAdditionExportBuildingHash.Remove (targetBuilding))
		{
			if (onExportBuildingsRulesChanged != null)
			{
				onExportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	public void AddRemovalPreparedExportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedRemovalExportBuildingHash == null)
		{
			mpPreparedRemovalExportBuildingHash = new HashSet<Building> ();
		}
			
		if (mpPreparedRemovalExportBuildingHash.Add (targetBuilding))
		{
			if (onExportBuildingsRulesChanged != null)
			{
				onExportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	public void RemoveRemovalPreparedExportBuildingRule (Building targetBuilding)
	{
		if (mpPreparedRemovalExportBuildingHash == null)
		{
			return;
		}

		if (mpPreparedRemovalExportBuildingHash.Remove (targetBuilding))
		{
			if (onExportBuildingsRulesChanged != null)
			{
				onExportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	/// <summary>
	/// Links without checking validity, registers on the target and queues an export check so
	/// stored items can be sent out.
	/// </summary>
	public void AddExportBuildingRule (Building targetBuilding)
	{
		if (exportBuildingHash == null)
		{
			exportBuildingHash = new HashSet<Building> ();
		}
		
		if (exportBuildingHash.Add (targetBuilding))
		{
			targetBuilding.RegisterExportBuilding (building);
			building.QueueCheckItemExports ();
			
			if (onExportBuildingsRulesChanged != null)
			{
				onExportBuildingsRulesChanged.Invoke (building, targetBuilding);
			}
		}
	}
	
	/// <summary>
	/// As with imports, the target is only told to deregister when it did not start the call; an
	/// export check is queued after every real removal.
	/// </summary>
	public void RemoveExportBuildingRule (Building targetBuilding, bool isCalledFromTargetBuilding)
	{
		if (exportBuildingHash != null && exportBuildingHash.Remove (targetBuilding))
		{
			if (exportBuildingHash.Count == 0)
			{
				exportBuildingHash = null;
			}
			
			if (!isCalledFromTargetBuilding)
			{
				targetBuilding.DeregisterExportBuilding (building);
			}
			
			building.QueueCheckItemExports ();
			
			if (onExportBuildingsRulesChanged != null)
			{
				onExportBuildingsRulesChanged.Invoke (building, null);
			}
		}
	}

	public void ClearExportBuildingRules ()
	{
		// A null or empty set returns without an event or an export check.
		if (exportBuildingHash == null || exportBuildingHash.Count == 0)
		{
			return;
		}
		
		// Every target is deregistered before the set is dropped, so no target keeps a link to
		// this building.
		foreach (var targetBuilding in exportBuildingHash)
		{
			targetBuilding.DeregisterExportBuilding (building);
		}
		
		exportBuildingHash = null;

		building.QueueCheckItemExports ();
		
		if (onExportBuildingsRulesChanged != null)
		{
			onExportBuildingsRulesChanged.Invoke (building, null);
		}
	}
	
	public void SetForceExport (bool isOn)
	{
		isForceExport = isOn;
		
		// Turning force export on removes all rules, then makes the building recheck where its
		// stored items should go. OnForceExportChanged is called in both directions.
		if (isForceExport && rules.Count > 0)
		{
			ClearRules ();
		}
		
		if (isForceExport)
		{
			building.CheckStoredItemsForDestination ();
		}
	
		building.OnForceExportChanged (isOn);
	}
	
	public override int Serialise (byte [] buffer, int offset)
	{
		// Field order here must match Deserialise; the base storage data is written last and read
		// last.
		offset = DataEncoder.EncodeList (rules, buffer, offset);
		offset = DataEncoder.Encode (acceptedItemTypeIdHash, buffer, offset);
		offset = DataEncoder.Encode (hasRules, buffer, offset);
		offset = DataEncoder.Encode (zzz_currentRuleUId, buffer, offset);
		offset = DataEncoder.Encode (zzz_storedItemCategoryAmountCache, buffer, offset);
		offset = DataEncoder.Encode (hasEverSetRules, buffer, offset);
		// Links are written as entities and read back as UID arrays, which OnPostDeserialise
		// resolves.
		offset = DataEncoder.EncodeNullableEntities<Building> (exportBuildingHash, buffer, offset);
		offset = DataEncoder.EncodeNullableEntities<Building> (importBuildingHash, buffer, offset);
		offset = DataEncoder.Encode (isForceExport, buffer, offset);
		offset = DataEncoder.Encode (temporaryStorageMode, buffer, offset);
		return base.Serialise (buffer, offset);
	}
	
	public override int Deserialise (byte [] buffer, int offset)
	{
		offset = DataEncoder.DecodeList (out rules, buffer, offset);
		// Each field behind a bundle version check is only read when the loaded bundle is at or
		// above that version. Otherwise the field keeps its initial value, so hasRules stays false
		// and acceptedItemTypeIdHash stays empty below 318.
		if (Game.instance.currentBundleVersion >= 318)
		{
			offset = DataEncoder.Decode (out acceptedItemTypeIdHash, buffer, offset);
			offset = DataEncoder.Decode (out hasRules, buffer, offset);
		}
		offset = DataEncoder.Decode (out zzz_currentRuleUId, buffer, offset);
		
		offset = DataEncoder.Decode (out zzz_storedItemCategoryAmountCache, buffer, offset);
		offset = DataEncoder.Decode (out hasEverSetRules, buffer, offset);
		
		if (Game.instance.currentBundleVersion >= 308)
		{
			offset = DataEncoder.DecodeNullableEntities (out ppExportBuildingUIds, buffer, offset);
		}
		
		if (Game.instance.currentBundleVersion >= 445)
		{
			offset = DataEncoder.DecodeNullableEntities (out ppImportBuildingUIds, buffer, offset);
		}
		
		if (Game.instance.currentBundleVersion >= 319)
		{
			offset = DataEncoder.Decode (out isForceExport, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 769)
		{
			offset = DataEncoder.Decode (out temporaryStorageMode, buffer, offset);
		}
		
		return base.Deserialise (buffer, offset);
	}
}
