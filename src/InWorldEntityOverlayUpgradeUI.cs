/*
 * Shows a building's upgrade progress as fill images, refreshed on the QUICK schedule after
 * Activate. Hovering shows the next age's name in the upgrade status title with an empty body, and
 * clicking opens the building's upgrade section. It overrides the two-argument Init, so it needs
 * no data beyond the entity and priority.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InWorldEntityOverlayUpgradeUI : InWorldEntityOverlayBaseUI {
	public Image fillNegImg;
	public Image fillImg;
	public Image fillInsideImg;
	public TMPro.TextMeshProUGUI amountLbl;

	private Building building;

	public override void Init(Entity entity, int priority) {
		this.building = entity as Building;

		base.Init(entity, priority);
	}

	public override void Activate() {
		base.Activate();

		StartRefresh(GameUI.RefreshType.QUICK);
	}

	public override void Deactivate() {
		building = null;
		base.Deactivate();
	}

    public override void Refresh() {
		float progress = building.GetUpgradeProgress();

		// fillNegImg holds the remainder, so a progress of 0.25 gives 0.25 on both fill images and
		// 0.75 on fillNegImg.
		fillImg.fillAmount = fillInsideImg.fillAmount = progress;
		fillNegImg.fillAmount = 1f - progress;
    }

    public override void OnPointerEnter(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}

		GameUI.instance.uiTooltip2UI.Activate(
			this,
			"BuildingUpgradeStatus".Loc().FormatString(building.age.ToNextAge().ToName()),
			""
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

		GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_UPGRADE);
		base.OnPointerDown(eventData);
	}
}
