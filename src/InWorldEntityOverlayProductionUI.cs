/*
 * Shows an item icon and a rate label over a building, giving the building's optimal production
 * rate for one item type. Init sets the building, the item and the icon sprite. Activate starts a
 * half-second refresh that rereads the rate. Hovering shows a tooltip with the building name, rate
 * and item name, and clicking selects the building's production section. Deactivate clears only
 * the building reference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class InWorldEntityOverlayProductionUI : InWorldEntityOverlayBaseUI {
	public Image iconImg;
	public TextMeshProUGUI rateLbl;
	
	private Building building;
	private ItemID itemTypeId;

	public void Init(Entity entity, int priority, ItemID itemTypeId) {
		this.building = entity as Building;
		this.itemTypeId = itemTypeId;

		this.iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId);

		base.Init(entity, priority);
	}

	public override void Activate() {
		base.Activate();

		StartRefresh(GameUI.RefreshType.HALF_SECOND);
	}

	public override void Deactivate() {
		building = null;
		base.Deactivate();
	}

	public override void Refresh() {
		float multiplier = 1f;
		float rate;
		// The rate is formatted with one decimal, so 3 shows as "3.0" and 2.5 as "2.5". An item
		// with no entry in optimalItemProductionRates is logged and shown as "?" instead of
		// throwing.
		if (building.productionData.optimalItemProductionRates.TryGetValue(itemTypeId, out rate)) {
			rateLbl.text = (rate * multiplier).ToString("0.0");
		} else {
			Debug.LogFormat("optimalItemProductionRates entry not found - itemTypeId: {0}, building: {1}", itemTypeId, building);
			rateLbl.text = "?";
		}
	}

	public override void OnPointerEnter(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}

		// As in Refresh, a missing rate entry for the item is shown as "?".
		float multiplier = 1f;
		float rate;
		string rateText = building.productionData.optimalItemProductionRates.TryGetValue(itemTypeId, out rate) ? (rate * multiplier).ToString("0.0") : "?";
		GameUI.instance.uiTooltip2UI.Activate(
			this,
			"OverlayProduction".Loc().FormatString(itemTypeId.ToName()),
			"OverlayProductionDetails".Loc().FormatString(
				building.GetName().ToBuildingInstance(),
				rateText,
				itemTypeId.ToName().ToItemName()
			)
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
