/*
 * On pointer enter, shows the construction energy bar tooltip, whose title embeds the player's
 * energyPotentialIncConstruction.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerEnergyBarConstruction : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.ENERGY_BAR_CONSTRUCTION);
	}
}
