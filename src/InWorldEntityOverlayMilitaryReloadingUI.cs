/*
 * Overlay that shows a building's attack reload progress as fill bars, next to an icon of its
 * attack item. Init caches the Building and picks the icon, Activate starts the quick refresh
 * cycle, and Deactivate drops the cached building. Refresh reads that building, so it must only
 * run between Init and Deactivate. Hovering shows a reload tooltip, and clicking opens the
 * building's military section.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using UnityEngine;
using TMPro;

public class InWorldEntityOverlayMilitaryReloadingUI : InWorldEntityOverlayBaseUI
{
	public Image fillImg;

	public Image fillInsideImg;

	public Image fillNegImg;

	public Image iconImg;

	public TextMeshProUGUI amountLbl;

	public override void Init(Entity entity, int priority)
	{
		this.building = (entity as Building);
		this.iconImg.sprite = IconManager.instance.GetSpriteIcon(this.building.militaryData.GetAttackItemTypeId());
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
		// Progress sets the two main bars the same way and gives the negative bar its complement:
		// 0.25 gives fills of 0.25, 0.25 and 0.75.
		float attackProgress = this.building.militaryData.GetAttackProgress();
		this.fillImg.fillAmount = (this.fillInsideImg.fillAmount = attackProgress);
		this.fillNegImg.fillAmount = 1f - attackProgress;
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		GameUI.instance.uiTooltip2UI.Activate(this, "Reloading " + this.building.militaryData.zzz_loadedAttackItem, "");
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
