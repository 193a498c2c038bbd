/*
 * One button opens the testers' group page in the Steam overlay; OK opens the map editor menu.
 */
using MiroRix.UI;
using Steamworks;

public class WorkshopTesterIntroWindow : ProjectRomeWindow
{
	public void ClickOpenGroup()
	{
		SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/groups/example-testers");
	}

	public void ClickOk()
	{
		WindowManager.instance.OpenWindow<MapEditorMenuWindow>();
	}
}
