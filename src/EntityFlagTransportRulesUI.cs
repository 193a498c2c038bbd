/*
 * Lists the transport rules of a flag, or of a building's outgoing side when no flag is given. The
 * rules fall into four sections: full bans, bans except storage, full allows, and allows only for
 * storage. Init sets up the tutorial lock and description labels, then calls Draw and opens the
 * panel. Rule-update events from the flag or building call Draw again. Draw returns the pooled
 * rows and rebuilds each section sorted by item name, keeping each add button last. It then hides
 * add buttons so that ban rules and allow rules are not offered together. The add buttons open a
 * side panel to pick an item.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityFlagTransportRulesUI : EntitySubInfoUI
{
   [Header("Disabled")] public GameObject disabledForTutorialGrp;

   [Header("Main")] public GameObject mainGrp;

   [Header("Full Ban Rules")] public Transform banFullRowHolder;
   public TextMeshProUGUI banFullMessageLbl;
   public Button banFullAddRuleBtn;

   [Header("Ban Except Storage Rules")] public Transform banExceptStorageRowHolder;
   public TextMeshProUGUI banExceptStorageMessageLbl;
   public Button banExceptStorageAddRuleBtn;

   [Header("Allowed Rules")] public Transform allowedFullRowHolder;
   public TextMeshProUGUI allowedFullStorageMessageLbl;
   public Button allowedFullAddRuleBtn;

   [Header("Allowed Only Storage Rules")] public Transform allowedOnlyStorageRowHolder;
   public TextMeshProUGUI allowedOnlyStorageMessageLbl;
   public Button allowedOnlyStorageAddRuleBtn;

   private Flag flag;
   private Building building;
   /// <summary>
   /// Rows currently shown per section. Draw refills these lists, and ClearRules empties them.
   /// </summary>
   private List<EntityFlagTransportRulesRowUI> banFullRows = new List<EntityFlagTransportRulesRowUI>();

   private List<EntityFlagTransportRulesRowUI> banExceptStorageRows = new List<EntityFlagTransportRulesRowUI>();

   private List<EntityFlagTransportRulesRowUI> allowedFullRows =
      new List<EntityFlagTransportRulesRowUI>();

   private List<EntityFlagTransportRulesRowUI> allowedOnlyStorageRows =
      new List<EntityFlagTransportRulesRowUI>();

   /// <summary>
   /// Scratch list of item types, cleared and refilled for each section in turn.
   /// </summary>
   private List<ItemID> orderItemTypeIds = new List<ItemID>();

   public void Init(Flag flag, Building building)
   {
      this.flag = flag;
      this.building = building;
      // In scenario SCENARIO_A the main group is hidden and the disabled group is shown, though
      // Draw still runs.
      bool isTutorial = Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_A;

      mainGrp.SetActive(!isTutorial);
      disabledForTutorialGrp.SetActive(isTutorial);

      // Descriptions are set only when a flag is given. With a building alone, the four labels
      // keep their existing text.
      if (flag != null)
      {
         banFullMessageLbl.text =
            I2.Loc.LocalizationManager.GetTranslation("EntityFlagRulesBlacklistDesc");
         banExceptStorageMessageLbl.text =
            I2.Loc.LocalizationManager.GetTranslation("EntityFlagRulesBlacklistExcStorageDesc");
         allowedFullStorageMessageLbl.text =
            I2.Loc.LocalizationManager.GetTranslation("EntityFlagRulesWhitelistDesc");
         allowedOnlyStorageMessageLbl.text =
            I2.Loc.LocalizationManager.GetTranslation("EntityFlagRulesWhitelistOnlyStorageDesc");
      }

      Draw();
      Open();
   }

   protected override void AddListeners()
   {
      if (flag != null)
      {
         flag.onTransportRulesUpdated += Flag_onTransportRulesUpdated;
      }

      if (building != null)
      {
         building.onTransportRulesUpdated += Building_onTransportRulesUpdated;
      }
   }

   protected override void RemoveListeners()
   {
      if (flag != null)
      {
         flag.onTransportRulesUpdated -= Flag_onTransportRulesUpdated;
      }

      if (building != null)
      {
         building.onTransportRulesUpdated -= Building_onTransportRulesUpdated;
      }
   }

   private void Flag_onTransportRulesUpdated(Flag obj)
   {
      Draw();
   }

   private void Building_onTransportRulesUpdated(Building obj)
   {
      Draw();
   }

   private void OnAddRule(TransportRuleType transportRuleType)
   {
      // Passes the current flag, building and rule type to the entity info panel's side panel,
      // where the rule's item is chosen.
      GameUI.instance.entityInfoPanel2UI.OpenSelectFlagTransportRuleSidePanel(flag, building, transportRuleType);
   }

   private void ClearRules()
   {
      // Pooled rows are reset by type through the pool manager rather than by walking the four
      // lists, which are then only emptied.
      ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityFlagTransportRulesRowUI>();
      banFullRows.Clear();
      banExceptStorageRows.Clear();
      allowedFullRows.Clear();
      allowedOnlyStorageRows.Clear();
   }

   private void Draw()
   {
      ClearRules();
      bool hasAnyBansExceptStorage = false;
      bool hasAnyAllowedRules = false;

      orderItemTypeIds.Clear();
      // The flag takes precedence. When both a flag and a building are set, only the flag's rule
      // sets are listed.
      if (flag != null)
      {
         foreach (ItemID itemTypeId in flag.bannedFullItemTypeIds)
         {
            orderItemTypeIds.Add(itemTypeId);
         }
      }
      else if (building != null)
      {
         foreach (ItemID itemTypeId in building.outgoingBannedFullItemTypeIds)
         {
            orderItemTypeIds.Add(itemTypeId);
         }
      }

      // Items are sorted by display name, so "Fish" comes before "Wood".
      orderItemTypeIds.Sort((item1, item2) => item1.ToName().CompareTo(item2.ToName()));

      foreach (ItemID orderItemTypeId in orderItemTypeIds)
      {
         EntityFlagTransportRulesRowUI ui = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityFlagTransportRulesRowUI>();
         ui.Init(flag, building, orderItemTypeId, TransportRuleType.BLACKLIST_FULL);
         ui.Activate(banFullRowHolder);
         banFullRows.Add(ui);
         // Set by rows in either ban section, so it ends up true whenever any ban rule exists.
         hasAnyBansExceptStorage = true;
      }

      // Moves the add button to the last position among its parent's children, after the rows just
      // activated.
      banFullAddRuleBtn.transform.SetAsLastSibling();

      orderItemTypeIds.Clear();
      if (flag != null)
      {
         foreach (ItemID itemTypeId in flag.bannedExceptStorageItemTypeIds)
         {
            orderItemTypeIds.Add(itemTypeId);
         }
      }

      else if (building != null)
      {
         foreach (ItemID itemTypeId in building.outgoingBannedExceptStorageItemTypeIds)
         {
            orderItemTypeIds.Add(itemTypeId);
         }
      }

      orderItemTypeIds.Sort((item1, item2) => item1.ToName().CompareTo(item2.ToName()));
      foreach (ItemID orderItemTypeId in orderItemTypeIds)
      {
         EntityFlagTransportRulesRowUI ui = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityFlagTransportRulesRowUI>();
         ui.Init(flag, building, orderItemTypeId, TransportRuleType.BLACKLIST_EXCEPTSTORAGE);
         ui.Activate(banExceptStorageRowHolder);
         banExceptStorageRows.Add(ui);
         hasAnyBansExceptStorage = true;
      }

      banExceptStorageAddRuleBtn.transform.SetAsLastSibling();

      // The allow sets are checked for null, unlike the ban sets. With a flag, the flag's set must
      // be non-null; otherwise the building must exist and have the set.
      if (flag != null ? flag.allowedFullItemTypeIds != null
          : (building != null && building.outgoingAllowedFullItemTypeIds != null))
      {
         orderItemTypeIds.Clear();
         if (flag != null)
         {
            foreach (ItemID itemTypeId in flag.allowedFullItemTypeIds)
            {
               orderItemTypeIds.Add(itemTypeId);
            }
         }
         else if (building != null)
         {
            foreach (ItemID itemTypeId in building.outgoingAllowedFullItemTypeIds)
            {
               orderItemTypeIds.Add(itemTypeId);
            }
         }

         orderItemTypeIds.Sort((item1, item2) => item1.ToName().CompareTo(item2.ToName()));
         foreach (ItemID orderItemTypeId in orderItemTypeIds)
         {
            EntityFlagTransportRulesRowUI ui = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityFlagTransportRulesRowUI>();
            ui.Init(flag, building, orderItemTypeId, TransportRuleType.WHITELIST_FULL);
            ui.Activate(allowedFullRowHolder);
            allowedFullRows.Add(ui);
            hasAnyAllowedRules = true;
         }
      }

      allowedFullAddRuleBtn.transform.SetAsLastSibling();

      if (flag != null ? flag.allowedOnlyStorageItemTypeIds != null
          : (building != null && building.outgoingAllowedOnlyStorageItemTypeIds != null))
      {
         orderItemTypeIds.Clear();
         if (flag != null)
         {
            foreach (ItemID itemTypeId in flag.allowedOnlyStorageItemTypeIds)
            {
               orderItemTypeIds.Add(itemTypeId);
            }
         }
         else if (building != null)
         {
            foreach (ItemID itemTypeId in building.outgoingAllowedOnlyStorageItemTypeIds)
            {
               orderItemTypeIds.Add(itemTypeId);
            }
         }

         orderItemTypeIds.Sort((item1, item2) => item1.ToName().CompareTo(item2.ToName()));
         foreach (ItemID orderItemTypeId in orderItemTypeIds)
         {
            EntityFlagTransportRulesRowUI ui = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityFlagTransportRulesRowUI>();
            ui.Init(flag, building, orderItemTypeId, TransportRuleType.WHITELIST_ONLY_STORAGE);
            ui.Activate(allowedOnlyStorageRowHolder);
            allowedOnlyStorageRows.Add(ui);
            hasAnyAllowedRules = true;
         }
      }

      allowedOnlyStorageAddRuleBtn.transform.SetAsLastSibling();

      // Any allow rule hides both ban add buttons, and any ban rule hides both allow add buttons.
      // For example, one full ban on an item leaves the ban buttons visible and hides the allow
      // buttons. If rules of both kinds exist, all four buttons are hidden.
      banFullAddRuleBtn.gameObject.SetActive(!hasAnyAllowedRules);
      banExceptStorageAddRuleBtn.gameObject.SetActive(!hasAnyAllowedRules);
      allowedFullAddRuleBtn.gameObject.SetActive(!hasAnyBansExceptStorage);
      allowedOnlyStorageAddRuleBtn.gameObject.SetActive(!hasAnyBansExceptStorage);
   }

   /// <summary>
   /// Redrawing happens through Init and the rule-update events, not through Refresh.
   /// </summary>
   public override void Refresh()
   {
   }

   public override void Close()
   {
      // base.Close runs while flag and building are still set, and they are cleared afterwards.
      base.Close();
      flag = null;
      building = null;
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
