/*
 * A pooled row showing how many of one item the player has sold against a target, using
 * cashMoneyData.GetSoldCount.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioPanelChallenge3ResourceSaleRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI itemNameLbl;
    public GameObject progressGrp;
    public TextMeshProUGUI progressLbl;
    public Image widthBar;
    public GameObject completeGrp;

    public int maxWidth;

    ItemID itemTypeId;
    int targetAmount;

    public void Init(ItemID itemTypeId, int targetAmount)
    {
        this.itemTypeId = itemTypeId;
        this.targetAmount = targetAmount;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        itemNameLbl.text = itemTypeId.ToName();

        Refresh();
    }

    public void Refresh()
    {
        int currentAmount = Player.me.cashMoneyData.GetSoldCount(itemTypeId);

        bool isComplete = currentAmount >= targetAmount;
        progressGrp.SetActive(!isComplete);
        completeGrp.SetActive(isComplete);
        progressLbl.text = "{0}/{1}".FormatString(currentAmount, targetAmount);

        if (!isComplete)
        {
            // 0 of 1 gives 0.0, so the right edge sits at -maxWidth and the bar is empty.
            float percentComplete = (float)currentAmount / targetAmount;

            Vector2 newSize = widthBar.rectTransform.offsetMax;
            newSize.x = -maxWidth + (maxWidth * percentComplete);
            widthBar.rectTransform.offsetMax = newSize;
        }
    }
}
