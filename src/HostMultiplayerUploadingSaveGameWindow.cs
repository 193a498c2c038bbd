/*
 * Uploads a save game for multiplayer and, for a new game, hosts a room for it. Opening resets and
 * reconnects networking, waits for the lobby and starts the upload, whose progress fills the bar.
 * The upload-result event, subscribed only while enabled, either finishes a live reupload or, for
 * a new game, calls HostGame. HostGame is followed by a coroutine that waits for hosting, writes
 * the room properties including the Base64-encoded settings, and opens the room window. param, set
 * in ProcessOpen, is read throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// isLiveGame marks a reupload of a running game, isResync marks a resync within it, and filePath
/// names the save to upload.
/// </summary>
public class HostMultiplayerUploadingSaveGameWindowParams : WindowParams
{
    public bool isLiveGame;
    public string filePath;
    public MultiplayerGameSettings multiplayerGameSettings;
    public bool isResync;
}

public class HostMultiplayerUploadingSaveGameWindow : ProjectRomeWindow
{
    public TextMeshProUGUI progressMessageLbl;
    public SlicedFilledImage progressImg;

    public GameObject errorGrp;
    public TextMeshProUGUI errorLbl;

    private HostMultiplayerUploadingSaveGameWindowParams param;

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as HostMultiplayerUploadingSaveGameWindowParams;

        // Disconnects and reinitialises before hosting. It then polls once per frame, first until
        // the connection is initialised and then until it is in the lobby.
        GameNetworkManager.instance.Disconnect();
        GameNetworkManager.instance.InitialiseNetwork("");
        while (!GameNetworkManager.instance.IsConnectionInitialised())
        {
            yield return null;
        }

        while (!GameNetworkManager.instance.IsInLobby())
        {
            yield return null;
        }

        // A null param fails this check and falls into the new-game branch.
        if (param?.isLiveGame == true)
        {
            progressMessageLbl.text = LocalizationManager.GetTranslation("MP_ReuploadingGame");
        }
        else
        {
            progressMessageLbl.text = "Setting up game";

            // For a new game every actor number is reset to -1. With teams, the outer loop walks
            // teamSpecs and the inner loop walks their playerSpecs, whatever the loop variables
            // are called.
            if (param.multiplayerGameSettings.teamSpecs.Count > 0)
            {
                foreach (var playerSpec in param.multiplayerGameSettings.teamSpecs)
                {
                    foreach (var teamSpec in playerSpec.playerSpecs)
                    {
                        teamSpec.actorNumber = -1;
                    }
                }
            }
            else
            {
                foreach (var playerSpec in param.multiplayerGameSettings.playerSpecs)
                {
                    playerSpec.actorNumber = -1;
                }
            }
        }

        // The bar starts empty, and the upload begins before the base open sequence runs.
        progressImg.fillAmount = 0f;

        UploadHostGame();

        yield return base.ProcessOpen(parameters);
    }

    protected override void Enable()
    {
        base.Enable();

        // Subscribed only while enabled, so a result that arrives while the window is disabled is
        // not handled.
        ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult +=
            InstanceOnonUploadMultiplayerNewGameResult;
    }

    protected override void Disable()
    {
        base.Disable();

        ResourceSingleton<MultiplayerManager>.Instance.onUploadMultiplayerNewGameResult -=
            InstanceOnonUploadMultiplayerNewGameResult;
    }

    private void InstanceOnonUploadMultiplayerNewGameResult(MultiplayerManager.MultiplayerResult obj)
    {
        Debug.LogFormat("Upload MultiplayerResult - obj: {0}", obj.wasSuccessful);
        // Live reuploads that succeed either finish a resync or reopen the room window; a failed
        // one shows the error group.
        if (param.isLiveGame)
        {
            if (!obj.wasSuccessful)
            {
                errorGrp.SetActive(true);
                errorLbl.text = obj.error;
                return;
            }

            if(param.isResync)
            {
                GameNetworkManager.instance.OnHostResyncUploadComplete();
            }
            else
            {
                WindowManager.instance.OpenWindow<ContinueMultiplayerRoomWindow>(new ContinueMultiplayerRoomWindow.Params()
                {
                    isLiveGame = param.isLiveGame
                });
            }
        }
        else
        {
            // For a new game, success goes on to hosting. Failure shows the error and returns to
            // the load-game window when the alert is closed.
            if (obj.wasSuccessful)
                OnUploadComplete();
            else
            {
                WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams()
                {
                    message = obj.error,
                    closeFunc = () =>
                    {
                        WindowManager.instance.OpenWindow<LoadGameWindow>();
                    }
                });
            }
        }
    }

    private void UploadHostGame()
    {
        Debug.LogFormat("param.filePath: {0}", param.filePath);
        Debug.LogFormat("region: {0}", GameNetworkManager.instance.GetRegion());
        
        var file = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameFile(param.filePath);
        // The region is stored in the settings before they are handed to the upload.
        param.multiplayerGameSettings.serverRegion = GameNetworkManager.instance.GetRegion();
        var http = ResourceSingleton<MultiplayerManager>.Instance.UploadMultiplayerSaveGame(param.multiplayerGameSettings, file);
        // A null request means the upload could not start. An overlay alert then leads back to the
        // host window, and nothing is sent.
        if (http == null)
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams() { title = "Error", closeFunc = () =>
            {
                WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
            } });

            return;
        }

        // Progress is subscribed before Send, so the bar follows the whole upload.
        http.OnUploadProgress += OnUploadProgress;
        http.Send();
    }

    private void OnUploadProgress(BestHTTP.HTTPRequest originalrequest, long uploaded, long uploadlength)
    {
        // Fraction sent: for example, 512 of 2048 bytes fills a quarter of the bar.
        float progress = (uploaded / (float)uploadlength);
        progressImg.fillAmount = progress;
    }

    private void OnUploadComplete()
    {
        // Keys are passed to HostGame with empty values. WaitForHostProcessCo fills them, and also
        // sets AI, BV and V, after hosting finishes.
        var customProperties = new Dictionary<string, string>()
        {
            {"C0", ""},
            {"GameID", ""},
            {"ScenarioName", ""},
            {"ActivePlayerCount", ""},
            {"Host", ""},
            {"Settings", ""}
        };

        try
        {
            GameNetworkManager.instance.HostGame(param.multiplayerGameSettings.gameId, 2, param.multiplayerGameSettings.playerSpecs.Count, param.multiplayerGameSettings.isPrivateGame, customProperties);
            // The wait runs on CoreManager's coroutine host rather than on this window.
            CoreManager.instance.StartCoroutine(WaitForHostProcessCo());
        }
        catch (Exception e)
        {
            // Any exception from hosting shows its message and returns to the main menu when the
            // alert is closed.
            WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams() { message = e.Message, closeFunc = () =>
            {
                WindowManager.instance.OpenWindow<MainMenuWindow>();
            } });
        }
    }

    private IEnumerator WaitForHostProcessCo()
    {
        // Waits frame by frame until networking is no longer busy. If it is not connected after
        // that, hosting failed and the error group shows why.
        while (GameNetworkManager.instance.IsBusy())
        {
            yield return null;
        }

        Debug.Log("Error check: " + GameNetworkManager.instance.GetError());

        if (!GameNetworkManager.instance.IsConnected())
        {
            errorGrp.SetActive(true);
            errorLbl.text = "Unable to host game: " + GameNetworkManager.instance.GetError();
            Debug.LogError("Unable to host game: " + GameNetworkManager.instance.GetError());
            yield break;
        }


        // C0 and GameID both carry the game id.
        GameNetworkManager.instance.SetRoomProperty(
            "C0",
            param.multiplayerGameSettings.gameId);

        GameNetworkManager.instance.SetRoomProperty(
            "GameID", 
            param.multiplayerGameSettings.gameId);

        GameNetworkManager.instance.SetRoomProperty(
            "ScenarioName",
            param.multiplayerGameSettings.scenarioName);

        GameNetworkManager.instance.SetRoomProperty(
            "ActivePlayerCount",
            "1");
        
        GameNetworkManager.instance.SetRoomProperty(
            "Host",
            GameNetworkManager.instance.GetMyName());

        GameNetworkManager.instance.SetRoomProperty(
            "AI",
            "");

        GameNetworkManager.instance.SetRoomProperty(
            "BV",
            ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerBundleVersion.ToString());

        GameNetworkManager.instance.SetRoomProperty(
            "V",
            ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerVersion);

        var buffer = ResourceSingleton<SaveGameManager>.Instance.tempMultiplayerUploadBuffer;

        // Converts each mod id through its mod entry; ids with no entry in ModManager are dropped.
        var correctModIds = new List<string>();
        foreach (var mod in param.multiplayerGameSettings.modIds)
        {
            var modEntry = ResourceSingleton<ModManager>.Instance.GetMod(mod);
            if (modEntry != null)
                correctModIds.Add(ModEntry.GetIdFromScenarioDataUniqueId(modEntry.id));
        }

        // The local player is the human whose lastPlayerName equals the local nickname, and gets
        // actor number 1. Every other spec gets -1. A repeated name gives 1 to each match.
        if (param.multiplayerGameSettings.teamSpecs.Count > 0)
        {
            var hasSelf = false;
            foreach (var playerSpec in param.multiplayerGameSettings.teamSpecs)
            {
                foreach (var teamSpec in playerSpec.playerSpecs)
                {
                    if (teamSpec.isAI == false && string.Equals(teamSpec.lastPlayerName, GameNetworkManager.instance.LocalNickName))
                    {
                        teamSpec.actorNumber = 1;
                        hasSelf = true;
                    }
                    else
                    {
                        teamSpec.actorNumber = -1;
                    }
                }
            }

            // With no match, the first player spec of the first team that has any gets 1, whether
            // it is AI or not.
            if (hasSelf == false)
            {
                var assigned = false;
                foreach (var multiplayerTeamSpec in param.multiplayerGameSettings.teamSpecs)
                {
                    foreach (var multiplayerPlayerSpec in multiplayerTeamSpec.playerSpecs)
                    {
                        multiplayerPlayerSpec.actorNumber = 1;
                        assigned = true;
                        break;
                    }
                    if (assigned)
                        break;
                }
            }
        }
        else
        {
            var hasSelf = false;
            foreach (var playerSpec in param.multiplayerGameSettings.playerSpecs)
            {
                if (playerSpec.isAI == false && string.Equals(playerSpec.lastPlayerName, GameNetworkManager.instance.LocalNickName))
                {
                    playerSpec.actorNumber = 1;
                    hasSelf = true;
                }
                else
                {
                    playerSpec.actorNumber = -1;
                }
            }

            // With no match in a flat list, the first non-AI spec gets 1. For example, [AI, Bob,
            // Ann] with local name Cara gives Bob 1.
            if (hasSelf == false)
            {
                foreach (var playerSpec in param.multiplayerGameSettings.playerSpecs)
                {
                    if (playerSpec.isAI == false)
                    {
                        playerSpec.actorNumber = 1;
                        break;
                    }
                }
            }
        }

        // The converted mod ids replace the originals only for serialisation, and the originals
        // are restored afterwards.
        var modIdsSwap = param.multiplayerGameSettings.modIds;
        param.multiplayerGameSettings.modIds = correctModIds;
        var bytesSize = SerialiseUtils.GetSerialisation(param.multiplayerGameSettings, buffer);
        param.multiplayerGameSettings.modIds = modIdsSwap;
        // Only the serialised bytes are copied out of the shared buffer before encoding; 300 bytes
        // become a 400-character Base64 string.
        var newArray = new byte[bytesSize];
        Buffer.BlockCopy(buffer, 0, newArray, 0, bytesSize);
        string settingsStr = Convert.ToBase64String(newArray);
        Debug.LogFormat("settings  buffer len: {0}, str.length: {1}", bytesSize, settingsStr.Length);
        GameNetworkManager.instance.SetRoomProperty("Settings", settingsStr);

        // Opens the room window without params once all properties are set.
        WindowManager.instance.OpenWindow<ContinueMultiplayerRoomWindow>();
    }

    public void ClickReturnToMainMenu()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }
}
