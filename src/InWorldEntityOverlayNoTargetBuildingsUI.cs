/*
 * Alert overlay on a building. Hovering shows the Alert title with the AlertChurchTargetBuildings
 * text, and clicking opens the building's priority entities section. Init caches the entity cast
 * to Building and Deactivate clears it. Activate starts a half-second refresh that runs the
 * inherited Refresh, since this class overrides none. Failed base pointer checks end either
 * handler early.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayNoTargetBuildingsUI : InWorldEntityOverlayBaseUI
{
	public override void Init(Entity entity, int priority)
	{
		this.building = (entity as Building);
		base.Init(entity, priority);
	}

	public override void Activate()
	{
		base.Activate();
		this.StartRefresh(GameUI.RefreshType.HALF_SECOND);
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
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert", true, 0, true, false, null, null), LocalizationManager.GetTranslation("AlertChurchTargetBuildings", true, 0, true, false, null, null));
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_PRIORITY_ENTITIES);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
