/*
 * Runs a client's full resync. It makes sure the network is connected, resets actor numbers in the
 * passed settings, and shows a screenshot of the current game behind the progress bar. It then
 * waits for the host's download signal and downloads the game. Next it tears down the running game
 * scene and assets, rebuilds the game from the room's settings and the downloaded save, and closes
 * once the network reports the resync complete. The steps chain through coroutines started on the
 * core manager, not on this window. The progress bar moves through fixed fractions: 0.1 open, 0.2
 * to 0.4 download, 0.4 to 0.5 unload, 0.6 to 0.8 load, 1 waiting.
 */
using BestHTTP;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MultiplayerClientResyncWindowParams : WindowParams
{
    /// <summary>
    /// Settings whose player specs get their actor numbers reset to -1 while opening.
    /// </summary>
    public MultiplayerGameSettings multiplayerGameSettings;
}
public class MultiplayerClientResyncWindow : ProjectRomeWindow
{
    public RawImage gameCaptureImg;
    public TMPro.TextMeshProUGUI progressMessageLbl;
    public SlicedFilledImage progressImg;
    public GameObject errorGrp;
    public TMPro.TextMeshProUGUI errorLbl;

    MultiplayerClientResyncWindowParams param;

    SaveGameFile saveGameFile;


    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as MultiplayerClientResyncWindowParams;

        // When not yet connected, it initialises with the region from the current game's settings
        // (not the passed ones). It then waits one frame per check until the connection is up and
        // the public games list has arrived.
        if (!GameNetworkManager.instance.IsConnectionInitialised())
        {
            GameNetworkManager.instance.InitialiseNetwork(Game.instance.multiplayerGameSettings.serverRegion);
            while (!GameNetworkManager.instance.IsConnectionInitialised())
            {
                yield return null;
            }
            
            while (!GameNetworkManager.instance.HasReceivedPublicGames())
            {
                yield return null;
            }
        }

        progressMessageLbl.text = "Setting up game";

        // this is a hack because we get new actor numbers from here
        if (param.multiplayerGameSettings.teamSpecs.Count > 0)
        {
            foreach (MultiplayerTeamSpec teamSpec in param.multiplayerGameSettings.teamSpecs)
            {
                foreach (MultiplayerPlayerSpec playerSpec in teamSpec.playerSpecs)
                {
                    playerSpec.actorNumber = -1;
                }
            }
        }
        else
        {
            foreach (MultiplayerPlayerSpec playerSpec in param.multiplayerGameSettings.playerSpecs)
            {
                playerSpec.actorNumber = -1;
            }
        }


        progressMessageLbl.text = LocalizationManager.GetTranslation("MultiplayerResyncing2");
        progressImg.fillAmount = 0.1f;
        // The screenshot coroutine runs alongside the rest of the open, so opening does not wait
        // for it.
        CoreManager.instance.StartCoroutine(SetBackgroundCo());

