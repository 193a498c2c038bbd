/*
 * Runs the host flow as a chain of polled waits and callbacks. ProcessOpen reconnects, waits for
 * the lobby, clears every seat and starts the upload of the game settings. The upload result comes
 * back through a MultiplayerManager event that Enable subscribes and Disable removes. On success,
 * OnUploadComplete asks the network layer to host a room keyed by the game id.
 * WaitForHostProcessCo then waits for hosting to settle, writes the room properties, seats the
 * host and publishes the settings before switching to the room window. A failure at any stage
 * opens an alert leading back to a menu, or shows the inline error group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiroRix.Network;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Hosts a new multiplayer game: uploads the scenario, mods and settings, creates the room, writes
/// its properties with the host in its seat, then opens the room window.
/// </summary>
public class HostMultiplayerUploadingWindow : ProjectRomeWindow
{
    public TextMeshProUGUI progressMessageLbl;
    /// <summary>
    /// Filled from 0 to 1 by OnUploadProgress while the settings upload runs.
    /// </summary>
    public SlicedFilledImage progressImg;

    /// <summary>
    /// Hidden on open and shown only by WaitForHostProcessCo when hosting fails, so the window
    /// stays up with the message until the player leaves via ClickReturnToMainMenu.
    /// </summary>
    public GameObject errorGrp;
    public TextMeshProUGUI errorLbl;

    /// <summary>
    /// Set at the start of ProcessOpen; every later step reads the game settings from it, and
    /// UploadHostGame writes region and version fields back into them.
    /// </summary>
    private HostMultiplayerUploadingWindowParams param;

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as HostMultiplayerUploadingWindowParams;

        // The room can only be hosted from the lobby, so the connection starts afresh.
        GameNetworkManager.instance.Disconnect();
        GameNetworkManager.instance.InitialiseNetwork("");
        // Both waits poll once per frame, first until the connection is initialised and then until
        // it reaches the lobby, so the upload never starts before the lobby is reached.
        while (!GameNetworkManager.instance.IsConnectionInitialised())
        {
            yield return null;
        }

        while (!GameNetworkManager.instance.IsInLobby())
        {
            yield return null;
        }

        progressMessageLbl.text = "Setting up game";
        errorGrp.SetActive(false);

        // Every seat is free until the room exists; WaitForHostProcessCo seats the host.
        List<MultiplayerPlayerSpec> seats = new List<MultiplayerPlayerSpec>();
        PlayMultiplayerRoomWindow.GetSeats(param.multiplayerGameSettings, seats);
        foreach (MultiplayerPlayerSpec seat in seats)
        {
            seat.actorNumber = -1;
            seat.isHost = false;
        }

        // Reset before each upload so a reopened window does not show the previous fill.
        progressImg.fillAmount = 0f;

        // Returns as soon as the request is sent; the result arrives later through
        // onUploadMultiplayerNewGameResult while the base open carries on.
        UploadHostGame();

        yield return base.ProcessOpen(parameters);
    }

    protected override void Enable()
    {
        base.Enable();

        // Paired with the removal in Disable, so an upload result only reaches this window while
        // it is enabled.
        ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult += OnUploadMultiplayerNewGameResult;
    }

    protected override void Disable()
    {
        base.Disable();

        ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult -= OnUploadMultiplayerNewGameResult;
    }

    private void OnUploadMultiplayerNewGameResult(MultiplayerManager.MultiplayerResult obj)
    {
        Debug.LogFormat("Upload MultiplayerResult - obj: {0}", obj.wasSuccessful);

        // A failed upload shows the server's error text, and closing that alert leads to the
        // multiplayer menu rather than the main menu.
        if (obj.wasSuccessful)
        {
            OnUploadComplete();
        }
        else
        {
            WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams()
            {
                message = obj.error,
                closeFunc = () =>
                {
                    WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
                }
            });
        }
    }

    private void UploadHostGame()
    {
        // Region and versions are stamped onto the settings just before upload so the uploaded
        // record carries the values current at hosting time.
        param.multiplayerGameSettings.serverRegion = GameNetworkManager.instance.GetRegion();
        param.multiplayerGameSettings.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
        param.multiplayerGameSettings.version = ResourceSingleton<ProjectRomeSettings>.Instance.version;

        var http = ResourceSingleton<MultiplayerManager>.Instance.UploadMultiplayerGame(param.multiplayerGameSettings);
        // A null request means nothing was sent, so no result event will ever come; the alert
        // sends the player back to the multiplayer menu instead.
        if (http == null)
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams() { title = "Error", closeFunc = () =>
            {
                WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
            } });

            return;
        }

        // The progress handler is attached before Send so no early progress callback is missed.
        http.OnUploadProgress += OnUploadProgress;
        http.Send();
    }

    private void OnUploadProgress(BestHTTP.HTTPRequest originalrequest, long uploaded, long uploadlength)
    {
        // For example 256 of 1024 bytes gives a fill of 0.25; a zero or negative length shows 0
        // instead of dividing by zero.
        progressImg.fillAmount = uploadlength > 0 ? uploaded / (float)uploadlength : 0f;
    }

    private void OnUploadComplete()
    {
        // The room is created with these keys already declared and empty; their real values are
        // written by WaitForHostProcessCo once the room exists.
        var customProperties = new Dictionary<string, string>()
        {
            {"C0", ""},
            {"GameID", ""},
            {"ScenarioName", ""},
            {"ActivePlayerCount", ""},
            {"Host", ""},
            {"Settings", ""}
        };

        List<MultiplayerPlayerSpec> seats = new List<MultiplayerPlayerSpec>();
        // The seat count read from the settings sets the room's player limit.
        PlayMultiplayerRoomWindow.GetSeats(param.multiplayerGameSettings, seats);

        try
        {
            // If HostGame throws, the coroutine is never started and the alert leads to the main
            // menu.
            GameNetworkManager.instance.HostGame(param.multiplayerGameSettings.gameId, 2, seats.Count, param.multiplayerGameSettings.isPrivateGame, customProperties);
            // Run on CoreManager rather than on this window, so the wait is not tied to this
            // window's own lifetime.
            CoreManager.instance.StartCoroutine(WaitForHostProcessCo());
        }
        catch (Exception e)
        {
            WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams() { message = e.Message, closeFunc = () =>
            {
                WindowManager.instance.OpenWindow<MainMenuWindow>();
            } });
        }
    }

    private IEnumerator WaitForHostProcessCo()
    {
        // Hosting is only judged once the network layer stops reporting busy; IsConnected then
        // decides success or failure.
        while (GameNetworkManager.instance.IsBusy())
        {
            yield return null;
        }

        if (!GameNetworkManager.instance.IsConnected())
        {
            errorGrp.SetActive(true);
            errorLbl.text = "Unable to host game: " + GameNetworkManager.instance.GetError();
            Debug.LogError("Unable to host game: " + GameNetworkManager.instance.GetError());
            yield break;
        }

        MultiplayerGameSettings settings = param.multiplayerGameSettings;

        GameNetworkManager.instance.SetRoomProperty("C0", settings.gameId);
        GameNetworkManager.instance.SetRoomProperty("GameID", settings.gameId);
        GameNetworkManager.instance.SetRoomProperty("ScenarioName", settings.GetScenarioName());
        // Set to 1 because only the host is in the room at this point.
        GameNetworkManager.instance.SetRoomProperty("ActivePlayerCount", "1");
        GameNetworkManager.instance.SetRoomProperty("Host", GameNetworkManager.instance.GetMyName());
        GameNetworkManager.instance.SetRoomProperty("AI", "");
        // BV and V carry the last supported multiplayer versions, not the bundleVersion and
        // version stamped on the uploaded settings.
        GameNetworkManager.instance.SetRoomProperty("BV", ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerBundleVersion.ToString());
        GameNetworkManager.instance.SetRoomProperty("V", ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerVersion);

        // The host takes the seat it last played, else the first human seat.
        PlayMultiplayerRoomWindow.AssignSeat(settings, GameNetworkManager.instance.LocalClientID, GameNetworkManager.instance.LocalNickName, true);

        // The settings are stored as active and published before the room window opens.
        ResourceSingleton<MultiplayerManager>.Instance.activeMultiplayerGameSettings = settings;
        PlayMultiplayerRoomWindow.PublishSettings(settings);

        WindowManager.instance.OpenWindow<PlayMultiplayerRoomWindow>();
    }

    public void ClickReturnToMainMenu()
    {
        // Disconnecting first means leaving here drops the connection and any room it holds.
        GameNetworkManager.instance.Disconnect();
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }
}
