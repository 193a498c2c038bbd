/*
 * Shows deconstruction progress and two item grids: the resources still recoverable from the
 * building and the resources already recovered into its storages. Init stores the building, sizes
 * the bar, draws the icons, sets progress visibility and opens the panel. A building state update,
 * an item added to the construction incoming storage, or an item removed from the incoming storage
 * each rebuild both grids; a deconstruction state change only toggles the progress group. Icons
 * from both grids share one pooled list, so every Draw returns and recreates all of them. Close
 * returns the icons, empties the scratch list and sets the building to null.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingDeconstructionUI : EntitySubInfoUI
{
    #region FIELDS
    public Image progressBar;
    public TextMeshProUGUI progressValueLbl;
    public GameObject progressGrp;

    [Header("Recoverable Resources")]
    public GameObject recoverableStorageGrp;
    public GameObject recoverableEmptyGrp;
    public TextMeshProUGUI recoverableStorageLbl;
    public Transform recoverableItemGridTfm;

    [Header("Recovered Resources Storage")]
    public GameObject recoveredStorageGrp;
    public GameObject recoveredEmptyGrp;
    public TextMeshProUGUI recoveredStorageLbl;
    public Transform recoveredItemGridTfm;

    private Building building;
    #endregion

    /// <summary>
    /// This is a default full bar width. Init replaces it with the parent's width minus 10.
    /// </summary>
    private float maxBarWidth = 305;

    private List<ItemStack> tempItemStacks = new List<ItemStack>();
    private List<ItemStorageUI> storageIconUIs = new List<ItemStorageUI>();

    #region Init
    public void Init(Building building)
    {
        this.building = building;
        // For example, a parent 315 units wide gives a full bar of 305 units.
        maxBarWidth = (progressBar.rectTransform.parent as RectTransform).sizeDelta.x - 10;
        Draw();
        RefreshState();
        Open();
    }

    protected override void AddListeners()
    {
        building.onStateUpdated += Building_onStateUpdated;

        // Each storage and the deconstruction data may be null, so every subscription is guarded.
        // RemoveListeners uses the same null checks.
        if (building.constructionIncomingStorageData != null)
        {
            building.constructionIncomingStorageData.onAddItem += ConstructionStorageData_onAddItem;
        }

        if (building.incomingStorageData != null)
        {
            building.incomingStorageData.onRemoveItem += IncomingStorageData_onRemoveItem;
        }

        if (building.deconstructionData != null)
        {
            building.deconstructionData.onStateChanged += ConstructionData_onStateChanged;
        }
    }

    protected override void RemoveListeners()
    {
        if (building != null)
        {
            building.onStateUpdated -= Building_onStateUpdated;

            if (building.constructionIncomingStorageData != null)
            {
                building.constructionIncomingStorageData.onAddItem -= ConstructionStorageData_onAddItem;
            }

            if (building.incomingStorageData != null)
            {
                building.incomingStorageData.onRemoveItem -= IncomingStorageData_onRemoveItem;
            }

            if (building.deconstructionData != null)
            {
                building.deconstructionData.onStateChanged -= ConstructionData_onStateChanged;
            }
        }
    }
    #endregion

    #region Event Handlers
    private void Building_onStateUpdated(Building.State state)
    {
        Draw();
        RefreshState();
    }

    private void ConstructionStorageData_onAddItem(EntityStorageData storageData, Item item)
    {
        Draw();
        RefreshState();
    }

    private void IncomingStorageData_onRemoveItem(EntityStorageData storageData, Item item, bool arg3)
    {
        Draw();
        RefreshState();
    }

    private void ConstructionData_onStateChanged(bool obj)
    {
        RefreshState();
    }
    #endregion

    #region Draw
    private void RefreshState()
    {
        // Without deconstruction data there is no progress to show, so the progress group keeps
        // its last visibility.
        if (building == null || building.state == Building.State.DESTROYED || building.deconstructionData == null)
        {
            return;
        }

        // The progress group hides once deconstruction reports complete.
        progressGrp.SetActive(!building.deconstructionData.IsComplete());
    }

    private void ClearIcons()
    {
        int length = storageIconUIs.Count;
        while (length-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(storageIconUIs[length]);
        }
        storageIconUIs.Clear();
    }

    private void Draw()
    {
        ClearIcons();
        if (building == null || building.deconstructionData == null)
        {
            return;
        }

        List<ItemStack> recoverableItemStacks = building.deconstructionData.remainingItemStacks;
        int recoverableAmount = 0;
        foreach(var itemStack in recoverableItemStacks)
        {
            // Stacks with quantity 0 get no icon and add nothing to the total. If every stack is
            // 0, or there are none, the recoverable empty group shows.
            if(itemStack.quantity != 0)
            {
                ItemStorageUI newSlot = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                newSlot.Init(itemStack, ItemStorageUI.Context.Outgoing);
                newSlot.Activate(recoverableItemGridTfm);

                storageIconUIs.Add(newSlot);

                recoverableAmount += itemStack.quantity;
            }
        }

        recoverableEmptyGrp.SetActive(recoverableAmount == 0);

        // The scratch list is reused between draws, so it is emptied before the storages write
        // their stacks into it.
        tempItemStacks.Clear();
        // Up to three storages feed the recovered grid: construction incoming, incoming and
        // outgoing. Any that are null are skipped.
        if(building.constructionIncomingStorageData != null)
        {
            building.constructionIncomingStorageData.GetStoredItemStacks(tempItemStacks);
        }
        if (building.incomingStorageData != null)
        {
            building.incomingStorageData.GetStoredItemStacks(tempItemStacks);
        }

        if (building.outgoingStorageData != null)
        {
            building.outgoingStorageData.GetStoredItemStacks(tempItemStacks);
        }

        int recoveredAmount = 0;
        // Unlike the recoverable grid, no stack is skipped here. The empty group shows when the
        // summed quantity is 0.
        foreach (var itemStack in tempItemStacks)
        {
            ItemStorageUI newSlot = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
            newSlot.Init(itemStack, ItemStorageUI.Context.Outgoing);
            newSlot.Activate(recoveredItemGridTfm);
            storageIconUIs.Add(newSlot);
            recoveredAmount += itemStack.quantity;
        }

        recoveredEmptyGrp.SetActive(recoveredAmount == 0);
    }

    public override void Refresh()
    {
        // This uses the same width formula as the construction panel. For example, a progress of
        // 0.5 on a 305-unit track gives 152.5 units and "50%".
        var progress = building.deconstructionData.GetProgress();
        var barSizeDelta = progressBar.rectTransform.sizeDelta;

        barSizeDelta.x = maxBarWidth * progress;

        progressBar.rectTransform.sizeDelta = barSizeDelta;
        progressBar.color = ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY;

        progressValueLbl.text = progress >= 0 ? Mathf.RoundToInt(progress * 100) + "%" : "";
    }
    #endregion

    #region Close
    public override void Close()
    {
        ClearIcons();
        base.Close();
        // Emptying the scratch list means the panel keeps no item stacks after Close.
        tempItemStacks.Clear();
        building = null;
    }
    #endregion

    #region Actions
    public void ClickPauseConstruction()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingConstructionStatusUserCommand(building, true), Player.me);
    }

    public void ClickResumeConstruction()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingConstructionStatusUserCommand(building, false), Player.me);
  }
    #endregion
}
