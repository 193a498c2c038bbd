/*
 * Base for tooltip triggers: pointer exit or disabling withdraws this trigger from the shared
 * tooltip, which hides only when no trigger remains. ValidatePointerClick accepts left-button
 * events only.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITrigger : BaseMonoBehaviour, IPointerExitHandler, IEventSystemHandler, IPointerDownHandler
{
	public virtual void OnPointerDown(PointerEventData eventData)
	{
	}

	public virtual void OnPointerExit(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Deactivate(this);
	}

	protected virtual void OnDisable()
	{
		if (GameUI.instance.uiTooltip2UI != null)
		{
			GameUI.instance.uiTooltip2UI.Deactivate(this);
		}
	}

	protected bool ValidatePointerClick(PointerEventData eventData)
	{
		return eventData.button == PointerEventData.InputButton.Left;
	}
}
