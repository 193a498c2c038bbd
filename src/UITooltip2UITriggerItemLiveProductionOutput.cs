/*
 * Tooltip for one output of a production graph. It shows the stack quantity, the item name and a
 * daily rate for that item, or the misc-category tooltip when there is no stack. On click it turns
 * on production mode in the global storage panel and selects the item, or the sapling for TREES.
 */
using I2.Loc;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemLiveProductionOutput : UITooltip2UITrigger, IPointerEnterHandler
{
    public ProductionGraphOutputItemUI productionOutputItemUI;
    /// <summary>
    /// Fallback format with arguments quantity, item name and rate; pointer enter replaces it with
    /// the "Tooltip_ResourceProductionRate" translation before Refresh.
    /// </summary>
    private string tooltipStrFormat = "Producing {0} <it>{1}</it> at a rate of {2}/d";
    /// <summary>
    /// Static and shared by every instance; Refresh puts a new builder here each time.
    /// </summary>
    private static StringBuilder strBld = new StringBuilder();

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.tooltipStrFormat = LocalizationManager.GetTranslation("Tooltip_ResourceProductionRate", true, 0, true, false, null, null);
        this.Refresh();
    }

    protected virtual void Refresh()
    {
        strBld = new StringBuilder();
        if (this.productionOutputItemUI.itemStack != null)
        {
            // The multiplier is fixed at 1, so the rate shown is the item's entry in
            // optimalItemProductionRates. For example, a rate of 2.5 is shown as "2.5".
            float cravingMultiplier = 1f;
            float dailyRate = this.productionOutputItemUI.productionData.optimalItemProductionRates[this.productionOutputItemUI.itemStack.itemTypeId] * cravingMultiplier;
            strBld.AppendFormat(this.tooltipStrFormat, this.productionOutputItemUI.itemStack.quantity, this.productionOutputItemUI.itemStack.itemTypeId.ToName(), dailyRate.ToString("0.0"));
            GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.ITEM_SHORT, this.productionOutputItemUI.itemStack.itemTypeId, strBld.ToString().ParseGameText());
        }
        else if (this.productionOutputItemUI.miscCategory != Game.MiscellaneousCategory._NONE)
        {
            GameUI.instance.uiTooltip2UI.Activate(this, this.productionOutputItemUI.miscCategory);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // Production mode is turned on for every click, even when neither branch below selects
        // anything.
        GameUI.instance.globalStoragePanelUI.productionModeTgl.isOn = true;
        if (this.productionOutputItemUI.itemStack != null)
        {
            GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectResource(this.productionOutputItemUI.itemStack.itemTypeId);
        }
        else if (this.productionOutputItemUI.miscCategory == Game.MiscellaneousCategory.TREES)
        {
            GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectResource(ItemID.SAPLING);
        }
    }
}
