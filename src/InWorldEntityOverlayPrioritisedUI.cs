/*
 * Overlay on a building. Its hover tooltip fills the OverlayPrioritisedBuildingTooltip template
 * with the building's type name, and clicking selects the building with the _AUTO section. Init
 * caches the entity cast to Building and Deactivate clears it.
 */
using UnityEngine.EventSystems;
using I2.Loc;

public class InWorldEntityOverlayPrioritisedUI : InWorldEntityOverlayBaseUI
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

	/// <summary>
	/// Overridden with an empty body, so any refresh of this overlay updates nothing and the base
	/// Refresh is not run.
	/// </summary>
	public override void Refresh()
	{
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!base.ValidatePointerInteraction(eventData))
		{
			return;
		}
		GameUI.instance.uiTooltip2UI.Activate(this, ReusableData.FormatString<string>(LocalizationManager.GetTranslation("OverlayPrioritisedBuildingTooltip", true, 0, true, false, null, null), CustomEnumExt.ToName(this.building.typeId)), "");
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
		GameUI.instance.SelectEntity(this.building, EntityInfo2PanelUI.Section._AUTO);
		base.OnPointerDown(eventData);
	}

	private Building building;
}
