/*
 * On pointer enter, shows the clearance mode tooltip; the base trigger withdraws it later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UIProductionClearanceMode : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.CLEARANCE_MODE);
	}
}
