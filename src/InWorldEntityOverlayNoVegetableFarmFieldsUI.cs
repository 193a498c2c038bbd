/*
 * Alert overlay on a building. Hovering shows the Alert title with the AlertVegetableFarmFields
 * text, and clicking opens the building's structures section. No building is cached; the base
 * entity is cast to Building when clicked. Activate also starts a half-second refresh, which runs
 * the inherited Refresh.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayNoVegetableFarmFieldsUI : InWorldEntityOverlayBaseUI
{
	public override void Activate()
	{
		base.Activate();
		this.StartRefresh(GameUI.RefreshType.HALF_SECOND);
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert", true, 0, true, false, null, null), LocalizationManager.GetTranslation("AlertVegetableFarmFields", true, 0, true, false, null, null));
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
		GameUI.instance.SelectEntity(this.entity as Building, EntityInfo2PanelUI.Section.BUILDING_STRUCTURES);
		base.OnPointerDown(eventData);
	}
}
