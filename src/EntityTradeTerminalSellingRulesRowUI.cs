/*
 * Draws one row in the selling rules list: the item icon, the amount, a recurring or one-off tag,
 * the current market price and the sales made this visit. Init fills the row from a rule, Activate
 * then follows that rule's change events, and Deactivate unsubscribes and drops the references so
 * the pooled row can be reused. The buttons record user commands for the local player that target
 * the rule by item type, and the display updates when the rule raises its events.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityTradeTerminalSellingRulesRowUI : AssetPoolItem
{
	public Image iconImg;

	public TextMeshProUGUI amountLbl;

	public TextMeshProUGUI priceLbl;

	public TextMeshProUGUI recurringLbl;

	public GameObject thisVisitGrp;

	public TextMeshProUGUI salesThisVisitLbl;

	private Building tradeTerminal;

	private BuildingTradeTerminalSellingRule rule;

	/// <summary>
	/// Placeholder text; Init replaces both labels with localized strings.
	/// </summary>
	private string tempRecurringLabel = "(recurring)";

	private string tempOneOffLabel = "(once)";

	public void Init(Building tradeTerminal, BuildingTradeTerminalSellingRule rule)
	{
		this.tradeTerminal = tradeTerminal;
		this.rule = rule;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(rule.itemTypeId);
		tempRecurringLabel = LocalizationManager.GetTranslation("EntityTradeTerminalRecurring");
		tempOneOffLabel = LocalizationManager.GetTranslation("EntityTradeTerminalOnce");
		Refresh();
		RefreshVisit();
	}

	public override void Activate()
	{
		// Subscribing dereferences rule, so Init must have run before activation.
		base.Activate();
		rule.onChanged += Rule_onChanged;
		rule.onCurrentAmountChanged += Rule_onCurrentAmountChanged;
	}

	public override void Deactivate()
	{
		// Unsubscribing happens before rule is nulled, since the handlers must come off the same
		// instance.
		rule.onChanged -= Rule_onChanged;
		rule.onCurrentAmountChanged -= Rule_onCurrentAmountChanged;
		tradeTerminal = null;
		rule = null;
		base.Deactivate();
	}

	private void Rule_onChanged(BuildingTradeTerminalSellingRule obj)
	{
		Refresh();
	}

	private void Rule_onCurrentAmountChanged(BuildingTradeTerminalSellingRule obj)
	{
		Refresh();
		RefreshVisit();
	}

	private void Refresh()
	{
		if (rule.type == BuildingTradeTerminalSellingRule.Type.RECURRING)
		{
			// A recurring rule shows its target, or "[max]" when the target is 0; a one-off rule
			// shows its currentAmount.
			amountLbl.text = ((rule.recurringTargetAmount == 0) ? "[max]" : rule.recurringTargetAmount.ToString());
		}
		else
		{
			amountLbl.text = rule.currentAmount.ToString();
		}
		recurringLbl.text = ((rule.type == BuildingTradeTerminalSellingRule.Type.RECURRING) ? tempRecurringLabel : tempOneOffLabel);
		CustomRefresh();
	}

	public void RefreshVisit()
	{
		// Shown only while SHIP_LANDED; the sales count is still written when the group is hidden.
		thisVisitGrp.SetActive(tradeTerminal.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDED);
		salesThisVisitLbl.text = rule.currentAmount.ToString();
	}

	private void CustomRefresh()
	{
		// Only the item's current market price is shown, formatted with at most one decimal, so
		// 12.34 appears as "12.3".
		priceLbl.text = Game.instance.marketData.itemDict[rule.itemTypeId].currentPrice.ToString("0.#");
	}

	public void ClickIncAmount()
	{
		int iDelta = 1;
		// Either shift key raises the step from 1 to 10 in the recorded command.
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			iDelta = 10;
		}
		Game.instance.RecordUserCommand(new ChangeTradeTerminalSellingRuleAmountUserCommand(tradeTerminal, rule.itemTypeId, iDelta), Player.me);
	}

	public void ClickDecAmount()
	{
		int iDelta = -1;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			iDelta = -10;
		}
		Game.instance.RecordUserCommand(new ChangeTradeTerminalSellingRuleAmountUserCommand(tradeTerminal, rule.itemTypeId, iDelta), Player.me);
	}

	public void ClickRemove()
	{
		Game.instance.RecordUserCommand(new RemoveTradeTerminalSellingRuleUserCommand(tradeTerminal, rule.itemTypeId), Player.me);
	}
}
