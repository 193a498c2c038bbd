/*
 * Saves the scenario being edited while a message is shown, after a short delay that starts once
 * opening has finished. If the saved scenario is verified playable, a saved message is shown and
 * the window closes. Otherwise an alert is opened and the closing animation is shortened. If
 * saving throws, an overlay alert closes this window and the exception is logged.
 */
using System;
using System.Collections;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;

public class SavingScenarioWindowParams : WindowParams
{
    public ScenarioGame.Type scenarioType;
    public string scenarioFilename;
    public bool keepWorkshopId;
    public string message = "";
}

public class SavingScenarioWindow : ProjectRomeWindow
{
    public TextMeshProUGUI messageLbl;

    private SavingScenarioWindowParams param;
    
    /// <summary>
    /// Copied into animationLength when the window closes. It is 1 second by default and 0.1 after
    /// an unverified save.
    /// </summary>
    float overrideAnimationLength = 1f;

    private IEnumerator SaveGame()
    {
        yield return new WaitForSeconds(0.1f);

        try
        {
            ScenarioGame scenarioGame = ResourceSingleton<ScenarioManager>.Instance.SaveScenarioGame(param.scenarioType, Game.instance, param.scenarioFilename, param.keepWorkshopId);
            GC.Collect();
            
            // An unverified scenario has still been saved by this point; the player is only
            // warned.
            if (scenarioGame.isVerifiedPlayable)
            {
                messageLbl.text = LocalizationManager.GetTranslation("MapSaved");
                CloseSelf();
            }
            else
            {
                overrideAnimationLength = 0.1f;
                // This alert opens as a normal window rather than as an overlay, and this branch
                // does not call CloseSelf.
                WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams
                {
                    message = LocalizationManager.GetTranslation("MapSavedFailVer"),
                });
            }
        }
        catch (Exception exception)
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>( new AlertWindowParams
            {
                message = "Couldn't save scenario - " + exception.Message,
                closeFunc = () => { CloseSelf(); }
            });

            Debug.LogException(exception);
        }
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as SavingScenarioWindowParams;
        
        if(string.IsNullOrEmpty(param.message))
        {
            param.message = LocalizationManager.GetTranslation("SavingMap");
        }
        
        messageLbl.text = param.message;

        return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();
        
        StartCoroutine(SaveGame());
    }
    
    protected override IEnumerator ProcessClose()
    {
        animationLength = overrideAnimationLength;

        yield return StartCoroutine(base.ProcessClose());
    }
}
