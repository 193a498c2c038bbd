/*
 * Fills a pooled row with an item's name, its icon and a given amount. The row keeps no state
 * after Init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityBuildingGenericItemRequirementRowUI : AssetPoolItem
{
    #region FIELDS
    public TextMeshProUGUI nameLbl;
    public TextMeshProUGUI amountLbl;
    public Image itemImg;
    #endregion

    #region Init
    public void Init(ItemID itemTypeId, int amount)
    {
        nameLbl.text = itemTypeId.ToName();
        amountLbl.text = amount.ToString();
        itemImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
    }
    #endregion
}
