/*
 * On hover, shows the localized name of the chosen track step mode as a message tooltip.
 */
using UnityEngine.EventSystems;

public class UITooltip2UITriggerTrackStepMode : UITooltip2UITrigger, IPointerEnterHandler
{
	public TrackStepMode mode;

	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, Lexicon.GetName(mode));
	}
}
