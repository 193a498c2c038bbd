/*
 * Map editor menu that routes each button to a scenario window and returns to the main menu on
 * close or right-click. The play-user, play-core and load buttons show only while dev tools are
 * on. Their state is set at open and kept in step by the toggle event subscribed between Enable
 * and Disable.
 */
using System;
using System.Collections;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using MiroRix.Network;

public class MapEditorMenuWindow : ProjectRomeWindow
{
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
        DevTools.onToggled -= DevTools_onToggled;
    }

    /// <summary>
    /// One flag drives all three dev-only buttons together.
    /// </summary>
    void DevTools_onToggled(bool isOn)
    {
        playUserMapsBtn.gameObject.SetActive(isOn);
        playCoreMapsBtn.gameObject.SetActive(isOn);
        loadMapBtn.gameObject.SetActive(isOn);
    }


    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);

        return base.ProcessOpen(parameters);
    }

    protected override void OnRightClick()
    {
        DoClose();
    }

    /// <summary>
    /// Closing opens the main menu instead of closing this window itself.
    /// </summary>
    private void DoClose()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }

    public void ClickExistingScenarios()
    {
        WindowManager.instance.OpenWindow<ScenarioManagerWindow>();
    }

    public void ClickLoadScenario()
    {
        WindowManager.instance.OpenWindow<LoadScenarioWindow>();
    }

    /// <summary>
    /// The user and core play buttons open the same scenario list, differing only in type.
    /// </summary>
    public void ClickPlayUserScenarios()
    {
        WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams
        {
            type = ScenarioGame.Type.User,
        });
    }

    public void ClickPlayCoreScenarios()
    {
        WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams
        {
            type = ScenarioGame.Type.Core,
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
