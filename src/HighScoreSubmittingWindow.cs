/*
 * Uploads the multiplayer game result as soon as the window opens and shows upload progress in a
 * fill bar. The window listens to MultiplayerManager's upload-result event only while enabled. A
 * failed result opens an alert showing the error, and closing either alert opens
 * HostMultiplayerWindow. When the network manager is busy, nothing is sent and the bar stays
 * empty.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using MiroRix.UI;
using MiroRix.Network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class HighScoreSubmittingWindow : ProjectRomeWindow {
    
    public TextMeshProUGUI progressMessageLbl;
    public SlicedFilledImage progressImg;

    // PROCESSES ///////////////////////////////////////////////////////////////////////////////////
    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        // Resetting the bar keeps it from showing the fill from an earlier upload.
        progressImg.fillAmount = 0;
        SubmitHighScore();
        yield return base.ProcessOpen(parameters);
    }

    protected override void Enable() {
        base.Enable();
        // Subscribing here and unsubscribing in Disable keeps a reopened window from receiving
        // each result more than once.
        ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult += InstanceOnonUploadMultiplayerNewGameResult;
    }

    protected override void Disable() {
        ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult -= InstanceOnonUploadMultiplayerNewGameResult;
        base.Disable();
    }

    private void InstanceOnonUploadMultiplayerNewGameResult(MultiplayerManager.MultiplayerResult obj) {
        Debug.LogFormat("Upload MultiplayerResult - obj: {0}", obj.wasSuccessful);
        // A successful result takes no action here.
        if (!obj.wasSuccessful) {
            WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams {
                message = obj.error,
                closeFunc = () => 
                { 
                    WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
                }
            });
        }
    }

    private void SubmitHighScore() {
        if (GameNetworkManager.instance.IsBusy()) {
            return;
        }

        // When no request comes back, an alert titled "Error" opens as an overlay, and this method
        // stops before sending.
        HTTPRequest request = ResourceSingleton<MultiplayerManager>.Instance.UploadMultiplayerGame(null);
        if (request == null)
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams {
                title = "Error",
                closeFunc = () => 
                { 
                    WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
                }
            });
            return;
        }

        // The progress handler is attached before Send so it catches every progress callback.
        request.OnUploadProgress += OnUploadProgress;
        request.Send();
    }
    
    // HANDLER /////////////////////////////////////////////////////////////////////////////////////
    private void OnUploadProgress(HTTPRequest originalrequest, long uploaded, long uploadlength)
    {
        // Casting to float before dividing avoids integer division, which would give 0 until the
        // upload finished. For example, 512 of 2048 bytes gives 0.25.
        var progress = (float)uploaded / uploadlength;
        progressImg.fillAmount = progress;
    }
}
