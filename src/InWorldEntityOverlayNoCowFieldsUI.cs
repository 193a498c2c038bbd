/*
 * Alert overlay on a building. Hovering shows the Alert title with the AlertCowFarmFields text,
 * and clicking opens the building's structures section. Init caches the entity cast to Building
 * and Deactivate clears it. Activate only calls the base, so no periodic refresh is started here.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayNoCowFieldsUI : InWorldEntityOverlayBaseUI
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
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert", true, 0, true, false, null, null), LocalizationManager.GetTranslation("AlertCowFarmFields", true, 0, true, false, null, null));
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_STRUCTURES);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
