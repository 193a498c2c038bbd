/*
 * Draws one pooled row of the supply-rule list: the item icon plus one of three state groups
 * (disabled, selected or unselected); a click is forwarded to the owning panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityInfoSelectTradeTerminalSupplyRuleSidePanelRowUI : AssetPoolItem
{
    public Button mainBtn;
    public Image iconImg;
    public GameObject unselectedGrp;
    public GameObject selectedGrp;
    public GameObject disabledGrp;

    public ItemID itemTypeId { get; private set; }

    EntityInfoSelectTradeTerminalSupplyRuleSidePanelUI sidePanelUI;

    bool isToggled;

    bool isEnabled;

    public void Init(
        EntityInfoSelectTradeTerminalSupplyRuleSidePanelUI sidePanelUI,
        ItemID itemTypeId,
        bool isEnabled)
    {
        this.sidePanelUI = sidePanelUI;
        this.itemTypeId = itemTypeId;
        this.isEnabled = isEnabled;

        // When disabled, the button ignores clicks and Refresh shows only the disabled group.
        mainBtn.interactable = isEnabled;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        Refresh();
    }

    /// <summary>
    /// Resetting the toggle and the panel link keeps a reused pooled row from starting selected or
    /// calling back into an old panel.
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
        // Exactly one of the three groups is active for any combination of isEnabled and
        // isToggled.
        disabledGrp.SetActive(!isEnabled);
        selectedGrp.SetActive(isEnabled && isToggled);
        unselectedGrp.SetActive(isEnabled && !isToggled);
    }

    public void Click()
    {
        sidePanelUI.OnRowClicked(this);
    }
}
