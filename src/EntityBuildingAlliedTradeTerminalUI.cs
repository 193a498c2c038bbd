/*
 * Shows an allied trade terminal's ship cycle together with its lists of contribution rules and
 * withdrawal orders. Init moves the listeners to the new building, builds both lists from pooled
 * rows, sizes the ship bar and opens the panel. Any change to a rule or an order rebuilds both
 * lists, while Refresh updates only the ship label, timer and bar. Removing a good records a user
 * command, so a list changes only when the terminal data raises its change event.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sub-panel of the allied trade terminal: the ship countdown, the goods the colony contributes to
/// its team and the goods it withdraws. Clicking a good removes its rule or order; the add buttons
/// open the matching side panels.
/// </summary>
public class EntityBuildingAlliedTradeTerminalUI : EntitySubInfoUI
{
	[Header("Ship")]
	public Image shipTimerBar;

	public TextMeshProUGUI shipInfoLbl;

	public TextMeshProUGUI shipTimerLbl;

	public TextMeshProUGUI shipDaysLbl;

	/// <summary>
	/// Pixel width of a full ship timer bar.
	/// </summary>
	public int maxWidth;

	[Header("Contributions")]
	public Transform contributionRowHolderTfm;

	public GameObject contributionEmptyGrp;

	[Header("Withdrawals")]
	public Transform withdrawalRowHolderTfm;

	public GameObject withdrawalEmptyGrp;

	private Building building;

	private List<EntityInfoItemSidePanelRowUI> contributionRows = new List<EntityInfoItemSidePanelRowUI>();

	private List<EntityInfoItemSidePanelRowUI> withdrawalRows = new List<EntityInfoItemSidePanelRowUI>();

	public void Init(Building building)
	{
		// The subscriptions belong to the previous terminal until Open moves them.
		RemoveListeners();

		this.building = building;

		Draw();
		Refresh();
		Open();
	}

	protected override void AddListeners()
	{
		if (building != null)
		{
			building.alliedTradeTerminalData.onContributionRulesChanged += AlliedTradeTerminalData_onContributionRulesChanged;
			building.alliedTradeTerminalData.onWithdrawalOrdersChanged += AlliedTradeTerminalData_onWithdrawalOrdersChanged;
		}
	}

	protected override void RemoveListeners()
	{
		if (building != null)
		{
			building.alliedTradeTerminalData.onContributionRulesChanged -= AlliedTradeTerminalData_onContributionRulesChanged;
			building.alliedTradeTerminalData.onWithdrawalOrdersChanged -= AlliedTradeTerminalData_onWithdrawalOrdersChanged;
		}
	}

	private void AlliedTradeTerminalData_onContributionRulesChanged(BuildingAlliedTradeTerminalContributionRule rule)
	{
		Draw();
	}

	private void AlliedTradeTerminalData_onWithdrawalOrdersChanged(BuildingAlliedTradeTerminalWithdrawalOrder order)
	{
		Draw();
	}

	private void ClearRows(List<EntityInfoItemSidePanelRowUI> rows)
	{
		// Rows are returned back to front, and then the list is emptied so it holds no reference
		// to a pooled row.
		int index = rows.Count;
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rows[index]);
		}
		rows.Clear();
	}

	private void Draw()
	{
		// Both lists are rebuilt from scratch on either event, because the handlers ignore which
		// rule or order changed.
		ClearRows(contributionRows);
		ClearRows(withdrawalRows);

		BuildingAlliedTradeTerminalData data = building.alliedTradeTerminalData;

		foreach (BuildingAlliedTradeTerminalContributionRule rule in data.contributionRules)
		{
			EntityInfoItemSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();
			row.Init(rule.itemTypeId, true);
			// The good is read from the clicked row rather than the loop variable. The building is
			// read when the click happens.
			row.onClick += _row => Game.instance.RecordUserCommand(new RemoveAlliedTradeTerminalContributionRuleUserCommand(building, _row.itemTypeId), Player.me);
			row.Activate(contributionRowHolderTfm);
			contributionRows.Add(row);
		}

		foreach (BuildingAlliedTradeTerminalWithdrawalOrder order in data.withdrawalOrders)
		{
			EntityInfoItemSidePanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoItemSidePanelRowUI>();
			row.Init(order.itemTypeId, true);
			row.onClick += _row => Game.instance.RecordUserCommand(new RemoveAlliedTradeTerminalWithdrawalOrderUserCommand(building, _row.itemTypeId), Player.me);
			row.Activate(withdrawalRowHolderTfm);
			withdrawalRows.Add(row);
		}

		// The empty message for each list shows only when that list has no rows.
		contributionEmptyGrp.SetActive(contributionRows.Count == 0);
		withdrawalEmptyGrp.SetActive(withdrawalRows.Count == 0);
	}

	/// <summary>
	/// The bar fills from the phase's start tick to its completion tick; landing and departing
	/// have no countdown.
	/// </summary>
	public override void Refresh()
	{
		BuildingAlliedTradeTerminalData data = building.alliedTradeTerminalData;
		// The tick is capped at the completion tick so the countdown never goes negative. For
		// example, completion 500 and current tick 520 give 0 ticks left.
		int gameTick = Mathf.Min(Game.instance.gameTick, data.completionShipProcessTick);
		// A phase whose completion tick is not after its start tick is drawn as complete.
		float progress = data.completionShipProcessTick > data.startShipProcessTick ? Mathf.Clamp01(data.GetProgress()) : 1f;

		switch (data.shipState)
		{
		case BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalArrivingIn");
			// Remaining ticks are shown as game days with one decimal place.
			shipTimerLbl.text = (data.completionShipProcessTick - gameTick).ToGameDays().ToString("0.0");
			shipDaysLbl.gameObject.SetActive(true);
			break;
		case BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDING:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalLanding");
			shipTimerLbl.text = "";
			shipDaysLbl.gameObject.SetActive(false);
			// The bar is drawn empty rather than full while the ship lands.
			progress = 0f;
			break;
		case BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDED:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalDepartingIn");
			shipTimerLbl.text = (data.completionShipProcessTick - gameTick).ToGameDays().ToString("0.0");
			shipDaysLbl.gameObject.SetActive(true);
			break;
		case BuildingAlliedTradeTerminalData.ShipState.SHIP_DEPARTING:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalDeparting");
			shipTimerLbl.text = "";
			shipDaysLbl.gameObject.SetActive(false);
			progress = 0f;
			break;
		}

		shipTimerBar.rectTransform.sizeDelta = new Vector2(maxWidth * progress, shipTimerBar.rectTransform.sizeDelta.y);
	}

	public override void Close()
	{
		// Rows go back to the pool before closing, so none are left under this panel's holders.
		ClearRows(contributionRows);
		ClearRows(withdrawalRows);

		base.Close();

		// Nulling the building makes the next Init's RemoveListeners skip the old terminal.
		building = null;
	}

	public void ClickAddContributionRule()
	{
		// The side panel receives the terminal data, not the building.
		GameUI.instance.entityInfoPanel2UI.OpenSelectTradeAlliedTerminalContributionRulePanel(building.alliedTradeTerminalData);
	}

	public void ClickAddWithdrawalOrder()
	{
		GameUI.instance.entityInfoPanel2UI.OpenSelectTradeAlliedTerminalWithdrawalRulePanel(building.alliedTradeTerminalData);
	}
}
