using UnityEngine.UI;

/// <summary>
/// Dev tools settings, opened with F9 while dev tools are on in a game.
/// </summary>
public class DevToolSettingsPanel : BaseMonoBehaviour
{
    public Toggle tickDisplayTgl;

    public void Activate()
    {
        tickDisplayTgl.isOn = ProjectRomeUser.me.isTickDisplayed;
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void ClickTickDisplay(bool isOn)
    {
        if (ProjectRomeUser.me.isTickDisplayed != isOn)
        {
            ProjectRomeUser.me.ChangeTickDisplayed(isOn);
        }
    }
}
