/*
 * On pointer enter, shows the construction time tooltip; the base trigger withdraws it later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerConstructionTime : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.CONSTRUCTION_TIME);
	}
}
