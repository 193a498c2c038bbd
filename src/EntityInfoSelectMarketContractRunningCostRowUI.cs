using TMPro;
using UnityEngine.UI;

/// <summary>
/// One good a market contract asks for: its icon and how much is delivered of the total. Clicking
/// the row engages the contract for that good at the trade terminal.
/// </summary>
public class EntityInfoSelectMarketContractRunningCostRowUI : AssetPoolItem
{
	public Image iconImg;
	public TextMeshProUGUI currentLbl;
	public TextMeshProUGUI totalLbl;
	public Button mainBtn;

	public MarketContract marketContract { get; private set; }
	public RunningCost runningCost { get; private set; }

	private EntityInfoSelectMarketContractSidePanelUI sidePanelUI;
	private Building tradeTerminal;

	public void Init(EntityInfoSelectMarketContractSidePanelUI sidePanelUI, Building tradeTerminal, MarketContract marketContract, RunningCost runningCost)
	{
		this.sidePanelUI = sidePanelUI;
		this.tradeTerminal = tradeTerminal;
		this.marketContract = marketContract;
		this.runningCost = runningCost;

		iconImg.sprite = IconManager.instance.GetSpriteIcon(runningCost.cost.itemTypeId);
		totalLbl.text = runningCost.cost.quantity.ToString();
		Refresh();
	}

	public void Refresh()
	{
		if (runningCost == null)
		{
			return;
		}

		currentLbl.text = runningCost.currentAmount.ToString();
		// A good already fully delivered cannot be engaged.
		mainBtn.interactable = runningCost.amountNeeded > 0;
	}

	public override void Deactivate()
	{
		sidePanelUI = null;
		tradeTerminal = null;
		marketContract = null;
		runningCost = null;
		base.Deactivate();
	}

	public void Click()
	{
		if (sidePanelUI != null)
		{
			sidePanelUI.OnRowClicked(this);
		}
	}
}
