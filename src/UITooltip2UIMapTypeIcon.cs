/*
 * On pointer enter, shows a MESSAGE tooltip titled with the linked icon's scenario game type name.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UIMapTypeIcon : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public MapTypeIconUI mapTypeIconUI;

	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, mapTypeIconUI.scenarioGameType.ToName());
	}
}
