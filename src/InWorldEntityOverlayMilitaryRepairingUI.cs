/*
 * Overlay that shows a building's repair progress as fill bars, refreshed on the quick cycle while
 * active. Hovering shows a fixed Repairing tooltip, and clicking opens the building's military
 * section. Deactivate clears the cached building, so Refresh, which reads it, only works between
 * Init and Deactivate.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class InWorldEntityOverlayMilitaryRepairingUI : InWorldEntityOverlayBaseUI
{
	public Image fillImg;

	public Image fillInsideImg;

	public Image fillNegImg;

	public TextMeshProUGUI amountLbl;

	public override void Init(Entity entity, int priority)
	{
		this.building = (entity as Building);
		base.Init(entity, priority);
	}

	public override void Activate()
	{
		base.Activate();
		this.StartRefresh(GameUI.RefreshType.QUICK);
	}

	public override void Deactivate()
	{
		this.building = null;
		base.Deactivate();
	}

	public override void Refresh()
	{
		// The negative bar gets the remainder, so progress 0.7 sets both main fills to 0.7 and the
		// negative one to 0.3.
		float repairProgress = this.building.militaryData.GetRepairProgress();
		this.fillImg.fillAmount = (this.fillInsideImg.fillAmount = repairProgress);
		this.fillNegImg.fillAmount = 1f - repairProgress;
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		GameUI.instance.uiTooltip2UI.Activate(this, "Repairing", "");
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section.BUILDING_MILITARY);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
