/*
 * On pointer enter, opens the shared tooltip in JOURNEY_TIME mode with an empty message string.
 */
using UnityEngine.EventSystems;

public class UITooltip2UITriggerJourneyTime : UITooltip2UITrigger, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.JOURNEY_TIME, "");
    }
}
