/*
 * A pooled row for one item type in the contribution-rule picker. Init stores the owning panel,
 * the item and an enabled flag, then sets the icon. Click passes the row to the panel, which owns
 * the selection and calls SetToggled back. Deactivate clears the toggle and the panel link before
 * the row returns to the pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI : AssetPoolItem
{
	private EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelUI sidePanelUI;
	public Button mainBtn;
	public Image iconImg;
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

	public void Init(EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelUI sidePanelUI, ItemID itemTypeId, bool isEnabled)
	{
		this.sidePanelUI = sidePanelUI;
		this.itemTypeId = itemTypeId;
		this.isEnabled = isEnabled;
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

	/// <summary>
	/// Exactly one group is visible, and disabled wins over toggled: a row whose item already has a
	/// rule shows only disabledGrp, even when it is toggled.
	/// </summary>
	private void Refresh()
	{
		disabledGrp.SetActive(!isEnabled);
		selectedGrp.SetActive(isEnabled && isToggled);
		unselectedGrp.SetActive(isEnabled && !isToggled);
	}

	public void Click()
	{
		sidePanelUI.OnRowClicked(this);
	}
}
