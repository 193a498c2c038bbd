using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Enum = System.Enum;

#if UNITY_EMBED_TEST_FRAMEWORK
#endif
using static Game;

public class GlobalStoragePanelUI : BaseMonoBehaviour {
    public enum Type {
        STORAGE,
        PRODUCTION
    }

    public GameObject toggleGrp;
    public Toggle storageModeTgl;
    public Toggle productionModeTgl;
    public ToggleGroup mainToggleGroup;

    public Transform categoryIconHolderTfm;
    public List<GlobalStorageCategoryIconUI> categoryIconUIs = new List<GlobalStorageCategoryIconUI>();
    public GlobalStorageItemGridUI itemGridUI;

    public GameObject prodRateGrp;
    public GameObject storageGrp;

    public ItemInfoPanelUI itemInfoPanelUI;

    public Type currentMode { get; private set; }
    int categoryIconCount;

    private void ItemInfoPanelUI_onClose() {
        itemGridUI.UnselectItems();
    }

    public void InitGame() {
        DrawCategoryIcons();
        itemGridUI.Init(currentMode);

		itemInfoPanelUI.onClose += ItemInfoPanelUI_onClose;

        ChangeMode(currentMode);
    }

    public void UnInitGame() {
        ClearCategoryIcons();

        itemInfoPanelUI.onClose -= ItemInfoPanelUI_onClose;
        itemGridUI.UnInitGame();
    }

    public void Refresh() {
        itemGridUI.Refresh();

        int a = categoryIconCount;
        while (a-- > 0) {
            categoryIconUIs[a].Refresh();
        }
    }

    public void FilterCategories(HashSet<Item.Category> validItemCategories) {
        Debug.Log("-----FilterCategories.validItemCategories:" + validItemCategories.PrintInlineList());

        int a = categoryIconUIs.Count;
        while (a-- > 0) {
            bool includeCategory = validItemCategories.Count == 0;
            foreach (var resourceId in categoryIconUIs[a].resourceIds) {
                if (validItemCategories.Contains(resourceId.ToInfo().category)) {
                    includeCategory = true;
                    break;
                }
            }
            foreach (var resourceCategory in categoryIconUIs[a].resourceCategories) {
                if (validItemCategories.Contains(resourceCategory)) {
                    includeCategory = true;
                    break;
                }
            }
            categoryIconUIs[a].gameObject.SetActive(includeCategory);
        }
    }

    void ChangeMode(Type newMode) {
        currentMode = newMode;

        prodRateGrp.SetActive(currentMode == Type.PRODUCTION);
        storageGrp.SetActive(currentMode == Type.STORAGE);

        itemGridUI.ChangeMode(currentMode);
    }

    public void ForceSelectCategory(GlobalStorageCategoryIconUI.Category category) {
        Debug.LogFormat("ForceSelectCategory - category: {0}", category);
        foreach (GlobalStorageCategoryIconUI categoryIcon in categoryIconUIs) {
            if (categoryIcon.category == category) {
                categoryIcon.mainTgl.isOn = true;
            } else {
                categoryIcon.mainTgl.isOn = false;
            }
        }
    }

    void ClearCategoryIcons() {
        int a = categoryIconUIs.Count;
        while (a-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(categoryIconUIs[a]);
        }

        categoryIconUIs.Clear();
    }

    void DrawCategoryIcons() {
        ClearCategoryIcons();

        foreach (UISettingsManager.GlobalStorageUIGroupSpec groupSpec in ResourceSingleton<UISettingsManager>.Instance.globalStorageUISpec.groupSpecs) {
            GlobalStorageCategoryIconUI newRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GlobalStorageCategoryIconUI>();
            newRowUI.mainTgl.group = mainToggleGroup;
            if (groupSpec.category == GlobalStorageCategoryIconUI.Category.Construction) {
                newRowUI.mainTgl.isOn = true;
            }

            var resourceIds = new List<ItemID>();
            var resourceCategories = new List<Item.Category>();
            foreach (var groupEntry in groupSpec.entries) {
                if (groupEntry.resourceId != ItemID._NONE) {
                    resourceIds.Add(groupEntry.resourceId);
                } else if (groupEntry.resourceCategoryId != Item.Category._NONE) {
                    resourceCategories.Add(groupEntry.resourceCategoryId);
                }
            }

            newRowUI.Init(groupSpec.category, resourceIds, resourceCategories);
            newRowUI.onClick += RowUIOnonClick;

            newRowUI.Activate(categoryIconHolderTfm, true);

            categoryIconUIs.Add(newRowUI);
        }

        categoryIconCount = categoryIconUIs.Count;
    }

    private void RowUIOnonClick(GlobalStorageCategoryIconUI iconUI) {
        iconUI.Unprompt();
        itemGridUI.DrawGroupEntryItems(iconUI.category);
    }

    public void PromptProductionToggle() {
        productionModeTgl.GetComponent<Animator>().SetTrigger("Prompt");
    }

    public void OnProdRateToggled(bool isOn) {
        if (isOn) {
            productionModeTgl.GetComponent<Animator>().SetTrigger("Normal");
            ChangeMode(Type.PRODUCTION);
        }
    }

    public void OnStorageToggled(bool isOn) {
        if (isOn) {
            ChangeMode(Type.STORAGE);
        }
    }
}
