/*
 * One resource row in the resource exchange request panel, showing the resource icon, the player
 * team's available amount and one of three visual states. Clicks go to the owning panel, which
 * decides whether the row is toggled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EntityInfoSelectResourceExchangeRequestSidePanelRowUI : AssetPoolItem {
    public Button mainBtn;
    public Image iconImg;
    public TextMeshProUGUI amountLbl;
    public GameObject unselectedGrp;
    public GameObject selectedGrp;
    public GameObject disabledGrp;

    private EntityInfoSelectResourceExchangeRequestSidePanelUI sidePanelUI;
    public ItemID itemTypeId { get; private set; }
    private bool isToggled;
    private bool isEnabled;
    
    public void Init(EntityInfoSelectResourceExchangeRequestSidePanelUI sidePanelUI, ItemID itemTypeId, bool isEnabled){
        this.sidePanelUI = sidePanelUI;
        this.itemTypeId = itemTypeId;
        this.isEnabled = isEnabled;
        mainBtn.interactable = isEnabled;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
        Refresh();
    }

    /// <summary>
    /// Clears the toggle and the panel link so a row taken again from the pool starts unselected.
    /// </summary>
    public override void Deactivate(){
        isToggled = false;
        sidePanelUI = null;
        base.Deactivate();
    }
    
    public void SetToggled(bool isToggled){
        this.isToggled = isToggled;
        Refresh();
    }

    /// <summary>
    /// The three groups are exclusive: a disabled row shows disabledGrp whatever its toggle, and an
    /// enabled row shows either selectedGrp or unselectedGrp.
    /// </summary>
    private void Refresh(){
        disabledGrp.SetActive(!isEnabled);
        selectedGrp.SetActive(isEnabled && isToggled);
        unselectedGrp.SetActive(isEnabled && !isToggled);

        // A resource that has no entry in the team's availableItemDict shows "-" instead of a
        // number.
        if (Player.me.team.availableItemDict.TryGetValue(itemTypeId, out int amount)){
            amountLbl.text = amount.ToString();
        }else{
            amountLbl.text = "-";
        }
    }
    
    public void Click(){
        sidePanelUI.OnRowClicked(this);
    }

}
