/*
 * On pointer enter, activates the shared tooltip in RELOAD mode with an empty message.
 */
using UnityEngine.EventSystems;

public class UITooltip2UITriggerReload : UITooltip2UITrigger, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.RELOAD, "");
    }
}
