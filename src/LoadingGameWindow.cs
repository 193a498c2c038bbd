/*
 * Shows a loading or resync screen with a random tip, and once opening completes adds the
 * GameRender scene and starts the game coroutine that the params ask for. LoadGame takes the first
 * branch, in a fixed order, that matches the params fields set and the current Game mode, and
 * waits for that coroutine. It reads the coroutine's int result inside a try. On success the
 * window closes; on any exception an alert appears whose close callback quits to the main menu.
 * GameSettings.errorType is reset before loading, so an error type set during the load replaces
 * the message.
 */
using UnityEngine;
using TMPro;
using MiroRix.UI;
using System.Collections.Generic;

using System.Collections;
using UnityEngine.SceneManagement;
using System;
using MiroRix.Network;

public class LoadingGameWindowParams : WindowParams
{
    //-- It is certain savegame or creation game, not both
    public Game createGame;
    public SaveGame saveGame;

    /// <summary>
    /// Used with loadReplayUserCommands to load a save and replay the commands.
    /// </summary>
    public SaveGame loadAndReplayGame;
    public List<UserCommand> loadReplayUserCommands;
    public bool isLastSave_loadAndReplayGame;

    public SaveGame replayGame;

    //-- display and update
    public string scenarioGameFilename;
    public string scenarioGameRootDirectory;
    public ulong publishedFileId;
    public ScenarioGame.Type scenarioGameType;
    public ScenarioDifficulty difficulty;
    public bool isScenarioTest;
    public SandboxGameSettings sandboxGameSettings;
    /// <summary>
    /// Starts as an empty list, so mod ids can be passed on without a null check unless it is
    /// replaced.
    /// </summary>
    public List<string> activeModIds = new List<string>();


    //-- random creation
    public MapGenerationSettings mapGenerationSettings;
    public string frontierId;
    public bool isFogOfWar;


    //-- For force sandbox when load and after faction selection start
    public bool isForceSandbox;

    /// <summary>
    /// When set in GAME mode, this sends the load to the multiplayer branches and can turn on the
    /// resync view.
    /// </summary>
    public MultiplayerGameSettings multiplayerGameSettings;
    public bool isDLC1Enabled;



}


public class LoadingGameWindow : ProjectRomeWindow
{
    public GameObject loadingGrp;
    public GameObject resyncingGrp;


    public TextMeshProUGUI tipLbl;




    #region private
    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {

        param = parameters as LoadingGameWindowParams;

        // The resync view shows only for a multiplayer load in GAME mode while the network manager
        // reports a resync; otherwise the normal loading group shows.
        bool isResyncing = param.multiplayerGameSettings != null  && Game.instance.mode == Game.Mode.GAME && GameNetworkManager.instance.isResyncInProgress;

        loadingGrp.SetActive(!isResyncing);
        resyncingGrp.SetActive(isResyncing);

        tipLbl.text = Lexicon.GetRandomTip().ParseGameText();

        return base.ProcessOpen(parameters);
    }

