using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
#if UNITY_EMBED_TEST_FRAMEWORK
#endif
using TMPro;
using I2.Loc;
using static Game;

public class GlobalItemIconUI : AssetPoolItem, IPointerEnterHandler, IPointerExitHandler {
    public UISettingsManager.GlobalStorageUIGroupEntry itemSpecGroup { get; private set; }

    public ItemID itemTypeId { get; private set; }
    public Item.Category itemCategory { get; private set; }
    
    public Button mainBtn;
    public GameObject promptGrp;
    public Image backgroundImg;
    public Color backgroundUnproducedCol;
    public Sprite defaultBGSpr;
    public Sprite selectedBGSpr;

    public Image iconImg;
    public Color iconUnproducedCol;

    public TextMeshProUGUI amountLbl;
    public Color amountUnproducedCol;

    [Header("Demands")]
    public GameObject demandAlertGrp;
    public TextMeshProUGUI demandAmountLbl;

    GlobalStoragePanelUI.Type mode;
    int demandCount;
    int amount;

    float balance;
    bool hasProduced;

    int lastAmount = -1;
    
    public event System.Action<GlobalItemIconUI> onClick;

    public void Init(GlobalStoragePanelUI.Type mode, UISettingsManager.GlobalStorageUIGroupEntry itemSpecGroup) {
        this.mode = mode;

        this.itemSpecGroup = itemSpecGroup;
        itemTypeId = itemSpecGroup.resourceId;
        itemCategory = itemSpecGroup.resourceCategoryId;

        if (itemTypeId != ItemID._NONE) {
            iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);
        } else if (itemCategory != Item.Category._NONE) {
            iconImg.sprite = IconManager.instance.GetSpriteIcon(itemCategory);
        }

