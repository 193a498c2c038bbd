/*
 * One item row in the trade terminal purchase order panel, showing the item icon, its current
 * market price and a marker for buy-only items. One of three states is shown, set by the enabled
 * flag and the toggle from the owning panel, and clicks go to that panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class EntityInfoSelectTradeTerminalPurchaseOrderSidePanelRowUI : AssetPoolItem {
    public Button mainBtn;
    public Image iconImg;
    /// <summary>
    /// Unity loads values saved under the field name sellOnlyGrp into this field.
    /// </summary>
    [FormerlySerializedAs("sellOnlyGrp")] 
    public GameObject buyOnlyGrp;
    public TextMeshProUGUI priceLbl;
    public GameObject unselectedGrp;
    public GameObject selectedGrp;
    public GameObject disabledGrp;

    private EntityInfoSelectTradeTerminalPurchaseOrderSidePanelUI sidePanelUI;
    public ItemID itemTypeId { get; private set; }
    private bool isToggled;
    private bool isEnabled;
    
    public void Init(EntityInfoSelectTradeTerminalPurchaseOrderSidePanelUI sidePanelUI, ItemID itemTypeId, MarketItemInfo.AvailabilityType availabilityType, bool isEnabled){
        this.sidePanelUI = sidePanelUI;
        this.itemTypeId = itemTypeId;
        this.isEnabled = isEnabled;
        mainBtn.interactable = isEnabled;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
        buyOnlyGrp.SetActive(availabilityType == MarketItemInfo.AvailabilityType.Buy_Only);
        
        Refresh();
    }

    public override void Deactivate(){
        isToggled = false;
        sidePanelUI = null;
        base.Deactivate();
    }
    
    public void SetToggled(bool isToggled){
        this.isToggled = isToggled;
        Refresh();
    }

    private void Refresh(){
        disabledGrp.SetActive(!isEnabled);
        selectedGrp.SetActive(isEnabled && isToggled);
        unselectedGrp.SetActive(isEnabled && !isToggled);
        
        // The price is read from market data on every refresh and shown with at most one decimal,
        // so 12.34 shows as "12.3" and 5 as "5".
        priceLbl.text = Game.instance.marketData.itemDict[itemTypeId].currentPrice.ToString("0.#");
    }
    
    public void Click(){
        sidePanelUI.OnRowClicked(this);
    }
}
