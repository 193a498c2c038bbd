/*
 * Shows one player's progress toward storing a target quantity of one item. Init sets the title,
 * item icon, target amount and player colours, picks the human or AI icon, enables the object and
 * refreshes. Refresh adds up the item across every building storage the player owns. It then sets
 * the bar, and either shows the current amount or swaps it for the completion marker once the
 * target is reached.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryResourceStorageRowEntryRowUI : AssetPoolItem
{
    public TextMeshProUGUI titleLbl;
    public Image backgroundBarImg;
    public Image activePlayerImg;
    public Image inactivePlayerImg;
    public Image activeAIImg;
    public SlicedFilledImage progressBarImg;
    public Image itemIconImg;
    public TextMeshProUGUI currentAmountLbl;
    public GameObject amountSepGrp;
    public TextMeshProUGUI targetAmountLbl;
    public float progressImgOpacity;
    public GameObject completeGrp;
    public Image successImg;

    /// <summary>
    /// Supplies both the item type that is counted and the target quantity shown and compared
    /// against.
    /// </summary>
    private ItemStack itemStack;
    private Player player;
    private bool isTeamMode;

    public void Init(ItemStack itemStack, Player player, bool isTeamMode)
    {
        this.itemStack = itemStack;
        this.player = player;
        this.isTeamMode = isTeamMode;
        titleLbl.text = player.name;
        this.itemIconImg.sprite = IconManager.instance.GetSpriteIcon(itemStack.itemTypeId);
        this.targetAmountLbl.text = itemStack.quantity.ToString();
        Color col = player.colourId.ToColour1();
        this.progressBarImg.color = col * progressImgOpacity;
        this.activePlayerImg.color = col;
        this.inactivePlayerImg.color = col;
        this.activeAIImg.color = col;
        this.successImg.color = col;

        bool isAI = player.ai2 != null;
        this.activePlayerImg.gameObject.SetActive(!isAI);
        this.inactivePlayerImg.gameObject.SetActive(false);
        this.activeAIImg.gameObject.SetActive(isAI);

        // The object is enabled before Refresh so the row is visible as soon as it is initialised.
        gameObject.SetActive(true);
        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
        Refresh();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        this.itemStack = null;
        this.player = null;
    }

    public void Refresh() 
    {
        int storageCount = 0;
        // The amount is summed over every storage the player owns. For example, 40 and 30 of the
        // item against a target of 100 give a current amount of 70 and a fill of 0.7.
        foreach(BuildingStorageData buildingStorageData in player.buildingStorageDatas)
        {
            storageCount += buildingStorageData.GetStoredAmountOfItem(itemStack.itemTypeId);
        }

        // At or above the target, the completion marker replaces the current amount and its
        // separator. With 120 of a target of 100, both labels are hidden and Min caps the bar at
        // 1.
        bool isComplete = storageCount >= itemStack.quantity;
        completeGrp.SetActive(isComplete);

        amountSepGrp.SetActive(!isComplete);
        currentAmountLbl.gameObject.SetActive(!isComplete);
        this.currentAmountLbl.text = storageCount.ToString();

        float imgValue = Mathf.Min(storageCount / (float)itemStack.quantity, 1.0f);
        progressBarImg.fillAmount = imgValue;
    }
}
