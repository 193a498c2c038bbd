/*
 * Pooled row showing one item's icon, name and lifetime quantity, with shareAmount passed
 * unchanged into the bar's fill amount, so the caller decides its scale.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityProductionStatsLifetimeResourceRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI resourceLbl;
    public TextMeshProUGUI amountLbl;
    public SlicedFilledImage amountImg;

	public void Init (ItemStack itemStack, float shareAmount)
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemStack.itemTypeId);
        resourceLbl.text = itemStack.itemTypeId.ToName();
        amountLbl.text = itemStack.quantity.ToString();
        amountImg.fillAmount = shareAmount;
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

}
