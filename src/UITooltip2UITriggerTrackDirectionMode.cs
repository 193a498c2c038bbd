/*
 * On hover, shows the localized name of the chosen track direction mode as a message tooltip.
 */
using UnityEngine.EventSystems;

public class UITooltip2UITriggerTrackDirectionMode : UITooltip2UITrigger, IPointerEnterHandler
{
	public TrackDirectionMode mode;

	public void OnPointerEnter(PointerEventData eventData)
	{
		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, Lexicon.GetName(mode));
	}
}
