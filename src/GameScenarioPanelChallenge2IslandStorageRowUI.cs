/*
 * A pooled row for one island and one item. Init stores the land mass, item and target and sets
 * the icon and name. Refresh sums that item across the player's storage buildings standing on that
 * land mass and shows n/target with either a bar or the complete group.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioPanelChallenge2IslandStorageRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI itemNameLbl;
    public GameObject progressGrp;
    public TextMeshProUGUI progressLbl;
    public Image widthBar;
    public GameObject completeGrp;

    public int maxWidth;

    int landMassId;
    ItemID itemTypeId;
    int targetAmount;

    public void Init(int landMassId, ItemID itemTypeId, int targetAmount)
    {
        this.landMassId = landMassId;
        this.itemTypeId = itemTypeId;
        this.targetAmount = targetAmount;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        // The label reads "item - island", with the island part built from the "IslandId"
        // translation formatted with the number.
        itemNameLbl.text = "{0} - {1}".FormatString(itemTypeId.ToName(), LocalizationManager.GetTranslation("IslandId").FormatString(landMassId));

        Refresh();
    }

    public void Refresh()
    {
        int currentAmount = 0;

        for(int i = 0; i < Player.me.buildingStorageDatas.Count; i++)
        {
            BuildingStorageData bsd = Player.me.buildingStorageDatas[i];
            // A building's island is read from the parent tile of its main base layer.
            if (bsd.building.occupierData.mainBaseLayer.parentTile.landMassId == landMassId)
            {
                currentAmount += bsd.GetStoredAmountOfItem(itemTypeId);
            }
        }

        bool isComplete = currentAmount >= targetAmount;
        progressGrp.SetActive(!isComplete);
        completeGrp.SetActive(isComplete);
        progressLbl.text = "{0}/{1}".FormatString(currentAmount, targetAmount);

        if (!isComplete)
        {
            // 40 of 100 gives 0.4 of maxWidth.
            float percentComplete = (float)currentAmount / targetAmount;

            Vector2 newSize = widthBar.rectTransform.offsetMax;
            newSize.x = -maxWidth + (maxWidth * percentComplete);
            widthBar.rectTransform.offsetMax = newSize;
        }
    }
}
