/*
 * Draws one row in the purchase orders list: the item icon, the amount, a recurring or one-off
 * tag, the market price, the commission and the purchases made this visit. The row is taken from
 * the asset pool, filled by Init and then activated, after which it follows the order's events.
 * Deactivate stops following them and drops both references, so the row can serve another order.
 * The amount and remove buttons do not change the order; they record user commands for the local
 * player, and the row redraws when the order raises its events.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityTradeTerminalPurchaseOrdersRowUI : AssetPoolItem
{
	public Image iconImg;

	public TextMeshProUGUI amountLbl;

	public TextMeshProUGUI priceLbl;

	public TextMeshProUGUI commissionLbl;

	public TextMeshProUGUI recurringLbl;

	public GameObject thisVisitGrp;

	public TextMeshProUGUI purchasesThisVisitLbl;

	private Building tradeTerminal;

	private BuildingTradeTerminalPurchaseOrder purchaseOrder;

	/// <summary>
	/// Placeholder text; Init replaces both labels with localized strings.
	/// </summary>
	private string tempRecurringLabel = "(rec.)";

	private string tempOneOffLabel = "(once)";

	public void Init(Building tradeTerminal, BuildingTradeTerminalPurchaseOrder purchaseOrder)
	{
		this.tradeTerminal = tradeTerminal;
		this.purchaseOrder = purchaseOrder;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(purchaseOrder.itemTypeId);
		tempRecurringLabel = LocalizationManager.GetTranslation("EntityTradeTerminalRecurringShort");
		tempOneOffLabel = LocalizationManager.GetTranslation("EntityTradeTerminalOnce");
		Refresh();
		RefreshVisit();
	}

	/// <summary>
	/// Subscribing dereferences purchaseOrder, so Init must have run before this.
	/// </summary>
	public override void Activate()
	{
		base.Activate();
		purchaseOrder.onChanged += Rule_onChanged;
		purchaseOrder.onCurrentAmountChanged += Rule_onCurrentAmountChanged;
	}

	public override void Deactivate()
	{
		// Handlers are removed before the order is nulled, because removal needs the same order
		// instance they were added to.
		purchaseOrder.onChanged -= Rule_onChanged;
		purchaseOrder.onCurrentAmountChanged -= Rule_onCurrentAmountChanged;
		tradeTerminal = null;
		purchaseOrder = null;
		base.Deactivate();
	}

	private void Rule_onChanged(BuildingTradeTerminalPurchaseOrder obj)
	{
		Refresh();
	}

	private void Rule_onCurrentAmountChanged(BuildingTradeTerminalPurchaseOrder obj)
	{
		// An amount change affects both the one-off amount label and the visit count, so both
		// refreshes run.
		Refresh();
		RefreshVisit();
	}

	private void Refresh()
	{
		if (purchaseOrder.type == BuildingTradeTerminalPurchaseOrder.Type.RECURRING)
		{
			// Recurring orders show their target amount, with 0 shown as "[max]"; one-off orders
			// show currentAmount instead.
			amountLbl.text = ((purchaseOrder.recurringTargetAmount == 0) ? "[max]" : purchaseOrder.recurringTargetAmount.ToString());
		}
		else
		{
			amountLbl.text = purchaseOrder.currentAmount.ToString();
		}
		recurringLbl.text = ((purchaseOrder.type == BuildingTradeTerminalPurchaseOrder.Type.RECURRING) ? tempRecurringLabel : tempOneOffLabel);
		CustomRefresh();
	}

	public void RefreshVisit()
	{
		// The group is visible only while SHIP_LANDED, but the count label is updated even when it
		// is hidden.
		thisVisitGrp.SetActive(tradeTerminal.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDED);
		purchasesThisVisitLbl.text = purchaseOrder.currentAmount.ToString();
	}

	private void CustomRefresh()
	{
		// Indexing itemDict needs the market to have an entry for this item type.
		float currentPrice = Game.instance.marketData.itemDict[purchaseOrder.itemTypeId].currentPrice;
		// Commission is the price times the owner's market commission percent, used as a fraction:
		// price 20 at 0.05 gives 1, shown as "1" by the "0.#" format.
		float commission = currentPrice * tradeTerminal.ownerData.owner.traderData.currentMarketCommissionPercent;
		priceLbl.text = currentPrice.ToString("0.#");
		commissionLbl.text = commission.ToString("0.#");
	}

	public void ClickIncAmount()
	{
		int iDelta = 1;
		// Holding either shift key makes the step 10 instead of 1; the command names the order by
		// item type, not by reference.
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			iDelta = 10;
		}
		Game.instance.RecordUserCommand(new ChangeTradeTerminalPurchaseOrderAmountUserCommand(tradeTerminal, purchaseOrder.itemTypeId, iDelta), Player.me);
	}

	public void ClickDecAmount()
	{
		int iDelta = -1;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			iDelta = -10;
		}
		Game.instance.RecordUserCommand(new ChangeTradeTerminalPurchaseOrderAmountUserCommand(tradeTerminal, purchaseOrder.itemTypeId, iDelta), Player.me);
	}

	public void ClickRemove()
	{
		// Removal is also only recorded as a command; the row goes away when the terminal reports
		// the change and the list is redrawn.
		Game.instance.RecordUserCommand(new RemoveTradeTerminalPurchaseOrderUserCommand(tradeTerminal, purchaseOrder.itemTypeId), Player.me);
	}
}
