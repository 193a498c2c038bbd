/*
 * Alert overlay for a building whose production data is a BuildingProductionResourceCollectorData.
 * It shows the icon of that collector's target natural resource. Hovering shows the
 * AlertMineNoResource text with the resource's name, and clicking opens the production section.
 * Init caches the Building and Deactivate clears it.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayNoNaturalResourcesUI : InWorldEntityOverlayBaseUI
{
	public override void Init(Entity entity, int priority)
	{
		this.building = (entity as Building);
		// The cast needs productionData to be a BuildingProductionResourceCollectorData; for any
		// other type "as" yields null and this line throws. The sprite is set before base.Init
		// runs.
		this.natResImg.sprite = IconManager.instance.GetSpriteIcon((this.building.productionData as BuildingProductionResourceCollectorData).targetNaturalResourceTypeId);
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
		GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("Alert", true, 0, true, false, null, null), ReusableData.FormatString<string>(LocalizationManager.GetTranslation("AlertMineNoResource", true, 0, true, false, null, null), StringExt.ToNaturalResource(CustomEnumExt.ToName((this.building.productionData as BuildingProductionResourceCollectorData).targetNaturalResourceTypeId))));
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

	public Image natResImg;
}
