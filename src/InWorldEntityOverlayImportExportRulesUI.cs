/*
 * Overlay tied to a building. Hovering shows the TooltipImportExportRules text, and clicking opens
 * that building's deconstruction section in the info panel. Init stores the entity cast to
 * Building and Deactivate clears it, so both handlers expect to run between those two calls. Each
 * handler returns early if the base pointer checks fail.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayImportExportRulesUI : InWorldEntityOverlayBaseUI
{
	public override void Init(Entity entity, int priority)
	{
		this.building = (entity as Building);
		base.Init(entity, priority);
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
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("TooltipImportExportRules", true, 0, true, false, null, null), "");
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_DECONSTRUCTION);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
