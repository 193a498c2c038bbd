/*
 * On pointer enter, shows the speed-up tooltip when dir is UP and the speed-down tooltip
 * otherwise, so any value other than UP falls to the down case.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITooltip2UITriggerChangeGameSpeed : UITooltip2UITrigger, IPointerEnterHandler, IEventSystemHandler
{
	public enum Direction
	{
		UP,
		DOWN
	}

	public Direction dir;

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (dir == Direction.UP)
		{
			GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.CHANGE_GAME_SPEED_UP);
		}
		else
		{
			GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.CHANGE_GAME_SPEED_DOWN);
		}
	}
}
