/*
 * Shows an idle-status marker over a building for one unit. Hovering explains why the unit is
 * idle, and clicking opens the building's production section. Init stores the building and unit
 * before calling the base Init, Activate starts a half-second refresh, and Deactivate clears both
 * references, so the pointer handlers depend on Init having run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InWorldEntityOverlayProductionStatusUI : InWorldEntityOverlayBaseUI {
	private Building building;
	private Unit unit;

	public void Init(Entity entity, int priority, Unit unit) {
		this.building = entity as Building;
		this.unit = unit;
		base.Init(entity, priority);
	}

	public override void Activate() {
		base.Activate();

		StartRefresh(GameUI.RefreshType.HALF_SECOND);
	}

	public override void Deactivate() {	
		building = null;
		unit = null;
		base.Deactivate();
	}

	public override void OnPointerEnter(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}

		string reasonString = Lexicon.GetIdleReason(building.GetReasonForIdleWorker());
		// The idle reason text can hold a <natres> placeholder. It is filled with the localized
		// name of the building's target natural resource only when a target is set.
		if (building.productionData.targetNaturalResourceTypeId != NaturalResourceID._NONE) {
			reasonString = reasonString.Replace("<natres>", building.productionData.targetNaturalResourceTypeId.ToName().ToNaturalResource());
		}

		GameUI.instance.uiTooltip2UI.Activate(
			this,
			"Idle",
			"BotSleepingReason".Loc().FormatString(unit.GetName(), reasonString)
		);
		base.OnPointerEnter(eventData);
	}

	public override void OnPointerDown(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}
		if (!ValidatePointerClick(eventData)) {
			return;
		}

		GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
		base.OnPointerDown(eventData);
	}
}