    private LoadingGameWindowParams param;
    IEnumerator LoadGame()
    {
        //Hack: To make sure any loadings into battle can load enough UI.
        yield return new WaitForSeconds(0.4f);

        // Start time for the total load duration logged below.
        float startMark = Time.realtimeSinceStartup;
        //-- Load scene
        AsyncOperation async = SceneManager.LoadSceneAsync("GameRender", LoadSceneMode.Additive);
        // Waits one frame at a time until the additive scene has finished loading.
        while (!async.isDone)
        {
            yield return null;
        }

        // Cleared so that only an error type set during this load can override the alert text.
        GameSettings.errorType = GameSettings.ErrorType._NONE;

        Coroutine<int> loadCo = null;

        // Order matters: createGame is checked first, and the multiplayer branches come before the
        // plain saveGame branch. So a saveGame together with multiplayer settings in GAME mode
        // loads through LoadMultiplayerSaveGameCo, not LoadSaveGameCo.
        if (param.createGame != null && Game.instance.mode == Game.Mode.GAME)
        {
            loadCo = this.StartCoroutine<int>(Game.instance.PlayRandomGameCo(param.mapGenerationSettings, param.frontierId, param.isFogOfWar, param.activeModIds,param.isDLC1Enabled));
        }
        else if (param.createGame != null && Game.instance.mode == Game.Mode.MAP_EDITOR)
        {
            loadCo = this.StartCoroutine<int>(Game.instance.CreateRandomScenarioCo(param.activeModIds));
        }
        else if (param.multiplayerGameSettings != null && Game.instance.mode == Game.Mode.GAME)
        {

            if (param.saveGame != null)
            {
                loadCo = this.StartCoroutine<int>(Game.instance.LoadMultiplayerSaveGameCo(param.multiplayerGameSettings, param.saveGame));
            }
            else
            {
                loadCo = this.StartCoroutine<int>(Game.instance.PlayMultiplayerScenarioCo(param.multiplayerGameSettings));
            }
        }
        else if (param.saveGame != null)
        {
            loadCo = this.StartCoroutine<int>(Game.instance.LoadSaveGameCo(param.saveGame, param.isForceSandbox));
        }
        else if (param.loadAndReplayGame != null)
        {
            loadCo = this.StartCoroutine<int>(Game.instance.LoadSaveGameAndReplayCo2(param.loadAndReplayGame, param.loadReplayUserCommands));
        }
        else if (param.replayGame != null)
        {

            loadCo = this.StartCoroutine<int>(Game.instance.ReplaySaveGameCo(param.replayGame));

        }
        else if (param.sandboxGameSettings != null && Game.instance.mode == Game.Mode.GAME)
        {
            // Stays null when the scenario type is Random, and PlaySandbox is called with it
            // anyway.
            ScenarioGame scenarioGame = null;

            if (param.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.Core)
            {
                scenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadCoreScenarioGame(param.sandboxGameSettings.scenarioId);
            }
            else if (!string.IsNullOrEmpty(param.scenarioGameFilename))
            {
                scenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(param.scenarioGameType, param.scenarioGameFilename, param.scenarioGameRootDirectory);
            }
            else
            {
                //random just continue to down
                if (param.sandboxGameSettings.scenarioGameType != ScenarioGame.Type.Random)
                {
                    Debug.LogErrorFormat("PlaySandbox Fail! param.sandboxGameSettings.scenarioGameType: {0}", param.sandboxGameSettings.scenarioGameType);
                }
            }


            loadCo = this.StartCoroutine<int>(Game.instance.PlaySandbox(scenarioGame, param.sandboxGameSettings, param.publishedFileId, param.activeModIds, param.isScenarioTest));


        }
        else if (param.sandboxGameSettings == null && Game.instance.mode == Game.Mode.GAME)
        {
            // Starts a scenario only when a filename is given.
            if (param.scenarioGameFilename != null)
            {

                ScenarioGame scenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(param.scenarioGameType, param.scenarioGameFilename, param.scenarioGameRootDirectory);
                //do not call directly, this could be tutorial play directly
                loadCo = this.StartCoroutine<int>(Game.instance.PlayScenarioCo(scenarioGame, param.difficulty, param.isScenarioTest, param.publishedFileId, param.activeModIds));
            }
        }
        else if (param.scenarioGameFilename != null && Game.instance.mode == Game.Mode.MAP_EDITOR)
        {
            ScenarioGame scenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(param.scenarioGameType, param.scenarioGameFilename, param.scenarioGameRootDirectory);
            loadCo = this.StartCoroutine<int>(Game.instance.LoadScenarioCo(scenarioGame));
        }


        // Waits for the chosen load coroutine to finish.
        yield return loadCo.coroutine;

        Debug.Log("#TIMER# - All load took:" + (Time.realtimeSinceStartup - startMark));

        try
        {

            // Reading the result is inside the try; any exception from it sends the flow to the
            // alert.
            int check = loadCo.Value;

            Debug.Log("----check:" + check);

            CloseSelf();
        }
        catch (Exception e)
        {

            string title = "Error loading game - " + e.Message;

            // A set error type replaces the exception-based title.
            if (GameSettings.errorType != GameSettings.ErrorType._NONE)
            {
                title = GameSettings.errorType.ToString();
            }

            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
            {
                message = title,
                closeFunc = () =>
                {
                    CancelLoad();
                }
            }); ;

            Debug.LogException(e);
        }


    }

    private void CancelLoad()
    {
        // Quitting to the main menu is deferred until the window has closed.
        SetCloseFunc(() => {

            CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);

        });

        CloseSelf();
    }


    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();

        // The load starts only after opening completes, so the loading screen is on screen first.
        StartCoroutine(LoadGame());
    }

    #endregion
}
