/*
 * On pointer enter, the virtual Refresh only puts a new empty builder in the static shared field
 * and shows nothing; subclasses can override it.
 */
using I2.Loc;
using System.Text;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerItemProductionIcon : UITooltip2UITrigger, IPointerEnterHandler
{
    public ProductionItemUI productionItemUI;
    private string demandStrFormat = "{0} produced every {1} at a rate of {2}/d";
    private static StringBuilder strBld = new StringBuilder();

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Refresh();
    }

    protected virtual void Refresh()
    {
        strBld = new StringBuilder();
    }
}
