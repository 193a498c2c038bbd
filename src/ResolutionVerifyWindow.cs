/*
 * Applies a requested resolution, full-screen mode and cursor confinement as soon as the window
 * opens, then gives the player ten seconds to keep them before putting the old settings back.
 * ProcessOpen records the current resolution, mode and cursor lock state before applying the new
 * ones, so Revert has something to restore. A coroutine counts down on the label once a second and
 * calls Revert when it reaches zero. ProcessClose stops that coroutine, so a window that has
 * closed cannot revert later.
 */
using MiroRix.UI;
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;

public class ResolutionVerifyWindow : ProjectRomeWindow
{
    public TMP_Text revertingLbl;

    private ResolutionVerifyWindowParams param;

    private Coroutine revertCo;

    private Resolution previousResolution;

    private FullScreenMode previousFullScreenMode;

    private bool previouslyWasCursorConstrained; 
    
    /// <summary>
    /// In gameplay or the scenario editor the window just closes; from any other mode the main menu
    /// is opened instead.
    /// </summary>
    private void DoClose()
    {
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY || CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
        {
            CloseSelf();
        }
        else
        {
            WindowManager.instance.OpenWindow<MainMenuWindow>();
        }
    }
    
    private IEnumerator RevertCo()
    {
        // The label shows 10, 9, … 1, each for one second. After 1 has shown for its second, timer
        // reaches 0 and the loop ends, so the revert comes about ten seconds after opening.
        int timer = 10;
        while (timer > 0)
        {
            revertingLbl.text = LocalizationManager.GetTranslation("ResolutionVerify_Message").FormatString(timer);
            yield return new WaitForSeconds(1f);
            timer--;
        }
        
        Revert();
    }
    
    private void Revert()
    {
        Screen.SetResolution(previousResolution.width, previousResolution.height, previousFullScreenMode, previousResolution.refreshRate);
        // Only Confined is remembered, so any other earlier lock state comes back as None.
        Cursor.lockState = previouslyWasCursorConstrained ? CursorLockMode.Confined : CursorLockMode.None;
        WindowManager.instance.OpenWindow<VisualSettingsWindow>();
    }

    protected override IEnumerator ProcessClose()
    {
        if (revertCo != null)
        {
            // Without this, leaving through Keep would still let the countdown run out and revert
            // the settings the player chose to keep.
            StopCoroutine(revertCo);
        }

        return base.ProcessClose();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as ResolutionVerifyWindowParams;

        // These must be read before SetResolution below; otherwise the "previous" values would
        // already be the new ones.
        previousResolution = Screen.currentResolution;
        previousFullScreenMode = Screen.fullScreenMode;
        previouslyWasCursorConstrained = Cursor.lockState == CursorLockMode.Confined;
        Debug.Log($"---param.fullScreenMode:{param.fullScreenMode}, param.newResolution:{param.newResolution}, param.newResolution.refreshRate:{param.newResolution.refreshRate}");
        
        Screen.SetResolution(param.newResolution.width, param.newResolution.height, param.fullScreenMode, param.newResolution.refreshRate);
        Cursor.lockState = param.isCursorConstrained ? CursorLockMode.Confined : CursorLockMode.None;
        // The cursor preference is written as soon as it is applied, before the player has chosen
        // to keep it.
        PlayerPrefs.SetInt("ppCursorConstrained3",param.isCursorConstrained ? 1 : 0);
        
        // The handle is kept so ProcessClose can stop this countdown.
        revertCo = StartCoroutine(RevertCo());

        return base.ProcessOpen(parameters);
    }
    
    public void ClickRevert()
    {
        Revert();
    }

    public void ClickKeep()
    {
        // Stores 1 for any mode other than ExclusiveFullScreen and 0 for exclusive.
        PlayerPrefs.SetInt("ppHasChangedToNonExclusive3", Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen ? 0 : 1);
        
        WindowManager.instance.OpenWindow<OptionsWindow>();
    }
}
