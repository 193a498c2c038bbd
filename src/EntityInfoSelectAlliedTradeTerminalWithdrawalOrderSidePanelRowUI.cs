/*
 * A pooled row for one market item in the withdrawal-order picker. Like the contribution row, it
 * shows exactly one of its disabled, selected or unselected groups and sends clicks to its panel,
 * which owns the selection. It also shows how much of the item the local player's team has
 * available.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI : AssetPoolItem
{
	private EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelUI sidePanelUI;
	public Button mainBtn;
	public Image iconImg;
	public TextMeshProUGUI amountLbl;
	private bool isToggled;
	private bool isEnabled;
	public GameObject unselectedGrp;
	public GameObject selectedGrp;
	public GameObject disabledGrp;
	public ItemID itemTypeId
	{
		get;
		private set;
	}

	public void Init(EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelUI sidePanelUI, ItemID itemTypeId, MarketItemInfo.AvailabilityType availabilityType, bool isEnabled)
	{
		this.sidePanelUI = sidePanelUI;
		this.itemTypeId = itemTypeId;
		this.isEnabled = isEnabled;
		// The enabled flag is computed by the panel: it is true only when the terminal has no
		// withdrawal order for this item.
		mainBtn.interactable = isEnabled;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
		Refresh();
	}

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

	private void Refresh()
	{
		disabledGrp.SetActive(!isEnabled);
		selectedGrp.SetActive(isEnabled && isToggled);
		unselectedGrp.SetActive(isEnabled && !isToggled);
		// The count is read from the team's available-item dictionary, and "-" is shown when the
		// item has no entry. The label is updated only on Init and SetToggled, not when the team's
		// stock changes.
		amountLbl.text = (Player.me.team.availableItemDict.TryGetValue(itemTypeId, out var value) ? value.ToString() : "-");
	}

	public void Click()
	{
		sidePanelUI.OnRowClicked(this);
	}
}
