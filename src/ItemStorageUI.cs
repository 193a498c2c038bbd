/*
 * Shows one pooled item icon with its amount and, on hover, a localized tooltip chosen by a
 * Context value. Init stores the id, category, amount and context, then sets the sprite and label.
 * OnPointerEnter turns the context into a tooltip string. OnPointerExit and Deactivate both remove
 * that tooltip, so a pooled item never leaves one behind.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;

public class ItemStorageUI : AssetPoolItem, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Selects which localization key, if any, the hover tooltip uses.
	/// </summary>
	public enum Context
	{
		Incoming,
		Outgoing,
		Destined,
		Boat,
		IncomingResident,
		IncomingProduction,
		IncomingStorage,
		IncomingConstruction,
		IncomingExpedition,
		Queued,
	}

	public Image iconImg;
	public GameObject amountBG;
	public TextMeshProUGUI amountLbl;	

	private Context context;
	private ItemID itemTypeId;
	private Item.Category itemCategory;
	private int amount;

	public void Init(ItemStack itemStack, Context context)
	{
		// A stack carries only an item id, so the category is passed as _NONE.
		Init(itemStack.itemTypeId, Item.Category._NONE, itemStack.quantity, context);
	}
	public void Init(ItemID itemTypeId, Item.Category itemCategory, int amount, Context context)
	{
		this.itemTypeId = itemTypeId;
		this.itemCategory = itemCategory;
		this.amount = amount;
		this.context = context;

		// An item id takes precedence over a category. If both are _NONE, the sprite from an
		// earlier use of this pooled object stays.
		if (itemTypeId != ItemID._NONE)
		{
			iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
		}
		else if (itemCategory != Item.Category._NONE)
		{
			iconImg.sprite = IconManager.instance.GetSpriteIcon(itemCategory);
		}

		// The amount is shown even when it is 0.
		amountBG.gameObject.SetActive(true);
		amountLbl.gameObject.SetActive(true);
		amountLbl.text = amount.ToString();
	}

	public override void Deactivate()
	{
		// Clears any tooltip owned by this object before it goes back to the pool.
		GameUI.instance.uiTooltip2UI.Deactivate(this);
		base.Deactivate();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Every tooltip is keyed by itemTypeId, including for items built from a category only.
		// Queued is not matched by a case and shows no tooltip.
		switch (context)
		{
			case Context.Incoming:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId);
				break;
			case Context.IncomingResident:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, ReusableData.FormatString(LocalizationManager.GetTranslation("ItemTooltip_WaitConsumed"), amount, itemTypeId.ToName().ToItemName()));
				break;
			case Context.IncomingProduction:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, ReusableData.FormatString(LocalizationManager.GetTranslation("ItemTooltip_WaitUsed"), amount, itemTypeId.ToName().ToItemName()));
				break;
			case Context.IncomingConstruction:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, ReusableData.FormatString(LocalizationManager.GetTranslation("ItemTooltip_WaitConstruction"), amount, itemTypeId.ToName().ToItemName()));
				break;
			case Context.IncomingStorage:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, ReusableData.FormatString(LocalizationManager.GetTranslation("ItemTooltip_WaitAssignment"), amount, itemTypeId.ToName().ToItemName()));
				break;
			// Shares the same key as IncomingStorage.
			case Context.Outgoing:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, ReusableData.FormatString(LocalizationManager.GetTranslation("ItemTooltip_WaitAssignment"), amount, itemTypeId.ToName().ToItemName()));
				break;
			case Context.Destined:
				// Picks the singular key only when amount is exactly 1. For example, 3 uses
				// ItemTooltip_EnRoutePlural.
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId,
					ReusableData.FormatString(amount == 1 ? LocalizationManager.GetTranslation("ItemTooltip_EnRouteSingle") : LocalizationManager.GetTranslation("ItemTooltip_EnRoutePlural"), amount, itemTypeId.ToName().ToItemName()));
				break;
			case Context.Queued:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId,
					ReusableData.FormatString(amount == 1 ? LocalizationManager.GetTranslation("ItemTooltip_QueuedSingle") : LocalizationManager.GetTranslation("ItemTooltip_QueuedPlural"), amount, itemTypeId.ToName().ToItemName()));
				break;
			case Context.Boat:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, ReusableData.FormatString(LocalizationManager.GetTranslation("ItemTooltip_InCargo"), amount, itemTypeId.ToName().ToItemName()));
				break;
			case Context.IncomingExpedition:
				GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId, ReusableData.FormatString(LocalizationManager.GetTranslation("ItemTooltip_WaitExpedition"), amount, itemTypeId.ToName().ToItemName()));
				break;
		}

	}

	public void OnPointerExit(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Deactivate(this);
	}
}
