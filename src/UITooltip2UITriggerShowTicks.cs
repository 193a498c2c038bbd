/*
 * On hover, shows the configured tick count as a tooltip, but only when tick display or dev tools
 * are on.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class UITooltip2UITriggerShowTicks : UITooltip2UITrigger, IPointerEnterHandler
{
	public int ticks;

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (ProjectRomeUser.me.isTickDisplayed || ResourceSingleton<DevTools>.Instance.isOn)
		{
			GameUI.instance.uiTooltip2UI.Activate(this, ticks.ToString(), "");
		}
	}
}
