/*
 * Overlay that shows a building's hit points as a fill bar, refreshed every half second while
 * active. Its tooltip shows current and total hit points, and clicking opens the building's
 * military section. Deactivate clears the cached building, so Refresh must only run after Init.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using UnityEngine;
using TMPro;

public class InWorldEntityOverlayMilitaryUI : InWorldEntityOverlayBaseUI
{
	[Header("Damage")]
	public Image fillImg;

	public Image fillNegImg;

	public Image hitPointsImg;

	public Sprite redCircleSpr;

	public Sprite whiteCircleSpr;

	public TextMeshProUGUI amountLbl;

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

	public override void Refresh()
	{
		// The factor fills the main bar and the remainder fills the negative bar: a factor of 0.6
		// gives 0.6 and 0.4.
		float hitPointsFactor = this.building.militaryData.GetHitPointsFactor();
		this.fillImg.fillAmount = hitPointsFactor;
		this.fillNegImg.fillAmount = 1f - hitPointsFactor;
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		// The localized template receives the current hit points and then the total hit points as
		// its two integer arguments.
		GameUI.instance.uiTooltip2UI.Activate(this, ReusableData.FormatString<int, int>(LocalizationManager.GetTranslation("OverlayMilitaryHitPoints", true, 0, true, false, null, null), this.building.militaryData.GetCurrentHitPoints(), this.building.militaryData.GetTotalHitPoints()), "");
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
