/*
 * Resource exchange panel for a yard's incoming side. It lists the items stored by the owner's
 * team and the yard's own requests, each as a pooled row. Init stores the yard, draws the stored
 * resources and the requests, then opens the panel. While the panel is listening, a change to the
 * yard's requests rebuilds only the request rows; the stored items are drawn only at Init. Close
 * returns both kinds of pooled elements and then drops the yard.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Panel that makes up the entity info panel
/// </summary>
public class EntityBuildingResourceExchangeIncomingUI:EntitySubInfoUI
{
    /// <summary>
    /// The object for containers that can fit resources
    /// </summary>
    [Header("Available ")]
    public GameObject availableStorageGrp;
    
    /// <summary>
    /// The object for containers that can't hold resources
    /// </summary>
    public GameObject availableEmptyGrp;

    /// <summary>
    /// The text showing the available cargo space
    /// </summary>
    public TextMeshProUGUI availableStorageLbl;
    
    /// <summary>
    /// The text showing the empty message
    /// </summary>
    public TextMeshProUGUI availableEmptyLbl;
    
    /// <summary>
    /// The holder for item storage icons
    /// </summary>
    public Transform availableItemGridTfm;
        
    [Header("Requesting")]
    public GameObject requestGrp;
    public Transform requestItemRowHolderTfm;
    public Button addRequestOrderBtn;

    /// <summary>
    /// Storage icons taken from the pool in DrawResources and given back one by one in
    /// ClearResources.
    /// </summary>
    private List<ItemStorageUI> itemStorageIcons = new List<ItemStorageUI>();
    /// <summary>
    /// Request rows currently shown; the list is emptied together with the pool reset in Clear.
    /// </summary>
    private List<EntityBuildingResourceExchangeIncomingRequestsRowUI> requestRowUIs = new List<EntityBuildingResourceExchangeIncomingRequestsRowUI>();
    
    private Building resourceExchangeYard;

    public void Init(Building resourceExchangeYard)
    {
        this.resourceExchangeYard = resourceExchangeYard;

        // Debug log of the matched building; the ?. yields null when resourceExchangeData is
        // missing.
        Debug.LogFormat("resourceExchangeYard.matchBuildingData?.matchBuilding: {0}", resourceExchangeYard.resourceExchangeData?.matchBuilding);
        
        requestGrp.gameObject.SetActive(true);
        
        DrawResources();
        DrawRequests();
        
        Open();
    }

    protected override void AddListeners()
    {
        // Reads resourceExchangeYard with no null check, so Init must already have run.
        resourceExchangeYard.resourceExchangeData.onRequestsChanged += OnonRequestsChanged;
    }

    protected override void RemoveListeners()
    {
        // Guarded because Close sets resourceExchangeYard to null, so this can run with no yard.
        if (resourceExchangeYard != null) {
            resourceExchangeYard.resourceExchangeData.onRequestsChanged -= OnonRequestsChanged;
        }
    }

    private void OnonRequestsChanged(BuildingResourceExchangeRequest obj)
    {
        DrawRequests();
    }

    public override void Refresh()
    {
                
    }
        
    private void ClearResources()
    {
        // Counts down from Count-1 to 0, handing each icon back to the pool, then the list is
        // emptied.
        for (var i = itemStorageIcons.Count; i --> 0;) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(itemStorageIcons[i]);
        }
        itemStorageIcons.Clear();
    }

    private void DrawResources()
    {
        ClearResources();
        
        // Pooled list that must be returned with ReusableData.Release at the end of this method.
        var itemStacks = ReusableData.GetItemStackList();
        // If the owner has no team, the ?. skips the call and the list keeps whatever
        // GetItemStackList handed out.
        resourceExchangeYard.ownerData.owner.team?.GetStoredItemStacks(ref itemStacks);

        var amount = 0;
        if (itemStacks.Count > 0)
        {
            for (int i = 0, count = itemStacks.Count; i < count; i++)
            {
                var itemStack = itemStacks[i];

                var storageUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                        
                storageUI.Init(itemStack, ItemStorageUI.Context.Incoming);
                storageUI.Activate(availableItemGridTfm, true);
            
                itemStorageIcons.Add(storageUI);

                // Adds up the quantities of all stacks, for example stacks of 5 and 12 give a
                // header of 17.
                amount += itemStack.quantity;
            }
        
            availableEmptyGrp.SetActive(false);
        }
        else
        {
            availableEmptyGrp.SetActive(true);
            availableEmptyLbl.text = LocalizationManager.GetTranslation("ResourceExchangingIncomingStorageEmpty");
        }

        // The header shows the total even when it is 0, in which case the empty group is shown as
        // well.
        availableStorageLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("TeamStorageHeader"), amount); // x Parts
        
        ReusableData.Release(itemStacks);
    }

    private void Clear()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingResourceExchangeIncomingRequestsRowUI>();
        requestRowUIs.Clear();
    }
        
    private void DrawRequests()
    {
        Clear();
                
        foreach (var req in resourceExchangeYard.resourceExchangeData.requests)
        {
            var requestRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingResourceExchangeIncomingRequestsRowUI>();
            
            requestRowUI.Init(resourceExchangeYard, req);
            requestRowUI.Activate(requestItemRowHolderTfm, true);
            
            requestRowUIs.Add(requestRowUI);
        }
        
        // Moved after the rows just added so the add button stays at the end of the list.
        addRequestOrderBtn.transform.SetAsLastSibling();
    }

    public override void Close()
    {
        Clear();

        ClearResources();
                        
        base.Close();

        resourceExchangeYard = null;
    }
    
    private void OnAddRequest()
    {
        // Opens the request selection panel for this yard's exchange data.
        GameUI.instance.entityInfoPanel2UI.OpenSelectResourceExchangeYardRequestPanel(resourceExchangeYard.resourceExchangeData);
    }

    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void ClickAddRequest()
    {
        OnAddRequest();
    }
}
