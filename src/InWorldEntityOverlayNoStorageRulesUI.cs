/*
 * Alert overlay on a building. Hovering shows the Alert title with the AlertStorageYardNoRules
 * text, and clicking opens the building's storage section. Init caches the entity cast to Building
 * and Deactivate clears it, and Activate starts no periodic refresh. Each pointer handler passes
 * on to the base handler only after its own checks pass.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayNoStorageRulesUI : InWorldEntityOverlayBaseUI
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
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert", true, 0, true, false, null, null), LocalizationManager.GetTranslation("AlertStorageYardNoRules", true, 0, true, false, null, null));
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_STORAGE);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
