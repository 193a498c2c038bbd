/*
 * On pointer enter, shows the tooltip in whatever mode is set in the mode field.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerBase : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public UITooltip2UI.Mode mode;

	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, mode);
	}
}
