/*
 * On pointer enter, shows the hit points tooltip; the base trigger withdraws it later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerHitPoints : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.HIT_POINTS);
	}
}