        ToggleSelected(false);
    }

    public override void Activate() {
        demandAlertGrp.SetActive(false);
        GameEventAggregator.Listen<ItemID>(this, "meItemHasProducedChanged", Me_onItemHasProducedChanged);
        GameEventAggregator.Listen<Item.Category>(this, "meItemCategoryHasProducedChanged", Me_onItemCategoryHasProducedChanged);
        RefreshHasProduced();
        Refresh();
        base.Activate();
    }

    public override void Deactivate() {
        onClick = null;
        GameEventAggregator.StopListening(this, "meItemHasProducedChanged");
        GameEventAggregator.StopListening(this, "meItemCategoryHasProducedChanged");
        GameUI.instance.uiTooltip2UI.Deactivate(this);
        base.Deactivate();
    }

    private void Me_onItemHasProducedChanged(ItemID itemTypeId) {
        if (itemTypeId == this.itemTypeId) {
            RefreshHasProduced();
        }
    }

    private void Me_onItemCategoryHasProducedChanged(Item.Category itemCategory) {
        if (itemCategory == this.itemCategory) {
            RefreshHasProduced();
        }
    }

    public void ToggleSelected(bool isSelected) {
        backgroundImg.sprite = isSelected ? selectedBGSpr : defaultBGSpr;
    }

	public void ChangeMode(GlobalStoragePanelUI.Type newMode) {
        mode = newMode;
        Refresh();
	}

    private void RefreshHasProduced() {
        hasProduced = itemTypeId != ItemID._NONE ? Player.me.HasProducedItem(itemTypeId) : Player.me.HasProducedItemByCategory(itemCategory);
        backgroundImg.color = hasProduced ? Color.white : backgroundUnproducedCol;
        amountLbl.color = hasProduced ? Color.white : amountUnproducedCol;
        iconImg.color = hasProduced ? Color.white : iconUnproducedCol;
    }

    public void Refresh() {
        switch(mode) {
            case GlobalStoragePanelUI.Type.STORAGE:
                if (itemTypeId != ItemID._NONE) {
                    Player.me.itemQuantityDict.TryGetValue(itemTypeId, out amount);
                } else if (itemCategory != Item.Category._NONE) {
                    Player.me.itemCategoryQuantityDict.TryGetValue(itemCategory, out amount);
                }

                amountLbl.color = Color.white;
                amountLbl.text = amount.ToString();
                break;
            case GlobalStoragePanelUI.Type.PRODUCTION:
                float primaryProduction = 0f;
                float realPrimaryProduction = 0f;
                float primaryConsumption = 0f;
                float realPrimaryConsumption = 0f;

                if (itemTypeId != ItemID._NONE) {
                    Player.me.CalculateGlobalItemProductionScores(itemTypeId, out primaryProduction, out realPrimaryProduction, ItemStatsMode.NOW);
                    Player.me.CalculateGlobalItemConsumptionScores(itemTypeId, out primaryConsumption, out realPrimaryConsumption, ItemStatsMode.NOW);
                } else if (itemCategory != Item.Category._NONE) {
                    Player.me.CalculateGlobalItemCategoryProductionScores(itemCategory, out primaryProduction, out realPrimaryProduction, ItemStatsMode.NOW);
                    Player.me.CalculateGlobalItemCategoryConsumptionScores(itemCategory, out primaryConsumption, out realPrimaryConsumption, ItemStatsMode.NOW);
                }
                
                bool showPlus = true;
                balance = realPrimaryProduction - realPrimaryConsumption;
                if (hasProduced) {
                    amountLbl.color = balance >= 0f ? Color.white : Color.red;
                    amountLbl.text = (showPlus && balance > 0f ? "+" : "") + balance.ToString("0.0");
                } else {
                    amountLbl.color = Color.grey;
                    amountLbl.text = "-";
                }
                break;
        }

        if (IsCategory()) {
            Player.me.itemCategoryUrgentDemandBuildingCounts.TryGetValue(itemCategory, out demandCount);
        } else {
            Player.me.itemUrgentDemandBuildingCountDict.TryGetValue(itemTypeId, out demandCount);
        }

        if (demandCount > 0) {
            demandAlertGrp.SetActive(true);
            demandAmountLbl.text = demandCount.ToString();
        } else {
            demandAlertGrp.SetActive(false);
        }
    }

    bool IsCategory() {
        return itemCategory != Item.Category._NONE;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        var text = new System.Text.StringBuilder();

        var nameFormat = IsCategory() ? "<cat>{0}</cat>" : "<it>{0}</it>";
        var name = ReusableData.FormatString(nameFormat, IsCategory() ? Lexicon.GetName(itemCategory) : Lexicon.GetName(itemTypeId));

        switch(mode) {
            case GlobalStoragePanelUI.Type.STORAGE: {
                text.AppendFormat(
                    ReusableData.FormatString(
                        LocalizationManager.GetTranslation("GlobalItemIconUI_Storage_Tooltip", true), amount, name
                    ));
            }
                break;
            case GlobalStoragePanelUI.Type.PRODUCTION: {
                text.AppendFormat(
                    ReusableData.FormatString(
                        LocalizationManager.GetTranslation("GlobalItemIconUI_Production_Tooltip", true), balance.ToString("0.0"), name
                    ));
            }
                break;
        }

        if (demandCount > 0) {
            text.AppendLine();
            text.AppendLine();

            if (itemCategory != Item.Category._NONE) {
                if (demandCount == 1) {
                    text.AppendFormat(
                        ReusableData.FormatString(
                            LocalizationManager.GetTranslation("GlobalItemIconUI_Demand_Tooltip_Singular", true), demandCount, name
                        ));
                } else {
                    text.AppendFormat(
                        ReusableData.FormatString(
                            LocalizationManager.GetTranslation("GlobalItemIconUI_Demand_Tooltip_Plural", true), demandCount, name
                        )); 
                }
            }
        }

        if (itemTypeId != ItemID._NONE && !Player.me.HasProducedItem(itemTypeId)) {
            text.AppendLine();
            text.AppendLine();
            text.AppendFormat(ReusableData.FormatString(
                        LocalizationManager.GetTranslation("GlobalItemIconUI_NotProduced_Tooltip", true), name));
        } else if (itemCategory != Item.Category._NONE && !Player.me.HasProducedItemByCategory(itemCategory)) {
            text.AppendLine();
            text.AppendLine();
            text.AppendFormat(ReusableData.FormatString(
                        LocalizationManager.GetTranslation("GlobalItemIconUI_NotProduced_Tooltip", true), name));
        }

        GameUI.instance.uiTooltip2UI.Activate(this, itemTypeId != ItemID._NONE ? Lexicon.GetName(itemTypeId) : Lexicon.GetName(itemCategory), StringExt.ParseGameText(text.ToString()));
    }

    public void OnPointerExit(PointerEventData eventData) {
        GameUI.instance.uiTooltip2UI.Deactivate(this);
    }

    public void Prompt() {
        GetComponent<Animator>().SetTrigger("Prompt");
    }

    public void Unprompt() {
        GetComponent<Animator>().SetTrigger("Normal");
    }

    public void Click() {
		Unprompt();
        onClick?.Invoke(this);
    }
}
