/*
 * Shown before sandbox play. Confirming records in PlayerPrefs that it has been seen and opens the
 * sandbox play window; two other buttons open external web pages.
 */
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;

public class SandboxIntroWindow : ProjectRomeWindow
{
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI mainLbl;

    public void ClickOk()
    {
        PlayerPrefs.SetInt("PP_SEEN_SANDBOX_INTRO", 1);
        WindowManager.instance.OpenWindow<PlaySandboxWindow>();
    }

    public void ClickFeatureBoard()
    {
        Application.OpenURL("https://featureboard.example/");
    }
    
    public void ClickDiscord()
    {
        Application.OpenURL("https://discord.gg/example");
    }
}
