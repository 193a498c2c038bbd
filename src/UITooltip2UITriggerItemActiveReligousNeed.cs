/*
 * Builds a tooltip for one religious-need row. The tooltip gives the item category used each day,
 * the energy it makes and, when they are not zero, how many items are needed and how many are en
 * route. A click switches the global storage panel to production mode and selects that category.
 */
using System.Text;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemActiveReligousNeed : UITooltip2UITrigger, IPointerEnterHandler
{
    public EntityBuildingReligousNeedsRowUI activeNeedRow;

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Refresh();
    }

    private void Refresh()
    {
        StringBuilder builder = new StringBuilder();
        // The arguments are out of order on purpose: {1} is the daily rate, turned from
        // consumptionTime by ToGameDayRateFromSeconds and shown to one decimal, and {0} is the
        // category name.
        builder.AppendFormat("Consumes {1} <cat>{0}</cat> each day to generate {2} Energy", Lexicon.GetName(activeNeedRow.activeNeed.info.itemCategory), NumberExtensions.ToGameDayRateFromSeconds(activeNeedRow.activeNeed.info.consumptionTime).ToString("0.0"), activeNeedRow.activeNeed.energyPotential);
        // A blank line splits the header from the count lines, but only when at least one count
        // line follows, since each count line adds its own line break.
        if ((activeNeedRow.itemUI.urgentDemandCount > 0) || (activeNeedRow.itemUI.enRouteCount > 0))
        {
            builder.AppendLine();
        }
        if (activeNeedRow.itemUI.urgentDemandCount > 0)
        {
            builder.AppendLine();
            builder.AppendFormat("{0} <cat>{1}</cat> needed", activeNeedRow.itemUI.urgentDemandCount, Lexicon.GetName(activeNeedRow.activeNeed.info.itemCategory));
        }
        if (activeNeedRow.itemUI.enRouteCount > 0)
        {
            builder.AppendLine();
            builder.AppendFormat("{0} <cat>{1}</cat> en route", activeNeedRow.itemUI.enRouteCount, Lexicon.GetName(activeNeedRow.activeNeed.info.itemCategory));
        }
        GameUI.instance.uiTooltip2UI.Activate(this, activeNeedRow.activeNeed.info.itemCategory, builder.ToString().ParseGameText());
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // Production mode is switched on before the category is selected in the grid.
        GameUI.instance.globalStoragePanelUI.productionModeTgl.isOn = true;
        GameUI.instance.globalStoragePanelUI.itemGridUI.ForceSelectItemCategory(activeNeedRow.activeNeed.info.itemCategory);
    }
}
