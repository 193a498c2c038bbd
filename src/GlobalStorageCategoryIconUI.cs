using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Enum = System.Enum;
using I2.Loc;
using static Game;
#if UNITY_EMBED_TEST_FRAMEWORK
#endif

public class GlobalStorageCategoryIconUI : AssetPoolItem, IPointerEnterHandler, IPointerExitHandler {
    public enum Category {
        Energy,
        Construction,
        WaterFood,
        NaturalResources,
        Goods,
        Fuel,
        Military,
    }
    public Category category;

    public Toggle mainTgl;

    public Image iconOnImg;
    public Image iconOffImg;

    [Header("Demands")]
    public GameObject demandAlertGrp;
    public TextMeshProUGUI demandAmountLbl;

	public List<ItemID> resourceIds;
	public List<Item.Category> resourceCategories;

    int lastDemandCount = -1;

	int categoryCount;
	int demandCount;

    public event System.Action<GlobalStorageCategoryIconUI> onClick;

    public void Init(Category category, List<ItemID> resourceIds, List<Item.Category> resourceCategories) {
        this.category = category;
        this.resourceIds = resourceIds;
        this.resourceCategories = resourceCategories;
        
        iconOnImg.sprite = IconManager.instance.GetSpriteIcon(category);
        iconOffImg.sprite = IconManager.instance.GetSpriteIcon(category);
    }

    public override void Deactivate() {
        GameUI.instance.uiTooltip2UI.Deactivate(this);
        onClick = null;
        base.Deactivate();
    }

    public void Refresh() {
        demandCount = 0;

        int a = resourceIds.Count;
        while (a-- > 0) {
            if (!Player.me.itemUrgentDemandBuildingCountDict.TryGetValue(resourceIds[a], out int _)) Debug.LogError("Missing demand count for resource " + resourceIds[a].ToString());
            demandCount += Player.me.itemUrgentDemandBuildingCountDict[resourceIds[a]];
        }

        a = resourceCategories.Count;
        while (a-- > 0) {
            if (Player.me.itemCategoryUrgentDemandBuildingCounts.TryGetValue(resourceCategories[a], out int count)) {
                demandCount += count;
            }
        }

		if (demandCount != lastDemandCount) {
			if (demandCount > 0) {
				demandAlertGrp.SetActive(true);
				demandAmountLbl.text = demandCount.ToString();
			} else {
				demandAlertGrp.SetActive(false);
			}
		}

		lastDemandCount = demandCount;
	}

    public void OnPointerEnter(PointerEventData eventData) {
		GameUI.instance.uiTooltip2UI.Activate(this, Lexicon.GetName(category), demandCount > 0 ? ReusableData.FormatString(LocalizationManager.GetTranslation("ResourceCatDemandTooltip_" + (demandCount == 1 ? "Single" : "Plural")), demandCount, Lexicon.GetName(category)) : "");
    }

    public void OnPointerExit(PointerEventData eventData) {
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }

    public void Toggle(bool isOn) {
        if (!isOn) return;

        onClick?.Invoke(this);
    }

    public void Prompt() {
        if (GetComponent<Animator>() != null) GetComponent<Animator>().SetTrigger("Prompt");
    }

    public void Unprompt() {
        if (GetComponent<Animator>() != null) GetComponent<Animator>().SetTrigger("Normal");
    }
}

public class GlobalStorageCategoryIconUICategoryComparer : IEqualityComparer<GlobalStorageCategoryIconUI.Category> {
    public static GlobalStorageCategoryIconUICategoryComparer instance = new GlobalStorageCategoryIconUICategoryComparer();
    
    public bool Equals(GlobalStorageCategoryIconUI.Category x, GlobalStorageCategoryIconUI.Category y) {
        return x == y;
    }

    public int GetHashCode(GlobalStorageCategoryIconUI.Category x) {
        return (int) x;
    }
}
