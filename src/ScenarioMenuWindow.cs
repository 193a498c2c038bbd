/*
 * Acts as the scenario editor's menu. Its buttons either open other windows through WindowManager,
 * start a test through MapEditorUI, or quit to the main menu. It listens to DevTools.onToggled
 * only while enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;

public class ScenarioMenuWindow : ProjectRomeWindow {
    public Button testBtn;

    protected override void Enable() {
        base.Enable();

        DevTools.onToggled += DevTools_onToggled;
    }

    protected override void Disable() {
        base.Disable();

        DevTools.onToggled -= DevTools_onToggled;
    }

    private void DevTools_onToggled(bool isOn) {
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        
        // Passes the current DevTools state to the toggle handler once on open, because the event
        // fires only on later changes.
        DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);

        return base.ProcessOpen(parameters);
    }

    /// <summary>
    /// A right click closes this menu, the same as the close button.
    /// </summary>
    protected override void OnRightClick() {
        Debug.LogFormat("ScenarioMenuWindow.OnRightClick");
        CloseSelf();
    }

    #region UI Callbacks

    public void ClickClose() {
        CloseSelf();
    }

    public void ClickTestScenario() {
        MapEditorUI.instance.TestScenario();
    }

    public void ClickSave() {
        WindowManager.instance.OpenWindow<SaveScenarioWindow>();
    }
    public void ClickSaveAs() {
        WindowManager.instance.OpenWindow<SaveScenarioWindow>();
    }

    public void ClickMyMaps() {
        WindowManager.instance.OpenWindow<ScenarioManagerWindow>();
    }

    public void ClickOptions() {
        WindowManager.instance.OpenWindow<OptionsWindow>();
    }

    public void ClickHelp() {
    }

    public void ClickQuit() {
        CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
    }

    #endregion
}
