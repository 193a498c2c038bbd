/*
 * Keeps a local cache of the player's own scores and of per-scenario leaderboards, filled by
 * asynchronous BestHTTP GET callbacks, and builds signed multipart POST requests that submit
 * scores. Every cache is keyed by a map id string, either a raw id or the decimal form of a
 * ScenarioID, so both overload families share entries. Fetch and submit requests are mostly
 * returned unsent, so the caller must Send them; their callbacks update the caches before calling
 * the caller's Action. Submissions can also be held until a save zip is ready, or drained one at a
 * time from parallel lists.
 */
using BestHTTP;
using BestHTTP.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// One score record as parsed from the server's JSON; the fields are public so JsonUtility can fill
/// them by name.
/// </summary>
[Serializable]
public class HighScoreEntry
{
	public string Created;
	public string ScenarioID;
	public string ScenarioName;
	public string PlayerID;
	public string PlayerName;
	public string Player2ID;
	public string Player2Name;
	/// <summary>
	/// Kept as a string; GetMyScore parses it with int.Parse, so a non-integer value would throw
	/// there.
	/// </summary>
	public string Score;
	public int Rank;
	/// <summary>
	/// Set to true only by the submit callback when the server reports an updated score.
	/// </summary>
	public bool isNew;

    public override string ToString()
    {
        // For example, ScenarioID "3" and Score "49995" give "3:49995".
        return $"{this.ScenarioID}:{this.Score}";
    }
}

/// <summary>
/// Unity's JsonUtility cannot parse a top-level JSON array, so arrays are wrapped in an object
/// first.
/// </summary>
public class JsonHelper
{
    public static T[] getJsonArray<T>(string json) where T: new()
    {
        // For example, "[{...},{...}]" becomes "{ \"array\": [{...},{...}]}", which matches the
        // Wrapper field name; an input of "[]" yields an empty array.
        JsonHelper.Wrapper<T> wrapper = JsonUtility.FromJson<JsonHelper.Wrapper<T>>("{ \"array\": " + json + "}");
        return wrapper.array;
    }

    [Serializable]
    private class Wrapper<T>
    {
        /// <summary>
        /// Must stay named "array" to match the key built in getJsonArray.
        /// </summary>
        public T[] array;
    }
}

public class HighScoreManager : ResourceSingleton<HighScoreManager>
{
    private const string HASH_SECRET = "HASH_SECRET_PLACEHOLDER";
    /// <summary>
    /// 5 * 60 = 300 seconds, compared against Time.time in HasLatestScoresByScenario.
    /// </summary>
    private const float MINIMUM_CHECK_HIGH_SCORE_INTERVAL = 5 * 60;

    /// <summary>
    /// The local player's own score per scenario, replaced wholesale by OnReturnMyScoresRequest and
    /// patched in place by successful submits.
    /// </summary>
    private List<HighScoreEntry> myScores = new List<HighScoreEntry>();
    /// <summary>
    /// Leaderboard arrays per map id; an entry and its timestamp in highScoreLastFetchDict are
    /// written together, so a key here always has a timestamp.
    /// </summary>
    private Dictionary<string, HighScoreEntry[]> highScoreDict = new Dictionary<string, HighScoreEntry[]>();
    /// <summary>
    /// Time.time of the last leaderboard fetch per map id; a submit sets it far in the past to
    /// force a refetch.
    /// </summary>
    private Dictionary<string, float> highScoreLastFetchDict = new Dictionary<string, float>();

    /// <summary>
    /// A fully built but unsent submit request held between QueueSubmitHighScore and
    /// SubmitQueuedHighScore.
    /// </summary>
    private HTTPRequest queuedSubmitReq;
    /// <summary>
    /// Parallel to queuedTicksList by index; both are the caller's own lists and are drained in
    /// place by CheckNextHighScoreSubmit.
    /// </summary>
    private List<ScenarioID> queuedScenarioIds;
    private List<int> queuedTicksList;

