/*
 * Its only handler moves from this intro to the multiplayer menu.
 */
using MiroRix.Network;
using MiroRix.UI;
using Steamworks;
using UnityEngine;

public class MultiplayerIntroWindow : ProjectRomeWindow
{
	public void ClickOk()
	{
		WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
	}
}
