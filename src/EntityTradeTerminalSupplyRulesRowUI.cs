/*
 * Draws one row in the supply rules list: the item icon, the amount, a recurring or one-off tag
 * and the amount supplied this visit, with no price. It uses the same pooled lifecycle as the
 * other rule rows. Init fills it, Activate follows the rule's events, and Deactivate unsubscribes
 * and clears its references. Its buttons record amount-change and removal commands for the local
 * player, keyed by item type.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityTradeTerminalSupplyRulesRowUI : AssetPoolItem
{
	public Image iconImg;

	public TextMeshProUGUI amountLbl;

	public TextMeshProUGUI recurringLbl;

	public GameObject thisVisitGrp;

	public TextMeshProUGUI salesThisVisitLbl;

	private Building tradeTerminal;

	private BuildingTradeTerminalSupplyRule rule;

	/// <summary>
	/// Placeholder text that Init replaces with localized strings.
	/// </summary>
	private string tempRecurringLabel = "(recurring)";

	private string tempOneOffLabel = "(once)";

	public void Init(Building tradeTerminal, BuildingTradeTerminalSupplyRule rule)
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
		base.Activate();
		// Needs rule set by Init, since the subscription dereferences it.
		rule.onChanged += Rule_onChanged;
		rule.onCurrentAmountChanged += Rule_onCurrentAmountChanged;
	}

	public override void Deactivate()
	{
		// Handlers come off before rule is nulled so they are removed from the same instance.
		rule.onChanged -= Rule_onChanged;
		rule.onCurrentAmountChanged -= Rule_onCurrentAmountChanged;
		tradeTerminal = null;
		rule = null;
		base.Deactivate();
	}

	private void Rule_onChanged(BuildingTradeTerminalSupplyRule obj)
	{
		Refresh();
	}

	private void Rule_onCurrentAmountChanged(BuildingTradeTerminalSupplyRule obj)
	{
		Refresh();
		RefreshVisit();
	}

	private void Refresh()
	{
		if (rule.type == BuildingTradeTerminalSupplyRule.Type.RECURRING)
		{
			// Recurring rules show the target, with 0 meaning "[max]"; one-off rules show
			// currentAmount.
			amountLbl.text = ((rule.recurringTargetAmount == 0) ? "[max]" : rule.recurringTargetAmount.ToString());
		}
		else
		{
			amountLbl.text = rule.currentAmount.ToString();
		}
		recurringLbl.text = ((rule.type == BuildingTradeTerminalSupplyRule.Type.RECURRING) ? tempRecurringLabel : tempOneOffLabel);
	}

	public void RefreshVisit()
	{
		// Only SHIP_LANDED shows the group; the label is updated regardless of visibility.
		thisVisitGrp.SetActive(tradeTerminal.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDED);
		salesThisVisitLbl.text = rule.currentAmount.ToString();
	}

	public void ClickIncAmount()
	{
		int iDelta = 1;
		// Shift on either side multiplies the step to 10; the change itself happens when the
		// recorded command is carried out.
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			iDelta = 10;
		}
		Game.instance.RecordUserCommand(new ChangeTradeTerminalSupplyRuleAmountUserCommand(tradeTerminal, rule.itemTypeId, iDelta), Player.me);
	}

	public void ClickDecAmount()
	{
		int iDelta = -1;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			iDelta = -10;
		}
		Game.instance.RecordUserCommand(new ChangeTradeTerminalSupplyRuleAmountUserCommand(tradeTerminal, rule.itemTypeId, iDelta), Player.me);
	}

	public void ClickRemove()
	{
		Game.instance.RecordUserCommand(new RemoveTradeTerminalSupplyRuleUserCommand(tradeTerminal, rule.itemTypeId), Player.me);
	}
}
