/*
 * Alert overlay on a building. Its hover tooltip passes an empty first text and the
 * AlertProductionStopped text second, and clicking opens the production section. Init caches the
 * entity cast to Building and Deactivate clears it. Activate starts a half-second refresh that
 * runs the inherited Refresh.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayProductionHaltedUI : InWorldEntityOverlayBaseUI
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
		GameUI.instance.uiTooltip2UI.Activate(this, "", LocalizationManager.GetTranslation("AlertProductionStopped", true, 0, true, false, null, null));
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
