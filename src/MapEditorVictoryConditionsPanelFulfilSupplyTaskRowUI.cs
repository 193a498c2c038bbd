/*
 * Edits one item stack of a supply-task victory condition: shows the item's icon, name and
 * quantity, steps the quantity between the two bounds below and lets a resource picker swap the
 * item type. Every change is written straight into the ItemStack passed to Init, so the owner sees
 * it with no copy-back. Removal is only reported through onRemove, and the subscriber changes the
 * list. Init must run before Refresh or any click, since all of them read itemStack.
 */
using System;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorVictoryConditionsPanelFulfilSupplyTaskRowUI : AssetPoolItem
{
	public Image iconImg;
	public TextMeshProUGUI nameLbl;
	public Button removeBtn;
	[Header("Fulfil Supply Task")]
	public TextMeshProUGUI fulfilSupplyTaskAmountLbl;
	public Button fulfilSupplyTaskIncreaseAmountBtn;
	public Button fulfilSupplyTaskDecreaseAmountBtn;

	/// <summary>
	/// Bounds that both the clamping in the click handlers and the button enabling in Refresh use.
	/// </summary>
	int MIN_FULFIL_SUPPLY_TASK_AMOUNT = 1;
	int MAX_FULFIL_SUPPLY_TASK_AMOUNT = 10000;

	ItemStack itemStack;

	public event Action<ItemStack> onRemove;

	bool isDebugOpen;
	bool isRefreshing;

	public void Init(bool canRemove, ItemStack itemStack)
	{
		this.itemStack = itemStack;
		// The parent row passes true only when its condition holds more than one stack, so the
		// last stack has no remove button.
		removeBtn.gameObject.SetActive(canRemove);
		Refresh();
	}

	public override void Deactivate()
	{
		// Dropping every subscriber keeps a reused pooled row from calling the previous owner's
		// handler.
		onRemove = null;
		itemStack = null;

		base.Deactivate();
	}

	void DevTools_onToggled(bool isOn)
	{
		Refresh();
	}

	public void Refresh()
	{
		isRefreshing = true;

		this.iconImg.sprite = IconManager.instance.GetSpriteIcon(itemStack.itemTypeId);
		this.nameLbl.text = Lexicon.GetName(itemStack.itemTypeId);
		this.fulfilSupplyTaskAmountLbl.text = this.itemStack.quantity.ToString();
		// The step buttons are disabled at the bounds, so the clamps below only act on jumps
		// larger than one.
		fulfilSupplyTaskDecreaseAmountBtn.interactable = this.itemStack.quantity > MIN_FULFIL_SUPPLY_TASK_AMOUNT;
		fulfilSupplyTaskIncreaseAmountBtn.interactable = this.itemStack.quantity < MAX_FULFIL_SUPPLY_TASK_AMOUNT;

		isRefreshing = false;
	}

	public void ClickRemove()
	{
		if (onRemove != null)
		{
			onRemove(itemStack);
		}
	}

	public void ClickChangeAmountDown()
	{
		// Step is 1, 10 with Shift, 100 with Shift and Ctrl; Ctrl alone still gives 1. With
		// quantity 50, Shift+Ctrl gives 50 - 100 = -50, which is clamped to 1.
		int changeAmount = 1;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				changeAmount = 100;
			}
			else
			{
				changeAmount = 10;
			}
		}

		this.itemStack.quantity -= changeAmount;
		if (this.itemStack.quantity < MIN_FULFIL_SUPPLY_TASK_AMOUNT) { this.itemStack.quantity = MIN_FULFIL_SUPPLY_TASK_AMOUNT; }
		Refresh();
	}
	public void ClickChangeAmountUp()
	{
		int changeAmount = 1;
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		{
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				changeAmount = 100;
			}
			else
			{
				changeAmount = 10;
			}
		}

		this.itemStack.quantity += changeAmount;
		if (this.itemStack.quantity > MAX_FULFIL_SUPPLY_TASK_AMOUNT) { this.itemStack.quantity = MAX_FULFIL_SUPPLY_TASK_AMOUNT; }
		Refresh();
	}

	public void ClickChangeResource()
	{
		// The pick writes itemTypeId at once, but the icon and name only update when the window
		// closes and closeFunc calls Refresh.
		WindowManager.instance.OpenWindow<SelectResourceTypeWindow>(new SelectResourceTypeWindow.SelectResourceTypeWindowParams
		{
			onSelectResource = (ItemID itemID) => { itemStack.itemTypeId = itemID; },
			closeFunc = () =>
			{
				Refresh();
			}
		});
	}
}
