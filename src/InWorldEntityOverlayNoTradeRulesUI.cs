/*
 * Alert overlay on a building. Hovering shows the Alert title with the AlertTradeTerminalNoRules
 * text, and clicking opens the building's trade terminal orders section. Init caches the entity
 * cast to Building and Deactivate clears it. Activate only calls the base, so no refresh cycle
 * starts. Failed base pointer checks end either handler early.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayNoTradeRulesUI : InWorldEntityOverlayBaseUI
{
	public override void Init(Entity entity, int priority)
	{
		this.building = (entity as Building);
		base.Init(entity, priority);
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		this.building = null;
		base.Deactivate();
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert", true, 0, true, false, null, null), LocalizationManager.GetTranslation("AlertTradeTerminalNoRules", true, 0, true, false, null, null));
		base.OnPointerEnter(eventData);
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		if (!base.ValidatePointerClick(eventData))
		{
			return;
		}
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_TRADE_TERMINAL_ORDERS);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
