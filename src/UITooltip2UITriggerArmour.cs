/*
 * On pointer enter, shows the armour tooltip; the base trigger hides it on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerArmour : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.ARMOUR);
	}
}
