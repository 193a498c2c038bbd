/*
 * Draws one pooled row of the selling-rule list: the item icon, a sell-only marker, the current
 * market price and one of three state groups (disabled, selected or unselected); a click is passed
 * to the owning panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityInfoSelectTradeTerminalSellingRuleSidePanelRowUI : AssetPoolItem
{
    public Button mainBtn;
    public Image iconImg;
    public GameObject sellOnlyGrp;
    public TextMeshProUGUI priceLbl;
    public GameObject unselectedGrp;
    public GameObject selectedGrp;
    public GameObject disabledGrp;

    public ItemID itemTypeId { get; private set; }

    EntityInfoSelectTradeTerminalSellingRuleSidePanelUI sidePanelUI;

    bool isToggled;

    bool isEnabled;

    public void Init(
        EntityInfoSelectTradeTerminalSellingRuleSidePanelUI sidePanelUI,
        ItemID itemTypeId,
        MarketItemInfo.AvailabilityType availabilityType,
        bool isEnabled)
    {
        this.sidePanelUI = sidePanelUI;
        this.itemTypeId = itemTypeId;
        this.isEnabled = isEnabled;

        // A disabled row's button does not react, and Refresh shows only the disabled group for
        // it.
        mainBtn.interactable = isEnabled;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        sellOnlyGrp.SetActive(availabilityType == MarketItemInfo.AvailabilityType.Sell_Only);

        Refresh();
    }

    /// <summary>
    /// Clearing the toggle and the panel link makes a reused pooled row start unselected.
    /// </summary>
    public override void Deactivate()
    {
        isToggled = false;
        sidePanelUI = null;

        base.Deactivate();
    }

    public void SetToggled(bool isToggled)
    {
        this.isToggled = isToggled;

        Refresh();
    }

    void Refresh()
    {
        disabledGrp.SetActive(!isEnabled);
        selectedGrp.SetActive(isEnabled && isToggled);
        unselectedGrp.SetActive(isEnabled && !isToggled);
        // The indexer throws if the item has no market entry; the panel only creates rows for
        // items found in itemDict. "0.#" formats 12.34 as "12.3" and 5 as "5".
        priceLbl.text = Game.instance.marketData.itemDict[itemTypeId].currentPrice.ToString("0.#");
    }

    public void Click()
    {
        sidePanelUI.OnRowClicked(this);
    }
}
