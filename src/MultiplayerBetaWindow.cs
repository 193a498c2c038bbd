/*
 * Notice window where close and right-click both open the main menu, while the switch button opens
 * a web page in the system browser.
 */
using MiroRix.UI;
using UnityEngine;

public class MultiplayerBetaWindow : ProjectRomeWindow
{
    protected override void OnRightClick()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }

    public void ClickClose()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }

    public void ClickSwitch()
    {
        Application.OpenURL("https://docs.example/development-branch");
    }
}
