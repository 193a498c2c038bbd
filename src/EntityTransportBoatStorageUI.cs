/*
 * Shows how full a transport boat is, with one pooled icon per stored stack. Init moves the add
 * and remove listeners to the new boat's storage data. CustomRefresh then writes the capacity
 * label and bar and rebuilds the icons, and every item added or removed repeats that full redraw.
 * Refresh is empty, so the view changes only through these events and Init.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A transport boat's cargo: how full it is and the goods on board, redrawn when goods are loaded
/// or unloaded.
/// </summary>
public class EntityTransportBoatStorageUI : EntitySubInfoUI
{
   [Header("Capacity")] public TextMeshProUGUI capacityLbl;
   public Image capacityBar;

   [Header("Current Storage")] public GameObject currentEmptyGrp;
   public TextMeshProUGUI currentStorageLbl;
   public Transform currentItemGridTfm;

   /// <summary>
   /// A fixed pixel width for the capacity bar, as in the flag storage section.
   /// </summary>
   private float barWidth = 302;
   private TransportBoat boat;
   private EntityStorageData storageData;

   private List<ItemStorageUI> itemStorageIcons = new List<ItemStorageUI>();

   public void Init(TransportBoat boat)
   {
      // The subscriptions belong to the previous boat until Open moves them.
      RemoveListeners();

      this.boat = boat;
      // The storage data is cached so that RemoveListeners can unsubscribe from this same object
      // later.
      storageData = boat.storageData;

      CustomRefresh();
      Open();
   }

   protected override void AddListeners()
   {
      if (storageData != null)
      {
         storageData.onAddItem += StorageData_onAddItem;
         storageData.onRemoveItem += StorageData_onRemoveItem;
      }
   }

   protected override void RemoveListeners()
   {
      if (storageData != null)
      {
         storageData.onAddItem -= StorageData_onAddItem;
         storageData.onRemoveItem -= StorageData_onRemoveItem;
      }
   }

   private void StorageData_onRemoveItem(EntityStorageData storageData, Item arg1, bool arg2)
   {
      CustomRefresh();
   }

   private void StorageData_onAddItem(EntityStorageData storageData, Item obj)
   {
      CustomRefresh();
   }

   private void ClearUp()
   {
      int index = itemStorageIcons.Count;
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
      ClearUp();

      // A boat type without a storage component has nothing to show.
      if (storageData == null)
      {
         capacityLbl.text = "";
         currentEmptyGrp.SetActive(true);
         currentItemGridTfm.gameObject.SetActive(false);
         return;
      }

      int totalStoredCount = storageData.GetStoredItemCount();
      capacityLbl.text = totalStoredCount.ToString() + "/" + storageData.capacity.ToString();
      Vector2 rectSize = capacityBar.rectTransform.sizeDelta;
      // The fill width is the stored count over capacity, times barWidth. For example, 15 of 60
      // gives 0.25 × 302 = 75.5 pixels. The float cast keeps integer division from truncating
      // 15/60 to 0. A capacity of 0 gives an empty bar instead of dividing by zero.
      rectSize.x = storageData.capacity > 0 ? (float) totalStoredCount / storageData.capacity * barWidth : 0f;
      capacityBar.rectTransform.sizeDelta = rectSize;

      // The list is borrowed from ReusableData and is given back through Release at the end of
      // this method.
      List<ItemStack> tempStorages = ReusableData.GetItemStackList();
      storageData.GetStoredItemStacks(tempStorages);

      int totalCurrentItems = 0;
      bool hasItems = tempStorages.Count > 0;
      currentEmptyGrp.SetActive(!hasItems);
      // The empty group and the icon grid are mutually exclusive.
      currentItemGridTfm.gameObject.SetActive(hasItems);
      for (int i = 0; i < tempStorages.Count; i++)
      {
         ItemStack storageItem = tempStorages[i];
         ItemStorageUI itemStorageUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
         itemStorageUI.Init(storageItem, ItemStorageUI.Context.Incoming);
         itemStorageUI.Activate(currentItemGridTfm);
         itemStorageIcons.Add(itemStorageUI);
         // The header total sums stack quantities, so stacks of 5 and 7 give 12.
         totalCurrentItems += storageItem.quantity;
      }

      currentStorageLbl.text = ReusableData.FormatString(
         LocalizationManager.GetTranslation("EntityInfoBuildingStorageHeader"), totalCurrentItems);
      ReusableData.Release(tempStorages);
   }

   public override void Close()
   {
      ClearUp();
      base.Close();
      boat = null;
      // Cleared so the next Init's RemoveListeners does not unsubscribe from this storage again.
      storageData = null;
   }
}
