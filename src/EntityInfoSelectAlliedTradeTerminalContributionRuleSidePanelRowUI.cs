/*
 * A pooled row for one item type in the allied trade terminal contribution panel. It shows the
 * team's available amount of that item, or "-" when the team has no entry. Selection state is set
 * by the panel through SetToggled, and a click is forwarded to the panel. Deactivate clears the
 * toggle and the panel reference.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI : AssetPoolItem {
    public Button mainBtn;
    public Image iconImg;
    public TextMeshProUGUI amountLbl;

    public GameObject unselectedGrp;
    public GameObject selectedGrp;
    public GameObject disabledGrp;

    public ItemID itemTypeId { get; private set; }
    bool isToggled;
    bool isEnabled;

    EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelUI sidePanelUI;

    public void Init(EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelUI sidePanelUI, ItemID itemTypeId, bool isEnabled) {
        this.sidePanelUI = sidePanelUI;
        this.itemTypeId = itemTypeId;
        this.isEnabled = isEnabled;
        
        mainBtn.interactable = isEnabled;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        Refresh();
    }

    public override void Deactivate() {
        isToggled = false;
        sidePanelUI = null;

        base.Deactivate();
    }

    public void SetToggled(bool isToggled) {
        // Unlike the item side panel row, this row stores the toggle even when disabled, but
        // Refresh still shows only the disabled group.
        this.isToggled = isToggled;
        Refresh();
    }

    void Refresh() {
        disabledGrp.SetActive(!isEnabled);
        selectedGrp.SetActive(isEnabled && isToggled);
        unselectedGrp.SetActive(isEnabled && !isToggled);

        int availableAmount;
        // The amount is read again on every refresh, so SetToggled also updates it.
        amountLbl.text = Player.me.team.availableItemDict.TryGetValue(itemTypeId, out availableAmount) ? availableAmount.ToString() : "-";
    }

    public void Click() {
        sidePanelUI.OnRowClicked(this);
    }
}
