/*
 * Shows a trade terminal's ship schedule, the loading progress of the current visit, and editable
 * lists of selling rules, purchase orders and supply rules. Init stores the terminal, picks which
 * sections to show from the scenario's victory conditions, builds the rows and fills the visit
 * panel before opening. Events from the terminal data take one of two paths. Any change to rules,
 * orders or contracts rebuilds every row through Draw, while sales, supplies and ship state
 * changes only go through RefreshVisit, which updates the visit panel and each row that already
 * exists. Rows come from the shared asset pool and are returned by Clear before every rebuild and
 * on Close.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityTradeTerminalOrdersUI : EntitySubInfoUI
{
	[Header("Ship")]
	public Image shipTimerBar;

	public TextMeshProUGUI shipInfoLbl;

	public TextMeshProUGUI shipTimerLbl;

	public TextMeshProUGUI shipDaysLbl;

	/// <summary>
	/// Width in UI units of the ship timer bar at full progress; Refresh scales it by the progress
	/// fraction.
	/// </summary>
	public int maxWidth;

	[Header("This Visit")]
	public GameObject thisVisitGrp;

	public Image visitSalesBar;

	/// <summary>
	/// Width of the visit bar once the allowed number of items for this visit has been loaded.
	/// </summary>
	public int maxVisitBarWidth;

	public TextMeshProUGUI thisVisitCurrentLbl;

	public TextMeshProUGUI thisVisitTotalLbl;

	[Header("Selling")]
	public GameObject sellGrp;

	public TextMeshProUGUI sellDescriptionLbl;

	public Transform sellItemRowHolderTfm;

	public Button addSellingRuleBtn;

	[Header("Purchasing")]
	public GameObject purchaseGrp;

	public TextMeshProUGUI purchaseDescriptionLbl;

	public Transform purchaseItemRowHolderTfm;

	public Button addPurchaseOrderBtn;

	[Header("Supply")]
	public GameObject supplyGrp;

	public Transform supplyItemRowHolderTfm;

	public Button addSupplyRuleBtn;

	private Building tradeTerminal;

	/// <summary>
	/// These four lists hold the rows taken from the pool, one list per row type, so RefreshVisit
	/// can reach them and Clear can drop them after the pool is reset.
	/// </summary>
	private List<EntityTradeTerminalMarketContractsRowUI> marketContractItemEngagementRows = new List<EntityTradeTerminalMarketContractsRowUI>();

	private List<EntityTradeTerminalSellingRulesRowUI> sellingRuleRows = new List<EntityTradeTerminalSellingRulesRowUI>();

	private List<EntityTradeTerminalPurchaseOrdersRowUI> purchaseOrderRows = new List<EntityTradeTerminalPurchaseOrdersRowUI>();

	private List<EntityTradeTerminalSupplyRulesRowUI> supplyRuleRows = new List<EntityTradeTerminalSupplyRulesRowUI>();

	private List<ItemID> allItemTypeIds;

	public void Init(Building tradeTerminal)
	{
		this.tradeTerminal = tradeTerminal;
		allItemTypeIds = Game.instance.codex.GetAlphabeticalItemTypes();
		// A supply-task scenario is one whose victory conditions contain a Fulfil_Supply_Task
		// entry; it shows only the supply section, and any other scenario shows only selling and
		// purchasing.
		bool isSupplyTask = Game.instance.victoryData.victoryConditions.Exists((ScenarioVictoryConditionInfo _cond) => _cond.typeId == ScenarioVictoryID.Fulfil_Supply_Task);
		sellGrp.gameObject.SetActive(!isSupplyTask);
		purchaseGrp.gameObject.SetActive(!isSupplyTask);
		supplyGrp.gameObject.SetActive(isSupplyTask);
		// Draw runs before RefreshVisit so the rows exist when their visit state is refreshed.
		Draw();
		RefreshVisit();
		Open();
	}

	protected override void AddListeners()
	{
		tradeTerminal.tradeTerminalData.onShipStateChanged += TradeTerminalData_onShipStateChanged;
		tradeTerminal.tradeTerminalData.onSellItem += TradeTerminalData_onSellItem;
		tradeTerminal.tradeTerminalData.onSupplyItem += TradeTerminalData_onSupplyItem;
		tradeTerminal.tradeTerminalData.onSellingRulesChanged += TradeTerminalData_onSellingRulesChanged;
		tradeTerminal.tradeTerminalData.onPurchaseOrdersChanged += TradeTerminalData_onPurchaseOrdersChanged;
		tradeTerminal.tradeTerminalData.onEngagedMarketContractsChanged += TradeTerminalData_onEngagedMarketContractsChanged;
		tradeTerminal.tradeTerminalData.onSupplyRulesChanged += TradeTerminalData_onSupplyRulesChanged;
	}

	protected override void RemoveListeners()
	{
		// Close sets tradeTerminal to null, so this guard lets RemoveListeners run when no
		// terminal is held.
		if (tradeTerminal != null)
		{
			tradeTerminal.tradeTerminalData.onShipStateChanged -= TradeTerminalData_onShipStateChanged;
			tradeTerminal.tradeTerminalData.onSellItem -= TradeTerminalData_onSellItem;
			tradeTerminal.tradeTerminalData.onSupplyItem -= TradeTerminalData_onSupplyItem;
			tradeTerminal.tradeTerminalData.onSellingRulesChanged -= TradeTerminalData_onSellingRulesChanged;
			tradeTerminal.tradeTerminalData.onPurchaseOrdersChanged -= TradeTerminalData_onPurchaseOrdersChanged;
			tradeTerminal.tradeTerminalData.onEngagedMarketContractsChanged -= TradeTerminalData_onEngagedMarketContractsChanged;
			tradeTerminal.tradeTerminalData.onSupplyRulesChanged -= TradeTerminalData_onSupplyRulesChanged;
		}
	}

	/// <summary>
	/// Changes to rules, orders or contracts alter which rows exist, so these handlers rebuild all
	/// of them rather than patching one row.
	/// </summary>
	private void TradeTerminalData_onPurchaseOrdersChanged(BuildingTradeTerminalPurchaseOrder obj)
	{
		Draw();
	}

	private void TradeTerminalData_onSellingRulesChanged(BuildingTradeTerminalSellingRule obj)
	{
		Draw();
	}

	private void TradeTerminalData_onSupplyRulesChanged(BuildingTradeTerminalSupplyRule obj)
	{
		Draw();
	}

	private void TradeTerminalData_onEngagedMarketContractsChanged()
	{
		Draw();
	}

	/// <summary>
	/// Sales, supplies and ship state only change counts and visibility, so the rows are kept and
	/// only refreshed.
	/// </summary>
	private void TradeTerminalData_onSellItem(ItemID obj)
	{
		RefreshVisit();
	}

	private void TradeTerminalData_onSupplyItem(ItemID obj)
	{
		RefreshVisit();
	}

	private void TradeTerminalData_onShipStateChanged()
	{
		RefreshVisit();
	}

	/// <summary>
	/// Resets every pooled item of each row type in the pool manager, then forgets the references;
	/// the lists must be cleared as well, or RefreshVisit would still reach rows that went back to
	/// the pool.
	/// </summary>
	private void Clear()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityTradeTerminalSellingRulesRowUI>();
		sellingRuleRows.Clear();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityTradeTerminalPurchaseOrdersRowUI>();
		purchaseOrderRows.Clear();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityTradeTerminalMarketContractsRowUI>();
		marketContractItemEngagementRows.Clear();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityTradeTerminalSupplyRulesRowUI>();
		supplyRuleRows.Clear();
	}

	/// <summary>
	/// Rebuilds all three lists from the terminal data, one pooled row per entry and in the data's
	/// order, whether or not the section is visible.
	/// </summary>
	private void Draw()
	{
		Clear();
		List<BuildingTradeTerminalSellingRule> sellingRules = tradeTerminal.tradeTerminalData.sellingRules;
		int i = sellingRules.Count;
		for (int j = 0; j < i; j++)
		{
			EntityTradeTerminalSellingRulesRowUI entityTradeTerminalSellingRulesRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityTradeTerminalSellingRulesRowUI>();
			// Init runs first so the row holds its rule before activation; the row's Activate
			// override reads that rule to subscribe.
			entityTradeTerminalSellingRulesRowUI.Init(tradeTerminal, sellingRules[j]);
			entityTradeTerminalSellingRulesRowUI.Activate(sellItemRowHolderTfm, true);
			sellingRuleRows.Add(entityTradeTerminalSellingRulesRowUI);
		}
		// Moving the add button to the last sibling keeps it below the rows that were just
		// parented under the same holder.
		addSellingRuleBtn.transform.SetAsLastSibling();
		List<BuildingTradeTerminalPurchaseOrder> purchaseOrders = tradeTerminal.tradeTerminalData.purchaseOrders;
		i = purchaseOrders.Count;
		for (int k = 0; k < i; k++)
		{
			EntityTradeTerminalPurchaseOrdersRowUI entityTradeTerminalPurchaseOrdersRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityTradeTerminalPurchaseOrdersRowUI>();
			entityTradeTerminalPurchaseOrdersRowUI.Init(tradeTerminal, purchaseOrders[k]);
			entityTradeTerminalPurchaseOrdersRowUI.Activate(purchaseItemRowHolderTfm, true);
			purchaseOrderRows.Add(entityTradeTerminalPurchaseOrdersRowUI);
		}
		addPurchaseOrderBtn.transform.SetAsLastSibling();
		foreach (BuildingTradeTerminalSupplyRule supplyRule in tradeTerminal.tradeTerminalData.supplyRules)
		{
			EntityTradeTerminalSupplyRulesRowUI entityTradeTerminalSupplyRulesRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityTradeTerminalSupplyRulesRowUI>();
			entityTradeTerminalSupplyRulesRowUI.Init(tradeTerminal, supplyRule);
			entityTradeTerminalSupplyRulesRowUI.Activate(supplyItemRowHolderTfm, true);
			supplyRuleRows.Add(entityTradeTerminalSupplyRulesRowUI);
		}
		addSupplyRuleBtn.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Fills the ship panel from the tick window between the start and the completion of the
	/// current ship process. Example: start 100, completion 200 and game tick 150 give progress 1 -
	/// 50/100 = 0.5, so the bar is half of maxWidth and 50 ticks are shown as game days.
	/// </summary>
	public override void Refresh()
	{
		int gameTick = Game.instance.gameTick;
		int completionTick = tradeTerminal.tradeTerminalData.completionShipProcessTick;
		float progress = 1f;
		if (gameTick < completionTick)
		{
			progress = 1f - (completionTick - gameTick) / (float)(completionTick - tradeTerminal.tradeTerminalData.startShipProcessTick);
		}
		else
		{
			// Once the completion tick is reached, progress stays 1 and the tick is clamped, so
			// the remaining time reads 0.0 instead of going negative.
			gameTick = completionTick;
		}
		switch (tradeTerminal.tradeTerminalData.shipState)
		{
		case BuildingTradeTerminalData.ShipState.WAITING_FOR_SHIP:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalArrivingIn");
			shipTimerLbl.text = (completionTick - gameTick).ToGameDays().ToString("0.0");
			shipDaysLbl.gameObject.SetActive(true);
			break;
		// Landing and departing have no countdown, so the timer text and days label are hidden and
		// the bar is emptied.
		case BuildingTradeTerminalData.ShipState.SHIP_LANDING:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalLanding");
			shipTimerLbl.text = "";
			shipDaysLbl.gameObject.SetActive(false);
			progress = 0f;
			break;
		case BuildingTradeTerminalData.ShipState.SHIP_LANDED:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalDepartingIn");
			shipTimerLbl.text = (completionTick - gameTick).ToGameDays().ToString("0.0");
			shipDaysLbl.gameObject.SetActive(true);
			break;
		case BuildingTradeTerminalData.ShipState.SHIP_DEPARTING:
			shipInfoLbl.text = LocalizationManager.GetTranslation("TradeTerminalDeparting");
			shipTimerLbl.text = "";
			shipDaysLbl.gameObject.SetActive(false);
			progress = 0f;
			break;
		}
		// Only the width changes; the bar's height is kept from its current size.
		shipTimerBar.rectTransform.sizeDelta = new Vector2(maxWidth * progress, shipTimerBar.rectTransform.sizeDelta.y);
	}

	private void RefreshVisit()
	{
		// The visit panel shows while the ship is landed and also while it departs, so the final
		// counts stay visible during departure.
		bool isShipVisiting = tradeTerminal.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDED || tradeTerminal.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_DEPARTING;
		thisVisitGrp.SetActive(isShipVisiting);
		if (isShipVisiting)
		{
			thisVisitCurrentLbl.text = tradeTerminal.tradeTerminalData.itemsLoadedThisVisit.ToString();
			thisVisitTotalLbl.text = tradeTerminal.tradeTerminalData.maxItemsLoadedThisVisit.ToString();
			// The bar width is the fraction of the allowed items loaded so far. Example: 30 loaded
			// of 120 gives 0.25, a quarter of maxVisitBarWidth.
			visitSalesBar.rectTransform.sizeDelta = new Vector2(maxVisitBarWidth * (tradeTerminal.tradeTerminalData.itemsLoadedThisVisit / (float)tradeTerminal.tradeTerminalData.maxItemsLoadedThisVisit), visitSalesBar.rectTransform.sizeDelta.y);
		}
		// Each row sets its own visit group, showing it only while SHIP_LANDED, so during
		// departure the panel's group is visible while the row groups are hidden.
		int rowIndex = sellingRuleRows.Count;
		while (rowIndex-- > 0)
		{
			sellingRuleRows[rowIndex].RefreshVisit();
		}
		rowIndex = purchaseOrderRows.Count;
		while (rowIndex-- > 0)
		{
			purchaseOrderRows[rowIndex].RefreshVisit();
		}
		rowIndex = marketContractItemEngagementRows.Count;
		while (rowIndex-- > 0)
		{
			marketContractItemEngagementRows[rowIndex].RefreshVisit();
		}
		rowIndex = supplyRuleRows.Count;
		while (rowIndex-- > 0)
		{
			supplyRuleRows[rowIndex].RefreshVisit();
		}
	}

	public override void Close()
	{
		// Rows go back to the pool before base.Close, and the terminal reference is dropped last.
		Clear();
		base.Close();
		tradeTerminal = null;
	}

	private void OnAddSellingRule()
	{
		// The add actions only open a selection panel on the second entity info panel, passing the
		// terminal data; nothing is added here.
		GameUI.instance.entityInfoPanel2UI.OpenSelectTradeTerminalSellingRulePanel(tradeTerminal.tradeTerminalData);
	}

	private void OnAddPurchaseOrder()
	{
		GameUI.instance.entityInfoPanel2UI.OpenSelectTradeTerminalPurchaseOrderPanel(tradeTerminal.tradeTerminalData);
	}

	private void OnEngageMarketContract()
	{
		GameUI.instance.entityInfoPanel2UI.OpenSelectTradeTerminalSupplyRulePanel(tradeTerminal.tradeTerminalData);
	}

	/// <summary>
	/// Public click entry points, each forwarding to the matching private opener.
	/// </summary>
	public void ClickAddSellRule()
	{
		OnAddSellingRule();
	}

	public void ClickAddPurchaseOrder()
	{
		OnAddPurchaseOrder();
	}

	public void ClickEngageMarketContract()
	{
		OnEngageMarketContract();
	}
}
