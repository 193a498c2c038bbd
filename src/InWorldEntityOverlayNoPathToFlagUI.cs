/*
 * Alert overlay on a building. Hovering shows the Alert title with the
 * OverlayDemandUI_BuildingNotConnected text, and clicking opens the building's transport
 * connections section. Init caches the entity cast to Building and Deactivate clears it. Activate
 * adds nothing to the base, so no periodic refresh is started. Both handlers return early when the
 * base pointer checks fail.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayNoPathToFlagUI : InWorldEntityOverlayBaseUI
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
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert", true, 0, true, false, null, null), LocalizationManager.GetTranslation("OverlayDemandUI_BuildingNotConnected", true, 0, true, false, null, null));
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_TRANSPORT_CONNECTIONS);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
