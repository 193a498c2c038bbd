/*
 * On pointer enter, shows the current energy bar tooltip, whose title embeds the player's
 * energyGenerated.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerEnergyBarCurrent : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.ENERGY_BAR_CURRENT);
	}
}
