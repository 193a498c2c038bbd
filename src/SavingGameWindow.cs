/*
 * Shows a saving message while the game is written, then closes. Saving starts from
 * OnOpenComplete, after the message is on screen, and waits a tenth of a second before writing. In
 * a networked game the host sends save-started and save-complete notices. If the write fails, an
 * alert is shown whose close also closes this window, and the exception is logged. After a
 * successful save, pause is toggled if the game menu had recorded the game as paused.
 */
using System;
using System.Collections;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;

public class SavingGameWindowParams : WindowParams
{
    public string saveName;
    public string message = "";
    public bool isAutosave;
}

public class SavingGameWindow : ProjectRomeWindow
{
    public TextMeshProUGUI messageLbl;

    private SavingGameWindowParams param;

    private IEnumerator SaveGame()
    {
        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
            GameNetworkManager.instance.SendHostSaveStarted();

        yield return new WaitForSeconds(0.1f);

        try
        {
            // If this throws, the completion notice, the saved message and the pause toggle are
            // all skipped and the catch block runs instead.
            ResourceSingleton<SaveGameManager>.Instance.WriteSaveGame(param.saveName, param.isAutosave);
            // A collection is forced straight after writing, while the player is still waiting on
            // the saving message.
            GC.Collect();

            messageLbl.text = LocalizationManager.GetTranslation("GameSaved");

            if (Game.instance.networkMode == Game.NetworkMode.NETWORKED)
                GameNetworkManager.instance.SendHostSaveComplete();

            CloseSelf();

            if ( GameMenuWindow.wasPaused )
            {
                CoreManager.instance.TogglePauseGame();
            }
        }
        catch (Exception exception)
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>( new AlertWindowParams
            {
                message = "Couldn't save game - " + exception.Message,
                closeFunc = () => { CloseSelf(); }
            });

            Debug.LogException(exception);
        }
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as SavingGameWindowParams;

        if(string.IsNullOrEmpty(param.message))
        {
            param.message = LocalizationManager.GetTranslation("SavingGame");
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
        // The closing animation always takes one second here, whatever length was set before.
        animationLength = 1f;

        yield return StartCoroutine(base.ProcessClose());
    }
}
