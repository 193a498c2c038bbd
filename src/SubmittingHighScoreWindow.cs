/*
 * Sends the queued high score to the server, then moves on to the matching game-complete window.
 * Submission starts in OnOpenComplete, after the open animation, by running SubmitScoreCo. That
 * coroutine has HighScoreManager build a submit file and sends it with ResponseFunc as the
 * callback. ResponseFunc clears the file, notifies the network when the game is networked, and
 * opens the single-player or multiplayer result window.
 */
using MiroRix.Network;
using MiroRix.UI;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class SubmittingHighScoreWindowParams : WindowParams {
}

public class SubmittingHighScoreWindow : ProjectRomeWindow {
    public TextMeshProUGUI messageLbl;


    private SubmittingHighScoreWindowParams param;


    protected override void Enable() {
        base.Enable();
    }


    private IEnumerator SubmitScoreCo() {
        // The short wait comes before the try block because C# does not allow yield return inside
        // a try block that has a catch clause.
        yield return new WaitForSeconds(0.05f);

        try {
            string zipPath = ResourceSingleton<HighScoreManager>.Instance.CreateSubmitFile();
            Debug.LogFormat("zipPath: {0}", zipPath);

            ResourceSingleton<HighScoreManager>.Instance.SubmitQueuedHighScore(zipPath, ResponseFunc).Send();
        } catch (Exception e) {
            // If building or sending the file throws, an alert overlay shows the exception
            // message, and closing that alert closes this window.
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams() {
                message = "Couldn't submit high score - " + e.Message,
                closeFunc = delegate { CloseSelf(); }
            });
            Debug.LogException(e);
        }
    }

    private void ResponseFunc(ServerResponse serverResponse) {
        Debug.LogFormat("serverResponse.isSuccess: {0}", serverResponse.isSuccess);
        Debug.LogFormat("serverResponse.message: {0}", serverResponse.message);

        // The "submitted" label, the file clearing and the routing below do not depend on
        // serverResponse.isSuccess, which is only logged.
        messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("ScoreSubmitted");
        ResourceSingleton<HighScoreManager>.Instance.ClearSubmitFile();

        // Networked games first call SendHostScoreSubmitted, then pick the result window by
        // scenario game type. Core_Multiplayer_Coop1 opens GameCompleteWindow, and every other
        // type opens GameCompleteMultiplayerWindow.
        if (Game.instance.networkMode == Game.NetworkMode.NETWORKED) {
            GameNetworkManager.instance.SendHostScoreSubmitted();

            if (Game.instance.scenarioData.scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1) {
                WindowManager.instance.OpenWindow<GameCompleteWindow>();
            } else {
                WindowManager.instance.OpenWindow<GameCompleteMultiplayerWindow>();
            }
        }
        else {
            WindowManager.instance.OpenWindow<GameCompleteWindow>();
        }
    }


    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        param = parameters as SubmittingHighScoreWindowParams;

        messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("SubmittingScore");

        return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete() {
        base.OnOpenComplete();

        StartCoroutine(SubmitScoreCo());
    }

    protected override IEnumerator ProcessClose() {
        // The close animation length is set to one second before the base close runs.
        animationLength = 1f;

        yield return StartCoroutine(base.ProcessClose());
    }
}
