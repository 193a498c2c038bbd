using System.Collections.Generic;
using UnityEngine;

#if UNITY_EMBED_TEST_FRAMEWORK
#endif
using UnityEngine.UI;
using static Game;
using System;

public class GlobalStorageItemGridUI : BaseMonoBehaviour {
    public enum Mode {
        ITEM,
        CATEGORY
    }

    public GlobalStorageCategoryIconUI.Category currentCategory { get; private set; }

    UISettingsManager.GlobalStorageUIGroupEntry currentSelectedGroupEntry;
	private GlobalStoragePanelUI.Type type;

	List<GlobalItemIconUI> itemIconUIs = new List<GlobalItemIconUI>();
	Dictionary<int, GlobalItemIconUI> itemIconDict = new Dictionary<int, GlobalItemIconUI>();
    List<UISettingsManager.GlobalStorageUIGroupEntry> visibleItemsFilterHash = new List<UISettingsManager.GlobalStorageUIGroupEntry>();
    List<UISettingsManager.GlobalStorageUIGroupEntry> clickableItemsFilterHash = null;

	public void Init(GlobalStoragePanelUI.Type mode) {
		this.type = mode;

        DrawGroupEntryItems(GlobalStorageCategoryIconUI.Category.Construction);
	}

	public void UnInitGame() {
		ClearGroupItems();
	}

    public void FilterVisibleItems(List<ItemSpecGroup> visibleItemsFilterHash) {
        this.visibleItemsFilterHash.Clear();

        foreach (var itemSpec in visibleItemsFilterHash) {
            this.visibleItemsFilterHash.Add(new UISettingsManager.GlobalStorageUIGroupEntry() {
                resourceId = itemSpec.itemTypeId,
                resourceCategoryId = itemSpec.itemCategory
            });
        }

        DrawGroupEntryItems(currentCategory);
    }

    public void FilterVisibleItems(List<UISettingsManager.GlobalStorageUIGroupEntry> visibleItemsFilterHash) {
        this.visibleItemsFilterHash = visibleItemsFilterHash;
        DrawGroupEntryItems(currentCategory);
    }
    
    public void FilterClickableItems(List<UISettingsManager.GlobalStorageUIGroupEntry> itemsFilterHash) {
        clickableItemsFilterHash = itemsFilterHash;
        DrawGroupEntryItems(currentCategory);
    }

    public void ClearClickableItems() {
        clickableItemsFilterHash = null;
        DrawGroupEntryItems(currentCategory);
    }

	void ClearGroupItems() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GlobalItemIconUI>();

