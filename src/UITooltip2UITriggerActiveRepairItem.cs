/*
 * On pointer enter, shows an ITEM tooltip for the first repair item id in the building's military
 * info; the new, empty builder makes the sub message empty.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerActiveRepairItem : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public EntityBuildingMilitaryUI buildingMilitaryUI;

	private StringBuilder strBld = new StringBuilder();

	public void OnPointerEnter(PointerEventData eventData)
	{
		strBld = new StringBuilder();
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.ITEM, buildingMilitaryUI.building.militaryData.GetInfo().zzz_repairItemTypeIds[0], strBld.ToString());
	}
}
