/*
 * Feedback window that logs an analytics event on open and on each link click, and opens
 * community, email or social links.
 */
using System.Collections;
using MiroRix.UI;

public class FeedbackWindow : ProjectRomeWindow {
	
	/// <summary>
	/// Back goes to the screen that fits the current mode: it closes in game, opens the scenario
	/// menu in the editor, and otherwise opens the options window.
	/// </summary>
	public void ClickDoBack() {
		if (CoreManager.instance.IsInGame()) {
			CloseSelf();
		} else if (CoreManager.instance.IsInScenarioEditor()) {
			WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
		} else {
			WindowManager.instance.OpenWindow<OptionsWindow>();
		}
	}

	public void ClickDoCommunity() {
		UnityEngine.Analytics.Analytics.CustomEvent("Click_Community");
		// The community link opens only on the Steam platform type, while the analytics event is
		// logged on every platform.
		if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam) {
			UnityEngine.Application.OpenURL("https://studio.example/community");
		}
	}

	public void ClickEmail() {
		UnityEngine.Analytics.Analytics.CustomEvent("Click_Email");
		UnityEngine.Application.OpenURL("mailto:info@studio.example");
	}

	public void ClickTwitter() {
		UnityEngine.Analytics.Analytics.CustomEvent("Click_Twitter");
		UnityEngine.Application.OpenURL("http://twitter.com/examplestudio");
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters) {
		UnityEngine.Analytics.Analytics.CustomEvent("Open_Feedback");
		return base.ProcessOpen(parameters);
	}
}
