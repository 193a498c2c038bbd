/*
 * Shows one item's icon, set once by Init, and a rate label updated by the caller through Refresh.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ProductionGraphGlobalOutputItemUI : BaseMonoBehaviour
{
	public Image itemIconImg;
	public TextMeshProUGUI rateLbl;

	public ItemID itemTypeId { get; private set; }

	public void Init(ItemID itemTypeId)
	{
		this.itemTypeId = itemTypeId;

		itemIconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
	}
	public void Refresh(float rate)
	{
		// "0.0" always keeps one decimal, so 2 shows "2.0".
		rateLbl.text = rate.ToString("0.0");
    }
}
