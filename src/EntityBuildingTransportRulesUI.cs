/*
 * Shows one direction of a building's transport rules as four sorted lists of goods, one list per
 * rule type. Init stores the building and direction, swaps the main group for a notice in one
 * scenario, and then draws and opens the panel. Each Draw returns every pooled row and rebuilds
 * the four lists from the building's sets for that direction. Removing a rule records a user
 * command, and adding one opens a side panel. The lists redraw when the building raises its
 * rules-updated event.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building's transport rules in one direction: the banned, banned-except-storage, allowed and
/// allowed-only-storage goods. Clicking a good removes its rule; the add buttons open the building
/// rule side panel for that kind of rule.
/// </summary>
public class EntityBuildingTransportRulesUI : EntitySubInfoUI
{
   [Header("Disabled")] public GameObject disabledForTutorialGrp;

   [Header("Main")] public GameObject mainGrp;

   [Header("Rules")] public Transform banFullRowHolder;
   public Transform banExceptStorageRowHolder;
   public Transform allowedFullRowHolder;
   public Transform allowedOnlyStorageRowHolder;

   private Building building;
   private TransportRuleDirection transportRuleDirection;

   private List<EntityInfoItemSidePanelRowUI> rows = new List<EntityInfoItemSidePanelRowUI>();
   /// <summary>
   /// Scratch list reused to sort each set. It is emptied before and after every use, so it never
   /// carries goods between categories.
   /// </summary>
   private List<ItemID> orderItemTypeIds = new List<ItemID>();

   public void Init(Building building, TransportRuleDirection transportRuleDirection)
   {
      // The subscription belongs to the previous building until Open moves it.
      RemoveListeners();

      this.building = building;
      this.transportRuleDirection = transportRuleDirection;

      // In SCENARIO_A the main group is hidden behind the disabled group, but Draw still builds
      // the rows.
      bool isTutorial = Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_A;
      mainGrp.SetActive(!isTutorial);
      disabledForTutorialGrp.SetActive(isTutorial);

      Draw();
      Open();
   }

   public override void Refresh()
   {
      Draw();
   }

   public override void Close()
   {
      // All rows go back to the pool before the panel closes.
      ClearRows();
      base.Close();
   }

   protected override void AddListeners()
   {
      if (building != null)
      {
         building.onTransportRulesUpdated += Building_onTransportRulesUpdated;
      }
   }

   protected override void RemoveListeners()
   {
      if (building != null)
      {
         building.onTransportRulesUpdated -= Building_onTransportRulesUpdated;
      }
   }

   private void Building_onTransportRulesUpdated(Building obj)
   {
      Draw();
   }

   private void ClearRows()
   {
      int index = rows.Count;
      while (index-- > 0)
      {
         ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rows[index]);
      }
      rows.Clear();
   }

   private void Draw()
   {
      ClearRows();

      // Any direction other than Incoming reads the outgoing sets.
      bool isIncoming = transportRuleDirection == TransportRuleDirection.Incoming;
      // The four categories share one rows list, so ClearRows empties all of them together.
      DrawRules(isIncoming ? building.incomingBannedFullItemTypeIds : building.outgoingBannedFullItemTypeIds, banFullRowHolder, TransportRuleType.BLACKLIST_FULL);
      DrawRules(isIncoming ? building.incomingBannedExceptStorageItemTypeIds : building.outgoingBannedExceptStorageItemTypeIds, banExceptStorageRowHolder, TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
      DrawRules(isIncoming ? building.incomingAllowedFullItemTypeIds : building.outgoingAllowedFullItemTypeIds, allowedFullRowHolder, TransportRuleType.WHITELIST_FULL);
      DrawRules(isIncoming ? building.incomingAllowedOnlyStorageItemTypeIds : building.outgoingAllowedOnlyStorageItemTypeIds, allowedOnlyStorageRowHolder, TransportRuleType.WHITELIST_ONLY_STORAGE);
   }

   /// <summary>
   /// Rows are sorted by the goods' names; an allow list that is null has no rows.
   /// </summary>
   private void DrawRules(HashSet<ItemID> itemTypeIds, Transform rowHolder, TransportRuleType transportRuleType)
   {
      orderItemTypeIds.Clear();
      if (itemTypeIds != null)
      {
         // A null set leaves the scratch list empty, so that category gets no rows.
         orderItemTypeIds.AddRange(itemTypeIds);
      }
      // Sorted by display name, so goods named Wood and Bread appear with Bread first.
      orderItemTypeIds.Sort((item1, item2) => item1.ToName().CompareTo(item2.ToName()));

      foreach (ItemID itemTypeId in orderItemTypeIds)
      {
         EntityInfoItemSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();
         row.Init(itemTypeId, true);
         // transportRuleType is captured for each DrawRules call, so each row removes a rule of
         // its own category and direction.
         row.onClick += _row => RemoveRule(_row.itemTypeId, transportRuleType);
         row.Activate(rowHolder);
         rows.Add(row);
      }
      orderItemTypeIds.Clear();
   }

   private void RemoveRule(ItemID itemTypeId, TransportRuleType transportRuleType)
   {
      // The list redraws when the building raises its rules-updated event.
      Game.instance.RecordUserCommand(new RemoveBuildingTransportRuleUserCommand(building, itemTypeId, transportRuleType, transportRuleDirection), Player.me);
   }

   private void OnAddRule(TransportRuleType transportRuleType)
   {
      // The direction is passed along so the side panel adds the rule to the same direction this
      // panel shows.
      GameUI.instance.entityInfoPanel2UI.OpenSelectBuildingTransportRuleSidePanel(building, transportRuleType, transportRuleDirection);
   }

   public void ClickAddBanFullRule()
   {
      OnAddRule(TransportRuleType.BLACKLIST_FULL);
   }

   public void ClickAddBanExceptStorageRule()
   {
      OnAddRule(TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
   }

   public void ClickAddAllowedFullRule()
   {
      OnAddRule(TransportRuleType.WHITELIST_FULL);
   }

   public void ClickAddAllowedOnlyStorageRule()
   {
      OnAddRule(TransportRuleType.WHITELIST_ONLY_STORAGE);
   }
}
