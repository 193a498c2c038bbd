/*
 * Packages multiplayer games for upload to a web server and unpacks downloaded ones. The loaded
 * scenario, save game and settings are kept in shared fields for the rest of the game to read. An
 * upload clears a temp folder under the persistent data path and fills a per-game folder with a
 * scenario or save file, the files of each mod the mod manager finds, and the compressed settings.
 * It then zips that folder and returns an unsent multipart POST whose callback reports through
 * onUploadMultiplayerNewGameResult. A download returns an unsent GET whose callback wipes the same
 * temp folder, unzips the reply, fills activeScenarioGame or activeSaveGame plus
 * activeMultiplayerGameSettings, and then calls responseFunc. Helpers cover private passwords,
 * screenshots, sync-check text dumps and raw deflate compression.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using System.IO;
using System.Text;
using MiroRix.Network;
using Steamworks;

/// <summary>
/// Reached as ResourceSingleton&lt;MultiplayerManager&gt;.Instance, the same way this class reaches
/// ScenarioManager, SaveGameManager and ModManager.
/// </summary>
public class MultiplayerManager : ResourceSingleton<MultiplayerManager>
{
    public static SaveGame lastBugReportLoaded;
    private const string USER_BUG_REPORT_FOLDER = "BugReports";

    static bool hasAutoRegisteredBug;

    /// <summary>
    /// Outcome passed to the upload events; error is left null when wasSuccessful is true.
    /// </summary>
    [Serializable]
    public class MultiplayerResult
    {
        public bool wasSuccessful;
        public string error;
    }

    /// <summary>
    /// Backed by int with None as 0, so a default-initialised value means no join source.
    /// </summary>
    public enum JoinSource : int
    {
        None,
        MultiplayerLobby,
        CoopCampaign1
    }

    public event Action<MultiplayerResult> onUploadMultiplayerNewGameResult;
    public event Action<MultiplayerResult> onUploadMultiplayerSaveGameResult;

    /// <summary>
    /// Written only through SetLastHostSyncCheckData, together with the tick it belongs to.
    /// </summary>
    public SyncCheckData lastHostSyncCheckData { get; private set; }

    /// <summary>
    /// Always drops the loaded scenario, but keeps activeSaveGame while GameNetworkManager reports
    /// a resync in progress; otherwise both are cleared.
    /// </summary>
    public void UnInitGame()
    {
        activeScenarioGame = null;
        if (!GameNetworkManager.instance.isResyncInProgress)
        {
            activeSaveGame = null;
        }
    }

    /// <summary>
    /// Subfolder of Application.persistentDataPath shared by uploads and downloads; each of them
    /// deletes whatever the other left there.
    /// </summary>
    string tempFolder = "MultiplayerTemp";

    /// <summary>
    /// Returns the absolute temp folder path and creates it if absent. With shouldClear the folder
    /// and all its contents are deleted first, so the caller gets an empty folder.
    /// </summary>
    public string GetMultiplayerUploadDirectory(bool shouldClear = false)
    {
        var tempPath = Path.GetFullPath(Path.Combine(Application.persistentDataPath, tempFolder));
        if (shouldClear && Directory.Exists(tempPath))
        {
            Directory.Delete(tempPath, true);
        }

        if (!Directory.Exists(tempPath))
        {
            Directory.CreateDirectory(tempPath);
        }
        return tempPath;
    }

    string uploadURI = "https://www.mp-host.example/colonists/upload_multiplayer.php";
    string downloadURI = "https://www.mp-host.example/colonists/multiplayer/";

    /// <summary>
    /// Three fixed competitive setups. MP_B ends after 9 months with the most cash winning, MP_C
    /// ends after 12 months with the most victory points winning, and MP_A sets no time limit or
    /// time-limit victory groups.
    /// </summary>
    public List<MultiplayerGameSettings> competitiveMultiplayerPresets = new List<MultiplayerGameSettings>
    {
        new MultiplayerGameSettings()
        {
            scenarioId = ScenarioID.SCENARIO_MP_B,
            scenarioGameType = ScenarioGame.Type.Core_Multiplayer,
            mapHiddenNaturalResourceTypeVisible = GameSettingMapHiddenNaturalResourceTypeVisible.ON,
            timeLimitInMonths = 9,
            timeLimitVictoryConditionGroups = new List<ScenarioVictoryConditionGroup>()
            {
                new ScenarioVictoryConditionGroup()
                {
                    victoryConditionInfos = new List<ScenarioVictoryConditionInfo>()
                    {
                        new ScenarioVictoryMostCashMoneyInfo()
                    },
                }
            }
        },
        new MultiplayerGameSettings()
        {
            scenarioId = ScenarioID.SCENARIO_MP_C,
            scenarioGameType = ScenarioGame.Type.Core_Multiplayer,
            mapHiddenNaturalResourceTypeVisible = GameSettingMapHiddenNaturalResourceTypeVisible.ON,
            timeLimitInMonths = 12,
            timeLimitVictoryConditionGroups = new List<ScenarioVictoryConditionGroup>()
            {
                new ScenarioVictoryConditionGroup()
                {
                    victoryConditionInfos = new List<ScenarioVictoryConditionInfo>()
                    {
                        new ScenarioVictoryMostVictoryPointsInfo()
                    },
                }
            }
        },
        new MultiplayerGameSettings()
        {
            scenarioId = ScenarioID.SCENARIO_MP_A,
            scenarioGameType = ScenarioGame.Type.Core_Multiplayer,
            mapHiddenNaturalResourceTypeVisible = GameSettingMapHiddenNaturalResourceTypeVisible.ON
        }
    };

    /// <summary>
    /// Uploads set the scenario or save they packaged, downloads fill all three from the unzipped
    /// files, and UnInitGame clears the first two.
    /// </summary>
    public ScenarioGame activeScenarioGame;
    public SaveGame activeSaveGame;
    public MultiplayerGameSettings activeMultiplayerGameSettings;

    /// <summary>
    /// 22 lowercase letters for GeneratePrivatePassword, with i, j, l and o left out.
    /// </summary>
    readonly char[] validChars = new char[] { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'k', 'm', 'n', 'p', 'q', 'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z' };

    /// <summary>
    /// Builds the upload for a new game. The temp folder is cleared, and a folder named after
    /// gameId receives the scenario file, a mods folder and the compressed settings file; that
    /// folder is then zipped to gameId.zip beside it. The returned request is not sent, so the
    /// caller must send it, and the result arrives through onUploadMultiplayerNewGameResult.
    /// </summary>
    public HTTPRequest UploadMultiplayerGame(MultiplayerGameSettings multiplayerGameSettings)
    {
        var tempPath = this.GetMultiplayerUploadDirectory(true);
        var gameUploadDir = Directory.CreateDirectory(Path.Combine(tempPath, multiplayerGameSettings.gameId));

        // The four core types are looked up by scenarioId, User scenarios by filename, and
        // Workshop ones by published file id plus filename. Any other type copies no scenario and
        // leaves activeScenarioGame as it was.
        if (multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.Core || multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.Core_DLC1 || multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.Core_Multiplayer_Coop1 || multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.Core_Multiplayer)
        {
            var scenarioPath = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarioPath(multiplayerGameSettings.scenarioId);
            Debug.LogFormat("Core - scenarioPath: {0}, multiplayerGameSettings.scenarioId: {1}", scenarioPath, multiplayerGameSettings.scenarioId);
            File.Copy(scenarioPath, Path.Combine(gameUploadDir.FullName, "scenario.colonistsmap"));

            activeScenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadCoreScenarioGame(multiplayerGameSettings.scenarioId);
        }
        else if (multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.User)
        {
            var scenarioPath = ResourceSingleton<ScenarioManager>.Instance.GetUserScenarioPath(multiplayerGameSettings.scenarioFilename);
            Debug.LogFormat("scenarioPath: {0}, multiplayerGameSettings.scenarioFilename: {1}", scenarioPath, multiplayerGameSettings.scenarioFilename);
            activeScenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(ScenarioGame.Type.User, multiplayerGameSettings.scenarioFilename, "");
            Debug.LogFormat("activeScenarioGame: {0}", activeScenarioGame);
            File.Copy(scenarioPath, Path.Combine(gameUploadDir.FullName, "scenario.colonistsmap"));
        }
        else if (multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.Workshop)
        {
            var scenarioFolder = ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(multiplayerGameSettings.scenarioPublishedFileId);

            // The path is the workshop folder plus scenarioFilename with the map extension
            // appended, while loading uses scenarioName and the folder instead.
            var scenarioPath = Path.Combine(scenarioFolder, ReusableData.FormatString("{0}{1}", multiplayerGameSettings.scenarioFilename, ".colonistsmap"));
            Debug.LogFormat("scenarioPath: {0}", scenarioPath);
            activeScenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(ScenarioGame.Type.Workshop, multiplayerGameSettings.scenarioName, scenarioFolder);

            Debug.LogFormat("activeScenarioGame: {0}", activeScenarioGame);
            File.Copy(scenarioPath, Path.Combine(gameUploadDir.FullName, "scenario.colonistsmap"));
        }

        var modsDirInfo = Directory.CreateDirectory(Path.Combine(gameUploadDir.FullName, "mods"));
        Debug.LogFormat("multiplayerGameSettings.modIds: {0}", multiplayerGameSettings.modIds.PrintList());
        Debug.LogFormat("multiplayerGameSettings.victoryConditionGroups: {0}", multiplayerGameSettings.victoryConditionGroups.PrintList());
        // Collects the id and type of each mod that ModManager resolves; ids it can't resolve are
        // dropped, so the uploaded list can be shorter than modIds.
        var copyModIds = new List<string>();
        var copyModTypes = new List<ModEntry.Type>();
        foreach (var modId in multiplayerGameSettings.modIds)
        {
            var mod = ResourceSingleton<ModManager>.Instance.GetMod(modId);
            if (mod != null)
            {
                copyModIds.Add(ModEntry.GetIdFromScenarioDataUniqueId(mod.id));
                copyModTypes.Add(mod.type);
                Debug.LogFormat("-- modsDirInfo.FullName: {0}", modsDirInfo.FullName);
                Debug.LogFormat("-- ModEntry.GetIdFromScenarioDataUniqueId(): {0}", ModEntry.GetIdFromScenarioDataUniqueId(mod.GetUniqueId()));
                // Each mod's top-level files go to mods/<id>; subfolders of the mod directory are
                // not copied, since GetFiles isn't recursive.
                var modDirInfo = Directory.CreateDirectory(Path.Combine(modsDirInfo.FullName, ModEntry.GetIdFromScenarioDataUniqueId(mod.GetUniqueId())));

                var copyFilenames = Directory.GetFiles(mod.GetDirectory());
                foreach (var copyFilename in copyFilenames)
                {
                    File.Copy(copyFilename, Path.Combine(modDirInfo.FullName, Path.GetFileName(copyFilename)));
                }
            }
        }

        // The settings are written with the copied ids, then modIds is put back so the caller's
        // object keeps its own ids; modTypes and the shuffled order are not restored and stay on
        // the object.
        var realModIds = multiplayerGameSettings.modIds;
        multiplayerGameSettings.modIds = copyModIds;
        multiplayerGameSettings.modTypes = copyModTypes;
        multiplayerGameSettings.scenarioPlayerCountOrder.Clear();
        // Fills 0..n-1 for n player specs and then shuffles, e.g. 3 players gives [0,1,2]
        // reordered to something like [2,0,1]. The order is saved with the settings, so a client
        // that downloads them reads the same order.
        for (var i = 0; i < multiplayerGameSettings.playerSpecs.Count; i++)
        {
            multiplayerGameSettings.scenarioPlayerCountOrder.Add(i);
        }
        multiplayerGameSettings.scenarioPlayerCountOrder.Shuffle();
        WriteSettingsFile(multiplayerGameSettings, gameUploadDir.FullName);
        multiplayerGameSettings.modIds = realModIds;

        var filenames = new List<string>();
        // Every file under the game folder goes into the zip, including those in mods subfolders;
        // the zip itself is written to tempPath, outside that folder, so it isn't picked up.
        foreach (string filename in Directory.EnumerateFiles(gameUploadDir.FullName, "*.*", SearchOption.AllDirectories))
        {
            filenames.Add(filename);
        }

        var zipFilename = ReusableData.FormatString("{0}.zip", Path.Combine(tempPath, multiplayerGameSettings.gameId));

        ZipUtil.Zip(zipFilename, gameUploadDir.FullName, filenames.ToArray());

        var data = File.ReadAllBytes(zipFilename);
        // The callback passes null for responseFunc, so the event is the only report of the
        // outcome.
        var request = new HTTPRequest(new Uri(uploadURI), HTTPMethods.Post, delegate (HTTPRequest retRequest, HTTPResponse retResponse) { OnReturnSubmitRequest(retRequest, retResponse, null); });
        request.FormUsage = BestHTTP.Forms.HTTPFormUsage.Multipart;
        request.AddBinaryData("ZipData", data);
        request.AddField("GameID", ReusableData.FormatString("{0}", multiplayerGameSettings.gameId));
        return request;
    }

    /// <summary>
    /// A null response means no reply was received and fails with a server error. A 200 counts as
    /// success only when the body is exactly "success", compared case-sensitively; any other body
    /// is passed on in the error text.
    /// </summary>
    protected void OnReturnSubmitRequest(HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc)
    {
        if (retResponse == null)
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "Server error" });
            }
            onUploadMultiplayerNewGameResult?.Invoke(new MultiplayerResult() { wasSuccessful = false, error = "Couldn't create multiplayer room - server error" });
            return;
        }

        // A status other than 200 is reported to listeners as a failure.
        if (retResponse.StatusCode == 200)
        {
            Debug.Log("OnReturnSubmitRequest - retResponse.DataAsText:" + retResponse.DataAsText);
            if (string.Equals(retResponse.DataAsText, "success"))
            {
                onUploadMultiplayerNewGameResult?.Invoke(new MultiplayerResult() { wasSuccessful = true });
            }
            else
            {
                onUploadMultiplayerNewGameResult?.Invoke(new MultiplayerResult() { wasSuccessful = false, error = ReusableData.FormatString("[0] Couldn't create multiplayer room: {0}", retResponse.DataAsText) });
            }
        }
        else
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "HTTP error " + retResponse.StatusCode + ",msg:" + retResponse.Message });
            }
            onUploadMultiplayerNewGameResult?.Invoke(new MultiplayerResult() { wasSuccessful = false, error = ReusableData.FormatString("[0] Couldn't create multiplayer room - HTTP error {0}", retResponse.StatusCode) });
        }
    }

    /// <summary>
    /// Serialises the settings into SaveGameManager's shared tempMultiplayerSettingsBuffer, which
    /// must be large enough, then deflates the first finalBufferSize bytes into a file in dir.
    /// Failures are logged rather than thrown, so the caller carries on even if the file is missing
    /// or partial.
    /// </summary>
    void WriteSettingsFile(MultiplayerGameSettings multiplayerGameSettings, string dir)
    {
        var buffer = ResourceSingleton<SaveGameManager>.Instance.tempMultiplayerSettingsBuffer;
        var finalBufferSize = SerialiseUtils.GetSerialisation(multiplayerGameSettings, buffer);

        Debug.Log("#SAVE MANAGER# - write save - finalBufferSize:" + finalBufferSize);
        var finalFilename = Path.Combine(dir, "multiplayer.colonistsdat");
        try
        {
            var fileStream = new FileStream(finalFilename, FileMode.OpenOrCreate, FileAccess.Write);
            Compress(buffer, finalBufferSize, fileStream);
            fileStream.Close();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("couldn't write settings file - e:" + e);
        }
    }

    /// <summary>
    /// Builds an unsent GET for downloadURI plus gameId plus ".dat". The caller sends it and learns
    /// the outcome only through responseFunc, which may be null.
    /// </summary>
    public HTTPRequest DownloadMultiplayerGame(string gameId, Action<ServerResponse> responseFunc = null)
    {
        var url = downloadURI + ReusableData.FormatString("{0}.dat", gameId);
        Debug.LogFormat("DownloadMultiplayerGame - url: {0}", url);
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Get, delegate (HTTPRequest retRequest, HTTPResponse retResponse) { OnReturnDownloadMultiplayerGameRequest(gameId, retRequest, retResponse, responseFunc); });
        return request;
    }

    protected void OnReturnDownloadMultiplayerGameRequest(string gameId, HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc)
    {
        Debug.Log("OnReturnDownloadMultiplayerGameRequest[" + gameId + "] -- -retResponse:" + retResponse);

        if (retResponse == null)
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "Server error" });
            }
            return;
        }

        Debug.Log("OnReturnDownloadMultiplayerGameRequest[" + gameId + "] -- -retResponse.StatusCode:" + retResponse.StatusCode);

        // 304 is handled like 200, using whatever data the response carries.
        if (retResponse.StatusCode == 200 || retResponse.StatusCode == 304)
        {
            var data = retResponse.Data;
            var tempPath = Path.Combine(Application.persistentDataPath, tempFolder);
            // Rejects an empty gameId, or one whose folder or .dat path resolves outside the temp
            // folder (e.g. "../x"), before anything is deleted or written.
            if (string.IsNullOrEmpty(gameId)
                || !IsInsideFolder(tempPath, Path.Combine(tempPath, gameId))
                || !IsInsideFolder(tempPath, Path.Combine(tempPath, ReusableData.FormatString("{0}.dat", gameId))))
            {
                if (responseFunc != null)
                {
                    responseFunc(new ServerResponse() { isSuccess = false, message = "Invalid game id" });
                }
                return;
            }

            // Wipes the temp folder, including any pending upload files, so the unzip starts from
            // an empty folder.
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            var filename = Path.Combine(tempPath, ReusableData.FormatString("{0}.dat", gameId));
            try
            {
                var fileStream = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write);
                fileStream.Write(data, 0, data.Length);
                fileStream.Close();
                ZipUtil.Unzip(filename, Path.Combine(tempPath, gameId));
                var scenarioPath = Path.Combine(tempPath, gameId, "scenario.colonistsmap");
                var savePath = Path.Combine(tempPath, gameId, "savegame.colonistsgame");
                var settingsPath = Path.Combine(tempPath, gameId, "multiplayer.colonistsdat");
                Debug.LogFormat("---scenarioPath[{1}]: {0}", scenarioPath, File.Exists(scenarioPath));
                Debug.LogFormat("---savePath[{1}]: {0}", savePath, File.Exists(savePath));
                Debug.LogFormat("---settingsPath[{1}]: {0}", settingsPath, File.Exists(settingsPath));
                // A scenario file takes priority, and the save game is loaded only when no
                // scenario is present. Scenario and settings are each decompressed into a
                // SaveGameManager buffer and deserialised from offset 0.
                if (File.Exists(scenarioPath))
                {
                    activeScenarioGame = new ScenarioGame();
                    SaveGameManager.Decompress(new FileInfo(scenarioPath), ref ResourceSingleton<SaveGameManager>.Instance.tempSaveGameBuffer);
                    activeScenarioGame.Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempSaveGameBuffer, 0);

                    Debug.LogFormat("DOWNLOAD - SaveGameManager.Instance.tempGameBuffer: {0}", ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer.Length);
                }
                else if (File.Exists(savePath))
                {
                    activeSaveGame = ResourceSingleton<SaveGameManager>.Instance.GetSaveGame(savePath);
                }
                if (File.Exists(settingsPath))
                {
                    activeMultiplayerGameSettings = new MultiplayerGameSettings();
                    SaveGameManager.Decompress(new FileInfo(settingsPath), ref ResourceSingleton<SaveGameManager>.Instance.tempMultiplayerSettingsBuffer);
                    activeMultiplayerGameSettings.Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempMultiplayerSettingsBuffer, 0);
                    Debug.LogFormat("activeMultiplayerGameSettings.serverRegion: {0}", activeMultiplayerGameSettings.serverRegion);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("couldn't write settings file - e:" + e);
                if (responseFunc != null)
                {
                    responseFunc(new ServerResponse() { isSuccess = false, message = "Couldn't read multiplayer game" });
                }
                return;
            }
            // Success is reported only after the data was written and unzipped and whichever of
            // the files were present got loaded.
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = true, message = "" });
            }
        }
        else
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "HTTP error " + retResponse.StatusCode + ",msg:" + retResponse.Message });
            }
        }
    }

    /// <summary>
    /// Same packaging as UploadMultiplayerGame, but ships the save file resolved from saveGameFile
    /// instead of a scenario. It also sets activeSaveGame from that file and leaves modTypes
    /// unchanged.
    /// </summary>
    public HTTPRequest UploadMultiplayerSaveGame(MultiplayerGameSettings multiplayerGameSettings, SaveGameFile saveGameFile)
    {
        var tempPath = this.GetMultiplayerUploadDirectory(true);
        var gameUploadDir = Directory.CreateDirectory(Path.Combine(tempPath, multiplayerGameSettings.gameId));

        var savePath = ResourceSingleton<SaveGameManager>.Instance.GetSaveGamePath(saveGameFile);

        var finalSavePath = Path.Combine(gameUploadDir.FullName, "savegame.colonistsgame");
        File.Copy(savePath, finalSavePath);

        activeSaveGame = ResourceSingleton<SaveGameManager>.Instance.GetSaveGame(savePath);
        var modsDirInfo = Directory.CreateDirectory(Path.Combine(gameUploadDir.FullName, "mods"));
        var copyModIds = new List<String>();
        foreach (var modId in multiplayerGameSettings.modIds)
        {
            var mod = ResourceSingleton<ModManager>.Instance.GetMod(modId);
            if (mod != null)
            {
                copyModIds.Add(ModEntry.GetIdFromScenarioDataUniqueId(mod.id));
                var modDirInfo = Directory.CreateDirectory(Path.Combine(modsDirInfo.FullName, ModEntry.GetIdFromScenarioDataUniqueId(mod.GetUniqueId())));

                var copyFilenames = Directory.GetFiles(mod.GetDirectory());
                foreach (var copyFilename in copyFilenames)
                {
                    File.Copy(copyFilename, Path.Combine(modDirInfo.FullName, Path.GetFileName(copyFilename)));
                }
            }
        }
        var realModIds = multiplayerGameSettings.modIds;
        multiplayerGameSettings.modIds = copyModIds;
        multiplayerGameSettings.scenarioPlayerCountOrder.Clear();
        for (var i = 0; i < multiplayerGameSettings.playerSpecs.Count; i++)
        {
            multiplayerGameSettings.scenarioPlayerCountOrder.Add(i);
        }
        multiplayerGameSettings.scenarioPlayerCountOrder.Shuffle();
        WriteSettingsFile(multiplayerGameSettings, gameUploadDir.FullName);
        multiplayerGameSettings.modIds = realModIds;

        var filenames = new List<string>();
        foreach (string filename in Directory.EnumerateFiles(gameUploadDir.FullName, "*.*", SearchOption.AllDirectories))
        {
            filenames.Add(filename);
        }

        var zipFilename = ReusableData.FormatString("{0}.zip", Path.Combine(tempPath, multiplayerGameSettings.gameId));

        ZipUtil.Zip(zipFilename, gameUploadDir.FullName, filenames.ToArray());

        var data = File.ReadAllBytes(zipFilename);
        var request = new HTTPRequest(new Uri(uploadURI), HTTPMethods.Post, delegate (HTTPRequest retRequest, HTTPResponse retResponse) { OnReturnSubmitSaveGameUploadRequest(retRequest, retResponse, null); });
        request.FormUsage = BestHTTP.Forms.HTTPFormUsage.Multipart;
        request.AddBinaryData("ZipData", data);
        request.AddField("GameID", ReusableData.FormatString("{0}", multiplayerGameSettings.gameId));
        return request;
    }

    /// <summary>
    /// Handles null and 200 replies like OnReturnSubmitRequest and reports through
    /// onUploadMultiplayerNewGameResult; a status other than 200 raises no event.
    /// </summary>
    protected void OnReturnSubmitSaveGameUploadRequest(HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc)
    {
        if (retResponse == null)
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "Server error" });
            }
            onUploadMultiplayerNewGameResult?.Invoke(new MultiplayerResult() { wasSuccessful = false, error = "Couldn't create multiplayer room - server error" });
            return;
        }

        if (retResponse.StatusCode == 200)
        {
            Debug.Log("OnReturnSubmitSaveGameUploadRequest - retResponse.DataAsText:" + retResponse.DataAsText);
            if (string.Equals(retResponse.DataAsText, "success"))
            {
                onUploadMultiplayerNewGameResult?.Invoke(new MultiplayerResult() { wasSuccessful = true });
            }
            else
            {
                onUploadMultiplayerNewGameResult?.Invoke(new MultiplayerResult() { wasSuccessful = false, error = ReusableData.FormatString("[1] Couldn't create multiplayer room: {0}", retResponse.DataAsText) });
            }
        }
    }

    /// <summary>
    /// Same temp folder as GetMultiplayerUploadDirectory, but the path is not made absolute and the
    /// folder is not created.
    /// </summary>
    public string GetFolder() { return Path.Combine(Application.persistentDataPath, tempFolder); }

    /// <summary>
    /// Resolves both paths and checks that path starts with the base plus one separator, ignoring
    /// case. The added separator stops a sibling such as MultiplayerTemp2 from matching
    /// MultiplayerTemp.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Produces six characters. While maxSize counts 5, 4 and 3 a random letter from validChars is
    /// added, and for 2, 1 and 0 a digit from 2 to 9 is added (Range(0, 8) gives 0..7, plus 2),
    /// e.g. "kqz374".
    /// </summary>
    public string GeneratePrivatePassword()
    {
        var maxSize = 6;
        var password = new StringBuilder();
        while (maxSize-- > 0)
        {
            if (maxSize < 3)
            {
                password.Append(UnityEngine.Random.Range(0, 8) + 2);
            }
            else
            {
                password.Append(validChars[UnityEngine.Random.Range(0, validChars.Length)]);
            }
        }
        return password.ToString();
    }

    Texture2D lastGameScreenshotTxr;

    /// <summary>
    /// Coroutine, run with StartCoroutine. It deletes any old multiplayer_temp.png, asks Unity to
    /// capture the screen, waits one frame, then loads the file into a new texture that
    /// GetLastGameScreenshotTexture returns.
    /// </summary>
    public System.Collections.IEnumerator CaptureGameScreenshotCo()
    {
        var tempPath = Path.GetFullPath(Path.Combine(new string[] { Application.persistentDataPath }));
        if (!Directory.Exists(tempPath))
        {
            Directory.CreateDirectory(tempPath);
        }

        var tempScreenshotFilename = Path.GetFullPath(Path.Combine(tempPath, "multiplayer_temp.png"));
        if (File.Exists(tempScreenshotFilename))
        {
            File.Delete(tempScreenshotFilename);
        }

        ScreenCapture.CaptureScreenshot(tempScreenshotFilename);
        // The capture is written at the end of the frame, so the file is read only after yielding.
        yield return null;
        // LoadImage resizes the texture to the image's dimensions, so the initial 2x2 size doesn't
        // matter.
        lastGameScreenshotTxr = new Texture2D(2, 2);
        lastGameScreenshotTxr.LoadImage(File.ReadAllBytes(tempScreenshotFilename));
    }

    public Texture2D GetLastGameScreenshotTexture() { return lastGameScreenshotTxr; }

    public const string FIXED_PUBLIC_REGION = "us";

    int lastHostSyncCheckTick;

    /// <summary>
    /// Stores the snapshot and its tick together, replacing any earlier pair.
    /// </summary>
    public void SetLastHostSyncCheckData(int tick, SyncCheckData syncCheckData)
    {
        lastHostSyncCheckTick = tick;
        lastHostSyncCheckData = syncCheckData;
    }

    /// <summary>
    /// Overwrites path with a UTF-8 text dump: the tick, then "UNITS:" with one "[uid]:x,y" line
    /// per unit such as "[42]:10,7", then "ITEMS:" with one "[uid]:tick" line per item. The
    /// position and tick arrays are indexed in step with the uid arrays, so each must be at least
    /// as long. Any exception is logged instead of thrown.
    /// </summary>
    public void WriteSyncDataOutput(string path, int tick, SyncCheckData syncCheckData)
    {
        try
        {
            using (StreamWriter streamWriter = new StreamWriter(path, false, Encoding.UTF8))
            {
                streamWriter.WriteLine(tick);

                streamWriter.WriteLine("UNITS:");
                for (var i = 0; i < syncCheckData.unitUIds.Length; i++)
                {
                    streamWriter.WriteLine("[{0}]:{1},{2}", syncCheckData.unitUIds[i], syncCheckData.unitPosXs[i], syncCheckData.unitPosYs[i]);
                }

                streamWriter.WriteLine("ITEMS:");
                for (var i = 0; i < syncCheckData.itemUIds.Length; i++)
                {
                    streamWriter.WriteLine("[{0}]:{1}", syncCheckData.itemUIds[i], syncCheckData.itemLastCurrentStorageAddedTicks[i]);
                }
                streamWriter.Close();
            }
        }
        catch(Exception e)
        {
            Debug.LogError("Exception:" + e);
        }
    }

    /// <summary>
    /// Overwrites path with "FLOOR:" followed by each entry's ToString on its own line; exceptions
    /// are logged.
    /// </summary>
    public void WritePlayerFloorDebugOutput(string path, List<PlayerDebugFloorTileLayerEntry> debugFloorTileLayerEntries)
    {
        try
        {
            using (StreamWriter streamWriter = new StreamWriter(path, false, Encoding.UTF8))
            {
                streamWriter.WriteLine("FLOOR:");
                foreach (var dbg in debugFloorTileLayerEntries)
                {
                    streamWriter.WriteLine(dbg);
                }
                streamWriter.Close();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception:" + e);
        }
    }

    /// <summary>
    /// Writes the first length bytes of data as raw deflate. Disposing the DeflateStream flushes
    /// the final block and also closes fileStream, since leaveOpen isn't set.
    /// </summary>
    public static void Compress(byte[] data, int length, FileStream fileStream)
    {
        using (var compressionStream = new System.IO.Compression.DeflateStream(fileStream, System.IO.Compression.CompressionLevel.Optimal))
            compressionStream.Write(data, 0, length);
    }
    /// <summary>
    /// Inflates until outputBuffer is full or the stream ends, without throwing at the end of the
    /// stream. Bytes past the decompressed data keep their previous contents, and disposing also
    /// closes the file stream.
    /// </summary>
    public static void Decompress(FileStream fileToDecompress, byte[] outputBuffer)
    {
        using (var decompressionStream = new System.IO.Compression.DeflateStream(fileToDecompress, System.IO.Compression.CompressionMode.Decompress))
            decompressionStream.ReadAtLeast(outputBuffer, outputBuffer.Length, false);
    }
}
