/*
 * Pooled row for one storage rule of a building. It shows the item icon and a maximum amount,
 * where -1 means any amount. Refresh reads the rule directly. The buttons do not change the rule
 * themselves; they record user commands that remove the rule or set a new maximum.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

/// <summary>
/// Panel that makes up the entity info panel
/// </summary>
public class EntityBuildingStorageRulesRowUI : AssetPoolItem
{
    public Image iconImg;
    public GameObject amountGrp;
    public TextMeshProUGUI amountLbl;
    
    private Building building;
    private BuildingStorageRule storageRule;

    public void Init(Building building, BuildingStorageRule storageRule)
    {
        this.building = building;
        this.storageRule = storageRule;

        Refresh();
    }

    public override void Deactivate()
    {
        building = null;
        storageRule = null;
        base.Deactivate();
    }

    public void Refresh()
    {
        // The amount group is hidden for the rule that covers all items.
        amountGrp.SetActive(storageRule.itemTypeId != ItemID._ALL_ITEMS);
        // A maximum of -1 is shown as the localised "any amount" text.
        amountLbl.text = storageRule.maxAmount == -1 ? LocalizationManager.GetTranslation("AnyAmount") : storageRule.maxAmount.ToString();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(storageRule.itemTypeId);
    }
    
    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void ClickRemoveRule()
    {
        Game.instance.RecordUserCommand(new RemoveBuildingStorageRuleUserCommand(building, storageRule.itemTypeId), Player.me);
    }
        
    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void ClickDecAmount()
    {
        // Decreasing has no effect when the rule already allows any amount (-1).
        if (storageRule.maxAmount > -1)
        {
            int newMaxAmount;
            // Stepping down from 1 moves to -1, meaning any amount, instead of 0.
            if (storageRule.maxAmount == 1)
            {
                newMaxAmount = -1;
            }
            else
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    newMaxAmount = storageRule.maxAmount - 10;
                } else {
                    newMaxAmount = storageRule.maxAmount - 1;
                }

                // Values below 1 are raised to 1. For example, 7 minus 10 (with Shift held) gives
                // -3, which becomes 1.
                if (newMaxAmount < 1) {
                    newMaxAmount = 1;
                }
            }

            Game.instance.RecordUserCommand(new ChangeBuildingStorageRuleUserCommand(building, storageRule.itemTypeId, newMaxAmount), Player.me);
        }
    }

    /// <summary>
    /// Proxy event listener
    /// </summary>
    public void ClickIncAmount()
    {
        // Increasing works only while the maximum is below the building's temporary storage
        // capacity, and -1 always passes this check.
        if (storageRule.maxAmount < building.temporaryStorageData.capacity)
        {
            int newMaxAmount;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                newMaxAmount = storageRule.maxAmount + 10;
            } else {
                newMaxAmount = storageRule.maxAmount + 1;
            }

            // The result is capped at capacity. For example, with capacity 20, 15 plus 10 gives
            // 20. Starting from -1, one step gives 0, which is raised to 1, while a Shift step
            // gives 9.
            if (newMaxAmount > building.temporaryStorageData.capacity) {
                newMaxAmount = building.temporaryStorageData.capacity;
            } else if (newMaxAmount == 0) {
                newMaxAmount = 1;
            }

            Game.instance.RecordUserCommand(new ChangeBuildingStorageRuleUserCommand(building, storageRule.itemTypeId, newMaxAmount), Player.me);
        }
    }
}