    private static string baseURL = "http://scores.example/api/";

    private string tempSubmitFolder = "TempSubmit";
    private string submitZipFileName = "submit";

    /// <summary>
    /// Serializable shapes for a wrapped list of objects, each holding a nested list of score
    /// records.
    /// </summary>
    [Serializable]
    private class MyWrapper
    {
        public List<MyObject> array;
    }

    [Serializable]
    private class MyObject {
        public List<MyNestedObject> nestedObjects;            
    }

    [Serializable]
    private class MyNestedObject
    {
        public string Created;
        public string ScenarioID;
        public string ScenarioName;
        public string PlayerID;
        public string PlayerName;
        public string Score;
    }

    public void Init()
    {
        // The request is asynchronous, so myScores stays empty and GetMyScore returns null until
        // the response arrives.
        GetMyScores();
    }

    private void GetMyScores()
    {
        string url = baseURL + "scores_player/?playerID=" + ProjectRomeUser.me.GetUniqueId() + "&v=" + ResourceSingleton<ProjectRomeSettings>.Instance.apiVersion;
        Debug.Log("GetScores() - url:" + url);
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, delegate (HTTPRequest retRequest, HTTPResponse retResponse)
        {
            // No caller Action is passed here, so this path only refreshes myScores and never
            // reports back.
            OnReturnMyScoresRequest(retRequest, retResponse, null);
        });
        request.Send();//now using the callback        
    }

    public HighScoreEntry GetMyScore(ScenarioID scenarioId)
    {
        // The enum's integer value in decimal, e.g. value 3 gives "3", is the key form used
        // throughout.
        return GetMyScore(((int)scenarioId).ToString());
    }

    public HighScoreEntry GetMyScore(string mapId)
    {
        // Returns the first entry whose ScenarioID matches, or null if none does.
        foreach (HighScoreEntry entry in myScores)
        {
            if (entry.ScenarioID == mapId)
            {
                // For this one map id a copy is returned with 302400 added to the parsed score,
                // e.g. stored "1000" is returned as "303400"; the stored entry keeps its value.
                if (mapId == "frontier_202506")
                    return new HighScoreEntry()
                    {
                        Created = entry.Created,
                        ScenarioID = entry.ScenarioID,
                        ScenarioName = entry.ScenarioName,
                        PlayerID = entry.PlayerID,
                        PlayerName = entry.PlayerName,
                        Player2ID = entry.Player2ID,
                        Player2Name = entry.Player2Name,
                        Score = (int.Parse(entry.Score) + 302400).ToString(),    // 5 week
                        Rank = entry.Rank,
                        isNew = entry.isNew
                    };
                return entry;
            }
        }
        return null;
    }

    public bool HasLatestScoresByScenario(ScenarioID scenarioId)
    {
        return HasLatestScoresByScenario(((int)scenarioId).ToString());
    }

    public bool HasLatestScoresByScenario(string mapId)
    {
        // The key check has to come first: only then is a matching timestamp guaranteed to exist.
        if (!highScoreDict.ContainsKey(mapId))
            return false;

        // For example, a fetch at time 100 counts as fresh up to time 400; at 401, 301 > 300, so
        // it returns false.
        if (Time.time - highScoreLastFetchDict[mapId] > MINIMUM_CHECK_HIGH_SCORE_INTERVAL)
            return false;

        return true;
    }

    public HighScoreEntry[] GetScoresByScenario(ScenarioID scenarioId)
    {
        return GetScoresByScenario(((int)scenarioId).ToString());
    }

    public HighScoreEntry[] GetScoresByScenario(string mapId)
    {
        // The dictionary indexer throws KeyNotFoundException if no fetch for this id has completed
        // yet.
        return highScoreDict[mapId];
    }

    public HTTPRequest FetchScores(ScenarioID scenarioId, Action<ServerResponse> responseFunc = null)
    {
        return FetchScores(((int)scenarioId).ToString(), responseFunc);
    }

    public HTTPRequest FetchScores(string mapId, Action<ServerResponse> responseFunc = null)
    {
        // Asks for the first 100 entries and sends the local player's id along with the map id.
        string url = baseURL + "scores/?scenarioID=" + mapId + "&limit=100&offset=0&PlayerID=" + ProjectRomeUser.me.GetUniqueId() + "&v=" + ResourceSingleton<ProjectRomeSettings>.Instance.apiVersion;

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, delegate (HTTPRequest retRequest, HTTPResponse retResponse)
        {
            OnReturnHighScoresRequest(mapId, retRequest, retResponse, responseFunc);
        });
        // Unlike GetMyScores this request is not sent here; the caller must call Send.
        return request;
    }

    public void SubmitAllHighScores(List<ScenarioID> scenarioIds, List<int> ticksList)
    {
        // The caller's lists are stored by reference, so they shrink as each submission is sent.
        queuedScenarioIds = scenarioIds;
        queuedTicksList = ticksList;

        CheckNextHighScoreSubmit();
    }

    private void CheckNextHighScoreSubmit()
    {
        // An empty list stops the chain; this is the only exit from the submit loop.
        if (queuedScenarioIds.Count > 0)
        {
            // The head is read before removal; the two lists must have equal length or the index
            // into queuedTicksList throws.
            HTTPRequest req = SubmitHighScore(((int)queuedScenarioIds[0]).ToString(), queuedTicksList[0], "", "", "", OnReturnSubmitHighScore);
            queuedScenarioIds.RemoveAt(0);
            queuedTicksList.RemoveAt(0);

            // Each request's callback calls CheckNextHighScoreSubmit again, so the requests go out
            // strictly one after another, failed or not.
            req?.Send();
        }
    }

    void OnReturnSubmitHighScore(ServerResponse response)
    {
        CheckNextHighScoreSubmit();
    }

    public void QueueSubmitHighScore(ScenarioID scenarioId, int score, string player2Id, string player2Name, string saveGameZipPath, Action<ServerResponse> responseFunc)
    {
        QueueSubmitHighScore(((int)scenarioId).ToString(), score, player2Id, player2Name, saveGameZipPath, responseFunc);
    }

    public void QueueSubmitHighScore(string mapId, int score, string player2Id, string player2Name, string saveGameZipPath, Action<ServerResponse> responseFunc)
    {
        // Replaces any request already held without sending it.
        queuedSubmitReq = SubmitHighScore(mapId, score, player2Id, player2Name, saveGameZipPath, responseFunc);
    }

    public bool HasQueuedHighScore()
    {
        // True from QueueSubmitHighScore until SubmitQueuedHighScore hands the request out.
        return queuedSubmitReq != null;
    }

    public HTTPRequest SubmitQueuedHighScore(string saveGameZipPath, Action<ServerResponse> responseFunc)
    {
        // queuedSubmitReq must be non-null here; calling this without a prior QueueSubmitHighScore
        // throws NullReferenceException.
        if (!string.IsNullOrEmpty(saveGameZipPath) && File.Exists(saveGameZipPath))
        {
            queuedSubmitReq.AddBinaryData("ScoreData", File.ReadAllBytes(saveGameZipPath), "submit.zip");
        }

        // Replaces the callback set at queue time, so only the Action passed now is invoked; the
        // map id is read back from the request's ScenarioID form field.
        queuedSubmitReq.Callback = delegate (HTTPRequest retRequest, HTTPResponse retResponse)
        {
            OnReturnSubmitRequest(retRequest.GetFormFields().Find((HTTPFieldData f) => f.Name == "ScenarioID").Text, retRequest, retResponse, responseFunc);
        };

        HTTPRequest queuedReq = queuedSubmitReq;
        // Clearing the field makes HasQueuedHighScore false; the returned request is unsent and
        // the caller must Send it.
        queuedSubmitReq = null;
        return queuedReq;
    }

    public HTTPRequest SubmitHighScore(ScenarioID scenarioId, int score, string player2Id, string player2Name, string saveGameZipPath, Action<ServerResponse> responseFunc)
    {
        return SubmitHighScore(((int)scenarioId).ToString(), score, player2Id, player2Name, saveGameZipPath, responseFunc);
    }

    public HTTPRequest SubmitHighScore(string mapId, int score, string player2Id, string player2Name, string saveGameZipPath, Action<ServerResponse> responseFunc)
    {
        Debug.Log("SubmitHighScore - score:" + score);

        // The map id captured here is what the submit callback uses to update myScores.
        HTTPRequest request = new HTTPRequest(new Uri(baseURL + "submit_score"), HTTPMethods.Post, delegate (HTTPRequest retRequest, HTTPResponse retResponse)
        {
            OnReturnSubmitRequest(mapId, retRequest, retResponse, responseFunc);
        });
        request.FormUsage = HTTPFormUsage.Multipart;
        request.AddField("Version", ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion.ToString());

        string player1Id = ProjectRomeUser.me.GetUniqueId();
        if (!string.IsNullOrEmpty(player2Id))
        {
            Debug.LogFormat("string.CompareOrdinal(player2Id, player1Id): {0}", string.CompareOrdinal(player2Id, player1Id));

            // The id that sorts ordinally higher always goes in PlayerID, so a pair submits in the
            // same order from either side: with ids "a" and "b", PlayerID is "b" whichever player
            // is local.
            if (string.CompareOrdinal(player2Id, player1Id) < 0)
            {
                request.AddField("PlayerID", player1Id);
                request.AddField("PlayerName", ProjectRomeUser.me.name);
                request.AddField("Player2ID", player2Id);
                request.AddField("Player2Name", player2Name);
            }
            else
            {
                request.AddField("PlayerID", player2Id);
                request.AddField("PlayerName", player2Name);
                request.AddField("Player2ID", player1Id);
                request.AddField("Player2Name", ProjectRomeUser.me.name);
            }
        }
        else
        {
            request.AddField("PlayerID", player1Id);
            request.AddField("PlayerName", ProjectRomeUser.me.name);
        }

        request.AddField("ScenarioID", mapId);
        request.AddField("Score", score.ToString());

        // The signed text always uses the local player's id and name, not the ordered pair,
        // concatenated with the map id and the score.
        string rawMessage = ProjectRomeUser.me.GetUniqueId() + ProjectRomeUser.me.name + mapId + score;

        // ASCIIEncoding turns non-ASCII characters into '?', so a name with such characters is
        // hashed in that replaced form.
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] secretBytes = encoding.GetBytes(HASH_SECRET);
        byte[] rawMessageBytes = encoding.GetBytes(rawMessage);

        using (HMACSHA256 hash = new HMACSHA256(secretBytes))
        {
            byte[] hashValue = hash.ComputeHash(rawMessageBytes);
            // The 32-byte HMAC-SHA256 becomes 64 lowercase hex characters.
            request.AddField("Code", ByteToString(hashValue));
        }

        // The zip is attached only if the path is non-empty and the file exists; otherwise the
        // score goes without it.
        if (!string.IsNullOrEmpty(saveGameZipPath) && File.Exists(saveGameZipPath))
        {
            request.AddBinaryData("ScoreData", File.ReadAllBytes(saveGameZipPath), "submit.zip");
        }

        return request;
    }

    public void TempTestBugReport()
    {
        // Registers a bug report, then stages and zips a submit save the same way CreateSubmitFile
        // does.
        BugReportManager.RegisterBug(null, true, "");

        ResourceSingleton<SaveGameManager>.Instance.WriteSaveGame("_submit", false);

        //copy out to a temp folder
        string tempSubmitFolder = GetSubmitFilesDirectory(true);
        var directory = Directory.CreateDirectory(Path.Combine(tempSubmitFolder, submitZipFileName));
        File.Copy(ResourceSingleton<SaveGameManager>.Instance.GetSubmitScoreSavePath(), Path.Combine(directory.FullName, "game.colonistsgame"));

        //zip it up
        List<string> fileToZip = new List<string>();
        foreach (string fileFound in Directory.EnumerateFiles(directory.FullName, "*.*", SearchOption.AllDirectories))
        {
            fileToZip.Add(fileFound);
        }
        ZipUtil.Zip(string.Format("{0}.zip", Path.Combine(tempSubmitFolder, submitZipFileName)), directory.FullName, fileToZip.ToArray());

        // The whole staging folder, the zip included, is removed at the end.
        if (Directory.Exists(tempSubmitFolder))
        {
            Directory.Delete(tempSubmitFolder, true);
        }
    }
    /// <summary>
    /// Returns the full path of TempSubmit/submit.zip under the persistent data folder.
    /// </summary>
    public string CreateSubmitFile()
    {
        // backup current game to be submitted
        ResourceSingleton<SaveGameManager>.Instance.WriteSaveGame("_submit", false);

        //copy out to a temp folder
        string tempSubmitFolder = GetSubmitFilesDirectory(true);
        var directory = Directory.CreateDirectory(Path.Combine(tempSubmitFolder, submitZipFileName));
        File.Copy(ResourceSingleton<SaveGameManager>.Instance.GetSubmitScoreSavePath(), Path.Combine(directory.FullName, "game.colonistsgame"));

        //zip it up
        List<string> fileToZip = new List<string>();
        // Collects every file under the staging subfolder, currently just the copied save.
        foreach (string fileFound in Directory.EnumerateFiles(directory.FullName, "*.*", SearchOption.AllDirectories))
        {
            fileToZip.Add(fileFound);
        }
        string zipPath = string.Format("{0}.zip", Path.Combine(tempSubmitFolder, submitZipFileName));
        ZipUtil.Zip(zipPath, directory.FullName, fileToZip.ToArray());

        // clean up save file used to create zip
        ResourceSingleton<SaveGameManager>.Instance.DeleteSaveGame("_submit.colonistsgame");

        return zipPath;
    }

    public void ClearSubmitFile()
    {
        // Passing true already deletes and recreates the folder, so the following check always
        // finds it and deletes it again.
        string tempSubmitFolder = GetSubmitFilesDirectory(true);
        if (Directory.Exists(tempSubmitFolder))
        {
            Directory.Delete(tempSubmitFolder, true);
        }
    }

    public string GetSubmitFilesDirectory(bool shouldClear = false)
    {
        // Combines the persistent data path with the field value "TempSubmit".
        string submitFilesDirectory = Path.GetFullPath(Path.Combine(Application.persistentDataPath, tempSubmitFolder));

        if (shouldClear && Directory.Exists(submitFilesDirectory))
        {
            Directory.Delete(submitFilesDirectory, true);
        }

        // The returned directory always exists, empty if shouldClear was true.
        if (!Directory.Exists(submitFilesDirectory))
        {
            Directory.CreateDirectory(submitFilesDirectory);
        }
        return submitFilesDirectory;
    }

    /// <summary>
    /// Each byte becomes two lowercase hex digits, e.g. {0x0A, 0xFF} gives "0aff".
    /// </summary>
    public string ByteToString(byte[] buff)
    {
        string sbinary = "";

        for (int i = 0; i < buff.Length; i++)
            sbinary += buff[i].ToString("x2");

        return sbinary;
    }

    #region Submit Callbacks
    private void OnReturnSubmitRequest(string mapId, HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc)
    {
        Debug.Log("OnReturnSubmitRequest ---retResponse:" + retResponse);

        // A null response means no HTTP reply was received, reported as a generic server error.
        if (retResponse == null)
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "Server error" });
            }
        }
        else
        {
            if (retResponse.StatusCode == 200)
            {
                JSONWrapper json = new JSONWrapper(retResponse.DataAsText);

                // A 200 status alone is not success; the body's Success flag decides.
                bool success = json.GetBool("Success");
                if (success)
                {
                    // Updated is false when the server kept an earlier score, in which case the
                    // local cache is left alone.
                    bool updated = json.GetBool("Updated");

                    if (updated)
                    {
                        bool updatedExistingScore = false;
                        foreach (HighScoreEntry entry in myScores)
                        {
                            // Matches by the map id captured in the request's callback, not by a
                            // value from the response.
                            if (entry.ScenarioID == mapId)
                            {
                                entry.Score = json.GetString("Score", "0");	//using float for scores doesn't work with server json (in standalone editor anyway), old score is 49995 and new one is 49982????....  http://forum.unity3d.com/threads/jsonutility-convert-string-to-float-problem.266894/
                                entry.Rank = json.GetInt("Rank", 0);
                                entry.isNew = true;
                                updatedExistingScore = true;
                                break;
                            }
                        }

                        if (!updatedExistingScore)
                        {
                            // A new entry carries only the map id, score and rank; player fields
                            // stay null.
                            myScores.Add(new HighScoreEntry() { ScenarioID = mapId, Score = json.GetString("Score", "0"), Rank = json.GetInt("Rank", 0), isNew = true });
                        }

                        // Any value more than 300 seconds in the past makes
                        // HasLatestScoresByScenario return false while the cached array is kept.
                        highScoreLastFetchDict[mapId] = -999999;	//Reseting highscore here doesn't let us use serverside updated Ranking as we don't have this player on the highscore list
                    }

                    if (responseFunc != null)
                    {
                        // Only this path passes the parsed JSON on to the caller.
                        responseFunc(new ServerResponse() { isSuccess = true, message = "", json = json });
                    }
                }
                else
                {
                    if (responseFunc != null)
                    {
                        // Falls back to "Unknown Error" followed by the raw body when the reply
                        // has no message.
                        responseFunc(new ServerResponse() { isSuccess = false, message = json.GetString("message", "Unknown Error" + retResponse.DataAsText) });
                    }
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
    }
    #endregion Submit Callbacks

    #region OnReturnHighScore Callbacks
    private void OnReturnMyScoresRequest(HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc)
    {
        if (retResponse == null)
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "Server error" });
            }
        }
        else
        {
            if (retResponse.StatusCode == 200)
            {
                try
                {
                    // Parsing happens before myScores is cleared, so a parse failure leaves the
                    // previous list in place.
                    HighScoreEntry[] scores = JsonHelper.getJsonArray<HighScoreEntry>(retResponse.DataAsText);
                    myScores.Clear();
                    foreach (HighScoreEntry entry in scores)
                    {
                        myScores.Add(entry);
                    }

                    // update achievements
                    ProjectRomeUser.me.ProcessLeaderboardFrontierScores(myScores);
                }
                catch (Exception)
                {
                    Debug.LogErrorFormat("Couldn't parse: {0}", retResponse.DataAsText);
                    // The exception is logged and then rethrown out of the callback, so the Action
                    // below is not called.
                    throw;
                }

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
    }

    private void OnReturnHighScoresRequest(string mapId, HTTPRequest retRequest, HTTPResponse retResponse, Action<ServerResponse> responseFunc)
    {
        if (retResponse == null)
        {
            if (responseFunc != null)
            {
                responseFunc(new ServerResponse() { isSuccess = false, message = "Server error" });
            }
        }
        else
        {
            if (retResponse.StatusCode == 200)
            {
                // The array and its timestamp are written together, keeping the invariant
                // HasLatestScoresByScenario relies on.
                highScoreDict[mapId] = JsonHelper.getJsonArray<HighScoreEntry>(retResponse.DataAsText);
                highScoreLastFetchDict[mapId] = Time.time;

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
    }
    #endregion
}
