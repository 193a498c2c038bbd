/*
 * On hover, opens the shared tooltip in weapon range mode for this trigger.
 */
using UnityEngine.EventSystems;

public class UITooltip2UITriggerWeaponRange : UITooltip2UITrigger, IPointerEnterHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.WEAPON_RANGE);
	}
}
