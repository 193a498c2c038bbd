/*
 * Downloads a multiplayer game by id and then joins its network session, showing download progress
 * on a fill image. When the open finishes, the download starts. On success, StartJoinCo resets the
 * network and waits for the connection and the lobby, then asks to join. The onJoinGame listener
 * is added in Enable and removed in Disable. The listener either opens the room window or shows an
 * alert that returns to the screen the join started from, chosen by joinSource. A failed download
 * reports through the same OnJoinGame path.
 */
using System.Collections;
using BestHTTP;
using MiroRix.UI;
using UnityEngine;
using MiroRix.Network;
using UnityEngine.UI;

public class JoinMultiplayerDownloadingWindowParams : WindowParams
{
    /// <summary>
    /// Picks the screen that the failure alert's OK button returns to.
    /// </summary>
    public MultiplayerManager.JoinSource joinSource;
    public string gameId;
}

public class JoinMultiplayerDownloadingWindow : ProjectRomeWindow
{
    public SlicedFilledImage progressImg;


    private JoinMultiplayerDownloadingWindowParams param;

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // Param must be supplied, because OnOpenComplete and both join callbacks read param.gameId
        // and param.joinSource without a null check.
        param = parameters as JoinMultiplayerDownloadingWindowParams;
        progressImg.fillAmount = 0;

        yield return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();
        DownloadGame(ReusableData.FormatString("{0}", param.gameId));
    }

    protected override void Enable()
    {
        base.Enable();
        GameNetworkManager.instance.onJoinGame.AddListener(OnJoinGame);
    }

    protected override void Disable()
    {
        base.Disable();
        GameNetworkManager.instance.onJoinGame.RemoveListener(OnJoinGame);
    }

    private void OnJoinGame(bool isSuccess, string message)
    {
        Debug.LogFormat("OnJoinGame - isSuccess: {0}, message: {1}", isSuccess, message);

        // The alert puts the localized not-found text, filled with the game id, above the failure
        // message, separated by a blank line.
        if (!isSuccess) // failed
        {
            Debug.Log("Unable to join game: " + GameNetworkManager.instance.GetError());

            WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams()
            {
                message = ReusableData.FormatString("{0}\n\n{1}", ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("MPCouldntFindGame"), param.gameId), message),
                okAction = () =>
                {
                    // CoopCampaign1 returns to the co-op scenario screen, and MultiplayerLobby
                    // returns to the multiplayer menu. Any other source falls back to the main
                    // menu.
                    if (param.joinSource == MultiplayerManager.JoinSource.CoopCampaign1)
                    {
                        WindowManager.instance.OpenWindow<PlayScenario3Window>(new PlayScenario3Window.PlayScenario3WindowParams()
                        {
                            mode = PlayScenario3Window.Mode.MPCoop1,
                        });
                    }
                    else if (param.joinSource == MultiplayerManager.JoinSource.MultiplayerLobby)
                    {
                        WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
                    }
                    else
                    {
                        WindowManager.instance.OpenWindow<MainMenuWindow>();
                    }
                },
            });

            return;
        }

        // A successful join moves to the multiplayer room window.
        WindowManager.instance.OpenWindow<PlayMultiplayerRoomWindow>();
    }

    private void DownloadGame(string gameId)
    {
        progressImg.fillAmount = 0;
        var httpRequest = MultiplayerManager.Instance.DownloadMultiplayerGame(gameId, (resp) =>
        {
            // A failed download fails the join, instead of joining with no game or an earlier one.
            if (!resp.isSuccess)
            {
                OnJoinGame(false, resp.message);
                return;
            }
            OnDownloadComplete();
        });

        // Progress is hooked up before Send is called.
        httpRequest.OnProgress += OnUploadProgress;

        httpRequest.Send();
    }

    private void OnUploadProgress(HTTPRequest originalrequest, long downloaded, long uploadlength)
    {
        // Reports the fraction downloaded as the fill. For example, 512 of 2048 bytes gives 0.25.
        float progPercent = downloaded / (float)uploadlength;
        progressImg.fillAmount = progPercent;
    }

    private void OnDownloadComplete()
    {
        progressImg.fillAmount = 1;
        
        // The coroutine runs on CoreManager, so it keeps running even if this window is
        // deactivated.
        CoreManager.instance.StartCoroutine(StartJoinCo());
    }

    private IEnumerator StartJoinCo()
    {
        // Any existing connection is dropped before the network is initialised again.
        GameNetworkManager.instance.Disconnect();

        if (MultiplayerManager.Instance.activeMultiplayerGameSettings != null)
        {
            Debug.LogFormat("StartJoinCo() - MultiplayerManager.Instance.activeMultiplayerGameSettings.serverRegion: {0}", MultiplayerManager.Instance.activeMultiplayerGameSettings.serverRegion);
            // The server region comes from the active game settings when they are set. Otherwise
            // an empty region string is passed.
            GameNetworkManager.instance.InitialiseNetwork(MultiplayerManager.Instance.activeMultiplayerGameSettings.serverRegion);
        }
        else
        {
            GameNetworkManager.instance.InitialiseNetwork("");
        }

        // Waits until the connection is initialised and the client is also in the lobby, because
        // the join is requested only after both are true.
        while (!GameNetworkManager.instance.IsConnectionInitialised()
               || !GameNetworkManager.instance.IsInLobby())
        {
            yield return null;
        }

        GameNetworkManager.instance.JoinGame(param.gameId);
    }

    /// <summary>
    /// Waits while the network is busy, then opens the room window if connected, or logs the error
    /// and stops.
    /// </summary>
    private IEnumerator WaitForJoin()
    {
        while (GameNetworkManager.instance.IsBusy())
        {
            yield return null;
        }

        if (!GameNetworkManager.instance.IsConnected())
        {
            Debug.LogError("Unable to join game: " + GameNetworkManager.instance.GetError());
            yield break;
        }

        WindowManager.instance.OpenWindow<PlayMultiplayerRoomWindow>();
    }

}
