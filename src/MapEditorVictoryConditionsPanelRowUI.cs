/*
 * One map-editor row per scenario victory condition. Refresh hides every type-specific group, then
 * shows and fills only the one that matches the condition's typeId, casting the info to the
 * subtype that type uses. Click and edit handlers change the ScenarioVictoryConditionInfo in place
 * and then redraw through Refresh. A supply-task condition gets one pooled child row per item
 * stack; the child rows are rebuilt on every Refresh and handed back to the pool in Deactivate.
 * Removing the whole condition is left to whoever subscribes to onRemove.
 */
using System;
using System.Collections.Generic;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapEditorVictoryConditionsPanelRowUI : AssetPoolItem
{
	public Image iconImg;
	public TextMeshProUGUI nameLbl;
	[Header("General")]
	public Toggle tickLimitTgl;
	public TMP_InputField tickLimitIpt;
	public Sprite dropdownSpr;

	[Header("Domination")]
	public GameObject dominationGrp;
	public TextMeshProUGUI dominationDescriptionLbl;

	[Header("Cash Money")]
	public GameObject cashMoneyGrp;
	public GameObject cashMoneyMainGrp;
	public GameObject cashMoneyEditingGrp;
	public TextMeshProUGUI cashMoneyMainLbl;
	public TMP_InputField cashMoneyAmountIpt;
	/// <summary>
	/// Chooses between the display group and the input group. It lives outside the condition so a
	/// Refresh keeps the mode, and Deactivate resets it so a reused row starts in display mode.
	/// </summary>
	bool isCashMoneyEditing = false;

	[Header("Construct Building")]
	public GameObject constructBuildingGrp;
	public TextMeshProUGUI constructBuildingAmountLbl;
	public TextMeshProUGUI constructBuildingAgeLbl;
	public TextMeshProUGUI constructBuildingTypeLbl;
	public Button constructBuildingIncreaseAmountBtn;
	public Button constructBuildingDecreaseAmountBtn;

	/// <summary>
	/// Clamp range for the building count; Refresh also uses it to disable the step buttons.
	/// </summary>
	int MIN_CONSTRUCT_BUILDING_AMOUNT = 1;
	int MAX_CONSTRUCT_BUILDING_AMOUNT = 100;

	[Header("Researched Tech")]
	public GameObject researchedTechGrp;
	public TextMeshProUGUI researchedTechDescriptionLbl;

	[Header("Trader Reputation")]
	public GameObject traderReputationGrp;
	public TextMeshProUGUI traderReputationDescriptionLbl;

	[Header("Hold Entity")]
	public GameObject holdEntityGrp;
	public TextMeshProUGUI holdEntityAmountLbl;
	public TextMeshProUGUI holdEntityTypeLbl;
	public Button holdEntityIncreaseAmountBtn;
	public Button holdEntityDecreaseAmountBtn;

	/// <summary>
	/// Clamp range for the held entity count, used the same way.
	/// </summary>
	int MIN_HOLD_ENTITY_AMOUNT = 1;
	int MAX_HOLD_ENTITY_AMOUNT = 2000;

	[Header("Recover Crashed Colony Ship")]
	public GameObject recoverCrashedColonyShipGrp;
	public TextMeshProUGUI recoverCrashedColonyShipDescriptionLbl;
	public GameObject recoverCrashedColonyShipNoShipGrp;

	[Header("Fulfil Supply Task")]
	public GameObject fulfilSupplyTaskGrp;
	public Transform fulfilSupplyTaskRowHolderTfm;
	/// <summary>
	/// Child rows taken from the pool, kept so that ClearRows can hand each one back.
	/// </summary>
	List<MapEditorVictoryConditionsPanelFulfilSupplyTaskRowUI> fulfilSupplyTaskRowUIs = new List<MapEditorVictoryConditionsPanelFulfilSupplyTaskRowUI>();

	ScenarioVictoryConditionInfo victoryConditionInfo;

	public event Action<ScenarioVictoryConditionInfo> onRemove;

	bool isDebugOpen;
	bool isRefreshing;

	public void Init(ScenarioVictoryConditionInfo victoryConditionInfo)
	{
		this.victoryConditionInfo = victoryConditionInfo;
		Refresh();
	}

	public override void Deactivate()
	{
		// Child rows go back to the pool before base.Deactivate, so a pooled parent holds no rows
		// while idle.
		onRemove = null;
		victoryConditionInfo = null;

		isCashMoneyEditing = false;

		ClearRows();

		base.Deactivate();
	}

	void DevTools_onToggled(bool isOn)
	{
		Refresh();
	}

	void ClearRows()
	{
		// The post-decrement walks the list backwards: with Count 3 the test sees 3, 2, 1 and the
		// body uses indices 2, 1, 0.
		for (int i = fulfilSupplyTaskRowUIs.Count; i-- > 0;)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(fulfilSupplyTaskRowUIs[i]);
		}
		fulfilSupplyTaskRowUIs.Clear();
	}

	public void Refresh()
	{
		isRefreshing = true;

		// Refresh rebuilds the child rows each time, so old rows must go first or every redraw
		// would add a second set.
		ClearRows();

		// Hiding all groups first means a reused row shows nothing stale from its last condition,
		// and a typeId with no case below shows no group.
		dominationGrp.SetActive(false);
		cashMoneyGrp.SetActive(false);
		constructBuildingGrp.SetActive(false);
		researchedTechGrp.SetActive(false);
		traderReputationGrp.SetActive(false);
		holdEntityGrp.SetActive(false);
		recoverCrashedColonyShipGrp.SetActive(false);
		fulfilSupplyTaskGrp.SetActive(false);

		this.iconImg.sprite = IconManager.instance.GetSpriteIcon(victoryConditionInfo.typeId);
		this.nameLbl.text = Lexicon.GetName(victoryConditionInfo.typeId);
		// Any limit of 0 or less turns the toggle off and hides the field, although the field text
		// still holds the value, such as "-1".
		tickLimitIpt.text = victoryConditionInfo.timeLimitTicks.ToString();
		tickLimitTgl.isOn = victoryConditionInfo.timeLimitTicks > 0;
		tickLimitIpt.gameObject.SetActive(victoryConditionInfo.timeLimitTicks > 0);

		switch (victoryConditionInfo.typeId)
		{
			case ScenarioVictoryID.Domination:
				dominationGrp.SetActive(true);
				this.dominationDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
				break;
			case ScenarioVictoryID.Cash_Money_Balance:
				cashMoneyGrp.SetActive(true);
				cashMoneyMainGrp.SetActive(!isCashMoneyEditing);
				cashMoneyEditingGrp.SetActive(isCashMoneyEditing);
				// Each case casts with as, so typeId must match the info's runtime subclass; a
				// mismatch yields null and the next member access throws.
				this.cashMoneyMainLbl.text = (victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount.ToCashMoneyDisplay();
				break;
			case ScenarioVictoryID.Construct_Building:
				constructBuildingGrp.SetActive(true);
				ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo = victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo;
				this.constructBuildingAmountLbl.text = constructBuildingsInfo.amount.ToString();
				constructBuildingDecreaseAmountBtn.interactable = constructBuildingsInfo.amount > MIN_CONSTRUCT_BUILDING_AMOUNT;
				constructBuildingIncreaseAmountBtn.interactable = constructBuildingsInfo.amount < MAX_CONSTRUCT_BUILDING_AMOUNT;
				// The age label is hidden for Age._NONE, though its text is still set.
				constructBuildingAgeLbl.gameObject.SetActive(constructBuildingsInfo.buildingAge != Age._NONE);
				constructBuildingAgeLbl.text = ReusableData.FormatString("({0})", constructBuildingsInfo.buildingAge.ToName());
				constructBuildingTypeLbl.text = constructBuildingsInfo.buildingTypeId.ToName();
				break;
			case ScenarioVictoryID.Researched_Tech:
				researchedTechGrp.SetActive(true);
				this.researchedTechDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
				break;
			case ScenarioVictoryID.Trader_Reputation:
				traderReputationGrp.SetActive(true);
				this.traderReputationDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
				break;
			case ScenarioVictoryID.Hold_Entity_In_Territory:
				holdEntityGrp.SetActive(true);
				ScenarioVictoryHoldEntityInTerritoryInfo holdEntityInTerritoryInfo = victoryConditionInfo as ScenarioVictoryHoldEntityInTerritoryInfo;
				this.holdEntityAmountLbl.text = holdEntityInTerritoryInfo.amount.ToString();
				holdEntityDecreaseAmountBtn.interactable = holdEntityInTerritoryInfo.amount > MIN_HOLD_ENTITY_AMOUNT;
				holdEntityIncreaseAmountBtn.interactable = holdEntityInTerritoryInfo.amount < MAX_HOLD_ENTITY_AMOUNT;
				// "-" stays for any entity type other than flora and utility.
				this.holdEntityTypeLbl.text = "-";
				switch (holdEntityInTerritoryInfo.entityType)
				{
					case EntityInfo.Type.FLORA:
						// entityTypeId is a plain int, read as the ID enum of whichever entity
						// type was picked.
						this.holdEntityTypeLbl.text = ((FloraID)holdEntityInTerritoryInfo.entityTypeId).ToName();
						break;
					case EntityInfo.Type.UTILITY:
						this.holdEntityTypeLbl.text = ((UtilityID)holdEntityInTerritoryInfo.entityTypeId).ToName();
						break;
				}
				break;
			case ScenarioVictoryID.Recover_Crashed_Colony_Ship:
				recoverCrashedColonyShipGrp.SetActive(true);
				this.recoverCrashedColonyShipDescriptionLbl.text = Lexicon.GetDescription(victoryConditionInfo.typeId);
				// Scans every flora in the game, and the no-ship group appears only when none is a
				// crashed colony ship.
				bool hasCrashedColonyShip = Game.instance.GetFlora().Exists((Flora f) => { return f.typeId == FloraID.Crashed_Colony_Ship; });
				recoverCrashedColonyShipNoShipGrp.gameObject.SetActive(!hasCrashedColonyShip);
				break;
			case ScenarioVictoryID.Fulfil_Supply_Task:
				fulfilSupplyTaskGrp.SetActive(true);
				ScenarioVictoryFulfilSupplyTaskInfo fulfilSupplyTaskRowInfo = victoryConditionInfo as ScenarioVictoryFulfilSupplyTaskInfo;

				foreach (ItemStack itemStack in fulfilSupplyTaskRowInfo.itemStacks)
				{
					MapEditorVictoryConditionsPanelFulfilSupplyTaskRowUI fulfilSupplyTaskRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorVictoryConditionsPanelFulfilSupplyTaskRowUI>();
					// Remove is offered only while more than one stack exists, so the last one
					// can't be removed from its row.
					fulfilSupplyTaskRowUI.Init((fulfilSupplyTaskRowInfo.itemStacks.Count > 1), itemStack);
					fulfilSupplyTaskRowUI.Activate(fulfilSupplyTaskRowHolderTfm);
					fulfilSupplyTaskRowUI.onRemove += FulFilSupplyTaskRowUIOnonRemove;
					fulfilSupplyTaskRowUIs.Add(fulfilSupplyTaskRowUI);
				}

				break;
		}

		isRefreshing = false;
	}

	/// <summary>
	/// Removes the first stack equal to the one reported; the Refresh that follows rebuilds every
	/// child row from the shortened list.
	/// </summary>
	void FulFilSupplyTaskRowUIOnonRemove(ItemStack removeItemStack)
	{
		(victoryConditionInfo as ScenarioVictoryFulfilSupplyTaskInfo).itemStacks.Remove(removeItemStack);
		Refresh();
	}

	public void ClickRemove()
	{
		if (onRemove != null)
		{
			onRemove(victoryConditionInfo);
		}
	}

	public void OnTickLimitToggleChanged(bool isOn)
	{
		// Turning the limit off stores -1; turning it on takes the typed text, and text that is
		// not a whole number leaves the stored limit unchanged.
		int ticks;
		if (!isOn)
		{
			this.victoryConditionInfo.timeLimitTicks = -1;
		}
		else if (int.TryParse(tickLimitIpt.text, out ticks))
		{
			this.victoryConditionInfo.timeLimitTicks = ticks;
		}
		// The input's visibility follows the toggle even when the typed text could not be parsed.
		tickLimitIpt.gameObject.SetActive(isOn);
	}

	public void ToggleEditCashMoney()
	{
		// Only the two cash groups flip here; no full Refresh runs.
		isCashMoneyEditing = !isCashMoneyEditing;
		cashMoneyMainGrp.SetActive(!isCashMoneyEditing);
		cashMoneyEditingGrp.SetActive(isCashMoneyEditing);

		if (isCashMoneyEditing)
		{
			cashMoneyAmountIpt.text = (victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount.ToCashMoneyDisplay();
			// Focusing the field lets the user type at once.
			EventSystem.current.SetSelectedGameObject(cashMoneyAmountIpt.gameObject);
		}
	}

	/// <summary>
	/// Text that is not an int leaves the limit as it was; 0 or a negative value is stored as
	/// typed, and the next Refresh then shows the toggle off.
	/// </summary>
	public void OnEndEditTickLimit(string val)
	{
		int ticks = 0;
		if (int.TryParse(val, out ticks))
		{
			this.victoryConditionInfo.timeLimitTicks = ticks;
		}
	}
	public void OnEndEditEnergyGenerationMultiplier(string val)
	{
		// float.TryParse with no format arguments reads the text with the current culture's
		// decimal separator.
		if (float.TryParse(val, out float multiplier))
		{
			this.victoryConditionInfo.energyGenerationMultipler = multiplier;
		}
	}

	public void ClickEditCashMoneyAmount()
	{
		ToggleEditCashMoney();
	}

	/// <summary>
	/// The mode is still "editing" during the Refresh on success, so that Refresh keeps the input
	/// group; the toggle after it always returns to display mode, and on bad input it does so
	/// without storing anything.
	/// </summary>
	public void OnEndEditCashMoneyAmount(string val)
	{
		int amount = 0;
		if (int.TryParse(val, out amount))
		{
			(victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount = amount;
			Refresh();
		}

		ToggleEditCashMoney();
	}

	/// <summary>
	/// Step is 100, or 1000 with Shift; no bounds apply, so the down button can take the target
	/// below zero.
	/// </summary>
	public void ClickChangeCashMoneyAmountUp()
	{
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			(victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount += 1000;
		}
		else
		{
			(victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount += 100;
		}

		Refresh();
	}

	public void ClickChangeCashMoneyAmountDown()
	{
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			(victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount -= 1000;
		}
		else
		{
			(victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo).targetAmount -= 100;
		}

		Refresh();
	}

	public void ClickChangeConstructBuildingAmountDown()
	{
		ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo = victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo;
		// Decrement, then clamp to the minimum; the increase handler below mirrors this against
		// the maximum.
		constructBuildingsInfo.amount--;
		if (constructBuildingsInfo.amount < MIN_CONSTRUCT_BUILDING_AMOUNT) { constructBuildingsInfo.amount = MIN_CONSTRUCT_BUILDING_AMOUNT; }
		Refresh();
	}
	public void ClickChangeConstructBuildingAmountUp()
	{
		ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo = victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo;
		constructBuildingsInfo.amount++;
		if (constructBuildingsInfo.amount > MAX_CONSTRUCT_BUILDING_AMOUNT) { constructBuildingsInfo.amount = MAX_CONSTRUCT_BUILDING_AMOUNT; }
		Refresh();
	}

	public void ClickChangeBuilding()
	{
		// The static field publishes the condition being edited while the building picker is open;
		// closeFunc redraws the row and then clears the field.
		EditVictoryConditionWindow.scenarioVictoryConditionInfo = victoryConditionInfo;
		WindowManager.instance.OpenWindow<SelectBuildingTypeWindow>(new SelectBuildingTypeWindowParams
		{
			constructBuildingsInfo = (victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo),
			closeFunc = () =>
			{
				Refresh();
				EditVictoryConditionWindow.scenarioVictoryConditionInfo = null;
			}
		});
	}

	public void ClickChangeResearchTech()
	{
	}

	public void ClickChangeHoldEntityAmountDown()
	{
		ScenarioVictoryHoldEntityInTerritoryInfo holdEntityInTerritoryInfo = victoryConditionInfo as ScenarioVictoryHoldEntityInTerritoryInfo;
		holdEntityInTerritoryInfo.amount--;
		if (holdEntityInTerritoryInfo.amount < MIN_HOLD_ENTITY_AMOUNT) { holdEntityInTerritoryInfo.amount = MIN_HOLD_ENTITY_AMOUNT; }
		Refresh();
	}
	public void ClickChangeHoldEntityAmountUp()
	{
		ScenarioVictoryHoldEntityInTerritoryInfo holdEntityInTerritoryInfo = victoryConditionInfo as ScenarioVictoryHoldEntityInTerritoryInfo;
		holdEntityInTerritoryInfo.amount++;
		if (holdEntityInTerritoryInfo.amount > MAX_HOLD_ENTITY_AMOUNT) { holdEntityInTerritoryInfo.amount = MAX_HOLD_ENTITY_AMOUNT; }
		Refresh();
	}

	public void ClickSelectHoldEntity()
	{
		// The picker sets the type and the id together; Refresh then reads the id as a FloraID or
		// a UtilityID according to the type.
		WindowManager.instance.OpenWindow<SelectEntityTypeWindow>(new SelectEntityTypeWindowParams
		{
			onConfirm = (EntityInfo.Type entityType, int entityTypeId) =>
			{
				(victoryConditionInfo as ScenarioVictoryHoldEntityInTerritoryInfo).entityType = entityType;
				(victoryConditionInfo as ScenarioVictoryHoldEntityInTerritoryInfo).entityTypeId = entityTypeId;
				Refresh();
			},
		});
	}

	/// <summary>
	/// A new stack starts as 100 GOLD. Once a second stack exists, the rebuilt child rows all show
	/// remove buttons.
	/// </summary>
	public void ClickAddFulfilSupplyTaskItemStack()
	{
		(victoryConditionInfo as ScenarioVictoryFulfilSupplyTaskInfo).itemStacks.Add(new ItemStack
		{
			itemTypeId = ItemID.GOLD,
			quantity = 100
		});
		Refresh();
	}
}
