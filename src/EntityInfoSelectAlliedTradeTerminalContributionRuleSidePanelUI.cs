/*
 * A draggable panel for picking several item types plus one rule type and one amount, then
 * recording one add-contribution-rule command per picked item. Open binds the panel to a
 * terminal's data and subscribes to its contribution-rule changes, so every change rebuilds the
 * rows. Close and any rebinding unsubscribe. The selected set lives here, not in the rows. Each
 * rebuild re-toggles rows from that set, so a selection survives redraws. Every selection, type or
 * amount change ends in Refresh, which rewrites the labels and the confirm button state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelUI : DraggablePanel
{
	private List<EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI> itemRows = new List<EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI>();
	public Transform rowHolder;
	public TextMeshProUGUI itemNameLbl;
	public TextMeshProUGUI currentTypeLbl;
	public TextMeshProUGUI currentAmountLbl;
	public Button confirmBtn;
	private BuildingAlliedTradeTerminalData buildingAlliedTradeTerminalData;
	private BuildingAlliedTradeTerminalContributionRule.Type currentType = BuildingAlliedTradeTerminalContributionRule.Type.RECURRING;
	private int currentAmount = 1;
	private HashSet<ItemID> selectedItemTypeIdHash = new HashSet<ItemID>(ItemIDComparer.instance);
	private StringBuilder nameBld = new StringBuilder();

	public void Open(BuildingAlliedTradeTerminalData buildingAlliedTradeTerminalData)
	{
		// Detaches from the previously bound terminal first, so repeated opens do not leave a
		// stale handler redrawing for another building.
		if (this.buildingAlliedTradeTerminalData != null)
		{
			this.buildingAlliedTradeTerminalData.onContributionRulesChanged -= BuildingAlliedTradeTerminalData_onContributionRulesChanged;
		}
		this.buildingAlliedTradeTerminalData = buildingAlliedTradeTerminalData;
		buildingAlliedTradeTerminalData.onContributionRulesChanged += BuildingAlliedTradeTerminalData_onContributionRulesChanged;
		selectedItemTypeIdHash.Clear();
		DrawItems();
		// ChangeType(0) keeps the current type but runs the amount normalisation and the label
		// refresh, so the panel shows consistent values on open.
		ChangeType(0);
		gameObject.SetActive(value: true);
	}

	private void BuildingAlliedTradeTerminalData_onWithdrawalOrdersChanged(BuildingAlliedTradeTerminalWithdrawalOrder obj)
	{
		DrawItems();
	}

	private void BuildingAlliedTradeTerminalData_onContributionRulesChanged(BuildingAlliedTradeTerminalContributionRule obj)
	{
		DrawItems();
	}

	public override void Close()
	{
		if (buildingAlliedTradeTerminalData != null)
		{
			buildingAlliedTradeTerminalData.onContributionRulesChanged -= BuildingAlliedTradeTerminalData_onContributionRulesChanged;
			buildingAlliedTradeTerminalData = null;
		}
		gameObject.SetActive(value: false);
	}

	private void ClearItems()
	{
		// Returns every pooled row of this type to the pool before the list is emptied, so rows
		// are reused rather than stacked on each redraw.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI>();
		itemRows.Clear();
	}

	private void DrawItems()
	{
		ClearItems();
		// One row per item type, in the codex's alphabetical order. A row is clickable only if the
		// terminal has no contribution rule for that item yet.
		foreach (ItemID alphabeticalItemType in Game.instance.codex.GetAlphabeticalItemTypes())
		{
			EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI entityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI>();
			entityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI.Init(this, alphabeticalItemType, !buildingAlliedTradeTerminalData.HasContributionRule(alphabeticalItemType));
			if (selectedItemTypeIdHash.Contains(alphabeticalItemType))
			{
				entityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI.SetToggled(isToggled: true);
			}
			entityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI.Activate(rowHolder);
			itemRows.Add(entityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI);
		}
	}

	private void Refresh()
	{
		nameBld.Clear();
		// Walking the alphabetical list, instead of the hash set, keeps the joined names in a
		// stable order. For example, picking B and then A still shows "A, B".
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
		// An amount of 0 is shown as the localized maximum label in upper case, not as a number.
		currentAmountLbl.text = ((currentAmount != 0) ? currentAmount.ToString() : "MaximumShort".Loc().ToUpper());
		// Confirm is possible only while at least one item is selected.
		confirmBtn.interactable = selectedItemTypeIdHash.Count > 0;
	}

	private void ChangeAmount(int change)
	{
		currentAmount += change;
		int minAmount = 1;
		if (currentAmount < minAmount)
		{
			currentAmount = minAmount;
		}
		if (currentAmount > 999)
		{
			currentAmount = 999;
		}
		Refresh();
	}

	private void ChangeType(int change)
	{
		int maxTypeIndex = 1;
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
		currentType = (BuildingAlliedTradeTerminalContributionRule.Type)typeIndex;
		if (currentType == BuildingAlliedTradeTerminalContributionRule.Type.ONE_OFF && currentAmount == 0)
		{
			currentAmount = 1;
		}
		// ChangeAmount(0) re-applies the 1..999 clamp and refreshes without changing a valid
		// amount.
		ChangeAmount(0);
		Refresh();
	}

	public void OnRowClicked(EntityInfoSelectAlliedTradeTerminalContributionRuleSidePanelRowUI rowUI)
	{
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
		// Every selected item gets its own command, each with the same type and amount, recorded
		// for the local player.
		foreach (ItemID itemTypeId in selectedItemTypeIdHash)
		{
			Game.instance.RecordUserCommand(new AddAlliedTradeTerminalContributionRuleUserCommand(buildingAlliedTradeTerminalData.building, currentType, itemTypeId, currentAmount), Player.me);
		}
		// The selection is emptied before the redraw, so the rebuilt rows all start untoggled.
		selectedItemTypeIdHash.Clear();
		DrawItems();
		Refresh();
	}

	public void ClickIncAmount()
	{
		// Holding either Shift key makes each click step by 10 instead of 1. The same holds in
		// ClickDecAmount.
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
