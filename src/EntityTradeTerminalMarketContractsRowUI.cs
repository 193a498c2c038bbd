/*
 * A pooled row for one item that a trade terminal has engaged under a market contract. Init looks
 * up the contract's running cost for that item, fills the icon, title and total once, then shows
 * the current amount and the visit group. Activate subscribes to the contract's amount changes,
 * and Deactivate unsubscribes before dropping its references, so Init must run before Activate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityTradeTerminalMarketContractsRowUI : AssetPoolItem
{
	public Image iconImg;
	public TextMeshProUGUI currentLbl;
	public TextMeshProUGUI totalLbl;
	public TextMeshProUGUI titleLbl;
	public GameObject thisVisitGrp;
	public TextMeshProUGUI salesThisVisitLbl;

	// Passed in references
	private Building tradeTerminal;
	private MarketContractItemEngagement marketContractItemEngagement;

	// Extra references
	private RunningCost runningCost;

	public void Init(Building tradeTerminal, MarketContractItemEngagement marketContractItemEngagement)
	{
		this.tradeTerminal = tradeTerminal;
		this.marketContractItemEngagement = marketContractItemEngagement;
		// Find takes the first running cost whose cost item matches the engaged item; its quantity
		// is the fixed total and its currentAmount is the live value.
		runningCost = marketContractItemEngagement.marketContract.runningCosts.Find(_r => _r.cost.itemTypeId == marketContractItemEngagement.itemTypeId);

		iconImg.sprite = IconManager.instance.GetSpriteIcon(marketContractItemEngagement.itemTypeId);
		titleLbl.text = marketContractItemEngagement.marketContract.title;
		totalLbl.text = runningCost.cost.quantity.ToString();

		Refresh();
		RefreshVisit();
	}

	public override void Activate()
	{
		base.Activate();

		marketContractItemEngagement.marketContract.onAmountChanged += MarketContract_onAmountChanged;
	}
	/// <summary>
	/// Called from the pool, so there won't already be any passed in references
	/// </summary>
	public override void Deactivate()
	{
		marketContractItemEngagement.marketContract.onAmountChanged -= MarketContract_onAmountChanged;

		tradeTerminal = null;
		marketContractItemEngagement = null;
		runningCost = null;

		base.Deactivate();
	}

	private void MarketContract_onAmountChanged(MarketContract obj)
	{
		Refresh();
		RefreshVisit();
	}

	private void Refresh()
	{
		currentLbl.text = runningCost.currentAmount.ToString();
	}

	public void RefreshVisit()
	{
		// The visit group shows only while a ship has landed, and its sales label is set to "-" on
		// each call.
		thisVisitGrp.SetActive(tradeTerminal.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDED);
		salesThisVisitLbl.text = "-";
	}

	public void ClickRemove()
	{
		// Removal goes through a user command carrying the contract uid and the item type.
		Game.instance.RecordUserCommand(new UnengageMarketContractUserCommand(tradeTerminal, marketContractItemEngagement.marketContract.uid, marketContractItemEngagement.itemTypeId), Player.me);
	}
}
