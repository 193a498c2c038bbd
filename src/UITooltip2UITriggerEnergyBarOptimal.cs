/*
 * On pointer enter, shows the optimal energy bar tooltip, whose title embeds the player's
 * energyPotential.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerEnergyBarOptimal : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.ENERGY_BAR_OPTIMAL);
	}
}
