/*
 * A draggable panel for picking market items plus one order type and one amount, then recording
 * one add-withdrawal-order command per picked item. It is bound to a terminal's data and
 * subscribes to its withdrawal-order changes, which rebuild the rows; Close and a rebinding Open
 * unsubscribe. The selected set is owned here and re-applied to rows on each rebuild. Type and
 * amount are not reset by Open, so they carry over from the last use of the panel. Refresh
 * rewrites the labels and enables confirm from the current state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelUI : DraggablePanel
{
	private List<EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI> itemRows = new List<EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI>();
	public Transform rowHolder;
	public TextMeshProUGUI itemNameLbl;
	public TextMeshProUGUI currentTypeLbl;
	public TextMeshProUGUI currentAmountLbl;
	public Button confirmBtn;
	private BuildingAlliedTradeTerminalData buildingAlliedTradeTerminalData;
	private int currentAmount = 1;
	private BuildingAlliedTradeTerminalWithdrawalOrder.Type currentType = BuildingAlliedTradeTerminalWithdrawalOrder.Type.RECURRING;
	private HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);
	private StringBuilder nameBld = new StringBuilder();

	public void Open(BuildingAlliedTradeTerminalData buildingAlliedTradeTerminalData)
	{
		// Unsubscribes from any previously bound terminal before binding the new one, so only the
		// current building's changes trigger redraws.
		if (this.buildingAlliedTradeTerminalData != null)
		{
			this.buildingAlliedTradeTerminalData.onWithdrawalOrdersChanged -= BuildingAlliedTradeTerminalData_onWithdrawalOrdersChanged;
			this.buildingAlliedTradeTerminalData = null;
		}
		this.buildingAlliedTradeTerminalData = buildingAlliedTradeTerminalData;
		this.buildingAlliedTradeTerminalData.onWithdrawalOrdersChanged += BuildingAlliedTradeTerminalData_onWithdrawalOrdersChanged;
		selectedItemTypeIdHash.Clear();
		DrawItems();
		Refresh();
		gameObject.SetActive(value: true);
	}

	private void BuildingAlliedTradeTerminalData_onWithdrawalOrdersChanged(BuildingAlliedTradeTerminalWithdrawalOrder obj)
	{
		DrawItems();
	}

	public override void Close()
	{
		if (buildingAlliedTradeTerminalData != null)
		{
			buildingAlliedTradeTerminalData.onWithdrawalOrdersChanged -= BuildingAlliedTradeTerminalData_onWithdrawalOrdersChanged;
			buildingAlliedTradeTerminalData = null;
		}
		gameObject.SetActive(value: false);
	}

	private void ClearItems()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI>();
		itemRows.Clear();
	}

	private void DrawItems()
	{
		// Pooled rows of this type are all reset first, so each redraw starts from an empty
		// holder.
		ClearItems();
		foreach (ItemID alphabeticalItemType in Game.instance.codex.GetAlphabeticalItemTypes())
		{
			// Item types with no market entry get no row.
			if (!Game.instance.marketData.itemDict.TryGetValue(alphabeticalItemType, out var value))
			{
				continue;
			}
			MarketItemInfo.AvailabilityType availabilityType = value.availabilityType;
			// Only items that are buy-sell or buy-only get a row; other availability types are
			// left out of this list.
			if (availabilityType == MarketItemInfo.AvailabilityType.Buy_Sell || availabilityType == MarketItemInfo.AvailabilityType.Buy_Only)
			{
				EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI entityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI>();
				// The row is clickable only when the terminal has no withdrawal order for this
				// item yet.
				entityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI.Init(this, alphabeticalItemType, value.availabilityType, !buildingAlliedTradeTerminalData.HasWithdrawalOrder(alphabeticalItemType));
				if (selectedItemTypeIdHash.Contains(alphabeticalItemType))
				{
					entityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI.SetToggled(isToggled: true);
				}
				entityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI.Activate(rowHolder);
				itemRows.Add(entityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI);
			}
		}
	}

	private void Refresh()
	{
		nameBld.Clear();
		// Names are joined in alphabetical order regardless of click order. An empty selection
		// shows the localized prompt instead.
		foreach (ItemID alphabeticalItemType in Game.instance.codex.GetAlphabeticalItemTypes())
		{
			if (selectedItemTypeIdHash.Contains(alphabeticalItemType))
			{
				if (nameBld.Length != 0)
				{
					nameBld.Append(", ");
				}
				nameBld.Append(alphabeticalItemType.ToName());
			}
		}
		itemNameLbl.text = ((nameBld.Length > 0) ? nameBld.ToString() : "EntityInfoSelectResources".Loc());
		currentTypeLbl.text = Lexicon.GetName(currentType);
		// Here an amount of 0 means any amount and is shown with that localized label in upper
		// case.
		currentAmountLbl.text = ((currentAmount != 0) ? currentAmount.ToString() : "AnyAmount".Loc().ToUpper());
		confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
	}

	private void ChangeAmount(int change)
	{
		// The ONE_OFF check runs after the lower clamp. So under ONE_OFF, 3 - 10 goes first to 0
		// and then to 1.
		currentAmount += change;
		// Amount is clamped to 0..200 (1..200 under ONE_OFF); e.g. 5 minus a shift step of 10
		// gives 0, shown as any amount.
		if (currentAmount < 0)
		{
			currentAmount = 0;
		}
		if (currentType == BuildingAlliedTradeTerminalWithdrawalOrder.Type.ONE_OFF && currentAmount == 0)
		{
			currentAmount = 1;
		}
		if (currentAmount > 200)
		{
			currentAmount = 200;
		}
		Refresh();
	}

	private void ChangeType(int change)
	{
		int maxTypeIndex = 1;
		// With two type values, both steps wrap: 0 - 1 gives 1, and 1 + 1 gives 0.
		int typeIndex = (int)currentType;
		typeIndex += change;
		if (typeIndex < 0)
		{
			typeIndex = maxTypeIndex;
		}
		if (typeIndex > maxTypeIndex)
		{
			typeIndex = 0;
		}
		currentType = (BuildingAlliedTradeTerminalWithdrawalOrder.Type)typeIndex;
		// ONE_OFF with amount 0 is not allowed, so switching to ONE_OFF raises a zero amount to 1.
		if (currentType == BuildingAlliedTradeTerminalWithdrawalOrder.Type.ONE_OFF && currentAmount == 0)
		{
			currentAmount = 1;
		}
		Refresh();
	}

	public void OnRowClicked(EntityInfoSelectAlliedTradeTerminalWithdrawalOrderSidePanelRowUI rowUI)
	{
		// Clicking a row flips its item's membership in the selection and the row's toggle state
		// together, keeping the two in step.
		if (selectedItemTypeIdHash.Contains(rowUI.itemTypeId))
		{
			selectedItemTypeIdHash.Remove(rowUI.itemTypeId);
			rowUI.SetToggled(isToggled: false);
		}
		else
		{
			selectedItemTypeIdHash.Add(rowUI.itemTypeId);
			rowUI.SetToggled(isToggled: true);
		}
		Refresh();
	}

	public void ClickClose()
	{
		Close();
	}

	public void ClickIncType()
	{
		ChangeType(1);
	}

	public void ClickDecType()
	{
		ChangeType(-1);
	}

	public void ClickConfirm()
	{
		foreach (ItemID itemTypeId in selectedItemTypeIdHash)
		{
			// One command is recorded per selected item, all with the same type and amount, for
			// the local player.
			Game.instance.RecordUserCommand(new AddAlliedTradeTerminalWithdrawalOrderUserCommand(buildingAlliedTradeTerminalData.building, currentType, itemTypeId, currentAmount), Player.me);
		}
		// Clearing before DrawItems means the rebuilt rows come back untoggled.
		selectedItemTypeIdHash.Clear();
		DrawItems();
		Refresh();
	}

	public void ClickIncAmount()
	{
		// Shift makes the step 10 instead of 1. ClickDecAmount behaves the same way.
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			ChangeAmount(10);
		}
		else
		{
			ChangeAmount(1);
		}
	}

	public void ClickDecAmount()
	{
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			ChangeAmount(-10);
		}
		else
		{
			ChangeAmount(-1);
		}
	}
}
