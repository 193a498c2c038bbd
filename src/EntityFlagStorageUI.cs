/*
 * Shows a flag's storage in three sections. The first holds items stored at the flag, the second
 * items destined for it, and the third items queued in buildings whose next connection leads into
 * the flag. Every add, remove or expect change on the flag's storage data calls CustomRefresh.
 * CustomRefresh returns all pooled icons and rebuilds the capacity bar and the three grids from
 * scratch. The overridden Refresh is empty, so the panel changes only through Init and these
 * events.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityFlagStorageUI : EntitySubInfoUI
{
   [Header("Capacity")] public GameObject capacityGrp;
   public TextMeshProUGUI capacityLbl;
   public Image capacityBar;

   [Header("Current Storage")] public GameObject currentEmptyGrp;
   public TextMeshProUGUI currentStorageLbl;
   public Transform currentItemGridTfm;

   [Header("En Route Storage")] public GameObject destinedEmptyGrp;
   public TextMeshProUGUI destinedStorageLbl;
   public Transform destinedItemGridTfm;

   [Header("Queued Storage")] public GameObject queuedEmptyGrp;
   public TextMeshProUGUI queuedStorageLbl;
   public Transform queuedItemGridTfm;

   /// <summary>
   /// Width in UI units of the capacity bar when storage is full.
   /// </summary>
   private float barWidth = 302;
   private Flag flag;

   /// <summary>
   /// Every pooled icon currently placed in any of the three grids, kept so ClearUp can return them
   /// all to the pool.
   /// </summary>
   private List<ItemStorageUI> itemStorageIcons =
      new List<ItemStorageUI>();

   private EntityStorageData storageData;

   /// <summary>
   /// Scratch map from item type to count, used to build the queued section. It is reused and
   /// cleared at the start of that step on every refresh.
   /// </summary>
   private Dictionary<ItemID, int> tempItemAmountDict =
      new Dictionary<ItemID, int>(ItemIDComparer
         .instance);


   public void Init(Flag flag)
   {
      this.flag = flag;
      storageData = flag.storageData;

      CustomRefresh();
      Open();
   }

   protected override void AddListeners()
   {
      DevTools.onToggled += DevTools_onToggled;
      // Subscribes to storageData without a null check, so this relies on Init having set it.
      // RemoveListeners checks for null because Close clears storageData.
      storageData.onAddItem += StorageData_onAddItem;
      storageData.onRemoveItem += StorageData_onRemoveItem;
      storageData.onExpectItemChanged += StorageData_onExpectItemChanged;
   }

   protected override void RemoveListeners()
   {
      DevTools.onToggled -= DevTools_onToggled;

      if (storageData != null)
      {
         storageData.onAddItem -= StorageData_onAddItem;
         storageData.onRemoveItem -= StorageData_onRemoveItem;
         storageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
      }
   }

   private void StorageData_onExpectItemChanged(EntityStorageData storageData, Item obj,
      EntityStorageData.ExpectChangeType expectChangeType)
   {
      CustomRefresh();
   }

   private void StorageData_onRemoveItem(EntityStorageData storageData, Item arg1, bool arg2)
   {
      CustomRefresh();
   }

   private void StorageData_onAddItem(EntityStorageData storageData, Item obj)
   {
      CustomRefresh();
   }

   private void DevTools_onToggled(bool isOn)
   {
   }
   
   private void ClearUp()
   {
      int index = itemStorageIcons.Count;
      // Walks the list backwards, returns each icon to the pool, and then empties the list.
      while (index-- > 0)
      {
         ResourceSingleton<AssetPoolManager>.Instance.ResetItem(itemStorageIcons[index]);
      }

      itemStorageIcons.Clear();
   }

   public override void Refresh()
   {
   }

   private void CustomRefresh()
   {
      int totalStoredCount = storageData.GetStoredItemCount();
      capacityLbl.text = totalStoredCount.ToString() + "/" + storageData.capacity.ToString();
      Vector2 rectSize = capacityBar.rectTransform.sizeDelta;
      // The bar shows the stored count as a share of capacity. With 15 of 40 stored the width is
      // 15/40 × 302 = 113.25.
      rectSize.x = (float) totalStoredCount / storageData.capacity * barWidth;
      capacityBar.rectTransform.sizeDelta = rectSize;
      // Old icons go back to the pool before new ones are drawn, so icons do not pile up across
      // refreshes.
      ClearUp();

      // One pooled list serves all three sections. It is cleared between sections and released at
      // the end of the method.
      List<ItemStack> tempStorages = ReusableData.GetItemStackList();

      //Current Storage Items
      storageData.GetStoredItemStacks(tempStorages);
      int totalCurrentItems = 0;
      bool tempStoragesHasValues = tempStorages.Count > 0;
      currentEmptyGrp.SetActive(!tempStoragesHasValues);
      currentItemGridTfm.gameObject.SetActive(tempStoragesHasValues);
      if (tempStoragesHasValues)
      {
         int stackCount = tempStorages.Count;
         for (int i = 0; i < stackCount; i++)
         {
            ItemStack storageItem = tempStorages[i];
            ItemStorageUI itemStorageUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
            itemStorageUI.Init(storageItem, ItemStorageUI.Context.Incoming);
            itemStorageUI.Activate(currentItemGridTfm);
            itemStorageIcons.Add(itemStorageUI);
            // The header totals item quantities, not stacks: stacks of 3 and 5 give 8.
            totalCurrentItems += storageItem.quantity;
         }
      }

      currentStorageLbl.text = ReusableData.FormatString(
         LocalizationManager.GetTranslation("EntityInfoBuildingStorageHeader"), totalCurrentItems);
      tempStorages.Clear();


      //Destined Storage Items
      storageData.GetDestinedItemStacks(tempStorages);
      int totalDestinedItems = 0;
      bool hasDestinedItems = tempStorages.Count > 0;
      destinedEmptyGrp.SetActive(!hasDestinedItems);
      destinedItemGridTfm.gameObject.SetActive(hasDestinedItems);
      if (hasDestinedItems)
      {
         int stackCount = tempStorages.Count;
         for (int i = 0; i < stackCount; i++)
         {
            ItemStack storageItem = tempStorages[i];
            ItemStorageUI itemStorageUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
            itemStorageUI.Init(storageItem, ItemStorageUI.Context.Destined);
            itemStorageUI.Activate(destinedItemGridTfm);
            itemStorageIcons.Add(itemStorageUI);
            totalDestinedItems += storageItem.quantity;
         }
      }

      destinedStorageLbl.text = ReusableData.FormatString(
         LocalizationManager.GetTranslation("EntityInfoBuildingStorageDestinedHeader"), totalDestinedItems);
      tempStorages.Clear();


      tempItemAmountDict.Clear();
      // For each connection entering this flag, the step gathers the items in its start building's
      // outgoing, temporary and transport-outgoing storage. An item is counted only if its next
      // connection is that same connection.
      List<TransportConnection> incomingTransConnections = flag.incomingTransportConnections;
      List<Item> buildingItems = ReusableData.GetItemList();
      foreach (TransportConnection connection in incomingTransConnections)
      {
         Building startBuilding = connection.GetStartBuilding();
         // Cleared for each connection, so a building's items are matched only against the
         // connection being checked.
         buildingItems.Clear();
         // A connection with no start building, or a building without a given store, adds nothing
         // for that store.
         if (startBuilding?.outgoingStorageData != null)
         {
            startBuilding.outgoingStorageData.GetAllStoredItems(buildingItems);
         }

         if (startBuilding?.temporaryStorageData != null)
         {
            startBuilding.temporaryStorageData.GetAllStoredItems(buildingItems);
         }

         if (startBuilding?.transportOutgoingStorageData != null)
         {
            startBuilding.transportOutgoingStorageData.GetAllStoredItems(buildingItems);
         }

         foreach (Item item in buildingItems)
         {
            if (item.nextTransportConnection == connection)
            {
               int itemValue;
               // Items are tallied per type. Three matching items of one type become a single
               // queued stack with quantity 3.
               if (tempItemAmountDict.TryGetValue(item.typeId, out itemValue))
               {
                  tempItemAmountDict[item.typeId] = itemValue + 1;
               }
               else
               {
                  tempItemAmountDict.Add(item.typeId, 1);
               }
            }
         }
      }

      // The tallies become stacks in the dictionary's enumeration order. They reuse tempStorages,
      // which the destined section left empty.
      foreach (KeyValuePair<ItemID, int> itemTypeIdPair in tempItemAmountDict)
      {
         tempStorages.Add(new ItemStack()
         {
            itemTypeId = itemTypeIdPair.Key,
            quantity = itemTypeIdPair.Value
         });
      }

      // The item list is released as soon as counting is done. tempStorages is released only after
      // the queued grid is built.
      ReusableData.Release(buildingItems);

      //Queued Storage Items
      int totalQueuedItems = 0;
      bool hasQueuedItems = tempStorages.Count > 0;
      queuedEmptyGrp.SetActive(!hasQueuedItems);
      queuedItemGridTfm.gameObject.SetActive(hasQueuedItems);
      if (hasQueuedItems)
      {
         int stackCount = tempStorages.Count;
         for (int i = 0; i < stackCount; i++)
         {
            ItemStack storageItem = tempStorages[i];
            ItemStorageUI itemStorageUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
            itemStorageUI.Init(storageItem, ItemStorageUI.Context.Queued);
            itemStorageUI.Activate(queuedItemGridTfm);
            itemStorageIcons.Add(itemStorageUI);
            totalQueuedItems += storageItem.quantity;
         }
      }

      queuedStorageLbl.text = ReusableData.FormatString(
         LocalizationManager.GetTranslation("EntityInfoBuildingStorageQueuedHeader"), totalQueuedItems);
      ReusableData.Release(tempStorages);
   }

   public override void Close()
   {
      // Icons are returned to the pool before base.Close, and the flag and storage references are
      // cleared after it.
      ClearUp();
      base.Close();
      flag = null;
      storageData = null;
   }
}