        itemIconUIs.Clear();
        itemIconDict.Clear();
	}

    public void DrawGroupEntryItems(GlobalStorageCategoryIconUI.Category category) {
        this.currentCategory = category;

        ClearGroupItems();

        currentSelectedGroupEntry = null;
        UISettingsManager.GlobalStorageUIGroupSpec groupSpec = ResourceSingleton<UISettingsManager>.Instance.globalStorageUISpec.groupSpecs.Find(delegate (UISettingsManager.GlobalStorageUIGroupSpec _spec) {
            return _spec.category == category;
        });

        if (groupSpec != null) {
            int groupEntryCount = groupSpec.entries.Count;
			for (int i = 0; i < groupEntryCount; i++) {
                if (visibleItemsFilterHash == null 
                    || visibleItemsFilterHash.Count <= 0 
                    || visibleItemsFilterHash.Exists(delegate (UISettingsManager.GlobalStorageUIGroupEntry _spec) {
                        return _spec.resourceId == groupSpec.entries[i].resourceId && _spec.resourceCategoryId == groupSpec.entries[i].resourceCategoryId;
                    })) {
                    GlobalItemIconUI newIconUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GlobalItemIconUI>();
                    newIconUI.Init(type, groupSpec.entries[i]);
                    newIconUI.mainBtn.interactable = clickableItemsFilterHash == null || clickableItemsFilterHash.Exists(delegate (UISettingsManager.GlobalStorageUIGroupEntry _spec) {
                        return _spec.resourceId == groupSpec.entries[i].resourceId && _spec.resourceCategoryId == groupSpec.entries[i].resourceCategoryId;
                    });
                    newIconUI.Activate(transform, true);
    
                    itemIconUIs.Add(newIconUI);
                    itemIconDict.Add(groupSpec.entries[i].GetUId(), newIconUI);
    
                    newIconUI.onClick += ItemIcon_onClick;
                }
			}
        }
    }

    public void ForceSelectResource(ItemID resourceId) {
        Item.Category category = resourceId.ToInfo().category;

        if (category == Item.Category.FOOD_SIMPLE || category == Item.Category.FOOD_LUXURY || category == Item.Category.ALCOHOL) {
            ForceSelectItemCategory(category);
            return;
        }

        foreach(var groupSpec in ResourceSingleton<UISettingsManager>.Instance.globalStorageUISpec.groupSpecs) {
            foreach(var entry in groupSpec.entries) {
                if (entry.resourceId == resourceId) {
                    DrawGroupEntryItems(groupSpec.category);

                    foreach(var iconUI in itemIconDict) {
                        if (iconUI.Value.itemTypeId == resourceId) {
                            iconUI.Value.Click();
                            return;
                        }
                    }
                }
            }
        }
    }

    public void ForceSelectItemCategory(Item.Category resourceCategory) {
        foreach (var groupSpec in ResourceSingleton<UISettingsManager>.Instance.globalStorageUISpec.groupSpecs) {
            foreach (var entry in groupSpec.entries) {
                if (entry.resourceCategoryId == resourceCategory) {
                    DrawGroupEntryItems(groupSpec.category);

                    foreach (var iconUI in itemIconDict) {
                        if (iconUI.Value.itemCategory == resourceCategory) {
                            iconUI.Value.Click();
                            return;
                        }
                    }
                }
            }
        }
    }

    void ItemIcon_onClick(GlobalItemIconUI itemIcon) {
        SelectItem(itemIcon.itemSpecGroup);
    }

    void SelectItem(UISettingsManager.GlobalStorageUIGroupEntry groupEntry) {
        GameUI.instance.OpenItemInfoPanel(groupEntry.resourceId, groupEntry.resourceCategoryId, GameUI.instance.globalStoragePanelUI.currentMode == GlobalStoragePanelUI.Type.STORAGE ? ItemInfoPanelUI.Section.STORAGE : ItemInfoPanelUI.Section.PRODUCTION);

        if (groupEntry == currentSelectedGroupEntry) {
            return;
         }

         if (currentSelectedGroupEntry != null) {
             itemIconDict[currentSelectedGroupEntry.GetUId()].ToggleSelected(false);
         }

         currentSelectedGroupEntry = groupEntry;
         itemIconDict[currentSelectedGroupEntry.GetUId()].ToggleSelected(true);
	}

	public void UnselectItems() {
		int a = itemIconUIs.Count;
		while (a-- > 0) {
			itemIconUIs[a].ToggleSelected(false);
		}
	}

	public void ChangeMode(GlobalStoragePanelUI.Type newMode) {
		type = newMode;

        int a = itemIconUIs.Count;
        while (a-- > 0) {
            itemIconUIs[a].ChangeMode(newMode);
        }

        Refresh();
    }

	public void Refresh() {
        int a = itemIconUIs.Count;
        while (a-- > 0) {
            itemIconUIs[a].Refresh();
        }
    }

    public void PromptIcon(ItemID itemTypeId) {
        int a = itemIconUIs.Count;
        while (a-- > 0) {
            if (itemIconUIs[a].itemTypeId == itemTypeId) {
                itemIconUIs[a].Prompt();
            }
        }
    }

    public void PromptIcons() {
        int a = itemIconUIs.Count;
        while (a-- > 0) {
            itemIconUIs[a].Prompt();
        }
    }

    public void UnpromptIcons () {
        int a = itemIconUIs.Count;
        while (a-- > 0) {
            itemIconUIs[a].Unprompt();
        }
    }
}
