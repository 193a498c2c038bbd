/*
 * Fills the train's storage sub-panel with a capacity label, a capacity bar and three grids of
 * pooled item icons. The grids show unloading items (those whose next connection ends at the
 * docked station), loading items (destined stacks) and everything on board. Every hopper's add,
 * remove and expected-item events route to CustomRefresh, which returns all previous icons to the
 * pool and rebuilds the whole panel. Refresh is left empty, so Init and those events are the only
 * things that redraw. Close returns the icons to the pool before releasing the train.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;

public class EntityTrainStorageUI : EntitySubInfoUI
{
    [Header("Capacity")]
    public GameObject capacityGrp;
    public TextMeshProUGUI capacityLbl;
    public Image capacityBar;
    /// <summary>
    /// Width in UI units of a full capacity bar, which scales linearly with fill. For example, 15
    /// items out of 60 gives 0.25 * 302 = 75.5.
    /// </summary>
    float barWidth = 302;


    [Header("Unloading Storage")]
    public GameObject unloadingStorageGrp;
    public GameObject unloadingEmptyGrp;
    public TextMeshProUGUI unloadingEmptyLbl;
    public TextMeshProUGUI unloadingStorageLbl;
    public Transform unloadingItemGridTfm;

    [Header("Loading Storage")]
    public GameObject loadingStorageGrp;
    public GameObject loadingEmptyGrp;
    public TextMeshProUGUI loadingEmptyLbl;
    public TextMeshProUGUI loadingStorageLbl;
    public Transform loadingItemGridTfm;


    [Header("On Board Storage")]
    public GameObject mainStorageGrp;
    public GameObject mainEmptyGrp;
    public TextMeshProUGUI mainEmptyLbl;
    public TextMeshProUGUI mainStorageLbl;
    public Transform mainItemGridTfm;

    Train train;
    /// <summary>
    /// Every icon currently shown across the three grids, kept so ClearUp can return them all to
    /// the pool.
    /// </summary>
    List<ItemStorageUI> itemStorageIcons = new List<ItemStorageUI>();

    public void Init(Train train){
        this.train = train;

        // The content is built from the train's current state before Open is called.
        CustomRefresh();

        Open();
    }

    protected override void AddListeners()
    {
        // Subscribes to each hopper's storage. Any single item change then rebuilds the entire
        // panel rather than patching one icon.
        foreach (var hopper in train.hoppers)
        {
            hopper.storageData.onAddItem += StorageData_onAddItem;
            hopper.storageData.onRemoveItem += StorageData_onRemoveItem;
            hopper.storageData.onExpectItemChanged += StorageData_onExpectItemChanged;
        }
    }

    protected override void RemoveListeners()
    {
        // Skips unsubscribing when no train is set, so this does not throw before Init or after
        // Close.
        if(train != null){
            foreach (var hopper in train.hoppers)
            {
                hopper.storageData.onAddItem -= StorageData_onAddItem;
                hopper.storageData.onRemoveItem -= StorageData_onRemoveItem;
                hopper.storageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
            }
        }
    }

    void StorageData_onExpectItemChanged(EntityStorageData storageData, Item obj, EntityStorageData.ExpectChangeType expectChangeType)
    {
        CustomRefresh();
    }

    void StorageData_onRemoveItem(EntityStorageData storageData, Item arg1, bool arg2)
    {
        CustomRefresh();
    }

    void StorageData_onAddItem(EntityStorageData storageData, Item obj)
    {
        CustomRefresh();
    }

    /// <summary>
    /// Intentionally empty; drawing happens in CustomRefresh.
    /// </summary>
    public override void Refresh()
    {
    }

    void ClearUp(){
        // Walks backward returning each icon to the pool, then empties the list so no icon is
        // reset twice on the next call.
        int i = itemStorageIcons.Count;
        while( i-- > 0){
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(itemStorageIcons[i]);
        }
        itemStorageIcons.Clear();
    }


    /// <summary>
    /// Scratch counts per item type, using ItemIDComparer for key equality. The dictionary is
    /// cleared at the start of each unloading pass.
    /// </summary>
    Dictionary<ItemID, int> itemDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);
    void CustomRefresh(){

        int numStored = train.GetStoredItemCount();
        int capacity = train.GetCapacity();

        capacityLbl.text = ReusableData.FormatString("{0}/{1}", numStored, capacity);
        Vector2 barSize = capacityBar.rectTransform.sizeDelta;
        // The float cast avoids integer division. As ints, 15 / 60 would give 0 and an empty bar.
        barSize.x = numStored / (float)capacity * barWidth;
        capacityBar.rectTransform.sizeDelta = barSize;



        // Old icons go back to the pool before new ones are taken, so itemStorageIcons only ever
        // holds this refresh's icons.
        ClearUp();

        Building dockedStation = train.dockedStation;
        // Pooled list that only the unloading block fills. It is released at the end of the
        // method.
        List<Item> itemList = ReusableData.GetItemList();

        // unloading storage
        { 

            // The unloading group is visible only while docked, but its contents are still
            // computed either way.
            unloadingStorageGrp.SetActive(train.IsDocked());


            List<ItemStack> unloadingList = ReusableData.GetItemStackList();

            train.GetAllStoredItems(itemList);

            itemDict.Clear();

            int i = itemList.Count;
            // Counts items per type whose next transport connection ends at the docked station.
            // For example, three coal items bound here and one bound elsewhere give coal → 3.
            while (i-- > 0)
            {
                Item item = itemList[i];
                if (item.nextTransportConnection.GetEndBuilding() == dockedStation)
                {
                    int qty = 0;

                    if (itemDict.TryGetValue(item.typeId, out qty))
                    {
                        itemDict[item.typeId] = qty + 1;
                    }
                    else
                    {
                        itemDict.Add(item.typeId, 1);
                    }

                }
            }

            // Turns the counts into one stack per item type.
            foreach (var keyValuePair in itemDict)
            {
                unloadingList.Add(new ItemStack()
                {
                    itemTypeId = keyValuePair.Key,
                    quantity = keyValuePair.Value
                });
            }


            // The sum of the stack quantities feeds the section header.
            int total = 0;

            bool hasItems = unloadingList.Count > 0;

            // The empty placeholder and the grid are mutually exclusive.
            unloadingEmptyGrp.SetActive(!hasItems);
            unloadingItemGridTfm.gameObject.SetActive(hasItems);


            if (hasItems)
            {
                int unloadingListCount = unloadingList.Count;
                for (int j = 0; j < unloadingListCount; j++)
                {
                    ItemStack itemStack = unloadingList[j];
                    // Each stack gets a pooled icon parented under this section's grid and tracked
                    // for the next ClearUp.
                    ItemStorageUI itemIcon = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                    itemIcon.Init(itemStack, ItemStorageUI.Context.Boat);
                    itemIcon.Activate(unloadingItemGridTfm);


                    itemStorageIcons.Add(itemIcon);

                    total += itemStack.quantity;
                }
            }

            unloadingEmptyLbl.text = LocalizationManager.GetTranslation("EntityTransportBoatStorageUnloadingEmpty");
            // The translated header is used as a format string, with the total as its argument.
            unloadingStorageLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityTransportBoatStorageUnloadingHeader"), total);


            // Returns the pooled stack list once the icons have been built from it.
            ReusableData.Release(unloadingList);
        }

        // loading storage
        {
            List<ItemStack> destinedItemStacks = ReusableData.GetItemStackList();

            // The loading stacks come straight from the train rather than being counted here.
            train.GetDestinedItemStacks(destinedItemStacks);

            int total = 0;

            bool hasItems = destinedItemStacks.Count > 0;
            loadingEmptyGrp.SetActive(!hasItems);

            loadingItemGridTfm.gameObject.SetActive(hasItems);

            if (hasItems)
            {
                int loadingItemStacksCount = destinedItemStacks.Count;
                for (int i = 0; i < loadingItemStacksCount; i++)
                {
                    ItemStack itemStack1 = destinedItemStacks[i];
                    ItemStorageUI itemIcon = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                    itemIcon.Init(itemStack1, ItemStorageUI.Context.Boat);
                    itemIcon.Activate(loadingItemGridTfm);

                    itemStorageIcons.Add(itemIcon);

                    total += itemStack1.quantity;
                }
            }

            loadingEmptyLbl.text = LocalizationManager.GetTranslation("EntityTransportBoatStorageLoadingEmpty");
            loadingStorageLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityTransportBoatStorageLoadingHeader"), total);

            ReusableData.Release(destinedItemStacks);
        }

        // on board storage
        {
            List<ItemStack> boardItemStacks = ReusableData.GetItemStackList();

            // Cleared before filling so the stacks come only from GetStoredItemStacks.
            boardItemStacks.Clear();
            train.GetStoredItemStacks(boardItemStacks);

            int total = 0;

            bool hasItems = boardItemStacks.Count > 0;
            mainEmptyGrp.SetActive(!hasItems);
            mainItemGridTfm.gameObject.SetActive(hasItems);

            if (hasItems)
            {
                int boardItemStacksCount = boardItemStacks.Count;
                for (int i = 0; i < boardItemStacksCount; i++)
                {
                    ItemStack itemStack2 = boardItemStacks[i];
                    ItemStorageUI itemIcon = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                    itemIcon.Init(itemStack2, ItemStorageUI.Context.Boat);
                    itemIcon.Activate(mainItemGridTfm);

                    itemStorageIcons.Add(itemIcon);

                    total += itemStack2.quantity;
                }
            }

            mainEmptyLbl.text = LocalizationManager.GetTranslation("EntityTransportBoatStorageMainEmpty");
            mainStorageLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityTransportBoatStorageOnBoardHeader"), total);


            ReusableData.Release(boardItemStacks);
        }

        // Releases the item list taken at the top, since only the unloading block used it.
        ReusableData.Release(itemList);
    }

    

    public override void Close()
    {
        // Icons go back to the pool first. The train is cleared only after base.Close, so anything
        // base.Close runs still sees it.
        ClearUp();
        base.Close();
        train = null;
    }
}
