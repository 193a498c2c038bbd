/*
 * Alert icon for a road bridge that has no construction yard. Once active, it refreshes every half
 * second. On hover in select mode it shows a localized alert tooltip. A left click selects its
 * inherited entity on the road bridge main panel section.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class InWorldRoadBridgeSegmentOverlayNoConstructionYardUI : InWorldEntityOverlayBaseUI
{
	public override void Activate()
	{
		base.Activate();
		StartRefresh(GameUI.RefreshType.HALF_SECOND);
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (ValidatePointerInteraction(eventData))
		{
			GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert"), LocalizationManager.GetTranslation("AlertRoadBridgeNoConstructionYard"));
			base.OnPointerEnter(eventData);
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		if (ValidatePointerInteraction(eventData) && ValidatePointerClick(eventData))
		{
			GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section.ROADBRIDGE_MAIN);
			base.OnPointerDown(eventData);
		}
	}
}
