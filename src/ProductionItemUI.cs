/*
 * Draws a small icon tile for a production input or need, with an optional amount badge. The
 * requirement and need overloads pick the most specific field that is set and pass it to one of
 * the typed overloads. Item types use the item background sprite; the other kinds use the misc
 * background.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ProductionItemUI : BaseMonoBehaviour {

    public Sprite itemSprite;
    public Sprite miscSprite;

    public Image backgroundSpr;
    public Image iconImg;
    public GameObject amountBG;
    public TextMeshProUGUI amountLbl;

    /// <summary>
    /// A water need is shown as the water item with no amount; any other need shows its category
    /// with an amount of 1.
    /// </summary>
    public void Init(BuildingActiveNeedInfo residenceNeedInfo) {
        if (residenceNeedInfo.itemCategory == Item.Category.WATER) {
            this.Init(ItemID.WATER, -1);
        } else {
            this.Init(residenceNeedInfo.itemCategory, 1);
        }
    }

    /// <summary>
    /// Order is item type, item category, animal, then natural resource; if none of these is set,
    /// the miscellaneous category is used even when it is _NONE.
    /// </summary>
    public void Init(BuildingProductionRequirement itemRequirement) {
        if (itemRequirement.itemTypeId != ItemID._NONE) {
            this.Init(itemRequirement.itemTypeId, itemRequirement.amount);
            return;
        } else if (itemRequirement.itemCategory != Item.Category._NONE) {
            this.Init(itemRequirement.itemCategory, itemRequirement.amount);
            return;
        } else if (itemRequirement.animalTypeId != AnimalID._NONE) {
            this.Init(itemRequirement.animalTypeId, itemRequirement.amount);
            return;
        }  else if (itemRequirement.naturalResourceTypeId != NaturalResourceID._NONE){
            this.Init(itemRequirement.naturalResourceTypeId, itemRequirement.amount);
            return;
        } else {
            this.Init(itemRequirement.miscCatTypeId, itemRequirement.amount);
        }
    }

    public void Init(ItemStack itemStack) {
        this.Init(itemStack.itemTypeId, itemStack.quantity);
    }

    /// <summary>
    /// An amount of -1 means no amount badge is shown.
    /// </summary>
    public void Init(ItemID itemTypeId) {
        this.Init(itemTypeId, -1);
    }

    public void Init(ItemID itemTypeId, int amount) {
        backgroundSpr.sprite = itemSprite;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

        // The badge is optional, and without it the amount label is not touched. Any amount of 0
        // or more is shown, so 0 appears as 0, while -1 hides both the badge and the label.
        if (amountBG != null) {
            amountBG.gameObject.SetActive(true);
            if (amount > -1) {
                amountLbl.gameObject.SetActive(true);
                amountLbl.text = amount.ToString();
            } else {
                amountBG.gameObject.SetActive(false);
                amountLbl.gameObject.SetActive(false);
            }
        }
    }

    public void Init(Item.Category itemCategory, int amount) {
        backgroundSpr.sprite = miscSprite;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemCategory);

        if (amountBG != null) {
            amountBG.gameObject.SetActive(true);
            if (amount > -1) {
                amountLbl.gameObject.SetActive(true);
                amountLbl.text = amount.ToString();
            } else {
                amountBG.gameObject.SetActive(false);
                amountLbl.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The amount is ignored; natural resource, animal and miscellaneous tiles hide the badge
    /// whenever there is one.
    /// </summary>
    public void Init(NaturalResourceID naturalResourceTypeId, int amount) {
        backgroundSpr.sprite = miscSprite;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(naturalResourceTypeId);

        if (amountBG != null) {
            amountBG.gameObject.SetActive(false);
            amountLbl.gameObject.SetActive(false);
        }
    }
    public void Init(AnimalID animalTypeId, int amount) {
        backgroundSpr.sprite = miscSprite;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(animalTypeId);

        if (amountBG != null) {
            amountBG.gameObject.SetActive(false);
            amountLbl.gameObject.SetActive(false);
        }
    }

    public void Init(Game.MiscellaneousCategory miscellaneousCategoryId, int amount) {
        backgroundSpr.sprite = miscSprite;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(miscellaneousCategoryId);

        if (amountBG != null) {
            amountBG.gameObject.SetActive(false);
            amountLbl.gameObject.SetActive(false);
        }
    }

}
