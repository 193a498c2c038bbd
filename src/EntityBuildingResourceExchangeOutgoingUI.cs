/*
 * Resource exchange panel for a yard's outgoing side. It shows the items stored by the owner's
 * team and the requests held by the yard's matched building. Init draws both and then opens the
 * panel. AddListeners subscribes to request changes on both the yard and its current match, and
 * records that match so RemoveListeners can unsubscribe from the same building. Any request change
 * on either building rebuilds only the request rows.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Panel that makes up the entity info panel
/// </summary>
public class EntityBuildingResourceExchangeOutgoingUI:EntitySubInfoUI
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

    private List<ItemStorageUI> itemStorageIcons = new List<ItemStorageUI>();
    private List<EntityBuildingResourceExchangeOutgoingRequestsRowUI> requestRowUIs = new List<EntityBuildingResourceExchangeOutgoingRequestsRowUI>();
    
    private Building resourceExchangeYard;

    /// <summary>
    /// The match that was subscribed in AddListeners; null when there was no match or after
    /// RemoveListeners has run.
    /// </summary>
    private Building subscribedMatch;

    public void Init(Building resourceExchangeYard)
    {
        this.resourceExchangeYard = resourceExchangeYard;

        Debug.LogFormat("resourceExchangeYard.matchBuildingData?.matchBuilding: {0}", resourceExchangeYard.resourceExchangeData?.matchBuilding);
        
        requestGrp.gameObject.SetActive(true);
        
        DrawResources();
        DrawRequests();
        
        Open();
    }

    protected override void AddListeners()
    {
        resourceExchangeYard.resourceExchangeData.onRequestsChanged += OnonRequestsChanged;

        // Kept so unsubscribing does not rely on matchBuilding, which may have changed by then.
        subscribedMatch = resourceExchangeYard.resourceExchangeData.matchBuilding;
        if (subscribedMatch != null) {
            subscribedMatch.resourceExchangeData.onRequestsChanged += OnonRequestsChanged;
        }
    }

    protected override void RemoveListeners()
    {
        // Unsubscribing uses the match that was subscribed, even if the pairing changed while the
        // panel was open.
        if (resourceExchangeYard != null) {
            resourceExchangeYard.resourceExchangeData.onRequestsChanged -= OnonRequestsChanged;
        }

        if (subscribedMatch != null) {
            subscribedMatch.resourceExchangeData.onRequestsChanged -= OnonRequestsChanged;
            subscribedMatch = null;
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
        for (var i = itemStorageIcons.Count; i --> 0;) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(itemStorageIcons[i]);
        }
        itemStorageIcons.Clear();
    }

    private void DrawResources()
    {
        ClearResources();
        
        var itemStacks = ReusableData.GetItemStackList();
        // The ?. skips the call when the owner has no team.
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

                // Total shown in the header, for example stacks of 3 and 4 give 7.
                amount += itemStack.quantity;
            }
        
            availableEmptyGrp.SetActive(false);
        }
        else
        {
            availableEmptyGrp.SetActive(true);
            availableEmptyLbl.text = LocalizationManager.GetTranslation("ResourceExchangingOutgoingStorageEmpty");
        }

        // The header is set in both cases; with no stacks the total is 0.
        availableStorageLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("TeamStorageHeader"), amount); // x Parts
        
        ReusableData.Release(itemStacks);
    }

    private void Clear()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingResourceExchangeOutgoingRequestsRowUI>();
        requestRowUIs.Clear();
    }
        
    private void DrawRequests()
    {
        Clear();
                
        // Without a matched yard there are no requests to list.
        if (resourceExchangeYard.resourceExchangeData.matchBuilding == null) {
            return;
        }

        foreach (var req in resourceExchangeYard.resourceExchangeData.matchBuilding.resourceExchangeData.requests)
        {
            var requestRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingResourceExchangeOutgoingRequestsRowUI>();
            
            // Rows are bound to the matched building, which owns these requests, rather than to
            // this yard.
            requestRowUI.Init(resourceExchangeYard.resourceExchangeData.matchBuilding, req);
            requestRowUI.Activate(requestItemRowHolderTfm, true);
            
            requestRowUIs.Add(requestRowUI);
        }
    }

    public override void Close()
    {
        Clear();

        ClearResources();
                        
        base.Close();

        // Cleared after base.Close; RemoveListeners checks for null, so it is unaffected by this.
        resourceExchangeYard = null;
    }
    
    private void OnAddRequest()
    {
        // Opens the selection panel for this yard's own exchange data, not for its match.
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
