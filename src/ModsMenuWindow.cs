/*
 * Mods menu hub that opens the mod browser in workshop-browsing or manage-my-mods mode, both times
 * with the mods menu as the source type. Close and right-click open the main menu. The window
 * listens for dev-tools toggles while enabled. ProcessOpen also calls that handler once with the
 * current state, so the window starts from the right state even if no toggle event has fired.
 */
using MiroRix.UI;
using System.Collections;

public class ModsMenuWindow : ProjectRomeWindow
{
    #region system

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

    

    #endregion

    #region events

    void DevTools_onToggled(bool isOn)
    {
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

    void DoClose()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }

    public void ClickModBrowser()
    {
        // The same params type serves both buttons, and only pageMode differs between them.
        WindowManager.instance.OpenWindow<ModBrowserWindow>(new ModBrowserWindow.ModBrowserWindowParams()
        {
            sourceType = ModBrowserWindow.SourceType.ModsMenu,
            pageMode = ModBrowserWindow.PageMode.WorkshopBrowser
        });
    }

    public void ClickMyMods()
    {
        WindowManager.instance.OpenWindow<ModBrowserWindow>(new ModBrowserWindow.ModBrowserWindowParams()
        {
            sourceType = ModBrowserWindow.SourceType.ModsMenu,
            pageMode = ModBrowserWindow.PageMode.ManageMyMods
        });
    }

    public void ClickClose()
    {
        DoClose();
    }

    #endregion
}
