/*
 * On pointer enter, shows a MESSAGE tooltip titled with the entry's score formatted as game time.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UIRankingScore : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public PlayScenario3WindowRankingEntryUI entryUI;

	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, entryUI.score.FormatGameTime());
	}
}
