/*
 * Forwards the replay follow toggle and the cancel button to Game.instance.
 */
using UnityEngine;

public class ReplayWidget : BaseMonoBehaviour 
{
	public void OnToggleFollow(bool isOn) 
	{
		Game.instance.SetReplayFollow(isOn);
	}

	public void ClickCancel()
	{
		Game.instance.CancelReplay();
	}
}
