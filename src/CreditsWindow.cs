/*
 * Credits screen whose buttons open external profile pages in the system browser, and whose close
 * button returns to the menu matching the current mode.
 */
using MiroRix.UI;
using UnityEngine;

public class CreditsWindow : ProjectRomeWindow
{
	protected override void OnRightClick()
	{
		WindowManager.instance.OpenWindow<MainMenuWindow>();
	}

	/// <summary>
	/// Close checks in-game first, then the scenario editor, and otherwise opens the main menu;
	/// right-click always opens the main menu.
	/// </summary>
	public void ClickClose()
	{
		if (CoreManager.instance.IsInGame())
		{
			WindowManager.instance.OpenWindow<GameMenuWindow>();
		}
		else if (CoreManager.instance.IsInScenarioEditor())
		{
			WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
		}
		else
		{
			WindowManager.instance.OpenWindow<MainMenuWindow>();
		}
	}

	public void ClickRich()
	{
		Application.OpenURL("https://profile-a.example/");
	}

	public void ClickJoe()
	{
		Application.OpenURL("https://profile-b.example/");
	}

	public void ClickNick()
	{
		Application.OpenURL("https://profile-b.example/");
	}

	public void ClickSam()
	{
		Application.OpenURL("https://profile-c.example/");
	}

	public void ClickChris()
	{
		Application.OpenURL("https://profile-b.example/");
	}
}
