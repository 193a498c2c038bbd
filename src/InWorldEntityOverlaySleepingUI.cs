/*
 * Shows a sleeping marker over a building for one unit. Hovering explains why the unit is idle,
 * and clicking opens the building's production section. Activate starts no periodic refresh and
 * there is no Refresh override, so the reason is read fresh on each hover.
 */
using I2.Loc;
using UnityEngine.EventSystems;

public class InWorldEntityOverlaySleepingUI : InWorldEntityOverlayBaseUI {
	private Building building;
	private Unit unit;

	public void Init(Entity entity, int priority, Unit unit) {
		this.building = entity as Building;
		this.unit = unit;
		base.Init(entity, priority);
	}

	public override void Activate() {
        base.Activate();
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

		BuildingIdleWorkerReason reason = building.GetReasonForIdleWorker();
		string reasonString = Lexicon.GetIdleReason(reason);
		// The <natres> placeholder is filled only for the NoNaturalResources reason type. It uses
		// the resource's ToName result directly, with no further natural-resource conversion.
		if (reason.reasonType == BuildingIdleWorkerReason.ReasonType.NoNaturalResources) {
			reasonString = reasonString.Replace("<natres>", building.productionData.targetNaturalResourceTypeId.ToName());
		}

		GameUI.instance.uiTooltip2UI.Activate(
			this,
			"UnitState_Idle".Loc(),
			"BotSleepingReason".Loc().FormatString(unit.GetName(), reasonString).ParseGameText()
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
