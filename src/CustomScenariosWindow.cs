/*
 * Hub window for custom scenarios in which each click handler opens one scenario window, and close
 * or right-click returns to the main menu. On open, button visibility comes from the runtime: the
 * scenario browser shows in the Unity editor or on a Steam platform build, while the user-map,
 * core-map and load-map buttons show only in the editor. The window subscribes to the static
 * DevTools.onToggled event while enabled and unsubscribes when disabled.
 */
using UnityEngine.UI;
using System.Collections;
using MiroRix.UI;
using UnityEngine;

public class CustomScenariosWindow : ProjectRomeWindow
{
	public Button scenarioBrowserBtn;
	public Button playUserMapsBtn;
	public Button playCoreMapsBtn;
	public Button loadMapBtn;

	protected override void Enable()
	{
		base.Enable();
		DevTools.onToggled += DevTools_onToggled;
	}

	protected override void Disable()
	{
		base.Disable();
		// Removing the handler here matches the subscription in Enable, so a disabled window is
		// not left on the static event.
		DevTools.onToggled -= DevTools_onToggled;
	}

	private void DevTools_onToggled(bool isOn)
	{
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn); // Check for dev mode just in case.
		scenarioBrowserBtn.gameObject.SetActive(UnityEngine.Application.isEditor || ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam);
		playUserMapsBtn.gameObject.SetActive(UnityEngine.Application.isEditor);
		playCoreMapsBtn.gameObject.SetActive(UnityEngine.Application.isEditor);
		loadMapBtn.gameObject.SetActive(UnityEngine.Application.isEditor);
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

	public void ClickUserScenarios()
	{
		WindowManager.instance.OpenWindow<ScenarioBrowserWindow>();
	}

	public void ClickExistingScenarios()
	{
		WindowManager.instance.OpenWindow<ScenarioManagerWindow>();
	}

	public void ClickLoadScenario()
	{
		WindowManager.instance.OpenWindow<LoadScenarioWindow>();
	}

	public void ClickPlayUserScenarios()
	{
		// Both play buttons open PlayScenarioWindow and differ only in the ScenarioGame.Type
		// passed: User here, Core in the handler below.
		WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams
		{
			type = ScenarioGame.Type.User
		});
	}

	public void ClickPlayCoreScenarios()
	{
		WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams
		{
			type = ScenarioGame.Type.Core
		});
	}

	public void ClickNewScenario()
	{
		WindowManager.instance.OpenWindow<NewScenarioWindow>();
	}

	public void ClickClose()
	{
		DoClose();
	}
}
