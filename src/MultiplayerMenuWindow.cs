/*
 * A multiplayer mode menu that routes to the coop campaign, competitive and free-play windows, and
 * returns to the main menu on close or right-click. On open it applies the current DevTools state
 * through the same handler that stays subscribed to DevTools toggles while the window is enabled.
 * It also decides whether the coop campaign "new" marker shows.
 */
using System.Collections;
using MiroRix.Network;
using MiroRix.UI;
using Steamworks;
using UnityEngine;

public class MultiplayerMenuWindow : ProjectRomeWindow
{
	public GameObject coopCampaignNewGrp;
	
	private string PP_MP_INTRO = "MultiplayerMenuWindow_PP_MP_INTRO";
	
	protected override void Enable()
	{
		base.Enable();
		DevTools.onToggled += DevTools_onToggled;
	}

	protected override void Disable()
	{
		base.Disable();
		DevTools.onToggled -= DevTools_onToggled;
	}

	private void DevTools_onToggled(bool isOn)
	{
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);

		// The marker shows only when a version has been seen before and it is older than the
		// latest one: seen 0 hides it, seen 2 with latest 3 shows it, and seen 3 with latest 3
		// hides it.
		coopCampaignNewGrp.SetActive(ProjectRomeUser.me.lastSeenNewMultiplayerBundleCoopCampaignVersion > 0 
		                             && ProjectRomeUser.me.lastSeenNewMultiplayerBundleCoopCampaignVersion < ResourceSingleton<ProjectRomeSettings>.Instance.lastNewMultiplayerCoopCampaignBundleVersion);
		
		return base.ProcessOpen(parameters);
	}

	protected override void OnRightClick()
	{
		DoClose();
	}
	
	private void DoClose()
	{
		WindowManager.instance.OpenWindow<MainMenuWindow>();
	}

	public void ClickCoopCampaign()
	{
		WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams()
		{
			mode = PlayScenario3Window.Mode.MPCoop1,
		});
	}
	
	public void ClickCompetitive()
	{
		WindowManager.instance.OpenWindow<PlayMultiplayerCompetitiveWindow>();
	}

	public void ClickFreePlay()
	{
		WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
	}
	
	public void ClickClose()
	{
		DoClose();
	}
}
