/*
 * On hover, shows the localized name of the chosen track land mode as a message tooltip.
 */
using UnityEngine.EventSystems;

public class UITooltip2UITriggerTrackLandMode : UITooltip2UITrigger, IPointerEnterHandler
{
	public TrackLandMode mode;

	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, Lexicon.GetName(mode));
	}
}
