/*
 * On pointer enter, shows the bot printer tooltip; the base trigger withdraws it later.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerBotPrinter : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.BOT_PRINTER);
	}
}