        yield return base.ProcessOpen(parameters);
    }

    IEnumerator SetBackgroundCo()
    {
        // Path.Combine with one argument returns it unchanged, so this is the persistent data
        // folder, created if missing.
        string directory = Path.GetFullPath(Path.Combine(Application.persistentDataPath));
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // The name is stamped to the second in UTC with the invariant culture, so the format does
        // not depend on the player's locale.
        string tempScreenshotFilename = Path.GetFullPath(Path.Combine(directory, "testing_resync_" + System.DateTime.UtcNow.ToString("yyyy-MM-dd_H-mm-ss", CultureInfo.InvariantCulture) + ".png"));
        // The single yield lets a frame pass between requesting the capture and reading the file
        // back.
        ScreenCapture.CaptureScreenshot(tempScreenshotFilename);
        yield return null;

        // Starts as a 2x2 placeholder. LoadImage resizes the texture to the PNG's dimensions.
        Texture2D texture2d = new Texture2D(2, 2);
        texture2d.LoadImage(File.ReadAllBytes(tempScreenshotFilename));
        gameCaptureImg.texture = texture2d;
        gameCaptureImg.gameObject.SetActive(true);
        // The file is deleted once it is loaded into the texture.
        File.Delete(tempScreenshotFilename);
    }

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();

        // Waiting for the host only begins after the open has completed.
        CoreManager.instance.StartCoroutine(WaitForHostUploadCo());
    }

    IEnumerator WaitForHostUploadCo()
    {
        // Polls once per frame until the network manager says the client should download.
        while (!GameNetworkManager.instance.shouldClientDownloadGame)
        {
            yield return null;
        }

        DownloadGame();
    }

    void DownloadGame()
    {
        progressImg.fillAmount = 0.2f;

        // Tells the network manager the download has started, then adds this window's progress
        // handler to any existing one before sending.
        GameNetworkManager.instance.ClientResyncDownloadStarted();
        HTTPRequest request = ResourceSingleton<MultiplayerManager>.Instance.DownloadMultiplayerGame(param.multiplayerGameSettings.gameId, OnDownloadComplete);
        request.OnProgress = (OnDownloadProgressDelegate)Delegate.Combine(request.OnProgress,
                               new BestHTTP.OnDownloadProgressDelegate(OnDownloadProgress));
        request.Send();
    }

    void OnDownloadProgress(HTTPRequest originalrequest, long uploaded, long uploadlength)
    {
        // Maps download progress onto 0.2 to 0.4. For example, 500 of 1000 bytes gives a percent
        // of 0.5 and a fill of 0.2 + 0.1 = 0.3.
        float percent = uploaded / (float)uploadlength;
        progressImg.fillAmount = 0.2f + (percent * 0.2f);
    }

    void OnDownloadComplete(ServerResponse serverResponse)
    {
        if (serverResponse.isSuccess)
        {
            CoreManager.instance.StartCoroutine(UnloadGame());
        }
        else
        {
            // On failure, an alert shows the server message, and closing it opens the main menu.
            WindowManager.instance.OpenWindow<AlertWindow>(new AlertWindowParams()
            {
                message = serverResponse.message,
                closeFunc = () => { WindowManager.instance.OpenWindow<MainMenuWindow>(); }
            });
        }
    }

    IEnumerator UnloadGame()
    {
        Debug.LogFormat("HostResync.UnloadGame()");
        progressImg.fillAmount = 0.4f;

        // Stops the game, unloads custom prefabs and resets the asset pools before the render
        // scene is unloaded.
        CoreManager.instance.StopGameForMultiplayerResync();

        Debug.LogFormat("HostResync.UnloadGame() - 0a");
        PrefabManager.instance.UnloadCustomPrefabs();

        ResourceSingleton<AssetPoolManager>.Instance.ResetEverything();
        ResourceSingleton<AssetPoolManager>.Instance.ClearCustomSubAssets();
        Debug.LogFormat("HostResync.UnloadGame() - 0b");

        yield return null;
        Debug.LogFormat("HostResync.UnloadGame() - 1");
        progressImg.fillAmount = 0.45f;

        // Unloads the GameRender scene asynchronously and polls it every frame until it is done.
        AsyncOperation async = SceneManager.UnloadSceneAsync("GameRender");
        Debug.LogFormat("HostResync.UnloadGame() - 2");
        while (!async.isDone)
        {
            yield return null;
        }

        Debug.LogFormat("HostResync.UnloadGame() - 3");
        yield return null;
        progressImg.fillAmount = 0.5f;

        // Unused assets are released, then after a few spare frames a full garbage collection runs
        // before the load starts.
        AsyncOperation resourceUnload = Resources.UnloadUnusedAssets();
        Debug.LogFormat("HostResync.UnloadGame() - 4");
        while (!resourceUnload.isDone)
        {
            yield return null;
        }

        Debug.LogFormat("HostResync.UnloadGame() - 5");
        yield return null;
        yield return null;
        GC.GetTotalMemory(false);
        GC.Collect();
        yield return null;

        Debug.LogFormat("HostResync.UnloadGame() - FIN");

        // Loading is chained as a new coroutine on the core manager.
        CoreManager.instance.StartCoroutine(LoadGameCo());
    }

    IEnumerator LoadGameCo()
    {
        Debug.LogFormat("HostResync.LoadGame()");

        progressImg.fillAmount = 0.6f;

        yield return null;

        // not really required for clients. . . just doing this here for consistency atm because save makes not getting this wrong easier.
        // if clients (or anyone) joins after host game settings changed - they will get old settings. but the only way to avoid this is host restarts multiplayer game
        // or some kind of refresh game mechanism which wouldn't be great UX
        string gameSettingsString;
        // Everything below depends on the room carrying a Settings property: a base64 string that
        // is decoded and deserialised from offset 0.
        if (GameNetworkManager.instance.GetRoomProperties().TryGetValue("Settings", out gameSettingsString))
        {
            byte[] getSettingsBytes = System.Convert.FromBase64String(gameSettingsString);

            MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();
            multiplayerGameSettings.Deserialise(getSettingsBytes, 0);

            // Creates a gameplay-mode game marked as networked, then loads GameRender additively
            // and waits for it.
            CoreManager.instance.CreateGame(global::Game.Mode.GAME, null, false);
            Game.instance.networkMode = Game.NetworkMode.NETWORKED;

            AsyncOperation async = SceneManager.LoadSceneAsync("GameRender", LoadSceneMode.Additive);

            while (!async.isDone)
            {
                yield return null;
            }

            Debug.LogFormat("HostResync.LoadGame() - A2");
            progressImg.fillAmount = 0.7f;

            // Waits for the save load, which uses the room settings together with the multiplayer
            // manager's active save game.
            yield return CoreManager.instance.StartCoroutine(Game.instance.LoadMultiplayerSaveGameCo(multiplayerGameSettings, ResourceSingleton<MultiplayerManager>.Instance.activeSaveGame));

            progressImg.fillAmount = 0.8f;

            Debug.LogFormat("HostResync.LoadGame() - FIN");

            // Forces gameplay ready, then keeps the window open until the network reports the
            // resync complete.
            CoreManager.instance.ForceGameReady(CoreManager.Mode.GAMEPLAY);

            progressImg.fillAmount = 1f;
            progressMessageLbl.text = LocalizationManager.GetTranslation("MPDesyncWaitingForResync");
            while (!GameNetworkManager.instance.isResyncComplete)
            {
                yield return null;
            }

            CloseSelf();
        }
    }

    public void ClickReturnToMainMenu()
    {
        // Leaves the resync flow by opening the main menu.
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }
}
