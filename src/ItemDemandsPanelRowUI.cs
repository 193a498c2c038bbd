/*
 * Shows one item demand as a text row whose button selects the building that sources the demand.
 * Init stores the demand before Refresh reads its description, and Deactivate clears it so the
 * pooled row keeps no reference.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemDemandsPanelRowUI : AssetPoolItem
{
	[Header("Header")]
	public Button goBtn;
	public Text mainLbl;

	ItemDemand itemDemand;

	public void Init(ItemDemand itemDemand)
	{
		this.itemDemand = itemDemand;

		Refresh();

		gameObject.SetActive(true);
	}

	public override void Deactivate()
	{
		this.itemDemand = null;

		base.Deactivate();
	}

	void OnEnable()
	{
		// The click listener is added on enable and removed on disable, so a row that is hidden
		// and shown again never holds more than one copy.
		goBtn.onClick.AddListener(GoToBuilding);
	}

	void OnDisable()
	{
		goBtn.onClick.RemoveListener(GoToBuilding);
	}

	void GoToBuilding()
	{
		GameUI.instance.SelectEntity(this.itemDemand.sourcingBuilding, EntityInfo2PanelUI.Section._AUTO);
	}

	public void Refresh()
	{
		this.mainLbl.text = this.itemDemand.GetDescription();
	}
}
