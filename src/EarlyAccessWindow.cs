/*
 * Early-access notice whose OK button returns to the main menu and whose two link buttons open
 * external pages in the browser.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;

public class EarlyAccessWindow : ProjectRomeWindow
{
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI mainLbl;

	public void ClickOk()
	{
		WindowManager.instance.OpenWindow<MainMenuWindow>();
	}

	public void ClickTrello()
	{
		Application.OpenURL("https://roadmap-board.example/");
	}

	public void ClickDiscord()
	{
		Application.OpenURL("https://community-chat.example/");
	}
}
